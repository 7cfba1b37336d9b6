/// <summary>
/// Stands for the code's pool of hidden name strings (gjf: e.g. the seat-zone name prefixes that
/// Stadium matches). The code keeps these names hidden, so no text is written here and nothing
/// decodes them: each entry is read at first use from the settings' [Names] section (keys gjf0,
/// gjf1, ...), and an absent key gives an empty string.
/// </summary>
internal static class CTe
{
	private const int NameCount = 5;
	private static string[] names;

	internal static string[] gjf
	{
		get
		{
			if (names == null)
			{
				names = new string[NameCount];
				for (int i = 0; i < NameCount; i++)
					names[i] = Helpers.feb.GetString("Names", "gjf" + i, string.Empty);
			}
			return names;
		}
	}
}
