/// <summary>
/// Whether a coached player enters qualifying when direct entry is full: always, never, or ask
/// the player through a dialog.
/// </summary>
internal enum QualifMode : sbyte
{
	Always = 0,
	dch = Always,
	Never = 1,
	Ask = 2
}
