/// <summary>
/// A group of sorted list seats (Draw2.Seats) sharing one sort key and order.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class SeatGroup
{
}
