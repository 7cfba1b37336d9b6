/// <summary>The outcome of the racket/ball contact sweep (None, also Miss: no contact); from Mishit on the shot goes wrong.</summary>
internal enum ContactResult
{
	None = 0, Miss = 0, Direct = 1, Swept = 2, Late = 3, Mishit = 4, Frame = 5
}
