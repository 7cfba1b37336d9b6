/// <summary>
/// Which tour a ranking, draw or category belongs to. The value indexes the per-tour arrays
/// (rankings, pairings, orderings), so Main is 0 and Junior is 1; Any (-1) means no filter.
/// </summary>
internal enum TourType : sbyte
{
	Any = -1,
	Dontcare = Any,
	Main = 0,
	Senior = Main,
	dtn = Main,
	Junior = 1,
	Alternate = Junior,
	dto = Junior,
	All = 2
}
