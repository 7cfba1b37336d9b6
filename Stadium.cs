/*
 * Keeps the match venue's state and switches it between two setups: a 2D one made of background
 * planes, a ground shadow and a sun light, and a loaded 3D scene described by a CStadiumDesc. Load
 * resolves the index, derives the scene name and reads per-scene settings. ApplyGroundTexture then
 * applies the ground texture, lights, boards and camera clear flags for the current kind.
 * ChangeMode runs ChangeModeRoutine, which activates or loads the matching objects, reloads the
 * court and resets the cameras, while SetBlend fades the crowd over several frames through
 * ZoneToggleRoutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

internal partial class Stadium
{
	// Attributes
	internal int LoadedIndex = -1;
	internal string MeshName;
	internal string SceneName = string.Empty;
	internal uint Seed;

	// 2D court picture or 3D stadium; ChangeMode switches it.
	internal ViewKind fw;

	// Dimensions
	internal const int SlotCount = 8;
	internal const int MaxSlots = 40;
	internal const float BrightnessScale = 1.5140024f;
	internal int Counter;
	internal float LightIntensity = 1.0f;
	internal float Alpha;
	internal float Blend;
	internal float AspectRatio;

	// States
	internal bool Ready;
	internal bool Shown;
	internal bool Indoor;
	internal bool ForceSunFlag;
	internal bool Flag;

	// Stadium
	internal CStadiumDesc Desc;
	internal MeshRenderer GroundRenderer;
	internal Spectator[] Spectators;

	// Resources
	internal GameObject OutdoorRoot;
	internal GameObject IndoorRoot;
	internal GameObject Probe;

	// Seat zones
	internal SeatZone[] SeatZones;

	// 2D Environment
	internal Transform	Root2d;					// Root 2D stadium

	/// <summary>
	/// Index 0 is the front plane and 1 the mirrored rear plane; UpdateReflectionCameras places
	/// both.
	/// </summary>
	internal Transform[]Backgrounds = new Transform[2];  // Background

	internal Transform	Ground2d;				// Shadow
	internal Light		SunLight;				// Sun

	/// <summary>
	/// Boards instance built from a prefab in the 2D branch and parented under Root2d.
	/// </summary>
	internal CStadiumDesc Boards;

	// SunForce
	private readonly Polarity SunSide = new Polarity ();
	/// <summary>
	/// A y of -1000 is the sentinel for no stored sun rotation; HasSunPosition treats any y above
	/// -500 as stored, and an instant ChangeModeRoutine resets it.
	/// </summary>
	internal Vector3 SunEuler = new Vector3 (0f, -1000f, 0f);

	//::Constructor
	internal Stadium()
	{
		// -1 marks that no stadium is loaded.
		LoadedIndex = -1;
	}

	//:Seed and rebuild the crowd
	internal void Initialize(bool instant=false)
	{
		// A zero seed is replaced once by a clock-based seed, and a nonzero seed is kept across
		// calls.
		if (Seed == 0)
			Seed = (uint)Helpers.ClockSeed ();

		if (Desc != null)
			Desc.RebuildCrowd (instant);
	}

	//:Fade In or Out the Supporters
	internal bool SetBlend(float value, bool immediate=false)
	{
		// The crowd counts as shown only for a nonzero value when the main game's je() also
		// returns true, so a zero blend always hides it.
		bool c = (value != 0 && CGameTe.MainGame.je ());
		Blend = value;

		// The routine starts only when the shown state flips, so repeated calls with the same
		// value just update Blend. Hiding clears Ready at once, and showing sets it when the
		// routine ends, or straight away when immediate.
		if (c ^ Shown) {
			Shown = c;
			
			if (c)
				Helpers.StartCoroutine (ZoneToggleRoutine (immediate, true));
			else
			{
				Helpers.StartCoroutine (ZoneToggleRoutine (immediate, false));
				Ready = false;
			}
			
			if (immediate)
				Ready = c;
		}

		// Callers can poll this to learn when the crowd has finished appearing.
		return Ready;
	}

	//:CoRoutine for the above SetBlend() call
	IEnumerator ZoneToggleRoutine(bool immediate, bool enable=true)
	{
		// Two passes over three zone groups: pass 0 handles zones whose sixth character is not
		// '3', pass 1 those where it is. Without immediate, each of the six steps waits one frame,
		// spreading the swap out.
		for(int x=0 ; x<2 ; x++)
		{
			for(int z=0 ; z<3 ; z++)
			{
				if (immediate==false)
					yield return EndOfFrame;
				
				for(int y=0 ; y<SeatZones.Length ; y++)
				{
					string n = SeatZones[y].Zone.name;
					bool xOK;
					// z selects which CTe.gjf prefixes a zone name must start with for this step;
					// step 2 accepts either of two prefixes.
					switch(z)
					{
					default:
					case 0:
						xOK = Helpers.MatchesAt (n, CTe.gjf[2], 0);
						break;
					case 1:
						xOK = Helpers.MatchesAt (n, CTe.gjf[1], 0);
						break;
					case 2:
						xOK = Helpers.MatchesAt (n, CTe.gjf[3], 0) || Helpers.MatchesAt (n, CTe.gjf[4], 0);
						break;
					}

					if (xOK && (Helpers.CharAt(n,5)=='3') ^ (x==0))
					{
						// Showing the crowd hides the zone mesh and enables each active seat's
						// renderer, and hiding does the reverse; inactive seats are left
						// untouched.
						SeatZones[y].SetRenderersEnabled(!enable);
						
						foreach(Spectator h in SeatZones[y].Seats)
							if (h.Active)
								h.SetRendererEnabled(enable);
					}
				}
				
				// If SetBlend flipped Shown during a wait, this run stops so the newer routine
				// takes over; immediate runs never stop early.
				if (Shown ^ enable && immediate==false)
					yield break;
			}
		}
		
		if (immediate==false)
			yield return EndOfFrame;
		
		// Crowd animators change only after every zone step, and Ready is set last so SetBlend
		// reports true.
		for(int y=0 ; y<CGameTe.MainGame.CrowdAnimatorRigs.Length ; y++)
			CGameTe.MainGame.CrowdAnimatorRigs[y].Animator.enabled = enable;
		
		// Supporters present...
		if (enable)
			Ready = true;
	}

	//:Prepare and Resolve the Stadium name (by Id)
	internal int ResolveIndex(int index)
	{
		// Trial mode always forces index 7, and otherwise a negative index falls back to the
		// current court; for example index 3 gives the scene name Stadium03.
		if (CGameSys.m_Trial)
			index = 7;
		else
		if (index < 0)
			index = CGameTe.MainGame.CourtIndex;

		SceneName = string.Format ("Stadium{0:D2}", index);
		return index;
	}

	internal void Reset2()
	{
		ClearState();
	}

	//:Unload the Stadium
	internal void ClearState()
	{
		// Clearing the index makes the next Load of the same index proceed instead of returning
		// false.
		LoadedIndex = -1;
		Ready = false;

		if (Desc != null)
		{
			GameObject g = Desc.m_Ground;
			
			if (g != null)
			{
				MeshRenderer mr = g.GetComponent<MeshRenderer>();
				
				if (mr != null)
					mr.material.SetTexture(Drawable.hyb[0], Texture2D.whiteTexture);
			}
		}

		// Checking only the first plane relies on ApplyGroundTexture creating both planes
		// together.
		if (Backgrounds[0] != null)
		{
			for(int v=0 ; v<2 ; v++)
			{
				Material ms = Backgrounds[v].GetComponent<MeshRenderer>().sharedMaterial;
				ms.SetTexture(Drawable.hyb[0], null);
			}
		}

		// DestroyObject takes a ref, so the field passes through a local and is written back.
		var wo = Probe;
		Helpers.DestroyObject (ref wo);
		Probe = wo;
	}

	//:Load the given Stadium
	internal bool Load(int index)
	{
		index = ResolveIndex (index);
		
		// Loading the index already loaded returns false and leaves the settings and Desc
		// untouched.
		if (index == LoadedIndex)
			return false;
		
		LoadedIndex = index;
		// Values are read from the settings section named after the scene, with defaults for
		// missing keys.
		MeshName = Helpers.Settings.GetString (SceneName, "Mesh", "Stadium01");
		LightIntensity = Helpers.Settings.GetFloat (SceneName, "Light", 1f);
		ForceSunFlag = Helpers.Settings.GetBool ("Camera", "ForceSunInBack", false);
		// Desc is dropped here, so a descriptor must be attached again before the 3D branch of
		// ApplyGroundTexture does more than log a warning.
		Desc = null;
		return true;
	}

	//:Load the Stadium
	internal void ApplyGroundTexture(Texture2D texture, float glossiness)
	{
		CourtScene Ame = CGameTe.MainGame;

		// 3D Environment
		if (fw == ViewKind.bdl)
		{
			if (Desc == null)
			{
				Debug.LogWarning ("No CStadiumDesc attached to the Stadium root object ?");
				return;
			}

			// Ready stays false until a later crowd show completes through SetBlend.
			Ready = false;

			if (Desc.m_Ground != null)
				GroundRenderer = Desc.m_Ground.GetComponent<MeshRenderer>();
			else
				Debug.LogWarning ("No m_Ground specified in the Stadium Desc !?");

			if (GroundRenderer != null)
			{
				GroundRenderer.material.SetTexture (Drawable.hyb[0], texture);
				GroundRenderer.material.color = new Color (0.95f, 0.95f, 0.95f);
				GroundRenderer.material.SetFloat("_Glossiness", glossiness);
			}

			CGameTe.ApplyPostProcessing (Desc.m_PostProcessingProfile);

			RenderSettings.ambientIntensity = Desc.defaultAmbientIntensity;
			RenderSettings.reflectionIntensity = Desc.defaultReflectionIntensity;
		}
		else	// 2D Environment
		{
			Indoor = Helpers.Settings.GetBool (SceneName, "Indoor", false);

			// Stadium2d root
			if (Root2d == null)
			{
				// The 2D root, its two background planes and the ground plane are built once and
				// kept across scene loads.
				Root2d = new GameObject ("Stadium2d").transform;
				Object.DontDestroyOnLoad (Root2d);

				// Background planes
				GameObject g = CGameSys.LoadModel ("Background2d", (CGameSys.ModelLocation)2);

				for(int v=0 ; v<2 ; v++)
				{
					Backgrounds[v] = Object.Instantiate (g).transform;
					Backgrounds[v].SetParent (Root2d, false);
				}

				// Ground plane
				Ground2d = Object.Instantiate (CGameSys.LoadModel ("Ground2d", (CGameSys.ModelLocation)2)).transform;
				Ground2d.SetParent (Root2d, false);
			}

			// Sun
			string xLightPrefab = Indoor ? "Sun2d-Indoor" : "Sun2d-OutDoor";

			if (SunLight == null || xLightPrefab != SunLight.name)
			{
				// The old sun light is destroyed before the new one is parented under Root2d.
				if (SunLight != null)
					Object.Destroy (SunLight.gameObject);

				Transform t = Object.Instantiate (CGameSys.LoadModel (xLightPrefab, (CGameSys.ModelLocation)2), Root2d).transform;
				SunLight = t.GetComponent<Light>();
			}
			
			RenderSettings.ambientIntensity = 0.4f;
			RenderSettings.reflectionIntensity = 0.25f;

			// Postproc
			CGameTe.SetIndoorPostProcessing (Indoor);

			// Boards
			string xBoardsPrefab = Ame.Config.GetString ("Data", "Boards", string.Empty);

			// An empty Boards setting means no boards: existing boards are destroyed and none are
			// loaded.
			if (xBoardsPrefab.Length > 0)
				xBoardsPrefab = "Boards" + xBoardsPrefab;

			// Unity appends (Clone) to instantiated names, so it is stripped before the comparison
			// with the prefab name.
			if (Boards != null && Boards.name.Replace ("(Clone)", string.Empty) != xBoardsPrefab)
			{
				Object.Destroy (Boards.gameObject);
				Boards = null;
			}

			if (Boards == null && xBoardsPrefab.Length > 0)
			{
				GameObject xBoardsObj = CGameSys.LoadModel (xBoardsPrefab, (CGameSys.ModelLocation)2);

				if (xBoardsObj != null)
				{
					GameObject y = Object.Instantiate (xBoardsObj);
					Boards = y.GetComponent<CStadiumDesc>();
					y.transform.SetParent (Root2d, false);
				}
				else
					Debug.LogWarningFormat ("Can't find Boards Prefab '{0}' (from '{1}')", xBoardsPrefab, Ame.Config.FilePath);
			}

			// Light angles default to 50 degrees of pitch and -30 of yaw when the config lacks
			// them.
			float n = Ame.Config.GetFloat("Data", "LightRotX", 50f);
			float l = Ame.Config.GetFloat("Data", "LightRotY", -30f);
			SunLight.transform.localRotation = Quaternion.Euler(n, l, 0);

			CameraController hfx = CGameTe.ActiveCamera;
			hfx.Update (1f, false);

			// Background shader parms
			MeshRenderer Mr = Backgrounds[0].GetComponent<MeshRenderer>();
			// Only the first plane's sharedMaterial is set; the second plane, instantiated from
			// the same prefab, uses the same material.
			Mr.sharedMaterial.mainTexture = texture;

			// Shadow
			MeshRenderer mr = Ground2d.GetComponent<MeshRenderer>();
			// The shadow colour is parsed from a hex string, with 0x90000000 as the default.
			Color c = Menu.ParseHexColor(Ame.Config.GetString("Data", "ShadowColor", "0x90000000"));
			mr.sharedMaterial.color = c;
		}

		// 2D clears only depth so the background planes show through; 3D uses a solid colour
		// indoors and the skybox outdoors.
		CameraClearFlags j = (fw != ViewKind.bdl) ? CameraClearFlags.Depth : (UsesIndoorLighting () ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox);

		for (int x = 0; x < CGameTe.CourtCameras.Length; x++)
			CGameTe.CourtCameras[x].ActiveCamera.clearFlags = j;
	}

	//:Update the Stadium Background
	internal void UpdateReflectionCameras(CameraController cam, bool force=false)
	{
		if (Backgrounds[0] == null)
			return;

		// The camera is temporarily unzoomed, unshifted, centred and turned along the court (PI
		// when the offset z is positive, else 0), then updated. Zoom, offset and rotation are
		// restored afterwards, but the shift stays zero.
		cam.previousZoom = cam.zoomScale;
		cam.zoomScale = 1f;
		cam.shiftX = cam.shiftY = 0f;
		
		float x = cam.ViewOffset.x;
		float z = cam.ViewRotation.y;
		
		cam.ViewOffset.x = 0;
		cam.ViewRotation.y = cam.ViewOffset.z > 0f ? Mathf.PI : 0f;
		cam.Update (1f, false);

		cam.zoomScale = cam.previousZoom;
		cam.ViewOffset.x = x;
		cam.ViewRotation.y = z;
		
		for (int y = 0; y < 2; y++)
		{
			// Plane 0 sits in front of the camera, and plane 1 is mirrored across z and turned 180
			// degrees to face back.
			float n = ((y == 0) ? 1f : -1f);
			
			Transform g = Backgrounds[y];
			// The planes sit just inside the far clip plane, so they draw behind the rest of the
			// scene.
			float p = cam.ActiveCamera.farClipPlane - 0.01f;
			
			Vector3 v = cam.ActiveCamera.transform.localPosition + cam.ActiveCamera.transform.forward * p;
			v.z *= n;
			g.localPosition = v;
			
			// Faudrait pivoter pour que l'image soit symétrique meme sur un terrain dos à la maisonette
			if (n < 0f)
				g.localRotation = Quaternion.Euler (0, 180f, 0) * cam.ActiveCamera.transform.localRotation;
			else
				g.localRotation = cam.ActiveCamera.transform.localRotation;
							
			// The height fills the vertical field of view at distance p, 2·tan(fov/2)·p; for
			// example fov 60 and p 1000 give about 1155, and the width is that times AspectRatio.
			float w = Mathf.Tan (cam.ActiveCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2f * p;
			g.localScale = new Vector3 (w * AspectRatio, w, 1f);
		}
	}

	//:Recompute aspect ratio
	internal float GetScale()
	{
		// In Split view the aspect ratio is multiplied by BrightnessScale, so 1.7778 becomes about
		// 2.69.
		return (CGameTe.MainGame.lk != CourtScene.ViewMode.Split) ? AspectRatio : AspectRatio * BrightnessScale;
	}

	//:Location...
	internal bool UsesIndoorLighting()
	{
		// 2D uses the Indoor setting read in ApplyGroundTexture, while 3D uses the descriptor's
		// ground type and needs Desc set.
		return (fw != ViewKind.bdl) ? Indoor : (Desc.m_Type == CStadiumDesc.GroundType.en);
	}

	//:...which has a shadowing light
	internal Light GetShadowingLight()
	{
		// In 3D a light is returned only when exactly one shadowing light is listed; otherwise the
		// result is null.
		return (fw != ViewKind.bdl) ? (SunLight) : ((Desc.m_ShadowingLight.Length == 1) ? Desc.m_ShadowingLight[0] : null);
	}

	//:Get the Stadium camera view distance
	internal float GetViewDistance(bool alternate=false)
	{
		// 2D always uses a fixed distance of 1850.
		return (fw != ViewKind.bdl) ? 1850f : Desc.GetLineJudgeDistance (alternate);
	}

	//:Switch Between 2D or 3D Stadium mode (2D - 3D)
	internal void ChangeMode(ViewKind mode, bool instant=false)
	{
		// instant runs the routine even when the mode is unchanged.
		if (mode != fw || instant)
			CGameSys.m_pCurrent.StartCoroutine (ChangeModeRoutine (mode, instant));
	}

	//:And the coroutine
	internal IEnumerator ChangeModeRoutine(ViewKind mode, bool instant)
	{
		// t records an unchanged mode; a non-instant call with an unchanged mode skips the object
		// switching and the final sun store.
		bool t = (mode == fw);
		CourtScene Am = CGameTe.MainGame;

		// Restore potentially modified SunRotation
		if (!instant && HasSunPosition ())
		{
			// Puts back the sun rotation saved before ForceSunInBack may have turned it, so the
			// new mode starts from the stored angle.
			Light n = GetShadowingLight ();
			n.transform.localEulerAngles = SunEuler;
		}
		
		fw = mode;

		if (!instant)
		{
			if (!t)
			{
				// to 2D
				if (fw != ViewKind.bdl)
				{
					if (Desc != null)
					{
						Desc.gameObject.SetActive (false);
						Desc.m_Ground.SetActive (false);
						Desc.m_Extra.SetActive (false);
						OutdoorRoot.SetActive(false);
						IndoorRoot.SetActive(false);
					}
					
					if (Root2d != null)
						Root2d.gameObject.SetActive (true);
				}
				// to 3D
				else
				{
					if (Root2d != null)
						Root2d.gameObject.SetActive (false);
					
					// The 3D objects are reused only when the active scene is the mesh scene;
					// otherwise the scene is loaded by name, provided a stadium index is set.
					if (Desc != null && SceneManager.GetActiveScene().name == MeshName)
					{
						Desc.gameObject.SetActive (true);
						Desc.m_Ground.SetActive (true);
						Desc.m_Extra.SetActive (true);
						(Ready ? OutdoorRoot : IndoorRoot).SetActive (true);
					}
					else
					if (LoadedIndex >= 0)
					{
						// The GUI is hidden during the scene load, and its previous state is
						// restored one frame later.
						bool c = MenuSystem.CanShowGui;
						MenuSystem.CanShowGui = false;
						SceneManager.LoadScene (MeshName);

						yield return null;

						MenuSystem.CanShowGui = c;
					}
				}
			}
		}
		else
		{
			// Aspect ratio
			string xRatio = Am.Config.GetString ("Camera", "AspectRatio", "1.7777");
			// Accepts "w:h" or a plain number: "16:9" gives 1.7778 and "1.5" gives 1.5, while zero
			// or NaN falls back to 16:9 with a warning.
			string[] xParts = Helpers.SplitTrimmed (xRatio, ':');
			AspectRatio = (xParts.Length == 2) ? MathUtil.ParseFloat (xParts[0]) / MathUtil.ParseFloat (xParts[1]) : MathUtil.ParseFloat (xParts[0]);

			if (AspectRatio == 0f || float.IsNaN (AspectRatio))
			{
				Debug.LogWarningFormat ("Incorrect [Camera]AspectRatio '{0}' in '{1}'", xRatio, Am.Config.FilePath);
				AspectRatio = 1.7777778f;
			}
		}

		if (LoadedIndex >= 0)
			Am.LoadCourt ();

		// An instant switch discards any stored sun rotation.
		if (instant)
			SunEuler.y = -1000f;

		bool v = (mode != ViewKind.bdl);

		for(int x=0 ; x<CGameTe.CourtCameras.Length ; x++)
		{
			CameraController momo = CGameTe.CourtCameras[x];
			// 2D forces forward rendering, and 3D uses the player settings path.
			momo.ActiveCamera.renderingPath = v ? RenderingPath.Forward : RenderingPath.UsePlayerSettings;
		}

		if (fw == ViewKind.bdl)
		{
			Initialize (instant);
	
			// On entering 3D, animators 10 to 17 are sent into the zk transition.
			for (int x = 0; x < 8; x++)
			{
				MotionState motion = Am.Animators[10 + x];
				motion.BeginTransition (ActionId.zk, false, default(Scalar));
			}
		}

		Am.SetupCameras (false);
		Am.SetFrame (-111, false);

		// Only a real, non-instant mode change goes on to store the sun rotation.
		if (t || instant)
			yield break;
	
		// Store SunForce
		if (HasSunPosition ())
		{
			Light light = GetShadowingLight ();
			SunEuler = light.transform.localEulerAngles;
			// SunSide is set to 0 before ForceSunInBack compares it with the camera's transition
			// state.
			SunSide.Set (0);
			ForceSunInBack ();
		}
	}

	//::

	internal bool HasSunPosition()
	{
		return (SunEuler.y > -500f);
	}

	//::

	internal void ForceSunInBack()
	{
		// In 3D this acts only when the ForceSunInBack setting is on; in 2D it always proceeds.
		if (ForceSunFlag == false && fw == ViewKind.bdl)
			return;

		var h = CGameTe.ActiveCamera.TransitionState;
		
		if (h == SunSide)
			return;

		Light z = GetShadowingLight ();
		
		if (z == null)
			return;

		// The first call captures the light's current angles as the reference rotation.
		if (HasSunPosition () == false)
			SunEuler = z.transform.localEulerAngles;

		SunSide.Set ((int)h);
		var euler = SunEuler;

		// When the stored yaw's sign differs from the camera side, the applied yaw turns 180
		// degrees, so yaw -30 with side 1 becomes 150. SunEuler itself is unchanged.
		if (SunEuler.y * ((int)h) < 0f)
			euler.y += 180f;

		z.transform.localEulerAngles = euler;
	}

	/// <summary>
	/// One crowd member; ZoneToggleRoutine shows or hides only those marked Active.
	/// </summary>
	internal class Spectator
	{
		// Transforms
		internal Transform		Root;
		internal Transform		Pivot;
		internal Transform[]	Props = new Transform[2];

		// Renderer
		internal SkinnedMeshRenderer	Renderer;

		internal bool			Active;
		internal bool			Female;
		
		internal byte			Variant;
		internal byte			Kind;

		// Methods

		internal void Clear()
		{
			Root = Pivot = null;
			Renderer = null;
			ArrayFactory.bxh (Props);
		}

		internal void SetRendererEnabled(bool enabled)
		{
			Renderer.enabled = enabled;
		}
	}

	/// <summary>
	/// Seat area built as a new empty GameObject named after the descriptor zone's root, with a
	/// seat array sized to the zone's seat count whose entries start null.
	/// </summary>
	internal class SeatZone
	{
		// Components
		internal GameObject		Zone;			// Mesh + Skeleton
		internal MeshRenderer[]	ZoneRenderers;	// Mesh
		internal Spectator[]	Seats;

		// Methods
		internal SeatZone(CStadiumDesc.CSeatZone zone)
		{
			Zone = new GameObject (zone.m_Root.name);
			Seats = new Spectator[zone.m_Seat.Length];
		}

		internal void SetRenderersEnabled(bool enabled)
		{
			for (int x = 0; x < ZoneRenderers.Length; x++)
				ZoneRenderers[x].enabled = enabled;
		}

		// Locate Renderers for this zone
		internal void CacheRenderers()
		{
			// This must run before SetRenderersEnabled, which otherwise finds ZoneRenderers unset;
			// it collects renderers on all children.
			ZoneRenderers = Zone.GetComponentsInChildren<MeshRenderer>();
		}
	}

	/// <summary>
	/// One shared WaitForEndOfFrame instance serves every wait in ZoneToggleRoutine.
	/// </summary>
	static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
}
