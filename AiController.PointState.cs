using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AiController's missing part: the state its other parts and the match use during a point, the
/// human player's input (the device's Up/Down/Left/Right slots 0 to 3 and Button1 to Button3 slots
/// 4 to 6, with the strike picked through CGameTe.StrikeKeyBindings), the shot and position
/// helpers, the racket/ball contact solve and the model placement.
/// </summary>
internal partial class AiController : BoneChain
{
	// Tables set by the static constructor.
	internal static SurfaceKind[] ActionSurfaces;
	internal static ShotCode[] ActionSurfaceCodes;
	internal static AnimationClip2[][] ShotClipGroups;
	internal static AnimationClip2[] ShotClips;
	internal static float[] fps;
	internal static ActionKind[] fqw;

	// Match-wide tuning, saved in .match files.
	internal static Scalar cnu;
	internal static Scalar cnv = (Scalar)1;
	internal static Scalar StressLowering = (Scalar)1;
	internal static Scalar SurfaceLowering = Tuning.Percent(20);
	internal static Scalar CatchUpRate = Tuning.Percent(5);

	/// <summary>How EvaluatePath treats the time budget: Default runs it through, fek cuts the
	/// path at the budget (fem once cut), fel (Strict) must stop at the target.</summary>
	internal enum Limits2 { Default = 0, fek = 1, fel = 2, Strict = 2, fem = 3 }

	/// <summary>The search through the ball's trajectory steps in TryFindTarget.</summary>
	internal enum SearchStep { Forward, Backward, Reset2 }

	internal partial class ShotAnimation
	{
		/// <summary>The outfit slot the animation's clip set comes from.</summary>
		internal fy bsl;
	}

	/// <summary>Whether a texture format keeps an alpha channel (such textures are painted alpha-aware).</summary>
	internal static bool HasAlphaChannel(TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.Alpha8:
		case TextureFormat.ARGB4444:
		case TextureFormat.ARGB32:
		case TextureFormat.RGBA32:
		case TextureFormat.BGRA32:
		case TextureFormat.DXT5:
			return true;
		}
		return false;
	}

	// Debug read-outs of the last solved shot.
	internal static SurfaceKind DebugSurface;
	internal static ContactKind DebugContact;
	internal static ActionKind fgr = ActionKind.None;
	internal static float fgg;

	// The stroke being played or planned.
	internal ActionId CurrentAction = ActionId.None;
	internal ActionId PlannedShot = ActionId.None;
	internal ActionId PlannedAction { get { return PlannedShot; } set { PlannedShot = value; } }
	internal ActionId ActiveShot = ActionId.None;
	internal ActionId CurrentShot { get { return ActiveShot; } set { ActiveShot = value; } }
	internal ActionId ActiveAction { get { return CurrentLane.Action; } }
	internal ActionId fks = ActionId.None;
	internal int StrikeId { get { return (int)ActiveShot; } }

	// Shot kinds: the computer's choice (fop, foq) and the recorded kind of the stroke.
	internal ActionKind fop = ActionKind.None;
	internal ActionKind foq = ActionKind.None;
	internal ActionKind CurrentMove = ActionKind.None;
	internal ActionKind ShotKind { get { return CurrentMove; } set { CurrentMove = value; } }
	internal ActionKind PreviousMove = ActionKind.None;
	internal ActionKind LastMove { get { return PreviousMove; } }
	internal int ActionVariant;

	// What the player is doing in the point.
	internal PhaseKind fkr;
	internal PhaseKind MotionPhase { get { return fkr; } set { fkr = value; } }
	internal PhaseKind SwingPhase { get { return fkr; } set { fkr = value; } }
	internal PhaseKind ShotPhase { get { return fkr; } set { fkr = value; } }
	internal PhaseKind PhaseState { get { return fkr; } set { fkr = value; } }
	internal PhaseKind AimPhase { get { return fkr; } set { fkr = value; } }
	internal PhaseKind Activity { get { return fkr; } set { fkr = value; } }
	internal StateFlags Flags;
	internal StateFlags StateBits { get { return Flags; } set { Flags = value; } }
	internal AiMode fnn;
	internal AiMode Mode { get { return fnn; } set { fnn = value; } }
	internal KindFlag fms;
	internal KindFlag KindState { get { return fms; } set { fms = value; } }
	internal KindFlag PendingKind { get { return fms; } set { fms = value; } }
	internal FallMode fkq;
	internal FallMode Fall { get { return fkq; } set { fkq = value; } }
	internal FallMode ReachMode { get { return fkq; } }
	internal Conditions fmn;
	internal int AiLevel { get { return Profile.Level; } }

	// Form, fatigue and coaching of the match.
	internal bool fht;
	internal Scalar fhp = (Scalar)1;
	internal Scalar bzn = (Scalar)(-1);
	internal Scalar Confidence { get { return bzn; } }
	internal Scalar fhq = (Scalar)1;
	internal Scalar fnb;
	internal Scalar fnc;
	internal Scalar fna;
	internal Scalar fne;
	internal Scalar fnd;
	internal Scalar bzw;
	internal Scalar bzs;
	internal Scalar fhm;
	internal Scalar so;
	internal Scalar Rating { get { return so; } }
	internal float bzl;
	internal bool fnh;
	internal bool fng;
	internal bool fot;
	internal bool fkp;
	internal bool fhw;
	internal int fmx;
	internal int fkv = -1;
	internal int foo = -1;
	internal int fon;
	internal int flb;
	internal int fkx;
	internal int fky;
	internal ex fnf = ex.duy;
	internal int[] fkz = new int[7];
	internal IniFile.IniSection foz;
	internal CGameSys.SettingHandle[] fmy = new CGameSys.SettingHandle[SmallStep];
	internal CGameSys.SettingHandle fmz;
	// The match's read-outs of this player, in its InGame_pN section (made on first use, as in
	// CheckPartnerLevels).
	private CGameSys.SettingHandle[] readOuts = new CGameSys.SettingHandle[5];
	internal CGameSys.SettingHandle fmo { get { return ReadOut(0, "Fatigue"); } }
	internal CGameSys.SettingHandle fmp { get { return ReadOut(1, "Boost"); } }
	internal CGameSys.SettingHandle fmq { get { return ReadOut(2, "Energy"); } }
	internal CGameSys.SettingHandle fmr { get { return ReadOut(3, "Effort"); } }
	internal CGameSys.SettingHandle RecoveryTimer { get { return ReadOut(4, "Recovery"); } }

	private CGameSys.SettingHandle ReadOut(int slot, string key)
	{
		if (readOuts[slot] == null)
		{
			readOuts[slot] = CGameSys.CreateTrackEntry(foz != null ? foz.Name : string.Format("InGame_p{0:D}", Index + 1), key);
		}
		return readOuts[slot];
	}
	internal FixedVector fjh;
	internal Scalar fmj;
	internal Scalar fmi;
	internal Scalar fkb;
	internal Scalar fka;
	internal float fjt;
	internal float fju;

	// State the match keeps per player (saved with the match and the career).
	internal Scalar BaseDrag;
	internal Scalar BaseMass;
	internal Scalar TargetFatigue = (Scalar)1;
	internal Scalar TargetBoost = (Scalar)1;
	internal Scalar Injury;
	internal Scalar Recovery;
	internal Scalar Energy;
	internal Scalar Pressure;
	internal Scalar Momentum;
	internal Scalar Focus;
	internal PlayerMood Mood;
	internal int ShotIndex;
	internal float StressLevel;
	internal int BoostMask;
	internal int[] Accelerations = new int[SmallStep];
	internal int[] PartnerDepths = new int[32];
	internal IniFile.IniSection Config { get { return foz; } }
	internal IniFile.IniSection Settings { get { return foz; } }
	internal ActionState[][] ActionSlots { get { return ActionStates; } }
	internal ActionState[][] ButtonSlots { get { return ActionStates; } }
	internal Scalar Composure { get { return Stats[(int)AnimationClip2.Control] * Tuning.Hundredth; } }
	internal Scalar PressureFactor { get { return (1 - Composure * Tuning.Percent(50)) * StressLowering; } }
	internal bool CanAct { get { return Timeline.Action < ActionId.Locked; } }
	internal bool IsLocked { get { return !CanAct; } }
	internal bool IsGuest { get { return Style.TourNum == -1; } }

	internal BoneChain.BoneNode FindCharacterSegment(string name)
	{
		return FindBone(name);
	}

	internal void ApplyVariant(string name, bool active, char suffix)
	{
		SetBoneActive(name, active, suffix);
	}

	// ---- Stroke geometry ----

	/// <summary>
	/// Where the ball meets a stroke, local to the player (x towards the hand side): the racket's
	/// hand end as calibrated (BasePoints), which EvaluateContact's reach about the body
	/// (Anchor3/BackReach, 75) admits; the sweet spot (StrikePoints, about 114 to the side) lies
	/// beyond it.
	/// </summary>
	internal FixedVector GetActionOffset(ActionId action)
	{
		return action == ActionId.None ? new FixedVector(0, 0, 0) : BasePoints[(int)action % 11];
	}

	/// <summary>The stroke's sweet spot (StrikePoints): the far end of its reach (ApplySteering) and
	/// the start of the swept racket (DetectOverlap).</summary>
	internal FixedVector GetActionExtent(ActionId action)
	{
		return action == ActionId.None ? new FixedVector(0, 0, 0) : StrikePoints[(int)action % 11];
	}

	internal FixedVector GetSwingEnd(ActionId action)
	{
		return action == ActionId.None ? new FixedVector(0, 0, 0) : ReachPoints[(int)action % 11];
	}

	/// <summary>The hand holding the ball: the bounce hand before the serve, else the throw hand.</summary>
	internal FixedVector GetHandOffset(ActionId action)
	{
		return action == ActionId.ye ? BounceHandPos : ThrowHandPos;
	}

	internal FixedVector GetActionPoint(ActionId action)
	{
		return GetActionWorldPosition(action);
	}

	internal SurfaceKind GetActionSide(ActionId action)
	{
		return action == ActionId.None ? SurfaceKind.tz : GetActionSurface(action);
	}

	internal SurfaceKind GetSurface(ActionId action)
	{
		return GetActionSide(action);
	}

	internal void GetBonePosition(BoneChain.BoneNode node, FixedVector local, out FixedVector result)
	{
		if (node == null)
		{
			result = Anchor5 + local;
			return;
		}
		BoneToWorldFixed(node, local, out result);
	}

	/// <summary>The bone point of GetBonePosition as floats, in the same court axes (cm, z up).</summary>
	internal void bps(BoneChain.BoneNode node, FixedVector local, out Vector3 result)
	{
		FixedVector point;
		GetBonePosition(node, local, out point);
		result = Tuning.cmw(ref point);
	}

	/// <summary>Moves the aim so the stroke's strike point, not the body, meets the point.</summary>
	internal void bsa(ActionId action, FixedVector point, ref FixedVector target)
	{
		target.z = point.z;
		if (point.z > AdjustC && GetActionSide(action) != SurfaceKind.Overhead)
		{
			// A stroke below the smash height steps back so the ball drops to it.
			target.y += (point.z - AdjustC) * Tuning.Percent(50) * Direction;
		}
	}

	internal bool IsActionDisabled(ActionId action)
	{
		// Volleys and smashes have no "_Acc" legs clip when the player takes no alternate clips.
		return (int)action >= 11 && (int)action < 22 && (AnimNames[(int)action] == null || !HasAltClips());
	}

	internal bool HasAltClips()
	{
		return !ForceReload;
	}

	internal bool PrefersSlice()
	{
		// The slice is taken on low balls by players whose slice skill beats their flat stroke.
		Scalar slice = WheelGrip(AnimationClip2.ForehandSlice) + WheelGrip(AnimationClip2.BackhandSlice);
		Scalar flat = WheelGrip(AnimationClip2.ForehandFlat) + WheelGrip(AnimationClip2.BackhandFlat);
		return CurrentMove == ActionKind.Slice || (Game.Ball.z < AdjustC * Tuning.Percent(40) && slice > flat);
	}

	/// <summary>
	/// The stroke for a ball met at point with the body at lead: a smash above AdjustC, else a
	/// forehand or backhand by the side of the hand, a volley when the ball has not bounced. The
	/// forehand is on the side of its calibrated strike points (x against the hand toggle), its
	/// stroke Toggles[32], the backhand's 3 + Toggles[31], as CalibrateStrikePoints and the
	/// alternate stroke of TryFindTarget pair them.
	/// </summary>
	internal ActionId ChooseAction(ref FixedVector point, ref FixedVector lead)
	{
		BallController ball = Game.Ball;
		int side = Direction * Toggles[HandIndex].cly();
		bool forehand = point.x * side < lead.x * side;
		ActionId action;
		if (point.z > AdjustC)
		{
			action = forehand ? ActionId.Overhead : ActionId.BackhandDrive;
		}
		else if (ball.BounceState == 0 && MathUtil.Abs(point.y) < 640)
		{
			action = forehand ? ActionId.ForehandVolley : ActionId.BackhandVolley;
		}
		else if (forehand)
		{
			action = PrefersSlice() ? ActionId.ForehandSlice : (ActionId)Toggles[32].cly();
		}
		else
		{
			action = PrefersSlice() ? ActionId.BackhandSlice : (ActionId)(3 + Toggles[31].cly());
		}
		if (HasAltClips() && Actions[(int)action + 11].HasSpeed())
		{
			action += 11;
		}
		return action;
	}

	// ---- Position prediction ----

	/// <summary>
	/// With recover clear, where braking from the current velocity stops. With it set, the spot
	/// to wait for the next ball: behind the baseline on the ball's side, or at the net for a net
	/// player.
	/// </summary>
	internal void PredictPosition(out FixedVector position, bool recover)
	{
		PlanPath(out position, true, new Scalar(NoTarget));
		if (recover)
		{
			BallController ball = Game.Ball;
			Scalar depth = MathUtil.Abs(position.y) < 640 ? MathUtil.Abs(position.y) : (Scalar)1250;
			position.x = MathUtil.Clamp(ball.Anchor4.x * Tuning.Percent(40), (Scalar)(-300), (Scalar)300);
			position.y = depth * Direction;
			position.z = (Scalar)0;
		}
	}

	/// <summary>Where the player is after time at the current velocity.</summary>
	internal void PredictPosition(out FixedVector position, Scalar time)
	{
		position = Anchor5 + Velocity2 * 100 * time;
		position.z = (Scalar)0;
	}

	internal void btj(out FixedVector position, bool recover)
	{
		PredictPosition(out position, recover);
	}

	internal void bti(out FixedVector position, Scalar time)
	{
		PredictPosition(out position, time);
	}

	/// <summary>The stop position with the player's own braking (near) or the default one (far).</summary>
	internal void ProjectPosition(out FixedVector position, bool far)
	{
		PlanPath(out position, far, new Scalar(NoTarget));
	}

	internal void ProjectPin(out FixedVector position, bool far)
	{
		ProjectPosition(out position, far);
	}

	internal Scalar EstimateReach(out FixedVector position, bool useDefaults)
	{
		return PlanPath(out position, useDefaults, new Scalar(NoTarget));
	}

	/// <summary>A player's lateral lean: the sideways speed an opponent reads.</summary>
	internal Scalar bte(AiController target)
	{
		return target.Velocity2.x;
	}

	/// <summary>The level's value of a 7-entry curve, between the two levels around it.</summary>
	internal Scalar PickByLevel(Scalar[] curve)
	{
		Scalar level = MathUtil.Clamp((int)Profile.Level + LevelBonus, Tuning.Zero, (Scalar)(curve.Length - 1));
		int low = (int)level;
		if (low > level)
		{
			low--;
		}
		int high = Mathf.Min(low + 1, curve.Length - 1);
		return MathUtil.Lerp(curve[low], curve[high], level - low);
	}

	/// <summary>The aggression the style starts from, raised by form.</summary>
	internal Scalar btd()
	{
		return (Scalar)BaseCosts[(int)Style.Style] * Tuning.Percent(40) + MathUtil.Max(Tuning.Zero, bzn) * 20;
	}

	/// <summary>Whether the player reads the opponent's lean and plays behind it.</summary>
	internal bool btf()
	{
		return CGameTe.RandomFixedValue() < Stats[(int)AnimationClip2.Anticipation] * Tuning.Hundredth;
	}

	internal void ApplyLevelTuning()
	{
		// Lower levels run slower and react later.
		Pace *= PickByLevel(ForehandSpeedCurve) * Tuning.Percent(25) + Tuning.Percent(75);
		CurveSource = MathUtil.Max(Tuning.Percent(50), CurveSource);
	}

	/// <summary>Copies the form and coaching of the match into the stats.</summary>
	internal void RefreshStats()
	{
		for (int i = 0; i < 42; i++)
		{
			Stats[i] = MathUtil.Clamp(Stats[i] * fhq, Tuning.Zero, (Scalar)100);
		}
		Fatigue = MathUtil.Min(Fatigue, GetEnergyLimit());
	}

	// ---- Contact solve ----

	/// <summary>
	/// Finds the launch velocity from origin that lands the ball at (targetX, targetY) with the
	/// horizontal speed asked, through the ball's own flight model (a bisection on the vertical
	/// speed, aimed beside the target by the spin's sideways curve), raised until it clears the
	/// net. The cell returned records the launch.
	/// </summary>
	internal BallController.CourtCell SolveContact(FixedVector origin, out FixedVector velocity, ref Scalar targetX, ref Scalar targetY, Scalar speed, ref Scalar power, ref Scalar spin, SurfaceKind surface, Scalar precision, ContactKind contact, bool serving, bool bounced)
	{
		BallController ball = Game.Ball;
		Scalar horizontal = MathUtil.Max((Scalar)5, speed) / CourtScene.NetFrameA; // km/h to cm/s
		FixedVector flat = new FixedVector();
		FixedVector landing = new FixedVector();
		FixedVector spinVector = new FixedVector();
		ShotType type = serving ? ShotType.Serve : ShotType.Normal;
		Scalar aimX = targetX;
		Scalar aimY = targetY;
		Scalar distance = (Scalar)0;
		velocity = flat;
		// Each pass aims beside the target by the last pass's sideways miss.
		for (int pass = 0; pass < 3; pass++)
		{
			flat = new FixedVector(aimX - origin.x, aimY - origin.y, (Scalar)0);
			distance = flat.Normalize();
			Scalar low = -horizontal;
			Scalar high = horizontal * 2;
			for (int i = 0; i < 16; i++)
			{
				velocity = flat * horizontal;
				velocity.z = (low + high) >> 1;
				ball.ComputeLaunchState(power, spin, true, type, ref origin, ref velocity, ref spinVector);
				ball.SimulateTrajectory(0, ref landing, ref origin, ref velocity, ref spinVector, false, true);
				Scalar reached = (landing - origin) * flat;
				if (reached < distance)
				{
					low = velocity.z;
				}
				else
				{
					high = velocity.z;
				}
			}
			// A ball that crosses the net below it is lifted step by step.
			for (int i = 0; i < 8 && MathUtil.OppositeSign(origin.y, targetY) && landing.z != -200 && landing.z < 5; i++)
			{
				velocity.z += horizontal * Tuning.Percent(5);
				ball.ComputeLaunchState(power, spin, true, type, ref origin, ref velocity, ref spinVector);
				ball.SimulateTrajectory(0, ref landing, ref origin, ref velocity, ref spinVector, false, true);
			}
			Scalar miss = (landing.x - targetX) * flat.y - (landing.y - targetY) * flat.x;
			aimX -= miss * flat.y;
			aimY += miss * flat.x;
		}
		targetX = landing.x;
		targetY = landing.y;
		BallController.CourtCell cell = new BallController.CourtCell();
		cell.Bias = horizontal;
		cell.Gain = velocity.z;
		cell.Scale = cell.Damping = Tuning.cmn(-1);
		cell.Restitution = distance;
		cell.Friction = precision;
		cell.Angle = (short)(-MathUtil.Atan2(flat.x, flat.y) * (2048 / Tuning.gwh)).cly();
		cell.Tilt = (short)(MathUtil.Atan2(velocity.z, horizontal) * (2048 / Tuning.gwh)).cly();
		return cell;
	}

	// ---- Human input ----

	/// <summary>Spin and power of the ten strikes (shot types 0 to 9, ShotTypeNames).</summary>
	private static readonly int[][] StrikeSpinPower = new int[][] {
		new int[] { 5, 20 }, new int[] { 5, 30 }, new int[] { 25, 35 }, new int[] { 10, 45 }, new int[] { 10, 60 },
		new int[] { 20, 40 }, new int[] { -30, 10 }, new int[] { -20, 25 }, new int[] { -10, 30 }, new int[] { 0, 25 } };

	/// <summary>
	/// Reads the human player's device each step: the stick or arrow keys give InputX and InputY,
	/// and the strike button held gives Phase (1 to 3) with Frames the polls it has been held. A
	/// button and forward axis rebound in CGameTe.StrikeKeyBindings stand for the strike's default
	/// (ButtonAxisMappings) button. The step is kept in the ghost ring for the delayed-input mode.
	/// </summary>
	internal void UpdatePlayerInput(je input)
	{
		// A demo played back gives the pads itself (ReadPad); the device is not read.
		if (input == null || CGameSys.m_DemoMode == DemoMode.Playback)
		{
			return;
		}
		InputX = Scalar.FromFloat(input.cii(3) - input.cii(2));
		InputY = Scalar.FromFloat(input.cii(0) - input.cii(1));
		int axe = InputY > Tuning.Percent(50) ? 1 : (InputY < -Tuning.Percent(50) ? -1 : 0);
		int button = 0;
		for (int b = 1; b <= 3; b++)
		{
			ho.b state = input.cij(3 + b);
			if (state == ho.b.gkr || (state == ho.b.Held && button == 0))
			{
				button = b;
			}
		}
		Phase = button;
		Frames = button != 0 ? input.cih(3 + button) : 0;
		if (button != 0)
		{
			int device = Mathf.Clamp((int)input.Device, 0, CGameTe.StrikeKeyBindings.Length - 1);
			int strike = FindStrike(CGameTe.StrikeKeyBindings[device], button, axe);
			if (strike >= 0 && ButtonAxisMappings[strike].Button != 0)
			{
				Phase = ButtonAxisMappings[strike].Button;
				if (ButtonAxisMappings[strike].Axe != 2)
				{
					axe = ButtonAxisMappings[strike].Axe;
				}
			}
			if (Frames == 1)
			{
				PressFrame = Game.CooldownTimer;
				PressCount++;
			}
		}
		StrikeAxe = axe;
		ReadPhase = Phase;
		GhostFrame frame = Ghost[Game.CooldownTimer & 0x1f];
		frame.DirectionX = (sbyte)(InputX > 0 ? 1 : (InputX < 0 ? -1 : 0));
		frame.DirectionY = (sbyte)axe;
		frame.ShotType = (sbyte)Phase;
		ReadReplayInput(false);
		frame.StartValue = BaseLeftCode;
		frame.EndValue = BaseRightCode;
		frame.Duration = BaseFrontCode;
	}

	/// <summary>
	/// A demo played back (ReadFrame): the read input of this step is the recorded pad's, its
	/// steering signs and its button, as UpdatePlayerInput would have read it.
	/// </summary>
	internal void ReadPad()
	{
		InputX = Input * Direction;
		InputY = Heading2 * Direction;
		StrikeAxe = InputY > 0 ? 1 : (InputY < 0 ? -1 : 0);
		ReadPhase = Phase;
		ReadReplayInput(false);
	}

	/// <summary>The forward axis of the strike read last (-1, 0 or 1).</summary>
	internal int StrikeAxe;

	/// <summary>The strike button read last (Phase as the device or the demo's pad gave it).</summary>
	internal int ReadPhase;

	private static int FindStrike(ButtonMapping[] bindings, int button, int axe)
	{
		if (bindings == null)
		{
			return -1;
		}
		for (int i = 0; i < bindings.Length; i++)
		{
			if (bindings[i] != null && bindings[i].Button == button && bindings[i].Axe == axe)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Applies the read input this step: steering, and once a strike button is held while the
	/// ball comes to this side, the ball is tracked and the stroke planned so UpdateAi times it.
	/// </summary>
	internal void UpdateInput(bool serving)
	{
		if (Profile.Soul != PlayerRole.Human)
		{
			return;
		}
		PollInput(serving);
		if (Phase != 0 && !serving && (Flags & StateFlags.Tracking) == 0 && Game.Ball.Side * Direction > 0 && TrackBall())
		{
			Flags |= StateFlags.Tracking;
			FixedVector target = new FixedVector(PosX, PosY, (Scalar)0);
			PlannedShot = ChooseAction(ref ArcTarget, ref target);
		}
	}

	/// <summary>
	/// The human's target on the coming ball: TryFindTarget's place for the body, put back by the
	/// stroke's offset to the strike point, which the human's own steering (AutoPos, ApplySteering,
	/// UpdateAi) takes ArcTarget for. False when there is none.
	/// </summary>
	private bool TrackBall()
	{
		if (!TryFindTarget() || AimTimer == NoTarget)
		{
			return false;
		}
		ArcTarget.x += GetActionOffset(CurrentAction).x * Direction;
		return true;
	}

	/// <summary>The steering of the read input, in court axes for this player's side.</summary>
	internal void PollInput(bool serving)
	{
		if (Profile.Soul != PlayerRole.Human)
		{
			return;
		}
		Input = InputX * Direction;
		Heading2 = serving ? (Scalar)0 : InputY * Direction;
	}

	/// <summary>
	/// The aim of the read input: the strike (button and forward axis, ShotTypeNames order) sets
	/// the shot type, its spin (BaseRightCode) and power (BaseFrontCode); the stick aims sideways
	/// (BaseLeftCode, across the opponent's court).
	/// </summary>
	internal void ReadReplayInput(bool serving)
	{
		if (Phase >= 1 && Phase <= 3)
		{
			int strike = (Phase - 1) * 3 + (StrikeAxe == 0 ? 0 : (StrikeAxe < 0 ? 1 : 2));
			CurrentMove = (ActionKind)strike;
		}
		int kind = (int)CurrentMove < StrikeSpinPower.Length ? (int)CurrentMove : 1;
		BaseLeftCode = -InputX * (serving ? 200 : 380) * Direction;
		BaseRightCode = (Scalar)StrikeSpinPower[kind][0];
		BaseFrontCode = (Scalar)StrikeSpinPower[kind][1];
	}

	// ---- Movement and swing state ----

	internal void ResetMovement()
	{
		AimTimer = NoTarget;
		// cyd (a target taken) goes too: the computer looks for the coming ball again (UpdateMovement).
		Flags &= ~(StateFlags.cyc | StateFlags.cyd | StateFlags.Tracking | StateFlags.Steering);
		fnn = AiMode.None;
		ManeuverTimer = BrakeTime = (Scalar)0;
	}

	internal void StopMovement()
	{
		Velocity2.x = Velocity2.y = Velocity2.z = (Scalar)0;
		Input = Heading2 = (Scalar)0;
		ResetMovement();
	}

	internal void ClearMotion()
	{
		Velocity2.x = Velocity2.y = Velocity2.z = (Scalar)0;
		Acceleration = new FixedVector(0, 0, 0);
		PreviousPos = Anchor5;
	}

	internal void CancelAction()
	{
		PlannedShot = ActiveShot = ActionId.None;
		Flags &= ~StateFlags.Tracking;
		if (fkr == PhaseKind.Swinging)
		{
			Timeline.BeginTransition(ActionId.Idle, true, default(Scalar));
			fkr = PhaseKind.Recovering;
		}
	}

	internal void ResetSwing()
	{
		PlannedShot = ActionId.None;
		Flags &= ~StateFlags.Tracking;
	}

	/// <summary>The stroke ended: its plan is cleared and, when asked, the shot kind too.</summary>
	internal void EndStrike(bool clear)
	{
		PlannedShot = ActionId.None;
		Flags &= ~(StateFlags.Tracking | StateFlags.Locked);
		Pending = false;
		if (clear)
		{
			fop = foq = ActionKind.None;
		}
	}

	/// <summary>A lateral step changes the legs' loop to the side stepped.</summary>
	internal void ApplyStep(int direction)
	{
		if (direction != 0 && CurrentLane.Action == ActionId.None && Timeline.Action >= ActionId.Idle && Timeline.Action < ActionId.Locked)
		{
			CurrentLane.BeginTransition(direction * Direction > 0 ? ActionId.StepRight : ActionId.StepLeft, true, default(Scalar));
		}
	}

	/// <summary>A swing under way locks further choice of stroke.</summary>
	internal void PrepareSwing()
	{
		Flags |= StateFlags.Locked;
	}

	/// <summary>Keeps the human player's planned stroke on the ball: tracking it, or dropping it when the ball has gone.</summary>
	internal void UpdateSwing(bool steering)
	{
		if (PlannedShot == ActionId.None)
		{
			return;
		}
		if (Game.Ball.Side * Direction < 0 || !TrackBall())
		{
			ResetSwing();
			return;
		}
		if (steering)
		{
			Flags |= StateFlags.Steering;
		}
	}

	/// <summary>Turns the guides towards the aim (the aim marks shown to a learning player).</summary>
	internal void RefreshGuide()
	{
		AimLeft.SetVisible(true);
		AimRight.SetVisible(true);
	}

	// ---- Per-point calls from the match ----

	/// <summary>The ball was played by the other side: the plan for it restarts.</summary>
	internal void bsh()
	{
		CurrentAction = ActionId.None;
		Cursor = null;
		ResetSwing();
		Flags &= ~(StateFlags.Locked | StateFlags.Yielding);
	}

	internal void bsj(bool clear)
	{
		bsh();
		if (clear)
		{
			fkr = PhaseKind.tz;
			StopMovement();
		}
	}

	/// <summary>The receiver stops waiting for the serve.</summary>
	internal void bsy()
	{
		AimTimer = NoTarget;
		Timeline.cty = ActionId.None;
	}

	/// <summary>The receiver takes the ready stance and faces the server.</summary>
	internal void ReadyToReceive()
	{
		bsh();
		StopMovement();
		fkr = PhaseKind.Waiting;
		Timeline.BeginTransition(ActionId.ReceiveReady, false, default(Scalar));
	}

	/// <summary>The per-step update of a player in play (UpdateAi): input, its animation timeline, the computer's planned stroke.</summary>
	internal void bsf()
	{
		UpdateAi();
		// The stroke choice (TryAction: SetAction) writes Phase and Heading2; a human's pad keeps the
		// read input, as a demo records it (RecordFrame) and plays it back at the step's start (ReadFrame).
		if (Profile.Soul == PlayerRole.Human)
		{
			Phase = ReadPhase;
			PollInput(false);
		}
	}

	/// <summary>Shows where the last shot aimed (the aim marks).</summary>
	internal void bsg()
	{
		AimLeft.SetVisible(true);
		AimRight.SetVisible(true);
	}

	/// <summary>Whether the computer spends a boost on this point: when it trails on fatigue and has boost left.</summary>
	internal bool WantsBoost(int[] costs, bool force)
	{
		if (force)
		{
			return Boost > 0;
		}
		return Boost > Tuning.Percent(25) && Fatigue < MaxFatigue * Tuning.Percent(50);
	}

	/// <summary>Spends the boosts: each coaching slot's cost is taken from the boost, or all are cleared.</summary>
	internal void ApplyBoosts(int[] costs, bool clear)
	{
		if (clear || costs == null)
		{
			BoostMask = 0;
			return;
		}
		for (int slot = 0; slot < costs.Length && slot < Accelerations.Length; slot++)
		{
			if ((BoostMask & 1 << slot) != 0)
			{
				Accelerations[slot] = costs[slot];
				Boost = MathUtil.Max(Tuning.Zero, Boost - costs[slot] * Tuning.Hundredth);
			}
		}
	}

	// ---- Model placement ----

	/// <summary>Places the model at the player's court position.</summary>
	internal void UpdatePosition(int frame)
	{
		if (Anchor != null)
		{
			SetPosition(Anchor5);
		}
		if (Shadow != null && Shadow.Anchor != null)
		{
			Shadow.SetPosition(new FixedVector(PosX, PosY, (Scalar)0));
		}
	}

	/// <summary>Turns the model to its heading (4096 a turn), half a turn for the far side.</summary>
	internal void UpdateFacing(int frame, bool snap)
	{
		if (Anchor != null)
		{
			Anchor.localRotation = Quaternion.Euler(0f, (1024 * (1 + Direction.Sign) + Heading.ToFloat()) * 0.087890625f, 0f);
		}
	}

	internal void SetLookTarget(int frame)
	{
		UpdateFacing(frame, true);
	}

	internal void UpdatePose(bool snap)
	{
		UpdatePosition(-1);
		UpdateFacing(-1, snap);
		PlayAnimation(snap);
	}

	internal void PlayAnimation(int frame, bool snap)
	{
		UpdatePosition(frame);
		UpdateFacing(frame, snap);
		PlayAnimation(true);
	}

	internal void bsk(int frame)
	{
		PlayAnimation(frame, true);
	}

	internal void ResetPlayerPose(bool snap)
	{
		PlayAnimation(-1, snap);
	}

	/// <summary>Lays the racket's visible copy on the racket bone after the pose.</summary>
	internal void bsm()
	{
		if (BoneRacketVisible != null && BoneRacket != null)
		{
			BoneRacketVisible.Bone.position = BoneRacket.Bone.position;
			BoneRacketVisible.Bone.rotation = BoneRacket.Bone.rotation;
		}
	}

	/// <summary>Applies the bone scales after a rebuild or the bozo toggle.</summary>
	internal void bpz()
	{
		ApplyScales();
		PlayAnimation(-1, true);
	}

	internal void UnloadMesh()
	{
		ClearSkins();
	}

	/// <summary>Finds the bones the player needs once the model is built.</summary>
	internal void AddMeshAndCloth()
	{
		BoneHandL = FindBone("HandL");
		BoneRacket = FindBone("Racket");
		BoneHead = FindBone("Head");
	}
}
