/// <summary>
/// A named playing-style template: its base skill values and their random spread (the rows of
/// Draw2.SkillTemplates).
/// </summary>
internal class SkillTemplate
{
}
