/// <summary>
/// State of the current point on CourtScene (field no): the serve steps from 0, then the rally.
/// Callers compare the numbers (below 7 only the active player may hit).
/// </summary>
internal enum PlayState : sbyte
{
	AwaitingPlayer = -1, // the human receiver takes position before the serve
	wy = 0,              // ready to serve
	wz = 1,              // toss begun
	Released = 2,        // ball released from the hand
	xb = 3,              // serve struck, ball on its way to the service box
	Bounced = 4,
	Let = 5,
	xe = 6,              // point over
	xh = 9,
	xk = 12,
	Rally = 13           // returned at least once
}
