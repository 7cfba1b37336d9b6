internal partial class RacketRig
{
    /// <summary>
    /// The upper-body overlay: none (not applied), Blend (fading in), Locked (fully applied), Follow
    /// (fading out, back to the body animation). The replay stores it as a byte.
    /// </summary>
    internal enum RacketState : byte
    {
        none,
        Blend,
        Locked,
        Follow
    }
}
