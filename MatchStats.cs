/// <summary>
/// Totals of the last computer match decided by Draw2.PlayCpuMatch: sets and games of each side
/// and the winner (-1 until decided).
/// </summary>
internal class MatchStats
{
	internal int[] Sets = new int[2];
	internal int[] Games = new int[2];
	internal int Winner = -1;

	internal void Clear()
	{
		Sets[0] = Sets[1] = 0;
		Games[0] = Games[1] = 0;
		Winner = -1;
	}
}
