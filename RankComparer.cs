using System.Collections;

/// <summary>
/// Orders doubles pairs for the race ranking: more total points first, then more counted points,
/// then the higher tier, then the lower pair index.
/// </summary>
internal class RankComparer : IComparer
{
	public int Compare(object x, object y)
	{
		return CGame.WorldTour.ComparePairs((int)x, (int)y);
	}
}
