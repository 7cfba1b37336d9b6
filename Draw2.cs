/*
 * Holds the constants, static lookup tables and per-career state of the draw, and moves a live
 * match between the court scene (CGameTe.MainGame) and a ".match" file. SaveMatch(DataFile) writes
 * court fields, then per-player data for four AI players, in a fixed order, and ReadMatchData
 * reads them back in the same order, branching on the version byte for older layouts. PrepareMatch
 * places the players on court, remaps human input slots, picks the set count and stores an
 * attrition value in settings. It may resume a saved match through LoadMatchFromFile. FinishMatch
 * later copies games, points and per-set scores from the court back into the Match2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

// -------- Constant ----------

internal partial class Draw2
{
    /// <summary>
    /// Written as the first string of every match file; ReadMatchData refuses any file whose first
    /// string differs from this value.
    /// </summary>
    internal const string MatchHeader = "TeMatch0B";
    private static readonly sbyte[] ResultMarks;
    private static readonly Pairing NoPairing;
    private static int SortRound;
    private static int SortDraw;
    private static readonly IndexComparer DefaultComparer;
    private static readonly RankComparer RankOrder;
    private Tournament lastEvent;
    private int lastEventIndex = -1;
    public static int[,,] SkillTemplates;
    private static readonly TausRandom SharedRandom;
    private const float BlendFactor = 0.2f;
    private static readonly ResultsGrid[] ResultGrids;
    private static readonly short[,] PointTable;
    private bool headerLoaded;
    private const string SaveHeaderV2 = "TEM2SAV2b";
    private DataFile saveStream;
    private TournamentHeader header = new TournamentHeader();
    private bool[] visitedFlags = new bool[21];
    private PairRecord pairRecord = new PairRecord();
    private ulong[] hashes;
    private const float MixFactor = 0.4f;
    private static string[] labels;
    private Match2 currentMatch = new Match2();
    private int[] sideScores = new int[2];
    private int[] sideWins = new int[2];
    private float[] skillWeights = new float[43];
    private CoachRoster.CoachTournament.TacticChoice tacticChoice = new CoachRoster.CoachTournament.TacticChoice();
    private static bool[] usedFlags;
    private const float DecayFactor = 0.2f;
    private static readonly float[] AgeCurve;
    private const float MaxBonus = 10f;
    private const float MidBonus = 5f;
    private const float MinBonus = 3f;
    private static readonly float[] FormCurve;
    internal const float Tolerance = 0.15f;
    private static readonly float[] SurfaceFactors;
    private static readonly int[,] RoundPoints;
    private static readonly bool[][] RoundMasks;
    private static readonly int[] PrizeTable;
    private static readonly int[] PointsTable;
    private static readonly int[] BonusTable;
    private static readonly Match2[] MatchTemplates;
    private static readonly int[] SlotOrder;
    private static readonly bool[] IndoorFlags;
    private static readonly bool[] ClayFlags;
    private static readonly int[] LevelTable;
    /// <summary>
    /// The slot sentinels are all negative so they can never collide with a real entrant index,
    /// which is zero or more; IsHumanPlayer relies on this by treating any negative id as not
    /// human.
    /// </summary>
    internal const int NoIndex = -1;
    internal const int SlotBye = -2;
    internal const int SlotQualifier = -3;
    internal const int SlotLuckyLoser = -4;
    internal const int SlotWildcard = -5;
    internal const int SlotSpecial = -6;
    internal const int SlotEmpty = -7;
    internal const int WeekCount = 52;
    internal const int EventCount = 48;
    internal const int SeedCount = 16;
    internal const int RoundCount = 8;
    internal const int InputCount = 9;
    internal const int CalendarWeeks = 52;
    internal const int SetOptions = 3;
    internal const int MoodCount = 13;
    internal const int AdultAge = 18;
    internal const int JuniorAge = 17;
    internal const int ProAge = 18;
    internal const int PeakAge = 28;
    internal const int MinAge = 14;
    internal const int AgeStep = 4;
    internal const int PercentMax = 100;
    internal const int RankCap = 1200;
    internal const int MenPeakStart = 18;
    internal const int MenPeakEnd = 26;
    internal const int WomenPeakStart = 18;
    internal const int WomenPeakEnd = 29;
    internal const int SkillPeakStart = 18;
    internal const int SkillPeakEnd = 28;
    internal const int MenMinAge = 14;
    internal const int WomenMinAge = 14;
    internal const int MaxLevel = 100;
    internal const int SecondsPerMinute = 60;
    internal const int MaxMinutes = 120;
    internal const int MaxDuration = 600;
    internal const int MaxProgress = 100;
    internal const int SkillGroupCount = 6;
    internal const int SexCount = 2;
    internal const int SideCount = 2;
    internal const int PlayerSlots = 4;
    internal const int MaxTourPlayers = 510;
    internal const int MaxPairings = 200;
    internal const int MaxCategories = 100;
    internal const int FlagAnyMatch = 256;
    internal const int UnsetRank = 9999;
    internal const int MinRank = 1;
    internal const int MaxPlayers = 250;
    internal const int MaxProfiles = 32;
    internal const int MinYear = 1;
    internal const int DefaultMaxYear = 25;
    internal const int YearCap = 25;
    internal const int MaxCompetitors = 520;
    internal const int BracketCount = 45;
    internal const int DaysPerWeek = 7;
    internal const int MaxRoundsPerEvent = 6;
    internal const int DrawSizeMen = 128;
    internal const int DrawSizeWomen = 128;
    internal const int MinDrawRounds = 2;
    internal const int MaxQualifRounds = 4;
    internal const int MaxQualifSeeds = 4;
    internal const int MaxEntrants = 150;
    internal const int RoundsLevel1 = 9;
    internal const int RoundsLevel2 = 8;
    internal const int RoundsLevel3 = 7;
    internal const int RoundsLevel4 = 3;
    internal const int QualifRoundsLevel1 = 7;
    internal const int DrawBitsLarge = 9;
    internal const int DrawBitsMedium = 8;
    internal const int DrawBitsSmall = 8;
    internal const int DrawBitsMin = 7;
    internal const int MaxMainDraw = 128;
    internal const int MaxQualifDraw = 128;
    internal const int MaxCoaches = 4;
    internal const int NoCoach = -1;
    internal const int SurfaceCount = 6;
    internal const int MaxPrize = 40000;
    internal const int MaxTeams = 16;
    internal const int YearWeeks = 52;
    internal const int RankUnranked = -2;
    internal const int RankNone = -1;
    internal const int MaxNameLength = 22;
    internal const float FavoriteScale = 1.2f;
    internal const float StrongFavoriteScale = 1.5f;
    internal const float UpsetChance = 0.2f;
    internal static byte[,] SeedTable;
    internal static float[] LevelScales;
    internal static float[,] SurfaceSkillScales;
    internal static float[,] SurfaceSpeedScales;
    internal static float GlobalScale;
    internal static float[] WeekScales;
    internal static byte[] SurfaceIds;
    internal static string[] SurfaceNames;
    internal static string[] RoundNames;
    internal static string[] CategoryNames;
    internal static string[] MonthNames;
    internal static float[] CategoryScales;
    internal static ushort[] TopRanks;
    internal static byte[,] RoundSizes;
    internal static string[] FirstNames;
    internal static string[] LastNames;
    internal static string[] CityNames;
    internal static int[,] PointsGrid;
    internal static bool[] OptionFlags;
    internal static int MaxYear2;
    internal Player[] Players;
    internal ulong PlayerMask;
    internal Tournament[] Banks;
    internal ulong[][] YearHashes;
    internal ResultsArchive[][] Archives;
    internal CountryInfo[] Countries = ArrayFactory.bwx<CountryInfo>(FlagAnyMatch);
    internal TournamentCategory[] Categories;
    internal PlayerProfile[] Profiles = ArrayFactory.bwx<PlayerProfile>(MaxProfiles);
    /// <summary>
    /// One short per ordered pair of players, MaxPlayers by MaxPlayers, so 250 * 250 = 62,500
    /// entries are allocated up front.
    /// </summary>
    internal short[,] HeadToHead = new short[MaxPlayers, MaxPlayers];
    internal short ProfileCount;
    internal string CareerName;
    internal Schedule DefaultLocation;
    /// <summary>
    /// Only the two-element array is created here; both dictionary slots start as null until
    /// something assigns them.
    /// </summary>
    internal Dictionary<string, int>[] NameIndex = new Dictionary<string, int>[2];
    internal int EntryCount;
    internal int Year;
    internal int Week;
    /// <summary>
    /// Reads the active tour count from the roster at CurrentTour; the constructor allocates a
    /// single roster, so until Coaches is replaced CurrentTour must be 0 for this to resolve.
    /// </summary>
    internal int EntrantCount { get { return Coaches[CurrentTour].ActiveTourCount; } } // the coached players
    internal int Day;
    internal int EntrantCount2;
    internal int MatchCount;
    internal int MatchCount2;
    internal int BankCount;
    internal int CategoryCount;
    internal int CountryCount;
    internal int ProfileTotal;
    internal int QualifierCount;
    internal int SlotCapacity;
    internal int StartWeek;
    internal int EndYear;
    internal int HumanCount;
    internal int HumanIndex;
    internal int Difficulty;
    internal int Seed;
    internal int Turn;
    internal bool[] SideReady = new bool[2];
    internal bool Initialized;
    internal bool UseShuffle;
    internal bool[] PendingUpdate = new bool[2];
    internal float[] MoodValues = new float[MoodCount];
    internal float AgeFactor;
    internal float FormFactor;
    internal float FatigueFactor;
    internal float SurfaceFactor;
    internal float RankFactor;
    internal float PrizeFactor;
    internal float PointsFactor;
    internal float InjuryFactor;
    internal float MotivationFactor;
    internal float TravelFactor;
    internal float HomeFactor;
    internal float CrowdFactor;
    internal float WeatherFactor;
    internal float LuckFactor;
    internal int SelectedPlayer;
    internal int SelectedEvent;
    internal int SelectedRound;
    internal int SelectedCategory;
    internal int SelectedCountry;
    internal int SelectedWeek;
    internal int SelectedYear;
    internal int[] SideRanks = new int[2];
    internal int[] SideSeeds = new int[2];
    internal CourtEntry[] Courts = ArrayFactory.bwx<CourtEntry>(25);
    internal CourtResult[] CourtResults = ArrayFactory.bwx<CourtResult>(25);
    internal Competitor[] Competitors = ArrayFactory.bwx<Competitor>(81);
    internal float[] CompetitorScores = new float[MaxCompetitors];
    internal int[] GroundIds = new int[MaxCompetitors];
    internal int EntrantCount3;
    internal int LastSortKey;
    internal int LastSortOrder;
    internal int SortPlayer;
    internal short[] SelectedIds;
    internal short[] EntrantOrder;
    internal short SelectedCount;
    /// <summary>
    /// Sized MaxCompetitors (520); the constructor fills it with -1, and as an sbyte array it can
    /// hold -1 directly.
    /// </summary>
    internal sbyte[] SurfaceTypes = new sbyte[MaxCompetitors];
    internal float ScrollOffset;
    internal ByteBuffer[] YearStreams;
    internal int[] Titles = new int[2];
    internal int[] Finals = new int[2];
    internal int[] Semis = new int[2];
    internal int[] MatchesWon = new int[2];
    internal int[] MatchesLost = new int[2];
    internal int[] SetsWon = new int[2];
    internal int[] SetsLost = new int[2];
    internal int[] Prize = new int[2];
    internal int[,] SideTotals = new int[2, 2];
    /// <summary>
    /// The outer array has two rows, but each row is null until assigned elsewhere.
    /// </summary>
    internal Player[][] RankedPlayers = new Player[2][];
    internal TournamentCategory[][] CategoryRows = ArrayFactory.bwy<TournamentCategory>(2, 100);
    internal Tournament[][] TournamentRows = new Tournament[2][];
    internal Dictionary<string, IniFile.IniEntry>[][] ChatLogs = ArrayFactory.bwy<Dictionary<string, IniFile.IniEntry>>(2, 2);
    internal int[] InputSlots = new int[9];
    internal string TourName;
    internal DrawState State = new DrawState();
    internal bool LastQualif;
    internal int LastTrnNum;
    internal int[] SelectedIds2 = new int[BracketCount];
    internal int SelectedBank;
    internal int MatchFileId;
    internal uint Checksum;
    /// <summary>
    /// Marked volatile so that a write made on one thread is seen by reads on other threads rather
    /// than served from a cached value.
    /// </summary>
    internal volatile bool IsMenuBusy;
    internal bool IsDirty;
    internal bool CountryMatch;
    internal MatchResult[] Results = ArrayFactory.bwx<MatchResult>(52);
    internal PerformanceLog[][] PerformanceLogs = ArrayFactory.bwy<PerformanceLog>(2, 2);
    internal int ResultCount;
    internal int LogCount;
    internal int LogIndex;
    internal string[] RankingSheetNames = new string[2];
    internal string[] ConfigSectionNames = new string[2];
    internal string[] StatusTexts = new string[3];
    internal int[] PageIndices;
    internal Bracket[] ActiveBrackets = ArrayFactory.bwx<Bracket>(2);
    internal Record[][] Records = new Record[4][];
    internal SeatGroup[] SeatGroups = ArrayFactory.bwx<SeatGroup>(4);
    internal Seat[] Seats = ArrayFactory.bwx<Seat>(4);
    internal int SeatCount;
    internal int[] PlannedSlots = new int[BracketCount];
    internal string StatusText = string.Empty;
    internal int CursorX;
    internal int CursorY;
    internal int CursorPage;
    internal int[] Selection;
    internal int SelectedCoach = -1;
    internal TrainingSchedule Training = new TrainingSchedule();
    internal Calendar2 Calendar = new Calendar2();
    internal ProgressCounters Progress = new ProgressCounters();
    internal static TausRandom WorldRandom;
    /// <summary>
    /// Four dimensions of 7 by 2 by 2 by 2, so 56 shorts in total.
    /// </summary>
    internal short[,,,] Positions = new short[7, 2, 2, 2];
    internal Pairing2[][] Orderings = new Pairing2[8][];
    internal int[] SortBuffer;
    internal TournamentEntry[] Entrants;
    internal Pairing[][] Pairings = ArrayFactory.bwy<Pairing>(2, MaxPairings);
    internal PlayerSkills[] Prospects = ArrayFactory.bwx<PlayerSkills>(16);
    internal Stage[] Stages;
    internal Bracket[][] Brackets = ArrayFactory.bwy<Bracket>(BracketCount, 2);
    internal Bracket[][] QualifyingBrackets = ArrayFactory.bwy<Bracket>(BracketCount, 2);
    internal CoachRoster[] Coaches;
    internal int CurrentTour;
    internal bool IsReplay;
    internal int ReplayIndex;
    internal bool IsPaused;
    internal int CurrentIndex;
    internal bool ShowDetails;
    internal bool ShowQualif;
    /// <summary>
    /// Wins and losses are both indexed [2, 2, BracketCount], giving 2 * 2 * 45 = 180 counters
    /// each.
    /// </summary>
    internal int[,,] BracketWins = new int[2, 2, BracketCount];
    internal int[,,] BracketLosses = new int[2, 2, BracketCount];
    internal int[][] DrawOrder = new int[2][];
    internal int[][] QualifOrder = new int[2][];
    internal MenuState MenuStateHolder = new MenuState();
    internal int MenuIndex;
    internal int MenuPage;
    internal int MenuCursor;
    internal int MenuScroll;
    internal int MenuTab;
    internal int MenuFilter;
    internal int MenuSort;
    internal ScheduleState ScheduleInfo = new ScheduleState();
    internal TrainingSchedule.ScheduleEntry[] ScheduleEntries = ArrayFactory.bwx<TrainingSchedule.ScheduleEntry>(4);
    internal Match2 PendingMatch;
    internal int[] PendingSlots;
    internal int HumanSide;
    internal float Timer;
    internal float Delay;
    internal float FadeIn;
    internal float FadeOut;
    internal float FadeTime;
    internal MatchStats MatchSummary = new MatchStats();
    internal float[] StatBuffer = new float[42];
    private static readonly string[] StatNames;
    private static readonly uint[] StatMasks;
    private static readonly ulong[] StatBits;
    private TournamentEntry[] entryBuffer;
    private Player[] playerBuffer;
    private short[] idBuffer;
    private int bufferCount;
    private int bufferIndex;
    private int[] tempRanks;
    private int[] tempOrder;
    internal const float PercentFactor = 100f;
    internal const float SkillNoiseThreshold = 0.25f;
    internal static int DebugLevel;
    internal static int DebugPlayer;
    private static bool[] debugFlags;
    internal static string SavePath;
    internal static byte[] SaveData;
    internal const int MaxHistory = 25;
    private static readonly string[] RankLabels;
    private static readonly string[] RoundLabels;
    private static string[] skillLabels;
    private static readonly float[] AgeBonus;
    private static readonly float[] AgeMalus;
    private static readonly float[] AgeSpeed;
    private static int[] ageCounts;
    private static readonly float[] LevelWeights;
    private static readonly float LevelBase;
    private static int[] rankHistogram;
    private static int[] levelHistogram;
    private static int[] ageHistogram;
    private static int[] countryHistogram;
    private static bool histogramReady;
    private CoachRoster.CoachTournament coachTournament;
    private static readonly float[] ServeWeights;
    private static readonly float[] ReturnWeights;
    private static readonly float[] BaselineWeights;
    private static readonly float[] VolleyWeights;
    private static readonly float[] PhysicalWeights;
    private static readonly float[] MentalWeights;
    private static readonly float[] SpecialWeights;
    internal static SkillRange[] ServeRanges;
    internal static SkillRange[] ReturnRanges;
    internal static SkillRange[] BaselineRanges;
    internal static SkillRange[] VolleyRanges;
    internal static SkillCurve[] SkillCurves;
    private float[,] duelScores = new float[2, 2];
    private float[] attackScores = new float[2];
    private float[] defenseScores = new float[2];
    private float[] formScores = new float[2];
    private float[,] duelWeights = new float[2, 2];
    private int[] duelWins = new int[2];
    internal const int ReportBase = 100;
    internal const int ReportExtended = 106;
    private TacticState[] tactics = ArrayFactory.bwx<TacticState>(2);
    private int[] tacticIndices = new int[2];
    private static readonly float[] TacticWeights;
    private static readonly float[] TacticRisks;
    private static readonly float[] TacticGains;
    private static readonly string[] TacticNames;
    private static TacticState[] defaultTactics;
    private const float MaxRating = 3000f;
    private const float RatingStep = 100f;
    private static readonly int[] RatingBands;
    private static readonly int[] RatingSteps;
    private static float[] ratingScales;
    private bool[] inputUsed = new bool[9];
    private static int[] eventOrder;
    private static string[][] eventTexts;
    private static readonly int[] pointTotals;
    private static readonly float[] MenuArgs;
    private static readonly string[] MenuPaths;
    private const int MenuColumns = 4;
    private bool[] sideConfirmed = new bool[2];
    private const int MenuRows = 25;
    private static bool menuInitialized;
    private static readonly string[] MenuLabels;
    private const float MaxStageValue = 3f;
    internal static bool[] StageFlags;
    private static readonly float[] StageWeights;
    private static readonly string[] StageNames;
    private static readonly string[] StageTexts;
    private int[][] stageWins = ArrayFactory.bwy<int>(4, 2);
    private int[][] stageLosses = ArrayFactory.bwy<int>(4, 2);
    private static int[] templateIndices;
    private static float[] templateScales;
    public static SkillTemplate[] Templates;
    private static readonly bool[] TemplateFlags;
    private static readonly int[] TemplateLevels;
    private static sbyte[] templateOffsets;
    private static readonly int[] TierPoints;
    private static readonly int[] TierPrize;
    private static readonly int[] TierSizes;
    private static readonly int[,] TierRounds;
    private static readonly bool[] TierIndoor;
    private static readonly bool[] TierMandatory;
    private static readonly int[] TierQualif;
    private static readonly MatchResult EmptyResult;
    private static int[] resultOrder;
    private static string[] resultLabels;
    private static readonly float[] ResultWeights;
    /// <summary>
    /// Six title keys. The last two entries are the same key, so index 4 and index 5 produce the
    /// same title.
    /// </summary>
    private string[] CareerTitles = new string[] { "CareerIncredible", "CareerMaster", "CareerPro", "CareerJunior", "CareerClub", "CareerClub" };
    private static readonly long[,] PrizeMoney;
    private static readonly int[] PrizeRounds;
    private static readonly int[] PrizeCategories;
    private static readonly long[,] PrizeMoneyWomen;
    private const float ScoreBig = 5f;
    private const float ScoreMid = 3f;
    private const float ScoreSmall = 1.5f;
    private const float ScoreTiny = 1.2f;
    private const float PenaltyBig = -2f;
    private const float PenaltyMid = -1.33f;
    private const float PenaltyLarge = -2.5f;
    private const float PenaltyMax = -3f;
    /// <summary>
    /// Two rows of 43 weights each, the same width as skillWeights. Row 0 ends in -1 and row 1 ends
    /// in +1. PenaltyMid contributes -1.33 wherever it appears in row 1.
    /// </summary>
    private float[,] ProfileWeights = new float[,]
    {
        { 4.5f, 3f, -1.1f, 4.5f, 3f, -1.1f, 0.55f, 1.05f, 0.7f, 1f, -1.2f, -1.2f, 1.5f, 1.5f, -3f, -3f, -3f, -3f, 3f, -1.1f, 5f, -1.1f, -1.1f, 3f, 3f, 3f, 1.5f, 0f, -1.1f, 0f, 3f, 3f, 0f, 1.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f },
        { -2f, PenaltyMid, 1.2f, -2f, PenaltyMid, 1.2f, 1.2f, 0.95f, 1.15f, 1.1f, 1.5f, 3f, -1.1f, 0f, 3f, 3f, 3f, 3f, -2f, 1.5f, PenaltyMid, 0f, 1.5f, PenaltyMid, 0f, 0f, 1.5f, 1.2f, 3f, 1.5f, 0f, 0f, 1.5f, 3f, 1.5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f }
    };
    private static readonly int[] LevelMins;
    private static readonly int[] LevelMaxs;
    private static readonly int[] LevelSteps;
    private static readonly float[] LevelFactors;
    private static readonly bool[] LevelFlags;

    /// <summary>
    /// The constructor sizes the per-year arrays from a setting, allocates two stages and one coach
    /// roster, and sets the initial modes and ids. It also names the two ranking sheets and the two
    /// config sections by index 0 and 1, and switches on four entries of the shared
    /// Player.DefaultVisible table.
    /// </summary>
    internal Draw2()
    {
        // MaxYear2 is static, so each construction overwrites it for all instances. Mathf.Max
        // keeps it at 25 or above: a setting of 10 yields 25, and a setting of 40 yields 40.
        MaxYear2 = Mathf.Max(25, Helpers.Settings.GetInt("WT_Static", "MaxYear", 25, true));
        // YearHashes and Archives get two rows of MaxYear2 entries each, and YearStreams gets
        // MaxYear2 entries, so all three grow together with the setting.
        YearHashes = ArrayFactory.bwy<ulong>(2, MaxYear2);
        Archives = ArrayFactory.bwy<ResultsArchive>(2, MaxYear2);
        YearStreams = new ByteBuffer[MaxYear2];
        Stages = ArrayFactory.bwx<Stage>(2);
        Coaches = ArrayFactory.bwx<CoachRoster>(1);
        coachTournament = new CoachRoster.CoachTournament();
        State.Mode = DrawMode.Normal;
        MenuStateHolder.Mode = 0;
        // -1 marks both "no bank selected" and "no match file id yet"; ReadMatchData only compares
        // ids once MatchFileId is no longer -1.
        SelectedBank = -1;
        MatchFileId = -1;
        RankingSheetNames[0] = "RankingATP";
        RankingSheetNames[1] = "RankingWTA";
        ConfigSectionNames[0] = "WT_ATP";
        ConfigSectionNames[1] = "WT_WTA";
        // Player.DefaultVisible is shared static state; every Draw2 construction sets the same
        // four indexes (0, 3, 6, 19) to true and leaves the other entries as they are.
        Player.DefaultVisible[0] = true;
        Player.DefaultVisible[3] = true;
        Player.DefaultVisible[6] = true;
        Player.DefaultVisible[19] = true;
        // The sbyte cast is needed because -1 is an int literal and the array element type is
        // sbyte.
        ArrayFactory.Fill<sbyte>(SurfaceTypes, (sbyte)(-1), -1);
    }

    /// <summary>
    /// Writes the current court state to a ".match" file under the profile path, inside a "WTA"
    /// subfolder when m_WTA is set. Because SaveMatch(DataFile) returns true whenever it completes,
    /// a false result here means the file could not be created.
    /// </summary>
    internal bool SaveMatch(string fileName = "LastLoaded.match")
    {
        string folder = m_WTA ? "WTA" : null;
        string path = CGameSys.BuildProfilePath(fileName, folder);
        // Appends ".match" when the name lacks it, so "LastLoaded" and "LastLoaded.match" resolve
        // to the same file.
        path = DataFile.EnsureExtension(path, ".match");
        DataFile file = DataFile.OpenForWrite(path);
        if (file == null)
        {
            Debug.LogFormat("Warning: can't create match file '{0}'\n", path);
            return false;
        }
        bool saved = SaveMatch(file);
        file.Close();
        return saved;
    }

    /// <summary>
    /// Mirror of SaveMatch(string): it builds the same path and then delegates to ReadMatchData. A
    /// missing file returns false without logging, unlike a failed save, which logs a warning.
    /// </summary>
    internal bool LoadMatchFromFile(string fileName = "LastLoaded.match", bool checkId = true)
    {
        string folder = m_WTA ? "WTA" : null;
        string path = CGameSys.BuildProfilePath(fileName, folder);
        path = DataFile.EnsureExtension(path, ".match");
        DataFile file = DataFile.OpenFile(path, System.IO.FileAccess.Read, true);
        if (file == null)
        {
            return false;
        }
        bool loaded = ReadMatchData(file, path, checkId);
        file.Close();
        return loaded;
    }

    /// <summary>
    /// Serializes the match in a strict field order that ReadMatchData must follow exactly. Any
    /// field added, removed or reordered here needs the same change in the reader, plus a new
    /// version byte if older files are to stay readable.
    /// </summary>
    internal bool SaveMatch(DataFile file)
    {
        CourtScene court = CGameTe.MainGame;
        file.WriteString(MatchHeader);
        // The version byte is 2. The reader reads SecondLearnScale only when the version is at
        // least 1, and uses the stored pool size with cursor-limited records only when it is at
        // least 2.
        file.WriteByte((byte)2);
        // The file id is stored so that a reader called with checkId can skip a file that belongs
        // to a different match.
        file.WriteInt(MatchFileId);
        for (int i = 0; i < court.CourtSlotTable.Length; i++)
        {
            for (int j = 0; j < court.CourtSlotTable[i].Length; j++)
            {
                court.CourtSlotTable[i][j].Save(file);
            }
        }
        for (int i = 0; i < court.AverageStats.Length; i++)
        {
            court.AverageStats[i].Save(file);
        }
        for (int i = 0; i < court.BaselineStats.Length; i++)
        {
            court.BaselineStats[i].Save(file);
        }
        file.WriteJaggedInts(court.GameScores);
        file.WriteJaggedInts(court.PointScores);
        file.WriteIntArray(court.GameScores2);
        file.WriteIntArray(court.Ladder);
        for (int i = 0; i < court.CourtSlotGrid.Length; i++)
        {
            for (int j = 0; j < court.CourtSlotGrid[i].Length; j++)
            {
                court.CourtSlotGrid[i][j].Save(file);
            }
        }
        file.WriteIntArray(court.RallyLog);
        file.WriteIntArray(court.ErrorCounts);
        // Scalar values are written as longs, and the reader casts each long back to Scalar.
        file.WriteLong((long)CGameTe.GameClock);
        file.WriteInt(court.LastActionIndex);
        file.WriteInt(court.LastGameIndex);
        // Enum-like values go through int into sbyte, so they must lie within -128 to 127 to
        // survive the round trip.
        file.WriteSByte((sbyte)(int)court.Ball.Side);
        file.WriteInt(court.ActiveServes);
        file.WriteInt(court.LeftSide);
        file.WriteInt(court.ReceiverSlot);
        file.WriteInt(court.SavedReceiver);
        file.WriteInt(court.ReturnScore);
        file.WriteInt(court.BallBoyCount);
        file.WriteSByte((sbyte)(int)court.Camera);
        // The loop is fixed at four court players whether the match uses two or four, so every
        // file carries four player blocks.
        for (int i = 0; i < 4; i++)
        {
            AiController player = court.Players[i];
            file.WriteInt(player.Profile.Dist[0]);
            file.WriteInt(player.Profile.Ace[0]);
            for (int j = 0; j < 7; j++)
            {
                file.WriteInt(player.Profile.ShotCounts[j][0]);
                file.WriteInt(player.Profile.ShotCounts[j][2]);
                file.WriteInt(player.Profile.ShotCounts[j][4]);
            }
            file.WriteLong((long)player.Fatigue);
            file.WriteLong((long)player.Boost);
            file.WriteLong((long)player.MaxFatigue);
            file.WriteLong((long)player.Recovery);
            file.WriteIntArray(player.PoolCursors);
            // Only Pool[0].Length is written. The reader uses this one value as the record cap for
            // every pool.
            file.WriteShort((short)player.Pool[0].Length);
            for (int pool = 0; pool < player.Pool.Length; pool++)
            {
                // Only the filled part of each pool is written. For example, a cursor of 12 in a
                // 250-slot pool writes 12 records, and a cursor of 300 writes 250.
                int count = Mathf.Min(player.PoolCursors[pool], player.Pool[pool].Length);
                for (int j = 0; j < count; j++)
                {
                    player.Pool[pool][j].Save(file);
                }
            }
            file.WriteShort((short)player.ShotIndex);
            file.WriteLong((long)player.Energy);
            for (int j = 0; j < 42; j++)
            {
                file.WriteLong((long)player.Stats[j]);
            }
            for (int j = 0; j < 10; j++)
            {
                file.WriteShort((short)player.Limits[j]);
            }
            file.WriteLong((long)player.Pressure);
            file.WriteLong((long)player.Momentum);
            file.WriteLong((long)player.Focus);
            file.WriteSByte((sbyte)(int)player.Mood);
            file.WriteSByte(player.Ready.Sign);
            file.WriteLong((long)player.SecondLearnScale);
        }
        file.WriteInt(court.NbSet);
        file.WriteInt(court.ElapsedTime);
        // GiveUpTeam is stored plus one, so "no team" (-1) becomes 0 and fits in an sbyte; the
        // reader subtracts one again.
        file.WriteSByte((sbyte)(court.GiveUpTeam + 1));
        file.WriteSByte((sbyte)court.kq);
        file.WriteUInt(court.BallController.Seed);
        file.WriteFloat(court.BallController.Alpha);
        file.WriteInt((int)court.PendingStatus);
        for (int i = 0; i < 2; i++)
        {
            file.WriteSByte((sbyte)court.ScoreCounts[i]);
        }
        file.WriteInt(court.Flags);
        file.WriteInt(court.DeuceCount);
        file.WriteInt(court.FaultCount);
        return true;
    }

    /// <summary>
    /// Restores the court from a match file that SaveMatch(DataFile) wrote. Returns false on a
    /// wrong header or on any exception during reading, and returns true both after a full load and
    /// when checkId finds the file belongs to another match id.
    /// </summary>
    internal bool ReadMatchData(DataFile file, string path, bool checkId)
    {
        CourtScene court = CGameTe.MainGame;
        string fileHeader = file.ReadString();
        int version = file.ReadByte();
        // These two fields are reset before the header check, so even a rejected file leaves
        // GiveUpTeam at -1 and kq at MatchPhase.we.
        court.GiveUpTeam = -1;
        court.kq = global::MatchPhase.we;
        if (fileHeader == MatchHeader)
        {
            int id = file.ReadInt();
            // The first checked load records the id. A later load whose id differs returns true
            // without reading anything else, so the caller sees success while the court keeps its
            // current state.
            if (checkId)
            {
                if (MatchFileId != -1 && id != MatchFileId)
                {
                    return true;
                }
                MatchFileId = id;
            }
        }
        else
        {
            Debug.LogFormat("Warning: can't open match file '{0}'; Header doesn't match\n", path);
            return false;
        }
        // Fields are assigned as they are read, so an exception partway through leaves the court
        // partly overwritten. The catch logs the error and returns false.
        try
        {
            for (int i = 0; i < court.CourtSlotTable.Length; i++)
            {
                for (int j = 0; j < court.CourtSlotTable[i].Length; j++)
                {
                    court.CourtSlotTable[i][j].Load(file);
                }
            }
            for (int i = 0; i < court.AverageStats.Length; i++)
            {
                court.AverageStats[i].Load(file);
            }
            for (int i = 0; i < court.BaselineStats.Length; i++)
            {
                court.BaselineStats[i].Load(file);
            }
            file.ReadJaggedInts(court.GameScores);
            file.ReadJaggedInts(court.PointScores);
            file.ReadIntArrayInto(court.GameScores2);
            file.ReadIntArrayInto(court.Ladder);
            for (int i = 0; i < court.CourtSlotGrid.Length; i++)
            {
                for (int j = 0; j < court.CourtSlotGrid[i].Length; j++)
                {
                    court.CourtSlotGrid[i][j].Load(file);
                }
            }
            file.ReadIntArrayInto(court.RallyLog);
            file.ReadIntArrayInto(court.ErrorCounts);
            CGameTe.GameClock = (Scalar)file.ReadLong();
            court.LastActionIndex = file.ReadInt();
            court.LastGameIndex = file.ReadInt();
            court.Ball.Side.Set(file.ReadSByte());
            court.ActiveServes = file.ReadInt();
            court.LeftSide = file.ReadInt();
            court.ReceiverSlot = file.ReadInt();
            court.SavedReceiver = file.ReadInt();
            court.ReturnScore = file.ReadInt();
            court.BallBoyCount = file.ReadInt();
            court.Camera.Set(file.ReadSByte());
            // After BallBoyCount is known, every GameScores row beyond it goes through
            // ArrayFactory.bxh. For example, BallBoyCount 1 with five rows touches rows 2, 3 and
            // 4, while rows 0 to 1 keep the loaded values that FinishMatch reads.
            for (int i = court.BallBoyCount + 1; i < court.GameScores.Length; i++)
            {
                ArrayFactory.bxh<int>(court.GameScores[i]);
            }
            // LeftSide must differ from ReceiverSlot. On a clash LeftSide moves to the next of
            // four slots, wrapping with & 3, so 3 becomes 0 and 1 becomes 2.
            if (court.LeftSide == court.ReceiverSlot)
            {
                court.LeftSide = (court.LeftSide + 1) & 3;
            }
            // A ball side of 0 is not kept; it is forced to 1.
            if ((int)court.Ball.Side == 0)
            {
                court.Ball.Side.Set(1);
            }
            for (int i = 0; i < 4; i++)
            {
                AiController player = court.Players[i];
                player.Profile.Dist[0] = file.ReadInt();
                player.Profile.Ace[0] = file.ReadInt();
                for (int j = 0; j < 7; j++)
                {
                    player.Profile.ShotCounts[j][0] = file.ReadInt();
                    player.Profile.ShotCounts[j][2] = file.ReadInt();
                    player.Profile.ShotCounts[j][4] = file.ReadInt();
                }
                player.Fatigue = (Scalar)file.ReadLong();
                player.Boost = (Scalar)file.ReadLong();
                player.MaxFatigue = (Scalar)file.ReadLong();
                player.Recovery = (Scalar)file.ReadLong();
                file.ReadIntArrayInto(player.PoolCursors);
                // Version 2 files store the pool size. Older files are read as exactly MaxPlayers
                // (250) records per pool.
                int poolSize = version >= 2 ? file.ReadShort() : MaxPlayers;
                if (version >= 2)
                {
                    for (int pool = 0; pool < player.Pool.Length; pool++)
                    {
                        // Mirrors the writer by loading the smaller of the pool cursor and the
                        // stored size. This keeps the reader aligned with the bytes actually
                        // written.
                        int count = Mathf.Min(player.PoolCursors[pool], poolSize);
                        for (int j = 0; j < count; j++)
                        {
                            player.Pool[pool][j].Load(file);
                        }
                    }
                }
                else
                {
                    // The pre-version-2 layout interleaves pools by record: record k of each pool
                    // in turn, then record k + 1. Here pool equals j, because j is always below
                    // Pool.Length.
                    for (int k = 0; k < poolSize; k++)
                    {
                        for (int j = 0; j < player.Pool.Length; j++)
                        {
                            int pool = j % player.Pool.Length;
                            player.Pool[pool][k].Load(file);
                        }
                    }
                }
                player.ShotIndex = file.ReadShort();
                player.Energy = (Scalar)file.ReadLong();
                for (int j = 0; j < 42; j++)
                {
                    player.Stats[j] = (Scalar)file.ReadLong();
                }
                for (int j = 0; j < 10; j++)
                {
                    player.Limits[j] = file.ReadShort();
                }
                player.Pressure = (Scalar)file.ReadLong();
                player.Momentum = (Scalar)file.ReadLong();
                player.Focus = (Scalar)file.ReadLong();
                player.Mood = (PlayerMood)file.ReadSByte();
                player.Ready.Set(file.ReadSByte());
                // Version 0 files have no SecondLearnScale, so the player keeps whatever value it
                // already had.
                if (version >= 1)
                {
                    player.SecondLearnScale = (Scalar)file.ReadLong();
                }
            }
            court.NbSet = file.ReadInt();
            court.ElapsedTime = file.ReadInt();
            // Undoes the + 1 applied on save, turning a stored 0 back into -1.
            court.GiveUpTeam = file.ReadSByte() - 1;
            court.kq = (global::MatchPhase)file.ReadSByte();
            court.BallController.Seed = file.ReadUInt();
            court.BallController.Alpha = file.ReadFloat();
            court.PendingStatus = (ServeFlag)file.ReadInt();
            for (int i = 0; i < 2; i++)
            {
                court.ScoreCounts[i] = file.ReadSByte();
            }
            court.Flags = file.ReadInt();
            court.DeuceCount = file.ReadInt();
            court.FaultCount = file.ReadInt();
            return true;
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Couldn't read match file '{0}' (error = {1})", path, e);
            return false;
        }
    }

    /// <summary>
    /// Sets up the court for one match of a bracket: orders the two sides (swapping them when swap
    /// is true), autosaves outside practice, decides the number of sets and may resume a saved
    /// match. It then places two or four players with remapped input slots and records an attrition
    /// value derived from how deep the event has gone.
    /// </summary>
    internal void PrepareMatch(int bracketIndex, Match2 match, int type, bool swap, string setKey)
    {
        Bracket bracket = Brackets[bracketIndex][type];
        Tournament tournament = SelectEvent(bracket.BnkNum);
        TournamentCategory category = Categories[(int)tournament.Category];
        CourtScene court = CGameTe.MainGame;
        int[] players = new int[] { match.Player[swap ? 1 : 0], match.Player[swap ? 0 : 1] };
        TournamentEntry entry0 = GetEntrant(players[0]);
        TournamentEntry entry1 = GetEntrant(players[1]);
        court.kq = global::MatchPhase.Starting;
        TourScreen = ScreenState.InMatch;
        court.DarkMode = Helpers.Settings.GetBool(TourName, "WhiteOutfit", false);
        // An autosave happens only outside practice and only when the Autosave setting is 2 or
        // more (the default is 3). The old current save is deleted first, then written again.
        if (CurrentPhase != MatchPhase.Practice && Helpers.Settings.GetInt("Game", "Autosave", 3, true) >= 2)
        {
            DataFile.DeleteFile(CGameSys.BuildProfilePath("WT_Current.Sav", (string)null));
            Save("WT_Current.Sav", SaveSlot.Current);
        }
        // The requested set count is clamped to 1 to 3. For example, a stored 5 gives 3 and a
        // stored 0 gives 1.
        int sets = Mathf.Clamp(Helpers.Settings.GetInt("WT_Sav", setKey, 1, true), 1, 3);
        Helpers.Settings.SetString("WT_Intern", "SetEntry", setKey);
        // Type 1 brackets cap sets from the category: rounds above 1 use NbDoubleSet and round 1
        // uses NbDoubleSetFinal. When the cap applies, SetEntry is overwritten with -1. For
        // example, a request of 3 with NbDoubleSet 2 yields 2 sets and SetEntry -1.
        if (type == 1)
        {
            int maxSets = bracket.Round > 1 ? category.NbDoubleSet : category.NbDoubleSetFinal;
            if (sets > maxSets)
            {
                sets = maxSets;
                Helpers.Settings.SetDouble("WT_Intern", "SetEntry", -1d);
            }
        }
        // NbSet is cleared so that it is nonzero only if a resumed match file restores it. The
        // value stored below then prefers the resumed count over the newly chosen one.
        court.NbSet = 0;
        if (Helpers.Settings.GetBool("WT_Sav", "InMatch", false))
        {
            LoadMatchFromFile("LastLoaded.match", true);
        }
        Helpers.Settings.SetDouble(TourName, "NbSet", (double)(court.NbSet != 0 ? court.NbSet : sets));
        // PlayerInputMap is pointed at ReserveSlots, and ReserveSlots starts as the identity 0 to
        // 8 before humans are remapped.
        CGameTe.PlayerInputMap = CGameTe.ReserveSlots;
        int[] previousSlots = new int[9];
        int[] targetSlots = new int[9];
        int moved = 0;
        for (int i = 0; i < 9; i++)
        {
            CGameTe.ReserveSlots[i] = i;
        }
        // Places 2 + type * 2 players: two for type 0 and four for type 1.
        for (int i = 0; i < 2 + type * 2; i++)
        {
            int id;
            if (type == 1)
            {
                // Each side's pair is its player plus that entrant's first partner. If the partner
                // is human, the pair is swapped so that a human comes first, and between two
                // humans the lower id comes first.
                int[] pair = new int[] { players[i & 1], (i & 1) != 0 ? entry1.Partner[0] : entry0.Partner[0] };
                if (IsHumanPlayer(pair[1]))
                {
                    if (!IsHumanPlayer(pair[0]) || pair[0] > pair[1])
                    {
                        Helpers.Swap<int>(ref pair[0], ref pair[1]);
                    }
                }
                // i >> 1 picks first or second in the pair and i & 1 picks the side. So slot 0 is
                // side 0 first, slot 1 is side 1 first, slot 2 is side 0 second, and slot 3 is
                // side 1 second.
                id = pair[i >> 1];
            }
            else
            {
                id = players[i];
            }
            SetCourtPlayer(i, id);
            // A human player whose entrant Mode differs from its court slot takes that Mode as its
            // input slot. The displaced value is remembered for the pass below.
            if (IsHumanPlayer(id) && CGameTe.ReserveSlots[i] != GetEntrant(id).Mode)
            {
                targetSlots[moved] = GetEntrant(id).Mode;
                previousSlots[moved++] = CGameTe.ReserveSlots[i];
                CGameTe.ReserveSlots[i] = GetEntrant(id).Mode;
            }
        }
        // The second pass writes each displaced value into the slot that was taken, turning each
        // change into a swap. For example, a human in slot 0 with Mode 2 leaves ReserveSlots[0] =
        // 2 and ReserveSlots[2] = 0.
        for (int i = 0; i < moved; i++)
        {
            CGameTe.ReserveSlots[targetSlots[i]] = previousSlots[i];
        }
        int roundsPlayed;
        // For Winner2 categories, names and tags come from each player's country, and depth is
        // taken from the calendar day of the week minus 5.
        if (category.Kind == CategoryKind.Winner2)
        {
            CountryMatch = true;
            for (int i = 0; i < 2; i++)
            {
                CountryInfo country = Countries[(int)GetPlayer(players[i]).Country];
                court.PlayerNames[i] = country.Notes;
                court.PlayerTags[i] = country.Code;
            }
            roundsPlayed = Calendar.DayOfWeek - 5;
        }
        else
        {
            // Otherwise depth is the number of rounds already left behind in this bracket.
            // Main-draw brackets also add the qualifying rounds for this type.
            roundsPlayed = bracket.NbRound - bracket.Round;
            if (!bracket.Qualif)
            {
                roundsPlayed += category.Qualif[type].NbRound;
            }
            int other = 0;
            // Looks for a bracket of the other type in the same bank. If one exists, the deeper of
            // the two depths is used.
            for (; other < BracketCount; other++)
            {
                if (Brackets[other][type ^ 1].BnkNum == bracket.BnkNum)
                {
                    break;
                }
            }
            if (other < BracketCount)
            {
                Bracket otherBracket = Brackets[other][type ^ 1];
                Tournament otherTournament = SelectEvent(otherBracket.BnkNum);
                TournamentCategory otherCategory = Categories[(int)otherTournament.Category];
                int otherRounds = otherBracket.NbRound - otherBracket.Round;
                if (!otherBracket.Qualif)
                {
                    otherRounds += otherCategory.Qualif[type ^ 1].NbRound;
                }
                if (roundsPlayed < otherRounds)
                {
                    roundsPlayed = otherRounds;
                }
            }
            CountryMatch = false;
        }
        // Depth is scaled by 7 and capped at 1. For example, 3 rounds gives about 0.43, and 7 or
        // more gives 1.
        float attrition = Mathf.Min(roundsPlayed / 7f, 1f);
        Helpers.Settings.SetDouble(TourName, "Attrition", (double)attrition);
        // Retired is cleared here because FinishMatch reads it to decide whether the match ended
        // by retirement.
        Helpers.Settings.SetDouble("Intern", "Retired", 0d);
        Helpers.Settings.SetDouble(TourName, "NoCorridor", 0d);
    }

    /// <summary>
    /// Copies the finished match from the court into the caller's arrays and the Match2, ordered by
    /// first and second. A retirement in practice instead returns to the menu and returns false
    /// without copying any scores.
    /// </summary>
    internal bool FinishMatch(int bracketIndex, Match2 match, int type, int[] games, int[] points, int first, int second)
    {
        match.Retired = Helpers.Settings.GetBool("Intern", "Retired", false);
        Helpers.Settings.SetDouble("Intern", "Played", 0d);
        Progress.HumanPlayed = true;
        if (match.Retired && CurrentPhase == MatchPhase.Practice)
        {
            TourScreen = ScreenState.Menu;
            match.Retired = false;
            CurrentPhase = MatchPhase.None;
            return false;
        }
        CourtScene court = CGameTe.MainGame;
        // Ladder[0] and Ladder[1] hold the court's two sides, and they are written to the first
        // and second positions the caller passes in.
        games[first] = court.Ladder[0];
        games[second] = court.Ladder[1];
        points[first] = court.CourtSlotGrid[5][0].Counters[19].cly();
        points[second] = court.CourtSlotGrid[5][1].Counters[19].cly();
        // Sets run from 0 to BallBoyCount inclusive, so BallBoyCount 2 copies three sets. The
        // third column takes side 0's PointScores entry unless it is -1, in which case it takes
        // side 1's.
        for (int set = 0; set <= court.BallBoyCount; set++)
        {
            match.Score[set][first] = (sbyte)court.GameScores[set][0];
            match.Score[set][second] = (sbyte)court.GameScores[set][1];
            match.Score[set][2] = (sbyte)(court.PointScores[set][0] != -1 ? court.PointScores[set][0] : court.PointScores[set][1]);
        }
        // All four court players save their skills back to the tour, even when only two were
        // placed.
        for (int i = 0; i < 4; i++)
        {
            court.Players[i].SaveSkillsToTour();
        }
        return true;
    }

    /// <summary>
    /// Negative ids, which include every slot sentinel, are never human. Any other id is looked up
    /// through GetEntrant.
    /// </summary>
    internal bool IsHumanPlayer(int id)
    {
        if (id < 0)
        {
            return false;
        }
        return GetEntrant(id).Human;
    }

    internal bool IsHumanInTour(Player player)
    {
        return GetEntrant(player.TourNum).Human;
    }

    /// <summary>
    /// True only when the player's entrant is human and its Mode is 0.
    /// </summary>
    internal bool IsUnretiredHumanInTour(Player player)
    {
        return IsHumanInTour(player) && GetEntrant(player.TourNum).Mode == 0;
    }

    /// <summary>
    /// Alternate tours start from MatchCount2, and every other tour type starts from MatchCount.
    /// </summary>
    internal int GetStartingSlot(TourType type)
    {
        return type == TourType.Alternate ? MatchCount2 : MatchCount;
    }
}
