/// <summary>
/// Stands for the code's pool of hidden name strings (gjf: e.g. the seat-zone name prefixes that
/// Stadium matches). The code keeps these names hidden, so per the hidden-strings rule no text is
/// written here and nothing decodes them: every entry is the empty string.
/// </summary>
internal static class CTe
{
	internal static readonly string[] gjf = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
}
