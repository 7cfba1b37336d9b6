/// <summary>
/// A side's tactic in a computer match: chosen style, placement and intensity.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class TacticState
{
}
