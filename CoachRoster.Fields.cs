internal partial class CoachRoster
{
	/// <summary>The staff member's specialty (1..5).</summary>
	internal StatKind Specialty;

	/// <summary>Goals the coached players reached (saved as FirstWeek, beside ReserveRank, the goals missed).</summary>
	internal short GoalsReached { get { return FirstWeek; } set { FirstWeek = value; } }

	internal partial class CoachPlan
	{
		internal ei Result;
	}

	internal partial class CoachTournament
	{
		internal QualifMode DoQualif;

		internal EventFlags MatchTactic;

		internal InjurySeverity InjuryGravity;

		internal ForfeitKind Forfeit;

		internal TourType GoalTour;

		internal TourType TourKind;

		internal partial class TacticChoice
		{
			internal dz Style;

			internal ea Placement;

			internal eb Intensity;
		}

		internal partial class MatchStatistics
		{
			internal PlayerRole Soul;

			internal AutoPosKind AutoPos;

			// The names the match code reads these under (AiController, CourtScene, Draw2).
			internal int[][] ShotCounts => StatTable;
		}
	}
}
