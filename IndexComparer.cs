using System.Collections;

/// <summary>
/// Orders entrant indices for a ranking: more total points first, then the better best week,
/// then the lower index. Draw2.SortSlots sets the tour, format and period it reads.
/// </summary>
internal class IndexComparer : IComparer
{
	public int Compare(object x, object y)
	{
		return CGame.WorldTour.CompareEntrants((int)x, (int)y);
	}
}
