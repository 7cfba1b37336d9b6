namespace j {
  /// <summary>
  /// Index into the stat table given to SteamAchievements.Initialize (CGame.StatsKeys order).
  /// </summary>
  public enum EAchievementStat {
    StatsVersion,
    gbq,                // LastRunTime
    gbr,                // Difficulty
    gbs,                // Difficulty3D
    gbt,                // PlayTimeWin
    PlayTimeMac,
    PlayTimeLinux,
    NbAce,
    NbSeason,
    NbMatchWT,
    GrandSlamFlag,
    CareerScore,
    NbReturnWinner,
    RunDistance,
    ShoulderHeightAccWinnerFH,
    NbOnlineSingles,
    NbOnlineDoublesVs,
    NbOnlineDoublesCoop,
    NbRealtTimeWorldTourMatchCoached,
    NbRealtTimeWorldTourMatchPlayed,
  }
} // namespace j
