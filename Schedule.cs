/// <summary>
/// A display name kept as a text key (category format, default location); ToText gives the
/// localised text, or the key itself when raw is set.
/// </summary>
internal class Schedule
{
	internal string Key = string.Empty;

	internal Schedule()
	{
	}

	internal Schedule(string key)
	{
		Key = key ?? string.Empty;
	}

	internal string ToText(bool raw)
	{
		if (raw || Key.Length == 0)
		{
			return Key;
		}
		return Localization.GetText(Key, true, 0);
	}

	public override string ToString()
	{
		return Key;
	}
}
