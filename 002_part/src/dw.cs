/// <summary>
/// A column of a coached player's accounts (CoachTournament.RoundScores, Draw2.Book): the same
/// numbers as Draw2's Book* columns; dcx is the staff wages.
/// </summary>
internal enum dw : byte
{
	Prize = 0,
	Sponsor = 1,
	dcx = 2,
	Travel = 3,
	Equipment = 4,
	CoachShare = 5
}
