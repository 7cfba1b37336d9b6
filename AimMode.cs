/// <summary>State of the aiming markers (ScoreBoard.Aiming).</summary>
internal enum AimMode
{
	Off = 0,
	cvm = 1
}
