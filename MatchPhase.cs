/// <summary>
/// Phase of a match on CourtScene (field kq). UpdateFrame switches on it; numbers follow the
/// checks of the callers: 0 is the serve, phases below 4 are a running match, 4 and 5 are the
/// end (CommandHandler ignores a quit there), and the phase is saved as a signed byte.
/// </summary>
internal enum MatchPhase : sbyte
{
	wk = 0,        // serve (Service)
	Rally = 1,     // ball in play (UpdateBall)
	wf = 2,        // between points (Tick)
	wg = 3,        // change of ends, back to kr after a delay
	wd = 4,        // match over, MatchEnd menu opens after a delay
	we = 5,        // no match running
	SetBreak = 6,
	Starting = 7   // set up, before the first point
}
