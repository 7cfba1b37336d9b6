/// <summary>A stroke's group (AiController.ActionSurfaceCodes): the row of its statistics and its name in AiController.ShotNames.</summary>
internal enum ShotCode
{
	eci = 0, xi = 1, xo = 2, xp = 3, ecj = 4, xl = 5, eck = 6
}
