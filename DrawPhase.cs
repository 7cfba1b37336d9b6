/// <summary>
/// The ranking period a result is counted in; it is the bit shift of MatchResult's Counted flag
/// and the period index of the ranking tables (0 the rolling 52 weeks, 1 the year to date race).
/// </summary>
internal enum DrawPhase
{
	Rolling = 0,
	YearToDate = 1
}
