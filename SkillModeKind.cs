/// <summary>Skill rebalancing of a training-club or network match ("SkillMode" preference).</summary>
internal enum SkillModeKind : sbyte
{
	Off = 0,
	On = 1,
	Simplified = 2
}
