/// <summary>
/// Status applied to the players at the next point (CourtScene.PendingStatus) or by a sprint;
/// 0 to 3 index AiController.AimCurves. Resume is turned into Opening before it is applied.
/// </summary>
internal enum ServeFlag
{
	None = -1,
	PointWon = 0,
	Break = 1,
	Opening = 2,
	Exertion = 3,
	Resume = 4
}
