/// <summary>Skill bits of a demo/match (DemoSkip turns its parameters 4..8 into bits 0..4).</summary>
[System.Flags]
internal enum SkillFlags
{
	None = 0,
	bdu = 0,
	bdv = 1,
	bdw = 2,
	bdx = 4,
	bdy = 8,
	bdz = 16
}
