/*
 * Simulates a ball flying and bouncing over a court with a net across y = 0, and draws it.
 * SimulateTrajectory steps a fixed-point model of gravity, drag, spin lift and ground contact. In
 * normal play it fills the 300-entry Trajectory ring from the launch state LastBouncePoint,
 * LastVelocity and SpinVector. Each frame UpdateBall advances ElapsedTime and samples the ring.
 * Net and ResolveBounceSequence then react to net crossings, bounces and walls, often by writing a
 * new launch state and calling ResetState so the next frame rebuilds the ring. ComputeLaunchState
 * reads CourtStore.Height, which stays null until LoadCourtCache has run.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Court is null after construction and must be assigned before UpdateBall, ResetState, Net,
/// CheckBoundaries or the drawing methods run, since each of them dereferences it.
/// </summary>
internal class BallController : TweenObject {
	// Fields
	internal const int IdleState = 0;
	/// <summary>
	/// Subtracted from force.z on every flight step in SimulateTrajectory, before velocity is
	/// integrated over FrameStep.
	/// </summary>
	internal const int Gravity = 978;
	internal const int BounceLimit = 2;
	/// <summary>
	/// Speed breakpoint between the first two pieces of the drag curve in SimulateTrajectory, where
	/// speed is measured as the velocity's length divided by 100.
	/// </summary>
	internal const int SlowSpeedThreshold = 20;
	internal const int BoundaryLimit = 800;
	/// <summary>
	/// Static handle shared by every instance and bound to the Intern/BallSize entry on the first
	/// LoadPhysicsSettings; Draw raises 1.2 to its float value to get ScaleFactor.
	/// </summary>
	internal static CGameSys.SettingHandle SlowMotionSource;
	/// <summary>
	/// Size of the Trajectory ring. Ring indices are taken modulo this value, and
	/// SimulateTrajectory caps a requested step count at one less.
	/// </summary>
	internal const int TrajectoryCapacity = 300;
	internal const int MaxPendingBounces = 2;
	/// <summary>
	/// ResolveBounceSequence adds SnapshotCount - 1 to BounceState when the ball first comes to
	/// rest, and Net and the player loops compare BounceState against that same value.
	/// </summary>
	internal const int SnapshotCount = 3;
	/// <summary>
	/// Number of contact heights that BuildCourtHeights fills; it is also the length of
	/// CourtStore.Height.
	/// </summary>
	internal const int HeightSampleCount = 16;
	/// <summary>
	/// CourtSegmentCount, CellDepthCount and CellSliceCount size the last three dimensions of
	/// CourtData.Cells, so they fix the cache length that LoadCourtCache expects.
	/// </summary>
	internal const int CourtSegmentCount = 12;
	internal const int CellDepthCount = 40;
	internal const int CellSliceCount = 32;
	internal const int SampleStepCount = 16;
	internal const int FixedPointScale = 32768;
	internal const int PlayerSlotCount = 4;
	internal const int RawTableKey = 5138;
	internal const int DefaultSeed = 6944;

	/// <summary>
	/// Current ball position. UpdateBall overwrites it from the ring every frame; Net,
	/// ResolveBounceSequence and PlaceBall edit it through X, Y and z.
	/// </summary>
	internal FixedVector Position;
	/// <summary>
	/// Visual orientation. UpdateBall accumulates it by multiplying in one frame's rotation built
	/// from AngularVelocity.
	/// </summary>
	internal Quaternion Orientation;
	internal Vector3 AngularVelocity;
	internal MeshRenderer BallRenderer;
	internal float ScaleFactor;
	internal float FadeTimer;
	/// <summary>
	/// LastBouncePoint, LastVelocity and SpinVector form the launch state: when the ring is empty
	/// SimulateTrajectory starts from them. Code that changes the ball's path writes them and then
	/// calls ResetState.
	/// </summary>
	internal FixedVector LastBouncePoint;
	internal FixedVector LastVelocity;
	/// <summary>
	/// Velocity that UpdateBall samples from the ring; IsBallResting, Net and the wall rebound read
	/// it as the ball's current velocity.
	/// </summary>
	internal FixedVector PreviousVelocity;
	internal FixedVector SpinVector;
	/// <summary>
	/// Spin vector that UpdateBall samples from the ring's Acceleration field each frame; it drives
	/// AngularVelocity and the net and wall responses.
	/// </summary>
	internal FixedVector Heading;
	/// <summary>
	/// Point of the next bounce, copied from BouncePoints[0] when that bounce is found, or the rest
	/// point. CheckAnchor judges it in or out, and StartShadow places the marker there.
	/// </summary>
	internal FixedVector Anchor4;
	/// <summary>
	/// Velocity just after the next bounce. It is set when the first bounce is found and reloaded
	/// from the ring after each consumed bounce.
	/// </summary>
	internal FixedVector BounceVelocity;
	internal FixedVector ShadowPosition;
	internal float ShadowRotation;
	/// <summary>
	/// Time since the ring's head entry, in the same units as FrameStep; FindTrajectoryIndex turns
	/// it into a step count.
	/// </summary>
	internal Scalar ElapsedTime;
	/// <summary>
	/// Time of the next bounce, set to one Tuning.cmr(1) less than its step times FrameStep;
	/// ResolveBounceSequence consumes the bounce once ElapsedTime reaches it.
	/// </summary>
	internal Scalar NextBounceTime;
	/// <summary>
	/// Counts bounces in the current play. ResolveBounceSequence raises it once per consumed
	/// bounce, and by SnapshotCount - 1 when the ball first rests; ResetState(true) clears it.
	/// </summary>
	internal int BounceState;
	/// <summary>
	/// Outcome code: CheckBoundaries writes 0 for in and 2 for out, and the wall rebound writes 3
	/// or 4. ResolveBounceSequence and Net branch on it.
	/// </summary>
	internal int HitSide;
	/// <summary>
	/// Net treats zero as the first touch of the net and copies the value to the hitter; nothing
	/// here increments it.
	/// </summary>
	internal int TouchCount;
	/// <summary>
	/// Set once the ball has touched the net. Net skips its first-touch reactions when it is
	/// already set, and CheckBoundaries and ResolveBounceSequence skip some calls.
	/// </summary>
	internal bool NetHit;
	internal bool ShadowIsAttack;
	internal bool IsHidden;
	/// <summary>
	/// Set by StartShadow(true) when no bounce is known yet. SimulateTrajectory clears it at the
	/// next recorded bounce and calls StartShadow(true) once that step is stored.
	/// </summary>
	internal bool ResumeOnBounce;
	/// <summary>
	/// Set when the ball clips over the net; together with HitSide 2 it lets ResolveBounceSequence
	/// spawn the shot effect even though NetHit is set.
	/// </summary>
	internal bool ServeStarted;
	/// <summary>
	/// ShadowMode is bound to Display/MotionBlur and MotionMode to Display/BallShadow.
	/// UpdateShadowMode and Draw read ShadowMode, and UpdateVisuals reads MotionMode.
	/// </summary>
	internal CGameSys.SettingHandle ShadowMode;
	internal CGameSys.SettingHandle MotionMode;
	/// <summary>
	/// The sign of Side picks which half of the court by y counts as the target in CheckBoundaries,
	/// and which players count as being across from it in ResolveBounceSequence. Facing flips the x
	/// test used for serves.
	/// </summary>
	internal Polarity Side = new Polarity();
	internal Polarity Facing = new Polarity();
	/// <summary>
	/// Last three frames, newest first. A shift moves the oldest entry's object into slot 0 and
	/// overwrites it, so nothing is allocated.
	/// </summary>
	internal BallSnapshot[] Snapshots = ArrayFactory.bwx<BallSnapshot>(3);
	/// <summary>
	/// Ring of per-step states: entry (step + TrajectoryHead) % 300 holds the ball after that many
	/// steps from the last launch.
	/// </summary>
	internal TrajectoryPoint[] Trajectory = ArrayFactory.bwx<TrajectoryPoint>(TrajectoryCapacity);
	internal Scalar FrameStep;
	/// <summary>
	/// Only compared with the cache header in LoadCourtCache.
	/// </summary>
	internal Scalar ServeLine;
	/// <summary>
	/// Per-step spin decay. The constructor raises Percent(96) to the power FrameStep, so 1 /
	/// FrameStep steps together multiply spinRate by Percent(96).
	/// </summary>
	internal Scalar DragFactor;
	/// <summary>
	/// Derived in LoadPhysicsSettings either from StaticFriction or from the Friction setting, with
	/// the same relation used in both directions.
	/// </summary>
	internal Scalar RollingFriction;
	/// <summary>
	/// Contact points of up to two pending bounces. SimulateTrajectory fills them, and
	/// ResolveBounceSequence shifts them down one slot when the first is consumed.
	/// </summary>
	internal FixedVector[] BouncePoints = ArrayFactory.bwx<FixedVector>(2);
	/// <summary>
	/// The Aerodynamics curve evaluated at angle 90 and second argument 10; it is used when
	/// converting CoF into RollingFriction.
	/// </summary>
	internal Scalar Cushion;
	/// <summary>
	/// Extra restitution added at a bounce in proportion to topspin, read from the DeltaE setting.
	/// </summary>
	internal Scalar EnergyDelta;
	/// <summary>
	/// Friction coefficient that each bounce compares against a slide limit to choose between
	/// gripping and sliding.
	/// </summary>
	internal Scalar StaticFriction;
	/// <summary>
	/// Surface drag used at bounces: the D setting divided by 1000, phased in with impact speed.
	/// </summary>
	internal Scalar DragCoefficient;
	/// <summary>
	/// When set, the bounce energy gain keeps its sign whatever the spin direction.
	/// </summary>
	internal bool IsGrass;
	/// <summary>
	/// Number of valid ring entries counted from TrajectoryHead.
	/// </summary>
	internal int TrajectoryCount;
	/// <summary>
	/// Bounces recorded in the ring but not yet consumed, at most 2; SimulateTrajectory stops
	/// extending the ring once it reaches 2.
	/// </summary>
	internal int BounceCount;
	/// <summary>
	/// Ring index of step 0, which is the point ElapsedTime counts from.
	/// </summary>
	internal int TrajectoryHead;
	internal CourtScene Court;
	/// <summary>
	/// Restitution curve calibrated from four points in LoadPhysicsSettings and sampled at each
	/// bounce by impact angle and vertical speed.
	/// </summary>
	internal CourtCurve Aerodynamics = new CourtCurve();
	/// <summary>
	/// Step, relative to the ring head, where the flight before each pending bounce started to
	/// descend; -1 until that step is found.
	/// </summary>
	internal int[] PendingBounceIndex = new int[2];
	/// <summary>
	/// Step of each pending bounce relative to the ring head, or -1. BounceSteps[0] != -1 is the
	/// class's test for a known next bounce.
	/// </summary>
	internal int[] BounceSteps = new int[2];
	/// <summary>
	/// ScreenPosition, LandingPoint, ImpactAxis, CurrentRotation and TargetRotation are computed in
	/// UpdateVisuals, and Draw uses them to place the ball and its blur copies.
	/// </summary>
	internal Vector3 ScreenPosition;
	internal Vector3 LandingPoint;
	internal Vector3 ImpactAxis;
	internal Quaternion CurrentRotation;
	internal Quaternion TargetRotation = default(Quaternion);
	internal Quaternion ResetRotation;
	/// <summary>
	/// These flags tell Draw whether UpdateVisuals interpolated this frame and whether it added the
	/// half-step lookahead.
	/// </summary>
	internal bool UseHeightBlend = true;
	internal bool ForceBlend = true;
	internal bool IsBallVisible;
	/// <summary>
	/// True when the renderer casts a real shadow; the blob shadow object is hidden while it is
	/// set.
	/// </summary>
	internal bool ShadowEnabled;
	/// <summary>
	/// While this is non-null, UpdateVisuals skips its interpolation unless a replay is running.
	/// </summary>
	internal AiController HoldingPlayer;
	internal Color BallColor;
	private FixedVector scratchPosition;
	private FixedVector scratchVelocity;
	private FixedVector scratchSpin;
	private FixedVector scratchAxis;
	internal Transform MotionBlurRoot;
	internal Material BlurMaterial;
	private Color blurBaseColor;
	/// <summary>
	/// inMotionBlurMode mirrors ShadowMode's bool. motionBlurCount is the number of active blur
	/// children, and motionBlurScale is the scale last applied to them.
	/// </summary>
	private bool inMotionBlurMode;
	private int motionBlurCount;
	private float motionBlurScale;
	/// <summary>
	/// The second and third entries of each row give the default Angle and Time of one calibration
	/// point; restitution comes from the settings.
	/// </summary>
	private static readonly string[][] DefaultCorTable = new string[][] {
		new string[]{ "0.82", "16", "30" }, 
		new string[]{ "0.77", "90", "7" }, 
		new string[]{ "0.87", "0", "0" }, 
		new string[]{ "0.67", "90", "20" }
	};
	/// <summary>
	/// Default D values, indexed by the Type setting minus one and clamped to 0..4.
	/// </summary>
	private static readonly string[] DefaultDragTable = new string[] { "11", "4", "3.6", "4", "4" };
	/// <summary>
	/// Shared by all instances. LoadCourtCache fills it, and ComputeLaunchState reads Height and
	/// HeightIndex from it.
	/// </summary>
	internal static CourtData CourtStore = new CourtData();

	// Constructors
	internal BallController() { Court = null; FrameStep = Tuning.One / 60; ServeLine = Tuning.Percent(53); DragFactor = Tuning.Percent(96); DragFactor = MathUtil.Pow(DragFactor, FrameStep); RollingFriction = Tuning.Percent(50); Cushion = Tuning.Percent(80); IsGrass = false; ShadowPosition.x = ShadowPosition.y = ShadowPosition.z = (Scalar)0; TrajectoryCount = BounceCount = TrajectoryHead = 0; ResetRotation = Quaternion.identity; }

	// Properties
	internal Scalar X { get { return Position.x; } set { Position.x = value; } }
	internal Scalar Y { get { return Position.y; } set { Position.y = value; } }
	internal Scalar z { get { return Position.z; } set { Position.z = value; } }

	// Methods
	internal bool m_Hidden { get { return IsHidden; } set { IsHidden = value; if (inMotionBlurMode) MotionBlurRoot.gameObject.SetActive(!value); else Root.SetActive(!value); if (value) { Court.BallTraceObject.Root.SetActive(false); Court.BallPreviewObject.Root.SetActive(false); } } }

	/// <summary>
	/// Extends the ring in normal mode. With predict false, SimulateTrajectory neither reads nor
	/// writes its ref parameters, so the scratch fields only fill the signature. A steps value of 0
	/// asks for Tuning.Percent(50) / FrameStep steps beyond TrajectoryCount.
	/// </summary>
	internal void AdvanceTrajectory(int steps = 0) {
		SimulateTrajectory(steps, ref scratchPosition, ref scratchVelocity, ref scratchSpin, ref scratchAxis, false, false);
	}

	/// <summary>
	/// Steps the flight model one frame at a time. With predict set, it works on copies of the
	/// start state and writes only to landing: x and y get the first point at or below the contact
	/// height. landing.z keeps -200 unless the path crosses y = 0, where it becomes the height
	/// above the net there. With predict clear, it extends the cached Trajectory ring from its last
	/// point and records up to two bounces.
	/// </summary>
	internal void SimulateTrajectory(int steps, ref FixedVector landing, ref FixedVector startPosition, ref FixedVector startVelocity, ref FixedVector startSpin, bool stopAtNet = false, bool predict = true) {
		// During flight, spin holds a unit axis and spinRate its magnitude; resting steps keep the
		// full vector in spin.
		FixedVector velocity;
		FixedVector position;
		FixedVector spin;
		FixedVector previous;
		int previousIndex = -1;
		int guard = 0;
		bool resting;
		if (predict) {
			// A ball already at or below height 0 lands where it is, so landing.z is its own
			// height and not -200.
			if (startPosition.z <= 0) {
				landing = startPosition;
				return;
			}
			previous = (position = startPosition);
			velocity = startVelocity;
			spin = startSpin;
			// The shift halves DragFactor; the scaled spin is applied in both modes.
			spin *= Tuning.Percent(50) + (DragFactor >> 1);
			// -200 means no net crossing was seen; BuildCourtHeights tests for it.
			landing.z = (Scalar)(-200);
			resting = false;
		} else {
			// Both bounce slots are full, so nothing more is predicted until ResolveBounceSequence
			// consumes one.
			if (BounceCount >= 2) return;
			// Example: a request of 400 steps becomes 299, the highest count the 300-entry ring
			// can index from its head.
			if (steps == 0) steps = (TrajectoryCount + Tuning.Percent(50) / FrameStep).cly();
			if (steps >= TrajectoryCapacity) steps = 299;
			// The ring is empty: the launch state is written as step 0, and bounce tracking
			// restarts with both first slots at -1.
			if (TrajectoryCount == 0) {
				position = LastBouncePoint;
				velocity = LastVelocity;
				spin = SpinVector;
				spin *= Tuning.Percent(50) + (DragFactor >> 1);
				// TrajectoryPoint is a class, so first refers to the ring entry itself and the
				// writes below update it in place.
				TrajectoryPoint first = Trajectory[TrajectoryHead];
				first.Pos = LastBouncePoint;
				first.Acceleration = SpinVector;
				first.Speed = LastVelocity;
				PendingBounceIndex[0] = BounceSteps[0] = -1;
				TrajectoryCount++;
			} else {
				// Continue from the newest entry. Example: head 290 and count 15 give (14 + 290) %
				// 300 = 4.
				previousIndex = (TrajectoryCount - 1 + TrajectoryHead) % TrajectoryCapacity;
				TrajectoryPoint last = Trajectory[previousIndex];
				position = last.Pos;
				spin = last.Acceleration;
				velocity = last.Speed;
			}
			// Resting is decided from the stored state, so a ring that ended at rest keeps rolling
			// instead of flying.
			resting = IsResting(ref velocity, ref position);
			if (resting && TrajectoryCount == 0) NextBounceTime = (Scalar)0;
			previous = position;
		}
		// Splits spin into a unit axis and spinRate. A zero vector is left as it is, with spinRate
		// 0, so nothing is divided by zero.
		Scalar spinRate = spin.ccy();
		if ((bool)spinRate) spin /= spinRate;
		// Predict mode loops until one of its returns. Normal mode stops at two bounces or once
		// the ring holds steps + 1 entries.
		while (predict || (BounceCount < 2 && TrajectoryCount <= steps)) {
			bool startShadow = false;
			if (resting) {
				// Rolling: velocity decays by Tuning.cmr(996) each step, and the spin is reset to
				// the rolling spin for that velocity.
				FixedVector up = new FixedVector((Scalar)0, (Scalar)0, (Scalar)1);
				velocity *= Tuning.cmr(996);
				spin = -(up ^ velocity) / (Tuning.gwh * 2 * CourtScene.ReferenceSpeed);
				position += velocity * FrameStep;
			} else {
				FixedVector force = new FixedVector((Scalar)0, (Scalar)0, (Scalar)(-Gravity)); // z = -978
				// speed is the velocity's length divided by 100, and it picks the piece of the
				// drag curve.
				Scalar speed = velocity.ccy() / 100;
				Scalar drag;
				// The drag coefficient is piecewise linear in speed: cmr(485) at Percent(1540),
				// cmr(520) at SlowSpeedThreshold, cmr(535) at Percent(2840) and cmr(530) at 50.
				if (speed < SlowSpeedThreshold) {
					drag = MathUtil.Lerp(Tuning.cmr(485), Tuning.cmr(520), (speed - Tuning.Percent(1540)) / (SlowSpeedThreshold - Tuning.Percent(1540)));
				} else if (speed < Tuning.Percent(2840)) {
					drag = MathUtil.Lerp(Tuning.cmr(520), Tuning.cmr(535), (speed - SlowSpeedThreshold) / (Tuning.Percent(2840) - SlowSpeedThreshold));
				} else {
					drag = MathUtil.Lerp(Tuning.cmr(535), Tuning.cmr(530), (speed - Tuning.Percent(2840)) / (50 - Tuning.Percent(2840)));
				}
				// Spin ratio compares surface speed to flight speed. At zero speed it falls back
				// to Tuning.Zero so the division is avoided.
				Scalar spinRatio = (bool)speed ? CourtScene.SpeedOffset * 2 * Tuning.gwh * spinRate / speed : Tuning.Zero;
				Scalar dragAdjust;
				// dragAdjust falls from Tuning.Hundredth to Percent(-2) as spinRatio rises to
				// Percent(35), then climbs back to Hundredth at Percent(56).
				if (spinRatio < Tuning.Percent(35)) {
					dragAdjust = MathUtil.Lerp(Tuning.Hundredth, Tuning.Percent(-2), spinRatio / Tuning.Percent(35));
				} else {
					dragAdjust = MathUtil.Lerp(Tuning.Percent(-2), Tuning.Hundredth, (spinRatio - Tuning.Percent(35)) / (Tuning.Percent(56) - Tuning.Percent(35)));
				}
				// The spin-based drag change is phased in by spin rate, capped at full effect once
				// spinRate / 4 reaches Tuning.One.
				drag += MathUtil.Lerp(Tuning.Zero, dragAdjust, MathUtil.Min(Tuning.One, spinRate / 4));
				// Drag opposes velocity. Because velocity is multiplied by speed again, it grows
				// with the square of speed.
				force -= velocity * speed * drag * CourtScene.NetFrameA;
				Scalar liftCoefficient = spinRatio * Tuning.Percent(58) + Tuning.cmr(6);
				// Lift is perpendicular to both the spin axis and the velocity; its coefficient
				// starts at cmr(6) and rises linearly with spinRatio.
				FixedVector lift = -(spin ^ velocity) * speed * liftCoefficient * CourtScene.NetFrameA;
				force += lift;
				// spinRate decays by DragFactor once per step, while the axis stays fixed during
				// flight.
				spinRate *= DragFactor;
				// Semi-implicit Euler step: velocity is updated first, then position moves with
				// the new velocity.
				velocity += force * FrameStep;
				position += velocity * FrameStep;
				if (predict) {
					if (guard > 180) {
						Assert.Check(false, string.Empty);
						Debug.Log("Error: need too long time before next bounce!\n");
						position.z = CourtScene.ChairFrameA;
					}
					// x and y are the raw values of this step; they are not interpolated back to
					// the contact height.
					if (position.z <= CourtScene.ChairFrameA) {
						landing.x = position.x;
						landing.y = position.y;
						return;
					}
					// The path crossed the net plane between steps. Height and x are interpolated
					// at y = 0, and landing.z becomes the clearance over the net profile. A
					// negative value means the ball is below the net there.
					if (!MathUtil.SameSign(previous.y, position.y)) {
						// Example: previous.y = -30 and position.y = 10 give crossing = 30 / 40 =
						// 0.75.
						Scalar crossing = (0 - previous.y) / (position.y - previous.y);
						Scalar crossHeight = MathUtil.Lerp(previous.z, position.z, crossing);
						Scalar crossX = MathUtil.Lerp(previous.x, position.x, crossing);
						landing.z = crossHeight - ComputeDamping(crossX);
						// stopAtNet ends prediction at the net, so landing.x and landing.y keep
						// whatever they held before the call.
						if (stopAtNet) return;
					}
					previous = position;
					continue;
				}
				// Marks the apex: the first stored step after which height drops, for the current
				// bounce slot. The next slot is cleared while only one bounce has been recorded.
				if (PendingBounceIndex[BounceCount] == -1 && previousIndex != -1 && position.z < Trajectory[previousIndex].Pos.z) {
					PendingBounceIndex[BounceCount] = TrajectoryCount - 1;
					if (BounceCount < 1) PendingBounceIndex[BounceCount + 1] = -1;
				}
				// The step passed through the contact height. The bounce point and velocity are
				// interpolated back to that crossing, and remainder keeps the unused part of the
				// step. Example: prior z of C + 4 and new z of C - 4, with C = ChairFrameA, give
				// fraction 0.5 and remainder 0.5.
				if (position.z <= CourtScene.ChairFrameA) {
					Scalar remainder;
					if (previousIndex != -1) {
						TrajectoryPoint prior = Trajectory[previousIndex];
						Scalar fraction = (CourtScene.ChairFrameA - prior.Pos.z) / (position.z - prior.Pos.z);
						remainder = 1 - fraction;
						BouncePoints[BounceCount] = prior.Pos + (position - prior.Pos) * fraction;
						velocity = prior.Speed + (velocity - prior.Speed) * fraction;
					} else {
						position.z = CourtScene.ChairFrameA;
						BouncePoints[BounceCount] = position;
						remainder = (Scalar)0;
					}
					// slope is the descent per unit of horizontal travel. A vertical drop uses
					// Tuning.cmn(100) instead of dividing by zero.
					Scalar horizontalSpeed = MathUtil.Sqrt(MathUtil.Square(velocity.x) + MathUtil.Square(velocity.y));
					Scalar totalSpeed = velocity.ccy();
					Scalar slope = (bool)horizontalSpeed ? -velocity.z / horizontalSpeed : Tuning.cmn(100);
					FixedVector up = new FixedVector((Scalar)0, (Scalar)0, (Scalar)1);
					// spinAxis is the spin turned a quarter-turn around vertical. Its part along
					// the travel direction is topSpin and the remainder is sideSpin; verticalSpin
					// is the spin's vertical component.
					FixedVector spinAxis = up ^ spin;
					FixedVector planar = new FixedVector(velocity.x, velocity.y, (Scalar)0);
					FixedVector verticalSpin = up * (up * spin);
					FixedVector direction = (bool)horizontalSpeed ? planar / horizontalSpeed : new FixedVector((Scalar)0, (Scalar)0, (Scalar)0);
					FixedVector topSpin = direction * (spinAxis * direction);
					FixedVector sideSpin = spinAxis - topSpin;
					Scalar topSpinRate = topSpin.ccy() * spinRate;
					Scalar verticalSpinRate = verticalSpin.ccy() * spinRate;
					// The impact angle from Atan2 is scaled by Tuning.Percent(5730). Aerodynamics
					// takes it together with the vertical speed times Hundredth and returns the
					// restitution.
					Scalar angle = MathUtil.Atan2(-velocity.z, horizontalSpeed) * Tuning.Percent(5730);
					Scalar verticalSpeed = -velocity.z;
					Scalar restitution = Aerodynamics.Evaluate(angle, -velocity.z * Tuning.Hundredth);
					// spinSign is +1 when topSpin points along the velocity and -1 otherwise. The
					// energy gain reaches its full EnergyDelta once topSpinRate * sqrt(totalSpeed)
					// / 2000 reaches Tuning.One.
					Scalar spinSign = (Scalar)(velocity * topSpin > 0 ? 1 : -1);
					Scalar energyGain = EnergyDelta * MathUtil.Min(Tuning.One, topSpinRate * MathUtil.Sqrt(totalSpeed) / 2000);
					if (!IsGrass) energyGain *= spinSign;
					restitution += energyGain;
					// Vertical velocity reverses and is scaled by restitution, and the ball is
					// placed on the contact height.
					velocity.z *= -restitution;
					position.z = CourtScene.ChairFrameA;
					Scalar inertia = Tuning.Percent(55);
					Scalar signedSpin = topSpinRate * spinSign;
					// spinFactor compares the signed surface speed from spin with the horizontal
					// speed; the Max keeps the divisor at least cmr(1).
					Scalar spinFactor = signedSpin * (2 * Tuning.gwh * CourtScene.SpeedOffset) / MathUtil.Max(Tuning.cmr(1), horizontalSpeed * Tuning.Hundredth);
					Scalar surfaceDrag = MathUtil.Lerp(Tuning.Zero, DragCoefficient, MathUtil.Min(Tuning.One, totalSpeed / 1000));
					// slideLimit is the friction at which contact stops sliding. StaticFriction at
					// or above it means the ball grips. Below it the ball slides, and keep drops
					// by StaticFriction * (1 + restitution) * slope.
					Scalar slideLimit = (1 - spinFactor) / ((1 + 1 / inertia) * (1 + restitution) * slope) + surfaceDrag / ((1 + inertia) * CourtScene.SpeedOffset);
					Scalar keep;
					bool rolling = StaticFriction >= slideLimit;
					if (rolling) {
						Scalar excess = StaticFriction - slideLimit;
						Scalar grip = Tuning.Percent(25) * MathUtil.Min(Tuning.One, excess / Tuning.Percent(50));
						// On a steep landing, with less horizontal than vertical speed,
						// surfaceDrag is capped in proportion to the square of their ratio.
						if (horizontalSpeed < verticalSpeed) {
							surfaceDrag = MathUtil.Min(surfaceDrag, Tuning.Percent(50) * CourtScene.SpeedOffset * MathUtil.Square(horizontalSpeed / verticalSpeed));
						}
						keep = 1 - (1 + grip) * (1 - spinFactor) / (1 + 1 / inertia) - surfaceDrag * (1 + restitution) * slope / ((1 + inertia) * CourtScene.SpeedOffset);
					} else {
						keep = 1 - StaticFriction * (1 + restitution) * slope;
					}
					// Horizontal velocity is scaled by keep, and sideSpin, also scaled by keep, is
					// added as a sideways kick.
					velocity.x = velocity.x * keep;
					velocity.y = velocity.y * keep;
					velocity.x += sideSpin.x * keep;
					velocity.y += sideSpin.y * keep;
					// After contact, the spin becomes the rolling spin for the new velocity, split
					// again into axis and rate.
					spin = -(up ^ velocity) / (2 * Tuning.gwh * CourtScene.ReferenceSpeed);
					spinRate = spin.ccy();
					if ((bool)spinRate) spin /= spinRate;
					Scalar newHorizontalSpeed = MathUtil.Sqrt(MathUtil.Square(velocity.x) + MathUtil.Square(velocity.y));
					// tangential is the surface speed after the bounce. newSpin turns it back into
					// a spin rate using the same factor that spinFactor uses.
					Scalar tangential = CourtScene.SpeedOffset * signedSpin * (2 * Tuning.gwh) + (horizontalSpeed - newHorizontalSpeed) * Tuning.Hundredth / inertia - surfaceDrag * (1 + restitution) * (verticalSpeed * Tuning.Hundredth) / (inertia * CourtScene.SpeedOffset);
					Scalar newSpin = tangential / (CourtScene.SpeedOffset * 2 * Tuning.gwh);
					// yawRate turns vertical spin into a turn of the horizontal velocity that
					// weakens at higher planar speed. Its sign flips for upward vertical spin, and
					// flips again when travel and topSpin agree.
					Scalar yawRate = verticalSpinRate / (planar.ccy() + 1000) * 2 * Tuning.gwh;
					bool sameDirection = planar * topSpin >= 0;
					if (verticalSpin.z > 0) {
						yawRate *= -1;
					}
					if (sameDirection) {
						yawRate *= -1;
					}
					// When sliding, only the 1 - keep share of the yaw applies; vertical spin is
					// scaled by keep in both cases.
					if (!rolling) {
						yawRate *= 1 - keep;
						verticalSpinRate *= keep;
					} else {
						verticalSpinRate *= keep;
					}
					planar.x = velocity.x;
					planar.y = velocity.y;
					// Yaw rate is converted to the integer angle units used by Tuning.Cos and
					// Tuning.Sin. The horizontal velocity is then rotated by that angle.
					int yawAngle = (yawRate * 2048 / Tuning.gwh).cly();
					// Rotates (x, y) by yawAngle in the plane.
					velocity.x = planar.x * Tuning.Cos(yawAngle) - planar.y * Tuning.Sin(yawAngle);
					velocity.y = planar.x * Tuning.Sin(yawAngle) + planar.y * Tuning.Cos(yawAngle);
					// The new spin blends the rolling spin with axis = spin ^ velocity, by the
					// vertical share of the total spin. Downward vertical spin maps blend into
					// 1..2, which the second branch mirrors, as in ComputeLaunchState. Example: no
					// vertical spin gives blend 0 and keeps the rolling spin.
					FixedVector axis = spin ^ velocity;
					axis.Normalize();
					Scalar totalSpin = MathUtil.Sqrt(MathUtil.Square(MathUtil.Abs(newSpin)) + MathUtil.Square(verticalSpinRate));
					Scalar blend = (bool)totalSpin ? verticalSpinRate / totalSpin : Tuning.Zero;
					if (verticalSpin.z < 0) {
						blend = 2 - blend;
					}
					if (blend > 1) {
						spin = axis * (blend - 2) - spin * (1 - blend);
					} else {
						spin = axis * blend + spin * (1 - blend);
					}
					spinRate = totalSpin;
					// The first bounce fixes when the next bounce happens, where it lands and the
					// velocity leaving it.
					if (BounceCount == 0) {
						NextBounceTime = TrajectoryCount * FrameStep - Tuning.cmr(1);
						Anchor4 = BouncePoints[0];
						BounceVelocity = velocity;
					}
					// The ball starts rolling at the resting height if the rebound speed is under
					// 15, on the first stored step, or one step after the previous bounce.
					// Otherwise the bounce is recorded, and the leftover part of the step is flown
					// from the bounce point.
					if (MathUtil.Abs(velocity.z) < 15 || TrajectoryCount <= 1 || (BounceCount != 0 && TrajectoryCount - BounceSteps[BounceCount - 1] <= 1)) {
						position.z = CourtScene.ReferenceSpeed;
						velocity.z = (Scalar)0;
						resting = true;
						spin *= spinRate;
					} else {
						if ((bool)remainder) position = BouncePoints[BounceCount] + velocity * FrameStep * remainder;
						BounceSteps[BounceCount] = TrajectoryCount;
						BounceCount++;
					}
					if (ResumeOnBounce) {
						ResumeOnBounce = false;
						startShadow = true;
					}
					// Clears the next slot so a later bounce can be recorded there.
					if (BounceCount < 2) BounceSteps[BounceCount] = -1;
				}
			}
			// Appends the step. Acceleration stores the spin: axis times spinRate in flight, or
			// the full rolling vector at rest.
			previousIndex = (TrajectoryCount + TrajectoryHead) % TrajectoryCapacity;
			TrajectoryPoint point = Trajectory[previousIndex];
			point.Pos = position;
			point.Acceleration = spin;
			if (!resting) point.Acceleration *= spinRate;
			point.Speed = velocity;
			TrajectoryCount++;
			// This runs after the point is stored, so StartShadow can read the velocity at
			// BounceSteps[0].
			if (startShadow) StartShadow(true);
		}
	}

	/// <summary>
	/// Maps a time to a ring index. step is the time in frames, with Tuning.Percent(50) added
	/// before cly. With fromBounce it counts from the next bounce; the ring is extended up to four
	/// times to find that bounce, and the last point is used if none appears. Steps past the end
	/// extend the ring, or return -1 when extend is false. Example: ten steps with head 295 give
	/// (10 + 295) % 300 = 5.
	/// </summary>
	internal int FindTrajectoryIndex(Scalar time, bool fromBounce, bool extend = true) {
		int step = (time / FrameStep + Tuning.Percent(50)).cly();
		if (fromBounce) {
			for (int i = 0; i < 4 && BounceSteps[0] == -1; i++) AdvanceTrajectory(0);
			if (BounceSteps[0] != -1) step += BounceSteps[0]; else step = TrajectoryCount - 1;
		}
		// step must stay below 300, because the ring holds no more entries than that.
		Assert.Check(step < TrajectoryCapacity, string.Empty);
		if (step >= TrajectoryCount) {
			if (!extend) return -1;
			AdvanceTrajectory(step);
		}
		// The step is clamped to the last entry, because extending can stop early at two bounces
		// with fewer than step + 1 entries.
		return (Mathf.Min(step, TrajectoryCount - 1) + TrajectoryHead) % TrajectoryCapacity;
	}

	/// <summary>
	/// At rest means vertical speed under cmr(1) and height at or below ReferenceSpeed, the height
	/// SimulateTrajectory gives a rolling ball.
	/// </summary>
	internal bool IsResting(ref FixedVector velocity, ref FixedVector position) {
		return MathUtil.Abs(velocity.z) < Tuning.cmr(1) && position.z <= CourtScene.ReferenceSpeed;
	}

	internal bool IsBallResting() {
		return IsResting(ref PreviousVelocity, ref Position);
	}

	/// <summary>
	/// Creates the ball object and its display handles. Unless visualOnly is set, it then builds
	/// the bounce curve, friction and drag from the Physics section. The display handles are
	/// created once per instance, and SlowMotionSource once for all instances.
	/// </summary>
	internal void LoadPhysicsSettings(IniFile settings, bool visualOnly = false) {
		BallColor = Menu.ParseHexColor(Helpers.Settings.GetString("Display", "BallColor", "0xFFFFFFFF"));
		Create("Ball", SceneObject.MaterialMode.cvu, false);
		BallRenderer = Root.GetComponent<MeshRenderer>();
		if (Material != null) Material.color = BallColor;
		HoldingPlayer = null;
		// The ball's display settings: motion blur (0 off, 1 on, 2 long), a real cast shadow instead of the blob, the size cheat.
		if (ShadowMode == null) { ShadowMode = CGameSys.CreateTrackEntry("Display", "MotionBlur", 0f); MotionMode = CGameSys.CreateTrackEntry("Display", "BallShadow", 0f); }
		if (SlowMotionSource == null) SlowMotionSource = CGameSys.CreateTrackEntry("Intern", "BallSize", 0f);
		if (visualOnly) return;
		CourtCurve.CalibrationPoint[] points = ArrayFactory.bwx<CourtCurve.CalibrationPoint>(4);
		for (int i = 0; i < 4; i++) {
			points[i].Angle = new Scalar(DefaultCorTable[i][1]);
			points[i].Time = new Scalar(DefaultCorTable[i][2]);
			// Keys run from CoR0 to CoR3. A value holds a restitution, then optional angle and
			// time tokens; an empty angle token, or one starting with '.', keeps the table angle.
			string key = "CoR" + (char)(48 + i);
			string value = settings.GetString("Physics", key, null);
			if (value != null) {
				int cursor = 0;
				string token = Helpers.ReadToken(value, ref cursor, true, false);
				points[i].Restitution = new Scalar(token);
				token = Helpers.ReadToken(value, ref cursor, true, false);
				if (token.Length > 0 && token[0] != '.') points[i].Angle = new Scalar(token);
				token = Helpers.ReadToken(value, ref cursor, true, false);
				if (token.Length > 0) points[i].Time = new Scalar(token);
			} else {
				// Without a CoRn key, row 0 uses Elasticity (default 0.77). Row 1 is row 0 minus
				// Percent(5), row 2 is row 0 plus Percent(5), and row 3 is row 1 minus
				// Percent(10).
				switch (i) {
					case 0:
						points[i].Restitution = new Scalar(settings.GetString("Physics", "Elasticity", "0.77"));
						break;
					case 1:
						points[i].Restitution = points[0].Restitution - Tuning.Percent(5);
						break;
					case 2:
						points[i].Restitution = points[0].Restitution + Tuning.Percent(5);
						break;
					case 3:
						points[i].Restitution = points[1].Restitution - Tuning.Percent(10);
						break;
				}
			}
		}
		Aerodynamics.Calibrate(points);
		// Cushion must follow Calibrate because it samples the new curve.
		Cushion = Aerodynamics.Evaluate((Scalar)90, (Scalar)10);
		string friction = settings.GetString("Physics", "CoF", null);
		// CoF gives StaticFriction, and RollingFriction follows from it. Without CoF, Friction
		// (default 0.5) gives RollingFriction, and StaticFriction is solved back using the curve
		// at 16 and 30 instead of Cushion.
		if (friction != null) {
			StaticFriction = new Scalar(friction);
			RollingFriction = 1 - StaticFriction * (1 + Cushion) / Tuning.Percent(350);
		} else {
			RollingFriction = new Scalar(settings.GetString("Physics", "Friction", "0.5"));
			StaticFriction = Tuning.Percent(350) * (1 - RollingFriction) / (1 + Aerodynamics.Evaluate((Scalar)16, (Scalar)30));
		}
		IsGrass = settings.GetBool("Physics", "Grass", false);
		EnergyDelta = new Scalar(settings.GetString("Physics", "DeltaE", "0.01"));
		string dragText = settings.GetString("Physics", "D", null);
		// Example: Type 4 picks index 3, "4", so D becomes 4 / 1000. Type 0 or below clamps to
		// index 0, "11", and Type 9 clamps to index 4.
		if (dragText == null) dragText = DefaultDragTable[Mathf.Clamp(settings.GetInt("Physics", "Type", 4, true) - 1, 0, 4)];
		DragCoefficient = new Scalar(dragText) / 1000;
	}

	/// <summary>
	/// The cache is loaded only if its header matches this controller's FrameStep, ServeLine and
	/// DragFactor at format 2, and its length is exact. Otherwise the heights the shot code reads
	/// are built (BuildCourtHeights).
	/// </summary>
	internal void LoadCourtCache(string path) {
		if (path != null) {
			DataFile stream = DataFile.OpenFile(path, FileAccess.Read, true);
			if (stream != null) {
				FileHeader header = new FileHeader();
				header.Load(stream);
				// 26 header bytes plus the 25,559,268-byte CourtData, so 25,559,294 bytes in all;
				// a file of any other length is rejected.
				int expectedSize = FileHeader.GetHeaderSize() + CourtData.GetSerializedSize();
				// Header fields compare as stored Scalars, so any change to FrameStep, ServeLine
				// or DragFactor makes an existing cache miss.
				if (header.FrameStep == FrameStep && header.ServeSpeed == ServeLine && header.Drag == DragFactor && header.FormatVersion == 2 && stream.GetLength() == expectedSize) {
					CourtStore.Load(stream);
					stream.Close();
					return;
				}
				stream.Close();
			}
		}
		BuildCourtHeights();
	}

	/// <summary>
	/// Fills what the shot code reads of CourtStore when no cache file is valid: the 16 contact
	/// heights, 20 cm apart from the ball's resting height, and HeightIndex, the first of them from
	/// which a flat drive (no lift, no spin) struck from the baseline clears the net, found with
	/// the same flight model as play. The cells stay as they are: nothing reads them, so no file
	/// is written (a saved table would have to hold every cell).
	/// </summary>
	internal void BuildCourtHeights() {
		CourtStore.Height = new Scalar[HeightSampleCount];
		CourtStore.HeightIndex = HeightSampleCount - 1;
		FixedVector landing = new FixedVector();
		FixedVector spin = new FixedVector();
		// Heights are tried from the top down, and each success overwrites HeightIndex. It ends as
		// the smallest i from 1 to 15 whose flight clears, or 15 if none does. i = 0 is never
		// chosen, which keeps Height[HeightIndex - 1] valid for ComputeLaunchState.
		for (int i = HeightSampleCount - 1; i >= 0; i--) {
			CourtStore.Height[i] = CourtScene.ChairFrameA + 20 * i;
			FixedVector origin = new FixedVector((Scalar)0, (Scalar)(-1189), CourtStore.Height[i]);
			FixedVector velocity = new FixedVector((Scalar)0, (Scalar)3000, (Scalar)0);
			// predict and stopAtNet are both set, so each run stops at the net: landing.z > 0
			// means it passed above, and -200 means it landed first.
			SimulateTrajectory(0, ref landing, ref origin, ref velocity, ref spin, true, true);
			if (i > 0 && landing.z != -200 && landing.z > 0) CourtStore.HeightIndex = i;
		}
	}

	/// <summary>
	/// Returns a one-step enumerator. The path is captured now, and the warning is logged only on
	/// the first MoveNext, which yields null once.
	/// </summary>
	[System.Diagnostics.DebuggerHidden]
	internal IEnumerator WarnCannotCreateFile(string path = null, bool unused = false) {
		WarnFileIterator iterator = new WarnFileIterator();
		iterator.FilePath = path;
		return iterator;
	}

	/// <summary>
	/// Iterator state: 0 before the first MoveNext, 1 after yielding, and -1 once finished or
	/// disposed.
	/// </summary>
	private sealed class WarnFileIterator : System.Collections.IEnumerator, System.IDisposable, System.Collections.Generic.IEnumerator<object> {
		// Fields
		internal string FilePath;
		internal object CurrentValue;
		internal bool IsDisposed;
		internal int State;

		// Methods
		object System.Collections.Generic.IEnumerator<object>.Current { get { return CurrentValue; } }
		object System.Collections.IEnumerator.Current { get { return CurrentValue; } }
		/// <summary>
		/// State is set to -1 before the switch, so any call after the end returns false; disposing
		/// before the second call leaves the state at -1.
		/// </summary>
		bool System.Collections.IEnumerator.MoveNext() {
			uint state = (uint)State;
			State = -1;
			switch (state) {
				case 0:
					Debug.LogFormat("Warning: can't create file '{0}'\n", FilePath);
					CurrentValue = null;
					if (!IsDisposed) State = 1;
					return true;
				case 1:
					State = -1;
					break;
			}
			return false;
		}
		void System.IDisposable.Dispose() {
			IsDisposed = true;
			State = -1;
		}
		void System.Collections.IEnumerator.Reset() {
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Swaps y and z: the game's height (z) becomes Unity's y, and the game's y becomes Unity's z.
	/// </summary>
	internal static Vector3 ToUnityVector(ref FixedVector value) {
		return new Vector3(value.x.ToFloat(), value.z.ToFloat(), value.y.ToFloat());
	}

	/// <summary>
	/// Turns an angular velocity into one frame's rotation of |axis| * 360 * m_SecondByFrame *
	/// scale degrees. Example: |axis| 2 and scale 1 give 720 * m_SecondByFrame degrees. A squared
	/// length under 1e-6 yields identity and false. Draw and UpdateVisuals pass negative scales to
	/// turn backwards.
	/// </summary>
	internal static bool ComputeSpinRotation(out Quaternion rotation, Vector3 axis, float scale = 1f) {
		if (axis.sqrMagnitude < 1E-06f) {
			rotation = Quaternion.identity;
			return false;
		}
		float length = axis.magnitude;
		float angle = length * 360f * CGameSys.m_SecondByFrame * scale;
		axis /= length;
		rotation = Quaternion.AngleAxis(angle, axis);
		return true;
	}

	/// <summary>
	/// One simulation frame. Snapshots shift first, so Snapshots[0] holds last frame's position for
	/// Net, and a hidden ball stops there. Otherwise the ring is extended, ElapsedTime advances by
	/// CGameTe.FallbackTimeStep, and the ball takes the ring point at that time. Net and
	/// ResolveBounceSequence then react and may reset the ring for the next frame.
	/// </summary>
	internal void UpdateBall() {
		Scalar rate = Tuning.One;
		BallSnapshot oldest = Snapshots[2];
		Snapshots[2] = Snapshots[1];
		Snapshots[1] = Snapshots[0];
		Snapshots[0] = oldest;
		Snapshots[0].Pos = Position;
		Snapshots[0].Rotation = Orientation;
		Snapshots[0].AngularVelocity = AngularVelocity;
		if (m_Hidden) return;
		AdvanceTrajectory();
		ElapsedTime += rate * CGameTe.FallbackTimeStep;
		TrajectoryPoint point = Trajectory[FindTrajectoryIndex(ElapsedTime, false, true)];
		PreviousVelocity = point.Speed;
		Heading = point.Acceleration;
		Position = point.Pos;
		// When the first bounce is known and Court.IsPaused is set, its point is queried once. An
		// out result resets ApplauseTimer and calls ReportSweetSpot, and IsPaused is cleared
		// either way.
		if (BounceState == 0 && BounceSteps[0] != -1 && Court.IsPaused) {
			if (CheckBoundaries(ref BouncePoints[0], false, true)) {
				Court.ApplauseTimer = (Scalar)0;
				Court.ReportSweetSpot();
			}
			Court.IsPaused = false;
		}
		Net();
		ResolveBounceSequence();
		// The sampled spin becomes this frame's rotation, through ToUnityVector's axis swap.
		AngularVelocity = ToUnityVector(ref Heading);
		Quaternion rotation;
		if (ComputeSpinRotation(out rotation, AngularVelocity, 1f)) Orientation = rotation * Orientation;
	}

	/// <summary>
	/// Only SpinVector is written; LastBouncePoint and LastVelocity are only read.
	/// </summary>
	internal void LaunchBall(Scalar power, Scalar spin, bool clearSpin = true, ShotType type = ShotType.to) {
		ComputeLaunchState(power, spin, clearSpin, type, ref LastBouncePoint, ref LastVelocity, ref SpinVector);
	}

	/// <summary>
	/// Builds the launch spin vector. magnitude is its size: with power it is capped at
	/// Tuning.cmn(90); without power it is negated and capped at cmn(50). blend sets its direction
	/// between velocity ^ up (blend 0) and side, that axis crossed with velocity (blend 1); values
	/// above 1 take the mirrored branch. With zero magnitude the vector is cleared only if
	/// clearSpin is set.
	/// </summary>
	internal void ComputeLaunchState(Scalar power, Scalar spin, bool clearSpin, ShotType type, ref FixedVector position, ref FixedVector velocity, ref FixedVector spinVector) {
		Scalar magnitude = (Scalar)0;
		Scalar blend = (Scalar)0;
		if ((bool)power) {
			magnitude = MathUtil.Min(power + MathUtil.Abs(spin), Tuning.cmn(90));
			if ((bool)spin) blend = (spin > 0) ? Tuning.gwg : Tuning.Percent(150);
			else blend = (Scalar)0;
		} else if ((bool)spin) {
			magnitude = -MathUtil.Min(MathUtil.Abs(spin), Tuning.cmn(50));
			// Without power, a contact at or above Height[HeightIndex], or type tp, uses a blend
			// just below or just above 1 depending on the spin sign. Lower contacts use a value
			// that depends on type. Between Height[HeightIndex - 1] and Height[HeightIndex] it is
			// lerped toward the high value, so a contact halfway between them gets a blend
			// halfway.
			if (type == ShotType.tp || position.z >= CourtStore.Height[CourtStore.HeightIndex]) blend = (spin < 0) ? Tuning.Percent(99) : Tuning.Percent(101);
			else {
				if (type == ShotType.tr) {
					blend = (spin < 0) ? Tuning.gwf : Tuning.Percent(175);
				} else if (type == ShotType.tm) {
					blend = (spin < 0) ? Tuning.gwg : Tuning.Percent(150);
				} else {
					blend = (Scalar)0;
				}
				if (position.z > CourtStore.Height[CourtStore.HeightIndex - 1]) blend = MathUtil.Lerp(blend, (spin < 0) ? Tuning.Percent(99) : Tuning.Percent(101), (position.z - CourtStore.Height[CourtStore.HeightIndex - 1]) / (CourtStore.Height[CourtStore.HeightIndex] - CourtStore.Height[CourtStore.HeightIndex - 1]));
			}
		}
		if ((bool)magnitude) {
			FixedVector up = new FixedVector((Scalar)0, (Scalar)0, (Scalar)1);
			spinVector = velocity ^ up;
			spinVector.Normalize();
			FixedVector side = spinVector ^ velocity;
			side.Normalize();
			if (blend > 1) {
				spinVector = side * (blend - 2) - spinVector * (1 - blend);
			} else {
				spinVector = side * blend + spinVector * (1 - blend);
			}
			// Scales the vector to length magnitude; a negative magnitude reverses it.
			spinVector = spinVector * (magnitude / spinVector.ccy());
		} else if (clearSpin) {
			spinVector.x = spinVector.y = spinVector.z = (Scalar)0;
		}
	}

	/// <summary>
	/// Empties the ring and pending bounces, so the next SimulateTrajectory restarts from the
	/// launch state; PendingBounceIndex is reset there. With resetBounces false, BounceState is
	/// kept for play still in progress.
	/// </summary>
	internal void ResetState(bool resetBounces = true) {
		ResumeOnBounce = false;
		BounceCount = 0;
		if (resetBounces) BounceState = 0;
		TrajectoryHead = 0;
		TrajectoryCount = 0;
		ElapsedTime = (Scalar)0;
		BounceSteps[0] = -1;
		ServeStarted = false;
		Court.IsReady = true;
	}

	/// <summary>
	/// Reacts to the state UpdateBall just sampled and returns true when it changed something. The
	/// first time the ball rests, the rest point is judged and BounceState jumps by SnapshotCount -
	/// 1; after that, each call drops one ring entry and steps ElapsedTime back one frame step. A
	/// reached bounce rebases the ring, and a ball far outside rebounds off a wall.
	/// </summary>
	internal bool ResolveBounceSequence() {
		int i;
		bool resting = IsBallResting();
		if (resting) {
			if (BounceState == 0) {
				Anchor4 = Position;
				CheckAnchor();
				BounceState += SnapshotCount - 1;
				return true;
			}
			Assert.Check(BounceSteps[0] == -1, string.Empty);
			if (TrajectoryCount != 0) {
				TrajectoryHead = (TrajectoryHead + 1) % TrajectoryCapacity;
				TrajectoryCount--;
				ElapsedTime -= CGameTe.FallbackTimeStep;
			}
		}
		if (ElapsedTime >= NextBounceTime && BounceSteps[0] != -1 && !resting) {
			// Rebases the ring at the bounce. Example: head 10, count 120 and BounceSteps {40, 95}
			// become head 50, count 80 and BounceSteps {55, -1}.
			int consumed = BounceSteps[0];
			Assert.Check(MathUtil.Abs(ElapsedTime - consumed * FrameStep) < Tuning.cmr(1), string.Empty);
			LastBouncePoint = BouncePoints[0];
			if (Court.no > PlayState.xe && BounceState == 0) StartShadow(false);
			LastVelocity = BounceVelocity;
			ElapsedTime = (Scalar)0;
			TrajectoryHead = (TrajectoryHead + consumed) % TrajectoryCapacity;
			TrajectoryCount -= consumed;
			BounceCount--;
			for (i = 0; i < 1; i++) {
				PendingBounceIndex[i] = PendingBounceIndex[i + 1];
				if (PendingBounceIndex[i] != -1) {
					PendingBounceIndex[i] -= consumed;
					Assert.Check(PendingBounceIndex[i] >= 0, string.Empty);
				}
				BounceSteps[i] = BounceSteps[i + 1];
				if (BounceSteps[i] != -1) {
					BounceSteps[i] -= consumed;
					Assert.Check(BounceSteps[i] >= 0, string.Empty);
				}
				BouncePoints[i] = BouncePoints[i + 1];
			}
			PendingBounceIndex[1] = BounceSteps[1] = -1;
			if (BounceState != 0) Court.ix();
			Court.TryCastSkill(-1, false, SoundEffect.ud, (int)(X.ToFloat() / 16f), true, 0, Court.BreakPoints, Mathf.Min(1f, PreviousVelocity.z.ToFloat() / 150f));
			if (Court.no > PlayState.xe) {
				if (BounceState == 0) {
					CheckAnchor();
					if (!NetHit || (ServeStarted && HitSide == 2)) {
						if (Court.ActionArgs[1] == 6 || Court.ActionArgs[1] == 5) {
							AiController hitter = Court.Players[Court.ActionArgs[0]];
							hitter.SpawnEffect(Court.ActionArgs[1], ref LastBouncePoint, HitSide == 0 ? ShotSnapshot.ShotResult.czh : ShotSnapshot.ShotResult.czb, false);
						}
					}
				}
				BounceState++;
				// With MatchMode set, a first bounce after an out call stops every player whose
				// role is djw. A second in-bounds bounce applauds, except in phases we, wf and wg.
				if (Court.MatchMode != 0) {
					if ((HitSide != 0 && BounceState == 1) || (HitSide == 0 && BounceState >= 2)) {
						if (BounceState == 2) {
							if (Court.kq != MatchPhase.we && Court.kq != MatchPhase.wf && Court.kq != MatchPhase.wg) Court.Applause();
						} else if (BounceState == 1) {
							for (i = 0; i < 4; i++) {
								AiController player = Court.Players[i];
								if (player.Profile.Soul == PlayerRole.djw) {
									player.StopMovement();
									player.btj(out player.ArcTarget, true);
								}
							}
						}
					}
				} else if (HitSide == 0 && BounceState == 2 && Court.kq != MatchPhase.we && Court.kq != MatchPhase.wf && Court.kq != MatchPhase.wg) {
					Court.Applause();
				}
			} else if (Court.MatchMode == 0) {
				BounceState++;
			}
			if (GameMode.fyf == GameMode.MatchPhase.hd && !Court.IsPaused2) OnlineState.SetSetIndex(2);
			// If a second bounce was already predicted, it becomes the next one, and its time,
			// outgoing velocity and point are loaded.
			if (BounceSteps[0] != -1) {
				NextBounceTime = BounceSteps[0] * FrameStep - Tuning.cmr(1);
				TryGetVelocity(NextBounceTime, ref BounceVelocity, false, true);
				Anchor4 = BouncePoints[0];
			}
			// Each player's cooldown drops by the steps consumed. Players across from Side get bsh
			// when HitSide is 0 or BounceState has reached SnapshotCount - 1.
			for (i = 0; i < 4; i++) {
				AiController player = Court.Players[i];
				player.ReduceCooldown(consumed);
				if (Side * player.Direction < 0) {
					if (HitSide == 0 || BounceState >= SnapshotCount - 1) {
						player.bsh();
					}
				}
			}
			return true;
		} else {
			// Wall rebound: beyond |X| 1000 or |Y| 2000 the ball is reflected back inside, its
			// velocity and spin are scaled by Tuning.gwg, and the ring restarts there. Example: X
			// = 1010 becomes 1000 - 10 * gwg, with x velocity negated. X is checked first, so a
			// corner exit reflects only X.
			if (MathUtil.Abs(Y) > 2000 || MathUtil.Abs(X) > 1000) {
				Scalar damping = Tuning.gwg;
				LastVelocity = PreviousVelocity;
				SpinVector = Heading;
				if (MathUtil.Abs(X) > 1000) {
					if (X < 0) {
						X = -1000 - (X + 1000) * damping;
					} else {
						X = 1000 - (X - 1000) * damping;
					}
					LastVelocity.x = -LastVelocity.x;
				} else {
					if (Y < 0) {
						Y = -2000 - (Y + 2000) * damping;
					} else {
						Y = 2000 - (Y - 2000) * damping;
					}
					LastVelocity.y = -LastVelocity.y;
				}
				LastBouncePoint = Position;
				LastVelocity *= damping;
				SpinVector *= damping;
				// HitSide 3 marks a wall hit before any bounce; 4 marks one after an in bounce,
				// unless the phase is wf.
				if (BounceState == 0) HitSide = 3;
				else if (HitSide == 0 && Court.kq != MatchPhase.wf) HitSide = 4;
				for (i = 0; i < 4; i++) {
					AiController player = Court.Players[i];
					player.bsh();
				}
				ResetState(false);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Judges Anchor4 without query, so the call is recorded and HitSide is set.
	/// </summary>
	internal bool CheckAnchor() {
		return CheckBoundaries(ref Anchor4, false, false);
	}

	/// <summary>
	/// Returns true when the point is out and false when it is in. With query set and force clear
	/// it only reports. Otherwise it sets HitSide, calls RecordFault or flags the hitter, and makes
	/// Court.iv calls. In needs the point on Side's half, |y| within 1189 + ChairFrameB and |x|
	/// within halfWidth; PlayState xb adds tighter limits and a test against the center line. An
	/// out point is not recorded again while HitSide is already 2 in MatchMode.
	/// </summary>
	internal bool CheckBoundaries(ref FixedVector point, bool force = false, bool query = true) {
		int edge;
		// halfWidth adds AltBaseScale or BaseDelay to ChairFrameB, depending on the server's
		// Flags2 entry.
		Scalar halfWidth = CourtScene.ChairFrameB;
		bool queryOnly = query && !force;
		if (Court.Flags2[Court.GetServerIndex()]) {
			halfWidth += CourtScene.AltBaseScale;
		} else {
			halfWidth += CourtScene.BaseDelay;
		}
		Scalar pointX = point.x;
		if (point.y * Side < 0 || MathUtil.Abs(point.y) > 1189 + CourtScene.ChairFrameB || MathUtil.Abs(point.x) > halfWidth || (Court.no == PlayState.xb && (point.x * Facing * Court.Players[Court.FaultPlayer].Direction < -7 || MathUtil.Abs(point.x) > CourtScene.BaseDelay + CourtScene.ChairFrameB || MathUtil.Abs(point.y) > 640 + CourtScene.ChairFrameB))) {
			if (queryOnly || (HitSide == 2 && Court.MatchMode != 0)) return true;
			HitSide = 2;
			Assert.Check((TouchCount > 0) || (AiController.AnimState != 3f) || (MathUtil.Abs(point.y) < 640 + CourtScene.ChairFrameB), string.Empty);
			Court.RecordFault();
			if (Court.kq < MatchPhase.wd) {
				if (point.y * Side > 0 || CGameTe.ButtonBinding23.GetBool()) {
					if (!Court.IsPaused2) CGameTe.PlaySound(SoundEffect.ue, -10000, true, 0, -1, 1f);
				}
			}
			edge = 0;
			if (point.y * Side > 0) {
				if (Court.no > PlayState.xk) {
					if (pointX <= -halfWidth) {
						Court.iv(AnimationKey.zx, ActionId.zc, true);
					} else if (pointX >= halfWidth) {
						Court.iv(AnimationKey.zz, ActionId.zd, true);
					} else {
						edge = 1;
					}
				} else {
					int serveSide = Facing * Court.Players[Court.FaultPlayer].Direction;
					if (pointX < 0) {
						if (serveSide > 0) {
							Court.iv(AnimationKey.zy, ActionId.zc, true);
						} else if (pointX <= -CourtScene.BaseDelay) {
							Court.iv(AnimationKey.zx, ActionId.zc, true);
						} else {
							edge = 1;
						}
					} else if (serveSide < 0) {
						Court.iv(AnimationKey.zy, ActionId.zd, true);
					} else if (pointX >= CourtScene.BaseDelay) {
						Court.iv(AnimationKey.zz, ActionId.zd, true);
					} else {
						edge = 1;
					}
				}
				// A point within 20 of either side line gets an extra close-ball call.
				if (edge != 0) {
					if (MathUtil.Abs(pointX - halfWidth) < 20) {
						Court.iv(AnimationKey.zz, ActionId.zb, true);
					} else if (MathUtil.Abs(pointX + halfWidth) < 20) {
						Court.iv(AnimationKey.zx, ActionId.zb, true);
					}
				}
				ActionId lineAction = (ActionId)((Side < 0) ? 45 : 46);
				Scalar lineDistance;
				AnimationKey lineKey;
				if (Court.no > PlayState.xk) {
					lineDistance = (Scalar)1189;
					lineKey = AnimationKey.baa;
				} else {
					lineDistance = (Scalar)640;
					lineKey = AnimationKey.bab;
				}
				if (Side < 0) {
					lineKey = lineKey + 5;
				}
				// The far line is at 1189 after PlayState xk and at 640 before it. Any distance
				// beyond it gives lineAction, and being within 20 inside it gives the close call.
				if (point.y * Side > lineDistance + CourtScene.ChairFrameB) {
					Court.iv(lineKey, lineAction, false);
				} else if (point.y * Side > lineDistance + CourtScene.ChairFrameB - 20) {
					Court.iv(lineKey, ActionId.zb, false);
				}
			}
			return true;
		}
		if (queryOnly) return false;
		AiController hitter = Court.Players[Court.ActionArgs[0]];
		hitter.fkq = FallMode.czc;
		if (Court.no != PlayState.xb) {
			if (MathUtil.Abs(point.y) > 1189 || MathUtil.Abs(point.x) > halfWidth - CourtScene.ChairFrameB) {
				hitter.Flagged = true;
			}
		}
		HitSide = 0;
		if (Court.no == PlayState.xb) {
			if (MathUtil.Abs(point.x) < 15) {
				Court.iv(AnimationKey.zy, ActionId.zb, true);
			}
			if (!NetHit) {
				Court.iv(AnimationKey.zy, ActionId.za, true);
				Court.iv(AnimationKey.bab, ActionId.za, true);
			}
		}
		if (MathUtil.Abs(pointX - halfWidth) < 20) {
			Court.iv(AnimationKey.zz, ActionId.zb, true);
		} else if (MathUtil.Abs(pointX + halfWidth) < 20) {
			Court.iv(AnimationKey.zx, ActionId.zb, true);
		}
		return false;
	}

	/// <summary>
	/// Net height at a horizontal offset from the center. It lerps from SpeedSumA at 0 to SpeedSumB
	/// at width and returns 0 beyond width; Court.Flags picks which board width applies. Example:
	/// half of width gives the midpoint of SpeedSumA and SpeedSumB.
	/// </summary>
	internal Scalar ComputeDamping(Scalar offset) {
		Scalar width = (Court.Flags != 0) ? CourtScene.BoardWidthRight : CourtScene.BoardWidthLeft;
		offset = MathUtil.Abs(offset);
		if (offset > width) return (Scalar)0;
		return MathUtil.Lerp(CourtScene.SpeedSumA, CourtScene.SpeedSumB, (offset / width));
	}

	/// <summary>
	/// Detects a crossing of y = 0 between last frame (Snapshots[0]) and now, so it must run after
	/// UpdateBall has shifted the snapshots and sampled Position. A crossing at or below netTop +
	/// ReferenceSpeed touches the net. Below clearance the ball is stopped on its side; otherwise
	/// it clips over with less speed. Either way a new launch state is written, and ResetState
	/// makes the next frame fly from it.
	/// </summary>
	internal void Net() {
		if (MathUtil.SameSign(Snapshots[0].Pos.y, Y)) return;
		// Example: last y -30 and current y 10 give crossing 0.75, three quarters of the way from
		// the last x and height.
		Scalar crossing = (0 - Snapshots[0].Pos.y) / (Y - Snapshots[0].Pos.y);
		Scalar crossX = MathUtil.Lerp(Snapshots[0].Pos.x, X, crossing);
		Scalar crossHeight = MathUtil.Lerp(Snapshots[0].Pos.z, z, crossing);
		// netTop lowers the net profile by ReferenceSpeed, and the contact test adds it back.
		Scalar netTop = ComputeDamping(crossX) - CourtScene.ReferenceSpeed;
		bool firstTouch = TouchCount == 0;
		if (crossHeight <= netTop + CourtScene.ReferenceSpeed) {
			ElapsedTime = (Scalar)0;
			// Y becomes 4 when the ball moves toward negative y and -4 otherwise, which keeps it
			// on the side it came from.
			Y = (Scalar)(LastVelocity.y < 0 ? 4 : -4);
			Court.Players[Court.ActionArgs[0]].fkv = TouchCount;
			FixedVector up = new FixedVector((Scalar)0, (Scalar)0, (Scalar)1);
			FixedVector spinAxis = up ^ Heading;
			Scalar topSpin = spinAxis.ccy();
			Scalar backSpin = (Scalar)0;
			// Spin that points against the motion counts as backspin, so only one of topSpin and
			// backSpin is non-zero.
			if (PreviousVelocity * spinAxis < 0) {
				backSpin = topSpin;
				topSpin = (Scalar)0;
			}
			Scalar clearance = netTop;
			// After the first touch, topspin lowers the clearance and backspin raises it, by
			// Tuning.Percent(150) / 90 per unit.
			if (!firstTouch) {
				clearance -= Tuning.Percent(150) * (topSpin - backSpin) / 90;
			}
			if (crossHeight < clearance) {
				// Blocked: the ball stays at the crossing height with little x motion and no
				// vertical speed. Its y velocity is reversed and divided by 32, and it keeps a
				// tenth of its spin.
				Scalar deflected = PreviousVelocity.x * (256 + MathUtil.Abs(topSpin)) * (MathUtil.Abs(LastVelocity.x + 5 * backSpin) + 50) / (50 + MathUtil.Abs(LastVelocity.x));
				LastVelocity.x = deflected / 512;
				LastVelocity.z = (Scalar)0;
				LastVelocity.y = -LastVelocity.y / 32;
				LastBouncePoint.x = X = crossX;
				LastBouncePoint.y = Y;
				LastBouncePoint.z = z = crossHeight;
				SpinVector = Heading / (Scalar)10;
				ResetState(false);
				if (!NetHit) {
					for (int i = 0; i < 4; i++) {
						AiController player = Court.Players[i];
						if (player.Profile.Soul == PlayerRole.djw) {
							if (player.fkr == 0 || player.fkr == PhaseKind.cyb) player.StopMovement();
							player.btj(out player.ArcTarget, true);
						}
					}
					Court.ReportSweetSpot();
					if (Court.no > PlayState.xk || Court.ReplayFrame != 0) {
						if (!Court.IsApplauseActive && Court.BaseSoundIndex == 1 && Court.PointFrames < 25 && Court.MatchMode != 0) {
							Court.ks = Court.ResolveSkillType(SoundEffect.vv, -1);
							Court.IsApplauseActive = true;
						}
					}
				}
				Court.PointFrames /= 2;
				NetHit = true;
				if (Court.ActionArgs[1] == 6 || Court.ActionArgs[1] == 5) {
					AiController hitter = Court.Players[Court.ActionArgs[0]];
					hitter.SpawnEffect(Court.ActionArgs[1], ref LastBouncePoint, ShotSnapshot.ShotResult.czh, false);
					Assert.Check(AiController.AnimState == 0f, string.Empty);
				}
			} else {
				bool stopped = false;
				z = netTop + 2;
				// Clipping over is split into three bands by how far the crossing lies above
				// clearance. The top band keeps most of the speed and turns the loss into upward
				// speed. The middle band scales by (256 + topspin) / 365. The lowest band loses
				// more the deeper the contact, using depth 2 on a first touch.
				if (crossHeight > clearance + CourtScene.ReferenceSpeed * Tuning.Percent(60)) {
					Scalar keep = (crossHeight - clearance) / CourtScene.ReferenceSpeed;
					keep = MathUtil.Lerp(Tuning.Percent(85) + Tuning.cmr(75) * MathUtil.Abs(topSpin) / 90, Tuning.One, keep);
					Scalar lost = MathUtil.Sqrt(MathUtil.Square(PreviousVelocity.x * (1 - keep)) + MathUtil.Square(PreviousVelocity.y * (1 - keep)));
					LastVelocity.x = PreviousVelocity.x * keep;
					LastVelocity.y = PreviousVelocity.y * keep;
					LastVelocity.z = PreviousVelocity.z * keep + MathUtil.Sqrt(lost) * Tuning.Percent(500);
					stopped = true;
				} else if (crossHeight >= clearance + CourtScene.ReferenceSpeed * Tuning.Percent(30)) {
					Scalar divisor = (Scalar)365;
					LastVelocity.x = PreviousVelocity.x * (256 + MathUtil.Abs(topSpin)) / divisor;
					LastVelocity.y = PreviousVelocity.y * (256 + MathUtil.Abs(topSpin) - MathUtil.Abs(backSpin) / 2) / divisor;
					Scalar lostEnergy = MathUtil.Square(PreviousVelocity.x - LastVelocity.x) + MathUtil.Square(PreviousVelocity.y - LastVelocity.y);
					if (firstTouch) {
						lostEnergy *= Tuning.Percent(30);
						LastVelocity.z = PreviousVelocity.z * Tuning.Percent(70) + MathUtil.Pow(lostEnergy, Tuning.Percent(33)) * 2;
					} else {
						LastVelocity.z = PreviousVelocity.z * Tuning.Percent(70) + MathUtil.Pow(lostEnergy, Tuning.Percent(44));
					}
				} else {
					Scalar depth = firstTouch ? (Scalar)2 : ((clearance + CourtScene.ReferenceSpeed * Tuning.Percent(30) - crossHeight) * Tuning.Percent(150));
					Scalar divisor = (depth + 2) * 256;
					LastVelocity.x = PreviousVelocity.x * (256 + MathUtil.Abs(topSpin)) / divisor;
					LastVelocity.y = PreviousVelocity.y * (256 - MathUtil.Abs(backSpin)) / divisor;
					Scalar lostEnergy = MathUtil.Square(PreviousVelocity.x - LastVelocity.x) + MathUtil.Square(PreviousVelocity.y - LastVelocity.y);
					if (firstTouch) lostEnergy *= Tuning.Percent(7);
					LastVelocity.z = PreviousVelocity.z * Tuning.Percent(30) + MathUtil.Pow(lostEnergy, Tuning.Percent(42));
				}
				LastBouncePoint.x = X = crossX;
				// Y is negated and shifted right by one, which moves it to the far side of the
				// net, close to it.
				LastBouncePoint.y = Y = -Y >> 1;
				LastBouncePoint.z = z;
				SpinVector = Heading / (Scalar)2;
				ResetState(false);
				ServeStarted = true;
				// Receivers are every second player from the server's index. After a stopped ball
				// they brake or reset their cooldown; otherwise they restart their action.
				if (Court.no >= PlayState.xk) {
					if (BounceState < SnapshotCount - 1 || Court.MatchMode == 0) {
						if (HitSide == 0 || Court.MatchMode == 0) {
							if (Court.MatchMode != 0 && Court.no >= PlayState.xh && !Court.IsPaused2) {
								Court.ResolveSkillType(SoundEffect.vu, -1);
							}
							for (int j = Court.GetServerIndex(); j < 4; j += 2) {
								AiController receiver = Court.Players[j];
								if (receiver.Profile.Soul != 0) {
									if (stopped) {
										if (receiver.Profile.Soul == PlayerRole.djw) {
											receiver.BrakeTime = Tuning.Percent(5);
										} else {
											receiver.Cooldown = -1;
										}
									} else {
										receiver.bsy();
										receiver.fkr = PhaseKind.cxz;
										receiver.AimTimer = -1000;
										receiver.Timeline.BeginTransition((ActionId)22, true, new Scalar());
										receiver.ApplyManeuver(EffectKind.cvy);
									}
									if (receiver.Profile.Soul == PlayerRole.djw) receiver.UpdateMovement();
								}
							}
						}
					}
				}
				// PointFrames grows by 75 on a clip and is halved on a block.
				Court.PointFrames += 75;
				NetHit = true;
			}
			CGameTe.ShowFormattedMessage("Net", new object[0]);
			Court.TryCastSkill(-1, false, (SoundEffect)12, (int)(X.ToFloat() / 16f), true, 0, -1, 1f);
		}
	}

	/// <summary>
	/// Parks the ball hidden just past BoardWidthLeft at y = 0 with no velocity, and puts all
	/// snapshots and the launch point there.
	/// </summary>
	internal void ResetToServe() {
		Y = (Scalar)0;
		X = CourtScene.BoardWidthLeft + 5;
		z = Tuning.Percent(250);
		LastVelocity.x = LastVelocity.y = LastVelocity.z = (Scalar)0;
		PreviousVelocity.x = PreviousVelocity.y = PreviousVelocity.z = (Scalar)0;
		NextBounceTime = (Scalar)0;
		Snapshots[2].Pos = Snapshots[1].Pos = Snapshots[0].Pos = LastBouncePoint = Position;
		ResetState(true);
		m_Hidden = true;
	}

	/// <summary>
	/// Moves the ball and makes the new point the launch point with no spin. keepHistory shifts the
	/// snapshots, so the jump is seen as motion and by Net. Otherwise all three snapshots are set
	/// to the new point.
	/// </summary>
	internal void PlaceBall(Scalar x, Scalar y, Scalar height, bool keepHistory = false) {
		if (keepHistory) {
			BallSnapshot oldest = Snapshots[2];
			Snapshots[2] = Snapshots[1];
			Snapshots[1] = Snapshots[0];
			Snapshots[0] = oldest;
			Snapshots[0].Pos = Position;
			Snapshots[0].Rotation = Orientation;
			Snapshots[0].AngularVelocity = AngularVelocity;
		}
		X = x;
		Y = y;
		z = height;
		LastBouncePoint = Position;
		if (!keepHistory) {
			Snapshots[2].Pos = Snapshots[1].Pos = Snapshots[0].Pos = LastBouncePoint;
		}
		m_Hidden = false;
		SpinVector.x = SpinVector.y = SpinVector.z = (Scalar)0;
	}

	/// <summary>
	/// Puts the landing marker at Anchor4 on height BallFrame and turns it by the velocity at the
	/// first bounce: atan2(vx, vy) in degrees, so (0, 100) gives 0 and (100, 0) gives 90. An attack
	/// marker with no bounce yet is deferred to SimulateTrajectory through ResumeOnBounce.
	/// </summary>
	internal void StartShadow(bool attack = true) {
		if (attack && BounceSteps[0] == -1) {
			ResumeOnBounce = true;
			return;
		}
		ShadowPosition = Anchor4;
		ShadowPosition.z = CourtScene.BallFrame;
		FadeTimer = 1f;
		ShadowIsAttack = attack;
		FixedVector velocity = GetTrajectoryPoint(BounceSteps[0], false).Speed;
		ShadowRotation = Mathf.Atan2(velocity.x.ToFloat(), velocity.y.ToFloat()) * 57.29578f;
	}

	/// <summary>
	/// In blur mode the ball renderer casts shadows only; otherwise it draws and casts normally, or
	/// casts nothing when ShadowEnabled is clear.
	/// </summary>
	internal void ApplyShadowMode() {
		BallRenderer.shadowCastingMode = (ShadowEnabled ? (inMotionBlurMode ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly : UnityEngine.Rendering.ShadowCastingMode.On) : UnityEngine.Rendering.ShadowCastingMode.Off);
	}

	/// <summary>
	/// Switches between the plain ball and the blur copies only when ShadowMode's bool changes, and
	/// returns that bool so Draw knows whether to lay out the copies.
	/// </summary>
	internal bool UpdateShadowMode() {
		bool active = ShadowMode.GetBool();
		if (active ^ inMotionBlurMode) {
			inMotionBlurMode = active;
			ApplyShadowMode();
			if (MotionBlurRoot != null) {
				MotionBlurRoot.gameObject.SetActive(inMotionBlurMode);
			}
			Root.SetActive(!inMotionBlurMode);
		}
		return active;
	}

	/// <summary>
	/// Applies the position and rotation from UpdateVisuals to the ball object. ScaleFactor is 1.2
	/// raised to SlowMotionSource, for example 1.44 for 2, except in phase we before state xe
	/// outside replays, where it is 1. In blur mode the copies are spread along the last frames'
	/// path.
	/// </summary>
	internal void Draw() {
		if (m_Hidden) return;
		if (Court.kq == MatchPhase.we && (Court.no < PlayState.xe) && !CGameTe.ReplayController.IsReplaying) {
			ScaleFactor = 1f;
		} else {
			ScaleFactor = Mathf.Pow(1.2f, SlowMotionSource.GetFloat());
		}
		SetScale(ScaleFactor);
		SetPosition(ScreenPosition);
		Anchor.localRotation = CurrentRotation;
		if (UpdateShadowMode()) {
			// The blur set is built once with 20 copies. count picks how many are active: 10, or
			// 20 in a slow replay with camera 7. The switch below turns children on or off to
			// match.
			int count = 10;
			if (MotionBlurRoot == null) {
				GameObject blur = new GameObject("BallMotionBlur");
				Object.DontDestroyOnLoad(blur);
				GameObject original = CGameSys.LoadModel("BallMotionBlur", CGameSys.ModelLocation.Default);
				MotionBlurRoot = blur.transform;
				motionBlurCount = count * 2;
				for (int i = 0; i < motionBlurCount; i++) {
					blur = Object.Instantiate<GameObject>(original, MotionBlurRoot);
				}
				BlurMaterial = blur.GetComponent<MeshRenderer>().sharedMaterial;
				blurBaseColor = BlurMaterial.color;
			}
			if (CGameTe.ReplayController.IsReplaying && Mathf.Abs(CGameTe.ReplayController.PlaybackRate) < 0.4f && CGameTe.CameraController.GetInt() == 7) count *= 2;
			if (count != motionBlurCount) {
				if (count > motionBlurCount) {
					for (int j = motionBlurCount; j < count; j++) {
						MotionBlurRoot.GetChild(j).gameObject.SetActive(true);
					}
				} else {
					for (int k = count; k < motionBlurCount; k++) {
						MotionBlurRoot.GetChild(k).gameObject.SetActive(false);
					}
				}
				motionBlurCount = count;
			}
			if (!Mathf.Approximately(ScaleFactor, motionBlurScale)) {
				motionBlurScale = ScaleFactor;
				Vector3 localScale = new Vector3(ScaleFactor, ScaleFactor, ScaleFactor);
				for (int l = 0; l < count; l++) {
					MotionBlurRoot.GetChild(l).localScale = localScale;
				}
			}
			// Each copy's alpha is 3 / count, so 0.3 with 10 copies and 0.15 with 20.
			blurBaseColor.a = Mathf.Clamp01(3f / count);
			BlurMaterial.color = blurBaseColor;
			float fade = CGameTe.FadeAlpha;
			if (CGameTe.ReplayController.IsReplaying && CGameTe.ReplayController.RateDelta < 0f) fade = 1f - fade;
			int mode = ShadowMode.GetInt();
			for (int m = 0; m < count; m++) {
				float phase;
				// phase places copy m along the path; mode 2 spans two frames and the other modes
				// one. Example: count 10, mode 0 and m 0 give 0.1 - 1 = -0.9, which the
				// UpdateVisuals blend shifts by fade - 1 and possibly 0.5.
				if (mode != 2) {
					phase = (m + 1f) / count - 1f;
				} else {
					phase = (m + 1f) / (count / 2) - 2f;
				}
				if (UseHeightBlend) {
					phase += fade - 1f;
					if (ForceBlend) phase += 0.5f;
				}
				Vector3 from;
				Vector3 to;
				Quaternion baseRotation;
				Vector3 axis;
				// The whole part of phase picks a segment: two frames back, one frame back, last
				// frame to now, or now toward the lookahead point. The fraction places the copy
				// inside it, so -0.9 becomes 0.1 of the way from Snapshots[0] to Position.
				if (phase < -2f) {
					from = Tuning.cmw(ref Snapshots[2].Pos);
					to = Tuning.cmw(ref Snapshots[1].Pos);
					baseRotation = Snapshots[1].Rotation;
					axis = Snapshots[1].AngularVelocity;
					phase += 3f;
				} else if (phase < -1f) {
					from = Tuning.cmw(ref Snapshots[1].Pos);
					to = Tuning.cmw(ref Snapshots[0].Pos);
					baseRotation = Snapshots[0].Rotation;
					axis = Snapshots[0].AngularVelocity;
					phase += 2f;
				} else if (phase <= 0f) {
					from = Tuning.cmw(ref Snapshots[0].Pos);
					to = Tuning.cmw(ref Position);
					baseRotation = Orientation;
					axis = AngularVelocity;
					phase += 1f;
				} else {
					from = Tuning.cmw(ref Position);
					to = LandingPoint;
					baseRotation = TargetRotation;
					axis = ImpactAxis;
				}
				Transform child = MotionBlurRoot.GetChild(m);
				child.localPosition = SceneObject.ToScenePosition(Vector3.Lerp(from, to, phase));
				Quaternion spinRotation;
				// The spin is turned back by 1 - phase frames from the rotation at the segment's
				// end.
				if (ComputeSpinRotation(out spinRotation, axis, phase - 1f)) {
					child.localRotation = spinRotation * baseRotation;
				} else {
					child.localRotation = baseRotation;
				}
			}
		}
	}

	/// <summary>
	/// Computes this frame's drawn position, rotation, markers and blob shadow. The landing marker
	/// shows while FadeTimer is positive; an attack marker shows only for the watched side. The
	/// ball is drawn between last frame and now by the fade fraction, or moved toward the next ring
	/// point when a lookahead is found.
	/// </summary>
	internal void UpdateVisuals() {
		if (m_Hidden) return;
		SceneObject hiddenMarker = null;
		if (FadeTimer > 0f) {
			if (!ShadowIsAttack || Court.HideOppHelperMode == -1 || Court.Players[Court.HideOppHelperMode].Direction * Side >= 0) {
				SceneObject marker;
				Vector3 markerPosition = Tuning.cmw(ref ShadowPosition);
				if (ShadowIsAttack) {
					marker = Court.BallPreviewObject;
					hiddenMarker = Court.BallTraceObject;
					marker.Anchor.localEulerAngles = new Vector3(0f, ShadowRotation + 90f * (int)CGameTe.ActiveCamera.cti, 0f);
				} else {
					marker = Court.BallTraceObject;
					hiddenMarker = Court.BallPreviewObject;
					if (marker.Material != null) {
						Color color = Color.white;
						// The trace marker fades linearly over the last 0.75 of FadeTimer.
						if (FadeTimer < 0.75f) color.a = FadeTimer / 0.75f;
						marker.Material.color = color;
					}
					// A marker lying within margin outside a line is pushed out by a further
					// margin: |x| in (limit, limit + margin] moves outward, and y does the same
					// against the far line, which is 640 in PlayState xb and 1189 otherwise.
					if (CGameTe.CameraController.GetInt() != 7) {
						marker.Anchor.localScale = Vector3.one * 1.5f;
						float size = CourtScene.ReferenceSpeed.ToFloat() * 1.5f;
						float margin = size - Tuning.cmz(CourtScene.ChairFrameB);
						float limit = Tuning.cmz(CourtScene.ChairFrameB);
						limit += Court.Flags2[Court.GetServerIndex()] ? Tuning.cmz(CourtScene.AltBaseScale) : Tuning.cmz(CourtScene.BaseDelay);
						if (Mathf.Abs(markerPosition.x) > limit && Mathf.Abs(markerPosition.x) <= limit + margin) markerPosition.x += margin * ((markerPosition.x < 0f) ? -1f : 1f);
						limit = Tuning.cmz(CourtScene.ChairFrameB);
						if (Court.no == PlayState.xb) {
							limit += 640f;
							float centerOffset = markerPosition.x * (int)Facing * (int)Court.Players[Court.FaultPlayer].Direction;
							if (centerOffset > -7f && centerOffset < -7f - margin) markerPosition.x += margin * ((markerPosition.x < 0f) ? -1f : 1f);
						} else {
							limit += 1189f;
						}
						if (markerPosition.y < 0f) margin *= -1f;
						if (Mathf.Abs(markerPosition.y) > limit && Mathf.Abs(markerPosition.y) <= limit + margin) markerPosition.y += margin;
					} else {
						marker.Anchor.localScale = Vector3.one * Tuning.cmz(CourtScene.ChairFrameB / CourtScene.ReferenceSpeed);
					}
				}
				marker.SetPosition(markerPosition);
				marker.SetVisible(true);
				hiddenMarker.SetVisible(false);
			}
		}
		if (hiddenMarker == null) {
			Court.BallPreviewObject.SetVisible(false);
			Court.BallTraceObject.SetVisible(false);
		}
		ForceBlend = false;
		ScreenPosition = Tuning.cmw(ref Position);
		CurrentRotation = Orientation;
		Vector3 travel = ScreenPosition - Tuning.cmw(ref Snapshots[0].Pos);
		float fade = CGameTe.FadeAlpha;
		if (CGameTe.ReplayController.IsReplaying && CGameTe.ReplayController.RateDelta < 0f) {
			fade = 1f - fade;
		}
		// Interpolation applies only to moves under 200 (squared 40000) with fade below 1, and not
		// while a player holds the ball unless a replay runs. Example: fade 0.25 with no lookahead
		// draws the ball 0.75 of travel back from Position.
		if ((HoldingPlayer == null || CGameTe.ReplayController.IsReplaying) && travel.sqrMagnitude < 40000f && fade < 1f) {
			int index = 0;
			Quaternion spinRotation;
			if (ComputeSpinRotation(out spinRotation, AngularVelocity, fade - 1f)) {
				CurrentRotation = spinRotation * CurrentRotation;
			}
			UseHeightBlend = true;
			if (!CGameTe.ReplayController.IsReplaying && TrajectoryCount > 0) {
				if (Court.kq != MatchPhase.we || Court.no >= PlayState.xe) {
					// The lookahead is used only if it is already in the ring (extend false).
					// Finding it adds 0.5 to fade, so the second half of the frame moves toward
					// the next point.
					index = FindTrajectoryIndex(ElapsedTime + CGameTe.FallbackTimeStep, false, false);
					if (index != -1) {
						fade += 0.5f;
						ForceBlend = true;
					}
				}
			}
			// fade above 1 moves from Position toward the next ring point by fade - 1, and keeps
			// that point and its spin for Draw.
			if (fade > 1f) {
				TrajectoryPoint point = Trajectory[index];
				LandingPoint = Tuning.cmw(ref point.Pos);
				ScreenPosition += (LandingPoint - ScreenPosition) * (fade - 1f);
				Quaternion rotation;
				rotation = default(Quaternion);
				ImpactAxis = ToUnityVector(ref point.Acceleration);
				if (ComputeSpinRotation(out rotation, ImpactAxis, 1f)) {
					TargetRotation = rotation * Orientation;
				} else {
					TargetRotation = Orientation;
				}
			} else {
				ScreenPosition -= travel * (1f - fade);
			}
		} else {
			UseHeightBlend = false;
		}
		if (Court.BallShadowObject != null) {
			// A real cast shadow is used in phase we before state xk, or when MotionMode is on.
			// Otherwise the blob is placed under the ball at (x, 0, y) * 0.01.
			ShadowEnabled = (Court.kq == MatchPhase.we && (Court.no < PlayState.xk)) || MotionMode.GetBool();
			// Visibility changes only when the blob's active state disagrees with ShadowEnabled.
			if (Court.BallShadowObject.Root.activeSelf ^ !ShadowEnabled) {
				ApplyShadowMode();
				Court.BallShadowObject.SetVisible(!ShadowEnabled);
			}
			if (!ShadowEnabled) {
				Court.BallShadowObject.Anchor.localPosition = new Vector3(ScreenPosition.x, 0f, ScreenPosition.y) * 0.01f;
				Court.BallShadowObject.SetScale(ScaleFactor);
			}
		}
	}

	internal void OnPlayerHit(ShotSnapshot shot, AiController player) { }

	/// <summary>
	/// TryGetPosition, TryGetVelocity and TryGetAcceleration each read one field of the entry found
	/// by FindTrajectoryIndex. They return false only when extend is false and the time lies past
	/// the ring.
	/// </summary>
	internal bool TryGetPosition(Scalar time, out FixedVector position, bool fromBounce, bool extend = true) {
		int index = FindTrajectoryIndex(time, fromBounce, extend);
		if (index == -1) {
			position = default(FixedVector);
			return false;
		}
		position = Trajectory[index].Pos;
		return true;
	}

	internal bool TryGetVelocity(Scalar time, ref FixedVector velocity, bool fromBounce, bool extend = true) {
		int index = FindTrajectoryIndex(time, fromBounce, extend);
		if (index == -1) return false;
		velocity = Trajectory[index].Speed;
		return true;
	}

	/// <summary>
	/// Acceleration holds the spin vector stored by SimulateTrajectory.
	/// </summary>
	internal bool TryGetAcceleration(Scalar time, ref FixedVector acceleration, bool fromBounce, bool extend = true) {
		int index = FindTrajectoryIndex(time, fromBounce, extend);
		if (index == -1) return false;
		acceleration = Trajectory[index].Acceleration;
		return true;
	}

	/// <summary>
	/// With relative set, step counts from the entry at ElapsedTime, with Tuning.gwg added before
	/// cly. A negative step logs a warning and reads step 0.
	/// </summary>
	internal TrajectoryPoint GetTrajectoryPoint(int step, bool relative = false) {
		if (relative) step += (ElapsedTime / FrameStep + Tuning.gwg).cly();
		if (step < 0) {
			Debug.LogWarning("Step is negative = " + step);
			step = 0;
		}
		return Trajectory[(step + TrajectoryHead) % TrajectoryCapacity];
	}

	// Nested Types
	internal class BallSnapshot {
		// Fields
		internal FixedVector Pos;
		internal Quaternion Rotation;
		internal Vector3 AngularVelocity;
		// Methods
		internal static int GetSnapshotSize() { return 32 + FixedVector.ccq(); }
	}

	/// <summary>
	/// One cache cell, 52 bytes on disk: six 8-byte values followed by two 2-byte values, in the
	/// order Load and Save use.
	/// </summary>
	internal class CourtCell {
		// Fields
		internal Scalar Bias;
		internal Scalar Gain;
		internal Scalar Scale;
		internal Scalar Damping;
		internal Scalar Friction;
		internal Scalar Restitution;
		internal short Angle;
		internal short Tilt;

		// Methods
		internal void CopyFrom(CourtCell other) {
			this.Bias = other.Bias;
			this.Gain = other.Gain;
			this.Scale = other.Scale;
			this.Damping = other.Damping;
			this.Friction = other.Friction;
			this.Restitution = other.Restitution;
			this.Angle = other.Angle;
			this.Tilt = other.Tilt;
		}
		internal void Load(DataFile stream) {
			this.Bias = (Scalar)stream.ReadLong();
			this.Gain = (Scalar)stream.ReadLong();
			this.Scale = (Scalar)stream.ReadLong();
			this.Damping = (Scalar)stream.ReadLong();
			this.Friction = (Scalar)stream.ReadLong();
			this.Restitution = (Scalar)stream.ReadLong();
			this.Angle = stream.ReadShort();
			this.Tilt = stream.ReadShort();
		}
		internal static int GetSerializedSize() { return 52; }
		internal void Save(DataFile stream) {
			stream.WriteLong((long)this.Bias);
			stream.WriteLong((long)this.Gain);
			stream.WriteLong((long)this.Scale);
			stream.WriteLong((long)this.Damping);
			stream.WriteLong((long)this.Friction);
			stream.WriteLong((long)this.Restitution);
			stream.WriteShort(this.Angle);
			stream.WriteShort(this.Tilt);
		}
	}

	/// <summary>
	/// Cells has 16 × 2 × 12 × 40 × 32 = 491,520 entries. Load and Save walk them in the same
	/// nested order, followed by the 12 weights, the 16 heights and HeightIndex.
	/// </summary>
	internal class CourtData {
		// Fields
		internal CourtCell[][][][][] Cells = ArrayFactory.CreateJagged5D<CourtCell>(16, 2, CourtSegmentCount, CellDepthCount, CellSliceCount);
		internal Scalar[] SegmentWeights;
		internal Scalar[] Height;
		internal int HeightIndex;
		// Methods
		internal void Load(DataFile stream) {
			for (int i = 0; i < 16; i++) {
				for (int j = 0; j < 2; j++) {
					for (int k = 0; k < CourtSegmentCount; k++) {
						for (int l = 0; l < CellDepthCount; l++) {
							for (int m = 0; m < CellSliceCount; m++) {
								Cells[i][j][k][l][m].Load(stream);
							}
						}
					}
				}
			}
			this.SegmentWeights = stream.ReadIds(CourtSegmentCount);
			this.Height = stream.ReadIds(16);
			this.HeightIndex = stream.ReadInt();
		}
		/// <summary>
		/// 491,520 cells × 52 = 25,559,040 bytes, plus 96 and 128 for the two arrays at 8 bytes per
		/// entry, plus 4 for HeightIndex.
		/// </summary>
		internal static int GetSerializedSize() { return CourtCell.GetSerializedSize() * 16 * 2 * 12 * 40 * 32 + 96 + 128 + 4; }
		internal void Save(DataFile stream) {
			for (int i = 0; i < 16; i++) {
				for (int j = 0; j < 2; j++) {
					for (int k = 0; k < CourtSegmentCount; k++) {
						for (int l = 0; l < CellDepthCount; l++) {
							for (int m = 0; m < CellSliceCount; m++) {
								Cells[i][j][k][l][m].Save(stream);
							}
						}
					}
				}
			}
			stream.WriteIds(this.SegmentWeights);
			stream.WriteIds(this.Height);
			stream.WriteInt(this.HeightIndex);
		}
	}

	/// <summary>
	/// One ring entry: Speed is the velocity, and Acceleration holds the spin vector. As a class,
	/// it is shared by reference, so reads from the ring refer to the stored entry itself.
	/// </summary>
	internal class TrajectoryPoint {
		// Fields
		internal FixedVector Pos = default(FixedVector);
		internal FixedVector Speed = default(FixedVector);
		internal FixedVector Acceleration = default(FixedVector);
	}

	/// <summary>
	/// Cache header of 26 bytes: three 8-byte Scalars followed by a 2-byte format number, all
	/// matched in LoadCourtCache.
	/// </summary>
	internal class FileHeader {
		// Fields
		internal Scalar FrameStep;
		internal Scalar ServeSpeed;
		internal Scalar Drag;
		internal ushort FormatVersion;

		// Methods
		internal void Load(DataFile stream) {
			this.FrameStep = (Scalar)stream.ReadLong();
			this.ServeSpeed = (Scalar)stream.ReadLong();
			this.Drag = (Scalar)stream.ReadLong();
			this.FormatVersion = stream.ReadUShort();
		}
		internal static int GetHeaderSize() { return (1 + 1 + 1) * 8 + 2; }
		internal void SaveHeader(DataFile stream) {
			stream.WriteLong((long)this.FrameStep);
			stream.WriteLong((long)this.ServeSpeed);
			stream.WriteLong((long)this.Drag);
			stream.WriteUShort(this.FormatVersion);
		}
	}
}
