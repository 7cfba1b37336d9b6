/// <summary>The outcome of the racket/ball contact sweep; from Mishit on the shot goes wrong.</summary>
internal enum ContactResult
{
	None = 0, Direct = 1, Swept = 2, Late = 3, Mishit = 4, Frame = 5, Miss = 6
}
