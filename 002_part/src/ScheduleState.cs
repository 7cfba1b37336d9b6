/// <summary>
/// The schedule view's cursor: the week and entry shown and how many entries it lists.
/// </summary>
internal class ScheduleState
{
}
