/// <summary>
/// The input combo in progress (AiController.fms): an index into AiController.MoveSteps (0 to 2),
/// or None (cyv) when no combo is in progress.
/// </summary>
internal enum KindFlag { None = -1, cyv = -1, Short = 1, Wide = 2 }
