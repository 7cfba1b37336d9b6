/// <summary>
/// A side's tactic in a computer match: chosen style, placement and intensity.
/// </summary>
internal class TacticState
{
}
