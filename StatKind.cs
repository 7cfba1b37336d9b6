/// <summary>A staff member's specialty (1..5 when drawn at random; 1 by default) and the other coaching values.</summary>
internal enum StatKind : byte
{
	None = 0,
	ddo = 1,
	ddp = 2,
	ddq = 3,
	ddr = 4,
	Aging = 5,
	ddx = 6
}
