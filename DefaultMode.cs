/// <summary>Camera follow mode ("[Camera]FollowMode", CameraController.eyd).</summary>
internal enum DefaultMode
{
	fa, fb, fc, fd
}
