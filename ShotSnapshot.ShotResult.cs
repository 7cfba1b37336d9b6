internal partial class ShotSnapshot
{
    /// <summary>
    /// What a placement mark shows, saved as one byte in .match files: czb a bounce in the
    /// opponent's court, czh the ball stopped by the net (drawn 5 units short of it), czj the
    /// point's last shot, rewritten on the newest mark when the point ends on the first touch.
    /// </summary>
    internal enum ShotResult
    {
        czb,
        czh,
        czj
    }
}
