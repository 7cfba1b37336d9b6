/*
 * Runs the career dialogs. OpenRaceMenu fills the "WT_Intern" settings table and the static
 * MenuArgs array for one ChangeKind, finds the menu for that kind and hands it MenuArgs. Unless
 * dontWait is set, it then blocks on the worker until the menu closes, reads back any choices, and
 * sets CGame.PendingFlag. The other methods serve menu actions: stepping an entry selection by
 * Notes order, ranking a country against two stages, building and filtering the week's event list
 * in SelectedIds2, filling event tables from slots, and registering planned entries. SelectedIds2
 * is shared state: BuildQualifiedList writes it and ApplyBankSlot reads it by slot, so the list
 * must be built first.
 */
using System;
using UnityEngine;

internal partial class Draw2
{
	/// <summary>
	/// Publishes the data for one dialog kind, opens its menu and, unless dontWait is set, waits
	/// for it to close before the post-close handling. A bank or compet of -1 means no bracket. An
	/// entrant of -1 means no entrant, but entrant 0 is still read as a placeholder.
	/// </summary>
	internal void OpenRaceMenu(Draw2.ChangeKind kind, int bank, int compet, int entrant, float value = 0f, float value2 = 0f, bool dontWait = false)
	{
		// While the menu state is not Normal, every kind except TrialSave is dropped silently: no
		// dialog opens and PendingFlag is not set.
		if (this.MenuStateHolder.Mode != Draw2.MenuState.Normal && kind != Draw2.ChangeKind.TrialSave)
		{
			return;
		}
		// If either index is -1, the code falls back to bracket [0][0], event 0 and category 0, so
		// the lookups below stay in range.
		bool noBank = bank == -1 || compet == -1;
		// Bank numbers at or above BracketCount address QualifyingBrackets after BracketCount is
		// subtracted, so bank BracketCount + 2 reads QualifyingBrackets[2][compet].
		Draw2.Bracket bracket = (bank >= BracketCount) ? this.QualifyingBrackets[bank - BracketCount][compet] : this.Brackets[(!noBank) ? bank : 0][(!noBank) ? compet : 0];
		int eventIndex;
		if (noBank)
		{
			eventIndex = 0;
		}
		else
		{
			eventIndex = bracket.BnkNum;
		}
		Draw2.Tournament tournament = this.SelectEvent(eventIndex);
		Draw2.TournamentCategory[] categories = this.Categories;
		int categoryIndex;
		if (noBank)
		{
			categoryIndex = 0;
		}
		else
		{
			categoryIndex = (int)tournament.Category;
		}
		Draw2.TournamentCategory category = categories[categoryIndex];
		// Mathf.Max keeps an entrant of -1 from indexing out of range, so entry and player then
		// refer to entrant 0.
		TournamentEntry entry = this.GetEntrant(Mathf.Max(0, entrant));
		Player player = this.GetPlayer(Mathf.Max(0, entrant));
		int partnerIndex;
		// The partner is read only for a real entrant. A value of -1 turns off the pair team name
		// and the partner check in GoalCheck.
		if (entrant != -1)
		{
			partnerIndex = entry.Partner[0];
		}
		else
		{
			partnerIndex = -1;
		}
		int partner = partnerIndex;
		string tableName = "WT_Intern";
		bool showTeam = false;
		global::ArrayFactory.bxh<float>(Draw2.MenuArgs);
		switch (kind)
		{
		// An unknown kind asserts and returns before any menu is opened.
		default:
			global::Assert.IsTrue(false, string.Empty);
			return;
		case Draw2.ChangeKind.Reset2:
			Draw2.MenuArgs[0] = -1f;
			break;
		case Draw2.ChangeKind.TrainingRound:
			showTeam = true;
			Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			// GetRoundNumber receives bracket.Round - 1. With no bank, this is bracket [0][0]'s
			// round.
			Helpers.Settings.SetNumber(tableName, "Round", (double)this.GetRoundNumber(bracket.Round - 1, bracket.Qualif, compet, tournament, false, 0));
			break;
		case Draw2.ChangeKind.TournamentResult:
			// TrnNum records the category kind: 0 for Winner2, 1 for Runner and -1 for anything
			// else.
			if (category.Kind == Draw2.CategoryKind.Winner2)
			{
				Helpers.Settings.SetNumber(tableName, "TrnNum", 0.0);
			}
			else if (category.Kind == Draw2.CategoryKind.Runner)
			{
				Helpers.Settings.SetNumber(tableName, "TrnNum", 1.0);
			}
			else
			{
				Helpers.Settings.SetNumber(tableName, "TrnNum", -1.0);
			}
			Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			Helpers.Settings.SetNumber(tableName, "VictoryCup", (double)tournament.VictoryCup);
			Helpers.Settings.SetNumber(tableName, "Victory", 0.0);
			Helpers.Settings.SetString(tableName, "VictoryCupName", tournament.GetCupName());
			showTeam = true;
			break;
		case Draw2.ChangeKind.QualifyStart:
		case Draw2.ChangeKind.QualifyEnd:
			// QualifyEnd reuses QualifyStart's menu. It only adds MenuArgs[1] = 1, and rewriting
			// kind also sends the post-close switch down QualifyStart's path.
			if (kind == Draw2.ChangeKind.QualifyEnd)
			{
				Draw2.MenuArgs[1] = 1f;
				kind = Draw2.ChangeKind.QualifyStart;
			}
			// Mode is stored one higher, so mode 0 is sent as 1.
			Draw2.MenuArgs[0] = (float)(entry.Mode + 1);
			showTeam = true;
			// Zeroing compet makes the team name below show the single full name.
			compet = 0;
			break;
		case Draw2.ChangeKind.CompetitionEntry:
		case Draw2.ChangeKind.CompetitionStart:
		case Draw2.ChangeKind.ProposeWildcard:
			if (kind == Draw2.ChangeKind.CompetitionStart)
			{
				Draw2.MenuArgs[0] = (float)(entry.Mode + 1);
				// MenuArgs[1] is -1 for compet 0 and -2 for any other compet, while MenuArgs[2]
				// carries compet itself.
				Draw2.MenuArgs[1] = ((compet != 0) ? -2f : -1f);
				Draw2.MenuArgs[2] = (float)compet;
			}
			showTeam = true;
			Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			Helpers.Settings.SetNumber(tableName, "Ground", (double)this.MapGround(tournament.Ground));
			Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
			// For these kinds, value carries the wildcard figure.
			Helpers.Settings.SetNumber(tableName, "Wildcard", (double)value);
			Helpers.Settings.SetBool(tableName, "Qualif", bracket.Qualif);
			Helpers.Settings.SetNumber(tableName, "TypeRank", (double)category.TypeRank);
			Helpers.Settings.SetString(tableName, "CatName", category.Format.ToText(false));
			Helpers.Settings.SetBool(tableName, "ProposeWC", kind == Draw2.ChangeKind.ProposeWildcard);
			break;
		case Draw2.ChangeKind.CategoryEntry:
		case Draw2.ChangeKind.CategoryStart:
		case Draw2.ChangeKind.CategoryChange:
		case Draw2.ChangeKind.CategoryPayout:
		case Draw2.ChangeKind.CategoryReview:
		case Draw2.ChangeKind.CategoryPlacement:
		case Draw2.ChangeKind.CategoryFinish:
			if (kind == Draw2.ChangeKind.CategoryPlacement)
			{
				Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
				Helpers.Settings.SetNumber(tableName, "CatType", (double)value);
			}
			if (kind == Draw2.ChangeKind.CategoryEntry || kind == Draw2.ChangeKind.CategoryStart)
			{
				Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
				Helpers.Settings.SetUnsigned(tableName, "CatNum", (ulong)tournament.Category);
			}
			// These kinds force compet to 0 so the team name is the player's own. CategoryEntry
			// and CategoryFinish keep compet and can show a pair.
			if (kind == Draw2.ChangeKind.CategoryPlacement || kind == Draw2.ChangeKind.CategoryChange || kind == Draw2.ChangeKind.CategoryPayout || kind == Draw2.ChangeKind.CategoryReview || kind == Draw2.ChangeKind.CategoryStart)
			{
				compet = 0;
			}
			showTeam = true;
			Draw2.MenuArgs[0] = value;
			break;
		case Draw2.ChangeKind.LocationChange:
		{
			CoachRoster.CoachTournament coach = this.GetCoachSlot(entry);
			string locationName = this.GetLocationName(coach.GroupKey);
			// If GetLocationName returns null, the name falls back to the bank at the coach's
			// GroupKey, or to DefaultLocation when GroupKey is -1.
			Helpers.Settings.SetString(tableName, "CurrentLocation", locationName ?? ((coach.GroupKey != -1) ? this.Banks[(int)coach.GroupKey].Name : this.DefaultLocation.ToText(false)));
			showTeam = true;
			break;
		}
		case Draw2.ChangeKind.CompetitionPenalty:
			Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
			// Compet is published before it is zeroed, so the table keeps the real value while the
			// team name uses the single form.
			compet = 0;
			showTeam = true;
			Helpers.Settings.SetNumber(tableName, "Reason", (double)value);
			break;
		case Draw2.ChangeKind.WorldTourStart:
			global::Assert.IsTrue(this.TourName.Equals("WorldTour", StringComparison.OrdinalIgnoreCase), string.Empty);
			this.LoadTour(this.TourName, false, compet);
			// NbPlayer is 2 + 2 × compet, so compet 0 gives 2 and compet 1 gives 4. Note that it
			// goes to the "Intern" table.
			Helpers.Settings.SetNumber("Intern", "NbPlayer", (double)(2 + compet * 2));
			Helpers.Settings.SetNumber("WT_Intern", "Tour", (double)category.Tour);
			Helpers.Settings.SetNumber(tableName, "TrnNum", (double)eventIndex); // the event the court's HUD is read from
			break;
		case Draw2.ChangeKind.PrizeReport:
		{
			// Both compets are covered: compet 0 writes to WT_Intern and compet 1 to WT_Intern2. A
			// Seed of -1 means no result, and PrizeF is then -1.
			bool anyPrize = false;
			compet = 0;
			while (compet < 2)
			{
				string table = (compet != 0) ? "WT_Intern2" : tableName;
				MatchResult result = player.Results[compet][0];
				if (result.Seed == -1)
				{
					Helpers.Settings.SetNumber(table, "PrizeF", -1.0);
				}
				else
				{
					// result.Seed is used directly as the Banks index of the event played.
					Draw2.Tournament played = this.Banks[(int)result.Seed];
					Draw2.TournamentCategory playedCategory = this.Categories[(int)played.Category];
					anyPrize = true;
					Helpers.Settings.SetString(table, "TrnName", played.Name);
					int lostRound = this.GetRoundNumber(result.LostRound, result.HasFlag(MatchResult.DrawFlag.Qualif), compet, played, false, 0);
					Helpers.Settings.SetNumber(table, "LostRound", (double)lostRound);
					// Points, positions and rank deltas are indexed by the played category's Tour.
					// Positions are stored from 0 and shown from 1.
					Helpers.Settings.SetNumber(table, "EntryPoints", (double)result.Points[(int)playedCategory.Tour][0]);
					Helpers.Settings.SetNumber(table, "RacePoints", (double)result.Points[(int)playedCategory.Tour][1]);
					Helpers.Settings.SetNumber(table, "EntryPos", (double)(result.Pos[(int)playedCategory.Tour][0] + 1));
					Helpers.Settings.SetNumber(table, "RacePos", (double)(result.Pos[(int)playedCategory.Tour][1] + 1));
					Helpers.Settings.SetNumber(table, "EntryDelta", (double)entry.Compet[compet].Rank[(int)playedCategory.Tour][0].PrevPos);
					Helpers.Settings.SetNumber(table, "RaceDelta", (double)entry.Compet[compet].Rank[(int)playedCategory.Tour][1].PrevPos);
					Helpers.Settings.SetString(table, "PrizeF", Helpers.FormatAmount(result.Gain, " $"));
					Helpers.Settings.SetString(table, "TotalPrizeF", Helpers.FormatAmount(entry.Compet[compet].RoundStats[(int)playedCategory.Tour][1].Gain, " $"));
					// Tax is Gain × the tax percent ÷ 100, where slot 0 is used outside qualifying
					// and slot 1 in qualifying. Adding 0.99 before truncation rounds up fractions.
					// For example, gain 1234 at 15 gives 185.1 + 0.99 = 186.09, which becomes 186.
					int taxes = (int)(result.Gain * playedCategory.Taxes[(!result.HasFlag(MatchResult.DrawFlag.Qualif)) ? 0 : 1] / 100f + 0.99f);
					Helpers.Settings.SetString(table, "TaxeF", Helpers.FormatAmount(taxes, " $"));
				}
				compet++;
			}
			// If neither compet has a result, the call returns before the team name and menu, so
			// PendingFlag stays unset.
			if (!anyPrize)
			{
				return;
			}
			showTeam = true;
			compet = 0;
			break;
		}
		case Draw2.ChangeKind.RoundMark:
			Draw2.MenuArgs[0] = (float)entry.Mode;
			break;
		case Draw2.ChangeKind.OtherQualification:
		case Draw2.ChangeKind.QualifyOther:
		case Draw2.ChangeKind.QualifyOtherEnd:
			// QualifyOtherEnd shifts kind by value to a neighbouring enum member. MenuArgs[0] is
			// then kind minus 15, and kind is reset to OtherQualification so the menu path is
			// shared.
			if (kind == Draw2.ChangeKind.QualifyOtherEnd)
			{
				Draw2.MenuArgs[1] = 1f;
				kind += (int)value;
			}
			Draw2.MenuArgs[0] = (float)kind - 15f;
			// OtherQualif gets value only when the shifted kind equals OtherQualification;
			// otherwise it gets 0.
			Helpers.Settings.SetNumber(tableName, "OtherQualif", (double)((kind == Draw2.ChangeKind.OtherQualification) ? value : 0f));
			kind = Draw2.ChangeKind.OtherQualification;
			showTeam = true;
			// With no bank, value is taken as a Banks index to name the event.
			if (noBank)
			{
				Helpers.Settings.SetString(tableName, "TrnName", this.Banks[(int)value].Name);
			}
			else
			{
				Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			}
			Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
			break;
		case Draw2.ChangeKind.OtherQualifyNote:
			Helpers.Settings.SetNumber(tableName, "OtherQualif", (double)value);
			showTeam = true;
			break;
		case Draw2.ChangeKind.TravelPlan:
		{
			Draw2.MenuArgs[0] = (float)entry.Mode;
			Helpers.Settings.SetNumber(tableName, "TravelBasePrice", (double)value);
			Helpers.Settings.SetNumber(tableName, "TravelToTrn", (double)value2);
			CoachRoster.CoachTournament coach = this.GetCoachSlot(entry);
			// A negative Cash resets PlaneClass and HotelStar to 1. Cash of exactly 0 keeps those
			// choices but publishes HaveCash as false.
			if (coach.Cash < 0)
			{
				coach.PlaneClass = coach.HotelStar = 1;
			}
			Helpers.Settings.SetUnsigned(tableName, "PlaneClass", (ulong)coach.PlaneClass);
			Helpers.Settings.SetUnsigned(tableName, "HotelStar", (ulong)coach.HotelStar);
			Helpers.Settings.SetBool(tableName, "HaveCash", coach.Cash > 0f);
			Helpers.Settings.SetBool(tableName, "GoWithCoach", coach.OptionA);
			Helpers.Settings.SetNumber(tableName, "Cash", (double)coach.Cash);
			showTeam = true;
			break;
		}
		case Draw2.ChangeKind.TrainingReport:
		{
			CoachRoster.CoachTournament coach = this.GetCoachSlot(entry);
			this.LoadTour("WorldTour", true, -1);
			Draw2.MenuArgs[0] = (float)entry.Mode;
			Draw2.MenuArgs[1] = value;
			Draw2.MenuArgs[2] = value2;
			// The efficiencies are published as floored whole percentages, so a factor of 0.876
			// gives 87.
			Helpers.Settings.SetNumber(tableName, "TrainEfficiency", (double)Mathf.Floor(100f * coach.GetEnergyFactor()));
			Helpers.Settings.SetNumber(tableName, "PlayEfficiency", (double)Mathf.Floor(100f * coach.GetInjuryEfficiency()));
			Helpers.Settings.SetNumber(tableName, "NbFullRecoveringDay", (double)this.GetInjuryDays(entry.TourNum, false, true));
			// Only value 3 adds the event name.
			if (value == 3f)
			{
				Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			}
			break;
		}
		case Draw2.ChangeKind.InjuryReport:
			showTeam = true;
			Helpers.Settings.SetNumber(tableName, "InjuryNum", (double)value);
			Helpers.Settings.SetNumber(tableName, "InjuryGravity", (double)value2);
			break;
		case Draw2.ChangeKind.TrnWildcard:
			showTeam = true;
			// With a bank, value goes to MenuArgs[0]. Without one, value is a Banks index used for
			// the name, and MenuArgs[0] is 0.
			if (bank != -1)
			{
				Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
				Draw2.MenuArgs[0] = value;
			}
			else
			{
				Helpers.Settings.SetString(tableName, "TrnName", this.Banks[(int)value].Name);
				Draw2.MenuArgs[0] = 0f;
			}
			Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
			break;
		case Draw2.ChangeKind.RoundStart:
		case Draw2.ChangeKind.RoundEnd:
			showTeam = true;
			Draw2.MenuArgs[0] = (float)entry.Mode;
			break;
		case Draw2.ChangeKind.StageSetup:
			Draw2.MenuArgs[0] = 0f;
			// Entrant is stored one higher, so -1 becomes 0. Compet goes to the "WT_Static" table
			// rather than WT_Intern.
			Draw2.MenuArgs[1] = (float)(entrant + 1);
			Draw2.MenuArgs[2] = value;
			Draw2.MenuArgs[3] = value2;
			Helpers.Settings.SetNumber("WT_Static", "Compet", (double)compet);
			break;
		case Draw2.ChangeKind.SetTimer:
			Draw2.MenuArgs[0] = value;
			break;
		case Draw2.ChangeKind.ForcedEntry:
			this.LoadTour("WorldTour", true, -1);
			Draw2.MenuArgs[0] = (float)(entry.Mode + 1);
			showTeam = true;
			Helpers.Settings.SetString(tableName, "TrnName", tournament.Name);
			Helpers.Settings.SetNumber(tableName, "Forced", (double)value);
			break;
		case Draw2.ChangeKind.PerformanceReport:
			showTeam = true;
			Helpers.Settings.SetNumber(tableName, "Performance", (double)value);
			Helpers.Settings.SetNumber(tableName, "Compet", (double)compet);
			// Values strictly between 0 and 7 are truncated and index TopRanks, so 2.5 reads
			// TopRanks[2]. Any other value gives TopNum -1.
			if (value > 0f && value < 7f)
			{
				Helpers.Settings.SetUnsigned(tableName, "TopNum", (ulong)Draw2.TopRanks[(int)value]);
			}
			else
			{
				Helpers.Settings.SetNumber(tableName, "TopNum", -1.0);
			}
			// Clearing the partner forces the single name even for compet 1.
			partner = -1;
			break;
		case Draw2.ChangeKind.YearReport:
			showTeam = true;
			Helpers.Settings.SetNumber(tableName, "NbYear", (double)value);
			break;
		case Draw2.ChangeKind.GoalCheck:
		{
			CoachRoster roster = this.Coaches[this.CurrentTour];
			CoachRoster.CoachTournament coach = this.GetCoachSlot(entry);
			Draw2.MenuArgs[0] = (float)(entry.Mode + 1);
			Draw2.MenuArgs[1] = value;
			Draw2.MenuArgs[2] = (float)entry.Fatigue;
			// The goal is evaluated only when value is 0 or 2 and Fatigue is 0 or 2. Otherwise
			// GoalDone keeps its earlier state.
			if ((value == 0f || value == 2f) && (entry.Fatigue == 2 || entry.Fatigue == 0))
			{
				// The goal is met when PrevRank is at or below GoalRank: with goal 10, rank 8
				// succeeds and rank 11 does not.
				int rank = (int)entry.Compet[(int)coach.GoalCompet].Rank[(int)coach.GoalTour][0].PrevRank;
				int goalRank = (int)coach.GoalRank;
				if (rank <= goalRank)
				{
					coach.GoalDone = true;
				}
				// For a compet 1 goal with a partner, it also succeeds when the own rank is
				// exactly one above the goal number and the partner's equals it, for example goal
				// 10, own 11, partner 10.
				if (coach.GoalCompet == 1 && partner != -1)
				{
					int ownRank = (int)entry.Compet[(int)coach.GoalCompet].Rank[(int)coach.GoalTour][0].PrevRank;
					int ownGoalRank = (int)coach.GoalRank;
					rank = (int)this.GetEntrant(partner).Compet[1].Rank[(int)coach.GoalTour][0].PrevRank;
					goalRank = (int)coach.GoalRank;
					if (ownRank == ownGoalRank + 1 && rank == goalRank)
					{
						coach.GoalDone = true;
					}
				}
			}
			// A GoalDone already true from earlier also counts here. A miss bumps ReserveRank and
			// sends a notice, unless value is 1.
			if (coach.GoalDone)
			{
				roster.GoalsReached += 1;
				this.RewardGoal(entry, -1f, -1f);
				this.SendGoalNotice(entrant, GoalEvent.Reached);
			}
			else if (value != 1f)
			{
				roster.ReserveRank += 1;
				this.SendGoalNotice(entrant, GoalEvent.Missed);
			}
			this.LoadTour("WorldTour", true, -1);
			break;
		}
		case Draw2.ChangeKind.ResultMark:
			Draw2.MenuArgs[0] = (float)(entry.Mode + 1);
			this.LoadTour("WorldTour", true, -1);
			break;
		case Draw2.ChangeKind.PendingStart:
			Draw2.MenuArgs[0] = 1f;
			showTeam = true;
			break;
		case Draw2.ChangeKind.PendingWait:
			Draw2.MenuArgs[0] = 1f;
			Draw2.MenuArgs[1] = value;
			break;
		case Draw2.ChangeKind.PendingResult:
			Draw2.MenuArgs[0] = value;
			break;
		case Draw2.ChangeKind.TrialSave:
			showTeam = true;
			Draw2.MenuArgs[0] = value;
			// TrialSave toggles. An active state is cleared and slot -1 is published; otherwise a
			// trial save is written.
			if (this.MenuStateHolder.IsActive)
			{
				this.MenuStateHolder.IsActive = false;
				Helpers.Settings.SetNumber(tableName, "TrialSaveSlot", -1.0);
			}
			else
			{
				int slot;
				// The search runs downward from slot 21 for the highest slot with no existing Tour
				// file, under the "WTA" profile path when m_WTA is set. If Tour21 and Tour20 exist
				// but Tour19 does not, slot 19 is chosen.
				for (slot = 21; slot >= 0; slot--)
				{
					string slotName = string.Format("Tour{0:00}.sav", slot);
					string fileName = CGameSys.BuildProfilePath(slotName, (!this.m_WTA) ? null : "WTA");
					if (!DataFile.FileExists(fileName, true))
					{
						break;
					}
				}
				// If all 22 files exist, slot 21 is reused.
				if (slot < 0)
				{
					slot = 21;
				}
				string saveName = string.Format("Tour{0:00}.sav", slot);
				CGame.WorldTour.SaveAs(saveName, Draw2.SaveSlot.Trial);
				// The slot is shown as the character 65 + slot, so slot 0 is "A" and slot 21 is
				// "V".
				Helpers.Settings.SetString(tableName, "TrialSaveSlot", ((char)(65 + slot)).ToString());
			}
			break;
		case Draw2.ChangeKind.SaveSnapshot:
		{
			TournamentEntry snapshotEntry = this.GetEntrantAt(entrant, -1);
			// The suffix character is 49 + Mode, so mode 0 yields "_p1".
			string saveFileName = this.TourName + "_p" + (char)(49 + snapshotEntry.Mode);
			this.ExportEntrant(snapshotEntry, CGameSys.BuildProfilePath(saveFileName, null), true);
			Draw2.MenuArgs[0] = (float)(snapshotEntry.Mode + 1);
			showTeam = true;
			break;
		}
		case Draw2.ChangeKind.TimeSet:
			Draw2.MenuArgs[0] = value;
			Draw2.MenuArgs[1] = value2;
			// The team name is shown only when a real entrant was given.
			showTeam = (entrant != -1);
			break;
		case Draw2.ChangeKind.StageFlag:
			Draw2.MenuArgs[3] = value;
			break;
		}
		if (showTeam)
		{
			// The name is "Short / PartnerShort" only for compet 1 with a partner; otherwise it is
			// the full name. Cases that zeroed compet or cleared partner rely on this.
			string teamName = (compet == 1 && partner != -1) ? (player.ShortName + " / " + this.GetPlayer(partner).ShortName) : player.Name;
			Helpers.Settings.SetString(tableName, "TeamName", teamName);
		}
		// Opening while a menu runs, or before the save check, trips the assert. The call is then
		// downgraded to dontWait with a warning instead of blocking.
		global::Assert.IsTrue(!global::MenuSystem.IsRunning && (CGame.SaveCheckDone || dontWait), string.Empty);
		if (global::MenuSystem.IsRunning || (!CGame.SaveCheckDone && !dontWait))
		{
			global::UnityEngine.Debug.LogWarningFormat("Warning: wrong call of WaitForMenu with {0} ; setting 'DontWait'", new object[]
			{
				kind
			});
			dontWait = true;
		}
		// MenuPaths is indexed by the final kind, so the kind rewrites above choose the menu.
		Menu menu = Draw2.FindMenu(Draw2.MenuPaths[(int)kind]);
		if (menu != null)
		{
			// MenuArgs is handed to the menu's FallbackScales before any waiting, so every value
			// written above must be in place by now.
			global::ArrayFactory.bxm<float>(menu.FallbackScales, Draw2.MenuArgs, 0);
			if (dontWait)
			{
				return;
			}
			// The loop waits on the worker until the menu has neither a Previous nor a Next link.
			// If WaitForWorker returns false, the call aborts and skips the post-close switch and
			// PendingFlag.
			do
			{
				if (!CGameTe.WaitForWorker("WaitForMenu " + menu, true))
				{
					return;
				}
			}
			while (menu.Previous != null || menu.Next != null);
		}
		else
		{
			// A missing menu is only logged, and the post-close switch still runs.
			global::UnityEngine.Debug.LogFormat("Warning: WaitForMenu() => can't find menu '{0}'\n", new object[]
			{
				Draw2.MenuPaths[(int)kind]
			});
		}
		// This runs after the menu closes, or at once with dontWait. Every branch sets
		// PendingFlag, and TournamentResult also plays the win music.
		switch (kind)
		{
		default:
			CGame.PendingFlag = true;
			return;
		case Draw2.ChangeKind.TournamentResult:
			CGameSys.PlayMusic(MusicId.Win, false);
			CGame.PendingFlag = true;
			return;
		case Draw2.ChangeKind.CompetitionStart:
			CGame.PendingFlag = true;
			return;
		case Draw2.ChangeKind.TravelPlan:
		{
			CoachRoster.CoachTournament coach = this.GetCoachSlot(entry);
			CoachRoster roster = this.Coaches[this.CurrentTour];
			// The player's travel choices are read back from WT_Intern, with the current values as
			// defaults.
			coach.PlaneClass = (byte)Helpers.Settings.GetInt("WT_Intern", "PlaneClass", (int)coach.PlaneClass, true);
			coach.HotelStar = (byte)Helpers.Settings.GetInt("WT_Intern", "HotelStar", (int)coach.HotelStar, true);
			coach.OptionA = Helpers.Settings.GetBool("WT_Intern", "GoWithCoach", coach.OptionA);
			coach.OptionB = true;
			// Travelling with the coach stores GroupKey in ProgressState. The assert expects
			// ProgressState to be unset (-2) or already equal to GroupKey.
			if (coach.OptionA)
			{
				global::Assert.IsTrue(roster.ProgressState == -2 || roster.ProgressState == coach.GroupKey, string.Empty);
				roster.ProgressState = coach.GroupKey;
			}
			CGame.PendingFlag = true;
			return;
		}
		case Draw2.ChangeKind.TrialSave:
			CGame.PendingFlag = true;
			return;
		}
	}

	/// <summary>
	/// A found menu is stored in CGameSys.m_BufferedMenu. A null result leaves the previous
	/// buffered menu in place.
	/// </summary>
	internal static Menu FindMenu(string menuName)
	{
		Menu menu = global::MenuSystem.FindMenu(menuName);
		if (menu != null)
		{
			CGameSys.m_BufferedMenu = menu;
		}
		return menu;
	}

	/// <summary>
	/// Moves the action's selection to the entry whose Notes comes next in case-insensitive order:
	/// forward for positive direction, backward for negative. The parameter holds either an index
	/// or a Title, and the result is written back in the same form.
	/// </summary>
	internal void SelectByName(MenuItem context, ref int index, int direction, ref bool handled, ref int resetState)
	{
		MenuItem.ActionEntry entry = context.Actions[index];
		int current = Mathf.Clamp((int)entry.Parameters.GetDouble(-1), 0, CGame.WorldTour.EntryCount - 1);
		bool byTitle = false;
		int found = -1;
		// With an axis override and flag bit 65536 set, the entry is picked in proportion to the
		// axis: 0.5 with 40 entries gives 20, clamped to the last entry. The Title is stored and
		// the method returns.
		if (global::MenuSystem.AxisOverride != -1f && ((int)context.Flags & 65536) != 0)
		{
			found = Mathf.Min((int)(global::MenuSystem.AxisOverride * (float)this.EntryCount), this.EntryCount - 1);
			if (global::MenuSystem.AxisFrame != 0)
			{
				resetState = 0;
			}
			global::MenuSystem.AxisFrame = 1;
			entry.Parameters.SetString(this.Countries[found].Title, -1, false);
			return;
		}
		// An index of 0 may stand for a title. Non-null text other than "0" is looked up by name,
		// and the result is later stored as a title.
		if (current == 0)
		{
			string text = entry.Parameters.GetString(-1);
			if (text != null && text != "0")
			{
				byTitle = true;
				current = this.FindIndex(text, Draw2.SortOrder.ByName);
			}
		}
		string reference = this.Countries[current].Notes;
		int i = 0;
		// The search first takes any Notes strictly beyond the reference in the given direction,
		// then swaps in any closer one still beyond it. Entries equal to the reference are never
		// chosen.
		while (i < this.EntryCount)
		{
			if (found == -1)
			{
				if (string.Compare(this.Countries[i].Notes, reference, true) * direction > 0)
				{
					found = i;
				}
			}
			else if (string.Compare(this.Countries[i].Notes, this.Countries[found].Notes, true) * direction < 0 && string.Compare(this.Countries[i].Notes, reference, true) * direction > 0)
			{
				found = i;
			}
			i++;
		}
		// If nothing lies beyond and flag 256 is set, the selection wraps to the extreme entry.
		// For a positive direction, that is the entry whose Notes sorts first.
		if (found == -1 && ((int)context.Flags & 256) != 0)
		{
			found = 0;
			for (int j = 1; j < this.EntryCount; j++)
			{
				if (string.Compare(this.Countries[j].Notes, this.Countries[found].Notes, true) * direction < 0)
				{
					found = j;
				}
			}
		}
		// If no entry is found, the parameter is left unchanged.
		if (found != -1)
		{
			if (byTitle)
			{
				entry.Parameters.SetString(this.Countries[found].Title, -1, false);
				return;
			}
			entry.Parameters.SetDouble((double)found, -1);
		}
	}

	/// <summary>
	/// Returns Leader when the player's country has a team in both Stages[1] and Stages[0], Primary
	/// for Stages[1] only, Secondary for Stages[0] only, and NoLeague otherwise. A loop ending at
	/// SetCount means the country was not found.
	/// </summary>
	internal Draw2.LeagueStatus GetLeagueStatus(int playerIndex)
	{
		int country = this.GetPlayer(playerIndex).Country;
		int primary;
		for (primary = 0; primary < this.Stages[1].SetCount; primary++)
		{
			if (this.Stages[1].Team[primary].Country == country)
			{
				break;
			}
		}
		int secondary;
		for (secondary = 0; secondary < this.Stages[0].SetCount; secondary++)
		{
			if (this.Stages[0].Team[secondary].Country == country)
			{
				break;
			}
		}
		if (primary < this.Stages[1].SetCount)
		{
			if (secondary < this.Stages[0].SetCount)
			{
				return Draw2.LeagueStatus.Leader;
			}
			return Draw2.LeagueStatus.Primary;
		}
		if (secondary < this.Stages[0].SetCount)
		{
			return Draw2.LeagueStatus.Secondary;
		}
		return Draw2.LeagueStatus.NoLeague;
	}

	internal int BuildQualifiedList(int week, bool nextWeek, int entrant, TourType tourType, int year = 0, int filter = -1, int filter2 = -1)
	{
		// When year is 0, it is derived from the calendar. Weeks above 52, or below the current
		// week, fall in the next year, and week is folded into 1..52: week 55 becomes year + 1,
		// week 3.
		if (year == 0)
		{
			year = this.Calendar.WeekOffset + this.Calendar.StartYear;
			if (week > 52)
			{
				year++;
			}
			else if (week < this.Calendar.Week)
			{
				year++;
			}
			week = (week - 1) % 52 + 1;
		}
		// nextWeek takes the following week, wrapping 52 to 1.
		int targetWeek = (!nextWeek) ? week : (week % 52 + 1);
		int count = this.CollectEvents(this.SelectedIds2, year, 2, targetWeek, -1, tourType, filter, filter2);
		if (nextWeek && entrant >= 0)
		{
			global::Assert.IsTrue(entrant != -1, string.Empty);
			TournamentEntry entry = this.GetEntrantAt(entrant, -1);
			TournamentEntry partnerEntry = this.GetEntrant(entry.Partner[0]);
			for (int i = 0; i < count; i++)
			{
				Draw2.Tournament tournament = this.SelectEvent(this.SelectedIds2[i]);
				Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
				bool canEnter = false;
				// Both compets are checked, but compet 1 only when there is a partner. bestPos
				// takes the lower Pos of the entrant and the partner.
				for (int j = 0; j < 2; j++)
				{
					int bestPos = (int)entry.Compet[j].Rank[(int)category.Tour][0].Pos;
					if (j == 1)
					{
						if (entry.Partner[0] == -1)
						{
							break;
						}
						// Compet 1 stops when the partner is not seeded in this event and still
						// has a live compet, meaning Form is not -1 and LostRound is -1.
						if (partnerEntry.Seed != this.SelectedIds2[i] && ((partnerEntry.Compet[0].Form != -1 && partnerEntry.Compet[0].LostRound == -1) || (partnerEntry.Compet[1].Form != -1 && partnerEntry.Compet[1].LostRound == -1)))
						{
							break;
						}
						if ((int)partnerEntry.Compet[j].Rank[(int)category.Tour][0].Pos < bestPos)
						{
							bestPos = (int)partnerEntry.Compet[j].Rank[(int)category.Tour][0].Pos;
						}
					}
					// The event's qualifying bracket is located. An empty bracket (Index -1)
					// allows entry. Otherwise bestPos must exceed the occupant's Pos and NbRound
					// must be at most 6 - DayOfWeek, so DayOfWeek 2 allows 4 rounds.
					if (tournament.Draw[j] != Draw2.DrawKind.None && this.Categories[(int)tournament.Category].Qualif[j].Draw != Draw2.DrawKind.None)
					{
						for (int k = 0; k < 45; k++)
						{
							Draw2.Bracket bracket = this.QualifyingBrackets[k][j];
							if (bracket.BnkNum == this.SelectedIds2[i])
							{
								if (bracket.Index == -1)
								{
									canEnter = true;
								}
								else
								{
									int lastPos = (int)this.GetEntrant(bracket.Index).Compet[j].Rank[(int)category.Tour][0].Pos;
									if (bestPos > lastPos && category.Qualif[j].NbRound <= 7 - (this.Calendar.DayOfWeek + 1))
									{
										canEnter = true;
									}
								}
								break;
							}
						}
					}
				}
				// A failed event is removed by shifting the rest left and writing -1 into the
				// freed last slot. i is stepped back so the shifted id is checked: [5,8,9] minus 8
				// gives [5,9,-1] with count 2.
				if (!canEnter)
				{
					Array.Copy(this.SelectedIds2, i + 1, this.SelectedIds2, i, count - (i + 1));
					this.SelectedIds2[count - 1] = -1;
					count--;
					i--;
				}
			}
		}
		// The entrant is mapped through GetTournamentNumber, and a negative result sets NoLeague.
		if (entrant >= 0)
		{
			entrant = this.GetTournamentNumber(entrant, -1);
		}
		if (entrant >= 0)
		{
			this.LeagueState = this.GetLeagueStatus(entrant);
		}
		else
		{
			this.LeagueState = Draw2.LeagueStatus.NoLeague;
		}
		return count;
	}

	/// <summary>
	/// Level is clamped to -1..EntrantCount-1. A slot outside 0..44 writes BnkNum -1; otherwise the
	/// table is filled from SelectedIds2, which BuildQualifiedList must already have filled.
	/// </summary>
	internal void ApplyBankSlot(MenuItem.ActionEntry entry)
	{
		int slot = entry.Parameters.GetInt(0);
		int level = Mathf.Clamp(entry.Parameters.GetInt(1), -1, this.EntrantCount - 1);
		string tableName = entry.Parameters.GetString(2);
		if (slot < 0 || slot >= 45)
		{
			Helpers.Settings.SetNumber(tableName, "BnkNum", -1.0);
			return;
		}
		this.FillEventTable(this.SelectedIds2[slot], level, tableName, false);
	}

	/// <summary>
	/// ListQualifyingDraws runs before PlannedSlots is read. Slot 0 is flagged FirstOfWeek.
	/// </summary>
	internal void ApplyPlannedSlot(MenuItem.ActionEntry entry)
	{
		int slot = entry.Parameters.GetInt(0);
		this.ListQualifyingDraws();
		string tableName = entry.Parameters.GetString(2);
		IniFile.IniSection section = Helpers.Settings.GetSection(tableName, true, false);
		section.SetBool("FirstOfWeek", slot == 0, Helpers.Settings);
		// The unsigned cast also rejects negative slots. An empty planned slot writes BnkNum -1.
		if ((uint)slot >= 45u || this.PlannedSlots[slot] == -1)
		{
			section.SetNumber("BnkNum", -1.0, Helpers.Settings);
			return;
		}
		slot = this.PlannedSlots[slot];
		// Planned values of 45 or more address Brackets[value - 45][1], and lower values address
		// Brackets[value][0], so 47 reads Brackets[2][1].
		Draw2.Bracket bracket = (slot >= 45) ? this.Brackets[slot - 45][1] : this.Brackets[slot][0];
		Draw2.Tournament tournament = this.SelectEvent(bracket.BnkNum);
		this.FillEventTable(bracket.BnkNum, -1, tableName, false);
		section.SetBool("SinglePlanned", !tournament.Skipped[0], Helpers.Settings);
		section.SetBool("DoublePlanned", !tournament.Skipped[1], Helpers.Settings);
	}

	/// <summary>
	/// Returns true only when the event has a draw and a qualifying draw for compet, its qualifying
	/// bracket is occupied, and the lower Pos of entrant and partner, taken from
	/// Results[compet][1], exceeds the occupant's rank Pos. A missing bracket gives false.
	/// </summary>
	internal bool HasWinningPlacement(int eventIndex, int entrant, int compet)
	{
		Draw2.Tournament tournament = this.SelectEvent(eventIndex);
		Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
		TournamentEntry entry = this.GetEntrant(entrant);
		Player player = this.GetPlayer(entrant);
		int bestPos = (int)player.Results[compet][1].Pos[(int)category.Tour][0];
		if (compet == 1 && entry.Partner[0] != -1)
		{
			Player partner = this.GetPlayer(entry.Partner[0]);
			bestPos = Mathf.Min(bestPos, (int)partner.Results[compet][1].Pos[(int)category.Tour][0]);
		}
		if (tournament.Draw[compet] != Draw2.DrawKind.None && this.Categories[(int)tournament.Category].Qualif[compet].Draw != Draw2.DrawKind.None)
		{
			for (int i = 0; i < 45; i++)
			{
				Draw2.Bracket bracket = this.QualifyingBrackets[i][compet];
				if (bracket.BnkNum == eventIndex)
				{
					if (bracket.Index != -1)
					{
						int lastPos = (int)this.GetEntrant(bracket.Index).Compet[compet].Rank[(int)category.Tour][0].Pos;
						if (bestPos > lastPos)
						{
							return true;
						}
					}
					break;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Bit i of the mask registers compet i, so mask 3 registers both compets. The event is passed
	/// to RegisterEntry as -(eventIndex + 1), so event 0 is sent as -1.
	/// </summary>
	internal void ApplyPlannedRace(MenuItem.ActionEntry entry)
	{
		int entrantIndex = Mathf.Clamp(entry.Parameters.GetInt(0), 0, this.EntrantCount - 1);
		int competMask = entry.Parameters.GetInt(1);
		int eventIndex = entry.Parameters.GetInt(2);
		TournamentEntry tournamentEntry = this.GetEntrantAt(entrantIndex, -1);
		for (int i = 0; i < 2; i++)
		{
			if ((competMask & 1 << i) != 0)
			{
				this.RegisterEntry(entrantIndex, i, -1, -(eventIndex + 1), 0, TourType.All, -1, -1);
				Draw2.Tournament tournament = this.SelectEvent(eventIndex);
				// An event in the current week places the competitors at once, using
				// HasWinningPlacement to choose placement.
				if (tournament.Week == this.Calendar.Week)
				{
					bool winning = this.HasWinningPlacement(eventIndex, tournamentEntry.TourNum, i);
					this.PlaceCompetitors(tournamentEntry.TourNum, eventIndex, false, true, i, winning, false);
				}
			}
		}
	}
}
