/// <summary>
/// Who drives a player slot (the profile's Soul): 0 empty, 1 a local human, 2 the computer,
/// 3 the training-club opponent whose strength follows Level/SubLevel (AiController.Stats.cs).
/// Preferences clamp Soul to 1..2; djv/djw are the same values under their short names.
/// </summary>
internal enum PlayerRole : byte
{
	None = 0,
	Human = 1,
	djv = 1,
	Computer = 2,
	Cpu = 2,
	djw = 2,
	Trainee = 3
}
