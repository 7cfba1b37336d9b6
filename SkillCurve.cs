/// <summary>
/// Skill growth by age: a skill rises to its peak between PeakStart and PeakEnd and falls after.
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class SkillCurve
{
}
