internal partial class MatchResult
{
	/// <summary>
	/// A week's result flags, kept in one byte (bsc). Counted is shifted by the ranking period
	/// (DrawPhase 0 or 1), so it takes bits 0 and 1.
	/// </summary>
	[System.Flags]
	internal enum DrawFlag : byte
	{
		Counted = 1,
		Finished = 4,
		ZeroPointer = 8,
		Qualif = 16,
		bkv = 32
	}

	internal DrawFlag bsc;
}
