/// <summary>
/// Line judge animation slot (CourtScene.Animators and LineJudgeAnimators). Judges 5 to 9 mirror
/// judges 0 to 4 at the other end.
/// </summary>
internal enum AnimationKey
{
	zx, zy, zz, baa, bab
}
