/// <summary>Trajectory shape chosen for a shot (AiController).</summary>
internal enum ArcMode
{
	Normal = 0,
	Drive,
	High,
	Low,
	Lob,
	Chop,
	Block,
	cug,
	cuh,
	cui
}
