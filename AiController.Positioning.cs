internal partial class AiController : BoneChain
{
/// <summary>
/// Builds the shot from the ball's Anchor4 and a receiver, then picks this player's ArcTarget. When
/// Game.Flags2 is set for this player's side (Index &amp; 1), it also places the player at Index ^
/// 2. The first branch runs when IsOutOfRange(shot) holds; the second builds a target from baseY.
/// The later block positions the mate unless the first branch already moved it (partnerPlaced).
/// </summary>
internal void SteerTowardTarget() {
ShotSettings shot = Owner;
bool partnerPlaced = false;
SavedCounter = foo;
fgr = foq;
Flags = StateFlags.cyd;
BrakeTime = (Scalar)0;
Anchor3 = BackReach = (Scalar)75;
BallController ball = Game.Ball;
shot.Confidence = ball.Anchor4.x;
shot.Luck = ball.Anchor4.y;
// Spin holds a player index. It is used below to fetch the receiver from Game.Players.
shot.Spin = PickLowerLane();
// ActionArgs[1] values 2 and 3 map to cuh, 4 maps to cui, and every other value falls back to cug.
if (Game.ActionArgs[1] == 2 || Game.ActionArgs[1] == 3) {
shot.Arc = ArcMode.cuh;
} else if (Game.ActionArgs[1] == 4) {
shot.Arc = ArcMode.cui;
} else {
shot.Arc = ArcMode.cug;
}
shot.IsLeftHanded = foq == ActionKind.cuo || foq == ActionKind.cun || foq == ActionKind.cum;
UpdateTarget(shot);
AiController receiver = Game.Players[shot.Spin];
if (IsOutOfRange(shot)) {
int viewLimit = ComputeViewLimit(receiver, true);
// Clamp persists between calls and steps the depth inward by 125 each time. For example, with
// Clamp 0 and PosY -400, Clamp becomes 400 and then 275. If a later call has PosY 300, it drops to
// 175. ArcTarget.y never goes below viewLimit in magnitude.
if (MathUtil.Abs(this.PosY) > 550) {
Clamp = (Scalar)550;
ArcTarget.y = Clamp * Direction;
} else {
if (Clamp == 0) {
Clamp = MathUtil.Abs(this.PosY);
}
Clamp = MathUtil.Max(MathUtil.Abs(this.PosY), Clamp) - 125;
ArcTarget.y = MathUtil.Max(new Scalar(viewLimit), Clamp) * Direction;
}
ResolveAimLine(shot, true, (Scalar)viewLimit);
if (!Game.Flags2[this.Index & 1]) {
// When the receiver stands more than 100 closer to the centre than |shot.Luck|, the target X is
// pulled 20% toward this player's current X.
if (MathUtil.Abs(receiver.PosY) < MathUtil.Abs(shot.Luck) - 100) {
ArcTarget.x = ArcTarget.x * Tuning.Percent(80) + this.PosX * Tuning.Percent(20);
}
} else {
AiController partner = Game.Players[this.Index ^ 2];
Scalar previousX = ArcTarget.x;
// Forces ArcTarget.x to at least 175 from the centre, on the flank away from the partner. A margin
// of 125 around the partner's X decides which flank that is.
if (partner.PosX < 0) {
if (this.PosX < partner.PosX + 125) {
ArcTarget.x = MathUtil.Min((Scalar)(-175), ArcTarget.x);
} else {
ArcTarget.x = MathUtil.Max((Scalar)175, ArcTarget.x);
}
} else if (this.PosX > partner.PosX - 125) {
ArcTarget.x = MathUtil.Max((Scalar)175, ArcTarget.x);
} else {
ArcTarget.x = MathUtil.Min((Scalar)(-175), ArcTarget.x);
}
// If that forcing flipped the side of ArcTarget.x, and the partner's target depth is within 200
// beyond this player's, the partner takes over this depth on the opposite flank. The partner keeps
// the old X if it lay further out. partnerPlaced then stops the later block from moving the
// partner again.
if (previousX * ArcTarget.x < 0 && MathUtil.Abs(partner.ArcTarget.y) < MathUtil.Abs(ArcTarget.y) + 200) {
partner.ArcTarget.y = ArcTarget.y;
partner.ArcTarget.x = (Scalar)(ArcTarget.x < 0 ? BufferSize : -256);
if (MathUtil.Abs(previousX) > MathUtil.Abs(partner.ArcTarget.x)) {
partner.ArcTarget.x = previousX;
}
partnerPlaced = true;
}
}
} else {
Clamp = (Scalar)0;
// For fop cur or cuo, baseY rises by BaseHeight and the allowed range widens from 125 to 350. For
// cup, only half of Height2 is added.
Scalar baseY = 1189 + Height2;
Scalar range = (Scalar)125;
if (fop == ActionKind.cur || fop == ActionKind.cuo) {
baseY += BaseHeight;
range = (Scalar)350;
} else if (fop == ActionKind.cup) {
baseY = 1189 + Height2 / 2;
}
// Blends 35% of the current depth with 65% of baseY, clamped to baseY ± range. For example, depth
// 900, baseY 1300 and range 125 give 1160, which is clamped up to 1175. Direction is applied
// afterwards, so the clamp works on unsigned depths.
ArcTarget.y = MathUtil.Clamp(Tuning.Percent(35) * this.PosY * Direction + Tuning.Percent(65) * baseY, baseY - range, baseY + range);
ArcTarget.y *= Direction;
if (!Game.Flags2[this.Index & 1]) {
SetTargetLine(shot, false);
// Moves from the current X toward the line set by SetTargetLine, by the factor Tuning.cmr(925).
ArcTarget.x = MathUtil.Lerp(this.PosX, ArcTarget.x, Tuning.cmr(925));
Scalar skill = Stats[32] * Tuning.Hundredth;
Scalar jitter = CGameTe.RandomFixedValue();
// A larger Stats[32] raises the exponent applied to the random value and lowers the amplitude
// factor (1.2 - 0.4 × skill) × 40. The sign flip below always pushes the offset toward the centre
// line.
jitter = MathUtil.Pow(jitter, Tuning.Percent(50) + skill) << 1;
if (ArcTarget.x > 0) {
jitter *= -1;
}
ArcTarget.x += (Tuning.Percent(120) - skill * Tuning.Percent(40)) * 40 * jitter;
} else {
AiController partner = Game.Players[this.Index ^ 2];
// Takes the flank opposite the partner's target. It mirrors that flank when this player stands on
// the other side and further out than the partner.
ArcTarget.x = (Scalar)(partner.ArcTarget.x < 0 ? BufferSize : -256);
if (this.PosX * ArcTarget.x < 0) {
if (this.PosX < 0 && this.PosX < partner.PosX || this.PosX > 0 && this.PosX > partner.PosX) {
ArcTarget.x *= -1;
}
}
}
}
Phase = 0;
if (Game.Flags2[this.Index & 1]) {
AiController mate = Game.Players[this.Index ^ 2];
// For foq cuo or cur, the mate goes straight to the opposite flank at depth 1389, without the lane
// check.
bool atNet = foq == ActionKind.cuo || foq == ActionKind.cur;
if (atNet) {
mate.ArcTarget.x = (Scalar)(ArcTarget.x < 0 ? BufferSize : -256);
mate.ArcTarget.y = (Scalar)(1389 * Direction);
} else if (!partnerPlaced) {
bool laneClear = true;
// The lane check only runs while the mate is within half of 1829 of the centre. Otherwise the mate
// gets depth 1264.
if (MathUtil.Abs(mate.PosY) < 1829 * Tuning.Percent(50)) {
if (MathUtil.Abs(this.PosY) < 440) {
laneClear = MathUtil.Abs(mate.PosY) < 340;
} else {
Scalar crossX;
// t interpolates along the line from the ball to (shot.Confidence, -914.5 × Direction). crossX is
// where that line reaches y = 0. Values within 50 of the centre are snapped to 0.
Scalar t = (0 - ball.Y) / (-1829 * Tuning.Percent(50) * Direction - ball.Y);
crossX = (shot.Confidence - ball.X) * t + ball.X;
if (MathUtil.Abs(crossX) < 50) {
crossX = (Scalar)0;
}
// Starting at (Index ^ 1) & 1 and stepping by 2 visits the two players of the other parity. The
// lane is blocked if one of them is on crossX's side and within 640 of the centre.
for (int i = (this.Index ^ 1) & 1; i < 4; i += 2) {
AiController opponent = Game.Players[i];
if (MathUtil.SameSign(crossX, opponent.PosX) && MathUtil.Abs(opponent.PosY) < 640) {
laneClear = false;
break;
}
}
}
// The mate's depth is the larger of the view limit for player (Index ^ 1) & 1 and either
// BufferSize or 540, depending on laneClear.
mate.ArcTarget.y = (Scalar)(UnityEngine.Mathf.Max(ComputeViewLimit(Game.Players[(this.Index ^ 1) & 1], false), laneClear ? BufferSize : 540) * mate.Direction);
} else {
mate.ArcTarget.y = (Scalar)(1264 * mate.Direction);
}
mate.ArcTarget.x = (Scalar)(ArcTarget.x < 0 ? BufferSize : -256);
if (!laneClear) {
// When the lane is blocked, the mate's flank offset is cut to 75%.
mate.ArcTarget.x *= Tuning.Percent(75);
}
}
}
}

/// <summary>
/// Returns an index of the other parity from this player. With Game.Flags2 set for that side, it
/// returns whichever of side and side + 2 has the smaller |PosY|, and a tie goes to side + 2.
/// </summary>
internal int PickLowerLane() {
// The + binds tighter than &, so this is (Index + 1) & 1.
int side = this.Index + 1 & 1;
if (Game.Flags2[side]) {
if (MathUtil.Abs(Game.Players[side].PosY) < MathUtil.Abs(Game.Players[side + 2].PosY)) {
return side;
}
return side + 2;
}
return side;
}

/// <summary>
/// Adjusts a in place and then rolls against it; callers see the adjusted value.
/// history[20]/history[21] is compared against an expectation of 65%, or a blend with
/// history[22]/history[23]. Both divisions only run when their divisor is nonzero.
/// </summary>
internal bool RollChance(ref Scalar a) {
Scalar[] history = Game.AverageStats[this.Index & 1].Values;
if (!Game.Flags2[this.Index & 1]) {
if ((bool)history[21]) {
Scalar rate = history[20] / history[21];
Scalar expected = Tuning.Percent(65);
Scalar weight;
if ((bool)history[23]) {
Scalar otherRate = history[22] / history[23];
// Trust in the second rate grows with half its attempt count, capped at Tuning.One.
weight = MathUtil.Min(Tuning.One, history[23] >> 1);
expected = otherRate * weight + expected * (1 - weight);
}
rate -= expected;
Scalar adjusted;
// Success above expectation pushes a toward 1, and success below it scales a down to no less than
// a quarter. For example, with a 0.5, a rate gap of +0.15 gives 0.575, and a gap of -0.2 gives
// 0.4.
if (rate >= 0) {
adjusted = MathUtil.Min(Tuning.One, rate + a * (1 - rate));
} else {
adjusted = a * MathUtil.Max(Tuning.Percent(25), 1 + rate);
}
if (Game.ReplayFrame != 0 && rate >= 0) {
// The + binds before >>, so this averages adjusted with the incoming a.
adjusted = adjusted + a >> 1;
}
// As with history[23], the adjustment only takes full effect once history[21] reaches twice
// Tuning.One. Before that it is blended with the old a.
weight = MathUtil.Min(Tuning.One, history[21] >> 1);
a = adjusted * weight + a * (1 - weight);
}
} else {
// With Game.Flags2 set, the history is ignored and a moves 25% of the way toward 1.
a = 1 * Tuning.Percent(25) + a * Tuning.Percent(75);
}
return CGameTe.RandomFixedValue() < a;
}

/// <summary>
/// When Game.no is above 1, it runs the strike decision at action 8 and otherwise only calls
/// UpdateAttack. At lower states it manages the Timeline transitions for action 23.
/// </summary>
internal void RunStrike() {
int action = (int)Timeline.Action;
Scalar progress = Timeline.Progress;
BallController ball = Game.Ball;
AiController active;
ShotSettings shot;
bool rush, charge;
int segment;
Scalar blend, chance, quality, power, effort, pressure;
if ((int)Game.no > 1) {
active = Game.Players[Game.ActiveIndex];
shot = Owner;
FillCameraData(shot, SteerCommand.czo);
shot.Spin = active.Index;
UpdateMovement();
// The strike is decided once, within half a timestep before Actions[8].InfoValues[0], and only
// while Game.no is below 4.
if (action == 8 && progress >= Actions[8].InfoValues[0] - (CGameTe.FallbackTimeStep >> 1) && (int)Game.no < 4) {
rush = false;
charge = false;
// ScratchX picks a segment and a blend in the style's curve. Below -0.5 it gives segment 0 at
// blend 0, and -0.25 gives segment 0 at blend 0.5. From 0 to 0.75 it uses segment 1 rising to 1,
// and above that the blend is 1.
if (Game.ScratchX < Tuning.Percent(-50)) {
segment = 0;
blend = (Scalar)0;
} else if (Game.ScratchX < 0) {
segment = 0;
blend = (Game.ScratchX - Tuning.Percent(-50)) / (0 - Tuning.Percent(-50));
} else {
segment = 1;
if (Game.ScratchX < Tuning.Percent(75)) {
blend = (Game.ScratchX - 0) / (Tuning.Percent(75) - 0);
} else {
blend = (Scalar)1;
}
}
if (Game.ReplayFrame != 0) {
chance = MathUtil.Lerp(LowCurves[(int)Style.Style][segment], LowCurves[(int)Style.Style][segment + 1], blend);
RollOutcome((Scalar)1, out power, out quality);
chance *= MathUtil.Clamp((power - 140) / 25, Tuning.Zero, Tuning.One) * Tuning.Percent(75) + Tuning.Percent(25);
} else {
chance = MathUtil.Lerp(HighCurves[(int)Style.Style][segment], HighCurves[(int)Style.Style][segment + 1], blend);
}
rush = RollChance(ref chance);
effort = PickByLevel(Gains2[Game.ReplayFrame]);
pressure = (Stats[8] - Stats[6]) * Tuning.Hundredth - Tuning.cmr(4) * (80 - Stats[33]);
BaseLeftCode = (CGameTe.RandomFixedValue() - Tuning.Percent(50)) * 2;
BaseRightCode = BaseFrontCode = (Scalar)0;
Scalar penalty = effort < Tuning.Percent(HandIndex) ? effort * Tuning.cmr(667) : Tuning.Percent(20);
if (MathUtil.Abs(pressure) > Tuning.Percent(20)) {
// At |pressure| = 0.2 both branches give penalty / 2, so the effort reduction is continuous across
// the threshold. Beyond it, the reduction approaches the full penalty.
effort -= MathUtil.Sign(pressure) * penalty * (Tuning.One - Tuning.Percent(50) * Tuning.Percent(20) / MathUtil.Abs(pressure));
} else {
effort -= MathUtil.Lerp(Tuning.Zero, penalty / 2, pressure / Tuning.Percent(20));
}
if (Game.ReplayFrame != 0) {
if (effort < 1) {
effort = (effort + 1) / 2;
}
AiController target = Game.Players[shot.Spin];
Scalar lean = bte(target);
// When the random direction opposes the target's lean, it may be flipped. The chance grows with
// |lean| and the read value, and is capped at 85%.
if (BaseLeftCode * lean * target.Direction < 0) {
Scalar read = (Stats[31] - Stats[6]) * DampingFactor / 20;
if (read < 0) {
read = -(HandIndex - 225 / (Tuning.Percent(750) - read));
}
if (CGameTe.RandomFixedValue() < MathUtil.Min(Tuning.Percent(85), MathUtil.Abs(lean) * Tuning.Percent(HandIndex + read))) {
BaseLeftCode *= -1;
}
}
}
// Keeps the sign and reshapes the magnitude by the power effort. A direction against ball.Facing ×
// Direction is then reshaped again by a square root.
BaseLeftCode = MathUtil.Sign(BaseLeftCode) * MathUtil.Pow(MathUtil.Abs(BaseLeftCode), effort);
if (BaseLeftCode * ball.Facing * Direction < 0) {
BaseLeftCode = MathUtil.Sign(BaseLeftCode) * MathUtil.Sqrt(MathUtil.Abs(BaseLeftCode));
}
Scalar windup, reach;
RollOutcome(Tuning.Percent(-50), out reach, out quality);
if (Game.ReplayFrame != 0) {
Scalar skill = Stats[18] * Tuning.Hundredth;
Phase = 2;
if ((bool)Toggles[6] && MathUtil.Abs(BaseLeftCode) < Tuning.Percent(90)) {
BaseFrontCode = ComputeOffset(skill, Tuning.Percent(90)) + ComputeSpread(skill);
BaseRightCode = SpeedFactor(Tuning.Percent(50)) + 20;
} else if ((bool)Toggles[5]) {
BaseFrontCode = ComputeOffset(skill, Tuning.Percent(BaseHeight)) + ComputeSpread(skill);
}
windup = 5 + 8 / quality;
charge = (bool)Toggles[4] && CGameTe.RandomFixedValue() < Tuning.Percent(SmallStep);
} else {
if (rush) {
if (reach >= 170 + DampingFactor * CGameTe.RandomFixedValue()) {
Phase = 1;
if ((bool)Toggles[4] && CGameTe.RandomFixedValue() < Tuning.Percent(75)) {
charge = true;
}
} else if ((bool)Toggles[4] && CGameTe.RandomFixedValue() < Tuning.Percent(50)) {
Phase = 1;
charge = true;
} else {
Phase = 3;
}
} else if ((bool)Toggles[4] && CGameTe.RandomFixedValue() < Tuning.Percent(HandIndex)) {
charge = true;
Phase = 1;
} else {
Phase = 3;
}
// Phase 3 re-rolls reach and quality with 0 instead of -0.5 before windup is derived from quality.
if (Phase == 3) {
RollOutcome((Scalar)0, out reach, out quality);
}
if (charge) {
BaseRightCode = SpeedFactor(Tuning.Percent(BaseHeight)) + 20;
}
windup = 2 / quality - CourtScene.ReferenceSpeed;
}
// A charge against the side given by Toggles[HandIndex] is dropped 80% of the time, which also
// clears its speed.
if (charge && BaseLeftCode * Direction * Toggles[HandIndex] < 0 && CGameTe.RandomFixedValue() < Tuning.Percent(80)) {
charge = false;
BaseRightCode = (Scalar)0;
}
// Phase is set before UpdateAttack and ApplyManeuver run, and is reset to 0 after them.
BaseLeftCode *= CourtScene.BaseDelay - windup * 2;
UpdateAttack(shot);
ApplyManeuver(EffectKind.cwb);
Flags = StateFlags.cyd | StateFlags.cyf;
Phase = 0;
if (!rush) {
ArcTarget.y = (1189 + Height2) * Direction;
if (Game.Flags2[this.Index & 1]) {
ArcTarget.x = (Scalar)(-256 * Direction * ball.Facing);
} else {
UpdateTarget(shot);
SetTargetLine(shot, false);
ArcTarget.x += (CGameTe.RandomFixedValue() - Tuning.Percent(50)) * 40 * Direction;
}
} else {
ArcTarget.y = (Scalar)(350 * Direction);
if (Game.Flags2[this.Index & 1]) {
ArcTarget.x = -CourtScene.AltBaseScale * Tuning.Percent(50) * Direction * ball.Facing + BaseLeftCode / Tuning.Percent(750) + ball.LastVelocity.x / 45;
// If the rush X lands on the opposite side from the player's current X, it falls back to a small
// offset of 50 against ball.Facing.
if (MathUtil.OppositeSign(ArcTarget.x, this.PosX)) {
ArcTarget.x = (Scalar)(-50 * Direction * ball.Facing);
}
} else {
ArcTarget.x = BaseLeftCode / 5 + ball.LastVelocity.x / HandIndex + HandIndex * Direction * ball.Facing;
}
}
// Records the rush decision in Game.IsReplay.
Game.IsReplay = rush;
} else {
UpdateAttack(shot);
}
return;
}
Timeline.cty = ActionId.ye;
// Past the reach of action 23, or with RoundClock negative and early in it, state wz and action 8
// start, but only if Game.ArrowFrame exceeds RoundClock and Game.no is nonzero.
if (progress + CGameTe.FallbackTimeStep > Actions[23].Reach || RoundClock < 0 && progress <= Actions[23].InfoValues[0]) {
if (Game.ArrowFrame > RoundClock && (int)Game.no != 0) {
Game.no = PlayState.wz;
Timeline.BeginTransition((ActionId)8, false, new Scalar());
Timeline.cty = ActionId.tz;
return;
}
}
// This matches at most one frame per pass through InfoValues[2], and the transition then happens
// half the time.
if ((int)Game.no < 2 && RoundClock > 0 && progress >= Actions[23].InfoValues[2] && progress < Actions[23].InfoValues[2] + CGameTe.FallbackTimeStep && CGameTe.RandomIntBelow(2) == 0) {
Timeline.BeginTransition(ActionId.ye, false, -Actions[23].InfoValues[1]);
}
}

internal Scalar GetUpperBound() {
// Upper and lower bounds are symmetric around AdjustC / 2, each HandIndex × Unit away.
return (AdjustC >> 1) + HandIndex * Unit;
}

internal Scalar GetLowerBound() {
return (AdjustC >> 1) - HandIndex * Unit;
}

internal Scalar GetSpacing(int a = 0) {
return (BaseHeight + a) * Unit;
}

/// <summary>
/// a starts at Drive and shrinks by the fatigue fraction. b is then 1.2 a + 4.3.
/// </summary>
internal void ComputeReach(out Scalar a, out Scalar b) {
a = Drive;
if (Profile.UseTiredness && (bool)Bonus2) {
Scalar fatigue = Bonus2 * Tuning.Percent(DampingFactor);
// This adds extra fatigue only while Boost is below Tuning.gwg.
fatigue += MathUtil.Max(Tuning.Zero, Tuning.Percent(SmallStep) * (Tuning.gwg - Boost) << 1);
a = a * (Tuning.One - fatigue);
}
b = a * Tuning.Percent(120) + Tuning.Percent(430);
}

internal void ReduceCooldown(int a) {
// A positive Cooldown can end below zero when a exceeds what remains.
if (Cooldown > 0) {
Cooldown -= a;
}
}

internal void RefreshLevelPhase() {
// The + binds tighter than ^, so the XOR is with (119 + Index).
Phase2 = Profile.Level ^ 119 + this.Index;
}

internal bool IsStyle(EventFlags a) {
return a == Style.Style;
}

internal bool HasFlag(Conditions a) {
return (fmn & a) != 0;
}

/// <summary>
/// Sets Velocity2 toward a depth and X window, and ORs movement flags into a. Role djw tracks
/// ArcTarget.y with a deadband of 3. Other roles read the ball's trajectory around AimTimer and its
/// bounces.
/// </summary>
internal void AutoPos(ref ActionKind2 a) {
BallController ball = Game.Ball;
bool moveBack = false;
bool moveForward = false;
Scalar extraSpeed = (Scalar)0;
// secondBounce is null when BounceSteps[1] is -1. Later checks test for that before using it.
BallController.TrajectoryPoint secondBounce = ball.BounceSteps[1] != -1 ? ball.GetTrajectoryPoint(ball.BounceSteps[1], false) : null;
if (Profile.Soul == PlayerRole.djw) {
if (this.PosY * Direction >= ArcTarget.y * Direction + 3 && MathUtil.Abs(this.PosY) > BaseHeight) {
moveBack = true;
} else if (this.PosY * Direction <= ArcTarget.y * Direction - 3) {
moveForward = true;
}
} else {
if (AimTimer == NoTarget) {
if (secondBounce != null && this.PosY * Direction > secondBounce.Pos.y * Direction && MathUtil.SameSign(this.PosY, secondBounce.Pos.y)) {
moveBack = true;
extraSpeed = (Scalar)1;
} else if (Engaged) {
moveForward = true;
extraSpeed = Tuning.Percent(20) + Tuning.Percent(80) * Stats[16] * Tuning.Hundredth;
}
} else if (ball.BounceState == 0 && ball.BounceSteps[0] != -1 && this.PosY * Direction > ball.GetTrajectoryPoint(ball.BounceSteps[0], false).Pos.y * Direction || ball.BounceState != 0 && this.PosY * Direction > ball.Y) {
// Compares the ball's height one step before AimTimer with its height at AimTimer. A fall larger
// than margin, below lowLimit, sends the player back.
Scalar heightBefore = ball.GetTrajectoryPoint(AimTimer - 1, true).Pos.z;
Scalar heightAt = ball.GetTrajectoryPoint(AimTimer, true).Pos.z;
Scalar lowLimit = GetLowerBound();
Scalar margin = BaseHeight * CGameTe.FallbackTimeStep;
ActionId current = fkr == PhaseKind.cya ? Timeline.Action : CurrentAction;
if (current == ActionId.xl) {
lowLimit = AdjustA * Tuning.Percent(90);
} else if (current == ActionId.xm) {
lowLimit = AdjustB * Tuning.Percent(90);
}
bool behindBounce = ball.BounceState != 0 && ball.BounceSteps[0] != -1 && this.PosY * Direction > ball.GetTrajectoryPoint(ball.BounceSteps[0], false).Pos.y * Direction
|| ball.BounceState == 0 && ball.BounceSteps[1] != -1 && this.PosY * Direction > ball.GetTrajectoryPoint(ball.BounceSteps[1], false).Pos.y * Direction;
if (heightBefore >= heightAt + margin && heightBefore < lowLimit || behindBounce) {
moveBack = true;
} else if ((int)Profile.AutoPos >= 2) {
Scalar highLimit = GetUpperBound();
margin = 75 * CGameTe.FallbackTimeStep;
// At AutoPos 2 or more, a rising ball or one at the upper bound moves the player forward. For
// actions xl and xm, it must also reach 105% of their lower limit.
if (heightBefore + margin < heightAt || heightAt >= highLimit && (current != ActionId.xl && current != ActionId.xm || heightAt >= lowLimit * Tuning.Percent(105))) {
moveForward = true;
}
}
} else if (ball.BounceState == 0 && ball.BounceSteps[0] != -1 && this.PosY * Direction < ball.GetTrajectoryPoint(ball.BounceSteps[0], false).Pos.y * Direction) {
Scalar heightAt = ball.GetTrajectoryPoint(AimTimer, true).Pos.z;
int currentCode = (int)(fkr == PhaseKind.cya ? Timeline.Action : CurrentAction);
// Action code 7 uses AdjustB as the height limit, and any other code uses AdjustA.
Scalar limit = currentCode == 7 ? AdjustB : AdjustA;
if (heightAt > limit * Tuning.Percent(98)) {
moveForward = true;
extraSpeed = Tuning.Percent(50) * Stats[16] * Tuning.Hundredth;
}
}
// Non-djw roles never retreat once their depth along Direction is BaseHeight or less.
if (this.PosY * Direction <= BaseHeight) {
moveBack = false;
}
}
Scalar speed = Lookahead[(int)Profile.AutoPos] + extraSpeed;
if (moveBack) {
// The velocity is only overwritten when the current value is inside the band (-speed, 0.45 speed)
// along Direction. Faster movement in either direction is left alone.
if (Velocity2.y * Direction > -speed && Velocity2.y * Direction < speed * Tuning.Percent(45)) {
Velocity2.y = -speed * Direction;
a = a | ActionKind2.cyk;
}
} else if (moveForward) {
if (Velocity2.y * Direction > -speed * Tuning.Percent(45) && Velocity2.y * Direction < speed) {
Velocity2.y = speed * Direction;
a = a | ActionKind2.cyk;
}
} else if (Profile.Soul == PlayerRole.djw && MathUtil.Abs(Velocity2.y) <= speed) {
this.PosY = ArcTarget.y;
Velocity2.y = (Scalar)0;
}
speed = Damping[(int)Profile.AutoPos];
Scalar minX, maxX;
FixedVector goal = ArcTarget;
if (Profile.Soul == PlayerRole.djv && ball.Side * Direction > 0) {
if (secondBounce != null && this.PosY * Direction > secondBounce.Pos.y * Direction || this.PosY * Direction < ball.Y * Direction) {
goal.x = ball.X;
}
}
// This uses a tight ±3 window around the goal minus the action's offset, widened to ±0.75 for djw
// in state wy. Otherwise it uses the MinOffset..MaxOffset window mirrored by Direction. For
// example, with Direction > 0, goal 100, MinOffset 20 and MaxOffset 60, the window is [40, 80].
if (fkr == PhaseKind.cya || CurrentAction != ActionId.tz || Profile.Soul == PlayerRole.djw) {
Scalar centerX = goal.x;
Scalar slack = (Scalar)3;
if (Profile.Soul != PlayerRole.djw) {
ActionId current = fkr == PhaseKind.cya ? Timeline.Action : CurrentAction;
centerX -= GetActionOffset(current).x * Direction;
} else if (Game.no == PlayState.wy) {
slack = Tuning.Percent(75);
if (Timeline.Action != ActionId.yc) {
speed = Tuning.Percent(60);
}
}
minX = centerX - slack;
maxX = centerX + slack;
} else if (Direction > 0) {
minX = goal.x - MaxOffset;
maxX = goal.x - MinOffset;
} else {
minX = goal.x + MinOffset;
maxX = goal.x + MaxOffset;
}
if (this.PosX > maxX) {
// If already moving faster than the band allows, only cym is flagged and the velocity is kept.
if (Velocity2.x >= -speed && Velocity2.x < speed * Tuning.Percent(66)) {
Velocity2.x = -speed;
a = a | ActionKind2.cyj;
} else {
a = a | ActionKind2.cym;
}
} else if (this.PosX < minX) {
if (Velocity2.x <= speed && Velocity2.x > -speed * Tuning.Percent(66)) {
Velocity2.x = speed;
a = a | ActionKind2.cyj;
} else {
a = a | ActionKind2.cym;
}
} else if (Game.no != PlayState.wy && MathUtil.Abs(Velocity2.x) <= speed) {
if (Profile.Soul == PlayerRole.djw) {
this.PosX = goal.x;
}
Velocity2.x = (Scalar)0;
}
}

/// <summary>
/// Integrates input into BaseLeftCode, advances BaseRightCode and BaseFrontCode, and derives an
/// action code. It then matches the phase and heading pairs against the MoveSteps combos.
/// </summary>
internal void UpdateMomentum(bool a = true) {
BallController ball = Game.Ball;
ActionKind2 movement = ActionKind2.cyi;
// The step shrinks with distance. For example, PosY 800 gives 720000 / 800 = 900 per unit time,
// scaled by the timestep.
Scalar step = new Scalar(720000) / (MathUtil.Abs(this.PosY >> 1) + 400) * CGameTe.FallbackTimeStep;
bool isFaultPlayer = (int)Game.no < 7 && this.Index == Game.FaultPlayer;
if (Game.Flags2[this.Index & 1 ^ 1] && !isFaultPlayer) {
step *= CourtScene.AltBaseScale / CourtScene.BaseDelay;
}
if (Input > 0) {
if (BaseLeftCode > 0) {
BaseLeftCode += step;
} else {
// Reversing input restarts the value at ±100 instead of carrying the old sign. With CrowdNoise
// set, it adds Frames steps at once.
BaseLeftCode = (Scalar)100;
if (Game.CrowdNoise != 0) {
BaseLeftCode += step * Frames;
}
}
} else if (Input < 0) {
if (BaseLeftCode < 0) {
BaseLeftCode -= step;
} else {
BaseLeftCode = (Scalar)(-100);
if (Game.CrowdNoise != 0) {
BaseLeftCode -= step * Frames;
}
}
} else {
// With no input, the value decays to 20% per unit of time.
BaseLeftCode *= MathUtil.Pow(Tuning.Percent(20), CGameTe.FallbackTimeStep);
}
bool chargeForward = (int)fms == 0 && Phase == 1 && Heading2 * Direction > 0
|| isFaultPlayer && Heading2 * Direction > 0
|| !isFaultPlayer && Phase == 2 && !(bool)Heading2;
if (chargeForward) {
if ((bool)BaseRightCode) {
BaseRightCode += SpeedFactor(CGameTe.FallbackTimeStep);
} else {
BaseRightCode = (Scalar)20;
}
} else if (Heading2 * Direction < 0) {
Scalar skill = Stats[18] * Tuning.Hundredth;
BaseFrontCode = MathUtil.Max(BaseFrontCode + ComputeOffset(skill, CGameTe.FallbackTimeStep), ComputeSpread(skill));
}
if (Direction * ball.Side > 0) {
ApplySteering();
Pending = true;
}
if (a) {
ComputeMovement(movement, a, false);
}
int actionCode;
// The code is Phase plus 4 for a positive heading or 8 for a negative one. Phase 1 checks the
// heading against Direction, while phases 2 and 3 use the raw sign.
switch (Phase) {
case 1:
actionCode = 1;
if (Heading2 * Direction > 0) {
actionCode += 4;
}
break;
case 2:
actionCode = 2;
if (Heading2 > 0) {
actionCode += 4;
} else if (Heading2 < 0) {
actionCode += 8;
}
break;
case 3:
actionCode = 3;
if (Heading2 > 0) {
actionCode += 4;
} else if (Heading2 < 0) {
actionCode += 8;
}
break;
default:
actionCode = 0;
break;
}
// ActionTimer measures how long the same action code has persisted.
if (actionCode != LastAction) {
LastAction = actionCode;
ActionTimer = (Scalar)0;
} else {
ActionTimer += CGameTe.FallbackTimeStep;
}
if (a && Profile.Level >= 5 && AimTimer != NoTarget && CurrentAction != ActionId.tz) {
Racket(true);
}
int heading = Heading2 > 0 ? 1 : Heading2 < 0 ? -1 : 0;
heading *= Direction;
// cyv means no combo is in progress. Every combo whose first step matches is tried, and the last
// match wins. Step indexes the next expected step.
if (fms == KindFlag.cyv) {
for (int combo = 0; combo < 3; combo++) {
if (Phase == MoveSteps[combo][0].StepX && heading == MoveSteps[combo][0].StepY) {
fms = (KindFlag)combo;
Step = 1;
}
}
} else if (!Finished && Phase == MoveSteps[(int)fms][Step].StepX && heading == MoveSteps[(int)fms][Step].StepY) {
Step++;
Timer = CGameTe.GameClock;
// A combo finishes after its third step or at a negative StepX.
if (Step == 3 || MoveSteps[(int)fms][Step].StepX < 0) {
Finished = true;
}
} else if (Phase != MoveSteps[(int)fms][Step - 1].StepX || heading != MoveSteps[(int)fms][Step - 1].StepY) {
// A pending combo survives a neutral heading between two steps of opposite StepY. Otherwise it
// switches to another combo with the same prefix whose next step matches, or it resets.
if (Finished || MoveSteps[(int)fms][Step - 1].StepY * MoveSteps[(int)fms][Step].StepY >= 0 || heading != 0) {
bool switched = false;
if (!Finished) {
for (int combo = 0; combo < 3; combo++) {
if (combo == (int)fms) {
continue;
}
int matched = 0;
while (matched < Step
&& MoveSteps[combo][matched].StepX == MoveSteps[(int)fms][matched].StepX
&& MoveSteps[combo][matched].StepY == MoveSteps[(int)fms][matched].StepY) {
matched++;
}
if (matched == Step && Phase == MoveSteps[combo][Step].StepX && heading == MoveSteps[combo][Step].StepY) {
fms = (KindFlag)combo;
Step++;
switched = true;
break;
}
}
}
if (!switched) {
Finished = false;
fms = KindFlag.cyv;
}
}
} else {
// Still holding the last matched step refreshes Timer.
Timer = CGameTe.GameClock;
}
}
}
