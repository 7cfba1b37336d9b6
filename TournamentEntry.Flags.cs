internal partial class TournamentEntry
{
	/// <summary>The entrant's flag bits, kept in one byte (bsc) and saved as it is.</summary>
	[System.Flags]
	internal enum a : byte
	{
		djv = 1,	// Human
		ecl = 2,	// Incapacitated
		ecm = 4,	// InCoachCenter
		ecn = 8,	// Active
		eco = 16,	// YearOff
		ecp = 32,	// LastYear
		ecq = 64	// WasHuman
	}

	internal a bsc;
}
