/*
 * Holds one player's rig state on top of BoneChain, plus helpers for finding and scaling bones by
 * configured name and for mapping bone-space offsets into game space with y and z swapped.
 * CalibrateStrikePoints is the hub. It fills the per-action strike, reach and base points either
 * from string tables scaled by height or by posing the animator and reading the racket and
 * left-hand bones. From those points it derives offset bounds, Offset, Velocity and Shift.
 * Calibration moves the player to the origin and rewrites Timeline and CurrentLane, then restores
 * both from private copies. UpdateSkid separately paces skid effects from lateral speed and the
 * game clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal partial class AiController : BoneChain
{
	/// <summary>
	/// Allocates each array at a fixed size, then zeroes position, heading, input and blend values.
	/// The sizes are 42 stats, gains and previous attributes, 35 toggles, 14 outfit slots, 41
	/// actions, 11 strike, reach and base points, 7 trajectory sections, 32 ghost frames and a 2 by
	/// 350 snapshot pool. Toggles[HandIndex] starts at 0, and calibration multiplies x coordinates
	/// by it, so until it is set those x values come out as 0.
	/// </summary>
	public AiController()
	{
		this.Profile = new CoachRoster.CoachTournament.MatchStatistics();
		this.Stats = new Scalar[42];
		this.Gains = new Scalar[42];
		this.PrevAttributes = new Scalar[42];
		this.Toggles = new Scalar[35];
		this.Style = new Player();
		this.OutfitSlots = ArrayFactory.bwx<NamedTint>(14);
		this.Actions = ArrayFactory.bwx<AnimationInfo>(41);
		this.Timeline = new MotionState();
		this.CurrentLane = new MotionState();
		this.StrikePoints = ArrayFactory.bwx<FixedVector>(11);
		this.ReachPoints = ArrayFactory.bwx<FixedVector>(11);
		this.BasePoints = ArrayFactory.bwx<FixedVector>(11);
		this.CustomSweetDir = default(FixedVector);
		this.Velocity2 = default(FixedVector);
		this.Acceleration = default(FixedVector);
		this.PinLeft = default(FixedVector);
		this.PinRight = default(FixedVector);
		this.Counters = new int[4];
		this.Speeds = new int[2];
		this.SpeedLimits = new int[2];
		this.ComboCounts = new int[7];
		this.Rates = new Scalar[3];
		this.Limits = new int[10];
		this.Countries = new CGameSys.SettingHandle[10];
		this.Sections = ArrayFactory.bwx<AiController.BallTrajectory>(7);
		this.LastSection = new AiController.BallTrajectory();
		this.FinishSection = new AiController.BallTrajectory();
		this.CurrentSegment = new AiController.BallTrajectory();
		this.Direction = new Polarity();
		this.Ready = new Polarity();
		this.GhostOffset = Vector3.zero;
		this.Ghost = ArrayFactory.bwx<AiController.GhostFrame>(32);
		this.ActionStates = ArrayFactory.bwy<ActionState>(32, 2);
		this.Skins = new Dictionary<string, AiController.SkinSet>();
		this.Materials = new Dictionary<string, Material>();
		this.Pool = ArrayFactory.bwy<ShotSnapshot>(2, 350);
		this.PoolCursors = new int[2];
		this.SavedTimeline = new MotionState();
		this.SavedLane = new MotionState();
		this.Heading = 0;
		this.ModelConfig = null;
		this.BoneHandL = (this.BoneRacket = null);
		this.Mode = AiMode.None;
		this.BlendA = (this.BlendB = 0f);
		this.PrevWeight = (this.PrevHeight = -1);
		this.SteerTimer = 0;
		this.Velocity2.z = (this.Velocity2.y = (this.Velocity2.x = 0));
		this.BaseFrontCode = 0;
		this.PosZ = 0;
		this.PosY = (this.PosX = 0);
		this.Heading2 = (this.Input = 0);
		this.Phase = 0;
		for (int i = 0; i < 42; i++)
		{
			this.Stats[i] = 0;
		}
		for (int j = 0; j < 35; j++)
		{
			this.Toggles[j] = 0;
		}
		// Runs last because it iterates OutfitSlots, which is assigned above.
		this.ResetOutfitSlots();
	}

	/// <summary>
	/// Indexes the table by the action number modulo 11, so a mirrored action in 11..21 reads the
	/// same entry as its base action; for example, action 14 reads entry 3.
	/// </summary>
	internal static SurfaceKind GetActionSurface(ActionId action)
	{
		return AiController.ActionSurfaces[(int)action % 11];
	}

	/// <summary>
	/// Uses the same modulo-11 indexing as GetActionSurface and casts the table entry to int.
	/// </summary>
	internal static int GetActionSurfaceCode(ActionId action)
	{
		return (int)AiController.ActionSurfaceCodes[(int)action % 11];
	}

	/// <summary>
	/// PosX, PosY and PosZ read and write the components of Anchor5 directly. Setting them moves
	/// the anchor that GetActionWorldPosition adds to every action offset.
	/// </summary>
	internal Scalar PosX
	{
		get
		{
			return this.Anchor5.x;
		}
		set
		{
			this.Anchor5.x = value;
		}
	}

	internal Scalar PosY
	{
		get
		{
			return this.Anchor5.y;
		}
		set
		{
			this.Anchor5.y = value;
		}
	}

	internal Scalar PosZ
	{
		get
		{
			return this.Anchor5.z;
		}
		set
		{
			this.Anchor5.z = value;
		}
	}

	/// <summary>
	/// Called with the current steer sign. A reversal at high lateral speed arms a number of skid
	/// effects, and later calls fire them one at a time, spaced by the game clock, until the count
	/// runs out or the speed drops.
	/// </summary>
	internal void UpdateSkid(int steer)
	{
		// A skid can only be armed on the call where the steer sign changes, but SteerSign is
		// updated on every change, armed or not.
		if (steer != this.SteerSign)
		{
			// Arming needs a lateral speed of at least Tuning.Percent(350), more than 1000 clock
			// units since the last effect, and a new steer that is the reverse of the old one or
			// 0.
			if (MathUtil.Abs(this.Velocity2.x) >= Tuning.Percent(350) && CGameTe.GameClock > this.LastSkidTick + 1000)
			{
				if (steer == -this.SteerSign || steer == 0)
				{
					// The count grows with speed: lateral speed divided by Tuning.Percent(220),
					// passed through cly().
					this.SkidCount = (MathUtil.Abs(this.Velocity2.x) / Tuning.Percent(220)).cly();
				}
			}
			this.SteerSign = steer;
		}
		// Each repeat waits |Velocity2.x| * 40 clock units after the previous one, so faster
		// slides fire less often; a lateral speed of 5 gives a 200-unit gap.
		if (this.SkidCount != 0 && CGameTe.GameClock > this.LastSkidTick + MathUtil.Abs(this.Velocity2.x) * 40)
		{
			// If speed has fallen below Tuning.Percent(190), or GameCount is negative, the rest of
			// the count is discarded instead of fired.
			if (MathUtil.Abs(this.Velocity2.x) >= Tuning.Percent(190) && AiController.Game.GameCount >= 0)
			{
				// The angle choice depends only on whether Direction times the HUD lens is
				// positive.
				float angle = Tuning.cmz((this.Direction * AiController.Game.HudLayer.Lens > 0) ? Tuning.Percent(65) : Tuning.Percent(90));
				this.SkidCount--;
				this.LastSkidTick = CGameTe.GameClock.cly();
				// The sound id is 17 plus GameCount. The position argument is PosX divided by 16
				// and truncated to int.
				AiController.Game.TryCastSkill(this.Index, false, (SoundEffect)(17 + AiController.Game.GameCount), (int)(this.PosX.ToFloat() / 16f), true, 0, -1, angle);
				return;
			}
			this.SkidCount = 0;
		}
	}

	/// <summary>
	/// Always rewinds the snapshot pool cursors through ArrayFactory.bxh. With full set, it also
	/// empties skins, materials and outfit slots, resets the speed of all 41 actions and releases
	/// the shadow. Shadow is then nulled, so a second full clear skips the release.
	/// </summary>
	internal void Clear(bool full = false)
	{
		if (full)
		{
			this.ClearSkins();
			for (int i = 0; i < 41; i++)
			{
				this.Actions[i].ResetSpeed();
			}
			if (this.Shadow != null)
			{
				this.Shadow.Release();
				this.Shadow = null;
			}
		}
		ArrayFactory.bxh<int>(this.PoolCursors);
	}

	/// <summary>
	/// Used by the constructor and by ClearSkins.
	/// </summary>
	internal void ResetOutfitSlots()
	{
		foreach (NamedTint slot in this.OutfitSlots)
		{
			slot.Reset();
		}
	}

	/// <summary>
	/// Resolves a logical bone name by looking it up in the PlayerBones section of the active court
	/// setup, with the name itself as the final argument.
	/// </summary>
	internal static string GetBoneName(string name)
	{
		return CGameTe.ActiveCourtSetup.GetString("PlayerBones", name, name);
	}

	/// <summary>
	/// With a suffix, and when the plain name has no node, it first deactivates the plain name
	/// through the recursive call. It then searches downward from that suffix to 'a' for a suffixed
	/// node; for example, "Hair" with 'c' tries "Hairc", "Hairb", then "Haira". The first match is
	/// the one switched.
	/// </summary>
	internal void SetBoneActive(string name, bool active, char suffix = '\0')
	{
		if (suffix != '\0' && this.FindNode(name) == null)
		{
			this.SetBoneActive(name, false, '\0');
			while (suffix >= 'a')
			{
				string text = name + suffix;
				if (this.FindNode(text) != null)
				{
					name = text;
					break;
				}
				// For a name ending in 't', only the given suffix is tried. If that misses, the
				// method returns without activating anything.
				if (name[name.Length - 1] == 't')
				{
					return;
				}
				suffix -= '\u0001';
			}
			// After a break, suffix is still at least 'a', so this fails only when the search ran
			// past 'a' without a match.
			Assert.IsTrue(suffix >= 'a', string.Empty);
		}
		this.SetNodeActive(name, active, true);
	}

	/// <summary>
	/// Maps the name through GetBoneName first, so callers pass logical names such as "Head".
	/// </summary>
	internal void SetBoneScale(string name, float scale, bool recursive = false)
	{
		name = AiController.GetBoneName(name);
		this.SetNodeScale(name, scale, recursive);
	}

	/// <summary>
	/// Returns null for a missing bone and logs a warning with the resolved name and the player
	/// Index. FindBoneTransform depends on that null.
	/// </summary>
	internal BoneChain.BoneNode FindBone(string name)
	{
		name = AiController.GetBoneName(name);
		BoneChain.BoneNode node = this.FindNode(name);
		if (node == null)
		{
			Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[]
			{
				name,
				this.Index
			});
		}
		return node;
	}

	internal Transform FindBoneTransform(string name)
	{
		BoneChain.BoneNode node = this.FindBone(name);
		if (node != null)
		{
			return node.Bone;
		}
		return null;
	}

	/// <summary>
	/// Same lookup as FindBone, returning a node index. A missing bone gives a negative index plus
	/// the same warning.
	/// </summary>
	internal int FindBoneIndex(string name)
	{
		name = AiController.GetBoneName(name);
		int index = this.FindNodeIndex(name);
		if (index < 0)
		{
			Debug.LogWarningFormat("Warning: bone '{0}' not found for player {1:D}\n", new object[]
			{
				name,
				this.Index
			});
		}
		return index;
	}

	/// <summary>
	/// The racket factor is 2 / (body + 1). A body factor of 3 gives 0.5, and a body factor of 1
	/// gives exactly 1, so the racket only shrinks when the body is enlarged.
	/// </summary>
	internal static void GetBozoScales(out Scalar bodyScale, out Scalar racketScale)
	{
		bodyScale = Tuning.Percent(275);
		racketScale = 2 / (bodyScale + 1);
	}

	/// <summary>
	/// Scales head, both feet and both hands by the body factor and the racket by the racket
	/// factor, including children because recursive is true.
	/// </summary>
	internal void Bozo()
	{
		Scalar bodyScale;
		Scalar racketScale;
		AiController.GetBozoScales(out bodyScale, out racketScale);
		float num = bodyScale.ToFloat();
		float num2 = racketScale.ToFloat();
		// When the BozoMode bit is clear in MainGame's mask, the reciprocals are applied instead;
		// a factor of 3 becomes 1/3. This reads CGameTe.MainGame, while CalibrateStrikePoints
		// reads AiController.Game.
		if ((CGameTe.MainGame.lj & ButtonMask.BozoMode) == 0)
		{
			num = 1f / num;
			num2 = 1f / num2;
		}
		this.SetBoneScale("Head", num, true);
		this.SetBoneScale("FootL", num, true);
		this.SetBoneScale("FootR", num, true);
		this.SetBoneScale("HandL", num, true);
		this.SetBoneScale("HandR", num, true);
		this.SetBoneScale("Racket", num2, true);
	}

	/// <summary>
	/// Converts a FixedVector offset to a Vector3 via cmw and multiplies by 0.01. It divides by
	/// Stretch times the node scale from GetNodeScale, applies the bone's TransformPoint, swaps y
	/// and z, and multiplies by 100.
	/// </summary>
	internal void BoneToWorld(BoneChain.BoneNode node, FixedVector local, out Vector3 world)
	{
		Vector3 vector = Tuning.cmw(ref local) * 0.01f;
		vector /= (this.Stretch * BoneChain.GetNodeScale(node));
		world = node.Bone.TransformPoint(vector);
		// After the swap, Unity's y component sits in z and z in y; calibration later treats z as
		// height.
		Helpers.Swap<float>(ref world.y, ref world.z);
		world *= 100f;
	}

	/// <summary>
	/// Same pipeline as BoneToWorld, but the point goes through the supplied matrix instead of the
	/// bone's transform. The node only supplies its scale.
	/// </summary>
	internal void BoneToMatrix(BoneChain.BoneNode node, FixedVector local, out Vector3 world, ref Matrix4x4 matrix)
	{
		Vector3 vector = Tuning.cmw(ref local) * 0.01f;
		vector /= (this.Stretch * BoneChain.GetNodeScale(node));
		world = matrix.MultiplyPoint3x4(vector);
		Helpers.Swap<float>(ref world.y, ref world.z);
		world *= 100f;
	}

	/// <summary>
	/// Converts BoneToWorld's result back to fixed point with Tuning.FromVector3. BoneToMatrixFixed
	/// wraps BoneToMatrix the same way.
	/// </summary>
	internal void BoneToWorldFixed(BoneChain.BoneNode node, FixedVector local, out FixedVector result)
	{
		Vector3 world;
		this.BoneToWorld(node, local, out world);
		result = Tuning.FromVector3(ref world);
	}

	internal void BoneToMatrixFixed(BoneChain.BoneNode node, FixedVector local, out FixedVector result, ref Matrix4x4 matrix)
	{
		Vector3 world;
		this.BoneToMatrix(node, local, out world, ref matrix);
		result = Tuning.FromVector3(ref world);
	}

	/// <summary>
	/// Takes a Vector3 directly, so it skips the cmw conversion. It otherwise scales, transforms,
	/// swaps y and z, and rescales like BoneToWorld.
	/// </summary>
	internal void BoneVectorToWorld(BoneChain.BoneNode node, Vector3 local, out Vector3 world)
	{
		local *= 0.01f;
		local /= (this.Stretch * BoneChain.GetNodeScale(node));
		world = node.Bone.TransformPoint(local);
		Helpers.Swap<float>(ref world.y, ref world.z);
		world *= 100f;
	}

	/// <summary>
	/// Matrix counterpart of BoneVectorToWorld; the node only contributes its scale.
	/// </summary>
	internal void BoneVectorToMatrix(BoneChain.BoneNode node, Vector3 local, out Vector3 world, ref Matrix4x4 matrix)
	{
		local *= 0.01f;
		local /= (this.Stretch * BoneChain.GetNodeScale(node));
		world = matrix.MultiplyPoint3x4(local);
		Helpers.Swap<float>(ref world.y, ref world.z);
		world *= 100f;
	}

	/// <summary>
	/// Returns ModelScale * height / 185, computed as ModelScale divided by 185 / height. A height
	/// of 200 gives a ratio of 0.925 and a result about 1.081 times ModelScale; the default 185
	/// returns ModelScale unchanged.
	/// </summary>
	internal Scalar GetHeightScale()
	{
		// The height comes from the model config's "Height" key with "185" passed as its default.
		// Without a config, Tuning.cmn(185) is used.
		Scalar height = (this.ModelConfig != null) ? new Scalar(this.ModelConfig.GetString("Height", "185", true)) : Tuning.cmn(185);
		Scalar ratio = 185 / height;
		return this.ModelScale / ratio;
	}

	/// <summary>
	/// Fills StrikePoints, ReachPoints and BasePoints, one per action 0..10. It then derives the
	/// offset bounds, Adjust values, hand throw and bounce data, Offset, Velocity, Shift and
	/// ShiftHigh. The racket-bone path moves the player to the origin and changes Timeline and
	/// CurrentLane, so the current pose is saved first and restored before that path returns.
	/// </summary>
	internal void CalibrateStrikePoints()
	{
		Scalar posX = this.PosX;
		Scalar posY = this.PosY;
		Scalar posZ = this.PosZ;
		Scalar heading = this.Heading;
		int directionSign = (int)this.Direction;
		this.SavedTimeline.CopyFrom(this.Timeline);
		this.SavedLane.CopyFrom(this.CurrentLane);
		// These defaults come from Unit. The racket-bone path later replaces Adjust, AdjustA and
		// AdjustB with reach-point heights; AdjustC keeps its default.
		this.AdjustC = 240 * this.Unit;
		this.AdjustB = (this.AdjustA = (this.Adjust = 300 * this.Unit));
		// The bounds start at -50 and 50, so the widened ranges below always cover at least that
		// span.
		this.MinOffset = (this.MinHighOffset = (this.MinSideOffset = -50));
		this.MaxOffset = (this.MaxHighOffset = (this.MaxSideOffset = 50));
		this.CurrentLane.Action = ActionId.Rest;
		int num = 0;
		// The RealStrikeSpan setting (0 when unset) selects the source. 0 allows the tables unless
		// BozoMode is on, and 2 blocks the tables even with a backhand override.
		int strikeSpan = Helpers.Settings.GetInt("Game", "RealStrikeSpan", 0, true);
		Scalar scale = this.GetHeightScale();
		if (((AiController.Game.lj & ButtonMask.BozoMode) == 0 && strikeSpan == 0) || AiController.Game.HasBackhandOverride)
		{
			// num records which source filled the points. It is 0 if no table pass ran, 1 after a
			// table pass, and -1 once a custom sweet spot replaced entry 8.
			if (strikeSpan != 2)
			{
				num = 1;
				for (int j = 0; j < 11; j++)
				{
					FixedVector servePosition;
					FixedVector serveDirection;
					// A custom sweet spot with positive height overrides only entry 8. It also
					// sets num to -1, which later skips all animation sampling.
					if (j == 8 && this.CustomSweetSpot.z > 0)
					{
						servePosition = this.CustomSweetSpot;
						serveDirection = this.CustomSweetDir;
						num = -1;
					}
					else
					{
						// The tables hold numbers as strings, which are parsed into Scalar values
						// one component at a time.
						servePosition.x = new Scalar(AiController.ServeLocalPositions[j][0]);
						servePosition.y = new Scalar(AiController.ServeLocalPositions[j][1]);
						servePosition.z = new Scalar(AiController.ServeLocalPositions[j][2]);
						serveDirection.x = new Scalar(AiController.ServeLocalDirections[j][0]);
						serveDirection.y = new Scalar(AiController.ServeLocalDirections[j][1]);
						serveDirection.z = new Scalar(AiController.ServeLocalDirections[j][2]);
					}
					serveDirection.Normalize();
					// Strike point = table position scaled by height, plus the normalized
					// direction times ForehandPosition.y times HeadScale.
					this.StrikePoints[j] = servePosition * scale + serveDirection * AiController.ForehandPosition.y * this.HeadScale;
					// The x component is mirrored by the hand toggle, so stored points share one
					// handed frame.
					this.StrikePoints[j].x *= this.Toggles[HandIndex];
					FixedVector returnPosition;
					returnPosition.x = new Scalar(AiController.ReturnLocalPositions[j][0]);
					returnPosition.y = new Scalar(AiController.ReturnLocalPositions[j][1]);
					returnPosition.z = new Scalar(AiController.ReturnLocalPositions[j][2]);
					FixedVector returnDirection;
					returnDirection.x = new Scalar(AiController.ReturnLocalDirections[j][0]);
					returnDirection.y = new Scalar(AiController.ReturnLocalDirections[j][1]);
					returnDirection.z = new Scalar(AiController.ReturnLocalDirections[j][2]);
					returnDirection.Normalize();
					// BasePoints are written only here, so the racket-bone sampling below leaves
					// them as they were.
					this.BasePoints[j] = returnPosition * scale;
					this.BasePoints[j].x *= this.Toggles[HandIndex];
					this.ReachPoints[j] = returnPosition * scale + returnDirection * AiController.BackhandPosition.y * this.HeadScale;
					this.ReachPoints[j].x *= this.Toggles[HandIndex];
				}
			}
		}
		// With a racket bone, the model is posed at the origin, facing 180 degrees about y with
		// Direction +1. Points are then measured from bone positions.
		if (this.BoneRacket != null)
		{
			this.Heading = 0;
			this.PosZ = 0;
			this.PosY = (this.PosX = 0);
			this.SlowTimer = (this.SlowFactor = 0f);
			this.Direction.Set(1);
			this.Root.transform.localPosition = Vector3.zero;
			this.Root.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			FixedVector origin = new FixedVector(0, 0, 0);
			FixedVector up = new FixedVector(0, 1, 0);
			Scalar bodyScale;
			Scalar racketScale;
			AiController.GetBozoScales(out bodyScale, out racketScale);
			// When num is 0, all 11 actions are sampled. When num is 1, only action 8 is sampled
			// and its sweet spot is logged. When num is -1, sampling is skipped and the table
			// values stand.
			if (num >= 0)
			{
				for (int k = 0; k < 11; k++)
				{
					if (num != 0)
					{
						// Forcing k to 8 makes the single pass sample action 8; the break below
						// then ends the loop.
						k = 8;
					}
					// The strike point is read at InfoValues[0]. Animator.Update(0f) applies the
					// pose without advancing time, so the bone reflects it immediately.
					this.Animator.PlayInFixedTime((ActionId)k, this.Actions[k].InfoValues[0].ToFloat(), 0);
					this.Animator.Animator.Update(0f);
					// In BozoMode the racket has been shrunk by Bozo, so the racket-space offset
					// uses the same factor.
					Scalar racketFactor = ((AiController.Game.lj & ButtonMask.BozoMode) != 0) ? racketScale : 1;
					this.BoneToWorldFixed(this.BoneRacket, AiController.ForehandPosition * this.HeadScale * racketFactor, out this.StrikePoints[k]);
					// The reach point uses time InfoValues[1], and the animation is only replayed
					// when that differs from the strike time.
					if (this.Actions[k].InfoValues[1] != this.Actions[k].InfoValues[0])
					{
						this.Animator.PlayInFixedTime((ActionId)k, this.Actions[k].InfoValues[1].ToFloat(), 0);
						this.Animator.Animator.Update(0f);
					}
					this.BoneToWorldFixed(this.BoneRacket, AiController.BackhandPosition * this.HeadScale * racketFactor, out this.ReachPoints[k]);
					if (num != 0)
					{
						Vector3 sweetSpot;
						// The sweet spot is the racket origin, and its direction is the racket's
						// local up point minus that origin.
						this.BoneToWorld(this.BoneRacket, origin, out sweetSpot);
						Vector3 sweetDirection;
						this.BoneToWorld(this.BoneRacket, up, out sweetDirection);
						sweetDirection -= sweetSpot;
						sweetSpot /= scale.ToFloat();
						sweetDirection.Normalize();
						Debug.LogFormat("===> Service Sweet Spot : copy the line(s) below to 'Service/Service{0:D2}.txt' <==\n", new object[]
						{
							this.Style.ServiceStyles[0] + 1
						});
						Debug.LogFormat("SweetSpot: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]
						{
							sweetSpot.x * this.Toggles[HandIndex].ToFloat(),
							sweetSpot.y,
							sweetSpot.z,
							sweetDirection.x * this.Toggles[HandIndex].ToFloat(),
							sweetDirection.y,
							sweetDirection.z
						});
						break;
					}
				}
			}
			// Widens the bounds with every strike point's x. Entries 9 and 10 also feed the high
			// bounds, and the two entries selected by Toggles[32] and 3 + Toggles[31] feed the
			// side bounds.
			for (int l = 0; l < 11; l++)
			{
				this.MinOffset = MathUtil.Min(this.MinOffset, this.StrikePoints[l].x);
				this.MaxOffset = MathUtil.Max(this.MaxOffset, this.StrikePoints[l].x);
				if (l == 9 || l == 10)
				{
					this.MinHighOffset = MathUtil.Min(this.MinHighOffset, this.StrikePoints[l].x);
					this.MaxHighOffset = MathUtil.Max(this.MaxHighOffset, this.StrikePoints[l].x);
				}
				else if (l == (int)this.Toggles[32] || l == 3 + (int)this.Toggles[31])
				{
					// An index that is also 9 or 10 only updates the high bounds, because of the
					// else.
					this.MinSideOffset = MathUtil.Min(this.MinSideOffset, this.StrikePoints[l].x);
					this.MaxSideOffset = MathUtil.Max(this.MaxSideOffset, this.StrikePoints[l].x);
				}
				// Adjust and AdjustA take the height of reach point 6, and AdjustB takes the
				// height of reach point 7.
				if (l == 6)
				{
					this.Adjust = (this.AdjustA = this.ReachPoints[l].z);
				}
				if (l == 7)
				{
					this.AdjustB = this.ReachPoints[l].z;
				}
			}
			// A hand position with z at or below 0 counts as unmeasured. Only unmeasured positions
			// are written, even when num being 0 forces the loop to run.
			if (this.ThrowHandPos.z <= 0 || this.BounceHandPos.z <= 0 || num == 0)
			{
				FixedVector handUp = new FixedVector(0, 1, 0);
				FixedVector handOffset = new FixedVector(AiController.Anchor2.x, 0, 0);
				for (int m = 0; m < 2; m++)
				{
					// Pass 0 samples action 8 at InfoValues[2] for the throw hand. Pass 1 samples
					// action 23 at InfoValues[3] for the bounce hand.
					ActionId action = (ActionId)((m == 0) ? 8 : 23);
					// The time is nudged forward by FallbackTimeStep times Tuning.Percent(75).
					Scalar time = this.Actions[(int)action].InfoValues[(m == 0) ? 2 : 3] + CGameTe.FallbackTimeStep * Tuning.Percent(75);
					this.Animator.PlayInFixedTime(action, time.ToFloat(), 0);
					this.Animator.Animator.Update(0f);
					if (m == 0)
					{
						if (this.ThrowHandPos.z <= 0)
						{
							FixedVector handOrigin;
							this.BoneToWorldFixed(this.BoneHandL, origin, out handOrigin);
							this.BoneToWorldFixed(this.BoneHandL, handUp, out this.ThrowHandDir);
							this.BoneToWorldFixed(this.BoneHandL, handOffset * scale, out this.ThrowHandPos);
							// The direction is the hand's local up point minus its origin,
							// normalized.
							this.ThrowHandDir -= handOrigin;
							this.ThrowHandDir.Normalize();
							this.ThrowHandDir.x *= this.Toggles[HandIndex];
							// The stored position is divided by scale and mirrored by the hand
							// toggle, giving height-independent values in the same frame as the
							// logged lines.
							this.ThrowHandPos /= scale;
							this.ThrowHandPos.x *= this.Toggles[HandIndex];
							if (num == 0)
							{
								Debug.LogFormat("===> Service HandThrow : copy the line below to 'Service/Service{0:D2}.txt' <==\n", new object[]
								{
									this.Style.ServiceStyles[0] + 1
								});
							}
							Debug.LogFormat("HandThrow: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]
							{
								this.ThrowHandPos.x.ToFloat(),
								this.ThrowHandPos.y.ToFloat(),
								this.ThrowHandPos.z.ToFloat(),
								this.ThrowHandDir.x.ToFloat(),
								this.ThrowHandDir.y.ToFloat(),
								this.ThrowHandDir.z.ToFloat()
							});
							continue;
						}
					}
					else if (this.BounceHandPos.z <= 0)
					{
						FixedVector handOrigin2;
						this.BoneToWorldFixed(this.BoneHandL, origin, out handOrigin2);
						this.BoneToWorldFixed(this.BoneHandL, handUp, out this.BounceHandDir);
						this.BoneToWorldFixed(this.BoneHandL, handOffset * scale, out this.BounceHandPos);
						this.BounceHandDir -= handOrigin2;
						this.BounceHandDir.Normalize();
						this.BounceHandDir.x *= this.Toggles[HandIndex];
						this.BounceHandPos /= scale;
						this.BounceHandPos.x *= this.Toggles[HandIndex];
						Debug.LogFormat("===> Service HandBounce : copy the line below to 'ServiceWaiting/ServiceWaiting{0:D2}.txt' <==\n", new object[]
						{
							this.Style.ServiceStyles[0] + 1
						});
						Debug.LogFormat("HandBounce: {0:f1} {1:f1} {2:f1} {3:f3} {4:f3} {5:f3}\n", new object[]
						{
							this.BounceHandPos.x.ToFloat(),
							this.BounceHandPos.y.ToFloat(),
							this.BounceHandPos.z.ToFloat(),
							this.BounceHandDir.x.ToFloat(),
							this.BounceHandDir.y.ToFloat(),
							this.BounceHandDir.z.ToFloat()
						});
						continue;
					}
				}
			}
			// Local copies are mirrored so the stored hand data stays unchanged.
			FixedVector throwDirection = this.ThrowHandDir;
			FixedVector bounceDirection = this.BounceHandDir;
			throwDirection.x *= this.Toggles[HandIndex];
			bounceDirection.x *= this.Toggles[HandIndex];
			this.Offset = this.ThrowHandPos * scale;
			// ThrowHandPos was already mirrored once when stored, so when the toggle is 1 or -1
			// this second multiplication cancels and returns the world side.
			this.Offset.x *= this.Toggles[HandIndex];
			// Offset is the throw hand position pushed 4 * scale along the throw direction and
			// raised by 5 in z. Velocity is built the same way from the bounce hand, without the
			// lift.
			this.Offset += throwDirection * scale * 4;
			this.Offset.z += 5;
			this.Velocity = this.BounceHandPos * scale;
			this.Velocity.x *= this.Toggles[HandIndex];
			this.Velocity += bounceDirection * scale * 4;
			// Restores the position, heading, direction and motion state saved on entry, then
			// plays the animation again.
			this.PosX = posX;
			this.PosY = posY;
			this.PosZ = posZ;
			this.Heading = heading;
			this.Direction.Set(directionSign);
			this.Timeline.CopyFrom(this.SavedTimeline);
			this.CurrentLane.CopyFrom(this.SavedLane);
			this.PlayAnimation(-1, false);
			// Shift is half the width difference between the two side reach points, signed by the
			// hand toggle. ShiftHigh does the same for reach points 9 and 10.
			this.Shift = MathUtil.Abs(this.ReachPoints[(int)this.Toggles[32]].x) - MathUtil.Abs(this.ReachPoints[3 + (int)this.Toggles[31]].x);
			this.Shift *= Tuning.Percent(50) * this.Toggles[HandIndex];
			this.ShiftHigh = MathUtil.Abs(this.ReachPoints[9].x) - MathUtil.Abs(this.ReachPoints[10].x);
			this.ShiftHigh *= Tuning.Percent(50) * this.Toggles[HandIndex];
			return;
		}
		// Without a racket bone, every strike point is set to (125, 50, 20), and each reach point
		// copies it with x set to 150. Any table values are replaced, and the bounds and hand data
		// keep their earlier values.
		for (int n = 0; n < 11; n++)
		{
			this.StrikePoints[n].x = 125;
			this.StrikePoints[n].y = 50;
			this.StrikePoints[n].z = 20;
			this.ReachPoints[n] = this.StrikePoints[n];
			this.ReachPoints[n].x = 150;
		}
	}

	/// <summary>
	/// Mirrors the action's x and y by Direction and adds the anchor. An offset of (10, 5, 3) with
	/// Direction -1 at anchor (100, 0, 0) gives (90, -5, 3).
	/// </summary>
	internal FixedVector GetActionWorldPosition(ActionId action)
	{
		FixedVector result = this.GetActionOffset(action);
		result.x *= this.Direction;
		result.y *= this.Direction;
		result += this.Anchor5;
		return result;
	}

	/// <summary>
	/// Empties both dictionaries and resets the outfit slots; Clear(true) calls it.
	/// </summary>
	internal void ClearSkins()
	{
		this.Skins.Clear();
		this.Materials.Clear();
		this.ResetOutfitSlots();
	}

	/// <summary>
	/// Actions 11 through 21 are treated as mirrored copies of actions 0 through 10.
	/// </summary>
	internal static bool IsMirroredAction(ActionId action)
	{
		return (int)action >= 11 && (int)action < 22;
	}

	/// <summary>
	/// Subtracts 11 from mirrored actions, so 15 becomes 4; every other action comes back
	/// unchanged.
	/// </summary>
	internal static ActionId GetBaseAction(ActionId action)
	{
		if (!AiController.IsMirroredAction(action))
		{
			return action;
		}
		return action - 11;
	}

	/// <summary>
	/// Searches every list registered for the base action and returns the first entry whose name
	/// matches, ignoring case under the invariant culture. It also returns the entry's acceleration
	/// clip name, or null if it has none.
	/// </summary>
	internal static CAnimList.CAnimInfo FindAnim(ActionId action, string name, out string accelerationName, string source, string fallback = null, bool quiet = false)
	{
		foreach (CAnimList current in AiController.AnimLists[(int)AiController.GetBaseAction(action)])
		{
			for (int i = 0; i < current.m_List.Length; i++)
			{
				CAnimList.CAnimInfo cAnimInfo = current.m_List[i];
				// An entry with an empty name is matched by its strike clip's name.
				string text = (cAnimInfo.m_Name.Length > 0) ? cAnimInfo.m_Name : cAnimInfo.m_Strike.name;
				if (text.Equals(name, StringComparison.InvariantCultureIgnoreCase))
				{
					accelerationName = ((cAnimInfo.m_Acceleration != null) ? cAnimInfo.m_Acceleration.name : null);
					return cAnimInfo;
				}
			}
		}
		if (!quiet)
		{
			Debug.LogWarningFormat("Can't find Player Anim '{0}' (from '{1}')", new object[]
			{
				name,
				source ?? "<CAnimList>"
			});
		}
		// One retry with the fallback name. That call passes no further fallback and quiet as
		// false, so it warns again if the fallback is also missing.
		if (fallback != null && fallback != name)
		{
			return AiController.FindAnim(action, fallback, out accelerationName, source, null, false);
		}
		accelerationName = null;
		return null;
	}

	/// <summary>
	/// Equals the length the constructor gives ComboCounts.
	/// </summary>
	internal const int ComboSlots = 7;

	internal const int FirstLevel = 1;

	internal const int PlayerCount = 2;

	internal const int SmallStep = 10;

	internal const int TrailLength = 50;

	internal const int PresetSlotCount = 13;

	/// <summary>
	/// Index into Toggles of the value used to mirror x coordinates throughout calibration.
	/// </summary>
	internal const int HandIndex = 30;

	internal const int MinLean = -5;

	internal const int DampingFactor = 15;

	internal const int DefaultStyle = 0;

	internal const int BoostThreshold = 12;

	internal const int RecoveryFrames = 7;

	internal const int UnitStep = 1;

	internal const int LargeStep = 250;

	internal const int SideCount = 2;

	internal const int HalfRange = 50;

	internal const int BufferSize = 256;

	internal const int MaxHeight = 215;

	internal const int BaseHeight = 150;

	internal const int NoTarget = -1000;

	internal const float ServeLead = 75f;

	internal static CourtScene Game;

	internal static string[] ShotNames;

	/// <summary>
	/// Backing store for PosX, PosY and PosZ.
	/// </summary>
	internal FixedVector Anchor5;

	internal RacketRig Audio;

	internal static FixedVector ForehandPosition;

	internal static FixedVector BackhandPosition;

	internal static FixedVector Anchor2;

	internal static int[] BaseCosts;

	internal static int[] CostScales;

	internal static Scalar ForehandPower;

	internal static Scalar SweetSpotGain;

	internal static Scalar ServePower;

	internal static Scalar ReferenceSpeed;

	internal static Scalar Guard;

	internal static Scalar RoundClock;

	internal static Scalar BaseAcceleration;

	internal static Scalar Bonus;

	internal static Scalar LowLimit;

	internal static Scalar HighLimit;

	internal static Scalar[] RecentShots;

	internal static Scalar[] AnimationWeights;

	internal static Scalar[] ForehandStrokeMask;

	internal static Scalar[] BackhandStrokeMask;

	internal static Scalar[] VolleyStrokeMask;

	internal static ShotSettings Owner;

	internal static float LastPower;

	internal static float LastPrecision;

	internal static float LastDiff;

	internal static float LastSpot;

	internal static float LastSpin;

	internal static float LastLift;

	internal static float AnimState;

	internal static float SavedCounter;

	internal static float LastSpeed;

	internal static float LastLongitudinalForce;

	internal static float LastLateralForce;

	internal static float DebugPosX;

	internal static float DebugPosY;

	internal static float DebugInputA;

	internal static float DebugInputB;

	internal static float DebugInputC;

	internal static float DebugPrecision;

	internal static Vector3 LastProbe;

	internal static string[] ShotTypeNames;

	internal AnimatorOverrideController AnimOverride;

	internal CoachRoster.CoachTournament.MatchStatistics Profile;

	internal Scalar[] Stats;

	internal Scalar[] Gains;

	internal Scalar[] PrevAttributes;

	/// <summary>
	/// Holds 35 values. Index 30 (HandIndex) mirrors x, and indices 31 and 32 pick the side strike
	/// points in calibration.
	/// </summary>
	internal Scalar[] Toggles;

	internal Scalar Drag;

	internal Scalar Mass;

	internal Scalar LevelBonus;

	internal Scalar ModelScale;

	internal Scalar Weight;

	internal Scalar LearnRate;

	internal Scalar LearnScale;

	internal Scalar SecondLearnScale;

	internal Scalar Skill;

	internal Scalar Experience;

	internal Scalar NextExperience;

	internal Player Style;

	internal NamedTint[] OutfitSlots;

	internal bool Loaded;

	internal bool ForceReload;

	internal bool PrevForceReload;

	internal bool Visible;

	internal bool IsAssisted;

	internal bool MenuMode;

	internal AnimationInfo[] Actions;

	internal AnimatorPlayer Animator;

	internal CMenuObject3d MenuObject;

	internal MotionState Timeline;

	internal MotionState CurrentLane;

	internal IniFile.IniSection ModelConfig;

	internal BoneChain.BoneNode BoneHandL;

	internal BoneChain.BoneNode BoneRacket;

	internal BoneChain.BoneNode BonePelvis;

	internal BoneChain.BoneNode BoneBase;

	internal BoneChain.BoneNode BoneHead;

	internal BoneChain.BoneNode BoneNeck;

	internal BoneChain.BoneNode BoneUpperSpine;

	internal BoneChain.BoneNode BoneSpine;

	internal BoneChain.BoneNode BoneThighL;

	internal BoneChain.BoneNode BoneThighR;

	internal BoneChain.BoneNode BoneClavicleL;

	internal BoneChain.BoneNode BoneClavicleR;

	internal BoneChain.BoneNode BoneRacketMesh;

	internal BoneChain.BoneNode BoneRacketVisible;

	internal Vector3 RacketLocalPos;

	internal Vector3 ClavicleLPos;

	internal Vector3 ClavicleRPos;

	internal Quaternion RacketLocalRot;

	/// <summary>
	/// StrikePoints, ReachPoints and BasePoints each have 11 entries, one per action 0..10, filled
	/// by CalibrateStrikePoints.
	/// </summary>
	internal FixedVector[] StrikePoints;

	internal FixedVector[] ReachPoints;

	internal FixedVector[] BasePoints;

	/// <summary>
	/// Derived at the end of the racket-bone calibration from ThrowHandPos and ThrowHandDir;
	/// Velocity is derived the same way from the bounce hand.
	/// </summary>
	internal FixedVector Offset;

	/// <summary>
	/// ThrowHandPos and BounceHandPos are kept divided by the height scale and mirrored. A z at or
	/// below 0 makes calibration measure the value again.
	/// </summary>
	internal FixedVector ThrowHandPos;

	internal FixedVector ThrowHandDir;

	internal FixedVector Velocity;

	internal FixedVector BounceHandPos;

	internal FixedVector BounceHandDir;

	/// <summary>
	/// When its z is positive, it replaces table entry 8 and turns off animation sampling in
	/// calibration.
	/// </summary>
	internal FixedVector CustomSweetSpot;

	internal FixedVector CustomSweetDir;

	internal FixedVector ArcTarget;

	internal FixedVector PreviousPos;

	internal FixedVector Velocity2;

	internal FixedVector Acceleration;

	internal FixedVector PinLeft;

	internal FixedVector PinRight;

	internal int Phase;

	internal int LastAction;

	internal int ReplayIndex;

	internal int ReplayOffset;

	internal int[] Counters;

	internal int[] Speeds;

	internal int[] SpeedLimits;

	internal float BlendA;

	internal float BlendB;

	internal float BlendC;

	internal float BlendD;

	internal float BlendTime;

	internal Scalar BaseLeftCode;

	internal Scalar BaseRightCode;

	internal Scalar BaseFrontCode;

	internal Scalar Input;

	internal Scalar Heading2;

	internal Scalar InputX;

	internal Scalar InputY;

	internal Scalar InputScale;

	internal Scalar ActionTimer;

	internal Scalar LastScore;

	internal Scalar LastHit;

	internal Scalar PrevHeight;

	internal Scalar PrevWeight;

	internal Scalar Height;

	internal Scalar LastPrecisionValue;

	internal bool Engaged;

	internal bool Strike;

	internal bool IsCharging;

	internal bool Flagged;

	internal bool Pending;

	internal bool Dashing;

	internal bool Stopped;

	internal int AimTimer;

	internal int AltAimTimer;

	internal int PressFrame;

	internal int PressCount;

	internal int Index;

	/// <summary>
	/// Number of skid effects still to fire; UpdateSkid arms it and counts it down.
	/// </summary>
	internal int SkidCount;

	/// <summary>
	/// Game clock of the last skid effect, used for both the arming gap and the repeat spacing.
	/// </summary>
	internal int LastSkidTick;

	internal int Target;

	internal int[] ComboCounts;

	internal int Phase2;

	internal int Phase3;

	internal SceneObject Effects;

	internal SceneObject Shadow;

	internal ParticleSystem Sparks;

	internal TweenObject AimLeft;

	internal TweenObject AimRight;

	internal int Cooldown;

	internal Scalar ManeuverTimer;

	internal Scalar BrakeTime;

	internal Scalar Pace;

	internal Scalar CurveSource;

	internal Scalar Drive;

	internal Scalar Brake;

	internal Scalar ScaleFactor;

	internal Scalar Reserve;

	internal Scalar BoostAmount;

	internal Scalar Boost2;

	internal Scalar Height2;

	/// <summary>
	/// Shift and ShiftHigh are set at the end of the racket-bone calibration path.
	/// </summary>
	internal Scalar Shift;

	internal Scalar ShiftHigh;

	internal Scalar Armed;

	internal Scalar Countdown;

	internal Scalar Fatigue;

	internal Scalar Boost;

	internal Scalar FatigueRate;

	internal Scalar RecoveryRate;

	internal Scalar MaxFatigue;

	internal Scalar Bonus2;

	internal Scalar LeanTarget;

	internal Scalar Lean;

	internal Scalar LeanSpeed;

	internal Scalar Aim;

	internal Scalar LastBrakeTick;

	internal Scalar Cooldown2;

	internal Scalar AimSpeed;

	internal Scalar AimLimit;

	internal Scalar Score;

	internal Scalar LastHit2;

	internal Scalar[] Rates;

	internal CGameSys.SettingHandle HomeCountry;

	internal CGameSys.SettingHandle BirthCountry;

	internal CGameSys.SettingHandle TeamCountry;

	internal CGameSys.SettingHandle Display;

	internal CGameSys.SettingHandle FlagCountry;

	internal bool Finished;

	internal int Step;

	internal Scalar Timer;

	internal BallController.TrajectoryPoint Cursor;

	internal int[] Limits;

	internal int StateMask;

	internal int LimitCount;

	internal CGameSys.SettingHandle[] Countries;

	internal CGameSys.SettingHandle SelectedCountry;

	internal Scalar Spread;

	internal Scalar SpreadBase;

	internal Scalar SpreadMin;

	internal Scalar SpreadMax;

	internal Scalar SpreadRate;

	internal Scalar SpreadDecay;

	internal bool Sliding;

	internal bool Slid;

	/// <summary>
	/// Equals the length the constructor gives Sections.
	/// </summary>
	internal const int SectionCount = 7;

	internal AiController.BallTrajectory[] Sections;

	internal AiController.BallTrajectory LastSection;

	internal AiController.BallTrajectory FinishSection;

	internal AiController.BallTrajectory CurrentSegment;

	internal Polarity Direction;

	internal Polarity Ready;

	internal Scalar Anchor3;

	internal Scalar BackReach;

	internal Scalar Heading;

	internal Scalar SavedSteer;

	internal Scalar HeadingBase;

	internal Scalar SteerTimer;

	internal Scalar Unit;

	internal Scalar HeadScale;

	internal Scalar Adjust;

	internal Scalar AdjustA;

	internal Scalar AdjustB;

	internal Scalar AdjustC;

	/// <summary>
	/// The six offset bounds start at -50 and 50 and are widened by the strike-point x values
	/// during calibration.
	/// </summary>
	internal Scalar MinOffset;

	internal Scalar MaxOffset;

	internal Scalar MinHighOffset;

	internal Scalar MaxHighOffset;

	internal Scalar MinSideOffset;

	internal Scalar MaxSideOffset;

	internal Scalar Clamp;

	internal Scalar TopSpeed;

	internal Scalar PeakSpeed;

	internal float SlowTimer;

	internal float SlowFactor;

	internal float TurnA;

	internal float TurnB;

	internal float TurnRate;

	/// <summary>
	/// Last steer sign seen by UpdateSkid, compared on each call to detect a change.
	/// </summary>
	internal int SteerSign;

	internal int SteerFrames;

	internal int Stage;

	internal int Frames;

	internal bool GhostActive;

	internal bool Bonus3;

	internal Vector3 GhostOffset;

	internal AiController.GhostFrame[] Ghost;

	internal ActionState[][] ActionStates;

	/// <summary>
	/// Skins and Materials are keyed by string and emptied together by ClearSkins.
	/// </summary>
	internal Dictionary<string, AiController.SkinSet> Skins;

	internal Dictionary<string, Material> Materials;

	internal string AnimationState;

	internal IniFile.IniSection SkinConfig;

	internal static ButtonMapping[] ButtonAxisMappings;

	/// <summary>
	/// Allocated as 2 by 350 by the constructor. PoolCursors holds one cursor per row, and Clear
	/// rewinds them.
	/// </summary>
	internal ShotSnapshot[][] Pool;

	internal int[] PoolCursors;

	/// <summary>
	/// Each of the four tables is read per action index 0..10, with three string components parsed
	/// into Scalar.
	/// </summary>
	private static readonly string[][] ServeLocalPositions;

	private static readonly string[][] ServeLocalDirections;

	private static readonly string[][] ReturnLocalPositions;

	private static readonly string[][] ReturnLocalDirections;

	/// <summary>
	/// SavedTimeline and SavedLane hold the motion state across calibration, which overwrites
	/// Timeline and CurrentLane.
	/// </summary>
	private MotionState SavedTimeline;

	private MotionState SavedLane;

	internal static readonly string[] AnimNames;

	internal static AiController.ShotAnimation[] AnimInfo;

	internal static int[] AnimHashes;

	internal static int[] SpeedHashes;

	internal static int[][] LayerHashes;

	internal static int SpeedHash;

	/// <summary>
	/// Indexed by base action, so mirrored actions share their base action's animation lists in
	/// FindAnim.
	/// </summary>
	internal static CAnimList[][] AnimLists;

	internal static AiController.BoneSetting[] BoneOverrides;

	internal const float PercentScale = 100f;

	internal const float DefaultMinSaturation = 0.25f;

	private static readonly float[] TurnCurve;

	private static Scalar MinSpeed;

	private static Scalar SpeedRange;

	private static readonly Scalar[] ForehandSpeedCurve;

	private static readonly Scalar[] BackhandSpeedCurve;

	private static readonly Scalar[] SmashSpeedCurve;

	private static readonly Scalar[] StepsD;

	private static readonly Scalar[][] AimCurves;

	private static Scalar DefaultHeight;

	private static readonly MotionState DefaultPlan;

	private static readonly Vector3 UpDirection;

	private const int MaxRetries = 5;

	internal ReplayRecorder Recorder;

	private static readonly int[] ShotFrames;

	private static readonly int[] ShotRecoveries;

	private static readonly int[] ShotTargetDistances;

	private static readonly Scalar[] ShotDelays;

	internal static Scalar PreShotDelay;

	internal static Scalar PostShotDelay;

	private static readonly int[] ReactionTimers;

	internal static int[] ShotChances;

	private static readonly Scalar[] ApproachSpeeds;

	private static readonly int[] ShotPriorities;

	private static Scalar CachedSpeed;

	private static readonly int[] BoostTable;

	private static readonly int[] ShotStaminaCosts;

	private static readonly Scalar DefaultFatigue;

	private static readonly Scalar Bias;

	internal static int[] CourtDirectionOffsets;

	internal static byte[] Costs;

	private static readonly int[] Reach;

	private static readonly Scalar[] Recoil;

	private static readonly Scalar[][] Sweeps;

	internal static int[] Multipliers;

	internal static int[] BaseCounts;

	internal static int[] Caps;

	internal static int[] ShotSpins;

	private static readonly ShotSettings DefaultShotSettings;

	private static readonly Scalar[] PowerThresholds;

	private static readonly Scalar[] AccuracyThresholds;

	private static Scalar Baseline;

	private static readonly Scalar[][] LowCurves;

	private static readonly Scalar[][] HighCurves;

	private static readonly Scalar[][] Gains2;

	private static readonly Scalar[] SpinCurve;

	private static readonly Scalar[] Lookahead;

	private static readonly Scalar[] Damping;

	internal static AiController.MoveStep[][] MoveSteps;

	private static Scalar BaseDistance;

	private static Scalar MinRange;

	private static Scalar MaxDistance;

	private static Scalar MinDistance;

	private static readonly float[][] ColorStops;

	private static readonly Scalar[] ShotScores;

	private static readonly Scalar HitWindow;

	private static readonly Scalar MissWindow;

	private static readonly FixedVector[] BallStartPositions;

	private static readonly FixedVector[] BallEndPositions;

	private static readonly FixedVector[] BallBouncePositions;

	private static readonly int[] SeparatingMasks;

	private static readonly Scalar[] ClipDots;

	private static readonly ScalarMatrix MatchRules;

	private static readonly BallController.CourtCell[] ShotBlendsA;

	private static readonly BallController.CourtCell[] ShotBlendsB;

	private static readonly BallController.CourtCell[] ShotBlendsC;

	private static readonly BallController.CourtCell ForehandBlend;

	private static readonly BallController.CourtCell BackhandBlend;

	private static readonly BallController.CourtCell VolleyBlend;

	private static Scalar ServeDuration;

	internal const int Version = 1;
}
