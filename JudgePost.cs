/// <summary>
/// Post of a line judge (judge index modulo 5): the three sideline posts at x = -1, 0, +1 court
/// half-widths, then the baseline and the service line judges.
/// </summary>
internal enum JudgePost
{
	Left = 0,
	Center = 1,
	Right = 2,
	Baseline = 3,
	ServiceLine = 4
}
