/// <summary>
/// The schedule view's cursor: the week and entry shown and how many entries it lists.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class ScheduleState
{
}
