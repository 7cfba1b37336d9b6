/// <summary>
/// A court prop placed by SetupCourt: Progress ties it to a court end (+1 one end, -1 the other,
/// 0 the middle), Index and Frame pick its slot and animation frame.
/// </summary>
internal class Placement
{
	internal SceneObject Target;

	internal float Progress;

	internal int Index;

	internal int Frame;

	internal bool IsActive;

	internal bool IsLocked;
}
