internal partial class TrainingSchedule
{
	internal partial class ScheduleEntry
	{
		/// <summary>
		/// Compiled into the one ScheduleEntry class, so code in its other partial parts reads and
		/// sets Mode directly.
		/// </summary>
		internal SkillKind Mode;
	}
}
