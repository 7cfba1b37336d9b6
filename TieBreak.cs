/// <summary>Tie-break in the last set (setting "TieInLastSet"): none (advantage set), normal or super tie-break.</summary>
internal enum TieBreak : byte
{
	None = 0,
	Normal = 1,
	Super = 2
}
