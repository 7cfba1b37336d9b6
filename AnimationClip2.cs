/// <summary>
/// A skill: an index of AiController.Stats and Player.Skill (42 entries). The short names follow
/// the declaration order (dxp = 0 ... dyt = 31); Smash keeps the name it shares with ActionId (xl),
/// so the names after it start one slot later. Shot groups (AiController.ShotClipGroups): forehand
/// 0-2, backhand 3-5, serve 6-8 (power, control, spin, as ConfigureTire reads power, accuracy,
/// height), volleys 14 and 15 and smash 16, each with the shared net skill 17; form 19-21, where 20
/// is the endurance behind the fatigue limit. Several names stand for one skill.
/// </summary>
internal enum AnimationClip2
{
	dxp = 0, ForehandFlat = 0, dxq = 1, ForehandTopspin = 1, dxr = 2, ForehandSlice = 2,
	dxs = 3, BackhandFlat = 3, dxt = 4, BackhandTopspin = 4, dxu = 5, BackhandSlice = 5,
	dxv = 6, ServePower = 6, dxw = 7, ServeControl = 7, dxx = 8, ServeSpin = 8, dxy = 9, Spin = 9,
	Control = 10, Swing = 11, Stretch = 12, ReturnSkill = 13,
	dyd = 14, ForehandVolley = 14, dye = 15, BackhandVolley = 15, xl = 16, Smash = 16, dyf = 17,
	dyh = 19, Footwork = 19, dyi = 20, Endurance = 20, dyj = 21,
	Reflexes = 22, Reflex = 22, Reaction = 22, dym = 24, dyr = 29, dyt = 31, Anticipation = 31
}
