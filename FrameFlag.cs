/// <summary>
/// Payload flags of one demo frame (RecordFrame/ReadFrame). The low byte is written first;
/// HighByte tells the reader a second byte follows.
/// </summary>
[System.Flags]
internal enum FrameFlag
{
	None = 0,
	Resync = 0x1,
	Positions = 0x2,
	Fatigue = 0x4,
	Counters = 0x8,
	Injury = 0x10,
	Boost = 0x20,
	EndOfDemo = 0x40,
	HighByte = 0x80,
	Level = 0x100,
	Cheat = 0x200,
	GiveUpFirst = 0x400,
	GiveUpSecond = 0x800,
	PointFirst = 0x1000,
	PointSecond = 0x2000
}
