/// <summary>The ball shadow block of a replay scene (ReplayRecorder.SceneCodec).</summary>
internal class MatchState
{
	/// <summary>Bytes of the block: the attack flag, the shadow position and its fade.</summary>
	internal static int cbm()
	{
		return 1 + FixedVector.ccq() + 2;
	}
}
