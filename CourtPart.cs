/// <summary>A named piece of the court model (CourtScene.CourtParts); no court declares any yet.</summary>
internal class CourtPart
{
	internal string Name;

	internal SceneObject Object;
}
