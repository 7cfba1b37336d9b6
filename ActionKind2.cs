/// <summary>How AiController.ComputeMovement steers the player: a mode with flag bits added.
/// Simulate (SimulateRun's calibration) is Passive: input only, no court limits, no stamina spent.</summary>
[System.Flags]
internal enum ActionKind2
{
	Default = 0,
	None = 1, cyh = 1, Passive = 2, Simulate = 2, Idle = 3, Stand = 4, cyi = 6,
	Hurry = 8, cyj = 8, Snap = 16, cyk = 16, LockX = 32, cym = 32, LockY = 64
}
