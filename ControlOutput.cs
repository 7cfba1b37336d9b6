/// <summary>
/// The spread of one shot (ShotSettings.SeedState), filled by AiController.ComputeSteering from the
/// two simulated error extremes: Lateral is the mean sideways miss, Forward the long miss (at least
/// 40), Backward the short miss (at most -20), and Margin the share of the spread that falls below
/// the net height (or the clearance when both heights match).
/// </summary>
internal class ControlOutput
{
	internal Scalar Lateral;
	internal Scalar Forward;
	internal Scalar Margin;
	internal Scalar Backward;

	internal void czg(ControlOutput other)
	{
		Lateral = other.Lateral;
		Forward = other.Forward;
		Margin = other.Margin;
		Backward = other.Backward;
	}
}
