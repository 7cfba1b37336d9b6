/// <summary>
/// Kind of a training step; the order follows WorldTourAction TrainSkill, TrainBody,
/// TrainMental, TrainPractice, TrainBundle (WorldTourHandler maps the action offset to it).
/// </summary>
internal enum SkillKind : byte
{
	djx = 0,
	djy = 1,
	djz = 2,
	bkb = 4,
	dka = 3
}
