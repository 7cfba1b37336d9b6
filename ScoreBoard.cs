/// <summary>The aiming markers of a human shot: pointer, centre and arrow, and the aim progress.</summary>
internal class ScoreBoard
{
	internal AimMode Aiming;

	internal float Progress;

	internal SceneObject Pointer;

	internal SceneObject Center;

	internal SceneObject Arrow;

	/// <summary>Releases the markers (end of the game).</summary>
	internal void bdd()
	{
		SceneObject[] markers = { this.Pointer, this.Center, this.Arrow };
		foreach (SceneObject marker in markers)
		{
			if (marker != null)
			{
				marker.Release();
			}
		}
		this.Pointer = this.Center = this.Arrow = null;
		this.Aiming = AimMode.Off;
	}
}
