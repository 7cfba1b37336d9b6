/// <summary>
/// One slot of the ranking order: the entrant (or doubles pair) index at this position, for each
/// tour, format (singles, doubles) and period (52 weeks, race).
/// </summary>
internal class Pairing2
{
	internal int[][][] Ranks = ArrayFactory.CreateJagged3D<int>(2, 2, 2);

	/// <summary>Same table as Ranks: the entrant order read by the entry lists.</summary>
	internal int[][][] Order
	{
		get
		{
			return Ranks;
		}
	}
}
