/// <summary>
/// Skill growth by age: a skill rises to its peak between PeakStart and PeakEnd and falls after.
/// </summary>
internal class SkillCurve
{
}
