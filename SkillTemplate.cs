/// <summary>
/// A named playing-style template: its base skill values and their random spread (the rows of
/// Draw2.SkillTemplates).
/// The code declares its table but reads no member of it yet.
/// </summary>
internal class SkillTemplate
{
}
