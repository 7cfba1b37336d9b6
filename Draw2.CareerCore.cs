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
	internal int[] EventIds = new int[BracketCount];
	internal int[] DrawPlayers = new int[MaxMainDraw];
	internal int InactiveCount;
	internal int TopSlotLimit = SeedCount;
	internal float[] StyleWeights = { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };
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

internal partial class Draw2
{
	// ---------------- Tour data (Ini/Players.*.Ini, Ini/Tour.*.Ini, Ini/TourCategory.*.ini) ----------------

	/// <summary>
	/// The file name for a tour: the men's names carry "ATP", the women's the same name with "WTA".
	/// </summary>
	internal string tm(string fileName)
	{
		return m_WTA ? fileName.Replace("ATP", "WTA") : fileName;
	}

	/// <summary>How many tour data files the active mods replace (logged with crash reports).</summary>
	internal int tv()
	{
		int count = 0;
		string[] files = { "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini", "Ini/TourCategory.ATP.ini" };
		for (int i = 0; i < files.Length; i++)
		{
			string path = DataFile.FindExistingFile(tm(files[i]));
			if (path != null && DataFile.GetModVariantName(path) != null)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>Forgets the tour data of both tours, so the next LoadIni reads the files again.</summary>
	internal void ResetTours()
	{
		for (int t = 0; t < 2; t++)
		{
			TourPlayers[t] = null;
			tourBanks[t] = null;
			tourCategories[t] = null;
			FirstYears[t] = 0;
		}
	}

	/// <summary>
	/// Reads one tour's data: its countries, staff and injury profiles and tournaments from the tour
	/// file, its categories from the category file beside it and its players from the players file.
	/// The women's files are the men's names with "WTA" for "ATP". With required set a missing
	/// file is logged. Returns false when the tour file or the players file is missing.
	/// </summary>
	internal bool LoadIni(bool wta, bool required, string playersFile, string tourFile)
	{
		int t = wta ? 1 : 0;
		string suffix = wta ? "WTA" : "ATP";
		IniFile tourIni = new IniFile(tourFile.Replace("ATP", suffix), required);
		IniFile categoryIni = new IniFile(tourFile.Replace("Tour.", "TourCategory.").Replace("ATP", suffix), required);
		IniFile playerIni = new IniFile(playersFile.Replace("ATP", suffix), required);
		if (tourIni.ContentLength == 0 || playerIni.ContentLength == 0)
		{
			return false;
		}
		FirstYears[t] = tourIni.GetInt("Tour", "FirstYear", 2000);
		IniFile.IniSection tourSection = tourIni.GetSection("Tour");
		if (tourSection != null)
		{
			// How likely each playing style is to enter an event, and the ranks counted as top
			// players when entries are offered.
			short[] weights = ReadShorts(tourSection, "StyleWeights", StyleWeights.Length, 100);
			for (int i = 0; i < StyleWeights.Length; i++)
			{
				StyleWeights[i] = weights[i] / 100f;
			}
			TopSlotLimit = tourSection.GetInt("TopSlotLimit", SeedCount);
		}
		LoadCountries(tourIni);
		LoadStaff(tourIni);
		tourCategories[t] = LoadCategories(categoryIni);
		tourBanks[t] = LoadTournaments(tourIni, tourCategories[t].Length);
		TourPlayers[t] = LoadPlayers(playerIni, wta);
		LoadTemplates(playerIni);
		return true;
	}

	private void LoadCountries(IniFile ini)
	{
		int n = 0;
		for (IniFile.IniSection s; (s = ini.GetSection("Country." + n)) != null && n < Countries.Length; n++)
		{
			CountryInfo country = Countries[n];
			country.Title = s.GetString("Title", string.Empty);
			country.Notes = s.GetString("Name", country.Title);
			country.Code = s.GetString("Code", country.Title);
			country.Zone = (sbyte)s.GetInt("Zone", 0);
			country.Region = (sbyte)s.GetInt("Region", 0);
		}
		EntryCount = n;
		CountryCount = n;
	}

	private void LoadStaff(IniFile ini)
	{
		for (int i = 0; i < Competitors.Length - 1; i++)
		{
			IniFile.IniSection s = ini.GetSection("Staff." + i);
			if (s == null)
			{
				break;
			}
			Competitor staff = Competitors[i];
			staff.Name = s.GetString("Name", string.Empty);
			staff.AltName = s.GetString("AltName", staff.Name);
			staff.Remarks = s.GetString("Remarks", string.Empty);
			staff.WeeklyWage = (ushort)s.GetInt("WeeklyWage", 0);
			staff.Plane = (byte)s.GetInt("Plane", 0);
			staff.Hotel = (byte)s.GetInt("Hotel", 0);
			staff.FromYear = s.GetInt("FromYear", 0);
			staff.btz = uz(staff.Name, 16);
			staff.bua = uz(staff.Name, 8);
			staff.dkk = (StatKind)s.GetInt("Specialty", 0);
			staff.dkl = (StatKind)s.GetInt("Stat", 0);
			for (int m = 0; m < staff.Measurements.Length; m++)
			{
				staff.Measurements[m] = s.GetFloat("Measure" + m, 0f);
			}
		}
		ProfileCount = 0;
		for (int i = 0; i < Profiles.Length; i++)
		{
			IniFile.IniSection s = ini.GetSection("Injury." + i);
			if (s == null)
			{
				break;
			}
			PlayerProfile profile = Profiles[i];
			profile.Num = (byte)i;
			profile.Weight = (byte)s.GetInt("Weight", 1);
			profile.IrMin = (byte)s.GetInt("IrMin", 0);
			profile.IrMax = (byte)s.GetInt("IrMax", 0);
			profile.NbWeekMin = (byte)s.GetInt("NbWeekMin", 1);
			profile.NbWeekMax = (byte)s.GetInt("NbWeekMax", 1);
			profile.PlayEfficiency = s.GetFloat("PlayEfficiency", 1f);
			ProfileCount++;
		}
	}


	private static short[] ReadShorts(IniFile.IniSection s, string key, int count, short defaultValue)
	{
		short[] values = new short[count];
		string[] parts = s.GetString(key, string.Empty).Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < count; i++)
		{
			short v;
			values[i] = i < parts.Length && short.TryParse(parts[i], out v) ? v : defaultValue;
		}
		return values;
	}

	/// <summary>
	/// Reads the numbered sections prefix + "0", "1", ... up to the first missing one, each into a
	/// new record (its Section and Index set) through read.
	/// </summary>
	private static T[] ReadSections<T>(IniFile ini, string prefix, Action<T, IniFile.IniSection> read) where T : SaveRecord, new()
	{
		List<T> list = new List<T>();
		for (IniFile.IniSection s; (s = ini.GetSection(prefix + list.Count)) != null;)
		{
			T record = new T();
			record.Section = s.Name;
			record.Index = list.Count;
			read(record, s);
			list.Add(record);
		}
		return list.ToArray();
	}

	private TournamentCategory[] LoadCategories(IniFile ini)
	{
		return ReadSections<TournamentCategory>(ini, "Category.", (c, s) =>
		{
			c.Type = s.GetString("Type", s.Name);
			c.Format = new Schedule(s.GetString("Format", c.Type));
			c.Cup = s.GetString("Cup", string.Empty);
			c.Kind = (CategoryKind)Enum.Parse(typeof(CategoryKind), s.GetString("Kind", "Normal"), true);
			c.Tour = (TourType)Mathf.Clamp(s.GetInt("Tour", 0), 0, 1);
			c.TypeRank = (RankLimit)s.GetInt("TypeRank", 0);
			c.Capacity = (ushort)s.GetInt("Capacity", 32);
			c.BestPlayer = (ushort)s.GetInt("BestPlayer", 0);
			c.Group = (sbyte)s.GetInt("Group", 0);
			c.NbSetRound = (sbyte)s.GetInt("NbSetRound", 3);
			c.NbSetFinal = (sbyte)s.GetInt("NbSetFinal", c.NbSetRound);
			c.SetType = (sbyte)s.GetInt("SetType", 0);
			c.NbDoubleSet = (sbyte)s.GetInt("NbDoubleSet", 3);
			c.NbDoubleSetFinal = (sbyte)s.GetInt("NbDoubleSetFinal", c.NbDoubleSet);
			c.NbWildcard = (sbyte)s.GetInt("NbWildcard", 0);
			c.IsFeatured = s.GetBool("IsFeatured", false);
			c.ForcedRank = s.GetBool("ForcedRank", false);
			c.StressFinal = (sbyte)s.GetInt("StressFinal", 0);
			c.StressDelta = (sbyte)s.GetInt("StressDelta", 0);
			c.ZonePlayer = (sbyte)s.GetInt("ZonePlayer", 0);
			c.TotalPrize = s.GetInt("TotalPrize", 0);
			c.TopTopRanking = s.GetInt("TopTopRanking", 0);
			c.TopPresence = s.GetFloat("TopPresence", 0f);
			c.TopTopPresence = s.GetFloat("TopTopPresence", 0f);
			c.CustomHud = s.GetString("CustomHud", string.Empty);
			short[] taxes = ReadShorts(s, "Taxes", 2, 0);
			short[] bonuses = ReadShorts(s, "Bonuses", 2, 0);
			for (int d = 0; d < 2; d++)
			{
				c.Taxes[d] = (sbyte)taxes[d];
				c.Bonuses[d] = bonuses[d];
				c.Qualif[d].Draw = (short)s.GetInt("QualifDraw" + d, 0);
				c.Qualif[d].NbRound = (sbyte)s.GetInt("QualifNbRound" + d, 0);
				c.Qualif[d].Slots = (sbyte)s.GetInt("QualifSlots" + d, -1);
				c.TieInLastSet[d] = (TieBreak)s.GetInt("TieInLastSet" + d, 0);
			}
			// Points (period 0 the 52 weeks, 1 the race) and qualifying points by round from the
			// winner (index 0) back; index 7 is a first-round loss.
			for (int p = 0; p < 2; p++)
			{
				for (int q = 0; q < 2; q++)
				{
					string key = (p == 0 ? "Points" : "RacePoints") + (q == 0 ? string.Empty : "Qualif");
					short[] values = ReadShorts(s, key, 9, 0);
					for (int r = 0; r < 9; r++)
					{
						c.RoundScores[(int)c.Tour][p][q][r] = values[r];
					}
				}
			}
		});
	}

	private Tournament[] LoadTournaments(IniFile ini, int categoryCount)
	{
		return ReadSections<Tournament>(ini, "Tournament.", (t, s) =>
		{
			t.Name = s.GetString("Name", s.Name);
			t.Id = s.GetInt("Id", t.Index);
			t.Week = Mathf.Clamp(s.GetInt("Week", 1), 1, 52);
			t.Category = Mathf.Clamp(s.GetInt("Category", 0), 0, Mathf.Max(0, categoryCount - 1));
			t.Country = (short)FindIndex(s.GetString("Country", string.Empty), SortOrder.ByCode);
			t.Ground = Mathf.Clamp(s.GetInt("Ground", 0), 0, SurfaceCount - 1);
			t.VictoryCup = s.GetInt("VictoryCup", 0);
			t.DavisRound = s.GetInt("DavisRound", 0);
			t.CountryPlayer = (short)FindIndex(s.GetString("CountryPlayer", string.Empty), SortOrder.ByCode);
			t.MaxPerCountry = (sbyte)s.GetInt("MaxPerCountry", 0);
			t.YearModulo = (sbyte)s.GetInt("YearModulo", 0);
			t.YearOffset = (short)s.GetInt("YearOffset", 0);
			t.CustomHud = s.GetString("CustomHud", string.Empty);
			t.TopPresence = s.GetFloat("TopPresence", 0f);
			t.TopTopPresence = s.GetFloat("TopTopPresence", 0f);
			t.TopTopRanking = s.GetInt("TopTopRanking", 0);
			string years = s.GetString("Years", string.Empty);
			if (years.Length > 0)
			{
				t.Ranges = ReadShorts(s, "Years", years.Split(',').Length, 0);
				t.RangeCount = (sbyte)t.Ranges.Length;
			}
			for (int d = 0; d < 2; d++)
			{
				t.Draw[d] = (short)s.GetInt("Draw" + d, 0);
				t.NbRound[d] = (sbyte)RoundsForDraw(t.Draw[d]);
				t.Duration[d] = (short)s.GetInt("Duration" + d, 1);
				t.DirectCount[d] = (short)s.GetInt("DirectCount" + d, t.Draw[d]);
				t.QualifDraw[d] = (short)s.GetInt("QualifCount" + d, 0);
				t.BracketSlots[d][0] = t.BracketSlots[d][1] = -1;
				t.Records[d] = ArrayFactory.bwx<PairRecord>(Mathf.Max(1, t.NbRound[d]));
			}
		});
	}

	/// <summary>Rounds of a knockout draw: 32 players give 5 rounds; no draw gives 0.</summary>
	private static int RoundsForDraw(int draw)
	{
		int rounds = 0;
		while ((1 << rounds) < draw)
		{
			rounds++;
		}
		return rounds;
	}

	private Player[] LoadPlayers(IniFile ini, bool wta)
	{
		List<Player> list = new List<Player>();
		for (IniFile.IniSection s; (s = ini.GetSection("Player." + list.Count)) != null && list.Count < MaxTourPlayers;)
		{
			Player p = new Player();
			p.SetName(s.GetString("Name", s.Name));
			p.ShortName = s.GetString("ShortName", p.Name);
			p.Female = wta;
			p.Country = (short)Mathf.Max(0, FindIndex(s.GetString("Country", string.Empty), SortOrder.ByCode));
			p.Junior = s.GetBool("Junior", false);
			p.Style = (EventFlags)Mathf.Clamp(s.GetInt("Style", 0), 0, (int)EventFlags.Quick);
			p.StyleBias = s.GetFloat("StyleBias", 0f);
			p.Activity = s.GetFloat("Activity", 1f);
			p.Motivation = s.GetFloat("Motivation", 1f);
			p.TourNum = list.Count;
			float level = s.GetFloat("Level", 50f);
			for (int i = 0; i < Player.SkillCount; i++)
			{
				p.Skill[i] = Mathf.Clamp(s.GetFloat(Player.ehl[i] ?? ("Skill" + i), level), 0f, 100f);
			}
			for (int i = 0; i < Player.TalentCount; i++)
			{
				p.Talent[i] = s.GetFloat("Talent_" + i.ToString("D2"), p.Talent[i]);
			}
			// Starting ranking points, used for the rankings before the first week is played.
			p.Results[0][0].Points[p.Junior ? 1 : 0][0] = (short)s.GetInt("Points", 0);
			p.Results[0][0].Seed = (short)(p.Results[0][0].Points[p.Junior ? 1 : 0][0] > 0 ? 0 : -1); // counted as the first event's
			list.Add(p);
		}
		return list.ToArray();
	}

	/// <summary>The style templates new players' skills are drawn from: "Template.N" Base / Spread.</summary>
	private void LoadTemplates(IniFile ini)
	{
		for (int t = 0; t < SkillTemplates.GetLength(0); t++)
		{
			IniFile.IniSection s = ini.GetSection("Template." + t);
			if (s == null)
			{
				continue;
			}
			short[] values = ReadShorts(s, "Base", Player.SkillCount, 50);
			short[] spreads = ReadShorts(s, "Spread", Player.SkillCount, 10);
			for (int i = 0; i < Player.SkillCount; i++)
			{
				SkillTemplates[t, 0, i] = values[i];
				SkillTemplates[t, 1, i] = spreads[i];
			}
		}
	}

	/// <summary>
	/// Finds a country by its display name (ByName, Notes) or its code (ByCode, e.g. "Fr"),
	/// ignoring case. Returns -1 when none matches.
	/// </summary>
	internal int FindIndex(string text, SortOrder order)
	{
		if (string.IsNullOrEmpty(text))
		{
			return -1;
		}
		for (int i = 0; i < EntryCount; i++)
		{
			string key = order == SortOrder.ByName ? Countries[i].Notes : Countries[i].Code;
			if (string.Equals(key, text, StringComparison.OrdinalIgnoreCase) || (order == SortOrder.ByCode && string.Equals(Countries[i].Title, text, StringComparison.OrdinalIgnoreCase)))
			{
				return i;
			}
		}
		return -1;
	}

	internal int FindCountry(string text, SortOrder order)
	{
		return FindIndex(text, order);
	}

	/// <summary>
	/// Makes one tour's data the current one (men when men is set): its tournaments, categories and
	/// players. keepCareer keeps the current players and entrants (only the event data is swapped);
	/// otherwise every player gets a fresh entrant and, with initRankings, the rankings are built
	/// from the players' starting points.
	/// </summary>
	internal bool ApplyTour(bool men, bool keepCareer, bool initRankings)
	{
		int t = men ? 0 : 1;
		if (TourPlayers[t] == null || tourBanks[t] == null)
		{
			return false;
		}
		m_WTA = !men;
		CurrentIndex = t;
		Banks = tourBanks[t];
		BankCount = Banks.Length;
		Categories = tourCategories[t];
		CategoryCount = Categories.Length;
		if (keepCareer && Players != null)
		{
			return true;
		}
		Players = TourPlayers[t];
		int count = Players.Length;
		EntrantCount2 = count;
		Entrants = new TournamentEntry[count];
		SelectedIds = new short[count];
		EntrantOrder = new short[count];
		SortBuffer = new int[MaxCompetitors];
		SlotCapacity = MaxCompetitors;
		for (int i = 0; i < Orderings.Length; i++)
		{
			Orderings[i] = ArrayFactory.bwx<Pairing2>(MaxCompetitors);
		}
		MatchCount = 0;
		for (int i = 0; i < count; i++)
		{
			TournamentEntry entry = new TournamentEntry();
			entry.TourNum = (short)i;
			entry.Seed = -1;
			entry.Partner[0] = entry.Partner[1] = -1;
			entry.BestRank[0] = entry.BestRank[1] = -1; // none yet
			entry.Active = true;
			for (int d = 0; d < 2; d++)
			{
				entry.Compet[d].Form = -1;
				entry.Compet[d].LostRound = -1;
			}
			Entrants[i] = entry;
			SelectedIds[MatchCount++] = (short)i;
			ApplySkills(Players[i], true, -1f);
		}
		MatchCount2 = Array.FindAll(Players, p => p.Junior).Length; // the junior ranking's slots (GetStartingSlot)
		EntrantCount3 = count;
		InactiveCount = 0;
		QualifierCount = BankCount;
		for (int i = 0; i < count; i++)
		{
			EntrantOrder[i] = (short)i;
		}
		for (int k = 0; k < BracketCount; k++)
		{
			for (int d = 0; d < 2; d++)
			{
				Brackets[k][d].Reset();
				QualifyingBrackets[k][d].Reset();
			}
		}
		if (initRankings)
		{
			for (int i = 0; i < count; i++)
			{
				for (int tour = 0; tour < 2; tour++)
				{
					for (int f = 0; f < 2; f++)
					{
						for (int p = 0; p < 2; p++)
						{
							Orderings[0][i].Ranks[tour][f][p] = i;
						}
					}
				}
			}
			UpdateRankings(RankingMode.Reset);
		}
		return true;
	}

	/// <summary>
	/// Clamps a player's skills to 0..100; with level 0 or more the skills are scaled so their
	/// average (his level, GetLevel) is level.
	/// </summary>
	internal void ApplySkills(Player player, bool clamp, float level)
	{
		float average = AverageOf(player.Skill);
		if (level >= 0f && average > 0f)
		{
			float scale = level / average;
			for (int i = 0; i < Player.SkillCount; i++)
			{
				player.Skill[i] *= scale;
			}
		}
		if (clamp)
		{
			for (int i = 0; i < Player.SkillCount; i++)
			{
				player.Skill[i] = Mathf.Clamp(player.Skill[i], 0f, 100f);
			}
		}
	}

	/// <summary>A player's level: the average of his skills, which decides computer matches.</summary>
	internal float GetLevel(int id)
	{
		return AverageOf(GetPlayer(id).Skill);
	}

	// ---------------- Random draws ----------------

	/// <summary>A uniform value in [0, 1) from the career's random sequence.</summary>
	internal static float RandomUnit()
	{
		return WorldRandom.NextFloat();
	}

	internal float NextRandom()
	{
		return RandomUnit();
	}

	/// <summary>A uniform integer in [0, max).</summary>
	internal int RandomInt(int max)
	{
		return WorldRandom.NextInt(max);
	}

}

internal partial class Draw2
{
	// ---------------- Career life cycle ----------------

	/// <summary>
	/// Readies the tour data before the current career is loaded: the tour chosen by the
	/// "WT_Static/WTA" preference (0 men, else women) is read and made current.
	/// </summary>
	internal void StartYear()
	{
		int tour = Helpers.IsWomensTour(Helpers.Settings.GetInt("WT_Static", "WTA", 0, false)) ? 1 : 0;
		if (TourPlayers[tour] == null)
		{
			LoadIni(Helpers.IsWomensTour(tour), true, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini");
		}
		ApplyTour(!Helpers.IsWomensTour(tour), false, true);
		ResetCalendar();
	}

	/// <summary>Builds an empty year from the tour data: no career has begun.</summary>
	internal void StartEmptyYear()
	{
		StartYear();
		CareerBegun = false;
		TourScreen = ScreenState.None;
	}

	/// <summary>
	/// Drops the current career for a fresh one in normal (writable) mode and opens the menu screen
	/// given (the "WT_Intern/MenuScreen" preference the career menus read).
	/// </summary>
	internal void ResetToNormalGame(MenuScreen screen)
	{
		ReadOnly = false;
		header.GameMode = GameModeKind.Normal;
		StartEmptyYear();
		Helpers.Settings.SetDouble("WT_Intern", "MenuScreen", (double)(int)screen);
	}

	/// <summary>Starts a new career on the current tour data and opens the given screen.</summary>
	internal void StartNewTour(MenuScreen screen)
	{
		int player = NewPlayer;
		ResetToNormalGame(screen);
		Coaches[CurrentTour].Reset(0, false, false);
		CareerBegun = true;
		TourScreen = ScreenState.Menu;
		// The player readied by setdatafornewgame (and edited by setplayer*) is the first one
		// the human coaches.
		if (player >= 0 && player < EntrantCount2)
		{
			Coaches[CurrentTour].EnterTournament(player);
			RefreshTrainingBudget(0);
		}
		NewPlayer = -1;
	}

	private void ResetCalendar()
	{
		Calendar.Week = 0;
		Calendar.DayOfWeek = 0;
		Calendar.WeekOffset = 0;
		Calendar.StartYear = FirstYears[m_WTA ? 1 : 0];
		Calendar.EndYear = Calendar.StartYear + MaxYear2 - 1;
		Calendar.IsPaused = false;
		Calendar.IsLeap = false;
		Calendar.UpdateLastWeek();
		Calendar.ReportWeek = (ushort)Calendar.GetYear();
	}

	/// <summary>A read-only career (forced trial, finished career) is never written back.</summary>
	internal void SetReadOnly(bool readOnly)
	{
		ReadOnly = readOnly;
		header.GameMode = readOnly ? GameModeKind.ReadOnly : GameModeKind.Normal;
	}

	/// <summary>A career is locked once its last year is over.</summary>
	internal bool Locked
	{
		get
		{
			return CareerBegun && Calendar.GetYear() > Calendar.EndYear;
		}
	}

	/// <summary>Adds the real time played since the last call to the career's clock (seconds).</summary>
	internal void SetRealtimeSinceStartup()
	{
		float now = Time.realtimeSinceStartup;
		Calendar.TickCount += (uint)Mathf.Max(0f, now - lastRealtime);
		lastRealtime = now;
	}

	// ---------------- Career files ----------------

	private string GetCareerPath(string file)
	{
		if (!DataFile.IsRelativePath(file))
		{
			return file;
		}
		return CGameSys.BuildProfilePath(file, m_WTA ? "WTA" : null);
	}

	/// <summary>
	/// Writes the career to file in the save folder (under WTA/ for the women's tour). The records
	/// are written in a fixed order, each through its own Save; their versions follow in a table
	/// at the end, whose position is the file's last eight bytes. Returns false when nothing is
	/// written (read-only career, no career, file not created).
	/// </summary>
	internal bool Save(string file, SaveSlot slot)
	{
		if ((ReadOnly && slot != SaveSlot.Trial) || Players == null)
		{
			return false;
		}
		SetRealtimeSinceStartup();
		string path = GetCareerPath(file);
		DataFile f = DataFile.OpenForWrite(path);
		if (f == null)
		{
			Debug.LogFormat("Warning: can't create tour file '{0}'\n", path);
			return false;
		}
		List<int> versions = new List<int>();
		try
		{
			f.WriteString(SaveHeaderV2);
			FillHeader(file, slot);
			versions.Add(header.Save(f, -1));
			WriteCareer(f, versions);
			long table = f.GetPosition();
			f.WriteInt(versions.Count);
			for (int i = 0; i < versions.Count; i++)
			{
				f.WriteInt(versions[i]);
			}
			f.WriteLong(table);
		}
		finally
		{
			f.Close();
		}
		PlayerDirs[1] = path;
		IsDirty = false;
		return true;
	}

	internal bool SaveAs(string file, SaveSlot slot)
	{
		return Save(file, slot);
	}

	private void FillHeader(string file, SaveSlot slot)
	{
		header.Label = slot == SaveSlot.Trial ? "Trial" : DataFile.GetFileName(file);
		TournamentEntry human = null;
		for (int i = 0; i < EntrantCount2 && human == null; i++)
		{
			if (Entrants[i].Human)
			{
				human = Entrants[i];
			}
		}
		header.Name = human != null ? Players[human.TourNum].Name : string.Empty;
		header.ShortName = human != null ? Players[human.TourNum].ShortName : string.Empty;
		header.Subtitle = CareerName ?? string.Empty;
		header.Wta = m_WTA;
		header.Week = (sbyte)Calendar.Week;
		header.Day = (sbyte)Calendar.DayOfWeek;
		header.FirstYear = (short)Calendar.StartYear;
		header.LastYear = (short)Calendar.GetYear();
		header.MaxYear = (short)Calendar.EndYear;
		header.YearSpan = (short)(header.LastYear - header.FirstYear);
		header.MaxPlayer = (short)EntrantCount2;
		header.Time = DateTime.Now;
		header.ModeInfo.CopyFrom(MenuStateHolder);
		header.Seed1 = WorldRandom.State1;
		header.Seed2 = WorldRandom.State2;
	}

	private void WriteCareer(DataFile f, List<int> versions)
	{
		f.WriteBool(m_WTA);
		f.WriteBool(CareerBegun);
		f.WriteByte((byte)TourScreen);
		f.WriteInt(CurrentTour);
		f.WriteString(CareerName ?? string.Empty);
		f.WriteString(TourName ?? string.Empty);
		f.WriteInt(MatchFileId);
		versions.Add(Calendar.Save(f));
		versions.Add(WorldRandom.Write(f));
		versions.Add(Progress.Save(f));
		MenuStateHolder.Save(f);
		f.WriteInt(EntrantCount2);
		f.WriteInt(MatchCount);
		f.WriteInt(MatchCount2);
		for (int i = 0; i < MatchCount; i++)
		{
			f.WriteShort(SelectedIds[i]);
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			versions.Add(Players[i].bgc(f));
			versions.Add(Entrants[i].Save(f));
		}
		for (int k = 0; k < BracketCount; k++)
		{
			for (int d = 0; d < 2; d++)
			{
				versions.Add(Brackets[k][d].Save(f));
				versions.Add(QualifyingBrackets[k][d].Save(f));
			}
		}
		for (int t = 0; t < 2; t++)
		{
			for (int i = 0; i < MaxPairings; i++)
			{
				versions.Add(Pairings[t][i].Save(f));
			}
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			int[][][] ranks = Orderings[0][i].Ranks;
			for (int t = 0; t < 2; t++)
			{
				for (int c = 0; c < 2; c++)
				{
					f.WriteInt(ranks[t][c][0]);
					f.WriteInt(ranks[t][c][1]);
				}
			}
		}
		for (int i = 0; i < Stages.Length; i++)
		{
			versions.Add(Stages[i].Save(f));
		}
		f.WriteInt(Coaches.Length);
		for (int i = 0; i < Coaches.Length; i++)
		{
			versions.Add(Coaches[i].WriteTo(f));
		}
		f.WriteInt(BankCount);
		for (int b = 0; b < BankCount; b++)
		{
			for (int d = 0; d < 2; d++)
			{
				f.WriteBool(Banks[b].Skipped[d]);
				f.WriteShort(Banks[b].BracketSlots[d][0]);
				f.WriteShort(Banks[b].BracketSlots[d][1]);
			}
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			for (int j = 0; j < EntrantCount2; j++)
			{
				if (i < MaxPlayers && j < MaxPlayers)
				{
					f.WriteShort(HeadToHead[i, j]);
				}
			}
		}
	}

	/// <summary>
	/// Reads a career written by Save. The tour data must be loaded (StartYear). silent leaves a
	/// missing file unreported. A damaged file is reported, the career is left as the read left
	/// it, and false is returned.
	/// </summary>
	internal bool Load(string file, bool silent)
	{
		string path = GetCareerPath(file);
		if (!DataFile.FileExists(path, true))
		{
			if (!silent)
			{
				Debug.LogFormat("Warning: can't find tour file '{0}'\n", path);
			}
			return false;
		}
		DataFile f = null;
		try
		{
			int[] versions;
			f = OpenCareer(path, true, out versions);
			if (f == null)
			{
				return false;
			}
			int v = 0;
			header.Load(f, versions[v++]);
			ReadCareer(f, versions, ref v);
			headerLoaded = true;
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("Couldn't read tour file '{0}' (error = {1})", path, e);
			return false;
		}
		finally
		{
			if (f != null)
			{
				f.Close();
			}
		}
		PlayerDirs[0] = path;
		IsDirty = false;
		lastRealtime = Time.realtimeSinceStartup;
		return true;
	}

	/// <summary>
	/// Opens a career file written by Save and reads its trailer, the records' versions (a table
	/// whose position is the file's last eight bytes). Returns the file at its header record, or
	/// null when it is missing or not a career file (then reported when report is set).
	/// </summary>
	private DataFile OpenCareer(string path, bool report, out int[] versions)
	{
		versions = null;
		DataFile f = DataFile.FileExists(path, true) ? DataFile.OpenFile(path, System.IO.FileAccess.Read, false) : null;
		if (f == null)
		{
			return null;
		}
		try
		{
			if (f.ReadString() != SaveHeaderV2)
			{
				if (report)
				{
					Debug.LogFormat("Warning: can't load tour file '{0}'; Header doesn't match\n", path);
				}
				f.Close();
				return null;
			}
			long start = f.GetPosition();
			f.Seek(f.GetLength() - 8);
			f.Seek(f.ReadLong());
			versions = new int[f.ReadInt()];
			for (int i = 0; i < versions.Length; i++)
			{
				versions[i] = f.ReadInt();
			}
			f.Seek(start);
			return f;
		}
		catch
		{
			f.Close();
			throw;
		}
	}

	private void ReadCareer(DataFile f, int[] versions, ref int v)
	{
		bool wta = f.ReadBool();
		if (wta != m_WTA || Players == null)
		{
			int tour = wta ? 1 : 0;
			if (TourPlayers[tour] == null)
			{
				LoadIni(wta, true, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini");
			}
			ApplyTour(!wta, false, false);
		}
		CareerBegun = f.ReadBool();
		TourScreen = (ScreenState)f.ReadByte();
		CurrentTour = f.ReadInt();
		CareerName = f.ReadString();
		TourName = f.ReadString();
		MatchFileId = f.ReadInt();
		Calendar.Load(f, versions[v++]);
		WorldRandom.Load(f, versions[v++]);
		Progress.Load(f, versions[v++]);
		MenuStateHolder.Load(f);
		int count = f.ReadInt();
		if (count != EntrantCount2)
		{
			throw new Exception(string.Format("the save holds {0} players, the tour data {1}", count, EntrantCount2));
		}
		MatchCount = f.ReadInt();
		MatchCount2 = f.ReadInt();
		for (int i = 0; i < MatchCount; i++)
		{
			SelectedIds[i] = f.ReadShort();
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			Players[i].Load(f, versions[v++]);
			Entrants[i].Load(f, versions[v++]);
		}
		for (int k = 0; k < BracketCount; k++)
		{
			for (int d = 0; d < 2; d++)
			{
				Brackets[k][d].Load(f, versions[v++]);
				QualifyingBrackets[k][d].Load(f, versions[v++]);
			}
		}
		for (int t = 0; t < 2; t++)
		{
			for (int i = 0; i < MaxPairings; i++)
			{
				Pairings[t][i].Load(f, versions[v++]);
			}
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			for (int t = 0; t < 2; t++)
			{
				for (int c = 0; c < 2; c++)
				{
					for (int p = 0; p < 2; p++)
					{
						SetSlot((TourType)t, i, c, p, f.ReadInt());
					}
				}
			}
		}
		for (int i = 0; i < Stages.Length; i++)
		{
			Stages[i].Load(f, versions[v++]);
		}
		int coaches = f.ReadInt();
		for (int i = 0; i < coaches; i++)
		{
			Coaches[i].Load(f, versions[v++]);
		}
		int banks = f.ReadInt();
		for (int b = 0; b < banks; b++)
		{
			for (int d = 0; d < 2; d++)
			{
				bool skipped = f.ReadBool();
				short slot0 = f.ReadShort();
				short slot1 = f.ReadShort();
				if (b < BankCount)
				{
					Banks[b].Skipped[d] = skipped;
					Banks[b].BracketSlots[d][0] = slot0;
					Banks[b].BracketSlots[d][1] = slot1;
				}
			}
		}
		for (int i = 0; i < EntrantCount2; i++)
		{
			for (int j = 0; j < EntrantCount2; j++)
			{
				if (i < MaxPlayers && j < MaxPlayers)
				{
					HeadToHead[i, j] = f.ReadShort();
				}
			}
		}
	}

	/// <summary>Writes the career to the export folder as name.sav (exportworldtour).</summary>
	internal bool ExportTour(bool silent, string name)
	{
		bool saved = Save(CGameSys.BuildProfilePath(DataFile.EnsureExtension(name, ".sav"), "Export"), SaveSlot.Current);
		if (!saved && !silent)
		{
			Debug.LogFormat("Warning: can't export tour '{0}'\n", name);
		}
		return saved;
	}

	/// <summary>
	/// Reads a career exported as name.sav (importworldtour). save set writes it at once as the
	/// current career; slot, when not -1, also copies it to that TourNN.sav slot.
	/// </summary>
	internal bool ImportTour(string name, bool save, int slot)
	{
		if (!Load(CGameSys.BuildProfilePath(DataFile.EnsureExtension(name, ".sav"), "Export"), false))
		{
			return false;
		}
		if (save)
		{
			Save("WT_Current.Sav", SaveSlot.Current);
		}
		if (slot != -1)
		{
			Save(string.Format("Tour{0:00}.sav", slot), SaveSlot.Current);
		}
		return true;
	}

	/// <summary>
	/// Writes an entrant's player to a player file (the character sheet format, one section named
	/// after the player), e.g. the "_p1" snapshot. withSkills also writes the skills.
	/// </summary>
	internal bool ExportEntrant(TournamentEntry entry, string path, bool withSkills)
	{
		Player player = GetPlayer(entry.TourNum);
		IniFile ini = new IniFile(null, false);
		ini.SetString(player.Name, "Name", player.Name);
		ini.SetString(player.Name, "ShortName", player.ShortName);
		ini.SetString(player.Name, "Country", Countries[player.Country].Code ?? string.Empty);
		ini.SetBool(player.Name, "Junior", player.Junior);
		ini.SetBool(player.Name, "Female", player.Female);
		ini.SetDouble(player.Name, "Style", (double)(int)player.Style);
		ini.SetBool(player.Name, "Human", entry.Human);
		if (withSkills)
		{
			for (int i = 0; i < Player.SkillCount; i++)
			{
				ini.SetDouble(player.Name, Player.ehl[i] ?? ("Skill" + i), player.Skill[i]);
			}
		}
		return ini.Save(DataFile.EnsureExtension(path, ".ini"));
	}

	/// <summary>
	/// Writes the tour match settings to the preference section the court and menus read (the
	/// level name, e.g. "WorldTour"): the event's name, ground and sets and its players. With
	/// playersOnly only the coached players' names and ranks are refreshed; compet is the match
	/// format (0 singles, 1 doubles), -1 when none.
	/// </summary>
	internal void LoadTour(string section, bool playersOnly, int compet)
	{
		TourName = section;
		CoachRoster roster = Coaches[CurrentTour];
		for (int i = 0; i < roster.ActiveTourCount; i++)
		{
			Player player = GetPlayer(roster.Tournaments[i].TourNum);
			TournamentEntry entry = GetEntrant(roster.Tournaments[i].TourNum);
			Helpers.Settings.SetString(section, "Player" + i, player.Name);
			Helpers.Settings.SetDouble(section, "Rank" + i, (double)(entry.Compet[0].Rank[player.Junior ? 1 : 0][0].Pos + 1)); // shown from 1
		}
		if (playersOnly || compet < 0 || PendingMatch == null || PendingSlots == null)
		{
			return;
		}
		Bracket bracket = Brackets[PendingSlots[0]][compet];
		Tournament tournament = SelectEvent(bracket.BnkNum);
		TournamentCategory category = Categories[tournament.Category];
		Helpers.Settings.SetString(section, "TrnName", tournament.Name);
		Helpers.Settings.SetDouble(section, "Ground", (double)MapGround(tournament.Ground));
		Helpers.Settings.SetDouble(section, "TieInLastSet", (double)(int)category.TieInLastSet[compet]);
		Helpers.Settings.SetDouble(section, "PlayerCfg", (double)(compet * 3)); // doubles: both teams of two
	}
}

internal partial class Draw2
{
	// ---------------- Week driver ----------------

	/// <summary>
	/// One pass of the tour worker (CGameTe.TourWorkerLoop): plays one day of every running draw.
	/// The week begins with its draws (ProcessWeek(Calendar.Week + 1), the week shown; it sets
	/// Calendar.IsLeap once they are made, kept in the save). After the last day the week is
	/// closed: the week's results are recorded, the calendar moves on, rankings and wages are
	/// updated. Returns true while the days of the week go on and false once the week is done
	/// (the menus take over), or after each day while the match view is on.
	/// </summary>
	internal bool bbh()
	{
		if (!CareerBegun || Players == null)
		{
			return false;
		}
		if (!Calendar.IsLeap)
		{
			ProcessWeek(Calendar.Week + 1);
		}
		if (!PlayDay())
		{
			// A human match was left (saved for later, or the game is closing): the day goes
			// on from that match at the next "playnextmatch".
			TourScreen = ScreenState.Menu;
			return false;
		}
		Calendar.DayOfWeek++;
		Calendar.TickCount++;
		if (Calendar.DayOfWeek < DaysPerWeek)
		{
			// With the match view on (CpuMatch/ListKind, SetMatchView) the menus take over after
			// each day, so the day's scores are seen on the draw screen; "playnextmatch" plays on.
			return Helpers.Settings.GetInt("CpuMatch", "ListKind", 0, true) == (int)ListKind.None;
		}
		UpdateDraws(null, UpdateKind.Full, true);
		PayPrizes(Mathf.Clamp(Calendar.Week, 0, 51));
		for (int i = 0; i < EntrantCount2; i++)
		{
			UpdateInjury(i);
			BlendProspectSkills(i);
		}
		NextWeek();
		UpdateRankings(RankingMode.Weekly);
		Coaches[CurrentTour].SettleAllWages();
		PaySponsors();
		RefreshTrainingBudget(0);
		TourScreen = ScreenState.Menu;
		IsDirty = true;
		return false;
	}

	/// <summary>
	/// Pays the prize money of the draws a player finished this week (lost or won): the week's
	/// Gain goes into his prize totals (PriCare), and a coached player's cash is booked the prize
	/// less the category's taxes (the same sum the prize report shows).
	/// </summary>
	private void PayPrizes(int week)
	{
		for (int i = 0; i < EntrantCount2; i++)
		{
			for (int d = 0; d < 2; d++)
			{
				MatchResult result = Players[i].Results[d][week];
				if (result.Seed < 0 || Entrants[i].Compet[d].LostRound < 0)
				{
					continue;
				}
				Players[i].PriCare[d * 2] += result.Gain;
				Players[i].PriCare[4] += result.Gain;
				if (Entrants[i].Human)
				{
					TournamentCategory category = Categories[Banks[result.Seed].Category];
					int taxes = (int)(result.Gain * category.Taxes[result.HasFlag(MatchResult.DrawFlag.Qualif) ? 1 : 0] / 100f + 0.99f);
					Book(GetCoachSlot(Entrants[i]), BookPrize, result.Gain - taxes);
				}
			}
		}
	}

	/// <summary>
	/// The week's injury step for entrant id, from the tour's injury profiles (Injury.N). A player
	/// who played or trained this week may get hurt: a profile is drawn by its Weight, and it
	/// strikes with a chance per thousand from its IrMin (rested) to its IrMax (worn out, fatigue
	/// 200). A computer player then sits out (Incapacitated) and heals each week with a chance of
	/// one in the profiles' average weeks. A coached player's injury is kept in his coach slot: it
	/// lasts NbWeekMin..NbWeekMax weeks (Exertion the days left of MaxExertion), he plays at the
	/// profile's PlayEfficiency, and a profile below 0.7 is a major injury, which keeps him from
	/// events (Incapacitated) for its first third.
	/// </summary>
	internal void UpdateInjury(int id)
	{
		TournamentEntry entry = Entrants[id];
		CoachRoster.CoachTournament coach = entry.Human ? GetCoachSlot(entry) : null;
		int week = Mathf.Clamp(Calendar.Week, 0, WeekCount - 1);
		if (coach != null && coach.IsInjured())
		{
			coach.Exertion -= DaysPerWeek;
			if (coach.Exertion <= 0f)
			{
				coach.InjuryGravity = InjurySeverity.dgc;
				coach.InjuryNum = -1;
				coach.Exertion = coach.MaxExertion = -1f;
				coach.PlayEfficiency = 1f;
				coach.RecoveryLoad = 0f;
			}
			entry.Incapacitated = GetInjuryDays(id, true, false) > 0;
			return;
		}
		float weights = 0f, weeks = 0f;
		for (int i = 0; i < ProfileCount; i++)
		{
			weights += Profiles[i].Weight;
			weeks += Profiles[i].Weight * (Profiles[i].NbWeekMin + Profiles[i].NbWeekMax) / 2f;
		}
		if (entry.Incapacitated)
		{
			entry.Incapacitated = RandomUnit() * weeks > weights;
			return;
		}
		bool busy = Players[id].Results[0][week].Seed >= 0 || Players[id].Results[1][week].Seed >= 0 || (entry.NbTrainingHour > 0 && !IsEngaged(entry, false));
		if (!entry.Active || !busy || weights <= 0f)
		{
			return;
		}
		PlayerProfile profile = Profiles[0];
		for (float pick = RandomUnit() * weights; pick >= profile.Weight && profile.Num + 1 < ProfileCount; profile = Profiles[profile.Num + 1])
		{
			pick -= profile.Weight;
		}
		if (RandomUnit() * 1000f >= Mathf.Lerp(profile.IrMin, profile.IrMax, entry.Fatigue / 200f))
		{
			return;
		}
		if (coach == null)
		{
			entry.Incapacitated = true;
			return;
		}
		bool major = profile.PlayEfficiency < 0.7f;
		coach.InjuryNum = (sbyte)profile.Num;
		coach.InjuryGravity = major ? InjurySeverity.Major : InjurySeverity.Minor;
		coach.Exertion = coach.MaxExertion = (profile.NbWeekMin + RandomInt(Mathf.Max(0, profile.NbWeekMax - profile.NbWeekMin) + 1)) * DaysPerWeek;
		coach.PlayEfficiency = profile.PlayEfficiency;
		coach.RecoveryLoad = 1f - profile.PlayEfficiency;
		entry.Incapacitated = GetInjuryDays(id, true, false) > 0;
	}

	/// <summary>
	/// Main-thread step after each worker pass: while the tour is idle in its menus the last
	/// state is published for them (week, year, day).
	/// </summary>
	internal void bbi()
	{
		if (IsMenuBusy || Players == null)
		{
			return;
		}
		Helpers.Settings.SetDouble("WT_Intern", "Week", (double)(Calendar.Week + 1));
		Helpers.Settings.SetDouble("WT_Intern", "Year", (double)Calendar.GetYear());
		Helpers.Settings.SetDouble("WT_Intern", "DayOfWeek", (double)Calendar.DayOfWeek);
	}

	/// <summary>
	/// Plays the next round of every draw of the week (main and qualifying draws, in Brackets;
	/// QualifyingBrackets hold the next week's draws ProcessWeek prepares) that has rounds left.
	/// Returns false when a human match was left unfinished; dayCursor and resumeMatch keep the
	/// place, so the next call goes on from that match.
	/// </summary>
	private bool PlayDay()
	{
		for (int i = Mathf.Max(0, dayCursor); i < BracketCount * 2; i++)
		{
			int k = i >> 1;
			int d = i & 1;
			Bracket bracket = Brackets[k][d];
			if (!PlayRound(bracket, d, k))
			{
				dayCursor = i;
				return false;
			}
		}
		dayCursor = -1;
		return true;
	}

	/// <summary>
	/// Sets the match offsets of a knockout draw: round r holds Draw >> (r + 1) matches starting at
	/// Standings[r]; the winners of the last round played sit from Standings[NbRound] on.
	/// </summary>
	private static void SetStandings(Bracket bracket)
	{
		bracket.Standings[0] = 0;
		for (int r = 0; r < bracket.NbRound && r + 1 < bracket.Standings.Length; r++)
		{
			bracket.Standings[r + 1] = (short)(bracket.Standings[r] + (bracket.Draw >> (r + 1)));
		}
	}

	/// <summary>
	/// Plays round NbRound - Round of a draw: each match's winner moves into the next round (or
	/// the winners' area after the last round). A missing opponent is a bye; a missing player on
	/// both sides leaves the next slot empty.
	/// </summary>
	private bool PlayRound(Bracket bracket, int disc, int k)
	{
		if (bracket.BnkNum < 0 || bracket.Round <= 0 || bracket.Draw <= 1)
		{
			return true;
		}
		if (bracket.Standings[1] == 0)
		{
			SetStandings(bracket);
		}
		int round = bracket.NbRound - bracket.Round;
		Tournament tournament = SelectEvent(bracket.BnkNum);
		TournamentCategory category = Categories[tournament.Category];
		int sets = bracket.Round == 1 && !bracket.Qualif ? category.NbSetFinal : category.NbSetRound;
		if (disc == 1)
		{
			sets = bracket.Round == 1 ? category.NbDoubleSetFinal : category.NbDoubleSet;
		}
		int first = bracket.Standings[round];
		if (resumeMatch >= 0)
		{
			first = resumeMatch;
			resumeMatch = -1;
		}
		for (int m = first; m < bracket.Standings[round + 1]; m++)
		{
			Match2 match = bracket.Match[m];
			int a = match.Player[0];
			int b = match.Player[1];
			int next = (bracket.Standings[round + 1] << 1) + (m - bracket.Standings[round]);
			int winner;
			if (a < 0 || b < 0)
			{
				winner = a >= 0 ? 0 : (b >= 0 ? 1 : -1);
			}
			else
			{
				winner = HasHuman(bracket, m, disc) ? PlayHumanMatch(k, match, disc, a, b, sets) : PlayCpuMatch(match, a, b, sets);
				if (winner < 0)
				{
					resumeMatch = m;
					return false;
				}
				int loser = winner == 0 ? b : a;
				TournamentEntry lost = GetEntrant(loser);
				lost.Compet[disc].LostRound = (sbyte)bracket.Round;
				lost.Compet[disc].Playing = false;
				if (loser < MaxPlayers && match.Player[winner] < MaxPlayers)
				{
					HeadToHead[match.Player[winner], loser]++;
				}
			}
			match.Winner = (sbyte)Mathf.Max(0, winner);
			bracket.SetPlayer(next, winner >= 0 ? match.Player[winner] : -1);
			if (winner >= 0 && bracket.Partner != null && next < bracket.Partner.Length)
			{
				bracket.Partner[next] = bracket.Partner[(m << 1) + winner];
			}
		}
		bracket.Round--;
		if (bracket.Round == 0 && !bracket.Qualif)
		{
			int champion = bracket.GetPlayer(bracket.Standings[bracket.NbRound] << 1);
			if (champion >= 0)
			{
				GetEntrant(champion).Compet[disc].LostRound = 0;
				GetEntrant(champion).Compet[disc].RealWin = true;
				GetEntrant(champion).Compet[disc].Playing = false;
			}
		}
		return true;
	}

	/// <summary>
	/// Decides a computer match between entrants a and b: each set goes to a side with a chance
	/// from the sides' levels, form and morale (GetWinChance); games are drawn to match (6-x, 7-5, or 7-6 with a
	/// tie-break). Returns the winning side (0 or 1) and fills the match score.
	/// </summary>
	internal int PlayCpuMatch(Match2 match, int a, int b, int sets)
	{
		float chanceA = GetWinChance(a, b);
		int needed = Mathf.Max(1, sets) / 2 + 1;
		MatchSummary.Clear();
		for (int s = 0; s < match.Score.Length; s++)
		{
			match.Score[s][0] = match.Score[s][1] = match.Score[s][2] = -1;
		}
		int set = 0;
		while (MatchSummary.Sets[0] < needed && MatchSummary.Sets[1] < needed && set < match.Score.Length)
		{
			int side = RandomUnit() < chanceA ? 0 : 1;
			int loserGames = RandomInt(7);
			int winnerGames = 6;
			match.Score[set][2] = -1;
			if (loserGames == 5)
			{
				winnerGames = 7;
			}
			else if (loserGames == 6)
			{
				winnerGames = 7;
				// The tie-break loser's points.
				match.Score[set][2] = (sbyte)RandomInt(6);
			}
			match.Score[set][side] = (sbyte)winnerGames;
			match.Score[set][side ^ 1] = (sbyte)loserGames;
			MatchSummary.Sets[side]++;
			MatchSummary.Games[side] += winnerGames;
			MatchSummary.Games[side ^ 1] += loserGames;
			set++;
		}
		MatchSummary.Winner = MatchSummary.Sets[0] >= needed ? 0 : 1;
		match.Retired = false;
		match.Wo = false;
		return MatchSummary.Winner;
	}

	/// <summary>
	/// Records the draws' state in the week's results (Results[compet][week]) of every player in
	/// them (or of the one bracket given): the event, the partner, the round lost (0 the winner,
	/// 7 a first-round loss), the points of that round for both ranking periods and the prize.
	/// With final set the results are marked Finished.
	/// </summary>
	internal void UpdateDraws(Bracket only, UpdateKind kind, bool final)
	{
		int week = Mathf.Clamp(Calendar.Week, 0, 51);
		for (int k = 0; k < BracketCount; k++)
		{
			for (int d = 0; d < 2; d++)
			{
				for (int q = 0; q < 2; q++)
				{
					Bracket bracket = q == 0 ? Brackets[k][d] : QualifyingBrackets[k][d];
					if ((only != null && bracket != only) || bracket.BnkNum < 0 || bracket.Draw <= 1 || bracket.Round == bracket.NbRound)
					{
						continue;
					}
					RecordBracket(bracket, d, week, final);
				}
			}
		}
	}

	private void RecordBracket(Bracket bracket, int disc, int week, bool final)
	{
		Tournament tournament = SelectEvent(bracket.BnkNum);
		TournamentCategory category = Categories[tournament.Category];
		int tour = (int)category.Tour;
		int firstRound = bracket.Standings[1] << 1;
		for (int slot = 0; slot < firstRound; slot++)
		{
			int id = bracket.GetPlayer(slot);
			if (id < 0)
			{
				continue;
			}
			TournamentEntry entry = GetEntrant(id);
			// Rounds left when the player went out: 0 the winner, NbRound a loss in round one.
			int lost = entry.Compet[disc].LostRound;
			if (lost < 0)
			{
				lost = bracket.Round;
			}
			int index = Mathf.Clamp(lost, 0, 8);
			MatchResult result = GetPlayer(id).Results[disc][week];
			result.Seed = bracket.BnkNum;
			result.Partner = disc == 1 ? entry.Partner[0] : (short)-1;
			result.LostRound = (sbyte)index;
			result.Points[tour][0] = category.RoundScores[tour][0][bracket.Qualif ? 1 : 0][index];
			result.Points[tour][1] = category.RoundScores[tour][1][bracket.Qualif ? 1 : 0][index];
			result.Gain = category.TotalPrize >> Mathf.Min(30, index + 1);
			if (bracket.Qualif)
			{
				result.Set(MatchResult.DrawFlag.Qualif);
			}
			if ((final || entry.Compet[disc].LostRound >= 0) && index != 0) // the ranking leaves out Finished results with LostRound 0
			{
				result.Set(MatchResult.DrawFlag.Finished);
			}
		}
	}

	/// <summary>
	/// Ends ProcessWeek: the entrants out of last week's draws are freed for reuse and the inactive
	/// players counted.
	/// </summary>
	internal void FinishWeek()
	{
		for (int i = 0; i < EntrantCount2; i++)
		{
			TournamentEntry entry = Entrants[i];
			for (int d = 0; d < 2; d++)
			{
				if (entry.Compet[d].LostRound >= 0)
				{
					entry.Compet[d].LostRound = -1;
					entry.Compet[d].Form = -1;
					entry.Compet[d].Playing = false;
				}
			}
		}
		InactiveCount = 0;
		for (int i = 0; i < EntrantCount2; i++)
		{
			if (!Entrants[i].Active)
			{
				InactiveCount++;
			}
		}
	}

	/// <summary>
	/// Closes the week: the calendar moves to the next week (a new season after week 52, whose
	/// results rows and week plans start empty) and its draws are yet to be made.
	/// </summary>
	private void NextWeek()
	{
		Calendar.DayOfWeek = 0;
		Calendar.Week++;
		if (Calendar.Week >= WeekCount)
		{
			Calendar.Week = 0;
			Calendar.WeekOffset++;
			Progress.SeasonCount++;
			for (int i = 0; i < EntrantCount2; i++)
			{
				for (int d = 0; d < 4; d += 2) // this year's prizes become last year's (PriCare 0 -> 1, 2 -> 3)
				{
					Players[i].PriCare[d + 1] = Players[i].PriCare[d];
					Players[i].PriCare[d] = 0;
				}
			}
			foreach (CoachRoster.CoachTournament coach in Coaches[CurrentTour].Tournaments)
			{
				foreach (CoachRoster.CoachTournament.TournamentSlot slot in coach.TournamentSlots)
				{
					slot.Tournament = -1; // the coached players plan the new season's events afresh
				}
			}
		}
		int week = Calendar.Week;
		for (int i = 0; i < EntrantCount2; i++)
		{
			for (int d = 0; d < 2; d++)
			{
				Players[i].Results[d][week].Reset();
			}
		}
		Calendar.IsLeap = false;
		Calendar.UpdateLastWeek();
		Calendar.ReportWeek = (ushort)Calendar.GetYear();
	}

	/// <summary>
	/// Places the week's draw into main bracket k: slot m gets players[m] (-1 an empty slot, a bye
	/// for the opponent). Every placed entrant is marked as playing in it.
	/// </summary>
	internal void FillBracket(int k, int[] players, int disc)
	{
		Bracket bracket = Brackets[k][disc];
		SetStandings(bracket);
		for (int m = 0; m < bracket.Draw && m < players.Length; m++)
		{
			bracket.SetPlayer(m, players[m]);
			if (players[m] >= 0)
			{
				CompetSlot slot = GetEntrant(players[m]).Compet[disc];
				slot.Form = (sbyte)k;
				slot.LostRound = -1;
				slot.Playing = true;
			}
		}
		bracket.Round = bracket.NbRound;
	}

	/// <summary>
	/// Lists into ids the events of the year starting in week (or weekAfter, when not -1: those
	/// whose category has a qualifying draw for disc, which ProcessWeek makes that week) that
	/// hold a draw for disc (2: either), of the tour given (Any: all), of category filter and in
	/// country filter2 (-1: any). The list ends with -1; returns how many were found.
	/// </summary>
	internal int CollectEvents(int[] ids, int year, int disc, int week, int weekAfter, TourType tour, int filter, int filter2)
	{
		int count = 0;
		for (int b = 0; b < BankCount && count < ids.Length - 1; b++)
		{
			Tournament t = Banks[b];
			if (t.Week != week && (weekAfter == -1 || t.Week != weekAfter || Categories[t.Category].Qualif[disc & 1].Draw == 0))
			{
				continue;
			}
			if (!t.IsYearAllowed(year))
			{
				continue;
			}
			if (disc < 2 ? t.Draw[disc] == DrawKind.None : (t.Draw[0] == DrawKind.None && t.Draw[1] == DrawKind.None))
			{
				continue;
			}
			if ((tour != TourType.Any && Categories[t.Category].Tour != tour) || (filter != -1 && t.Category != filter) || (filter2 != -1 && t.Country != filter2))
			{
				continue;
			}
			ids[count++] = b;
		}
		ids[count] = -1;
		return count;
	}

	/// <summary>
	/// Whether entering bracket slot (k, or k + BracketCount for a qualifying draw) in disc clashes
	/// with the entrant's draw in the other format: it does when that draw is another event
	/// (bank, or the slot's own event when bank is -1).
	/// </summary>
	internal bool HasConflict(int slot, int disc, TournamentEntry entrant, int bank)
	{
		int other = entrant.Compet[disc ^ 1].Form;
		if (other < 0)
		{
			return false;
		}
		Bracket mine = slot >= BracketCount ? QualifyingBrackets[slot - BracketCount][disc] : Brackets[slot][disc];
		int myBank = bank != -1 ? bank : mine.BnkNum;
		int otherBank = Brackets[other][disc ^ 1].BnkNum;
		return otherBank != -1 && otherBank != myBank;
	}

	/// <summary>
	/// IndexComparer's order for the tour, format and period SortSlots set: more points first,
	/// then the better best-week points, then the lower index.
	/// </summary>
	internal int CompareEntrants(int a, int b)
	{
		RankEntry ra = GetEntrant(a).Compet[SortRound].Rank[(int)SortTour][SortDraw];
		RankEntry rb = GetEntrant(b).Compet[SortRound].Rank[(int)SortTour][SortDraw];
		if (ra.TotalPoint != rb.TotalPoint)
		{
			return rb.TotalPoint.CompareTo(ra.TotalPoint);
		}
		if (ra.BestPoint != rb.BestPoint)
		{
			return rb.BestPoint.CompareTo(ra.BestPoint);
		}
		return a.CompareTo(b);
	}

	/// <summary>RankComparer's order of doubles pairs: more points, then the higher tier.</summary>
	internal int ComparePairs(int a, int b)
	{
		Pairing pa = Pairings[(int)SortTour][a];
		Pairing pb = Pairings[(int)SortTour][b];
		if (pa.TotalPoint != pb.TotalPoint)
		{
			return pb.TotalPoint.CompareTo(pa.TotalPoint);
		}
		if (pa.Tier != pb.Tier)
		{
			return pb.Tier.CompareTo(pa.Tier);
		}
		return a.CompareTo(b);
	}
}

internal partial class Draw2
{
	/// <summary>
	/// The draw of event bank in format Mode, its qualifying draw when Qual is set: searched among
	/// the week's main draws, then the qualifying draws. Round and TrnNum are the view's values
	/// and do not change the search. With fallback an event without a draw gives the spare last
	/// bracket (as SelectBracket does), otherwise null.
	/// </summary>
	internal Bracket ONGbtBnkAcceList(int bank, int Mode, bool Qual, int Round, int TrnNum, bool fallback)
	{
		for (int i = 0; i < BracketCount; i++)
		{
			if (Brackets[i][Mode].BnkNum == bank && Brackets[i][Mode].Qualif == Qual)
			{
				return Brackets[i][Mode];
			}
		}
		for (int i = 0; i < BracketCount; i++)
		{
			if (QualifyingBrackets[i][Mode].BnkNum == bank && QualifyingBrackets[i][Mode].Qualif == Qual)
			{
				return QualifyingBrackets[i][Mode];
			}
		}
		return fallback ? Brackets[BracketCount - 1][Mode] : null;
	}

	/// <summary>
	/// The round number shown for round (counted from the first) of a team event spread over the
	/// year: its DavisRound is the first round it holds, so its rounds follow on from there. The
	/// season finals (finals) count from the first round. -1 when the round is not held.
	/// </summary>
	internal int GetAnnualCategoryDavis(int round, bool qualif, int sex, Tournament tournament, bool finals, int offset)
	{
		int rounds = tournament.NbRound[Mathf.Clamp(sex, 0, 1)];
		if (round < 0 || (!finals && rounds > 0 && round > rounds))
		{
			return -1;
		}
		if (finals || qualif || tournament.DavisRound == 0)
		{
			return round + offset;
		}
		return round + tournament.DavisRound - 1 + offset;
	}
}

internal partial class Draw2
{
	// ---------------- Weekly entry helpers (ProcessWeek) ----------------

	/// <summary>Puts a player on an entry list slot; in doubles the planned partner comes along.</summary>
	internal void AddEntry(Bracket bracket, int slot, int playerId, int disc)
	{
		bracket.SetPlayer(slot, playerId);
		if (disc == 1)
		{
			bracket.Partner[slot] = GetEntrant(playerId).Partner[1];
		}
		GetEntrant(playerId).Seed = bracket.BnkNum;
	}

	/// <summary>Logs a week event on an entrant: training and matches tire, rest recovers.</summary>
	internal void AddEvent(int entrantId, EventKind kind, int value)
	{
		TournamentEntry entrant = GetEntrant(entrantId);
		if (kind == EventKind.Rest)
		{
			entrant.Fatigue = (byte)Mathf.Max(0, entrant.Fatigue - value);
		}
		else
		{
			entrant.Fatigue = (byte)Mathf.Min(255, entrant.Fatigue + value);
		}
	}

	/// <summary>Days of rest: fatigue falls by 5 a day, 10 with full rest.</summary>
	internal void AddRest(TournamentEntry entrant, int days, bool full)
	{
		AddEvent(entrant.TourNum, EventKind.Rest, days * (full ? 10 : 5));
	}

	/// <summary>A rested entrant's morale recovers by one point up to 100.</summary>
	internal void ApplyRest(TournamentEntry entrant)
	{
		entrant.Morale = (byte)Mathf.Min(100, entrant.Morale + 1);
	}

	/// <summary>An entrant can travel unless injured or taking the year off.</summary>
	internal bool CanTravel(TournamentEntry entrant, int bank, int week)
	{
		return !entrant.Incapacitated && !entrant.YearOff;
	}

	/// <summary>How many players of a country a draw's entry list already holds.</summary>
	internal int CountCountry(Bracket bracket, int country, int disc)
	{
		int count = 0;
		for (int m = 0; m < bracket.Draw && m < bracket.Match.Length * 2; m++)
		{
			int id = bracket.GetPlayer(m);
			if (id >= 0 && GetPlayer(id).Country == country)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The doubles partner a player enters with: the planned one when still active, else the first
	/// active player of the same tour who has no partner and no doubles entry. -1 when none.
	/// </summary>
	internal int FindPartnerFor(int playerId, int bank)
	{
		TournamentEntry entrant = GetEntrant(playerId);
		int planned = entrant.Partner[1];
		if (planned != -1 && GetEntrant(planned).Active)
		{
			return planned;
		}
		for (int i = 0; i < MatchCount; i++)
		{
			int id = SelectedIds[i];
			TournamentEntry other = GetEntrant(id);
			if (id != playerId && other.Active && !other.Human && other.Partner[1] == -1 && Assignments[1][id] == -1 && GetPlayer(id).Junior == GetPlayer(playerId).Junior)
			{
				SetPartner(playerId, id, 1, false, false);
				return id;
			}
		}
		return -1;
	}

	/// <summary>
	/// Travel distance to an event: 0 at home, 1 in the same zone, 2 farther. The entrant's
	/// CurrentLocation is the zone he is in (-1: at home).
	/// </summary>
	internal float GetDistance(TournamentEntry entrant, bool fromHome, int bank)
	{
		int country = GetPlayer(entrant.TourNum).Country;
		int target = Banks[bank].Country;
		if (target < 0 || (target == country && (fromHome || entrant.CurrentLocation < 0)))
		{
			return 0f;
		}
		int zone = !fromHome && entrant.CurrentLocation >= 0 ? entrant.CurrentLocation : (country >= 0 ? Countries[country].Zone : -1);
		return zone == Countries[target].Zone ? 1f : 2f;
	}

	/// <summary>The event a coached player planned for a week (his week slot), -1 when none.</summary>
	internal int GetPlannedEvent(TournamentEntry entrant, int week, int disc)
	{
		CoachRoster.CoachTournament.TournamentSlot slot = GetCoachSlot(entrant).TournamentSlots[Mathf.Clamp(week, 0, 52)];
		return slot.IsWithdrawn ? -1 : slot.Tournament;
	}

	/// <summary>The entry list slot of the entrant's booked event, -1 when none.</summary>
	internal int GetPreferredBracket(TournamentEntry entrant, int disc, ref bool noRecentPoints)
	{
		if (entrant.Seed == -1)
		{
			return -1;
		}
		for (int k = 0; k < BracketCount; k++)
		{
			if (QualifyingBrackets[k][disc].BnkNum == entrant.Seed)
			{
				noRecentPoints = false;
				return k;
			}
		}
		return -1;
	}

	/// <summary>
	/// A qualifying draw's size: the category's, at least enough for the event's qualifiers after
	/// nbRound rounds.
	/// </summary>
	internal int GetQualifDraw(int draw, int nbRound, int disc, Tournament tournament)
	{
		return Mathf.Min(MaxQualifDraw, Mathf.Max(draw, tournament.QualifDraw[disc] << nbRound));
	}

	/// <summary>How many qualifiers an event's main draw takes.</summary>
	internal int GetQualifierCount(Tournament tournament, int disc)
	{
		return tournament.QualifDraw[disc];
	}

	/// <summary>
	/// The round shown for rounds counted from the end (0 the final): 1 the first round of the
	/// event's draw; qualifying rounds are shown negative.
	/// </summary>
	internal int GetRoundNumber(int round, bool qualif, int compet, Tournament tournament, bool finals, int offset)
	{
		int number = tournament.NbRound[Mathf.Clamp(compet, 0, 1)] - round + offset;
		return qualif ? -number : number;
	}

	/// <summary>Whether a player is booked on an event of the given week.</summary>
	internal bool IsBusyNextWeek(int playerId, int week)
	{
		int seed = GetEntrant(playerId).Seed;
		return seed >= 0 && seed < BankCount && Banks[seed].Week == (week > 52 ? week - 52 : week);
	}

	/// <summary>Whether an entrant is still in a draw this week (singles or doubles): not yet out of it.</summary>
	internal bool IsEngaged(TournamentEntry entrant, bool singlesOnly)
	{
		return (entrant.Compet[0].Form != -1 && entrant.Compet[0].LostRound == -1) || (!singlesOnly && entrant.Compet[1].Form != -1 && entrant.Compet[1].LostRound == -1);
	}

	/// <summary>
	/// A computer player turns an entry down with a chance of 1 - Activity; each refusal is counted
	/// for the event.
	/// </summary>
	internal bool IsRefused(Player player, Bracket bracket, ref int refusals, int disc, int slot, bool qualif)
	{
		if (GetEntrant(player.TourNum).Human || RandomUnit() < player.Activity)
		{
			return false;
		}
		refusals++;
		return true;
	}

	/// <summary>Whether a player sits out: injured, taking the year off, or worn out.</summary>
	internal bool IsResting(int id, bool strict, bool humanToo)
	{
		TournamentEntry entrant = GetEntrant(id);
		if (entrant.Human && !humanToo)
		{
			return false;
		}
		return entrant.Incapacitated || entrant.YearOff || entrant.Fatigue > (strict ? 150 : 200);
	}

	/// <summary>Whether the current partner is also the one planned for the coming event.</summary>
	internal bool KeepsPartner(TournamentEntry entrant)
	{
		return entrant.Partner[1] == entrant.Partner[0];
	}

	/// <summary>Whether a player has no partner planned (entry) or current.</summary>
	internal bool LacksPartner(TourType tour, int playerId, bool entry, bool strict)
	{
		return GetEntrant(playerId).Partner[entry ? 1 : 0] == -1;
	}

	/// <summary>Books an entrant on the event of qualifying list slot.</summary>
	internal void RegisterQualif(TournamentEntry entrant, int disc, int slot)
	{
		entrant.Seed = QualifyingBrackets[slot][disc].BnkNum;
	}

	/// <summary>Pairs two players (both ways) in partner slot (0 current, 1 planned).</summary>
	internal void SetPartner(int playerId, int partner, int slot, bool keepOld, bool notify)
	{
		TournamentEntry entrant = GetEntrant(playerId);
		if (!keepOld && entrant.Partner[slot] >= 0 && entrant.Partner[slot] != partner)
		{
			GetEntrant(entrant.Partner[slot]).Partner[slot] = -1;
		}
		entrant.Partner[slot] = (short)partner;
		if (partner >= 0)
		{
			GetEntrant(partner).Partner[slot] = (short)playerId;
		}
	}

	/// <summary>Publishes the draw whose computer matches the match view lists (CpuMatch section).</summary>
	internal void ShowList(ListKind kind, Bracket bracket)
	{
		Helpers.Settings.SetDouble("CpuMatch", "ListKind", (double)(int)kind);
		Helpers.Settings.SetDouble("CpuMatch", "ListBank", (double)(bracket != null ? bracket.BnkNum : -1));
	}

	/// <summary>An offered qualifying place: taken unless the player rests.</summary>
	internal MatchOutcome TryEnterQualif(int playerId, int disc, int slot, bool forced, bool ask)
	{
		return IsResting(playerId, false, true) ? MatchOutcome.Refused : MatchOutcome.Accepted;
	}

	/// <summary>
	/// The week's training of a coached player (index among the coached players): unless he
	/// played an event this week or is kept from events by an injury, he trains his week plan
	/// (the hours per skill of the schedule he follows, WeekLoads) again; they are his training
	/// hours of the week (NbTrainingHour).
	/// </summary>
	internal void UpdateEntrant(int index, bool clamp)
	{
		int id = GetTournamentNumber(index, -1);
		TournamentEntry entry = GetEntrant(id);
		int week = Mathf.Clamp(Calendar.Week, 0, WeekCount - 1);
		float[] plan = GetCoachSlot(entry).WeekLoads;
		float hours = 0f;
		for (int skill = 0; skill < plan.Length && !entry.Incapacitated && Players[id].Results[0][week].Seed < 0; skill++)
		{
			if (plan[skill] > 0f)
			{
				Train(index, skill, 1, plan[skill]);
				hours += plan[skill];
			}
		}
		if (hours > 0f)
		{
			entry.NbTrainingHour = (sbyte)Mathf.Clamp(Mathf.RoundToInt(hours), 1, 127); // his week's hours, which tire him (ProcessWeek)
		}
		ApplySkills(Players[id], clamp, -1f);
	}

	/// <summary>Readies a Winner2 draw: its match offsets, all rounds still to play.</summary>
	internal void BuildWinnerBracket(int target, int disc)
	{
		Bracket bracket = Brackets[target][disc];
		SetStandings(bracket);
		bracket.Round = bracket.NbRound;
	}

	/// <summary>Pairs the doubles draw of slot: the two players of each first-round side are partners.</summary>
	internal void PairTeams(int slot)
	{
		Bracket bracket = Brackets[slot][1];
		for (int m = 0; m + 1 < bracket.Draw && m + 1 < bracket.Partner.Length; m += 2)
		{
			bracket.Partner[m] = (short)bracket.GetPlayer(m + 1);
			bracket.Partner[m + 1] = (short)bracket.GetPlayer(m);
		}
	}

	/// <summary>
	/// Fills a team event's draw with the best-ranked free player of each country, one per
	/// country, in ranking order.
	/// </summary>
	internal void FillTeamDraw(int eventSlot, int disc, int week)
	{
		Bracket bracket = Brackets[eventSlot][disc];
		ArrayFactory.Fill<int>(DrawPlayers, -1, -1);
		bool[] taken = new bool[Countries.Length];
		int placed = 0;
		for (int r = 0; r < MatchCount && placed < bracket.Draw; r++)
		{
			int id = Orderings[0][r].Ranks[0][disc][0];
			if (id < 0 || id >= EntrantCount2)
			{
				continue;
			}
			int country = GetPlayer(id).Country;
			if (taken[country] || IsEngaged(GetEntrant(id), false) || IsResting(id, false, false))
			{
				continue;
			}
			taken[country] = true;
			DrawPlayers[placed++] = id;
		}
		FillBracket(eventSlot, DrawPlayers, disc);
	}
}
