/*
 * Sets up a stadium scene for the match. Start caches the scoreboard text labels, links the
 * stadium to the ball controller, loads the court skin texture, tints or hides the sign and keeps
 * shadowing lights off the Menu3D layer. RebuildCrowd places spectators on the seats in m_SeatZone
 * and shares Spectators, SeatZones and two root objects with the ball controller so later rebuilds
 * can reuse them. Those seats are produced in the editor by FindAllSeats from the children of
 * m_SeatRoot.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using TMPro;
using System.Text;

public partial class CStadiumDesc : MonoBehaviour
{
	/// <summary>
	/// One spectator spot in this object's local space: a position and a yaw in degrees, filled by
	/// FindAllSeats.
	/// </summary>
	[System.Serializable]
	public class CSeat
	{
		public Vector3	m_Pos;
		public float	m_AngY;
	}

	/// <summary>
	/// Seats under one child of m_SeatRoot; m_Level is the first digit of that child's name, or -1,
	/// and level 1 selects the near crowd density.
	/// </summary>
	[System.Serializable]
	public class CSeatZone
	{
		public GameObject	m_Root;
		public int			m_Level;
		public CSeat[]		m_Seat;
	}

	
	public float					m_ColorScale = 1;
	public GameObject				m_Ground;
	public GameObject				m_Sign;
	public GameObject				m_SeatRoot;
	/// <summary>
	/// The direction a seat mesh faces in its own space, turned into this object's space to give
	/// each seat's yaw.
	/// </summary>
	public Vector3					m_SeatForward = new Vector3(-1, 0, 0);
	public float					m_SeatB_RotY = -45;
	public GameObject				m_Extra;
	public Material					m_Material;
	public GameObject []			m_ServeSpeed;
	public GameObject []			m_SpeedUnit;
	public GameObject []			m_MatchTime;
	public Light []					m_ShadowingLight;
	public PostProcessingProfile	m_PostProcessingProfile;
	public Transform []				m_LineJudge;
	internal TextMeshPro []			ServeSpeedLabels;
	internal TextMeshPro []			SpeedUnitLabels;
	internal TextMeshPro []			MatchTimeLabels;

	static LanguageEntry			ms_SpeedMphBoard;
	static LanguageEntry			ms_SpeedKmhBoard;


	public CSeatZone []m_SeatZone;

	/// <summary>
	/// Last values written to the boards; -1 and empty make the first UpdateScoreboard call write
	/// unless it passes those same values.
	/// </summary>
	int m_LastIntValue = -1;
	int m_LastIntValueUnit = -1;
	string m_LastMatchTime = string.Empty;

	internal float	defaultAmbientIntensity;
	internal float	defaultReflectionIntensity;

	void Start ()
	{
		if (m_Type == GroundType.MenuOnly) { return; }
		
		if (ms_SpeedMphBoard == null) {
			ms_SpeedMphBoard = MenuSystem.GetTextLayout ("SpeedMphBoard", true);
			ms_SpeedKmhBoard = MenuSystem.GetTextLayout ("SpeedKmhBoard", true);
		}
		if (m_ServeSpeed != null) {
			ServeSpeedLabels = new TextMeshPro [m_ServeSpeed.Length];
			for (int i = 0; i < m_ServeSpeed.Length; ++i) {
				ServeSpeedLabels [i] = m_ServeSpeed [i].GetComponent <TextMeshPro> ();
				ServeSpeedLabels [i].enableCulling = true;
			}
		}
		if (m_SpeedUnit != null) {
			SpeedUnitLabels = new TextMeshPro [m_SpeedUnit.Length];
			for (int i = 0; i < m_SpeedUnit.Length; ++i) {
				SpeedUnitLabels [i] = m_SpeedUnit [i].GetComponent <TextMeshPro> ();
				SpeedUnitLabels [i].enableCulling = true;
			}
		}
		if (m_MatchTime != null) {
			MatchTimeLabels = new TextMeshPro [m_MatchTime.Length];
			for (int i = 0; i < m_MatchTime.Length; ++i) {
				MatchTimeLabels [i] = m_MatchTime [i].GetComponent <TextMeshPro> ();
				MatchTimeLabels [i].enableCulling = true;
			}
		}
		// Replay-only grounds keep the boards but never link to the controller or change texture,
		// sign and lights.
		if (m_Type == GroundType.ActionReplayOnly) { return; }

		var x = CGameTe.MainGame.BallController;
		x.Desc = this;
		defaultAmbientIntensity = RenderSettings.ambientIntensity;
		defaultReflectionIntensity = RenderSettings.reflectionIntensity;
		if (m_Material != null) {
			// The path is Courts/Textures/, then the scene's Skin setting if there is one, then
			// the material name; for example, Skin 'Clay' on material 'Ground' loads
			// Courts/Textures/Clay/Ground.
			var name = "Courts/Textures/";
			var v = Helpers.Settings.GetString (x.SceneName, "Skin", null);
			if (v != null) {
				name += v + "/";
			}
			name += m_Material.name;
			m_Material.SetTexture (Drawable.hyb[0], CustomGui.LoadTexture (name, true));
		}
		if (m_Sign != null) {
			// Defaults to opaque white; a setting of '0' becomes 0x0, whose zero alpha hides the
			// sign instead of tinting it.
			var cAd_column = Helpers.Settings.GetString (x.SceneName, "SignColor", "0xFFFFFFFF");
			Color c = Menu.ParseHexColor (cAd_column == "0" ? "0x0" : cAd_column);
			if (c.a > 0) {
				var mesh = m_Sign.GetComponent <MeshRenderer> ();
				mesh.sharedMaterial.color = c;
			} else {
				m_Sign.SetActive (false);
			}
		}
		if (m_ShadowingLight != null) {
			// Clears the Menu3D bit from each light's culling mask.
			var mask = ~(1 << LayerMask.NameToLayer ("Menu3D"));
			for (int i = 0; i < m_ShadowingLight.Length; ++i) {
				m_ShadowingLight [i].cullingMask &= mask;
			}
		}
	}



	/// <summary>
	/// Fills the seats with spectators. When a is set, existing spectators are cleared and both
	/// crowd roots are destroyed and recreated; otherwise roots, zones and bodies are reused and
	/// only each zone's children are rebuilt.
	/// </summary>
	internal void RebuildCrowd (bool a)
	{
		var x = CGameTe.MainGame;
		var c = x.BallController;
		var r = new TausRandom ();
		r.Initialize (c.Seed, 613566701u, 858993401u);

		var seatCount = 0;
		for (int i = 0; i < m_SeatZone.Length; ++i) {
			seatCount += m_SeatZone [i].m_Seat.Length;
		}
		{
			// The spectator array is reallocated only when the seat total changes; otherwise its
			// entries are reused and cleared only when a is set.
			if (c.Spectators == null || seatCount != c.Spectators.Length) {
				c.Spectators = new Stadium.Spectator [seatCount];
			} else {
				if (a) {
					for (int i = 0; i < c.Spectators.Length; ++i) {
						c.Spectators [i].Clear ();
					}
				}
			}
		}


		if (a && c.OutdoorRoot != null) {
			GameObject.Destroy (c.OutdoorRoot);
			c.OutdoorRoot = null;
			GameObject.Destroy (c.IndoorRoot);
			c.IndoorRoot = null;
		}

		// Bodies go under CrowdRoot and per-zone faces under CrowdRootStatic; both copy this
		// object's local transform so seat positions line up.
		if (c.OutdoorRoot == null) {
			c.OutdoorRoot = new GameObject ("CrowdRoot");
			c.OutdoorRoot.transform.localPosition = transform.localPosition;
			c.OutdoorRoot.transform.localRotation = transform.localRotation;
			c.OutdoorRoot.transform.localScale = transform.localScale;

			c.IndoorRoot = new GameObject ("CrowdRootStatic");
			c.IndoorRoot.transform.localPosition = transform.localPosition;
			c.IndoorRoot.transform.localRotation = transform.localRotation;
			c.IndoorRoot.transform.localScale = transform.localScale;
			c.SeatZones = new Stadium.SeatZone [m_SeatZone.Length];
		}

		var parent = c.OutdoorRoot.transform;
		var parent_static = c.IndoorRoot.transform;
		int nSeatZone = 0;
		// Replay stadiums put the crowd on the InDark layer; others use layer 0.
		int layerIndex = m_Type == GroundType.ActionReplay ? LayerMask.NameToLayer ("InDark") : 0;
		var ck = Helpers.hld;
		ck.Reset ();
		// Sets the layer and visibility on every crowd template; the first-index templates stay
		// visible, the rest only once the controller is Ready.
		for (int i = 0; i < x.CrowdMeshes.Length; ++i) {
			for (int j = 0; j < x.CrowdMeshes [i].Length; ++j) {
				for (int k = 0; k < x.CrowdMeshes [i] [j].Length; ++k) {
					var cd = x.CrowdMeshes [i] [j] [k];
					Helpers.SetLayerRecursive (cd.Root.transform, layerIndex); 
					cd.SetVisible (c.Ready || i == 0);
				}
			}
		}
		for (int i = 0; i < m_SeatZone.Length; ++i) {
			CSeatZone zone = m_SeatZone [i];
			// The chance that a seat is filled is Alpha times the zone's density percent: Alpha 1
			// with CrowdDensityNear 60 gives 0.6 for level 1 zones.
			var fRand = c.Alpha * Helpers.Settings.GetFloat ("Stadium", (zone.m_Level == 1 ? "CrowdDensityNear" : "CrowdDensityFar"), 100f) / 100f;
			Stadium.SeatZone group;
			Transform parent2;
			CCombineChildren combine;
			// A new zone gets a combiner that destroys its children after merging; a reused zone
			// has its children destroyed at once, so only the faces added below are combined.
			if (c.SeatZones [i] == null) {
				group = c.SeatZones [i] = new Stadium.SeatZone (zone);
				parent2 = c.SeatZones [i].Zone.transform;
				parent2.SetParent (parent_static, false);
				parent2.localRotation = Quaternion.identity;
				combine = group.Zone.AddComponent <CCombineChildren> ();
				combine.destroyAfterOptimized = true;
				if (m_Type == GroundType.ActionReplay) {
					c.SeatZones [i].Zone.layer = layerIndex;
				}
			} else {
				group = c.SeatZones [i];
				parent2 = group.Zone.transform;
				combine = group.Zone.GetComponent <CCombineChildren> ();
				for (int n = parent2.childCount - 1; n >= 0; --n) {
					GameObject.DestroyImmediate (parent2.GetChild (n).gameObject);
				}
			}
			for (int j = 0; j < zone.m_Seat.Length; ++j) {
				if (c.Spectators [nSeatZone] == null) {
					c.Spectators [nSeatZone] = new Stadium.Spectator ();
				}
				Stadium.Spectator data = group.Seats [j] = c.Spectators [nSeatZone++];
				var seat = zone.m_Seat [j];
				// Five draws are made per seat whether or not it is active, so the density changes
				// only which seats are filled, not the random sequence.
				var s = r.NextPowerLaw (0.075f, 0.025f, 1f);
				data.Active = r.NextFloat () < fRand;
				data.Female = r.NextFloat () < 0.45f;
				data.Variant = (byte)r.NextInt (8);
				data.Kind = (byte)r.NextInt (4);
				if (data.Active) {
					// A body is created only while the spectator has none: a template from set 0,
					// picked by sex and variant, placed under CrowdRoot.
					if (data.Root == null) {
						var q = Quaternion.Euler (0, seat.m_AngY, 0);
						var body = GameObject.Instantiate (x.CrowdMeshes [0] [Helpers.ToInt (data.Female)] [data.Variant].Root, parent);
						data.Root = body.transform;
						data.Root.localPosition = seat.m_Pos;
						data.Root.localRotation = q;
						data.Root.localScale = new Vector3 (s, s, s);
						data.Renderer = data.Root.GetComponentInChildren <SkinnedMeshRenderer> ();
					
						data.Props [0] = body.transform.Find ("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");
						data.Props [1] = body.transform.Find ("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
					}
					// The face copy from template set 1 goes under the zone and takes the body's
					// pose so the two coincide.
					if (data.Pivot == null) {
						var face = GameObject.Instantiate (x.CrowdMeshes [1] [Helpers.ToInt (data.Female)] [data.Variant].Root, parent2);
						var faceT = face.transform;
						data.Pivot = faceT;
						faceT.localPosition = seat.m_Pos;
						faceT.localRotation = data.Root.localRotation;
						faceT.localScale = data.Root.localScale;
					}
				}
				if (data.Root != null) {
					data.SetRendererEnabled (data.Active && c.Ready);
				}
				// Faces are zone children, which are destroyed before the next rebuild, so the
				// reference is dropped and a fresh face is made each time.
				if (data.Pivot != null) {
					data.Pivot.gameObject.SetActive (data.Active);
					data.Pivot = null;
				}
			}

			// ck times only the merge of each zone's children; the total is logged after all
			// zones.
			ck.Start (false);
			combine.Combine ();
			ck.Stop ();
			group.CacheRenderers ();
		}

		UnityEngine.Debug.LogFormat ("\tTotal Crowd Combine Time = {0}ms\n", ck.cyw ());

		// Every seat must have taken exactly one spectator slot.
		Assert.IsTrue (nSeatZone == seatCount, string.Empty);
	}

	/// <summary>
	/// Removes the texture that Start put on the material, so the material does not keep it after
	/// the stadium goes away.
	/// </summary>
	void OnDestroy ()
	{
		if (m_Material != null) {
			m_Material.SetTexture (Drawable.hyb[0], null);
		}
	}

	/// <summary>
	/// a is the serve speed, b chooses mph over km/h, and c is the match time text; each label set
	/// is rewritten only when its input has changed.
	/// </summary>
	internal void UpdateScoreboard (int a, bool b, string c)
	{
		if (ServeSpeedLabels != null && a != m_LastIntValue) {
			// Format '#' prints no digits for zero, and padding then gives three characters: 127
			// gives '127', 95 gives ' 95' and 0 gives three spaces.
			var s = a.ToString ("#").PadLeft (3);
			m_LastIntValue = a;
			for (int i = 0; i < ServeSpeedLabels.Length; ++i) {
				ServeSpeedLabels [i].text = s;
			}
		}

		if (SpeedUnitLabels != null && Helpers.ToInt (b) != m_LastIntValueUnit) {
			var s = b ? ms_SpeedMphBoard.GetText (false) : ms_SpeedKmhBoard.GetText (false);

			m_LastIntValueUnit = Helpers.ToInt (b);
			for (int i = 0; i < SpeedUnitLabels.Length; ++i) {
				SpeedUnitLabels [i].text = s;
			}
		}

		if (MatchTimeLabels != null && c != m_LastMatchTime) {
			m_LastMatchTime = c;
			for (int i = 0; i < MatchTimeLabels.Length; ++i) {
				MatchTimeLabels [i].text = c;
			}
		}
	}



	/// <summary>
	/// Returns the judge's depth as |z| × 100, using the second judge when a is set and it exists,
	/// and 1850 when there are no judges; for example, z = -11.9 gives 1190.
	/// </summary>
	internal float GetLineJudgeDistance (bool a = false)
	{
		if (m_LineJudge == null || m_LineJudge.Length == 0) {
			return 1850f;	
		}

		var t = m_LineJudge [a && m_LineJudge.Length >= 2 ? 1 : 0];
		var dirN = t.position.z;
		return Mathf.Abs (dirN) * 100;
	}
	/// <summary>
	/// Sums over the triangles that have exactly two corners below the bounds centre in world
	/// height; each adds the rounded U gap between those two corners × 6, so U 0.1 and 0.6 add 3.
	/// </summary>
	static int GetSeatWidth (Transform trans, Mesh mesh)
	{
		var uv = mesh.uv;
		var vertices = mesh.vertices;

		var width = 0;
		var ptC = trans.TransformPoint (mesh.bounds.center);

		if (trans.name == "Plane172") {
			Debug.Log ("Toto");
		}
		for (int m = 0; m < mesh.subMeshCount; ++m) {
			int[] indices = mesh.GetIndices (m);
			for (int k = 0; k < indices.Length; k += 3) {
				int count = 0;
				float minU = 0;
				float maxU = 0;

				for (int n = 0; n < 3; n++) {
					var i = indices [k + n];
					var pos = trans.TransformPoint (vertices [i]);
					if (pos.y < ptC.y) {
						switch (count) {
						case 0:
							minU = uv [i].x;
							break;
						case 1:
							maxU = uv [i].x;
							break;
						default:
							Debug.LogWarning ("All points are under the center of the seat mesh ?!? (is it a quad topo and thus the indices aren't correct ?)");
							break;
						}
						count++;
					}
				}
				if (count == 2) {
					width += Mathf.RoundToInt (Mathf.Abs (minU - maxU) * 6);
				}
			}
		}
		return width;
	}

	/// <summary>
	/// Editor command that rebuilds m_SeatZone from m_SeatRoot, with one zone per child. Each zone
	/// takes two passes: the first counts seats to size the array and the second fills it. Children
	/// without 'seat' in the name or without a mesh are skipped.
	/// </summary>
	[ContextMenu ("Find All Seats")]
	void FindAllSeats ()
	{

		if (m_SeatRoot == null) {
			Debug.LogError ("Assign 'SeatRoot' 1st !");
			return;
		}
		int childCount = m_SeatRoot.transform.childCount;
		m_SeatZone = ArrayFactory.bwx<CSeatZone> (childCount);
		Debug.LogFormat ("Got {0} seat zones\n", childCount);
		for (int z = 0; z < childCount; ++z) {
			CSeatZone sZONE = m_SeatZone [z];
			Transform tZONE = m_SeatRoot.transform.GetChild (z);
			sZONE.m_Root = tZONE.gameObject;
			sZONE.m_Level = -1;
			// For example, a zone named 'Tier2A' gets level 2.
			for (int i = 0; i < tZONE.name.Length; ++i) {
				var c = tZONE.name [i];
				if (c >= '0' && c <= '9') {
					sZONE.m_Level = c - '0';
					break;
				}
			}
			Debug.LogFormat ("Zone-{0} [{1}] : {2} children ; Level {3}\n", z, tZONE.name, tZONE.childCount, sZONE.m_Level);
			for (int pass = 0; pass < 2; ++pass) {
				int nSeat = 0;
				for (int i = 0; i < tZONE.childCount; ++i) {
					Transform seat = tZONE.GetChild (i);
					var name = seat.name.ToLowerInvariant ();
					if (!Helpers.StringContains (name, "seat", 0)) {
						if (pass == 0) {
							Debug.LogWarningFormat ("{0}->{1}-{2} isn't a seat ?!", tZONE.name, i, seat.name);
						}
					} else {
						var meshFilter = seat.GetComponent <MeshFilter> ();
						if (meshFilter == null || meshFilter.sharedMesh == null) {
							if (pass == 0) {
								Debug.LogWarningFormat ("{0}->{1}-{2} doesn't have a Mesh !", tZONE.name, i, seat.name);
							}
						} else {
							// The fifth character of the name, lowercased by setting bit 0x20,
							// gives the seat type: 'b' holds four spectators and the others hold
							// one.
							var seatType = (char)(seat.name [4] | 0x20);
							if (pass == 0) {
								if (seatType == 'b') {
									nSeat += 4;
								} else {
									++nSeat;
								}
							} else { 
								// Atan2(x, z) of the forward direction in this object's space, so
								// a forward of (1,0,0) gives 90 degrees.
								var v = transform.InverseTransformVector (seat.TransformVector (m_SeatForward));
								float angY = Mathf.Atan2 (v.x, v.z) * Mathf.Rad2Deg;
								if (seatType == 'b') {
									angY += m_SeatB_RotY;
									// A positive scale product means the seat is not mirrored,
									// which adds another 90 degrees.
									if (seat.localScale.x * seat.localScale.y * seat.localScale.z > 0) {
										angY += 90;
									}
									var angYr = angY * Mathf.Deg2Rad;
									// v3 runs sideways to the facing v; the mesh bounds'
									// horizontal length is split into four and divided by this
									// object's x scale to space the spectators.
									var v3 = new Vector3 (Mathf.Cos (angYr), 0, -Mathf.Sin (angYr));
									var v4 = seat.TransformVector (meshFilter.sharedMesh.bounds.size);
									v4.y = 0;
									var len = v4.magnitude;
									var n = 4;
									var pos = seat.localPosition;
									var scl = len / (n * transform.localScale.x);
									v = new Vector3 (Mathf.Sin (angYr), 0, Mathf.Cos (angYr));
									for (int j = 0; j < n; ++j) {
										CSeat s = sZONE.m_Seat [nSeat++];
										// The offsets are -1.5, -0.5, 0.5 and 1.5 times scl, so a
										// 4-unit bench at scale 1 puts spectators 1 unit apart
										// around its centre.
										s.m_Pos = pos + v3 * (j - n * 0.5f + 0.5f) * scl;
										s.m_AngY = angY;
										s.m_Pos += v * 0.05f;
										s.m_Pos.y -= 0.2f;
									}
								} else {
									CSeat s = sZONE.m_Seat [nSeat++];
									s.m_Pos = seat.localPosition;
									s.m_AngY = angY;
									// 'c' seats shift 0.05 along the forward and drop 0.2; other
									// single seats move 0.2 back and drop 0.02.
									if (seatType == 'c') {
										s.m_Pos += v * 0.05f;
										s.m_Pos.y -= 0.2f;
									} else {
										s.m_Pos -= v * 0.2f;
										s.m_Pos.y -= 0.02f;
									}
								}
							}
						}
					}
				}
				if (pass == 0) {
					sZONE.m_Seat = ArrayFactory.bwx<CSeat> (nSeat);
					Debug.LogFormat ("Zone-{0}: {1} seats\n", z, nSeat);
				} else {
					Assert.IsTrue (nSeat == sZONE.m_Seat.Length, string.Empty);
				}
			}
		}
		PrintInfo ();
	}


	/// <summary>
	/// Logs the zone count and total seats, or a hint to run Find All Seats.
	/// </summary>
	[ContextMenu ("Print Info")]
	void PrintInfo ()
	{
		if (m_SeatZone != null) {
			int total = 0;
			for (int z = 0; z < m_SeatZone.Length; ++z) {
				CSeatZone sZONE = m_SeatZone [z];
				total += sZONE.m_Seat.Length;
			}
			Debug.LogFormat ("{0} Seat Zones, with a total of {1} seats\n", m_SeatZone.Length, total);
		} else {
			Debug.Log ("Seat Zones not computed. Run 'Find All Seats'.\n");
		}

	}





	/// <summary>Use of a stadium scene: en is an indoor ground; the others limit where it shows.</summary>
	public enum GroundType
	{
		Outdoor = 0,
		en,
		MenuOnly,
		ActionReplay,
		ActionReplayOnly
	}

	public GroundType m_Type;
}
