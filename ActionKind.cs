internal partial class AiController
{
	/// <summary>
	/// A shot type (002's own, nested here because the menu system's files alias ActionKind to MenuItem.ActionKind): the index of its name in
	/// AiController.ShotTypeNames ("ShortStrike", "Normal", "TopSpin", "ShortAcceleration", "Acceleration",
	/// "AttackLob", "DropShot", "Slice", "DefenseLob", "SafeStrike", "--Max--", "None"). The computer's choice
	/// (AiController.fop) indexes fqw, which maps it to its class.
	/// </summary>
	internal enum ActionKind
	{
		fwMinor = 0, Approach = 0, Volley = 0,
		cuk = 1, rBasA = 1, Normal = 1, Default = 1, Stroke = 1, Drive = 1, Forehand = 1, Backhand = 1, Baseline = 1,
		Serve = 1, FlatServe = 1,
		cul = 2, fwSpin = 2, Slider = 2,
		cum = 3, rHoriBal = 3, HalfVolley = 3, Dash = 3,
		cun = 4, specialSpeed = 4, Overhead = 4, PowerServe = 4,
		cuo = 5, specialWall = 5, DeepLob = 5,
		cup = 6, specialBallA = 6, Touch = 6,
		cuq = 7, specialBallB = 7, Slice = 7, SliceServe = 7,
		cur = 8, specialCond = 8, DefensiveLob = 8,
		cus = 9, rSteady = 9, Block = 9,
		cut = 10, Smash = 10,
		cuu = 11, crh = 11, none = 11, None = 11, Idle = 11
	}
}
