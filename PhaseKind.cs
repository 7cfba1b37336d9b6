/// <summary>What a player is doing in the point (0: nothing).</summary>
internal enum PhaseKind
{
	tz = 0, cxz = 1, Ready = 1, cya = 2, Swinging = 2, cyb = 3, Returning = 3, Recovering = 4, Waiting = 5,
	Aiming = 6, Feeding = 7, Serving = 8, FollowThrough = 9
}
