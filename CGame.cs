/*
 * Sets the game up when the component starts: it loads the configuration, fills the shared
 * game-system settings on the first call, registers achievements and stats, counts base and custom
 * courts, opens the menu, and builds and loads the world tour. The static WorldTour and
 * MenuManagerRef are set in InitializeGame2 and read later by the crash and quit handlers. When
 * the application quits, the current career is saved unless settings flags or a found custom court
 * path prevent it. Loading the save is wrapped in a persisted flag, so a crash during the load is
 * detected on the next launch.
 */
using UnityEngine;

//This class is the heart of the game and implements:
// - Setup of the game at start (cf. InitializeGame2 method)
// - Menu call at start
// - World tour management
internal partial class CGame : CGameSys
{
    internal const int NoIndex = -1;

    internal const string GameVersionText = "0.0";

    internal const int SaveVersionOne = 1;
    internal const int ModeFull = 1;
    internal const int ModeTrial = 2;

    //Current state of the game
    //=========================
    internal enum StartGame { START_GAME_NEW }
    internal StartGame m_StartGame;
    public bool m_LoadMenuWhenStartGame;
    public bool m_LoadTour;

    //Important managers
    //==================
    internal static WorldTourHandler MenuManagerRef;
    internal static Draw2 WorldTour;
    internal static CGameSys.SettingHandle CountryRef;
    internal static bool SaveCheckDone;
    internal static bool HasCustomSave;
    internal StatType[] StoredSlots;
    internal static CCoachCenter CoachCenter;
    private static StatsVersionCallback s_CourtDataKind;

    internal static string[] ForbiddenKeys = new string[0];
    /// <summary>
    /// Starts at 7, but InitializeGame2 replaces it with the "NbBaseCourt" setting, which defaults
    /// to 9.
    /// </summary>
    internal static int BaseCourtCount = 7;
    internal static bool PendingFlag = false;
    /// <summary>
    /// Six names, matching the m_NbMusic count of 6 set in InitializeGame2.
    /// </summary>
    internal static string[] MusicMaskNames = new string[] { "Game", "Win", "Lost", "Menu", "Menu_Ingame", "MatchEnd" };
    /// <summary>
    /// Passed with StatsKeys and StoredSlots to SteamAchievements.Initialize during
    /// InitializeGame2.
    /// </summary>
    internal static string[] AchievementNames = new string[] {
        "NbAce_1", "NbAce_10", "NbAce_100", "NbAce_1000",
        "NbSeason_1", "NbSeason_2", "NbSeason_5", "NbSeason_10", "NbSeason_16",
        "NbMatchWT_1", "NbMatchWT_10", "NbMatchWT_100", "NbMatchWT_1000",
        "NbReturnWinner_1", "NbReturnWinner_10", "NbReturnWinner_100",
        "RunDistance_1", "RunDistance_10", "RunDistance_100",
        "ShoulderHeightAccWinnerFH_1", "ShoulderHeightAccWinnerFH_10", "ShoulderHeightAccWinnerFH_100",
        "Rank1_0", "Rank1_1", "Rank1_2", "Rank1_3", "Rank1_4",
        "Rank10", "Rank20", "Rank50", "Rank100", "Rank200", "Rank500",
        "GrandSlamNonYear", "GrandSlam", "GrandSlamCareer",
        "SaveBreakPointWithAce", "Save3BreakPointInSameGameWithAce",
        "Win6_0", "Lose6_0", "BeatNumber1", "WinTieBreak", "VolleyDropShotWinner",
        "WinMatchAfterSavingMatchPoint", "LongRally", "Modding", "TheCoach", "Tactician",
        "ATeam", "FullyStaffed", "WithTennisCourtView", "DanceWithTheStar", "AnOfferHeCantRefuse" };
    internal static string[] StatsKeys = new string[] {
        "StatsVersion", "LastRunTime", "Difficulty", "Difficulty3D",
        "PlayTimeWin", "PlayTimeMac", "PlayTimeLinux",
        "NbAce", "NbSeason", "NbMatchWT", "GrandSlamFlag", "CareerScore",
        "NbReturnWinner", "RunDistance", "ShoulderHeightAccWinnerFH",
        "NbOnlineSingles", "NbOnlineDoublesVs", "NbOnlineDoublesCoop",
        "NbRealtTimeWorldTourMatchCoached", "NbRealtTimeWorldTourMatchPlayed" };

    internal CGame()
    {
        m_StartGame = StartGame.START_GAME_NEW;
        m_LoadTour = true;
        // Twenty slots are set up, and only index 13 is filled, with StatType.NumberFloat. The array
        // is passed to SteamAchievements.Initialize.
        StoredSlots = new StatType[] {
            default(StatType), default(StatType), default(StatType), default(StatType), default(StatType),
            default(StatType), default(StatType), default(StatType), default(StatType), default(StatType),
            default(StatType), default(StatType), default(StatType), StatType.NumberFloat, default(StatType),
            default(StatType), default(StatType), default(StatType), default(StatType), default(StatType) };
    }

    /// <summary>
    /// Ignores mode and always reports the first player as active.
    /// </summary>
    public override bool IsFirstPlayerActive(int mode = 0)
    {
        return true;
    }

    /// <summary>
    /// Passes a non-null path, so the timing block in InitializeGame2 (hld.Start at the top, Stop
    /// and the init sound at the end) is skipped.
    /// </summary>
    private void Start()
    {
        Debug.Log("Start - CGame");
        base.LoadConfiguration("Tennis.ini");
        InitializeGame2("Tennis Elbow Manager");
    }

    /// <summary>
    /// Closes every menu before dropping the static handler reference, then lets the base class
    /// release the manager itself.
    /// </summary>
    internal void ReleaseResources()
    {
        MenuSystem.CloseAllMenus();
        MenuManagerRef = null;
        base.ReleaseMenuManager();
    }

    public override void OnGameReady()
    {
        base.OnGameReady();
        // After the base setup, resets the last selected command index to -1, meaning nothing is
        // selected.
        CommandHandler.LastSelectedIndex = -1;
    }

    /// <summary>
    /// Returns the first player directory only if all of these hold: the settings are absent, the
    /// InWT flag is set, or the team kind is eqq; the world tour exists; that directory is
    /// non-null; and the file exists. Otherwise it returns null. InWT is true only while
    /// InitializeGame2 builds the world tour.
    /// </summary>
    internal static string FindCustomCourtPath()
    {
        if (((Helpers.Settings == null) || Helpers.Settings.GetBool("WT_Intern", "InWT", false) || (CGameTe.eur == CGameTe.TeamKind.eqq)) &&
            (WorldTour != null) && (WorldTour.PlayerDirs[0] != null) && DataFile.FileExists(WorldTour.PlayerDirs[0], true))
            return WorldTour.PlayerDirs[0];

        return null;
    }

    public override void TakeCrashScreenshot()
    {
        // The |= keeps the flag set for the rest of the session once a path is found, and that
        // flag stops OnApplicationQuit from overwriting the current save.
        HasCustomSave |= (FindCustomCourtPath() != null);
        base.TakeCrashScreenshot();
    }

    public override string GetExtraCrashInfo()
    {
        return WorldTour.DescribeState();
    }

    internal void OnApplicationQuit()
    {
        // Nothing is saved while a new game is being created, when NoSave is set, or before the
        // career has begun.
        if (!Helpers.Settings.GetBool("WT_Intern", "CreatingNewGame", false) &&
          !Helpers.Settings.GetBool("WT_Intern", "NoSave", false) &&
          WorldTour.CareerBegun)
        {
            // In dev mode, saving happens only when MenuSystem allows it. A session that found a
            // custom court path never overwrites the current save.
            if (((CGameSys.m_pDevMode.GetBool() == false) || MenuSystem.ExitRequested) && !HasCustomSave)
            {
                WorldTour.Save("WT_Current.Sav", Draw2.SaveSlot.Current);
            }
        }

        // Runs whether or not a save happened, before the base class quit handling.
        WorldTour.SetRealtimeSinceStartup();

        base.OnApplicationQuit();
    }

    internal bool InitializeGame2(string SGamePath)
    {
        // A null path starts the timer here, which is stopped and logged at the end of this
        // method.
        if (SGamePath == null)
            Helpers.hld.Start(true);

        m_LoadTour = true;
        m_StartGame = StartGame.START_GAME_NEW;

        // Runs only on the first call, while no menu manager exists yet, so the game identity
        // settings are written once.
        if (CGameSys.m_pMenuManager == null)
        {
            // Reuses the existing menu instance when it is a WorldTourHandler and otherwise
            // creates a new one.
            CGameSys.m_pMenuManager = (MenuSystem.Instance as WorldTourHandler) ?? new WorldTourHandler();
            CGameSys.m_MaxDayTrial = -1;
            CGameSys.m_MaxPlayers = 4;
            CGameSys.m_NbMusic = 6;
            CGameSys.m_pMusicMask = MusicMaskNames;
            CGameSys.m_TrialCheckFile = "Menu/Scripts/MenuBase.Def";
            CGameSys.m_TrialCheckCode = "ABCD";
            CGameSys.m_GameNameNoVersion = "Tennis Elbow Manager 2";
            CGameSys.m_GameNameShort = "TEM2";
            CGameSys.m_GameVersion = GameVersionText;
            CGameSys.m_GameBuild = 1;
            CGameSys.m_GameSubBuild = 1;
            CGameSys.m_pKeyForbidList = ForbiddenKeys;
        }

        MenuSystem.CanShowGui = true;
        MenuManagerRef = CGameSys.m_pMenuManager as WorldTourHandler;

        CGameSys.m_AlternateTextEntry = "WT_Static";
        CGameSys.m_AlternateTextSection = "WTA";
        CGameSys.m_SteamAppIdNum = 760630;

        // If base initialization fails, the method returns before achievements, court counting and
        // the world tour are set up, and m_Active is not set.
        if (!base.InitGame(SGamePath))
            return false;

        //Init achievements and stats stuff
        SteamAchievements.Initialize(2, AchievementNames, StatsKeys, StoredSlots, null);
        Debug.LogFormat("\n===> {0} Init <=== (Version: {1}; Build: {2})\n", SGamePath, CGameSys.m_GameVersion, CGameSys.GetVersionString());

        BaseCourtCount = Helpers.Settings.GetInt("Game", "NbBaseCourt", 9, true);

        //Automaticaly detect number of courts (base courts first, then custom courts)
        int lNbCourt = BaseCourtCount;
        // Probing starts just past the base courts. With 9 base courts it checks
        // Courts/Court10/Court.Ini, then Court11 and so on, counting each file found. On the first
        // miss it records AutoNbBaseCourt and restarts at Courts/CustomCourt01. The next miss ends
        // the loop.
        int lIt = lNbCourt + 1;
        string lCourtDefFile;
        bool lCustomCourt = false;

        while (true)
        {
            lCourtDefFile = string.Format("Courts/{0}Court{1:D2}/Court.Ini", lCustomCourt ? "Custom" : string.Empty, lIt);
            if (DataFile.FileExists(lCourtDefFile, true))
            {
                ++lIt;
                ++lNbCourt;
            }
            else
            {
                if (lCustomCourt)
                    break;

                Helpers.Settings.WriteFloat("Intern", "AutoNbBaseCourt", lNbCourt);
                lIt = 1;
                lCustomCourt = true;
                // Trial builds stop after the base phase, so custom courts are neither probed nor
                // counted.
                if (CGameSys.m_Trial)
                    break;
            }
        }

        // The total covers base and custom courts. For example, 9 base courts plus two extra base
        // files plus three custom courts gives 14.
        Helpers.Settings.WriteFloat("Intern", "AutoNbCourt", lNbCourt);

        if ((m_StartGame == StartGame.START_GAME_NEW) || m_LoadMenuWhenStartGame)
        {
            // m_StartGame was reset to START_GAME_NEW above, so here the menu is always
            // initialized as a new game.
            bool NewGame = (m_StartGame == StartGame.START_GAME_NEW);

            CGameSys.InitMenu(0, NewGame);
        }

        CountryRef = CGameSys.CreateTrackEntry("Intern", "Country", 0f);
        Player.Normalization = CGameSys.CreateTrackEntry("WT_Intern", "NoNormalization", 0f);
        // The tracked entry starts at 0 and then takes the static "NoNormalization" setting.
        Player.Normalization.SetValue(Helpers.Settings.GetFloat("WT_Static", "NoNormalization", 0f));

        string lErrorMessage = null;

        // World tour management
        Helpers.Settings.WriteBool("WT_Intern", "InWT", true);
        WorldTour = new Draw2();
        // A forced trial makes the tour read-only before anything is loaded.
        if (CGameSys.m_ForcedTrial)
            WorldTour.SetReadOnly(true);

        if ((m_StartGame == StartGame.START_GAME_NEW) && (AppConstants.IsEnabled || !CGameSys.m_Trial) && m_LoadTour)
        {
            double lLoadStart = Helpers.hld.cyw();

            WorldTour.StartYear();

            // The flag is written and saved as true before Load and cleared afterwards. If Load
            // crashes, the next launch still finds it set and takes the branch that starts a new
            // game instead.
            if (!Helpers.Settings.GetBool("Game", "SaveCorrupted", false))
            {
                Helpers.Settings.WriteBool("Game", "SaveCorrupted", true);

                Helpers.Settings.Save(null);

                WorldTour.Load("WT_Current.Sav", true);

                Helpers.Settings.WriteBool("Game", "SaveCorrupted", false);

                Helpers.Settings.Save(null);

                // A locked, finished career is opened read-only, and the WT_Locked message box is
                // queued.
                if (WorldTour.Locked)//Show message for finished career
                {
                    WorldTour.SetReadOnly(true);

                    lErrorMessage = "WT_Locked";
                }
            }
            else
            {
                Debug.Log("Info: last attempt to load the current saved game crashed ! Starting a new game instead\n");

                if (CGameSys.m_Trial)
                    Helpers.Settings.WriteFloat("WT_Static", "WTA", Helpers.Encode(2));

                WorldTour.ResetToNormalGame(Draw2.MenuScreen.NewGame);

                // The value 2 marks that the load-crash message was already queued, so it is not
                // queued again while the stored value stays 2.
                if (Helpers.Settings.GetInt("Game", "SaveCorrupted", 0, true) != 2)
                {
                    lErrorMessage = "WT_LoadCrashed";
                    Helpers.Settings.WriteFloat("Game", "SaveCorrupted", 2);
                }
            }
            Debug.LogFormat("Time to init World Tour : {0:f1}ms", Helpers.hld.cyw() - lLoadStart);
        }
        else//Empty current bar
        {
            WorldTour.StartEmptyYear();
        }

        Helpers.Settings.WriteBool("WT_Intern", "InWT", false);

        // The message opens only if a menu with that name exists.
        if (lErrorMessage != null)
        {
            Menu lpMessageBox = MenuSystem.FindMenu(lErrorMessage);

            if (lpMessageBox != null)
                MenuSystem.OpenMenu(lpMessageBox, MenuSystem.MenuOpenFlags.hfg);
        }

        if (SGamePath == null)
        {
            Helpers.hld.Stop();
            // cyw returns milliseconds, as the earlier log shows, so multiplying by 0.001 gives
            // seconds.
            Debug.LogFormat("\t===> Total Init Time = {0:g} s\n", Helpers.hld.cyw() * 0.001f);
            CGameSys.PlaySoundEffect(SoundEffect.CourtInit, true, 0, 0, -1, 0, 1.0f);
        }

        // Set only when the whole initialization has passed the base InitGame check.
        CGameSys.m_Active = true;
        return true;
    }
}
