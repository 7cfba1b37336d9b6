/// <summary>
/// Called by SteamAchievements when the stored "StatsVersion" stat differs from the current one,
/// with the stored version, before the new version is written.
/// </summary>
public delegate void StatsVersionCallback( int _StoredVersion );
