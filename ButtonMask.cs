/// <summary>Match options and cheats (CourtScene.Options), and held buttons.</summary>
[System.Flags]
internal enum ButtonMask
{
	None = 0, bat = 1, Win = 1, bau = 2, Run = 2, Turbo = 2, FastRun = 2, bav = 4, All = 4, baw = 8, Bozo = 8,
	BozoMode = 8, Persistent = 10, bax = 16, Kill = 16, Confirm = 32
}
