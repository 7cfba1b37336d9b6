/// <summary>
/// The training budget of the character sheet's training mode (CGame.WorldTour.cnx): the hours
/// a coached player may still train this week, the skill points one hour buys (bwk), the days
/// those hours take and, when the sheet shows hours as text, their "h:mm" form (bwl).
/// </summary>
internal class ScheduleState
{
	internal float NbTrainingHour;
	internal float bwk;
	internal float NbTrainingDay;
	internal string bwl = string.Empty;
}
