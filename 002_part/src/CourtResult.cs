/// <summary>
/// The last result shown for one court of the order of play: the winner side and the score text.
/// </summary>
internal class CourtResult
{
}
