/// <summary>
/// How a ranking update treats the stored positions: Weekly keeps the movement since last week,
/// Preview computes without touching the stored results, Reset clears the movement.
/// </summary>
internal enum RankingMode
{
	Weekly = 0,
	Preview = 1,
	Reset = 2
}
