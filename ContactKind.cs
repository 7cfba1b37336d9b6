/// <summary>Kind of racket contact a shot is simulated with (ShotSettings.Contact, SimulateStep).</summary>
internal enum ContactKind
{
	Unspecified = -1, // SimulateStep takes the shot's own contact
	Normal = 0,
	None,
	Serve,
	Return,
	Flat,
	Topspin,
	Chip,
	Lob,
	HighLob,
	Drop,
	Volley,
	Block,
	Deflect,
	Mishit,
	Clean,
	NetCord,
	Special
}
