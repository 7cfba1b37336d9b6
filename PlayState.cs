/// <summary>
/// State of the current point on CourtScene (field no): 0 while the receiver takes position, then the
/// serve steps, then the rally. Callers compare the numbers: the toss starts only from a state other
/// than 0, the ball is released below 3 and struck below 4; bounces count above xe, the point's start;
/// below 7 only the receiver may hit the served ball.
/// </summary>
internal enum PlayState : sbyte
{
	AwaitingPlayer = 0,  // the human receiver takes position before the serve
	wy = 1,              // ready to serve
	wz = 2,              // toss begun
	Released = 3,        // ball released from the hand
	xe = 4,              // a point starts or is over: no serve in flight
	xb = 5,              // serve struck, ball on its way to the service box
	Bounced = 6,         // the serve bounced
	Let = 7,             // a let or fault: the serve is taken again
	xh = 10,
	xk = 13,
	Rally = 14           // returned at least once
}
