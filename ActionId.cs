/// <summary>
/// A player, official or crowd action: the index of its clip in AiController.AnimNames. 0 to 10 are
/// the strokes, 11 to 21 their "_Acc" (legs) variants, 22 to 30 the waiting and moving loops, 31 to
/// 40 the reactions, 41 to 53 the officials and the crowd. Several names stand for one clip.
/// </summary>
internal enum ActionId
{
	tz = -1, None = -1, Unset = -2,
	// Strokes (Forehand, Forehand-2H, Forehand-Slice, Backhand-1H, Backhand-2H, Backhand-Slice,
	// Smash, SmashBH, Service, VolleyFH, VolleyBH).
	xf = 0, Stance = 0, ForehandFlat = 0, Walk = 0,
	xg = 1, StanceAlt = 1, ForehandLow = 1,
	xh = 2, xc = 2, ForehandSlice = 2, Chop = 2,
	xi = 3, Move = 3, BackhandLow = 3,
	xj = 4, MoveAlt = 4, BackhandHigh = 4,
	xk = 5, BackhandSlice = 5, Swing = 5,
	xl = 6, Overhead = 6, ForehandHigh = 6, Slam = 6, Smash_R = 6, Heavy = 6,
	xm = 7, BackhandDrive = 7, LobShot = 7, Medium = 7,
	xn = 8, Serve = 8, ServeFlat = 8, Ready = 8,
	xo = 9, ForehandVolley = 9, ForehandWide = 9, Light = 9,
	xp = 10, BackhandVolley = 10, BackhandWide = 10,
	ServeKick = 19,
	// Loops.
	yc = 22, Wait = 22, Idle = 22, MenuPose = 22,
	ye = 23, Toss = 23, ServeToss = 23, ServeAlternate = 23, ServeReady = 23,
	xw = 24, ReceiveReady = 24, IdleReady = 24,
	StepLeft = 26, Sidestep = 26, Lunge = 26,
	StepRight = 27, Stretch = 27,
	Run = 28, Jog = 28, Sprint = 28,
	StepBack = 29,
	Rest = 30, Stand = 30,
	// Reactions: input is ignored from Locked on.
	Locked = 31, LoseBack = 31, LoseForward = 32, Stumble = 33, LoseLeft = 33, WinLeft = 34, LoseRight = 35,
	WinBack = 36, WinForward = 37, WinRight = 39,
	// Officials and crowd, in AnimNames' order: JudgeDown yy, JudgeGoDown yz, JudgeGoUp za, JudgeIn zb,
	// JudgeOutLeft zc, JudgeOutRight zd (45/46 as BallController's line calls), JudgeChairGoDown Sit, ...,
	// CrowdIdle zk.
	am = 41, yx = 41, awq = 41, yy = 41, yz = 42, za = 43, zb = 44, zc = 45, zd = 46, Sit = 47, zk = 53
}
