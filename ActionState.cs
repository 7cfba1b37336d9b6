partial class ActionState
{
	/// <summary>
	/// Holds an index and two sound cues; ResetAll sets Index to 0 and both cues to fup.
	/// </summary>
	internal int Index;

	internal SoundEffect Cue;

	internal SoundEffect PlayedCue;

	internal void ResetAll()
	{
		this.Index = 0;
		this.PlayedCue = (this.Cue = SoundEffect.fup);
	}
}
