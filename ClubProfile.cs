/// <summary>
/// Plain data holder for a named profile with an enabled flag, scale, offset and two-entry preset
/// and model arrays.
/// </summary>
internal class ClubProfile
{
	internal string Name;

	internal int NbPreset;

	internal bool Enabled;

	internal float Scale;

	internal float Offset;

	internal int[] Presets = new int[2];

	internal int[] NbModel = new int[2];
}
