/// <summary>
/// One court of the week's order of play: the bracket and match shown on it.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class CourtEntry
{
}
