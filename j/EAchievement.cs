/*
 * Lists the achievements as an enum whose integer values come only from declaration order, and
 * those values serve as indices into the achievement table.
 */
namespace j {
  /// <summary>
  /// Index into the achievement table given to SteamAchievements.Initialize (CGame.AchievementNames order).
  /// </summary>
  public enum EAchievement {
    /// <summary>
    /// No member sets a value, so they count up from 0: NbAce_1 is 0, NbSeason_1 is 4, Rank1_0 is
    /// 22 and AnOfferHeCantRefuse is 52; inserting or moving one shifts every later index.
    /// </summary>
    NbAce_1, NbAce_10, NbAce_100, NbAce_1000,
    NbSeason_1, NbSeason_2, NbSeason_5, NbSeason_10, NbSeason_16,
    NbMatchWT_1, NbMatchWT_10, NbMatchWT_100, NbMatchWT_1000,
    NbReturnWinner_1, NbReturnWinner_10, NbReturnWinner_100,
    RunDistance_1, RunDistance_10, RunDistance_100,
    ShoulderHeightAccWinnerFH_1, ShoulderHeightAccWinnerFH_10, ShoulderHeightAccWinnerFH_100,
    Rank1_0, Rank1_1, Rank1_2, Rank1_3, Rank1_4,
    Rank10, Rank20, Rank50, Rank100, Rank200, Rank500,
    GrandSlamNonYear, GrandSlam, GrandSlamCareer,
    SaveBreakPointWithAce, Save3BreakPointInSameGameWithAce,
    Win6_0, Lose6_0, BeatNumber1, WinTieBreak, VolleyDropShotWinner,
    WinMatchAfterSavingMatchPoint, LongRally, Modding, TheCoach, Tactician,
    ATeam, FullyStaffed, WithTennisCourtView, DanceWithTheStar, AnOfferHeCantRefuse,
  }
} // namespace j
