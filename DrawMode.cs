/// <summary>
/// What the draw-sheet view shows: the normal week, an ongoing event, the year-end summary or the
/// season finals.
/// </summary>
internal enum DrawMode
{
	Normal = 0,
	OnGoing = 1,
	YearEnd = 2,
	Finals = 3
}
