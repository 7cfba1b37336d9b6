/// <summary>
/// State of the current point on CourtScene (field no): 0 while the receiver takes position, then the
/// serve steps, then the rally. Callers compare the numbers: the toss starts only from a state other
/// than 0, the ball is released below 3, struck from 4, and below 7 only the active player may hit.
/// </summary>
internal enum PlayState : sbyte
{
	AwaitingPlayer = 0,  // the human receiver takes position before the serve
	wy = 1,              // ready to serve
	wz = 2,              // toss begun
	Released = 3,        // ball released from the hand
	xb = 4,              // serve struck, ball on its way to the service box
	Bounced = 5,
	Let = 6,
	xe = 7,              // point over
	xh = 10,
	xk = 13,
	Rally = 14           // returned at least once
}
