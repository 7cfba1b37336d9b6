/// <summary>Automatic positioning help, 0..2: indexes AiController's Lookahead/Damping; 2 and up also moves forward.</summary>
internal enum AutoPosKind : byte
{
	Auto = 0,
	djr = 1,
	djs = 2
}
