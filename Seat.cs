/// <summary>A player seat of the world tour screens: the tour player shown in it.</summary>
internal class Seat
{
	internal int Player = -1;
}
