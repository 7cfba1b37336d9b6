internal partial class MotionState
{
	/// <summary>The action playing now (tz when none).</summary>
	internal ActionId Action;

	/// <summary>The action that played before Action; WriteSlot stores its last frame while a delayed start is still counting up.</summary>
	internal ActionId ctx;

	/// <summary>The action queued to start when Action ends (tz when none).</summary>
	internal ActionId cty;

	/// <summary>The action whose progress SaveTime kept in SavedTime.</summary>
	internal ActionId ctz;
}
