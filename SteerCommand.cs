/// <summary>How AiController.FillCameraData fills a shot: from the current state or a prediction.</summary>
internal enum SteerCommand
{
	None = 0, Normal = 1, Current = 1, Preview = 2, Predicted = 3, czn = 3, Serve = 4, czo = 5
}
