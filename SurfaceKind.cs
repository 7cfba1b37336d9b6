/// <summary>The side or kind of a stroke (AiController.ActionSurfaces: one per stroke).</summary>
internal enum SurfaceKind
{
	tz = 0, wh = 1, Forehand = 1, wi = 2, Backhand = 2, wj = 3, Volley = 3, wk = 4, wl = 5,
	wm = 6, Smash = 6, Overhead = 6, ForehandSlice = 7, BackhandSlice = 8, Flat = 9, Fast = 10, Hard = 11,
	Raised = 12, Sunken = 13
}
