/// <summary>
/// The last result shown for one court of the order of play: the winner side and the score text.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class CourtResult
{
}
