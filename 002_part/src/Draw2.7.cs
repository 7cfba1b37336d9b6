using System;
using System.Collections.Generic;
using UnityEngine;

// -------- Career core: enums, data records, tour data, career files, week driver ----------

internal partial class Draw2
{
	/// <summary>
	/// The career dialogs OpenRaceMenu opens; the value indexes MenuPaths. OtherQualification,
	/// QualifyOther and QualifyOtherEnd must stay 15, 16 and 17: the dialog reads kind - 15.
	/// </summary>
	internal enum ChangeKind
	{
		Reset2, TrainingRound, TournamentResult, QualifyStart, QualifyEnd, CompetitionEntry, CompetitionStart,
		ProposeWildcard, CategoryEntry, CategoryStart, CategoryChange, CategoryPayout, CategoryReview,
		CategoryPlacement, CategoryFinish, OtherQualification, QualifyOther, QualifyOtherEnd, OtherQualifyNote,
		LocationChange, CompetitionPenalty, WorldTourStart, PrizeReport, RoundMark, TravelPlan, TrainingReport,
		InjuryReport, TrnWildcard, RoundStart, RoundEnd, StageSetup, SetTimer, ForcedEntry, PerformanceReport,
		YearReport, GoalCheck, ResultMark, PendingStart, PendingWait, PendingResult, TrialSave, SaveSnapshot,
		TimeSet, StageFlag
	}

	/// <summary>
	/// Why a career file is written: the current save, a trial slot, or the autosave when quitting
	/// from a tour match (bjw) or from elsewhere (hs).
	/// </summary>
	internal enum SaveSlot : byte
	{
		Current,
		Trial,
		bjw,
		hs
	}

	/// <summary>Country lookup key of FindIndex: the display name (Notes) or the code ("Fr").</summary>
	internal enum SortOrder
	{
		ByName,
		ByCode,
		bwu = ByCode
	}

	/// <summary>The kind of a tournament category, read by name from the category file.</summary>
	internal enum CategoryKind : sbyte
	{
		Normal,
		Flat,
		Runner,
		Winner2,
		Team,
		Finals
	}

	/// <summary>
	/// A category's ranking tier: 0 (Mandatory) is the top tier, higher values lower ones; Off (-1)
	/// matches no tier.
	/// </summary>
	internal enum RankLimit : sbyte
	{
		Off = -1,
		Mandatory = 0
	}

	/// <summary>The three entry lists of an event, in the order the weekly builder fills them.</summary>
	internal enum SlotKind
	{
		Entry,
		Qualif,
		MainDraw
	}

	/// <summary>The answer to an entry offer (qualifying, wildcard).</summary>
	internal enum MatchOutcome
	{
		None,
		Accepted,
		Refused
	}

	/// <summary>What a weekly event log entry records (AddEvent).</summary>
	internal enum EventKind
	{
		Training,
		Rest,
		Match
	}

	/// <summary>Which computer matches the match view lists.</summary>
	internal enum ListKind
	{
		None,
		All,
		Bracket,
		Toggle
	}

	/// <summary>Draw sizes are plain shorts; None is the size of a draw that is not held.</summary>
	internal static class DrawKind
	{
		internal const short None = 0;
	}

	/// <summary>A player's standing in his country's team league.</summary>
	internal enum LeagueStatus
	{
		NoLeague,
		Primary,
		Secondary,
		Leader
	}

	/// <summary>How a career file may be used: a normal game, or read-only (trial, finished).</summary>
	internal enum GameModeKind : sbyte
	{
		Normal,
		ReadOnly
	}

	/// <summary>Where the tour stands: out of the tour, in its menus, in a tour match.</summary>
	internal enum ScreenState
	{
		None,
		Menu,
		Tour,
		InMatch,
		bwe = Menu,
		bwf = Tour
	}

	/// <summary>The menu screen a new career starts on.</summary>
	internal enum MenuScreen
	{
		NewGame,
		CharSheet
	}

	internal partial class Match2
	{
		/// <summary>Three bits, packed with Winner and Bracket in the compact form.</summary>
		[Flags]
		internal enum MatchFlags : byte
		{
			Host = 1,
			Retired = 2,
			Walkover = 4
		}

		internal MatchFlags Flags;
	}

	internal partial class Bracket
	{
		[Flags]
		internal enum BankFlags : byte
		{
			Competition = 1,
			Qualif = 2
		}

		internal BankFlags Flags;
	}

	internal partial class CompetSlot
	{
		/// <summary>The slot's flag byte; each value is one bit.</summary>
		[Flags]
		internal enum Outcome : byte
		{
			Playing = 1,
			Qualified = 2,
			Wildcard = 4,
			RealWin = 8,
			EnteredTournament = 16,
			DisplayFlag = 32,
			CareerArchived = 64
		}

		internal Outcome Flags;
	}

	internal partial class Stage
	{
		/// <summary>A team's role in a team stage.</summary>
		internal enum TeamRole : sbyte
		{
			Guest,
			Host
		}

		internal TeamRole[] Roles;
	}

	internal partial class TournamentHeader
	{
		internal GameModeKind GameMode;
	}

	/// <summary>
	/// The data half of a tournament, read from the tour file (section "Tournament.N"). Per-format
	/// arrays are indexed by compet (0 singles, 1 doubles).
	/// </summary>
	internal partial class Tournament
	{
		internal string Name = string.Empty;
		internal int Id;
		internal int Week;
		internal short[] Duration = new short[2];
		internal int Category;
		internal short Country = -1;
		internal int Ground;
		internal short[] Draw = new short[2];
		internal sbyte[] NbRound = new sbyte[2];
		internal short[] DirectCount = new short[2];
		internal short[] QualifDraw = new short[2];
		internal short[][] BracketSlots = ArrayFactory.bwy<short>(2, 2);
		internal PairRecord[][] Records = new PairRecord[2][];
		internal bool[] Skipped = new bool[2];
		internal int VictoryCup;
		internal int DavisRound;
		internal short CountryPlayer = -1;
		internal sbyte MaxPerCountry;
		internal sbyte YearModulo;
		internal short YearOffset;
		internal sbyte RangeCount;
		internal short[] Ranges;
		internal string CustomHud = string.Empty;
		internal float TopPresence;
		internal float TopTopPresence;
		internal int TopTopRanking;

		private TournamentCategory GetCategory()
		{
			return CGame.WorldTour.Categories[Category];
		}

		/// <summary>The best rank allowed to enter (the category's BestPlayer); 0 lets anyone in.</summary>
		internal int GetRankCutoff()
		{
			return GetCategory().BestPlayer;
		}

		/// <summary>The zone entrants must come from in a zone category (ZonePlayer set), else -1.</summary>
		internal int GetZone()
		{
			if (GetCategory().ZonePlayer == 0 || Country < 0)
			{
				return -1;
			}
			return CGame.WorldTour.Countries[Country].Zone;
		}

		/// <summary>The cup's name: the category's cup, or the tournament's name without one.</summary>
		internal string GetCupName()
		{
			string cup = GetCategory().Cup;
			return string.IsNullOrEmpty(cup) ? Name : cup;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The data half of a category, read from the category file (section "Category.N").
	/// </summary>
	internal partial class TournamentCategory
	{
		internal CategoryKind Kind;
		internal TourType Tour;
		internal RankLimit TypeRank;
		internal TieBreak[] TieInLastSet;
	}

	internal bool m_WTA;
	internal ScreenState TourScreen;
	internal MatchPhase CurrentPhase;
	internal TourType SortTour;
	internal int[][] Assignments = ArrayFactory.bwy<int>(2, MaxCompetitors);
	internal int[,,] EntryCounts = new int[2, 2, BracketCount];
	internal int[,,] RefusalCounts = new int[2, 2, BracketCount];
	internal short[] EventIds = new short[BracketCount];
	internal int[] DrawPlayers = new int[MaxMainDraw];
	internal int InactiveCount;
	internal int TopSlotLimit = SeedCount;
	internal float[] StyleWeights = new float[10];
	internal LeagueStatus LeagueState;
	internal bool CareerBegun;
	internal bool ReadOnly;
	/// <summary>The career files last loaded ([0]) and saved ([1]), attached to crash reports.</summary>
	internal string[] PlayerDirs = new string[2];
	/// <summary>Per tour (0 men, 1 women): the players and first year read from the tour data.</summary>
	internal Player[][] TourPlayers = new Player[2][];
	internal int[] FirstYears = new int[2];
	private Tournament[][] tourBanks = new Tournament[2][];
	private TournamentCategory[][] tourCategories = new TournamentCategory[2][];
	private float lastRealtime;

	// Other names callers use for the members above.
	internal ScreenState clh { get { return TourScreen; } set { TourScreen = value; } }
	internal bool cnc { get { return CareerBegun; } set { CareerBegun = value; } }
	internal string[] clp { get { return PlayerDirs; } }

	static Draw2()
	{
		MenuArgs = new float[MenuColumns];
		string[] names = Enum.GetNames(typeof(ChangeKind));
		MenuPaths = new string[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// Each dialog is the menu named after its kind, e.g. "WT_TravelPlan".
			MenuPaths[(int)(ChangeKind)Enum.Parse(typeof(ChangeKind), names[i])] = "WT_" + names[i];
		}
		// Players at each performance level: 1 the winner, 2 finalists, ... 6 the last 32.
		TopRanks = new ushort[] { 0, 1, 2, 4, 8, 16, 32 };
		ResultMarks = new sbyte[MaxPairings];
		NoPairing = new Pairing();
		NoPairing.BestPos = NoPairing.BestPoints = -1;
		DefaultComparer = new IndexComparer();
		RankOrder = new RankComparer();
		SkillTemplates = new int[10, 2, Player.SkillCount];
		pointTotals = new int[2];
		SharedRandom = new TausRandom();
		WorldRandom = SharedRandom;
	}
}
