using UnityEngine;

// -------- Coaching: the members the coach roster, the career dialogs and the weekly coach step use ----------

internal partial class Draw2
{
	/// <summary>What a goal check tells the coached player (SendGoalNotice).</summary>
	internal enum GoalEvent
	{
		Reached,
		Missed
	}

	/// <summary>
	/// Rounds a money amount to a tidy figure: digits significant digits, in steps of at least
	/// step. For example rf(6000, 3, 25) stays 6000 and rf(61234, 3, 25) gives 61200.
	/// </summary>
	internal static int rf(int value, int digits, int step)
	{
		int unit = 1;
		int limit = Pow10(digits);
		for (int v = Mathf.Abs(value); v >= limit; v /= 10)
		{
			unit *= 10;
		}
		unit = Mathf.Max(unit, step);
		return Mathf.RoundToInt((float)value / unit) * unit;
	}

	private static int Pow10(int n)
	{
		int result = 1;
		for (int i = 0; i < n; i++)
		{
			result *= 10;
		}
		return result;
	}

	/// <summary>
	/// A player's stake when a coach takes him: his prize money of the last 52 weeks (both
	/// formats) in hundreds. A player who earned 10000 has a stake of 100.
	/// </summary>
	internal float rp(TournamentEntry entry)
	{
		Player player = GetPlayer(entry.TourNum);
		int total = 0;
		for (int d = 0; d < 2; d++)
		{
			foreach (MatchResult result in player.Results[d])
			{
				if (result.Seed != -1)
				{
					total += result.Gain;
				}
			}
		}
		return total / 100f;
	}

	/// <summary>
	/// The form a player gains from weeks of training on a ground at the coach centre: 0.05 a
	/// week on a court the centre owns, half of that elsewhere, scaled by the coach's technique
	/// weight (0.75 by default). player may be null (no personal bonus); otherwise his
	/// motivation scales the gain.
	/// </summary>
	internal float bbx(int ground, Player player, float weeks)
	{
		CoachRoster roster = Coaches[CurrentTour];
		bool owned = ground >= 0 && roster.HasFlag(CoachRoster.FromExtendedId(ground));
		float gain = weeks * (owned ? 0.05f : 0.025f) * roster.TechniqueWeight;
		if (player != null)
		{
			gain *= player.Motivation;
		}
		return gain;
	}

	/// <summary>Sets an entrant's form of the week (kept within -1..1).</summary>
	internal void qv(TournamentEntry entry, float form)
	{
		entry.Form = Mathf.Clamp(form, -1f, 1f);
	}

	/// <summary>
	/// Counts a won result of a kind (the PerformanceLog column, 6 for a whole tournament) for an
	/// entrant in a format and tour, in both periods; the win streak grows.
	/// </summary>
	internal void se(TournamentEntry entry, int kind, TourType tour, int format)
	{
		foreach (PerformanceLog log in entry.Compet[format].RoundStats[Mathf.Clamp((int)tour, 0, 1)])
		{
			log.Wins[kind]++;
			log.Streaks[kind] = (byte)Mathf.Min(255, log.Streaks[kind] + 1);
		}
	}

	/// <summary>Counts a lost result of a kind, as se does for a won one; the win streak ends.</summary>
	internal void sd(TournamentEntry entry, int kind, TourType tour, int format)
	{
		foreach (PerformanceLog log in entry.Compet[format].RoundStats[Mathf.Clamp((int)tour, 0, 1)])
		{
			log.Losses[kind]++;
			log.Streaks[kind] = 0;
		}
	}

	/// <summary>
	/// Moves a coached player's group to an event (bank -1: home, the coach centre). The group key
	/// is what the staff's AssignKey follows and what the location dialog names.
	/// </summary>
	internal void ro(TournamentEntry entry, int bank)
	{
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		coach.GroupKey = (short)bank;
	}

	/// <summary>Charges an expense of a kind to a coached player's cash and accounts.</summary>
	internal void rh(CoachRoster.CoachTournament coach, dw kind, int amount)
	{
		Book(coach, (int)kind, -amount);
	}

	/// <summary>
	/// The location shown for a group: the country of the event it is at, or null when the group
	/// is at home or the event has no country (the caller then shows the event's or the default
	/// location's name).
	/// </summary>
	internal string GetLocationName(int groupKey)
	{
		if (groupKey < 0 || groupKey >= BankCount || Banks[groupKey].Country < 0)
		{
			return null;
		}
		return Countries[Banks[groupKey].Country].Notes;
	}

	/// <summary>
	/// Pays the bonus of a reached goal: amount (-1: the contract's ObjectiveWage) goes to the
	/// player's cash, and the reached count grows. motivation (-1: 0.1) is added to the player's
	/// motivation, up to 2.
	/// </summary>
	internal void RewardGoal(TournamentEntry entry, float amount, float motivation)
	{
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		int bonus = amount < 0f ? coach.ObjectiveWage : (int)amount;
		coach.NbObjectiveDone++;
		if (bonus > 0)
		{
			Book(coach, (int)dw.Sponsor, bonus);
		}
		Player player = GetPlayer(entry.TourNum);
		player.Motivation = Mathf.Min(2f, player.Motivation + (motivation < 0f ? 0.1f : motivation));
	}

	/// <summary>
	/// Tells the goal check's outcome: the menus read WT_Intern/GoalNotice (0 reached, 1 missed)
	/// and the player's morale moves by 10 up or down.
	/// </summary>
	internal void SendGoalNotice(int entrant, GoalEvent notice)
	{
		TournamentEntry entry = GetEntrant(Mathf.Max(0, entrant));
		Helpers.Settings.SetNumber("WT_Intern", "GoalNotice", (double)(int)notice);
		entry.Morale = (byte)Mathf.Clamp(entry.Morale + (notice == GoalEvent.Reached ? 10 : -10), 0, 100);
	}

	/// <summary>
	/// Writes one event to a menu table: BnkNum (-1 for none), its name, week, length, ground,
	/// country, category, draws, prize money and, for an entrant (level != -1), whether his rank
	/// lets him in directly. withPlayers also lists the event's entry count.
	/// </summary>
	internal void FillEventTable(int bank, int level, string tableName, bool withPlayers)
	{
		IniFile.IniSection section = Helpers.Settings.GetSection(tableName, true, false);
		if (bank < 0 || bank >= BankCount)
		{
			section.SetNumber("BnkNum", -1.0, Helpers.Settings);
			return;
		}
		Tournament tournament = Banks[bank];
		TournamentCategory category = Categories[tournament.Category];
		section.SetNumber("BnkNum", (double)bank, Helpers.Settings);
		section.SetString("TrnName", tournament.Name, Helpers.Settings);
		section.SetNumber("Week", (double)tournament.Week, Helpers.Settings);
		section.SetNumber("Duration", (double)tournament.Duration[0], Helpers.Settings);
		section.SetNumber("Ground", (double)MapGround(tournament.Ground), Helpers.Settings);
		section.SetString("Country", tournament.Country >= 0 ? Countries[tournament.Country].Notes : string.Empty, Helpers.Settings);
		section.SetString("CatName", category.Format != null ? category.Format.ToText(false) : category.Type, Helpers.Settings);
		section.SetNumber("TypeRank", (double)category.TypeRank, Helpers.Settings);
		section.SetNumber("Tour", (double)category.Tour, Helpers.Settings);
		section.SetString("PrizeF", Helpers.FormatAmount(category.TotalPrize, " $"), Helpers.Settings);
		for (int d = 0; d < 2; d++)
		{
			string suffix = d == 0 ? "S" : "D";
			section.SetNumber("Draw" + suffix, (double)tournament.Draw[d], Helpers.Settings);
			section.SetNumber("Qualif" + suffix, (double)category.Qualif[d].Draw, Helpers.Settings);
			if (withPlayers)
			{
				int entries = 0;
				for (int k = 0; k < BracketCount; k++)
				{
					if (QualifyingBrackets[k][d].BnkNum == bank)
					{
						entries = Mathf.Max(0, EntryCounts[d, 1, k]);
					}
				}
				section.SetNumber("NbEntry" + suffix, (double)entries, Helpers.Settings);
			}
			if (level != -1)
			{
				TournamentEntry entry = GetEntrantAt(level, -1);
				int pos = entry != null ? entry.Compet[d].Rank[Mathf.Clamp((int)category.Tour, 0, 1)][0].Pos : -1;
				int cutoff = tournament.GetRankCutoff();
				section.SetBool("Direct" + suffix, pos >= 0 && (cutoff <= 0 || pos < cutoff), Helpers.Settings);
			}
		}
	}

	/// <summary>
	/// Plans an event for a coached player (entrant is his index among the coached players) in a
	/// format. eventCode below 0 names the event as -(event + 1); from 0 up it is a week, and slot
	/// picks the event among that week's events (CollectEvents with year, tour and filters). The
	/// plan is kept in the player's week slot, which the weekly entry builder follows (it books
	/// the entrant on the event as it enters him). Returns the event, -1 when none.
	/// </summary>
	internal int RegisterEntry(int entrant, int compet, int slot, int eventCode, int year, TourType tour, int filter, int filter2)
	{
		TournamentEntry entry = GetEntrantAt(entrant, -1);
		if (entry == null || !entry.Human)
		{
			return -1;
		}
		int bank = -(eventCode + 1);
		if (eventCode >= 0)
		{
			if (year == 0)
			{
				year = Calendar.WeekOffset + Calendar.StartYear;
			}
			int count = CollectEvents(SelectedIds2, year, compet, eventCode, -1, tour, filter, filter2);
			bank = slot >= 0 && slot < count ? SelectedIds2[slot] : -1;
		}
		if (bank < 0 || bank >= BankCount)
		{
			return -1;
		}
		Tournament tournament = Banks[bank];
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		CoachRoster.CoachTournament.TournamentSlot weekSlot = coach.TournamentSlots[Mathf.Clamp(tournament.Week, 0, coach.TournamentSlots.Length - 1)];
		weekSlot.Tournament = (short)bank;
		weekSlot.IsWithdrawn = false;
		tournament.Skipped[compet] = false;
		return bank;
	}

	/// <summary>
	/// Puts a player straight into an event of the running week (a late entry): into its
	/// qualifying draw when qualif is set and one is open, else into the main draw. He takes the
	/// first free place; when the draw is full he replaces the worst-ranked computer player
	/// (unless keepFull). In doubles his partner comes along. Returns whether he was placed.
	/// </summary>
	internal bool PlaceCompetitors(int playerId, int bank, bool keepFull, bool notify, int disc, bool qualif, bool wildcard)
	{
		TournamentEntry entrant = GetEntrant(playerId);
		int target = -1;
		for (int k = 0; k < BracketCount; k++)
		{
			Bracket candidate = Brackets[k][disc];
			if (candidate.BnkNum == bank && candidate.Qualif == qualif)
			{
				target = k;
				break;
			}
		}
		if (target == -1 && qualif)
		{
			return PlaceCompetitors(playerId, bank, keepFull, notify, disc, false, wildcard);
		}
		if (target == -1)
		{
			return false;
		}
		Bracket bracket = Brackets[target][disc];
		int place = -1;
		int worstRank = -1;
		int worstPlace = -1;
		int tour = Mathf.Clamp((int)Categories[Banks[bank].Category].Tour, 0, 1);
		for (int m = 0; m < bracket.Draw; m++)
		{
			int id = bracket.GetPlayer(m);
			if (id == playerId)
			{
				return true;
			}
			if (id < 0)
			{
				if (place == -1)
				{
					place = m;
				}
				continue;
			}
			TournamentEntry other = GetEntrant(id);
			int rank = other.Compet[disc].Rank[tour][0].PrevRank;
			if (!other.Human && rank > worstRank)
			{
				worstRank = rank;
				worstPlace = m;
			}
		}
		if (place == -1)
		{
			if (keepFull || worstPlace == -1)
			{
				return false;
			}
			place = worstPlace;
			TournamentEntry dropped = GetEntrant(bracket.GetPlayer(place));
			dropped.Compet[disc].Form = -1;
			dropped.Seed = -1;
		}
		bracket.SetPlayer(place, playerId);
		bracket.Seed[place] = (sbyte)(wildcard ? -4 : -1);
		for (int k = 0; k <= disc; k++)
		{
			int id = k == 0 ? playerId : entrant.Partner[0];
			if (id < 0)
			{
				break;
			}
			TournamentEntry placed = GetEntrant(id);
			placed.Compet[disc].Form = (sbyte)target;
			placed.Compet[disc].Wildcard = wildcard;
			placed.Seed = (short)bank;
			Assignments[disc][id] = bank + (qualif ? QualifierCount : 0);
		}
		if (notify && entrant.Human)
		{
			OpenRaceMenu(qualif ? ChangeKind.QualifyStart : ChangeKind.CompetitionEntry, target, disc, playerId, 0f, 0f, true);
		}
		return true;
	}

	/// <summary>
	/// Settles a coached player's trip: the flight (by plane class) and hotel (by hotel rating)
	/// for the distance travelled are charged, with the staff who travel with him. home sends
	/// him back to the coach centre; withStaff also pays the travelling staff's fares.
	/// </summary>
	internal void UpdateTravel(Player player, bool home, bool withStaff)
	{
		TournamentEntry entry = GetEntrant(player.TourNum);
		CoachRoster.CoachTournament coach = GetCoachSlot(entry);
		CoachRoster roster = Coaches[entry.CoachNum];
		float distance = coach.GroupKey >= 0 ? GetDistance(entry, true, coach.GroupKey) : 0f;
		int travellers = 1;
		if (withStaff)
		{
			for (int i = 0; i < roster.Members.Length; i++)
			{
				if (roster.Members[i].Num >= 0 && (roster.Members[i].TravelWith & (short)(1 << entry.Mode)) != 0)
				{
					travellers++;
				}
			}
		}
		rh(coach, dw.Travel, TravelCost(distance, coach.PlaneClass) * travellers);
		rh(coach, dw.Travel, HotelCost(coach.HotelStar) * travellers);
		if (home)
		{
			entry.CurrentLocation = -1;
			entry.InCoachCenter = true;
			ro(entry, -1);
		}
	}

	/// <summary>A flight: 200 in a region, 800 to another zone, 0 at home; business class (2) doubles it, first (3) triples it.</summary>
	internal static int TravelCost(float distance, int planeClass)
	{
		int fare = distance <= 0f ? 0 : (distance <= 1f ? 200 : 800);
		return fare * Mathf.Clamp(planeClass, 1, 3);
	}

	/// <summary>A week of hotel: 100 a star.</summary>
	internal static int HotelCost(int stars)
	{
		return 100 * Mathf.Clamp(stars, 1, 5);
	}

	/// <summary>
	/// Readies a coached player whose draw starts this week: the week's slot holds the event and,
	/// when the event is elsewhere, he leaves the coach centre for its zone and is marked as
	/// travelling (RefreshCoach then pays the trip and moves his group).
	/// </summary>
	internal void PrepareCoach(TournamentEntry entrant)
	{
		CoachRoster.CoachTournament coach = GetCoachSlot(entrant);
		CoachRoster.CoachTournament.TournamentSlot weekSlot = coach.TournamentSlots[Mathf.Clamp(Calendar.Week + 1, 0, coach.TournamentSlots.Length - 1)];
		int bank = PlayedEvent(entrant);
		weekSlot.Tournament = (short)bank;
		weekSlot.IsWithdrawn = false;
		if (bank >= 0 && coach.GroupKey != bank)
		{
			// As EnterTournament does, the location is the zone of the event's country.
			Tournament venue = Banks[bank];
			entrant.CurrentLocation = venue.Country >= 0 ? Countries[venue.Country].Zone : (short)-1;
			entrant.InCoachCenter = false;
			coach.HasTravelled = true;
		}
		coach.IsLive = true;
	}

	/// <summary>
	/// Weekly refresh of an engaged coached player: his group follows his event (the trip is paid
	/// when he has travelled), his seed rank and the ranks the goal and sponsor checks read are
	/// brought up to date.
	/// </summary>
	internal void RefreshCoach(TournamentEntry entrant)
	{
		CoachRoster.CoachTournament coach = GetCoachSlot(entrant);
		int bank = PlayedEvent(entrant);
		if (bank >= 0 && coach.GroupKey != bank)
		{
			if (coach.HasTravelled)
			{
				UpdateTravel(GetPlayer(entrant.TourNum), false, coach.OptionA);
			}
			ro(entrant, bank);
		}
		int tour = Mathf.Clamp((int)coach.TourKind, 0, 1);
		coach.SeedRank = entrant.Compet[0].Rank[tour][0].PrevRank;
		coach.PlayerSeed = entrant.Compet[Mathf.Clamp((int)coach.GoalCompet, 0, 1)].Rank[tour][0].PrevRank;
		if (coach.DropRank > 0 && coach.PlayerSeed > coach.DropRank)
		{
			coach.NbWeekUnderDropRank++;
		}
	}

	/// <summary>
	/// The event of the draw an engaged player plays this week (Form); his Seed may already book
	/// him on next week's event.
	/// </summary>
	private int PlayedEvent(TournamentEntry entrant)
	{
		int disc = entrant.Compet[0].Form != -1 ? 0 : 1;
		return entrant.Compet[disc].Form != -1 ? Brackets[entrant.Compet[disc].Form][disc].BnkNum : entrant.Seed;
	}
}
