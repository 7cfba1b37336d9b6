/// <summary>
/// Two-state mode: StyledText's fyf starts at hqe; CGameSys.RunCleanup takes hqe for a normal exit
/// (the default) and hqf when MenuSystem quits on an error (a menu cycle).
/// </summary>
public enum FontDefaults
{
	hqe,
	hqf,
}
