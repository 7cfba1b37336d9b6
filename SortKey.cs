/// <summary>
/// The entrant list's sort key (Draw2.SortEntrants). Win and Loss (3, 4) sort by the head-to-head
/// record against the selected seat's player.
/// </summary>
internal enum SortKey
{
	Name = 0,
	Country = 1,
	Point = 2,
	Win = 3,
	Loss = 4
}
