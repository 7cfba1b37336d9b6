/// <summary>A player's movement state bits (AiController.Flags).</summary>
[System.Flags]
internal enum StateFlags
{
	tz = 0, cyc = 1, Moving = 1, cyd = 2, Yielding = 2, cye = 4, Tracking = 4, cyf = 8, Steering = 8, Locked = 16
}
