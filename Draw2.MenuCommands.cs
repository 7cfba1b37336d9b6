using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// -------- Career management: the keywords WorldTourHandler runs on the career ----------
// Argument layouts are given per member ("args: ..."); a value written back through the
// command's own result binding is called "result". Coached players are given by their index
// among the coach's players (GetTournamentNumber); other players by their entrant number.

internal partial class Draw2
{
	/// <summary>Whether the tour match in hand is a real draw match or a practice one.</summary>
	internal enum MatchPhase
	{
		None,
		Tour,
		Practice
	}

	internal enum PlayerSex
	{
		Male,
		Female
	}

	/// <summary>Head-to-head over the plain schedule (singles) or over every format.</summary>
	internal enum ScheduleKind
	{
		Default,
		All
	}

	/// <summary>Training schedule editing: Recording appends each training given to EditedSchedule.</summary>
	internal enum PanelMode
	{
		Idle,
		Recording
	}

	internal enum TrainingFocus
	{
		None
	}

	internal enum TimeUnit
	{
		Seconds
	}

	/// <summary>A coaching value as stored (bka) or rounded for display.</summary>
	internal enum ValueKind
	{
		bka,
		Displayed
	}

	/// <summary>Training gain per style (0..9) for volley work, as a fraction (0.15 = +15%).</summary>
	internal static readonly float[] VolleyStyleBonus = { 0f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f, 0.1f, 0.05f, 0f };

	/// <summary>Loss of efficiency of a tactic (row, 0..3) played against another (column).</summary>
	internal static readonly float[,] TacticMalus =
	{
		{ 0f, 0.1f, 0.2f, 0.1f },
		{ 0.1f, 0f, 0.1f, 0.2f },
		{ 0.2f, 0.1f, 0f, 0.1f },
		{ 0.1f, 0.2f, 0.1f, 0f }
	};

	/// <summary>
	/// Energy modes 1..3: row 0 the share of energy kept for the match, row 1 the share of the
	/// player's level played; mode 0 plays at full level.
	/// </summary>
	internal static readonly float[,] EnergyModeRatio =
	{
		{ 0.9f, 0.75f, 0.6f },
		{ 0.95f, 0.85f, 0.75f }
	};

	/// <summary>Skills raised by the body trainings (TrainingSchedule.TrainingNames order).</summary>
	private static readonly int[] BodySkills = { 20, 21, 20, 20, 19, 22, 21 };

	/// <summary>Skills of the training bundles (TrainingSchedule.SkillNames order).</summary>
	private static readonly int[][] BundleSkills =
	{
		new int[] { 0, 1, 2 },
		new int[] { 3, 4, 5 },
		new int[] { 6, 7, 8 },
		new int[] { 14, 15, 16, 17 }
	};

	/// <summary>Price of each coach-centre equipment (CCoachCenter.m_Equipment index).</summary>
	private static readonly int[] EquipmentPrices = { 0, 5000, 8000, 12000, 15000, 20000, 25000, 30000, 40000, 50000, 60000, 75000, 90000, 100000, 120000, 150000, 180000, 200000, 250000, 300000, 400000 };

	/// <summary>Accounting columns of CoachTournament.RoundScores (row = year since the start).</summary>
	internal const int BookPrize = 0;
	internal const int BookSponsor = 1;
	internal const int BookEquipment = 4;

	internal TrainingSchedule EditedSchedule = new TrainingSchedule();
	internal PanelMode Panel;
	/// <summary>The player made for a new career (setdatafornewgame); StartNewTour coaches him.</summary>
	internal int NewPlayer = -1;
	internal int PickTimeout = 60;
	private readonly List<int> lookingForCoach = new List<int>();

	/// <summary>The season is under way once the career has begun and a day has been played.</summary>
	internal bool SeasonStarted
	{
		get
		{
			return CareerBegun && (Calendar.Week > 0 || Calendar.DayOfWeek > 0);
		}
	}

	/// <summary>The name cut to max characters, for narrow lists ("NameS", "NameVS").</summary>
	internal string uz(string name, int max)
	{
		if (name == null)
		{
			return string.Empty;
		}
		return name.Length > max ? name.Substring(0, max) : name;
	}

	private static IniFile.IniSection Table(string name)
	{
		return Helpers.Settings.GetSection(name, true, false);
	}

	private CoachRoster Roster
	{
		get
		{
			return Coaches[CurrentTour];
		}
	}

	private int YearRow()
	{
		return Mathf.Clamp(Calendar.GetYear() - Calendar.StartYear, 0, MaxYear2 - 1) + 3;
	}

	/// <summary>Books an amount (positive income, negative expense) on a coached player's account.</summary>
	internal void Book(CoachRoster.CoachTournament coach, int column, int amount)
	{
		coach.Cash += amount;
		coach.RoundScores[YearRow(), column] += amount;
		coach.RoundScores[0, column] += amount;
	}

	private CoachRoster.CoachTournament CoachedAt(int index)
	{
		if (index < 0 || index >= Roster.ActiveTourCount)
		{
			return null;
		}
		return Roster.Tournaments[index];
	}

	// ---------------- New career ----------------

	/// <summary>
	/// Readies a new career: a fresh year of the tour data, and the player the human will coach,
	/// taken from the lowest-ranked senior of the data (the setplayer* keywords then edit him). The
	/// new-game defaults are written to "WT_Intern" (NG_Name, NG_Country, NG_Age).
	/// </summary>
	internal void SetDataForNewGame(MenuScreen screen)
	{
		ResetTours(); // the players as the tour data has them, not as the last career left them
		ResetToNormalGame(screen);
		NewPlayer = -1;
		for (int i = EntrantCount2 - 1; i >= 0 && NewPlayer == -1; i--)
		{
			int id = Orderings[0][i].Ranks[0][0][0];
			if (id >= 0 && id < EntrantCount2 && !Players[id].Junior)
			{
				NewPlayer = id;
			}
		}
		if (NewPlayer == -1)
		{
			NewPlayer = EntrantCount2 - 1;
		}
		Player player = Players[NewPlayer];
		for (int d = 0; d < 2; d++)
		{
			for (int w = 0; w < WeekCount; w++)
			{
				player.Results[d][w].Reset();
			}
		}
		InitializeSkills(player, false); // a newcomer: his skills' shape, at a beginner's level
		Helpers.Settings.SetString("WT_Intern", "NG_Name", player.Name);
		Helpers.Settings.SetString("WT_Intern", "NG_Country", Countries[player.Country].Title ?? string.Empty);
		Helpers.Settings.SetDouble("WT_Intern", "NG_Age", (double)AdultAge);
		Helpers.Settings.SetDouble("WT_Intern", "NG_Player", (double)NewPlayer);
	}

	/// <summary>The player of an entrant number, null when there is none (a number out of range).</summary>
	private Player PlayerOf(int id)
	{
		return id >= 0 && id < EntrantCount2 ? Players[id] : null;
	}

	private Player EditedPlayer(int index)
	{
		return PlayerOf(index < 0 ? NewPlayer : index);
	}

	/// <summary>args: player (-1 the new one), name.</summary>
	internal void SetPlayerName(MenuItem.ActionEntry command)
	{
		Player player = EditedPlayer(command.Args.GetInt(0));
		string name = command.Args.GetString(1);
		if (player != null && !string.IsNullOrEmpty(name))
		{
			player.SetName(name.Length > MaxNameLength ? name.Substring(0, MaxNameLength) : name);
			player.ShortName = player.Name;
		}
	}

	/// <summary>args: player (-1 the new one), country (code, title or index).</summary>
	internal void SetPlayerCountry(MenuItem.ActionEntry command)
	{
		Player player = EditedPlayer(command.Args.GetInt(0));
		string text = command.Args.GetString(1);
		int country = FindIndex(text, SortOrder.ByCode);
		if (country == -1)
		{
			country = FindIndex(text, SortOrder.ByName);
		}
		if (country == -1)
		{
			country = Mathf.Clamp(command.Args.GetInt(1), 0, EntryCount - 1);
		}
		if (player != null && country >= 0)
		{
			player.Country = (short)country;
		}
	}

	/// <summary>args: player (-1 the new one), age (14..). Under 18 he starts as a junior.</summary>
	internal void SetPlayerStartAge(MenuItem.ActionEntry command)
	{
		Player player = EditedPlayer(command.Args.GetInt(0));
		int age = Mathf.Max(MinAge, command.Args.GetInt(1));
		if (player == null)
		{
			return;
		}
		player.Junior = age < AdultAge;
		player.JuniorNbDay = player.Junior ? (AdultAge - age) * WeekCount * DaysPerWeek : 0;
		Helpers.Settings.SetDouble("WT_Intern", "NG_Age", (double)age);
	}

	/// <summary>args: player (-1 the new one), talent index, value.</summary>
	internal void SetPlayerTalent(MenuItem.ActionEntry command)
	{
		Player player = EditedPlayer(command.Args.GetInt(0));
		int talent = command.Args.GetInt(1);
		if (player != null && talent >= 0 && talent < Player.TalentCount)
		{
			player.Talent[talent] = command.Args.GetFloat(2);
		}
	}

	/// <summary>args: player (-1 the new one), talent index; result: the talent.</summary>
	internal void GetPlayerTalent(MenuItem.ActionEntry command)
	{
		Player player = EditedPlayer(command.Args.GetInt(0));
		int talent = command.Args.GetInt(1);
		command.Args.SetDouble(player != null && talent >= 0 && talent < Player.TalentCount ? (double)player.Talent[talent] : 0d, -1);
	}

	/// <summary>args: month (1..12); result: its days in the current year.</summary>
	internal void GetMaxDayInMonth(MenuItem.ActionEntry command)
	{
		int month = Mathf.Clamp(command.Args.GetInt(0), 1, 12);
		int year = Mathf.Clamp(Calendar.GetYear(), 1, 9999);
		command.Args.SetDouble((double)DateTime.DaysInMonth(year, month), -1);
	}

	// ---------------- Training ----------------

	/// <summary>While a schedule is recorded, each training given is appended to it.</summary>
	internal void RecordTraining(SkillKind kind, int value, int amount)
	{
		if (Panel != PanelMode.Recording || EditedSchedule.EntryCount >= TrainingSchedule.SlotCount)
		{
			return;
		}
		TrainingSchedule.ScheduleEntry entry = EditedSchedule.Entries[EditedSchedule.EntryCount++];
		entry.Mode = kind;
		entry.Num = (short)value;
		entry.Amount = (byte)Mathf.Clamp(amount, 0, 255);
	}

	/// <summary>
	/// Hours of work on one skill: the gain per hour grows with the player's talent for it and
	/// the coach's technique, shrinks as the skill nears 100 and with the energy an injury takes.
	/// While a schedule is followed (bookingPlan) the hours also go into his week plan (WeekLoads).
	/// </summary>
	private void Train(int tourIndex, int skill, int hours, float factor)
	{
		int id = GetTournamentNumber(tourIndex, -1);
		if (id < 0 || skill < 0 || skill >= Player.SkillCount || hours <= 0)
		{
			return;
		}
		Player player = GetPlayer(id);
		TournamentEntry entry = GetEntrant(id);
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		float talent = player.Talent[skill % Player.TalentCount];
		float rate = 0.04f * (1f + talent / 100f) * (0.5f + Roster.TechniqueWeight) * factor * coach.GetEnergyFactor();
		player.Skill[skill] = Mathf.Min(100f, player.Skill[skill] + hours * rate * (1f - player.Skill[skill] / 110f));
		if (bookingPlan)
		{
			coach.WeekLoads[skill] += hours * factor;
		}
		entry.NbTrainingHour = (sbyte)Mathf.Clamp(entry.NbTrainingHour + hours, 0, 127);
		entry.Fatigue = (byte)Mathf.Clamp(entry.Fatigue + hours, 0, 255);
		ApplySkills(player, true, -1f);
	}

	/// <summary>Trains one skill (an index of Player.Skill) of a coached player.</summary>
	internal void TrainSkill(int tourIndex, AnimationClip2 skill, int hours, float factor, TrainingFocus focus)
	{
		Train(tourIndex, (int)skill, hours, factor);
	}

	/// <summary>Body training (TrainingSchedule.TrainingNames): raises the form skills.</summary>
	internal void TrainBody(int tourIndex, EventKind kind, int hours)
	{
		Train(tourIndex, BodySkills[Mathf.Clamp((int)kind, 0, BodySkills.Length - 1)], hours, 1f);
	}

	/// <summary>Mental training: half the gain, half the strain of skill work.</summary>
	internal void TrainMental(int tourIndex, AnimationClip2 skill, int hours)
	{
		Train(tourIndex, (int)skill, hours, 0.5f);
	}

	/// <summary>Practice matches: every stroke skill gains a little.</summary>
	internal void TrainPractice(int tourIndex, int value, int hours)
	{
		for (int skill = 0; skill <= 17; skill++)
		{
			Train(tourIndex, skill, hours, 0.1f);
		}
	}

	/// <summary>A bundle (TrainingSchedule.SkillNames): its skills share the hours.</summary>
	internal void TrainBundle(int tourIndex, EventKind kind, int hours)
	{
		int[] skills = BundleSkills[Mathf.Clamp((int)kind, 0, BundleSkills.Length - 1)];
		for (int i = 0; i < skills.Length; i++)
		{
			Train(tourIndex, skills[i], hours, 1f / skills.Length);
		}
	}

	private bool bookingPlan;

	/// <summary>
	/// Gives a coached player a whole stored schedule (index 0..19; -1 the edited one), which
	/// becomes his week plan: the weekly step (UpdateEntrant) trains it again each week.
	/// </summary>
	internal void TrainSchedule(int tourIndex, int scheduleIndex, bool record)
	{
		TrainingSchedule schedule = scheduleIndex < 0 ? EditedSchedule : Roster.Staff[scheduleIndex];
		CoachRoster.CoachTournament plan = CoachedAt(tourIndex);
		if (plan != null)
		{
			Array.Clear(plan.WeekLoads, 0, plan.WeekLoads.Length);
		}
		bookingPlan = plan != null;
		for (int i = 0; i < schedule.EntryCount; i++)
		{
			TrainingSchedule.ScheduleEntry entry = schedule.Entries[i];
			if (record)
			{
				RecordTraining(entry.Mode, entry.Num, entry.Amount);
			}
			switch (entry.Mode)
			{
			case SkillKind.djx:
				TrainSkill(tourIndex, (AnimationClip2)entry.Num, entry.Amount, 1f, TrainingFocus.None);
				break;
			case SkillKind.djy:
				TrainBody(tourIndex, (EventKind)entry.Num, entry.Amount);
				break;
			case SkillKind.djz:
				TrainMental(tourIndex, (AnimationClip2)entry.Num, entry.Amount);
				break;
			case SkillKind.dka:
				TrainPractice(tourIndex, entry.Num, entry.Amount);
				break;
			case SkillKind.bkb:
				TrainBundle(tourIndex, (EventKind)entry.Num, entry.Amount);
				break;
			}
		}
		bookingPlan = false;
	}

	/// <summary>args: player, skill (-1 the average), section; result: the level he can reach.</summary>
	internal void GetPotential(MenuItem.ActionEntry command)
	{
		Player player = PlayerOf(command.Args.GetInt(0));
		int skill = command.Args.GetInt(1);
		float total = 0f;
		int count = 0;
		for (int i = 0; i < Player.SkillCount && player != null; i++)
		{
			if (skill < 0 || skill == i)
			{
				total += player.Skill[i] + (100f - player.Skill[i]) * Mathf.Clamp01(player.Talent[i % Player.TalentCount] / 100f);
				count++;
			}
		}
		command.Args.SetDouble(count > 0 ? (double)Mathf.Round(total / count) : 0d, -1);
	}

	/// <summary>
	/// The coaching value of a stat for a player: what the coach and the staff working for him
	/// (paid for him) bring, from their Measurements (the first for their specialty, the second
	/// for their other stat).
	/// </summary>
	internal float GetStatValue(Player player, StatKind stat, ValueKind kind)
	{
		TournamentEntry entry = player != null ? GetEntrant(player.TourNum) : null;
		if (entry == null || !entry.Human)
		{
			return 0f;
		}
		CoachRoster roster = Coaches[entry.CoachNum];
		float value = 0f;
		for (int i = 0; i < roster.Members.Length; i++)
		{
			CoachRoster.MemberSlot member = roster.Members[i];
			if (member.Num < 0 || (member.Num != 80 && (member.PayFor & (1 << entry.Mode)) == 0))
			{
				continue;
			}
			Competitor staff = Competitors[member.Num];
			if (staff.dkk == stat)
			{
				value += staff.Measurements[0];
			}
			else if (staff.dkl == stat)
			{
				value += staff.Measurements[1];
			}
		}
		return kind == ValueKind.Displayed ? Mathf.Round(value * 10f) / 10f : value;
	}

	/// <summary>args: coached player, tour, surface, result; result: the best training partner.</summary>
	internal void GetTrainPartner(MenuItem.ActionEntry command, bool sameCountry)
	{
		int id = GetTournamentNumber(command.Args.GetInt(0), -1);
		command.Args.SetDouble((double)FindTrainPartner(id, sameCountry), -1);
	}

	/// <summary>The free computer player nearest in level to the player (-1 none).</summary>
	internal int FindTrainPartner(int id, bool sameCountry)
	{
		if (id < 0)
		{
			return -1;
		}
		int best = -1;
		float bestGap = float.MaxValue;
		for (int i = 0; i < EntrantCount2; i++)
		{
			TournamentEntry other = Entrants[i];
			if (i == id || other.Human || !other.Active || IsEngaged(other, false) || (sameCountry && Players[i].Country != Players[id].Country))
			{
				continue;
			}
			float gap = Mathf.Abs(GetLevel(i) - GetLevel(id));
			if (gap < bestGap)
			{
				bestGap = gap;
				best = i;
			}
		}
		return best;
	}

	// ---------------- Staff ----------------

	private bool IsStaffValid(int staff)
	{
		return staff >= 0 && staff < Competitors.Length - 1 && !string.IsNullOrEmpty(Competitors[staff].Name) && Competitors[staff].FromYear <= Calendar.GetYear();
	}

	/// <summary>The staff record at position index of the list (hired only, or every valid one).</summary>
	private int StaffAt(int index, bool hiredOnly)
	{
		for (int i = 0; i < Competitors.Length - 1; i++)
		{
			if (IsStaffValid(i) && (!hiredOnly || Roster.FindMemberIndex(i) != -1) && index-- == 0)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>args: 1 hired only, else every staff member of the data; result: the count.</summary>
	internal void GetTrainerCount(MenuItem.ActionEntry command)
	{
		bool hiredOnly = command.Args.GetInt(0) != 0;
		int count = 0;
		while (StaffAt(count, hiredOnly) != -1)
		{
			count++;
		}
		command.Args.SetDouble((double)count, -1);
	}

	/// <summary>
	/// args: list index, section, hired only (0/1), [coached player]; the staff member's values go
	/// to section (Num, Name, NameS, Remarks, WeeklyWage, Plane, Hotel, Specialty, Stat, Measure0..2,
	/// Hired, PaidFor, TravelWith for the coached player).
	/// </summary>
	internal void GetTrainerInfo(MenuItem.ActionEntry command)
	{
		int staff = StaffAt(command.Args.GetInt(0), command.Args.GetInt(2) != 0);
		IniFile.IniSection s = Table(command.Args.GetString(1));
		s.SetNumber("Num", (double)staff, Helpers.Settings);
		if (staff != -1)
		{
			Competitor c = Competitors[staff];
			int slot = Roster.FindMemberIndex(staff);
			int mode = command.Args.NodeCount > 3 ? Mathf.Max(0, command.Args.GetInt(3)) : 0;
			s.SetString("Name", c.Name, Helpers.Settings);
			s.SetString("NameS", c.btz ?? c.Name, Helpers.Settings);
			s.SetString("Remarks", c.Remarks ?? string.Empty, Helpers.Settings);
			s.SetNumber("WeeklyWage", (double)c.WeeklyWage, Helpers.Settings);
			s.SetNumber("Plane", (double)c.Plane, Helpers.Settings);
			s.SetNumber("Hotel", (double)c.Hotel, Helpers.Settings);
			s.SetNumber("Specialty", (double)(int)c.dkk, Helpers.Settings);
			s.SetNumber("Stat", (double)(int)c.dkl, Helpers.Settings);
			for (int m = 0; m < c.Measurements.Length; m++)
			{
				s.SetNumber("Measure" + m, (double)c.Measurements[m], Helpers.Settings);
			}
			s.SetBool("Hired", slot != -1, Helpers.Settings);
			s.SetBool("PaidFor", slot != -1 && (Roster.Members[slot].PayFor & (1 << mode)) != 0, Helpers.Settings);
			s.SetBool("TravelWith", slot != -1 && (Roster.Members[slot].TravelWith & (1 << mode)) != 0, Helpers.Settings);
		}
	}

	/// <summary>
	/// args: staff number, coached player. A hired member is fired; otherwise he is hired into a
	/// free slot, paid by and travelling with that player.
	/// </summary>
	internal void HireFire(MenuItem.ActionEntry command)
	{
		int staff = command.Args.GetInt(0);
		int tourIndex = Mathf.Clamp(command.Args.GetInt(1), 0, 15);
		CoachRoster roster = Roster;
		int slot = roster.FindMemberIndex(staff);
		if (slot != -1)
		{
			roster.Members[slot].Num = -1;
			roster.Members[slot].PayFor = roster.Members[slot].TravelWith = 0;
			roster.Members[slot].AssignKey = -1;
			roster.PendingDrops--; // the hired staff count, lowered too when SettleMemberWages lets one go
			return;
		}
		slot = roster.FindMemberIndex(-1);
		if (!IsStaffValid(staff) || slot == -1 || slot == 30 || roster.ActiveTourCount == 0)
		{
			return;
		}
		CoachRoster.MemberSlot member = roster.Members[slot];
		member.Num = (sbyte)staff;
		member.PayFor = member.TravelWith = (short)(1 << Mathf.Min(tourIndex, roster.ActiveTourCount - 1));
		member.AssignKey = -1;
		roster.PendingDrops++;
	}

	/// <summary>args: staff number, coached player, 0 wage / 1 travel: flips that player's share.</summary>
	internal void ToggleTeamWageTravel(MenuItem.ActionEntry command)
	{
		int slot = Roster.FindMemberIndex(command.Args.GetInt(0));
		int bit = 1 << Mathf.Clamp(command.Args.GetInt(1), 0, 15);
		if (slot == -1)
		{
			return;
		}
		CoachRoster.MemberSlot member = Roster.Members[slot];
		if (command.Args.GetInt(2) == 0)
		{
			member.PayFor ^= (short)bit;
		}
		else
		{
			member.TravelWith ^= (short)bit;
		}
	}

	/// <summary>args: staff number, skill kind, week; true when a hired member covers that kind.</summary>
	internal bool IsTrainerAvailable(int staff, SkillKind kind, int week)
	{
		if (Roster.FindMemberIndex(staff) == -1 || staff < 0)
		{
			return false;
		}
		Competitor c = Competitors[staff];
		StatKind stat = (StatKind)((int)kind + 1);
		return c.dkk == stat || c.dkl == stat;
	}

	// ---------------- Coach ----------------

	/// <summary>args: section: the coach's profile (Title, Country, Specialty, weights, counts) and, with the coach centre loaded, its equipment.</summary>
	internal void GetCoachInfo(MenuItem.ActionEntry command)
	{
		CoachRoster roster = Roster;
		IniFile.IniSection s = Table(command.Args.GetString(0));
		int staff = 0;
		for (int i = 0; i < 30; i++)
		{
			if (roster.Members[i].Num >= 0)
			{
				staff++;
			}
		}
		s.SetString("Title", roster.Title, Helpers.Settings);
		s.SetString("Country", roster.CountryId >= 0 ? Countries[roster.CountryId].Title : string.Empty, Helpers.Settings);
		s.SetNumber("Specialty", (double)(int)roster.Specialty, Helpers.Settings);
		s.SetNumber("Technique", (double)Mathf.Round(roster.TechniqueWeight * 100f), Helpers.Settings);
		s.SetNumber("Fitness", (double)Mathf.Round(roster.FitnessWeight * 100f), Helpers.Settings);
		s.SetNumber("Mental", (double)Mathf.Round(roster.MentalWeight * 100f), Helpers.Settings);
		s.SetNumber("Endurance", (double)Mathf.Round(roster.EnduranceWeight * 100f), Helpers.Settings);
		s.SetNumber("Consistency", (double)Mathf.Round(roster.ConsistencyWeight * 100f), Helpers.Settings);
		s.SetNumber("NbPlayer", (double)roster.ActiveTourCount, Helpers.Settings);
		s.SetNumber("NbStaff", (double)staff, Helpers.Settings);
		s.SetNumber("GoalsReached", (double)roster.GoalsReached, Helpers.Settings);
		s.SetNumber("Confidence", (double)roster.Confidence, Helpers.Settings);
		if (CGame.CoachCenter != null)
		{
			CGame.CoachCenter.WriteEquipmentState(s); // the coach centre's equipment: owned, screen place, requirement
		}
	}

	/// <summary>args: quality (0 technique, 1 fitness, 2 mental, 3 endurance, 4 consistency), percent.</summary>
	internal void SetCoachQuality(MenuItem.ActionEntry command)
	{
		CoachRoster roster = Roster;
		float value = Mathf.Clamp01(command.Args.GetFloat(1) / 100f);
		switch (command.Args.GetInt(0))
		{
		case 0:
			roster.TechniqueWeight = value;
			break;
		case 1:
			roster.FitnessWeight = value;
			break;
		case 2:
			roster.MentalWeight = value;
			break;
		case 3:
			roster.EnduranceWeight = value;
			break;
		default:
			roster.ConsistencyWeight = value;
			break;
		}
		roster.InitCoachRecord();
	}

	// ---------------- Players under contract ----------------

	/// <summary>
	/// args: tour type (-1 any), best rank allowed (0 any). Lists the computer players free to be
	/// coached, best ranked first; result: their count.
	/// </summary>
	internal void GetPlayersLookingForCoach(MenuItem.ActionEntry command)
	{
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(0), -1, 1);
		int bestRank = command.Args.GetInt(1);
		lookingForCoach.Clear();
		for (int i = 0; i < EntrantCount2; i++)
		{
			TournamentEntry entry = Entrants[i];
			Player player = Players[i];
			int rank = entry.GetRank(0, player.Junior ? TourType.Junior : TourType.Main);
			if (entry.Human || !entry.Active || (tour != TourType.Any && (player.Junior ? TourType.Junior : TourType.Main) != tour) || (bestRank > 0 && rank > 0 && rank < bestRank))
			{
				continue;
			}
			lookingForCoach.Add(i);
		}
		lookingForCoach.Sort((a, b) => GetLevel(b).CompareTo(GetLevel(a)));
		command.Args.SetDouble((double)lookingForCoach.Count, -1);
	}

	/// <summary>
	/// args: player (entrant number; a negative value -n picks the n-th of the last
	/// getnbplayerlookingforcoach list), percent of his earnings for the coach.
	/// </summary>
	internal void RecruitPlayer(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		if (id < 0 && -id - 1 < lookingForCoach.Count)
		{
			id = lookingForCoach[-id - 1];
		}
		CoachRoster roster = Roster;
		if (id < 0 || id >= EntrantCount2 || Entrants[id].Human || roster.ActiveTourCount >= roster.Tournaments.Length)
		{
			return;
		}
		roster.EnterTournament(id);
		CoachRoster.CoachTournament coach = roster.Tournaments[roster.ActiveTourCount - 1];
		coach.PercentForCoach = (byte)Mathf.Clamp(command.Args.GetInt(1), 0, 100);
		Players[id].CoachWeek = Calendar.Week;
	}

	/// <summary>args: coached player, 1 to keep his staff shares on the others. Ends his contract.</summary>
	internal void ReleasePlayer(MenuItem.ActionEntry command)
	{
		int index = command.Args.GetInt(0);
		CoachRoster roster = Roster;
		if (index < 0 || index >= roster.ActiveTourCount)
		{
			return;
		}
		CoachRoster.CoachTournament leaving = roster.Tournaments[index];
		TournamentEntry entry = GetEntrant(leaving.TourNum);
		entry.Human = false;
		entry.Mode = 0;
		// The later records move down one place; their players' Mode and the staff masks follow.
		for (int i = index; i < roster.ActiveTourCount - 1; i++)
		{
			roster.Tournaments[i] = roster.Tournaments[i + 1];
			GetEntrant(roster.Tournaments[i].TourNum).Mode = (byte)i;
		}
		roster.Tournaments[roster.ActiveTourCount - 1] = leaving;
		roster.ActiveTourCount--;
		int low = (1 << index) - 1;
		for (int i = 0; i < roster.Members.Length; i++)
		{
			CoachRoster.MemberSlot m = roster.Members[i];
			m.PayFor = (short)((m.PayFor & low) | ((m.PayFor >> 1) & ~low));
			m.TravelWith = (short)((m.TravelWith & low) | ((m.TravelWith >> 1) & ~low));
		}
	}

	/// <summary>args: coached player, other coached player: their order is swapped.</summary>
	internal void SwapPlayerOrder(MenuItem.ActionEntry command)
	{
		int a = command.Args.GetInt(0);
		int b = command.Args.GetInt(1);
		CoachRoster roster = Roster;
		if (a < 0 || b < 0 || a >= roster.ActiveTourCount || b >= roster.ActiveTourCount || a == b)
		{
			return;
		}
		CoachRoster.CoachTournament t = roster.Tournaments[a];
		roster.Tournaments[a] = roster.Tournaments[b];
		roster.Tournaments[b] = t;
		GetEntrant(roster.Tournaments[a].TourNum).Mode = (byte)a;
		GetEntrant(roster.Tournaments[b].TourNum).Mode = (byte)b;
		for (int i = 0; i < roster.Members.Length; i++)
		{
			CoachRoster.MemberSlot m = roster.Members[i];
			m.PayFor = SwapBits(m.PayFor, a, b);
			m.TravelWith = SwapBits(m.TravelWith, a, b);
		}
	}

	private static short SwapBits(short mask, int a, int b)
	{
		int bitA = (mask >> a) & 1;
		int bitB = (mask >> b) & 1;
		if (bitA != bitB)
		{
			mask ^= (short)((1 << a) | (1 << b));
		}
		return mask;
	}

	/// <summary>result: how many players the coach has under contract.</summary>
	internal void GetOverallContractCount(MenuItem.ActionEntry command)
	{
		command.Args.SetDouble((double)Roster.ActiveTourCount, -1);
	}

	/// <summary>
	/// args: coached player, section: the coached player (null when there is none) and his table,
	/// where key is set to value(coach), or to -1 when there is no such player.
	/// </summary>
	private CoachRoster.CoachTournament CoachedTable(MenuItem.ActionEntry command, string key, Func<CoachRoster.CoachTournament, double> value, out IniFile.IniSection s)
	{
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(0));
		s = Table(command.Args.GetString(1));
		s.SetNumber(key, coach != null ? value(coach) : -1d, Helpers.Settings);
		return coach;
	}

	/// <summary>args: coached player, section (Name, Num, PercentForCoach, Weeks, Cash, GoalRank, GoalDone).</summary>
	internal void GetContractInfo(MenuItem.ActionEntry command)
	{
		IniFile.IniSection s;
		CoachRoster.CoachTournament coach = CoachedTable(command, "Num", c => c.TourNum, out s);
		if (coach == null)
		{
			return;
		}
		Player player = GetPlayer(coach.TourNum);
		int weeks = player.CoachWeek >= 0 ? (Calendar.Week - player.CoachWeek + WeekCount) % WeekCount : 0;
		s.SetString("Name", player.Name, Helpers.Settings);
		s.SetNumber("PercentForCoach", (double)coach.PercentForCoach, Helpers.Settings);
		s.SetNumber("Weeks", (double)weeks, Helpers.Settings);
		s.SetNumber("Cash", (double)coach.Cash, Helpers.Settings);
		s.SetNumber("GoalRank", (double)coach.GoalRank, Helpers.Settings);
		s.SetBool("GoalDone", coach.GoalDone, Helpers.Settings);
	}

	/// <summary>args: coached player. A junior turns professional: he plays the main tour from now on.</summary>
	internal void GoPro(MenuItem.ActionEntry command)
	{
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(0));
		if (coach == null)
		{
			return;
		}
		Player player = GetPlayer(coach.TourNum);
		player.Junior = false;
		player.IsGraduating = false;
		player.JuniorNbDay = 0;
		coach.TourKind = TourType.Main;
		coach.GoalTour = TourType.Main;
	}

	// ---------------- Money: sponsors, equipment, accounts ----------------

	/// <summary>The weekly sum a sponsor offers: more for better ranked players.</summary>
	private int SponsorOffer(TournamentEntry entry)
	{
		Player player = GetPlayer(entry.TourNum);
		int rank = Mathf.Max(1, (int)entry.GetRank(0, player.Junior ? TourType.Junior : TourType.Main));
		return Mathf.Max(100, 20000 / Mathf.Min(rank, 200) * 5);
	}

	/// <summary>
	/// args: coached player, section: his sponsor (Sponsor, Wage, NbWeek, TotalWeek, Taxes) and the
	/// current offer (Offer, OfferWeeks).
	/// </summary>
	internal void GetSponsorInfo(MenuItem.ActionEntry command)
	{
		IniFile.IniSection s;
		CoachRoster.CoachTournament coach = CoachedTable(command, "Sponsor", c => c.Sponsor, out s);
		if (coach == null)
		{
			return;
		}
		s.SetNumber("Wage", (double)coach.SponsorWage, Helpers.Settings);
		s.SetNumber("NbWeek", (double)coach.SponsorNbWeek, Helpers.Settings);
		s.SetNumber("TotalWeek", (double)coach.SponsorTotalWeek, Helpers.Settings);
		s.SetNumber("Taxes", (double)coach.SponsorTaxes, Helpers.Settings);
		s.SetNumber("Offer", (double)SponsorOffer(GetEntrant(coach.TourNum)), Helpers.Settings);
		s.SetNumber("OfferWeeks", (double)WeekCount, Helpers.Settings);
	}

	/// <summary>The player (entrant number) signs the sponsor's current offer for a year.</summary>
	internal void SignSponsor(int id)
	{
		TournamentEntry entry = GetEntrant(id);
		if (entry == null || !entry.Human)
		{
			return;
		}
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		coach.Sponsor = (sbyte)Mathf.Max(0, coach.Sponsor + 1);
		coach.SponsorWage = SponsorOffer(entry);
		coach.SponsorValue = coach.SponsorWage;
		coach.SponsorNbWeek = 0;
		coach.SponsorTotalWeek = WeekCount;
	}

	/// <summary>Weekly sponsor payments, booked by the week driver; a contract ends after its weeks.</summary>
	internal void PaySponsors()
	{
		CoachRoster roster = Roster;
		for (int i = 0; i < roster.ActiveTourCount; i++)
		{
			CoachRoster.CoachTournament coach = roster.Tournaments[i];
			if (coach.Sponsor < 0 || coach.SponsorNbWeek >= coach.SponsorTotalWeek)
			{
				continue;
			}
			Book(coach, BookSponsor, coach.SponsorWage * (100 - coach.SponsorTaxes) / 100);
			if (++coach.SponsorNbWeek >= coach.SponsorTotalWeek)
			{
				coach.SponsorWage = 0;
			}
		}
	}

	/// <summary>
	/// args: equipment (0..20), coached player who pays. Buys a coach-centre equipment: its flag
	/// is set for the coach and its price booked.
	/// </summary>
	internal void BuyEquipment(MenuItem.ActionEntry command)
	{
		int kind = Mathf.Clamp(command.Args.GetInt(0), 0, EquipmentPrices.Length - 1);
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(1));
		CoachRoster roster = Roster;
		if (coach == null || roster.HasFlag((EquipmentType)kind) || coach.Cash < EquipmentPrices[kind])
		{
			return;
		}
		roster.FlagMask |= 1 << kind;
		Book(coach, BookEquipment, -EquipmentPrices[kind]);
		CCoachCenter center = CGame.CoachCenter;
		if (center != null)
		{
			center.UpdateEquipmentVisibility();
		}
	}

	/// <summary>
	/// args: coached player, year (-1 this one, -2 all years), section, -, -: Cash and the
	/// account's columns (Prize, Sponsor, Staff, Travel, Equipment, Coach) and their Total.
	/// </summary>
	internal void GetAccountingInfo(MenuItem.ActionEntry command)
	{
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(0));
		int year = command.Args.GetInt(1);
		IniFile.IniSection s = Table(command.Args.GetString(2));
		if (coach == null)
		{
			s.SetNumber("Cash", 0d, Helpers.Settings);
			return;
		}
		int row = year == -2 ? 0 : (year < 0 ? YearRow() : Mathf.Clamp(year, 0, MaxYear2 - 1) + 3);
		string[] names = { "Prize", "Sponsor", "Staff", "Travel", "Equipment", "Coach" };
		int total = 0;
		for (int i = 0; i < names.Length; i++)
		{
			s.SetNumber(names[i], (double)coach.RoundScores[row, i], Helpers.Settings);
			total += coach.RoundScores[row, i];
		}
		s.SetNumber("Total", (double)total, Helpers.Settings);
		s.SetNumber("Cash", (double)coach.Cash, Helpers.Settings);
	}
}

internal partial class Draw2
{
	// ---------------- Info screens ----------------

	private TourType TourOf(Player player)
	{
		return player.Junior ? TourType.Junior : TourType.Main;
	}

	/// <summary>The entrant at a ranking position (0 the first), -1 past the end.</summary>
	private int RankedAt(TourType tour, int format, int period, int position)
	{
		if (position < 0 || position >= EntrantCount2 || tour == TourType.Any)
		{
			return -1;
		}
		return Orderings[0][position].Ranks[(int)tour][format][period];
	}

	/// <summary>The n-th entrant of the ranking from country (-1 any country), -1 past the end.</summary>
	private int RankedAt(TourType tour, int format, int period, int n, int country)
	{
		for (int i = 0; i < EntrantCount2; i++)
		{
			int id = RankedAt(tour, format, period, country < 0 ? n : i);
			if (country < 0 || (id >= 0 && Players[id].Country == country && n-- == 0))
			{
				return id;
			}
		}
		return -1;
	}

	/// <summary>The player's values in section s; rank and points of the given tour (Any: his own).</summary>
	private void WritePlayer(IniFile.IniSection s, int id, TourType tour = TourType.Any)
	{
		s.SetNumber("Num", (double)id, Helpers.Settings);
		if (id < 0)
		{
			return;
		}
		Player player = Players[id];
		TournamentEntry entry = Entrants[id];
		tour = tour == TourType.Any ? TourOf(player) : tour;
		s.SetString("Name", player.Name, Helpers.Settings);
		s.SetString("ShortName", player.ShortName, Helpers.Settings);
		s.SetString("Country", Countries[player.Country].Title ?? string.Empty, Helpers.Settings);
		s.SetString("CountryName", Countries[player.Country].Notes ?? string.Empty, Helpers.Settings);
		s.SetBool("Human", entry.Human, Helpers.Settings);
		s.SetBool("Junior", player.Junior, Helpers.Settings);
		s.SetBool("Retired", !entry.Active, Helpers.Settings);
		s.SetNumber("Style", (double)(int)player.Style, Helpers.Settings);
		s.SetNumber("Level", (double)Mathf.Round(GetLevel(id)), Helpers.Settings);
		for (int f = 0; f < 2; f++)
		{
			RankEntry rank = entry.Compet[f].Rank[(int)tour][0];
			string suffix = f == 0 ? string.Empty : "D";
			s.SetNumber("Rank" + suffix, (double)(rank.Pos + 1), Helpers.Settings); // positions count from 0, ranks from 1
			s.SetNumber("PrevRank" + suffix, (double)rank.PrevPos, Helpers.Settings);
			s.SetNumber("Points" + suffix, (double)rank.TotalPoint, Helpers.Settings);
			s.SetNumber("RacePoints" + suffix, (double)entry.Compet[f].Rank[(int)tour][1].TotalPoint, Helpers.Settings);
		}
		s.SetNumber("BestRank", (double)(player.BestRank + 1), Helpers.Settings);
	}

	/// <summary>
	/// args: section, position, tour, format, period, [first position of the page, country (-1
	/// any), ...]: the player at that ranking position (WritePlayer values); with a country, the
	/// positions count that country's players only.
	/// </summary>
	internal void GetPlayerRankInfo(MenuItem.ActionEntry command)
	{
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(2), 0, 1);
		int position = command.Args.GetInt(1) + (command.Args.NodeCount > 5 ? command.Args.GetInt(5) : 0);
		int id = RankedAt(tour, Mathf.Clamp(command.Args.GetInt(3), 0, 1), Mathf.Clamp(command.Args.GetInt(4), 0, 1), position, command.Args.NodeCount > 6 ? command.Args.GetInt(6) : -1);
		WritePlayer(Table(command.Args.GetString(0)), id, tour);
	}

	/// <summary>args: tour, format, period, page size, -; result: the page of the first coached player.</summary>
	internal void GetFirstHumanRankPage(MenuItem.ActionEntry command)
	{
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(0), 0, 1);
		int pageSize = Mathf.Max(1, command.Args.GetInt(3));
		for (int i = 0; i < EntrantCount2; i++)
		{
			int id = RankedAt(tour, Mathf.Clamp(command.Args.GetInt(1), 0, 1), Mathf.Clamp(command.Args.GetInt(2), 0, 1), i);
			if (id >= 0 && Roster.ActiveTourCount > 0 && id == Roster.Tournaments[0].TourNum) // the first under contract
			{
				command.Args.SetDouble((double)(i / pageSize), -1);
				return;
			}
		}
		command.Args.SetDouble(0d, -1);
	}

	/// <summary>
	/// Slider over the ranking. args: min, max, steps (the slider's, unused), tour, format, country
	/// (-1 any), page size: moves the position (the item's value) by a page in direction, within
	/// the players ranked from that country.
	/// </summary>
	internal void SlideRankedPlayer(MenuItem context, ref int index, int direction, ref bool handled, ref int resetState)
	{
		MenuItem.ActionEntry entry = context.Actions[index];
		TourType tour = (TourType)Mathf.Clamp(entry.Parameters.GetInt(3), 0, 1);
		int format = Mathf.Clamp(entry.Parameters.GetInt(4), 0, 1);
		int country = entry.Parameters.GetInt(5);
		int page = Mathf.Max(1, entry.Parameters.GetInt(6));
		int last = 0;
		while (RankedAt(tour, format, 0, last + 1, country) >= 0)
		{
			last++;
		}
		int position = (int)entry.Parameters.GetDouble(-1) + direction * page;
		entry.Parameters.SetDouble((double)Mathf.Clamp(position, 0, last - last % page), -1);
	}

	/// <summary>
	/// args: player, format, week (-1 this one), section, -, -, -: what he does that week (Activity:
	/// 0 nothing, 1 training, 2 rest, 3 an event; TrnName, Partner).
	/// </summary>
	internal void GetPlayerActivity(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		int week = command.Args.GetInt(2) < 0 ? Calendar.Week : Mathf.Clamp(command.Args.GetInt(2), 0, WeekCount - 1);
		IniFile.IniSection s = Table(command.Args.GetString(3));
		int activity = 0;
		if (id >= 0 && id < EntrantCount2)
		{
			MatchResult result = Players[id].Results[format][week];
			TournamentEntry entry = Entrants[id];
			if (result.Seed >= 0)
			{
				activity = 3;
				s.SetString("TrnName", Banks[result.Seed].Name, Helpers.Settings);
				s.SetNumber("Partner", (double)result.Partner, Helpers.Settings);
			}
			else if (entry.NbTrainingHour > 0)
			{
				activity = 1;
			}
			else if (IsResting(id, false, true))
			{
				activity = 2;
			}
		}
		s.SetNumber("Activity", (double)activity, Helpers.Settings);
	}

	/// <summary>args: player, section, -, -, -, -: the player's review (WritePlayer values, Age, skills average).</summary>
	internal void GetPlayerReview(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		IniFile.IniSection s = Table(command.Args.GetString(1));
		WritePlayer(s, id >= 0 && id < EntrantCount2 ? id : -1);
		if (id >= 0 && id < EntrantCount2)
		{
			Player player = Players[id];
			s.SetNumber("Activity", (double)Mathf.Round(player.Activity * 100f), Helpers.Settings);
			s.SetNumber("Motivation", (double)Mathf.Round(player.Motivation * 100f), Helpers.Settings);
			s.SetNumber("Talent", (double)Mathf.Round(AverageOf(player.Talent)), Helpers.Settings);
		}
	}

	private static float AverageOf(float[] values)
	{
		float total = 0f;
		for (int i = 0; i < values.Length; i++)
		{
			total += values[i];
		}
		return values.Length > 0 ? total / values.Length : 0f;
	}

	/// <summary>args: week (-1 the whole year), tour (-1 any), category (-1 any), format (2 any); result: events held.</summary>
	internal void GetTournamentCount(MenuItem.ActionEntry command)
	{
		int week = command.Args.GetInt(0);
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(1), -1, 1);
		int count = 0;
		int[] ids = new int[BankCount + 1];
		for (int w = 1; w <= WeekCount; w++)
		{
			if (week < 0 || week == w)
			{
				count += CollectEvents(ids, Calendar.GetYear(), Mathf.Clamp(command.Args.GetInt(3), 0, 2), w, -1, tour, command.Args.GetInt(2), -1);
			}
		}
		command.Args.SetDouble((double)count, -1);
	}

	/// <summary>The draw slot (0..44) holding an event for a format, -1 when it has none this week.</summary>
	internal int FindDraw(int bank, int format, bool qualif)
	{
		for (int k = 0; k < BracketCount; k++)
		{
			Bracket b = qualif ? QualifyingBrackets[k][format] : Brackets[k][format];
			if (b.BnkNum == bank && bank >= 0)
			{
				return k;
			}
		}
		return -1;
	}

	/// <summary>args: event, format, qualifying (0/1), player (-1 none), -; result: the draw slot, or the player's place in it.</summary>
	internal void GetDrawIndex(MenuItem.ActionEntry command)
	{
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		bool qualif = command.Args.GetInt(2) != 0;
		int k = FindDraw(command.Args.GetInt(0), format, qualif);
		int id = command.Args.GetInt(3);
		if (k != -1 && id >= 0)
		{
			Bracket bracket = qualif ? QualifyingBrackets[k][format] : Brackets[k][format];
			int place = -1;
			for (int m = 0; m < bracket.Draw && place == -1; m++)
			{
				if (bracket.GetPlayer(m) == id)
				{
					place = m;
				}
			}
			command.Args.SetDouble((double)place, -1);
			return;
		}
		command.Args.SetDouble((double)k, -1);
	}

	internal int GetRetiredPlayerCount()
	{
		int count = 0;
		for (int i = 0; i < EntrantCount2; i++)
		{
			if (!Entrants[i].Active)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// PlannedSlots (getotherqualies): the qualifying draws held in the draw slots for events still
	/// to come, singles as their slot and doubles as their slot + 45, ended by -1.
	/// </summary>
	internal void ListQualifyingDraws()
	{
		int n = 0;
		for (int d = 0; d < 2; d++)
		{
			for (int k = 0; k < BracketCount && n < PlannedSlots.Length - 1; k++)
			{
				if (Brackets[k][d].BnkNum >= 0 && Brackets[k][d].Qualif && Banks[Brackets[k][d].BnkNum].Week > Calendar.Week)
				{
					PlannedSlots[n++] = d * BracketCount + k;
				}
			}
		}
		PlannedSlots[n] = -1;
	}

	/// <summary>
	/// args: place in the viewed draw (getdrawinfo; the places of the later rounds follow the first
	/// round's), section: the player there (WritePlayer values, Seed) and his match there (Score,
	/// Won: 1 won, 0 lost, -1 not played).
	/// </summary>
	internal void GetDrawSlotInfo(MenuItem.ActionEntry command)
	{
		Bracket bracket = State.BnkAcce;
		int place = command.Args.GetInt(0);
		IniFile.IniSection s = Table(command.Args.GetString(1));
		bool valid = bracket != null && bracket.BnkNum >= 0 && place >= 0 && place < bracket.NbMatch * 2;
		WritePlayer(s, valid ? bracket.GetPlayer(place) : -1);
		s.SetNumber("Seed", valid && place < bracket.Seed.Length ? (double)bracket.Seed[place] : 0d, Helpers.Settings);
		Match2 match = valid ? bracket.Match[place >> 1] : null;
		s.SetString("Score", match != null && match.Winner != -1 ? FormatScore(match, true) : string.Empty, Helpers.Settings);
		s.SetNumber("Won", match != null && match.Winner != -1 ? (double)(match.Winner == (place & 1) ? 1 : 0) : -1d, Helpers.Settings);
	}

	/// <summary>The chance (0..1) that entrant a beats entrant b, as PlayCpuMatch draws each set.</summary>
	internal float GetWinChance(int a, int b)
	{
		TournamentEntry ea = GetEntrant(a);
		TournamentEntry eb = GetEntrant(b);
		if (ea == null || eb == null)
		{
			return ea != null ? 1f : 0f;
		}
		float strengthA = Mathf.Max(1f, GetLevel(a) + ea.Form + ea.Morale * 0.05f - ea.Fatigue * 0.05f);
		float strengthB = Mathf.Max(1f, GetLevel(b) + eb.Form + eb.Morale * 0.05f - eb.Fatigue * 0.05f);
		return 1f / (1f + Mathf.Pow(strengthB / strengthA, 5f));
	}

	/// <summary>args: player, opponent, section, ...: Chance (percent per set) and both Levels. result: Chance.</summary>
	internal void GetRallyForce(MenuItem.ActionEntry command)
	{
		int a = PlayerOf(command.Args.GetInt(0)) != null ? command.Args.GetInt(0) : -1;
		int b = PlayerOf(command.Args.GetInt(1)) != null ? command.Args.GetInt(1) : -1;
		float chance = Mathf.Round(GetWinChance(a, b) * 100f);
		IniFile.IniSection s = Table(command.Args.GetString(2));
		s.SetNumber("Chance", (double)chance, Helpers.Settings);
		s.SetNumber("Level0", a >= 0 ? (double)Mathf.Round(GetLevel(a)) : 0d, Helpers.Settings);
		s.SetNumber("Level1", b >= 0 ? (double)Mathf.Round(GetLevel(b)) : 0d, Helpers.Settings);
		command.Args.SetDouble((double)chance, -1);
	}

	/// <summary>
	/// Writes Won/Lost of first against second (-1 against everyone) to section (getheadtohead has
	/// no result); ScheduleKind.All is the same count here (HeadToHead holds matches of every
	/// format).
	/// </summary>
	internal void GetHeadToHead(string section, int first, int second, TourType type, ScheduleKind kind, MenuItem.ActionEntry command)
	{
		int won = 0;
		int lost = 0;
		if (first >= 0 && first < MaxPlayers)
		{
			for (int j = 0; j < Mathf.Min(EntrantCount2, MaxPlayers); j++)
			{
				if (second < 0 || second == j)
				{
					won += HeadToHead[first, j];
					lost += HeadToHead[j, first];
				}
			}
		}
		IniFile.IniSection s = Table(section);
		s.SetNumber("Won", (double)won, Helpers.Settings);
		s.SetNumber("Lost", (double)lost, Helpers.Settings);
	}

	/// <summary>args: player, opponent, -; result: the player's wins against him.</summary>
	internal void GetCachedHeadToHead(MenuItem.ActionEntry command)
	{
		int a = command.Args.GetInt(0);
		int b = command.Args.GetInt(1);
		bool valid = a >= 0 && b >= 0 && a < MaxPlayers && b < MaxPlayers;
		command.Args.SetDouble(valid ? (double)HeadToHead[a, b] : 0d, -1);
	}

	/// <summary>
	/// The weeks of this year both players spent in the same event (format 0 then 1): results of the
	/// event held that week or of its qualifying draw (week 0's result holds the starting points).
	/// A player shares none with himself.
	/// </summary>
	private List<int> SharedEvents(int a, int b)
	{
		List<int> weeks = new List<int>();
		if (a < 0 || b < 0 || a >= EntrantCount2 || b >= EntrantCount2 || a == b)
		{
			return weeks;
		}
		for (int f = 0; f < 2; f++)
		{
			for (int w = 0; w < WeekCount; w++)
			{
				MatchResult ra = Players[a].Results[f][w];
				if (ra.Seed >= 0 && ra.Seed == Players[b].Results[f][w].Seed && (Banks[ra.Seed].Week == w + 1 || ra.HasFlag(MatchResult.DrawFlag.Qualif)))
				{
					weeks.Add(f * WeekCount + w);
				}
			}
		}
		return weeks;
	}

	/// <summary>args: player, opponent, section: NbEvent, the events of this year they both played.</summary>
	internal void GetH2HMatch(MenuItem.ActionEntry command)
	{
		Table(command.Args.GetString(2)).SetNumber("NbEvent", (double)SharedEvents(command.Args.GetInt(0), command.Args.GetInt(1)).Count, Helpers.Settings);
	}

	/// <summary>args: player, opponent, n, section: the n-th shared event (TrnName, Week, Format, Round0, Round1).</summary>
	internal void GetH2HDetail(MenuItem.ActionEntry command)
	{
		int a = command.Args.GetInt(0);
		int b = command.Args.GetInt(1);
		List<int> weeks = SharedEvents(a, b);
		int n = command.Args.GetInt(2);
		IniFile.IniSection s = Table(command.Args.GetString(3));
		if (n < 0 || n >= weeks.Count)
		{
			s.SetNumber("Week", -1d, Helpers.Settings);
			return;
		}
		int f = weeks[n] / WeekCount;
		int w = weeks[n] % WeekCount;
		s.SetString("TrnName", Banks[Players[a].Results[f][w].Seed].Name, Helpers.Settings);
		s.SetNumber("Week", (double)(w + 1), Helpers.Settings);
		s.SetNumber("Format", (double)f, Helpers.Settings);
		s.SetNumber("Round0", (double)Players[a].Results[f][w].LostRound, Helpers.Settings);
		s.SetNumber("Round1", (double)Players[b].Results[f][w].LostRound, Helpers.Settings);
	}

	/// <summary>
	/// args: player, format, -, ...: points the draw view (getdrawinfo) at the season's draws under
	/// way and at the one he plays in this week. result: that draw's event (getdrawinfo's first
	/// argument), -1 when he plays none.
	/// </summary>
	internal void SetDrawOfPlayer(MenuItem.ActionEntry command)
	{
		State.Mode = DrawMode.OnGoing;
		int id = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		int found = -1;
		for (int k = 0; k < BracketCount && found == -1 && id >= 0; k++)
		{
			for (int q = 0; q < 2 && found == -1; q++)
			{
				Bracket bracket = q == 0 ? Brackets[k][format] : QualifyingBrackets[k][format];
				for (int m = 0; m < bracket.Draw; m++)
				{
					if (bracket.BnkNum >= 0 && bracket.GetPlayer(m) == id)
					{
						found = k;
						State.Qualif = q == 1;
						break;
					}
				}
			}
		}
		int bank = found != -1 ? (State.Qualif ? QualifyingBrackets[found][format] : Brackets[found][format]).BnkNum : -1;
		if (found != -1)
		{
			SelectedBank = found;
			State.TrnNum = bank;
			State.Sex = format;
		}
		command.Args.SetDouble((double)bank, -1);
	}

	/// <summary>
	/// The slot of a week's event list (SelectedIds2) to show: the events of week are listed (tour
	/// type, category filter, at most limit); with advance set, an empty week moves on to the next
	/// week holding events. Returns index within the list (0 when it is past the end).
	/// </summary>
	internal int FindWeekTournament(int tour, ref int week, int index, bool advance, TourType type, int limit, int filter)
	{
		int count = 0;
		for (int tries = 0; tries < WeekCount; tries++)
		{
			int w = (week - 1 + WeekCount) % WeekCount + 1;
			count = CollectEvents(SelectedIds2, Calendar.GetYear(), 2, w, -1, type, filter, -1);
			if (count > 0 || !advance)
			{
				week = w;
				break;
			}
			week++;
		}
		if (limit > 0 && count > limit)
		{
			count = limit;
			SelectedIds2[count] = -1;
		}
		return index >= 0 && index < count ? index : 0;
	}

	/// <summary>
	/// Writes an event's table (BnkNum, TrnName, Week, Category, Country, Ground, Draw0/1, Prize,
	/// EntrantCount); byCountry names the country instead of its code. BnkNum -1 when none.
	/// </summary>
	internal void StoreWeekInfo(int bank, int tour, string section, bool byCountry)
	{
		IniFile.IniSection s = Table(section);
		s.SetNumber("BnkNum", (double)(bank >= 0 && bank < BankCount ? bank : -1), Helpers.Settings);
		if (bank < 0 || bank >= BankCount)
		{
			return;
		}
		Tournament t = Banks[bank];
		TournamentCategory c = Categories[t.Category];
		s.SetString("TrnName", t.Name, Helpers.Settings);
		s.SetNumber("Week", (double)t.Week, Helpers.Settings);
		s.SetString("Category", c.Type ?? string.Empty, Helpers.Settings);
		s.SetNumber("CategoryNum", (double)t.Category, Helpers.Settings);
		s.SetString("Country", t.Country >= 0 ? (byCountry ? Countries[t.Country].Notes : Countries[t.Country].Title) : string.Empty, Helpers.Settings);
		s.SetNumber("Ground", (double)t.Ground, Helpers.Settings);
		s.SetNumber("Draw0", (double)t.Draw[0], Helpers.Settings);
		s.SetNumber("Draw1", (double)t.Draw[1], Helpers.Settings);
		s.SetNumber("Prize", (double)c.TotalPrize, Helpers.Settings);
		s.SetNumber("Tour", (double)(int)c.Tour, Helpers.Settings);
	}

	/// <summary>args: player, tour (-1 his), section, -: his doubles partner. result: partner (-1 none).</summary>
	internal void GetDoublePartner(MenuItem.ActionEntry command, int slot)
	{
		int id = command.Args.GetInt(0);
		int partner = id >= 0 && id < EntrantCount2 ? Entrants[id].Partner[slot] : -1;
		IniFile.IniSection s = Table(command.Args.GetString(2));
		WritePlayer(s, partner);
		command.Args.SetDouble((double)partner, -1);
	}

	/// <summary>
	/// args: coached player, event, format (0/1), ...: the player plans (or drops) the event. The
	/// plan is the event's Skipped flag for that format, which the week's entries read.
	/// </summary>
	internal void TogglePlanning(MenuItem.ActionEntry command)
	{
		int bank = command.Args.GetInt(1);
		int format = Mathf.Clamp(command.Args.GetInt(2), 0, 1);
		if (bank >= 0 && bank < BankCount)
		{
			Banks[bank].Skipped[format] = !Banks[bank].Skipped[format];
		}
	}

	// ---------------- Season and career summaries ----------------

	private int CountResults(int id, int format, int lostRound)
	{
		int count = 0;
		for (int w = 0; w < WeekCount; w++)
		{
			MatchResult r = Players[id].Results[format][w];
			if (r.Seed >= 0 && !r.HasFlag(MatchResult.DrawFlag.Qualif) && (lostRound < 0 || r.LostRound == lostRound))
			{
				count++;
			}
		}
		return count;
	}

	private void WriteYear(IniFile.IniSection s, int id, int format)
	{
		int points = 0;
		int prize = 0;
		TourType tour = TourOf(Players[id]);
		for (int w = 0; w < WeekCount; w++)
		{
			MatchResult r = Players[id].Results[format][w];
			if (r.Seed >= 0)
			{
				points += r.Points[(int)tour][0];
				prize += r.Gain;
			}
		}
		s.SetNumber("NbTournament", (double)CountResults(id, format, -1), Helpers.Settings);
		s.SetNumber("Titles", (double)CountResults(id, format, 0), Helpers.Settings);
		s.SetNumber("Finals", (double)CountResults(id, format, 1), Helpers.Settings);
		s.SetNumber("Points", (double)points, Helpers.Settings);
		s.SetNumber("Prize", (double)prize, Helpers.Settings);
	}

	/// <summary>args: section, tour, format: the coached players' standing at the end of the career.</summary>
	internal void GetEndOfGameRankings(MenuItem.ActionEntry command)
	{
		IniFile.IniSection s = Table(command.Args.GetString(0));
		int format = Mathf.Clamp(command.Args.GetInt(2), 0, 1);
		int best = UnsetRank;
		for (int i = 0; i < Roster.ActiveTourCount; i++)
		{
			Player player = GetPlayer(Roster.Tournaments[i].TourNum);
			best = Mathf.Min(best, player.BestRank);
		}
		s.SetNumber("NbPlayer", (double)Roster.ActiveTourCount, Helpers.Settings);
		s.SetNumber("BestRank", (double)(best + 1), Helpers.Settings);
		s.SetNumber("NbYear", (double)(Calendar.GetYear() - Calendar.StartYear + 1), Helpers.Settings);
		s.SetNumber("Format", (double)format, Helpers.Settings);
	}

	/// <summary>args: coached player, section, tour, format: his career line (WritePlayer values, year figures).</summary>
	internal void GetEndOfGameEntry(MenuItem.ActionEntry command)
	{
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(0));
		IniFile.IniSection s = Table(command.Args.GetString(1));
		WritePlayer(s, coach != null ? coach.TourNum : -1);
		if (coach != null)
		{
			WriteYear(s, coach.TourNum, Mathf.Clamp(command.Args.GetInt(3), 0, 1));
		}
	}

	/// <summary>
	/// args: player, format, section, -, -: Played (events in a row with a result, from this week
	/// back), Titles, Finals and the coached player's WinStreak.
	/// </summary>
	internal void GetStreakStats(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		IniFile.IniSection s = Table(command.Args.GetString(2));
		if (id < 0 || id >= EntrantCount2)
		{
			return;
		}
		int streak = 0;
		for (int back = 0; back < WeekCount; back++)
		{
			MatchResult r = Players[id].Results[format][(Calendar.Week - back + WeekCount) % WeekCount];
			if (r.Seed < 0)
			{
				if (back > 0)
				{
					break;
				}
				continue;
			}
			streak++;
		}
		s.SetNumber("Played", (double)streak, Helpers.Settings);
		s.SetNumber("Titles", (double)CountResults(id, format, 0), Helpers.Settings);
		s.SetNumber("Finals", (double)CountResults(id, format, 1), Helpers.Settings);
		s.SetNumber("WinStreak", Entrants[id].Human ? (double)GetCoachSlot(Entrants[id]).WinStreak : 0d, Helpers.Settings);
	}

	/// <summary>args: player, format, week (1..52, -1 this one), section, -: that week's result (TrnName, Round, Points, Gain, Partner).</summary>
	internal void GetWeeklyStat(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		int week = command.Args.GetInt(2) < 0 ? Calendar.Week : Mathf.Clamp(command.Args.GetInt(2) - 1, 0, WeekCount - 1);
		IniFile.IniSection s = Table(command.Args.GetString(3));
		MatchResult r = id >= 0 && id < EntrantCount2 ? Players[id].Results[format][week] : null;
		s.SetNumber("BnkNum", r != null ? (double)r.Seed : -1d, Helpers.Settings);
		if (r == null || r.Seed < 0)
		{
			return;
		}
		TourType tour = TourOf(Players[id]);
		s.SetString("TrnName", Banks[r.Seed].Name, Helpers.Settings);
		s.SetNumber("Round", (double)r.LostRound, Helpers.Settings);
		s.SetNumber("Points", (double)r.Points[(int)tour][0], Helpers.Settings);
		s.SetNumber("Gain", (double)r.Gain, Helpers.Settings);
		s.SetNumber("Partner", (double)r.Partner, Helpers.Settings);
		s.SetBool("Qualif", r.HasFlag(MatchResult.DrawFlag.Qualif), Helpers.Settings);
	}

	/// <summary>args: player, format, -, section, -: this year's figures (NbTournament, Titles, Finals, Points, Prize).</summary>
	internal void GetPlayerYearStat(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		if (id < 0 || id >= EntrantCount2)
		{
			return;
		}
		WriteYear(Table(command.Args.GetString(3)), id, Mathf.Clamp(command.Args.GetInt(1), 0, 1));
	}

	/// <summary>args: player, n, section: his n-th title this year (TrnName, Week, Format).</summary>
	internal void GetPalmares(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int n = command.Args.GetInt(1);
		IniFile.IniSection s = Table(command.Args.GetString(2));
		int count = 0;
		s.SetNumber("Week", -1d, Helpers.Settings);
		for (int f = 0; f < 2 && id >= 0 && id < EntrantCount2; f++)
		{
			for (int w = 0; w < WeekCount; w++)
			{
				MatchResult r = Players[id].Results[f][w];
				if (r.Seed < 0 || r.LostRound != 0 || r.HasFlag(MatchResult.DrawFlag.Qualif))
				{
					continue;
				}
				if (count++ == n)
				{
					s.SetString("TrnName", Banks[r.Seed].Name, Helpers.Settings);
					s.SetNumber("Week", (double)(w + 1), Helpers.Settings);
					s.SetNumber("Format", (double)f, Helpers.Settings);
				}
			}
		}
	}

	/// <summary>args: player, year index (0 the first season), section, -, -, -: RankPerYear.</summary>
	internal void GetRankPerYear(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int year = command.Args.GetInt(1);
		int rank = id >= 0 && id < EntrantCount2 && year >= 0 && year < Players[id].RankPerYear.Length ? Players[id].RankPerYear[year] : 0;
		IniFile.IniSection s = Table(command.Args.GetString(2));
		s.SetNumber("Rank", (double)rank, Helpers.Settings);
		s.SetNumber("Year", (double)(Calendar.StartYear + year), Helpers.Settings);
	}

	/// <summary>args: player (-1 the career), section, -: FirstYear, Year, NbYear.</summary>
	internal void GetCareerYears(MenuItem.ActionEntry command)
	{
		IniFile.IniSection s = Table(command.Args.GetString(1));
		int years = Calendar.GetYear() - Calendar.StartYear + 1;
		s.SetNumber("FirstYear", (double)Calendar.StartYear, Helpers.Settings);
		s.SetNumber("Year", (double)Calendar.GetYear(), Helpers.Settings);
		s.SetNumber("LastYear", (double)Calendar.EndYear, Helpers.Settings);
		s.SetNumber("NbYear", (double)years, Helpers.Settings);
	}

	/// <summary>args: coached player, section, tour, format: his season (WritePlayer values, year figures, GoalRank, GoalDone).</summary>
	internal void GetSeasonEndInfo(MenuItem.ActionEntry command)
	{
		CoachRoster.CoachTournament coach = CoachedAt(command.Args.GetInt(0));
		IniFile.IniSection s = Table(command.Args.GetString(1));
		WritePlayer(s, coach != null ? coach.TourNum : -1);
		if (coach == null)
		{
			return;
		}
		WriteYear(s, coach.TourNum, Mathf.Clamp(command.Args.GetInt(3), 0, 1));
		s.SetNumber("GoalRank", (double)coach.GoalRank, Helpers.Settings);
		s.SetBool("GoalDone", coach.GoalDone, Helpers.Settings);
		s.SetNumber("Cash", (double)coach.Cash, Helpers.Settings);
	}

	/// <summary>args: event, format, -; result: the players who won it this year (0 or 1).</summary>
	internal void GetPastChampionCount(MenuItem.ActionEntry command)
	{
		int bank = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		int count = 0;
		for (int i = 0; i < EntrantCount2 && bank >= 0 && bank < BankCount; i++)
		{
			MatchResult r = Players[i].Results[format][Mathf.Clamp(Banks[bank].Week - 1, 0, WeekCount - 1)];
			if (r.Seed == bank && r.LostRound == 0 && !r.HasFlag(MatchResult.DrawFlag.Qualif))
			{
				count++;
			}
		}
		command.Args.SetDouble((double)count, -1);
	}

	/// <summary>args: n, section: the n-th country in name order (Num, Title, Name, Code).</summary>
	internal void GetSortedCountry(MenuItem.ActionEntry command)
	{
		int n = command.Args.GetInt(0);
		List<int> order = new List<int>();
		for (int i = 0; i < EntryCount; i++)
		{
			order.Add(i);
		}
		order.Sort((a, b) => string.Compare(Countries[a].Notes, Countries[b].Notes, StringComparison.OrdinalIgnoreCase));
		int country = n >= 0 && n < order.Count ? order[n] : -1;
		IniFile.IniSection s = Table(command.Args.GetString(1));
		s.SetNumber("Num", (double)country, Helpers.Settings);
		if (country != -1)
		{
			s.SetString("Title", Countries[country].Title, Helpers.Settings);
			s.SetString("Name", Countries[country].Notes, Helpers.Settings);
			s.SetString("Code", Countries[country].Code, Helpers.Settings);
		}
	}

	/// <summary>
	/// args: tour (-1 any), country (-1 any), humans only, active only, best rank, worst rank
	/// (0 none), format; result: the players matching.
	/// </summary>
	internal void GetFilteredPlayerCount(MenuItem.ActionEntry command)
	{
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(0), -1, 1);
		int country = command.Args.GetInt(1);
		bool humans = command.Args.GetInt(2) != 0;
		bool active = command.Args.GetInt(3) != 0;
		int best = command.Args.GetInt(4);
		int worst = command.Args.GetInt(5);
		int format = Mathf.Clamp(command.Args.GetInt(6), 0, 1);
		int count = 0;
		for (int i = 0; i < EntrantCount2; i++)
		{
			Player p = Players[i];
			TournamentEntry e = Entrants[i];
			int rank = e.GetRank(format, TourOf(p));
			if ((tour != TourType.Any && TourOf(p) != tour) || (country >= 0 && p.Country != country) || (humans && !e.Human) || (active && !e.Active) || (best > 0 && rank < best) || (worst > 0 && (rank > worst || rank <= 0)))
			{
				continue;
			}
			count++;
		}
		command.Args.SetDouble((double)count, -1);
	}

	// ---------------- Match view ----------------

	/// <summary>Which computer matches are shown while the days are played (CpuMatch/ListKind).</summary>
	internal void SetMatchView(ListKind kind, Bracket bracket)
	{
		if (kind == ListKind.Toggle)
		{
			kind = Helpers.Settings.GetInt("CpuMatch", "ListKind", 0, true) == (int)ListKind.All ? ListKind.None : ListKind.All;
		}
		ShowList(kind, bracket);
	}

	/// <summary>args: player, format: his matches are shown (or no longer) in the match view.</summary>
	internal void ToggleViewMatch(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		if (id < 0 || id >= EntrantCount2)
		{
			return;
		}
		CompetSlot slot = Entrants[id].Compet[Mathf.Clamp(command.Args.GetInt(1), 0, 1)];
		slot.DisplayFlag = !slot.DisplayFlag;
	}

	/// <summary>
	/// The human's pending match is decided by the computer instead of being played (the player
	/// chose to have the score entered): the worker finds it decided and goes on.
	/// </summary>
	internal void EnterMatchScore(MenuItem.ActionEntry command)
	{
		if (humanMatch != null && humanMatchState == HumanMatchState.Waiting)
		{
			humanMatchState = HumanMatchState.Simulated;
		}
	}

	/// <summary>The time a human has to pick a player (setactivepickplayer).</summary>
	internal void SetPickTimeout(TimeUnit unit, int value)
	{
		PickTimeout = value;
		Helpers.Settings.SetDouble("WT_Intern", "PickTimeout", (double)value);
	}

	/// <summary>A finished or trial-locked career is made writable again (lockAgain: made read-only).</summary>
	internal void Unlock(bool lockAgain)
	{
		SetReadOnly(lockAgain);
	}

	/// <summary>
	/// The "drawlines" item: the connectors of a knockout draw inside the item's rectangle. Params:
	/// rounds shown (columns), matches of the first column, line width.
	/// </summary>
	internal void DrawLines(MenuItem context, Vector2 origin, Menu parser)
	{
		Rect r = context.Display.Bounds;
		r.position = origin + context.Display.Offset; // the item's place (Pos); Bounds gives the box's size (Image)
		int columns = Mathf.Max(1, context.Params.GetInt(0));
		int rows = Mathf.Max(1, context.Params.GetInt(1));
		float width = Mathf.Max(1f, context.Params.GetFloat(2));
		float columnWidth = r.width / columns;
		Color color = Color.white;
		for (int c = 0; c < columns - 1; c++)
		{
			int matches = rows >> c;
			float rowHeight = r.height / Mathf.Max(1, matches);
			for (int m = 0; m + 1 < matches; m += 2)
			{
				float x0 = r.x + columnWidth * (c + 1) - columnWidth * 0.1f;
				float x1 = r.x + columnWidth * (c + 1);
				float y0 = r.y + rowHeight * (m + 0.5f);
				float y1 = r.y + rowHeight * (m + 1.5f);
				CustomGui.DrawLine(new Vector2(x0, y0), new Vector2(x1, y0), color, width);
				CustomGui.DrawLine(new Vector2(x0, y1), new Vector2(x1, y1), color, width);
				CustomGui.DrawLine(new Vector2(x1, y0), new Vector2(x1, y1), color, width);
				CustomGui.DrawLine(new Vector2(x1, (y0 + y1) * 0.5f), new Vector2(x1 + columnWidth * 0.1f, (y0 + y1) * 0.5f), color, width);
			}
		}
	}

	// ---------------- Career files: slot info and CSV exports ----------------

	/// <summary>
	/// args: slot (-1 the current save), women (0/1), section: Exists, Name, Week, Year, Date of
	/// the save in that slot, read from its header.
	/// </summary>
	internal void GetTourSaveInfo(MenuItem.ActionEntry command)
	{
		int slot = command.Args.GetInt(0);
		string file = slot == -1 ? "WT_Current.Sav" : "Tour" + slot.ToString("D2") + ".sav";
		string path = CGameSys.BuildProfilePath(file, command.Args.GetDouble(1) != 0d ? "WTA" : null);
		IniFile.IniSection s = Table(command.Args.GetString(2));
		TournamentHeader info = ReadHeader(path);
		s.SetBool("Exists", info != null, Helpers.Settings);
		if (info == null)
		{
			return;
		}
		s.SetString("Name", info.Name ?? string.Empty, Helpers.Settings);
		s.SetNumber("Week", (double)(info.Week + 1), Helpers.Settings);
		s.SetNumber("Year", (double)info.LastYear, Helpers.Settings);
		s.SetString("Date", info.Time.ToString("yyyy-MM-dd HH:mm"), Helpers.Settings);
		s.SetBool("WTA", info.Wta, Helpers.Settings);
	}

	/// <summary>The header of a career file, null when it is missing or not a career file.</summary>
	internal TournamentHeader ReadHeader(string path)
	{
		DataFile f = null;
		try
		{
			int[] versions;
			f = OpenCareer(path, false, out versions);
			if (f == null)
			{
				return null;
			}
			TournamentHeader info = new TournamentHeader();
			info.Load(f, versions.Length > 0 ? versions[0] : 0);
			return info;
		}
		catch (Exception)
		{
			return null;
		}
		finally
		{
			if (f != null)
			{
				f.Close();
			}
		}
	}

	private bool WriteCsv(string name, StringBuilder text)
	{
		string path = CGameSys.BuildProfilePath(DataFile.EnsureExtension(name, ".csv"), "Export");
		try
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text.ToString());
			return true;
		}
		catch (Exception e)
		{
			Debug.LogFormat("Warning: can't write '{0}' ({1})\n", path, e.Message);
			return false;
		}
	}

	/// <summary>args: file name, tour, format, period, [count]: the ranking as CSV (Rank;Name;Country;Points).</summary>
	internal void ExportRankToCsv(MenuItem.ActionEntry command)
	{
		TourType tour = (TourType)Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		int format = Mathf.Clamp(command.Args.GetInt(2), 0, 1);
		int period = Mathf.Clamp(command.Args.GetInt(3), 0, 1);
		int count = command.Args.NodeCount > 4 && command.Args.GetInt(4) > 0 ? command.Args.GetInt(4) : EntrantCount2;
		StringBuilder text = new StringBuilder("Rank;Name;Country;Points\n");
		for (int i = 0; i < count; i++)
		{
			int id = RankedAt(tour, format, period, i);
			if (id < 0)
			{
				break;
			}
			RankEntry rank = Entrants[id].Compet[format].Rank[(int)tour][period];
			text.AppendFormat("{0};{1};{2};{3}\n", i + 1, Players[id].Name, Countries[Players[id].Country].Title, rank.TotalPoint);
		}
		WriteCsv(command.Args.GetString(0), text);
	}

	/// <summary>args: player: his skills as CSV (file named after him).</summary>
	internal void ExportCharSheetToCsv(MenuItem.ActionEntry command)
	{
		Player player = PlayerOf(command.Args.GetInt(0));
		if (player == null)
		{
			return;
		}
		StringBuilder text = new StringBuilder("Skill;Value;Talent\n");
		for (int i = 0; i < Player.SkillCount; i++)
		{
			text.AppendFormat("{0};{1:0.##};{2:0.##}\n", Player.ehl[i] ?? ("Skill" + i), player.Skill[i], player.Talent[i % Player.TalentCount]);
		}
		WriteCsv(player.Name, text);
	}

	/// <summary>args: player, format, file name: his weeks of this year as CSV (Week;Event;Round;Points;Gain).</summary>
	internal void ExportYearlyStatToCsv(MenuItem.ActionEntry command)
	{
		int id = command.Args.GetInt(0);
		int format = Mathf.Clamp(command.Args.GetInt(1), 0, 1);
		if (id < 0 || id >= EntrantCount2)
		{
			return;
		}
		TourType tour = TourOf(Players[id]);
		StringBuilder text = new StringBuilder("Week;Event;Round;Points;Gain\n");
		for (int w = 0; w < WeekCount; w++)
		{
			MatchResult r = Players[id].Results[format][w];
			if (r.Seed >= 0)
			{
				text.AppendFormat("{0};{1};{2};{3};{4}\n", w + 1, Banks[r.Seed].Name, r.LostRound, r.Points[(int)tour][0], r.Gain);
			}
		}
		WriteCsv(command.Args.GetString(2), text);
	}
}

internal partial class Draw2
{
	// ---------------- Human matches in the week driver ----------------

	/// <summary>Where the human's match stands while the tour worker waits for it.</summary>
	internal enum HumanMatchState
	{
		None,
		Waiting,
		Simulated
	}

	internal Match2 humanMatch;
	internal HumanMatchState humanMatchState;
	/// <summary>The day's draw being played when a human match was left (PlayDay), -1 none.</summary>
	private int dayCursor = -1;
	/// <summary>The match of that draw's round to go on from, -1 none.</summary>
	private int resumeMatch = -1;

	/// <summary>Whether a human plays match m of a draw (either side, or a doubles partner).</summary>
	private bool HasHuman(Bracket bracket, int m, int disc)
	{
		for (int side = 0; side < 2; side++)
		{
			int slot = (m << 1) + side;
			if (IsHumanPlayer(bracket.Match[m].Player[side]) || (disc == 1 && slot < bracket.Partner.Length && IsHumanPlayer(bracket.Partner[slot])))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Whether a menu open now is over one that runs the game under it (RunGame).</summary>
	private static bool OverRunningGame()
	{
		for (Menu menu = global::MenuSystem.CurrentMenu; menu != null; menu = menu.Next as Menu)
		{
			if ((menu.gep & Menu.MenuFlags.hzh) != 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A human's draw match, run from the tour worker: the match is set up for the court
	/// (PrepareMatch), the career's match dialog (WT_WorldTourStart, whose "startgame WorldTour"
	/// starts it) is opened and the worker waits, parked in CGameTe.WaitForWorker, until the match
	/// is over; the court's score then goes back into the draw (FinishMatch). Without the dialog,
	/// or when the player has the score entered (entermatchscore), the computer decides it.
	/// Returns the winning side, or -1 when the match was left (saved for later, game closing).
	/// </summary>
	internal int PlayHumanMatch(int k, Match2 match, int disc, int a, int b, int sets)
	{
		bool swap = !IsHumanPlayer(a) && (IsHumanPlayer(b) || disc == 1);
		int human = swap ? b : a;
		if (global::MenuSystem.FindMenu(MenuPaths[(int)ChangeKind.WorldTourStart]) == null)
		{
			return PlayCpuMatch(match, a, b, sets);
		}
		// The end screens of his last match (MatchEnd, which runs the game under it, and the
		// statistics opened over it) are left first: setting up this one would take the court
		// from under them.
		while (CGameTe.IsMatchRunning || OverRunningGame())
		{
			if (!CGameTe.WaitForWorker(null, true))
			{
				return -1;
			}
		}
		humanMatch = match;
		humanMatchState = HumanMatchState.Waiting;
		PendingMatch = match;
		PendingSlots = new int[] { k, disc };
		CurrentPhase = MatchPhase.Tour;
		TourName = "WorldTour";
		Helpers.Settings.SetDouble("Intern", "Winner", -1d);
		Helpers.Settings.SetDouble("Intern", "Played", 1d);
		PrepareMatch(k, match, disc, swap, "NbSet");
		OpenRaceMenu(ChangeKind.WorldTourStart, k, disc, human, 0f, 0f, false);
		CourtScene court = CGameTe.MainGame;
		int courtWinner = -1;
		while (humanMatchState == HumanMatchState.Waiting)
		{
			courtWinner = Helpers.Settings.GetInt("Intern", "Winner", -1, true);
			if (courtWinner >= 0 && court.kq == global::MatchPhase.we)
			{
				break;
			}
			// Stop("SaveMatch") stored the match to LastLoaded.match and went back to the menus.
			if (courtWinner < 0 && TourScreen == ScreenState.Menu && Helpers.Settings.GetBool("WT_Sav", "InMatch", false))
			{
				humanMatchState = HumanMatchState.None;
				return -1;
			}
			if (!CGameTe.WaitForWorker(null, true))
			{
				humanMatchState = HumanMatchState.None;
				return -1;
			}
		}
		int winner;
		if (humanMatchState == HumanMatchState.Simulated)
		{
			// The court set up by PrepareMatch is left unplayed.
			court.kq = global::MatchPhase.we;
			winner = PlayCpuMatch(match, a, b, sets);
		}
		else
		{
			int[] games = new int[2];
			int[] points = new int[2];
			int first = swap ? 1 : 0;
			FinishMatch(k, match, disc, games, points, first, first ^ 1);
			winner = swap ? courtWinner ^ 1 : courtWinner;
		}
		humanMatch = null;
		humanMatchState = HumanMatchState.None;
		PendingMatch = null;
		CurrentPhase = MatchPhase.None;
		TourScreen = ScreenState.Menu;
		return winner;
	}
}

internal partial class Draw2
{
	// ---------------- Training budget of the character sheet ----------------

	/// <summary>The training budget the character sheet spends (CGameTe.ApplyEditSheetValue).</summary>
	internal ScheduleState cnx
	{
		get
		{
			return ScheduleInfo;
		}
	}

	/// <summary>Per skill, the lowest value the sheet may set: the player's real skill.</summary>
	internal float[] cny = new float[Player.SkillCount];

	/// <summary>Hours of training a day gives.</summary>
	internal const int HoursPerDay = 6;

	/// <summary>
	/// Readies the budget for a coached player: six hours for each day of the week left that he
	/// does not play, bought at the rate Train gives for his talent, the coach's technique and
	/// his energy; the sheet's floors are his skills.
	/// </summary>
	internal void RefreshTrainingBudget(int tourIndex)
	{
		int id = GetTournamentNumber(tourIndex, -1);
		ScheduleState budget = ScheduleInfo;
		if (id < 0)
		{
			budget.NbTrainingHour = budget.NbTrainingDay = 0f;
			return;
		}
		TournamentEntry entry = GetEntrant(id);
		Player player = GetPlayer(id);
		int days = IsEngaged(entry, false) ? 0 : DaysPerWeek - Calendar.DayOfWeek;
		budget.NbTrainingHour = days * HoursPerDay;
		budget.NbTrainingDay = days;
		budget.bwk = 0.04f * (1f + AverageOf(player.Talent) / 100f) * (0.5f + Roster.TechniqueWeight) * GetCoachSlot(entry).GetEnergyFactor();
		budget.bwl = string.Empty;
		for (int i = 0; i < Player.SkillCount; i++)
		{
			cny[i] = player.Skill[i];
		}
		Helpers.Settings.SetDouble("WT_Intern", "NbTrainingHour", (double)budget.NbTrainingHour);
		Helpers.Settings.SetDouble("WT_Intern", "NbTrainingDay", (double)budget.NbTrainingDay);
	}
}
