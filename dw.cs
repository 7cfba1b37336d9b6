/// <summary>
/// A column of a coached player's accounts (CoachTournament.RoundScores, booked through
/// Draw2.Book): the same numbers as Draw2's Book* columns. dcx is the staff wages.
/// </summary>
internal enum dw : byte
{
	Sponsor = 1,
	dcx = 2,
	Travel = 3
}
