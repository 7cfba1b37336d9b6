/// <summary>
/// A court camera's framing: tilt Angle, Height and Dist (cm) from the court centre, Focal scale,
/// and Lens, the court end the camera looks from.
/// </summary>
internal class CameraSettings2
{
	internal float Angle;

	internal float Height;

	internal float Dist;

	internal float Focal;

	internal Polarity Lens = new Polarity();

	/// <summary>Copies another camera's framing (the scenes of a split screen share it).</summary>
	internal void gc(CameraSettings2 a)
	{
		this.Angle = a.Angle;
		this.Height = a.Height;
		this.Dist = a.Dist;
		this.Focal = a.Focal;
		this.Lens.Set(a.Lens.Sign);
	}
}
