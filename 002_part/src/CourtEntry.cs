/// <summary>
/// One court of the week's order of play: the bracket and match shown on it.
/// </summary>
internal class CourtEntry
{
}
