/// <summary>
/// A skill group range (Draw2.ServeRanges...). The code declares the tables but reads no member
/// of them yet.
/// </summary>
internal class SkillRange
{
}
