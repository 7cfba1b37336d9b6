partial class ActionState
{
	internal int Index;

	internal void ResetAll()
	{
		this.Index = 0;
		// Both cues are cleared together.
		this.cvl = (this.cvk = CueId.bmu);
	}
}
