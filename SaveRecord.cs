/// <summary>
/// Base of the tour data records read from the ini files (Tournament, TournamentCategory): the
/// record's section name in its file and its index in its table.
/// </summary>
internal class SaveRecord
{
	internal string Section;
	internal int Index = -1;
}
