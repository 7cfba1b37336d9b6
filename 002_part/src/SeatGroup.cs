/// <summary>
/// A group of sorted list seats (Draw2.Seats) sharing one sort key and order.
/// </summary>
internal class SeatGroup
{
}
