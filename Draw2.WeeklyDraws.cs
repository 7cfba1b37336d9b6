internal partial class Draw2
{
	/// <summary>
	/// Runs one weekly step of the draw system for both disciplines and always returns true. The
	/// phases run in a fixed order: reset the weekly tables, tidy each selected entrant, move
	/// staged brackets into live slots, stage the events of the next two weeks, enter human and CPU
	/// players, top up short draws from the bottom of the ranking, fill the draws, then update
	/// coaches, rest the free players and call FinishWeek. Each phase reads the Assignments and
	/// EntryCounts written by the phases before it.
	/// </summary>
	internal bool ProcessWeek(int week)
	{
		bool qualifExpected = true;
		// The weeks wrap from 52 back to 1. For week 51 this gives nextWeek 52 and weekAfter 1;
		// for week 52 it gives nextWeek 1 and weekAfter 2.
		int nextWeek = ((week != 52) ? (week + 1) : 1);
		int weekAfter = ((nextWeek != 52) ? (nextWeek + 1) : 1);
		// Bracket display stays off unless the "View" setting is on. With it off, viewRank stays
		// at Off and the display test further down never passes unless TypeRank can fall at or
		// below Off.
		Draw2.RankLimit viewRank = Draw2.RankLimit.Off;
		TourType viewTour = TourType.Any;
		bool viewQualif = Helpers.Settings.GetBool("CpuMatch", "ViewQualif", false);
		int viewCompet = Helpers.Settings.GetInt("CpuMatch", "ViewCompet", 2, true);
		if (Helpers.Settings.GetBool("CpuMatch", "View", false))
		{
			viewRank = (Draw2.RankLimit)((sbyte)Helpers.Settings.GetInt("CpuMatch", "ViewTypeRank", 0, true));
			// A stored rank filter of 10 or more is treated as Off.
			if ((sbyte)viewRank >= 10)
			{
				viewRank = Draw2.RankLimit.Off;
			}
			// The tour filter is clamped to the range -1..1 before it is cast, so an out-of-range
			// setting can never produce an undefined TourType.
			viewTour = (TourType)((sbyte)UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt("CpuMatch", "ViewTour", 0, true), -1, 1));
		}
		// Every player becomes unassigned (-1) in both disciplines. All of the entry loops below
		// test for -1 to decide whether a player is still available this week.
		ArrayFactory.Fill<int>(this.Assignments[0], -1, -1);
		ArrayFactory.Fill<int>(this.Assignments[1], -1, -1);
		// EntryCounts is indexed [discipline, column, slot]. Column 0 counts the players placed in
		// live brackets and column 1 counts direct entries in staged brackets. Every cell that is
		// read later is written first.
		ArrayFactory.Fill<int>(this.EntryCounts, -1);
		// Refusal counters restart at zero, so IsRefused only sees refusals made during this
		// week's entry process.
		ArrayFactory.Clear<int>(this.RefusalCounts);
		// The calendar is paused only for weeks 50 and 51. While it is paused, entrants marked
		// LastYear are kept out of every entry loop.
		this.Calendar.IsPaused = this.Calendar.Week < 52 && this.Calendar.Week >= 50;
		for (int i = 0; i < this.MatchCount; i++)
		{
			int entrantId = this.SelectedIds[i];
			Assert.Check(entrantId != -1, string.Empty);
			TournamentEntry entrant = this.GetEntrant(entrantId);
			// When the entrant does not keep its partner, the planned partner in slot 1 becomes
			// the current partner in slot 0. The assertion expects that partner to point back
			// through its own slot 1 and to be active. An inactive partner clears both slots.
			if (!this.KeepsPartner(entrant))
			{
				entrant.Partner[0] = entrant.Partner[1];
				int partnerId = (int)entrant.Partner[0];
				entrant.Compet[0].DisplayFlag = false;
				Assert.Check(partnerId == -1 || (this.GetEntrant(partnerId).Partner[1] == entrantId && this.GetEntrant(partnerId).Active), string.Empty);
				if (partnerId != -1 && !this.GetEntrant(partnerId).Active)
				{
					entrant.Partner[0] = entrant.Partner[1] = -1;
				}
			}
			// Training hours are logged as an event only for entrants that are not engaged in a
			// draw.
			if ((int)entrant.NbTrainingHour != 0 && !this.IsEngaged(entrant, false))
			{
				this.AddEvent(entrantId, Draw2.EventKind.Training, (int)entrant.NbTrainingHour);
			}
			// For human entrants the coach's weekly flags are cleared. A discipline with no Form,
			// meaning no bracket slot, cannot stay marked as qualified.
			if (entrant.Human)
			{
				CoachRoster.CoachTournament coach = this.GetCoachSlot(entrant);
				coach.PartnerChanged = false;
				coach.IsLive = false;
				for (int c = 0; c < 2; c++)
				{
					if (entrant.Compet[c].Form == -1)
					{
						Assert.Check(!entrant.Compet[c].Qualified, string.Empty);
						entrant.Compet[c].Qualified = false;
					}
				}
			}
			else if (entrant.Seed == -1 && entrant.Stage != -1 && entrant.Rating != 0f)
			{
				// An unseeded CPU entrant with a stage and a nonzero rating moves one stage in the
				// direction of the rating's sign, clamped to 37..41, and its rating is then
				// consumed. For example, stage 41 with rating 0.3 becomes 42 and is clamped back
				// to 41.
				entrant.Stage += (sbyte)((entrant.Rating < 0f) ? (-1) : 1);
				entrant.Stage = (sbyte)UnityEngine.Mathf.Clamp((int)entrant.Stage, 37, 41);
				entrant.Rating = 0f;
			}
		}
		// Everything up to the start of the entry loops runs once per discipline. Discipline 1
		// works on linked pairs through Partner, while discipline 0 works on single entrants.
		for (int disc = 0; disc < 2; disc++)
		{
			for (int b = 0; b < Draw2.BracketCount; b++)
			{
				Draw2.Bracket bracket = this.Brackets[b][disc];
				if (bracket.BnkNum != -1)
				{
					Draw2.Tournament tournament = this.SelectEvent((int)bracket.BnkNum);
					Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
					// A live bracket at Round 0 is released, unless it is a qualifying bracket of
					// a category other than Winner2. A released slot can then take a staged
					// bracket below.
					if (bracket.Round == 0 && (!bracket.Qualif || category.Kind == Draw2.CategoryKind.Winner2))
					{
						bracket.BnkNum = -1;
					}
				}
			}
			// Each staged bracket from last week is now copied into a live slot. That slot is
			// either a free one or the slot its qualifying bracket already occupies, which
			// SetIndex points to.
			for (int slot = 0; slot < Draw2.BracketCount; slot++)
			{
				Draw2.Bracket source = this.QualifyingBrackets[slot][disc];
				if (source.BnkNum == -1)
				{
					continue;
				}
				int target = -1;
				// The lowest index that is free or equal to SetIndex wins. For example, with
				// SetIndex 3 and slot 1 free, the target becomes 1, and the qualifying bracket in
				// slot 3 is read and then released below.
				for (int k = 0; k < Draw2.BracketCount; k++)
				{
					if (this.Brackets[k][disc].BnkNum == -1 || k == (int)source.SetIndex)
					{
						target = k;
						break;
					}
				}
				Assert.Check(target != -1, string.Empty);
				Draw2.Bracket bracket = this.Brackets[target][disc];
				Draw2.Tournament tournament = this.SelectEvent((int)source.BnkNum);
				Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
				bracket.BnkNum = source.BnkNum;
				// A main draw that is not a qualifying bracket records its live slot in the
				// tournament and drops the link to a qualifying slot.
				if (!source.Qualif)
				{
					tournament.BracketSlots[disc][0] = (short)target;
					tournament.BracketSlots[disc][1] = -1;
				}
				// A qualifying bracket starts empty. A main draw brings its direct entries along.
				// For example, with DirectCount 24, both copied and the column-0 count start at
				// 24, and the qualifiers are appended after them.
				int copied = source.Qualif ? (this.EntryCounts[disc, 0, target] = 0) : (this.EntryCounts[disc, 0, target] = (int)tournament.DirectCount[disc]);
				// Reusing a slot other than the linked one means its old matches belong to another
				// bracket, so they are reset. When target equals SetIndex, the slot still holds
				// the qualifying results that are read next, so nothing is reset.
				if ((int)source.SetIndex != target)
				{
					foreach (Draw2.Match2 match in bracket.Match)
					{
						match.Reset();
					}
				}
				if ((int)source.SetIndex != -1)
				{
					Draw2.Bracket qualifBracket = this.Brackets[(int)source.SetIndex][disc];
					Assert.Check((int)source.SetIndex >= slot, string.Empty);
					Assert.Check(qualifBracket.Qualif == qualifExpected, string.Empty);
					Assert.Check(!source.Qualif, string.Empty);
					Assert.Check(qualifBracket.BnkNum == source.BnkNum, string.Empty);
					// When GetQualifierCount returns -1, every match of the qualifying bracket
					// yields one qualifier.
					int qualifiers = this.GetQualifierCount(tournament, disc);
					if (qualifiers == -1)
					{
						qualifiers = (int)qualifBracket.NbMatch;
					}
					for (int k = 0; k < qualifiers; k++)
					{
						// The position that is read is offset by the qualifying bracket's
						// Standings entry at the category's qualifying round count. For example, a
						// Standings value of 8 makes qualifier k come from position 16 + k.
						int player = k + (int)qualifBracket.Standings[(int)category.Qualif[disc].NbRound] * 2;
						player = qualifBracket.GetPlayer(player);
						// Qualifiers are placed right after the direct entries. With 24 direct
						// entries and 4 qualifiers they fill positions 24..27, and the count
						// becomes 28.
						bracket.SetPlayer(k + this.EntryCounts[disc, 0, target], player);
						if (player >= 0)
						{
							this.GetEntrant(player).Compet[disc].Qualified = true;
						}
					}
					this.EntryCounts[disc, 0, target] += qualifiers;
					// When the main draw overwrites its own qualifying bracket in place, every
					// match beyond the filled positions is reset. For example, a count of 27
					// resets matches 14..127, empties position 27 and clears the winner of match
					// 13.
					if ((int)source.SetIndex == target)
					{
						int count = this.EntryCounts[disc, 0, target];
						for (int m = count + 1 >> 1; m < 128; m++)
						{
							bracket.Match[m].Reset();
						}
						if ((count & 1) != 0)
						{
							bracket.SetPlayer(count, -1);
							bracket.Match[count >> 1].Winner = -1;
						}
					}
					else
					{
						// The qualifying bracket's slot is released because its players now live
						// in the main draw.
						qualifBracket.BnkNum = -1;
					}
				}
				// Whole match pairs are copied first, and then an odd last entry is copied on its
				// own. For example, copied 25 copies matches 0..11, which hold 24 players, and
				// then position 24.
				for (int m = 0; m < copied >> 1; m++)
				{
					bracket.Match[m].CopyFrom(source.Match[m]);
				}
				if ((copied & 1) != 0)
				{
					bracket.SetPlayer(copied - 1, source.GetPlayer(copied - 1));
				}
				// An odd total leaves the next position empty, so the last placed player has no
				// leftover opponent.
				if ((this.EntryCounts[disc, 0, target] & 1) != 0)
				{
					bracket.SetPlayer(this.EntryCounts[disc, 0, target], -1);
				}
				// Partner and group data are cleared, while the qualifying flag, Index and Phase
				// carry over from the staged bracket.
				ArrayFactory.Fill<short>(bracket.Partner, (short)(-1), -1);
				bracket.Qualif = source.Qualif;
				bracket.Group2 = -1;
				bracket.Index = source.Index;
				bracket.Phase = source.Phase;
				// A Winner2 category rebuilds its bracket through BuildWinnerBracket instead of
				// copying the staged structure. In discipline 1 the teams are then paired by
				// staging slot.
				if (category.Kind == Draw2.CategoryKind.Winner2)
				{
					this.BuildWinnerBracket(target, disc);
					if (disc == 1 && bracket.BnkNum != -1)
					{
						this.PairTeams(slot);
					}
				}
				else
				{
					// The other categories copy the staged round structure together with its
					// Standings, Ground and Seed arrays.
					bracket.Round = source.Round;
					bracket.NbRound = source.NbRound;
					bracket.NbMatch = source.NbMatch;
					bracket.Draw = source.Draw;
					ArrayFactory.bxm<short>(bracket.Standings, source.Standings, 0);
					ArrayFactory.bxm<short>(bracket.Ground, source.Ground, 0);
					ArrayFactory.bxm<sbyte>(bracket.Seed, source.Seed, 0);
					// Team categories in discipline 1 re-link each copied player to the partner
					// stored in the staged bracket's Partner table.
					if (category.Kind == Draw2.CategoryKind.Team && disc == 1)
					{
						for (int m = 0; m < copied; m++)
						{
							int player = bracket.GetPlayer(m);
							if (player >= 0)
							{
								this.SetPartner(player, (int)source.Partner[m], 0, false, false);
							}
						}
					}
				}
				// The entries are compacted. Only players who are still free to play are kept, and
				// each one is moved down to position kept together with its seed. Because kept
				// never exceeds m, no entry is overwritten before it has been read.
				int kept = 0;
				for (int m = 0; m < this.EntryCounts[disc, 0, target]; m++)
				{
					int player = bracket.GetPlayer(m);
					if (player >= 0)
					{
						bool free = true;
						// Discipline 0 checks only the player. Discipline 1 runs a second step
						// that moves to the current partner and asserts that the link is mutual.
						for (int k = 0; k <= disc; k++)
						{
							if (k == 1)
							{
								Assert.Check(this.GetEntrant(player).Partner[0] != -1 && (int)this.GetEntrant((int)this.GetEntrant(player).Partner[0]).Partner[0] == player, string.Empty);
								player = (int)this.GetEntrant(player).Partner[0];
								if (player == -1)
								{
									break;
								}
								Assert.Check(this.GetEntrant(player).Partner[0] != -1 && (int)this.GetEntrant((int)this.GetEntrant(player).Partner[0]).Partner[0] == player, string.Empty);
							}
							TournamentEntry entrant = this.GetEntrant(player);
							// A problem exists when the entrant is booked for another event, or
							// when it has no partner in discipline 1.
							if ((entrant.Seed != -1 && entrant.Seed != source.BnkNum) || (disc == 1 && entrant.Partner[0] == -1))
							{
								Draw2.Tournament booked = this.SelectEvent(UnityEngine.Mathf.Max(0, (int)entrant.Seed));
								// A booking whose event window does not include this week is stale
								// and is dropped. With booked.Week 20 and Duration 2 the booking
								// holds for weeks 19..21; at week 18 it is cleared.
								if (entrant.Seed != -1 && (week < booked.Week - 1 || week >= booked.Week + (int)booked.Duration[0]))
								{
									Assert.Check(entrant.Seed == -1, string.Empty);
									entrant.Seed = -1;
								}
								else
								{
									free = false;
									// A discipline-1 entrant without a partner also loses its
									// booking when it has no singles Form, and the partner check
									// stops there.
									if (disc == 1 && entrant.Partner[0] == -1)
									{
										if (entrant.Compet[0].Form == -1)
										{
											entrant.Seed = -1;
										}
										break;
									}
								}
							}
							else if (this.HasConflict(target, disc, entrant, -1))
							{
								free = false;
							}
						}
						// Each of the two loops switches to the partner once. When the partners
						// are mutually linked, the id written back is therefore the one read from
						// this position.
						if (free)
						{
							for (int k = 0; k <= disc; k++)
							{
								if (k == 1)
								{
									player = (int)this.GetEntrant(player).Partner[0];
								}
								Assert.Check(player != -1, string.Empty);
								if (player == -1)
								{
									break;
								}
								TournamentEntry entrant = this.GetEntrant(player);
								// Form records the live slot and Seed records the event, for the
								// player and, in discipline 1, for the partner. Later steps rely
								// on these to tell who is engaged where.
								entrant.Compet[disc].Form = (sbyte)target;
								entrant.Seed = source.BnkNum;
							}
							bracket.SetPlayer(kept, player);
							bracket.Seed[kept] = bracket.Seed[m];
							kept++;
						}
					}
				}
				// The bracket is listed only when it has not started (Round equals NbRound) and it
				// passes every display filter: rank type, tour, the qualifying flag and discipline
				// (2 means both).
				if (bracket.Round == bracket.NbRound && (sbyte)category.TypeRank <= (sbyte)viewRank && (viewTour == TourType.Any || category.Tour == viewTour) && (viewQualif || !bracket.Qualif) && (viewCompet == 2 || disc == viewCompet))
				{
					this.ShowList(Draw2.ListKind.Bracket, bracket);
				}
				// The column-0 count now holds the compacted total instead of the pre-compaction
				// count.
				this.EntryCounts[disc, 0, target] = kept;
				// For ordinary categories, every position past the kept players up to NbMatch*2 is
				// emptied, along with its seed.
				if (category.Kind != Draw2.CategoryKind.Winner2 && category.Kind != Draw2.CategoryKind.Team && category.Kind != Draw2.CategoryKind.Runner)
				{
					for (int m = kept; m < (int)bracket.NbMatch * 2; m++)
					{
						bracket.SetPlayer(m, -1);
						bracket.Seed[m] = -1;
					}
				}
			}
			// When processing week 52, the events being staged fall in the following year, so the
			// year moves forward by one.
			int year = this.Calendar.WeekOffset + this.Calendar.StartYear;
			if (week == 52)
			{
				year++;
			}
			// EventIds is filled with the events of the next two weeks. The loop below treats -1
			// as the end of the list.
			this.CollectEvents(this.EventIds, year, disc, nextWeek, weekAfter, TourType.Any, -1, -1);
			// Every tournament's slot links for this discipline are cleared before they are
			// rebuilt from the staging slots.
			for (int k = 0; k < this.BankCount; k++)
			{
				this.Banks[k].BracketSlots[disc][0] = this.Banks[k].BracketSlots[disc][1] = -1;
			}
			int eventSlot;
			for (eventSlot = 0; eventSlot < Draw2.BracketCount; eventSlot++)
			{
				if (this.EventIds[eventSlot] == -1)
				{
					break;
				}
				Draw2.Tournament tournament = this.SelectEvent((int)this.EventIds[eventSlot]);
				Draw2.Bracket bracket = this.QualifyingBrackets[eventSlot][disc];
				Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
				bracket.Reset();
				bracket.BnkNum = (short)this.EventIds[eventSlot];
				bracket.SetIndex = -1;
				bracket.Index = -1;
				bracket.Qualif = false;
				bracket.Year = (sbyte)this.Calendar.WeekOffset;
				// Runner categories always use a draw of 8.
				if (category.Kind == Draw2.CategoryKind.Runner)
				{
					tournament.Draw[disc] = 8;
				}
				// Events that start in two weeks are staged only as qualifying brackets. Phase is
				// taken from Slots, or derived from the draw: Draw 32 with 3 rounds gives 32 >> 2
				// = 8.
				if (tournament.Week == weekAfter)
				{
					bracket.Qualif = true;
					bracket.Round = bracket.NbRound = category.Qualif[disc].NbRound;
					bracket.Draw = (short)this.GetQualifDraw((int)category.Qualif[disc].Draw, (int)category.Qualif[disc].NbRound, disc, tournament);
					bracket.NbMatch = (short)((int)bracket.Draw >> 1);
					if (category.Qualif[disc].Slots == -1)
					{
						bracket.Phase = (sbyte)((int)bracket.Draw >> (int)(bracket.NbRound - 1));
					}
					else
					{
						bracket.Phase = category.Qualif[disc].Slots;
					}
				}
				else if (category.Kind == Draw2.CategoryKind.Winner2)
				{
					tournament.DirectCount[disc] = 0;
					if (eventSlot != 0 && this.Categories[(int)this.Banks[(int)this.EventIds[eventSlot - 1]].Category].Kind == Draw2.CategoryKind.Winner2)
					{
						bracket.Qualif = true;
					}
				}
				else
				{
					// An event with a qualifying draw links to the live slot that already holds
					// its qualifying bracket under the same BnkNum. The assertion requires that
					// such a slot exists.
					if (category.Qualif[disc].Draw != 0)
					{
						int k;
						for (k = 0; k < Draw2.BracketCount; k++)
						{
							if (this.Brackets[k][disc].BnkNum == bracket.BnkNum)
							{
								bracket.SetIndex = (sbyte)k;
								break;
							}
						}
						Assert.Check(k < Draw2.BracketCount, string.Empty);
					}
					bracket.NbRound = bracket.Round = tournament.NbRound[disc];
					// Each round halves the field, so 5 rounds give 16 first-round matches and 32
					// positions.
					bracket.NbMatch = (short)(1 << (int)(bracket.NbRound - 1));
					bracket.Draw = tournament.Draw[disc];
					// A negative bonus derives Phase from the match count; for example, 16 matches
					// with bonus -2 give 16 >> 1 = 8. Otherwise Phase is the bonus itself.
					bracket.Phase = (sbyte)((category.Bonuses[disc] < 0) ? ((int)bracket.NbMatch >> -category.Bonuses[disc] - 1) : (int)category.Bonuses[disc]);
				}
				// Column 1 starts with the entries that are fixed by category. Runner starts with
				// a full draw, Winner2 starts with DirectCount, and Team main draws are filled by
				// FillTeamDraw. All other categories start empty.
				if (category.Kind == Draw2.CategoryKind.Runner)
				{
					this.EntryCounts[disc, 1, eventSlot] = (int)tournament.Draw[disc];
				}
				else if (category.Kind == Draw2.CategoryKind.Team)
				{
					this.EntryCounts[disc, 1, eventSlot] = 0;
					if (!bracket.Qualif)
					{
						this.FillTeamDraw(eventSlot, disc, week);
					}
				}
				else if (category.Kind == Draw2.CategoryKind.Winner2)
				{
					this.EntryCounts[disc, 1, eventSlot] = (int)tournament.DirectCount[disc];
				}
				else
				{
					this.EntryCounts[disc, 1, eventSlot] = 0;
				}
				// The tournament stores its staging slot and its linked live qualifying slot, and
				// the entry loops use both.
				tournament.BracketSlots[disc][0] = (short)eventSlot;
				tournament.BracketSlots[disc][1] = bracket.SetIndex;
			}
			// Staging slots past the last event are marked unused.
			for (; eventSlot < Draw2.BracketCount; eventSlot++)
			{
				this.QualifyingBrackets[eventSlot][disc].BnkNum = -1;
			}
		}
		if (CGameSys.m_pDevMode.GetDouble() != 0.0)
		{
			int freeCount = 0;
			for (int i = 0; i < this.MatchCount; i++)
			{
				int entrantId = this.SelectedIds[i];
				Assert.Check(entrantId != -1, string.Empty);
				if (this.GetEntrant(entrantId).Seed == -1)
				{
					freeCount++;
				}
			}
			UnityEngine.Debug.LogFormat("Week {0:D2}: mid-step => Free Players: {1,3:D}\n", new object[] { week, freeCount });
		}
		// Every entrant is refreshed after the brackets move and before players are chosen for the
		// new events.
		for (int i = 0; i < this.EntrantCount; i++)
		{
			this.UpdateEntrant(i, false);
		}
		// Counts the places to fill against the players available, per event, over events without
		// a Junior tour. Winner2 events need eight per match. Other events count only when they
		// have a positive rank cutoff and are not qualifying-only, and they add the direct and
		// qualifying places of both disciplines.
		int needed = 0;
		int events = 0;
		float available = 0f;
		for (int k = 0; k < Draw2.BracketCount; k++)
		{
			Draw2.Bracket bracket = this.QualifyingBrackets[k][0];
			if (bracket.BnkNum == -1)
			{
				continue;
			}
			Draw2.Tournament tournament = this.SelectEvent((int)bracket.BnkNum);
			Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
			if (category.Tour == TourType.Junior)
			{
				continue;
			}
			if (category.Kind == Draw2.CategoryKind.Winner2)
			{
				needed += (int)bracket.NbMatch * 8;
				available += (float)(this.MatchCount - this.InactiveCount);
				events++;
			}
			else
			{
				int cutoff = (int)tournament.GetRankCutoff();
				if (cutoff > 0 && !bracket.Qualif)
				{
					needed += (int)(tournament.DirectCount[0] + tournament.QualifDraw[0] + tournament.DirectCount[1] + tournament.QualifDraw[1]);
					available += (float)this.MatchCount - (float)cutoff - (float)this.InactiveCount * 0.9f;
					events++;
				}
			}
		}
		// A week with no event counted (none with a rank cutoff) needs no one: the minimum stays 5%.
		available /= (float)events;
		// The share is added to a 5% floor. For example, 200 places needed against an average of
		// 400 players gives 0.05 + 0.5 = 0.55.
		float minTopPresence = 0.05f + (events > 0 ? (float)needed / available : 0f);
		UnityEngine.Debug.LogFormat("Need {0} players ; Available = {1:#.}/{2} ; MinTopPresence = {3}", new object[] { needed, available, this.MatchCount, minTopPresence });
		// Players are visited by discipline, then by tour index 0 and 1, then by ranking order. A
		// player who gets an assignment is skipped in every later visit of the same discipline.
		for (int disc = 0; disc < 2; disc++)
		{
			for (int t = 0; t < 2; t++)
			{
				TourType tour = (TourType)((sbyte)t);
				int slotCount = this.GetStartingSlot(tour);
				// The bottom fifth of the Main tour (an eighth elsewhere) forms a rotating band.
				// For example, 300 slots on Main give 60 rotating and 240 fixed.
				int rotating = slotCount / ((tour == TourType.Main) ? 5 : 8);
				int fixedCount = slotCount - rotating;
				for (int rank = 0; rank < slotCount - disc; rank++)
				{
					int order = rank;
					// In discipline 0 the rotating band is visited in a week-shifted order. With
					// 240 fixed, 60 rotating and week 3, rank 250 maps to 240 + (10 + 150) % 60 =
					// 280.
					if (tour == TourType.Main || slotCount > 290)
					{
						if (disc == 0 && order >= fixedCount && week > 0)
						{
							int offset = order - fixedCount;
							order = fixedCount + (offset + week * 50) % rotating;
						}
					}
					int playerId = this.Orderings[0][order].Order[t][disc][0];
					Player player = this.GetPlayer(playerId);
					TournamentEntry entrant = this.GetEntrant(playerId);
					// Human players follow only their planned event. Every path through the
					// bracket loop ends with a break, so at most one event is tried.
					if (this.IsHumanPlayer(playerId))
					{
						if (tour == TourType.Junior && !player.Junior)
						{
							continue;
						}
						CoachRoster.CoachTournament coach = this.GetCoachSlot(entrant);
						QualifMode mode = coach.DoQualif;
						// In discipline 0 the coach's pending draw markers are cleared for the
						// week. In discipline 1 a human with no planned partner is skipped.
						if (disc == 0)
						{
							coach.DrawIndex = -1;
							coach.LastMatchWeek = -1;
						}
						else if (entrant.Partner[1] == -1)
						{
							continue;
						}
						if (this.Assignments[disc][playerId] != -1)
						{
							continue;
						}
						for (int k = 0; k < Draw2.BracketCount; k++)
						{
							Draw2.Bracket bracket = this.QualifyingBrackets[k][disc];
							if (bracket.BnkNum == -1 || bracket.Qualif)
							{
								continue;
							}
							Draw2.Tournament tournament = this.SelectEvent((int)bracket.BnkNum);
							if ((int)this.GetPlannedEvent(entrant, (int)tournament.Week, disc) != (int)bracket.BnkNum)
							{
								continue;
							}
							Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
							if (category.Tour != tour)
							{
								continue;
							}
							// Runner, Winner2 and Team events take no entries from this loop; they
							// are filled elsewhere.
							if (category.Kind == Draw2.CategoryKind.Runner || category.Kind == Draw2.CategoryKind.Winner2 || category.Kind == Draw2.CategoryKind.Team)
							{
								break;
							}
							// Once the direct places are full, the human can only go through the
							// linked qualifying bracket, subject to refusal, conflict and coach
							// settings.
							if (this.EntryCounts[disc, 1, k] >= (int)tournament.DirectCount[disc])
							{
								if (disc == 1 && this.LacksPartner(tour, playerId, false, false))
								{
									break;
								}
								if (this.IsRefused(player, bracket, ref this.RefusalCounts[disc, 0, k], disc, k, false))
								{
									break;
								}
								// An event with no qualifying bracket offers the menu for
								// qualifying elsewhere and stops.
								if ((int)bracket.SetIndex == -1)
								{
									this.OpenRaceMenu(Draw2.ChangeKind.QualifyOther, -1, disc, playerId, (float)bracket.BnkNum, 0f, false);
									break;
								}
								if (mode == QualifMode.Never)
								{
									break;
								}
								if (this.HasConflict((int)bracket.SetIndex, disc, entrant, (int)bracket.BnkNum))
								{
									break;
								}
								Draw2.Bracket qualifBracket = this.Brackets[(int)bracket.SetIndex][disc];
								Draw2.MatchOutcome outcome = Draw2.MatchOutcome.Accepted;
								// When the qualifying draw is full, entry depends on a refusal
								// roll (skipped for featured categories) and on TryEnterQualif.
								// Otherwise the player is appended, and in Ask mode the menu runs
								// first and the setting is read afterwards.
								if (this.EntryCounts[disc, 0, (int)bracket.SetIndex] >= (int)qualifBracket.Draw)
								{
									if (!category.IsFeatured && this.IsRefused(player, qualifBracket, ref this.RefusalCounts[disc, 1, (int)bracket.SetIndex], disc, (int)bracket.SetIndex, true))
									{
										break;
									}
									outcome = this.TryEnterQualif(playerId, disc, (int)bracket.SetIndex, false, false);
									if (outcome != Draw2.MatchOutcome.Accepted)
									{
										break;
									}
								}
								else
								{
									if (mode == QualifMode.Ask)
									{
										this.OpenRaceMenu(Draw2.ChangeKind.CompetitionStart, (int)bracket.SetIndex, disc, playerId, 0f, 0f, false);
										if (!Helpers.Settings.GetBool("WT_Intern", "EnterQualif", true))
										{
											break;
										}
									}
									qualifBracket.SetPlayer(this.EntryCounts[disc, 0, (int)bracket.SetIndex], playerId);
									this.EntryCounts[disc, 0, (int)bracket.SetIndex]++;
									// Qualifying entries are stored as BnkNum + QualifierCount,
									// and later code recovers the event with % QualifierCount. For
									// example, if QualifierCount were 100, event 7 would be stored
									// as 107.
									this.Assignments[disc][playerId] = (int)bracket.BnkNum + this.QualifierCount;
								}
								// RegisterQualif also runs on the append path, because outcome
								// keeps its initial Accepted there.
								if (outcome == Draw2.MatchOutcome.Accepted)
								{
									this.RegisterQualif(entrant, disc, (int)bracket.SetIndex);
								}
							}
							else
							{
								if (disc == 1 && this.LacksPartner(tour, playerId, true, false))
								{
									break;
								}
								// Staging slots are passed to HasConflict offset by BracketCount,
								// which keeps them apart from live slot indices.
								if (this.HasConflict(k + Draw2.BracketCount, disc, entrant, (int)bracket.BnkNum))
								{
									break;
								}
								this.Assignments[disc][playerId] = (int)bracket.BnkNum;
								if (disc == 1 && entrant.Partner[1] != -1)
								{
									// The partner is marked as entered in the same event. The
									// entry is then filed under the id with the lower PrevRank of
									// the two.
									this.Assignments[1][(int)entrant.Partner[1]] = (int)bracket.BnkNum;
									int ownRank = (int)entrant.Compet[1].Rank[(int)(sbyte)category.Tour][0].PrevRank;
									int partnerRank = (int)this.GetEntrant((int)entrant.Partner[1]).Compet[1].Rank[(int)(sbyte)category.Tour][0].PrevRank;
									Assert.Check(partnerRank > ownRank, string.Empty);
									if (partnerRank < ownRank)
									{
										playerId = (int)entrant.Partner[1];
									}
								}
								this.AddEntry(bracket, this.EntryCounts[disc, 1, k], playerId, disc);
								this.EntryCounts[disc, 1, k]++;
							}
							break;
						}
					}
					else
					{
						// CPU players enter only their own tour, junior or main. Graduating
						// juniors are left out from week 52, and LastYear entrants are left out
						// while the calendar is paused.
						if (tour == TourType.Junior ^ player.Junior)
						{
							continue;
						}
						if (tour == TourType.Junior && player.IsGraduating && this.Calendar.Week >= 52)
						{
							continue;
						}
						bool forced = false;
						bool withHuman = false;
						int preferred = -1;
						QualifMode partnerMode = QualifMode.Never;
						if (entrant.LastYear && this.Calendar.IsPaused)
						{
							continue;
						}
						if (this.Assignments[disc][playerId] != -1)
						{
							continue;
						}
						// Being busy next week rules a player out, except in discipline 1 for a
						// player who already holds a discipline-0 assignment.
						if (this.IsBusyNextWeek(playerId, week + 1) && (disc == 0 || this.Assignments[disc ^ 1][playerId] == -1))
						{
							continue;
						}
						// A random draw above the player's Activity skips them, unless in
						// discipline 1 the planned partner is human.
						if (this.NextRandom() > player.Activity && (disc != 1 || !this.IsHumanPlayer((int)entrant.Partner[1])))
						{
							continue;
						}
						// noRecentPoints holds only when none of the first five Results entries
						// has points in either column. regular needs at least 3 nonzero entries
						// among the first four of both columns, out of 8.
						bool noRecentPoints = true;
						for (int p = 0; p < 2; p++)
						{
							for (int k = 0; k < 5; k++)
							{
								if (player.Results[disc][k].Points[p][0] != 0)
								{
									noRecentPoints = false;
									break;
								}
							}
						}
						int scored = 0;
						for (int p = 0; p < 2; p++)
						{
							for (int k = 0; k < 4; k++)
							{
								if (player.Results[disc][k].Points[p][0] != 0)
								{
									scored++;
								}
							}
						}
						bool regular = scored >= 3;
						int start = 0;
						if (disc == 0)
						{
							// A top-20 player with a human planned partner is treated as having no
							// recent points, which raises their presence further down.
							if (this.IsHumanPlayer((int)entrant.Partner[1]) && entrant.GetRank(disc, tour) < 21)
							{
								noRecentPoints = true;
							}
							// When a preferred bracket is returned, the loop starts there and
							// stops at the next index, so only that bracket is tried.
							preferred = this.GetPreferredBracket(entrant, disc, ref noRecentPoints);
							if (preferred != -1)
							{
								start = preferred;
							}
						}
						else if (this.IsHumanPlayer((int)entrant.Partner[1]))
						{
							TournamentEntry humanPartner = this.GetEntrant((int)entrant.Partner[1]);
							partnerMode = this.GetCoachSlot(humanPartner).DoQualif;
						}
						// Once forced is set, the next iteration stops the loop, so a forced
						// player is never offered a later event.
						for (int k = start; k < Draw2.BracketCount; k++)
						{
							Draw2.Bracket bracket = this.QualifyingBrackets[k][disc];
							if (forced)
							{
								break;
							}
							if (preferred != -1 && k != preferred)
							{
								break;
							}
							if (bracket.BnkNum == -1 || bracket.Qualif)
							{
								continue;
							}
							Draw2.Tournament tournament = this.SelectEvent((int)bracket.BnkNum);
							Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
							if (category.Tour == TourType.Junior ^ player.Junior)
							{
								continue;
							}
							if (category.Kind == Draw2.CategoryKind.Runner || category.Kind == Draw2.CategoryKind.Winner2 || category.Kind == Draw2.CategoryKind.Team)
							{
								continue;
							}
							if (disc == 0 && !this.CanTravel(entrant, (int)bracket.BnkNum, week))
							{
								continue;
							}
							// A player already assigned in the other discipline can only enter the
							// same event, recovered with % QualifierCount.
							if (this.Assignments[disc ^ 1][playerId] != -1 && (int)bracket.BnkNum != this.Assignments[disc ^ 1][playerId] % this.QualifierCount)
							{
								continue;
							}
							if (disc == 1 && this.IsHumanPlayer((int)entrant.Partner[1]))
							{
								TournamentEntry partner = this.GetEntrant((int)entrant.Partner[1]);
								if ((int)this.GetPlannedEvent(partner, (int)tournament.Week, disc) != (int)bracket.BnkNum)
								{
									continue;
								}
								// A human partner's plan decides the event. withHuman then skips
								// the rest check, the eligibility filters and the random roll.
								withHuman = true;
							}
							if (this.IsResting((int)entrant.TourNum, true, false) && !withHuman)
							{
								continue;
							}
							if (!withHuman)
							{
								// A player whose Pos is below the cutoff, from another country or
								// zone, or over the per-country limit is skipped.
								if ((int)entrant.Compet[disc].Rank[(int)(sbyte)category.Tour][0].Pos < (int)tournament.GetRankCutoff())
								{
									continue;
								}
								if (tournament.CountryPlayer != -1 && (int)tournament.CountryPlayer != (int)player.Country)
								{
									continue;
								}
								if (tournament.MaxPerCountry > 0 && disc == 0 && (int)this.CountCountry(bracket, (int)player.Country, disc) >= (int)tournament.MaxPerCountry)
								{
									continue;
								}
								int zone = (int)tournament.GetZone();
								if (zone != -1 && zone != (int)this.Countries[(int)player.Country].Zone)
								{
									continue;
								}
								// In ForcedRank categories, a Pos inside the direct places makes
								// entry forced.
								if (category.ForcedRank && entrant.Compet[disc].Rank[(int)(sbyte)category.Tour][0].Pos < tournament.DirectCount[disc])
								{
									forced = true;
								}
							}
							// presence is the chance of entering. It starts at the larger of the
							// weekly minimum and the event's TopPresence, and a best rank under
							// TopTopRanking replaces it with TopTopPresence.
							float presence = UnityEngine.Mathf.Max(minTopPresence, tournament.TopPresence);
							if (tournament.TopTopRanking > 0 && (int)player.GetBestRank(this.Calendar.WeekOffset + this.Calendar.StartYear, false, true) < (int)tournament.TopTopRanking)
							{
								presence = tournament.TopTopPresence;
							}
							// Top-slot players are halved at low presence, and halved again when
							// regular, except in ForcedRank categories.
							if (!category.ForcedRank)
							{
								if (rank < this.TopSlotLimit && presence <= 0.5f)
								{
									presence *= 0.5f;
								}
								if (rank < this.TopSlotLimit && regular)
								{
									presence *= 0.5f;
								}
							}
							if (player.Motivation > 1.25f && !category.ForcedRank && player.BestRank < 10)
							{
								presence *= 0.5f;
							}
							else if (noRecentPoints)
							{
								// The form (1 + p) / 2 moves presence halfway toward 1; for
								// example, 0.4 becomes 0.7.
								presence = (1f + presence) * 0.5f;
							}
							if (player.Country == tournament.Country)
							{
								presence = (1f + presence) * 0.5f;
							}
							float preference = player.GetPreference(-2);
							if (disc == 1)
							{
								// In discipline 1 the presence is scaled by the style weight. It
								// is raised when the event matches the discipline-0 assignment,
								// and cut to a tenth for a top-10 forced player whose preference
								// is not positive.
								presence *= this.StyleWeights[(int)((byte)player.Style)];
								if ((int)bracket.BnkNum == this.Assignments[0][playerId] % this.QualifierCount)
								{
									presence = (1f + presence) * 0.5f;
								}
								else if ((int)entrant.Compet[0].Rank[(int)(sbyte)category.Tour][0].Pos < 10 && forced && preference <= 0f)
								{
									presence *= 0.1f;
								}
							}
							if (!category.ForcedRank && rank >= 96)
							{
								presence = (1f + presence) * 0.5f;
							}
							if (this.EntryCounts[disc, 1, k] >= (int)tournament.DirectCount[disc])
							{
								// Multiplying by 0.75 can push presence past 1; for example, 0.6
								// becomes (1.6)(0.75) = 1.2.
								presence = (1f + presence) * 0.75f;
							}
							else if (disc == 1 && rank >= 100)
							{
								presence = (1f + presence) * 0.75f;
							}
							// Preference scales presence unless the player is forced with a
							// preference under 0.99. A positive preference lowers discipline-0
							// presence and a negative one lowers discipline-1 presence.
							if (!forced || preference >= 0.99f)
							{
								if (disc == 0)
								{
									if (preference > 0f)
									{
										presence *= 1f - preference;
									}
									if (this.IsHumanPlayer((int)entrant.Partner[1]) && preference < 0.9f && entrant.GetRank(disc, tour) < 21)
									{
										presence = (1f + presence) * 0.5f;
									}
								}
								else if (preference < 0f)
								{
									presence *= 1f + preference;
								}
							}
							// A partner of a human always enters, without a roll.
							if (this.NextRandom() < presence || withHuman)
							{
								if (this.EntryCounts[disc, 1, k] >= (int)tournament.DirectCount[disc])
								{
									if (this.IsRefused(player, bracket, ref this.RefusalCounts[disc, 0, k], disc, k, false))
									{
										break;
									}
									// When the direct places are full, a CPU player without a
									// human partner goes to qualifying only if ranked 64 or lower
									// in the order, the event has a qualifying bracket and the
									// player has no booking.
									if (!withHuman && (rank < 64 || (int)bracket.SetIndex == -1 || entrant.Seed != -1))
									{
										continue;
									}
									if (disc == 1 && this.LacksPartner(tour, playerId, false, false))
									{
										continue;
									}
									Draw2.Bracket qualifBracket = ((int)bracket.SetIndex != -1) ? this.Brackets[(int)bracket.SetIndex][disc] : null;
									// This path follows the human partner's coach settings. The
									// first discipline's slot is recorded in DrawIndex and
									// CourtSide, and a second one in LastMatchWeek. A set outcome
									// means TryEnterQualif has already placed the player, so
									// nothing more is appended.
									if (withHuman)
									{
										CoachRoster.CoachTournament partnerCoach = this.GetCoachSlot(this.GetEntrant((int)entrant.Partner[1]));
										TournamentEntry humanPartner = this.GetEntrant((int)entrant.Partner[1]);
										if ((int)bracket.SetIndex == -1)
										{
											this.OpenRaceMenu(Draw2.ChangeKind.QualifyOther, -1, disc, playerId, (float)bracket.BnkNum, 0f, false);
											break;
										}
										if (partnerMode == QualifMode.Never)
										{
											break;
										}
										if (this.HasConflict((int)bracket.SetIndex, disc, humanPartner, (int)bracket.BnkNum))
										{
											break;
										}
										Draw2.MatchOutcome outcome = Draw2.MatchOutcome.None;
										if (this.EntryCounts[disc, 0, (int)bracket.SetIndex] >= (int)qualifBracket.Draw)
										{
											if (this.IsRefused(player, qualifBracket, ref this.RefusalCounts[disc, 1, k], disc, k, true))
											{
												break;
											}
											outcome = this.TryEnterQualif(playerId, disc, (int)bracket.SetIndex, true, false);
											if (outcome != Draw2.MatchOutcome.Accepted)
											{
												break;
											}
										}
										else if (partnerMode == QualifMode.Ask)
										{
											this.OpenRaceMenu(Draw2.ChangeKind.CompetitionStart, (int)bracket.SetIndex, disc, playerId, 0f, 0f, false);
											if (!Helpers.Settings.GetBool("WT_Intern", "EnterQualif", true))
											{
												break;
											}
										}
										if (partnerCoach.DrawIndex == -1)
										{
											partnerCoach.DrawIndex = (short)bracket.SetIndex;
											partnerCoach.CourtSide = (byte)disc;
										}
										else
										{
											Assert.Check(disc == 1, string.Empty);
											partnerCoach.LastMatchWeek = (short)bracket.SetIndex;
										}
										if (outcome != Draw2.MatchOutcome.None)
										{
											break;
										}
									}
									else if (this.EntryCounts[disc, 0, (int)bracket.SetIndex] >= (int)qualifBracket.Draw)
									{
										if (this.IsRefused(player, qualifBracket, ref this.RefusalCounts[disc, 1, (int)bracket.SetIndex], disc, (int)bracket.SetIndex, true))
										{
											break;
										}
										continue;
									}
									Assert.Check((int)bracket.Index == -1 || category.Tour == TourType.Junior || category.Kind == Draw2.CategoryKind.Team || rank >= (int)this.GetEntrant((int)bracket.Index).Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank, string.Empty);
									// In discipline 1 a partner must be found under the qualifying
									// marker before the player is appended.
									if (disc == 1 && !withHuman && this.FindPartnerFor(playerId, (int)bracket.BnkNum + this.QualifierCount) == -1)
									{
										continue;
									}
									qualifBracket.SetPlayer(this.EntryCounts[disc, 0, (int)bracket.SetIndex], playerId);
									this.EntryCounts[disc, 0, (int)bracket.SetIndex]++;
									this.Assignments[disc][playerId] = (int)bracket.BnkNum + this.QualifierCount;
									break;
								}
								// Direct entry in discipline 1 needs a partner. A CPU partner
								// comes from FindPartnerFor, while a human partner must have no
								// conflict and is marked as entered.
								if (disc == 1)
								{
									if (this.LacksPartner(tour, playerId, true, false))
									{
										continue;
									}
									if (!withHuman)
									{
										if (this.FindPartnerFor(playerId, (int)bracket.BnkNum) == -1)
										{
											continue;
										}
										TournamentEntry newPartner = this.GetEntrant((int)entrant.Partner[1]);
										Assert.Check(newPartner.Partner[0] == -1 || (int)newPartner.Partner[0] == playerId || this.Assignments[1][(int)newPartner.Partner[0]] < this.QualifierCount, string.Empty);
									}
									else
									{
										TournamentEntry humanPartner = this.GetEntrant((int)entrant.Partner[1]);
										if (this.HasConflict(k + Draw2.BracketCount, disc, humanPartner, (int)bracket.BnkNum))
										{
											break;
										}
										this.Assignments[1][(int)entrant.Partner[1]] = (int)bracket.BnkNum;
									}
								}
								this.AddEntry(bracket, this.EntryCounts[disc, 1, k], playerId, disc);
								this.EntryCounts[disc, 1, k]++;
								this.Assignments[disc][playerId] = (int)bracket.BnkNum;
								break;
							}
						}
					}
				}
			}
			// Draws that are still short are topped up from the bottom of the ranking. For each
			// staging slot, three kinds are visited in enum order: direct entries of the staged
			// bracket, its live qualifying bracket, and this week's live main draw.
			for (int k = 0; k < Draw2.BracketCount; k++)
			{
				Draw2.Bracket source = this.QualifyingBrackets[k][disc];
				for (Draw2.SlotKind kind = Draw2.SlotKind.Entry; kind <= Draw2.SlotKind.MainDraw; kind++)
				{
					if (kind < Draw2.SlotKind.MainDraw && (source.BnkNum == -1 || source.Qualif))
					{
						continue;
					}
					if (kind == Draw2.SlotKind.Qualif && (int)source.SetIndex == -1)
					{
						continue;
					}
					Draw2.Bracket bracket = (kind == Draw2.SlotKind.MainDraw) ? this.Brackets[k][disc] : ((kind != Draw2.SlotKind.Entry) ? this.Brackets[(int)source.SetIndex][disc] : source);
					Draw2.Tournament tournament = this.SelectEvent(UnityEngine.Mathf.Max(0, (int)bracket.BnkNum));
					Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
					if (category.Kind == Draw2.CategoryKind.Winner2 || category.Kind == Draw2.CategoryKind.Runner || category.Kind == Draw2.CategoryKind.Team)
					{
						continue;
					}
					int countIndex = -1;
					int freeSlot = -1;
					int travelWeek = week;
					// Direct entries are counted in column 1, and qualifying and main-draw entries
					// in column 0.
					int column = (kind == Draw2.SlotKind.Entry) ? 1 : 0;
					int missing;
					// A main draw is topped up only when it is live, not qualifying, and its event
					// is this week. The shortfall is Draw minus the filled positions, and travel
					// is checked for last week, with week 1 wrapping to 52.
					if (kind == Draw2.SlotKind.MainDraw)
					{
						if (bracket.Qualif || bracket.BnkNum == -1 || (int)this.Banks[(int)bracket.BnkNum].Week != week || bracket.NbMatch == 0)
						{
							continue;
						}
						int filled = 0;
						for (int m = 0; m < (int)bracket.NbMatch * 2; m++)
						{
							if (bracket.GetPlayer(m) >= 0)
							{
								filled++;
							}
							else if (freeSlot == -1)
							{
								freeSlot = m;
							}
						}
						missing = (int)bracket.Draw - filled;
						travelWeek = week - 1;
						if (travelWeek == 0)
						{
							travelWeek = 52;
						}
					}
					else
					{
						// A staged bracket's shortfall is its target size minus the entries
						// already counted.
						missing = bracket.Qualif ? ((int)bracket.Draw) : ((int)tournament.DirectCount[disc]);
						countIndex = (kind == Draw2.SlotKind.Qualif) ? ((int)source.SetIndex) : k;
						missing -= this.EntryCounts[disc, column, countIndex];
					}
					Assert.Check(missing >= 0, string.Empty);
					if (missing > 0)
					{
						// The walk stops at half the rank cutoff. For a qualifying bracket the
						// stop is raised to the Index entrant's PrevRank, halved for discipline 1
						// and halved again for juniors; 120 in a junior discipline-1 bracket gives
						// 30.
						int lowest = (int)((float)tournament.GetRankCutoff() * 0.5f);
						if (kind == Draw2.SlotKind.Qualif)
						{
							int indexRank;
							if ((int)source.Index == -1)
							{
								indexRank = 0;
							}
							else
							{
								indexRank = (int)this.GetEntrant((int)source.Index).Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank;
							}
							if (disc == 1)
							{
								indexRank >>= 1;
							}
							if (category.Tour == TourType.Junior)
							{
								indexRank >>= 1;
							}
							lowest = UnityEngine.Mathf.Max(lowest, indexRank);
						}
						Assert.Check(lowest >= 0, string.Empty);
						if (lowest < 0)
						{
							lowest = 0;
						}
						// Ranks are walked from the bottom up, and only unassigned CPU players are
						// taken, until the draw is full or the stop rank is reached.
						for (int rank = this.GetStartingSlot(category.Tour) - 1; rank >= lowest && missing != 0; rank--)
						{
							int playerId = this.Orderings[0][rank].Order[(int)(sbyte)category.Tour][disc][0];
							if (!this.IsHumanPlayer(playerId) && this.Assignments[disc][playerId] == -1)
							{
								Player player = this.GetPlayer(playerId);
								// Juniors fill junior events, except that graduating players may
								// still enter Main events.
								if ((category.Tour != TourType.Main || !player.IsGraduating) && category.Tour == TourType.Junior ^ player.Junior)
								{
									continue;
								}
								TournamentEntry entrant = this.GetEntrant(playerId);
								if (player.Junior)
								{
									int tier = (int)entrant.Compet[disc].Rank[(int)(sbyte)category.Tour][0].Tier;
									if (kind == Draw2.SlotKind.Qualif)
									{
										// For example, InactiveCount 165 gives a limit of 19 + 10
										// = 29. A tier-31 junior then enters qualifying only when
										// RandomInt(7) returns 0.
										int limit = 19 + UnityEngine.Mathf.Max(0, (225 - this.InactiveCount) / 6);
										if (tier >= limit && this.RandomInt(5 + tier - limit) != 0)
										{
											continue;
										}
									}
									else if (tier >= 18)
									{
										continue;
									}
								}
								if (this.IsResting(playerId, false, false))
								{
									continue;
								}
								if (entrant.LastYear && this.Calendar.IsPaused)
								{
									continue;
								}
								// Qualifying and main-draw top-ups take only players with no Form
								// this week.
								if (kind != Draw2.SlotKind.Entry && entrant.Compet[disc].Form != -1)
								{
									continue;
								}
								if (this.Assignments[disc ^ 1][playerId] != -1 && (int)source.BnkNum != this.Assignments[disc ^ 1][playerId] % this.QualifierCount)
								{
									continue;
								}
								if (disc == 0 && !this.CanTravel(entrant, (int)bracket.BnkNum, travelWeek))
								{
									continue;
								}
								// A player booked for another event may fill direct entries only,
								// and only when not busy next week.
								if (entrant.Seed != -1 && entrant.Seed != bracket.BnkNum)
								{
									if (kind != Draw2.SlotKind.Entry)
									{
										continue;
									}
									if (this.IsBusyNextWeek(playerId, week + 1))
									{
										continue;
									}
								}
								if (disc == 1)
								{
									if (this.LacksPartner(player.Junior ? TourType.Junior : TourType.Main, playerId, kind == Draw2.SlotKind.Entry, true))
									{
										// In a qualifying top-up, a deep-ranked pair with no human
										// partner has its partner links broken on both sides so
										// that FindPartnerFor can pair the player afresh.
										if (kind != Draw2.SlotKind.Qualif || rank <= Draw2.MaxPairings >> (int)(sbyte)category.Tour || this.IsHumanPlayer((int)entrant.Partner[0]) || this.IsHumanPlayer((int)entrant.Partner[1]))
										{
											continue;
										}
										for (int p = 0; p < 2; p++)
										{
											if (entrant.Partner[p] == -1)
											{
												continue;
											}
											TournamentEntry former = this.GetEntrant((int)entrant.Partner[p]);
											Assert.Check((int)former.Partner[p] == playerId, string.Empty);
											entrant.Partner[p] = former.Partner[p] = -1;
										}
									}
									if (this.FindPartnerFor(playerId, (int)bracket.BnkNum + (int)kind * this.QualifierCount) == -1)
									{
										continue;
									}
								}
								// A main-draw player takes the first empty position, and the
								// partner shares the assignment. A seed of -4 marks positions past
								// the direct places, or a player ranked worse than Index; the draw
								// fill turns these into wildcards.
								if (kind == Draw2.SlotKind.MainDraw)
								{
									Assert.Check(freeSlot != -1, string.Empty);
									bracket.SetPlayer(freeSlot, playerId);
									this.Assignments[disc][playerId] = (int)bracket.BnkNum + this.QualifierCount;
									if (disc == 1)
									{
										Assert.Check(entrant.Partner[0] != -1, string.Empty);
										if (entrant.Partner[0] != -1)
										{
											this.Assignments[disc][(int)entrant.Partner[0]] = (int)bracket.BnkNum + this.QualifierCount;
										}
									}
									if ((int)bracket.SetIndex != -1 || (int)bracket.Index != -1)
									{
										if (freeSlot >= (int)this.Banks[(int)bracket.BnkNum].DirectCount[disc])
										{
											bracket.Seed[freeSlot] = -4;
										}
										else if ((int)bracket.Index != -1)
										{
											int indexRank = (int)this.GetEntrant((int)bracket.Index).Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank;
											if (rank > indexRank)
											{
												bracket.Seed[freeSlot] = -4;
											}
										}
									}
									// freeSlot moves to the next empty position. The assertion
									// allows running off the end only for the last missing player.
									freeSlot++;
									while (freeSlot < (int)bracket.NbMatch * 2 && bracket.GetPlayer(freeSlot) >= 0)
									{
										freeSlot++;
									}
									Assert.Check(freeSlot < (int)bracket.NbMatch * 2 || missing == 1, string.Empty);
								}
								else
								{
									if (kind != Draw2.SlotKind.Entry)
									{
										bracket.SetPlayer(this.EntryCounts[disc, column, countIndex], playerId);
									}
									else
									{
										this.AddEntry(bracket, this.EntryCounts[disc, 1, countIndex], playerId, disc);
									}
									// The assignment code adds kind times QualifierCount, so the
									// stored value also tells which kind of top-up placed the
									// player.
									this.Assignments[disc][playerId] = (int)source.BnkNum + (int)kind * this.QualifierCount;
									this.EntryCounts[disc, column, countIndex]++;
									if (disc == 1)
									{
										Assert.Check(entrant.Partner[column] != -1, string.Empty);
										if (entrant.Partner[column] != -1)
										{
											this.Assignments[disc][(int)entrant.Partner[column]] = (int)source.BnkNum + (int)kind * this.QualifierCount;
										}
									}
									// A qualifying filler who is ranked better than Index swaps
									// places with the worst-ranked direct entrant who is free to
									// take this event. Index is checked first (m = -1) and is
									// taken at once if it qualifies.
									if (kind != Draw2.SlotKind.Entry && (int)source.Index != -1)
									{
										int indexRank = (int)this.GetEntrant((int)source.Index).Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank;
										if (rank < indexRank)
										{
											int worstRank = 30000;
											int swapSlot = -2;
											int swapId = -1;
											for (int m = -1; m < this.EntryCounts[disc, 1, k]; m++)
											{
												int candidateId;
												if (m != -1)
												{
													candidateId = (int)source.Match[m >> 1].Player[m & 1];
													if (candidateId == (int)source.Index)
													{
														continue;
													}
												}
												else
												{
													candidateId = (int)source.Index;
												}
												TournamentEntry candidate = this.GetEntrant(candidateId);
												if (disc == 0 && !this.CanTravel(candidate, (int)bracket.BnkNum, week))
												{
													continue;
												}
												if (candidate.Seed != -1 && candidate.Seed != bracket.BnkNum)
												{
													continue;
												}
												if (disc == 1)
												{
													TournamentEntry candidatePartner = this.GetEntrant((int)candidate.Partner[1]);
													if (candidatePartner.Seed != -1 && candidatePartner.Seed != bracket.BnkNum)
													{
														continue;
													}
												}
												int candidateRank = (int)candidate.Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank;
												if (candidateRank > rank && (swapSlot == -2 || candidateRank > worstRank))
												{
													if (m == -1)
													{
														for (int s = 0; s < this.EntryCounts[disc, 1, k]; s++)
														{
															if ((int)source.Match[s >> 1].Player[s & 1] == (int)source.Index)
															{
																swapSlot = s;
																break;
															}
														}
														Assert.Check(swapSlot != -2, string.Empty);
														swapId = (int)source.Index;
														worstRank = indexRank;
														break;
													}
													worstRank = candidateRank;
													swapSlot = m;
													swapId = candidateId;
												}
											}
											if (swapSlot != -2)
											{
												TournamentEntry swapped = this.GetEntrant(swapId);
												Assert.Check(this.Assignments[disc][playerId] == this.Assignments[disc][swapId] + this.QualifierCount, string.Empty);
												// The two assignments are exchanged. In discipline 1
												// the planned partners become current for the
												// newcomer, and the swapped entrant's old pair is
												// unlinked.
												Helpers.Swap<int>(ref this.Assignments[disc][playerId], ref this.Assignments[disc][swapId]);
												if (disc == 1)
												{
													Assert.Check(this.Assignments[disc][(int)entrant.Partner[0]] == this.Assignments[disc][(int)swapped.Partner[1]] + this.QualifierCount, string.Empty);
													Helpers.Swap<int>(ref this.Assignments[disc][(int)entrant.Partner[0]], ref this.Assignments[disc][(int)swapped.Partner[1]]);
													Assert.Check(entrant.Partner[1] == -1 || entrant.Partner[1] == entrant.Partner[0], string.Empty);
													entrant.Partner[1] = entrant.Partner[0];
													if (entrant.Partner[0] != -1)
													{
														TournamentEntry partner = this.GetEntrant((int)entrant.Partner[0]);
														Assert.Check(partner.Partner[1] == -1 || partner.Partner[1] == partner.Partner[0], string.Empty);
														partner.Partner[1] = partner.Partner[0];
													}
													if (swapped.Partner[0] != -1 && swapped.Partner[0] != swapped.Partner[1])
													{
														TournamentEntry oldPartner = this.GetEntrant((int)swapped.Partner[0]);
														Assert.Check(oldPartner.Partner[0] == swapped.TourNum, string.Empty);
														Assert.Check(oldPartner.Partner[1] != oldPartner.Partner[0], string.Empty);
														if (oldPartner.Partner[1] == oldPartner.Partner[0])
														{
															oldPartner.Partner[1] = -1;
														}
														oldPartner.Partner[0] = -1;
													}
													swapped.Partner[0] = swapped.Partner[1];
													if (swapped.Partner[0] != -1)
													{
														TournamentEntry newPartner = this.GetEntrant((int)swapped.Partner[0]);
														if (newPartner.Partner[0] != -1 && newPartner.Partner[0] != newPartner.Partner[1])
														{
															TournamentEntry dropped = this.GetEntrant((int)newPartner.Partner[0]);
															dropped.Partner[0] = -1;
															Assert.Check(dropped.Partner[1] != swapped.Partner[0], string.Empty);
														}
														newPartner.Partner[0] = newPartner.Partner[1];
													}
												}
												// A human entrant moved into qualifying may refuse
												// through coach settings. In that case the last
												// qualifying position is emptied and their
												// assignment cleared.
												bool enters = true;
												TournamentEntry moved = this.GetEntrant(swapId);
												if (moved.Human)
												{
													CoachRoster.CoachTournament coach = this.GetCoachSlot(moved);
													if (coach.DoQualif == QualifMode.Ask)
													{
														this.OpenRaceMenu(Draw2.ChangeKind.CompetitionStart, countIndex, disc, swapId, 0f, 0f, false);
														if (!Helpers.Settings.GetBool("WT_Intern", "EnterQualif", true))
														{
															enters = false;
														}
													}
													else if (coach.DoQualif == QualifMode.Never)
													{
														enters = false;
													}
												}
												if (enters)
												{
													bracket.SetPlayer(this.EntryCounts[disc, column, countIndex] - 1, swapId);
												}
												else
												{
													bracket.SetPlayer(--this.EntryCounts[disc, column, countIndex], -1);
													this.Assignments[disc][swapId] = -1;
												}
												// The newcomer takes the direct position that the
												// swapped entrant left.
												this.AddEntry(source, swapSlot, playerId, disc);
												// When Index itself was swapped out, the new Index
												// is the direct entrant with the highest PrevRank.
												if (swapId == (int)source.Index)
												{
													worstRank = 30000;
													swapId = -1;
													for (int m = 0; m < this.EntryCounts[disc, 1, k]; m++)
													{
														int entryId = (int)source.Match[m >> 1].Player[m & 1];
														TournamentEntry entry = this.GetEntrant(entryId);
														int entryRank = (int)entry.Compet[disc].Rank[(int)(sbyte)category.Tour][0].PrevRank;
														if (swapId == -1 || entryRank > worstRank)
														{
															swapId = entryId;
															worstRank = entryRank;
														}
													}
													source.Index = (short)swapId;
												}
											}
										}
									}
								}
								missing--;
							}
						}
						// A qualifying or main draw that is still short after the walk is only
						// logged.
						if (kind != Draw2.SlotKind.Entry && missing > 0)
						{
							Draw2.Tournament bank = this.Banks[(int)bracket.BnkNum];
							Draw2.TournamentCategory bankCategory = this.Categories[(int)bank.Category];
							UnityEngine.Debug.LogFormat("\tInfo: miss {0} players in {1} of '{2}' (week = {3}){4}\n", new object[]
							{
								missing,
								(kind == Draw2.SlotKind.MainDraw) ? "Main Draw" : "Qualif",
								bank.Name,
								week,
								(bankCategory.Tour == TourType.Junior) ? " (Junior)" : string.Empty
							});
						}
					}
				}
			}
			// Qualifying brackets are filled before main draws. Only brackets that have not
			// started are filled.
			for (int pass = 1; pass >= 0; pass--)
			{
				for (int k = 0; k < Draw2.BracketCount; k++)
				{
					Draw2.Bracket bracket = this.Brackets[k][disc];
					if (bracket.Qualif != (pass != 0))
					{
						continue;
					}
					if (bracket.BnkNum == -1 || bracket.Round < bracket.NbRound)
					{
						continue;
					}
					Draw2.Tournament tournament = this.SelectEvent((int)bracket.BnkNum);
					Draw2.TournamentCategory category = this.Categories[(int)tournament.Category];
					ArrayFactory.Fill<int>(this.DrawPlayers, -1, -1);
					int draw = (int)bracket.Draw;
					for (int m = 0; m < draw; m++)
					{
						this.DrawPlayers[m] = bracket.GetPlayer(m);
						// Ordinary qualifying brackets stop at the counted entries, which must all
						// be empty beyond that point.
						if (bracket.Qualif && this.EntryCounts[disc, 0, k] <= m && category.Kind != Draw2.CategoryKind.Winner2 && category.Kind != Draw2.CategoryKind.Team)
						{
							Assert.Check(this.DrawPlayers[m] == -1, string.Empty);
							break;
						}
						if (this.DrawPlayers[m] >= 0)
						{
							Draw2.CompetSlot compet = this.GetEntrant(this.DrawPlayers[m]).Compet[disc];
							compet.DisplayFlag = false;
							compet.Seed = -2;
							// The -4 marker becomes a wildcard flag for ordinary categories and is
							// cleared for Runner, Winner2 and Team.
							if (bracket.Seed[m] == -4)
							{
								if (category.Kind == Draw2.CategoryKind.Runner || category.Kind == Draw2.CategoryKind.Winner2 || category.Kind == Draw2.CategoryKind.Team)
								{
									bracket.Seed[m] = -1;
								}
								else
								{
									compet.Wildcard = true;
								}
							}
						}
					}
					this.FillBracket(k, this.DrawPlayers, disc);
				}
			}
		}
		// For each coach, ReserveSeed is set to -1 when not engaged. When engaged, it is the event
		// of an unstarted bracket the entrant did not qualify into, and otherwise -2. Pending
		// DrawIndex and LastMatchWeek markers become Form values first.
		CoachRoster roster = this.Coaches[this.CurrentTour];
		for (int i = 0; i < roster.ActiveTourCount; i++)
		{
			CoachRoster.CoachTournament coach = roster.Tournaments[i];
			TournamentEntry entrant = this.GetEntrant(coach.TourNum);
			coach.TeamRank = coach.GroupKey;
			coach.ReserveSeed = -2;
			if (this.IsEngaged(entrant, false))
			{
				int disc = ((entrant.Compet[0].Form != -1) ? 0 : 1);
				if (entrant.Compet[disc].Form == -1 && coach.DrawIndex != -1)
				{
					int drawIndex = coach.DrawIndex;
					disc = (int)coach.CourtSide;
					entrant.Compet[disc].Form = (sbyte)drawIndex;
					coach.DrawIndex = -1;
					if (coach.LastMatchWeek != -1)
					{
						entrant.Compet[1].Form = (sbyte)coach.LastMatchWeek;
						coach.LastMatchWeek = -1;
					}
					Assert.Check(entrant.Seed == -1 || entrant.Seed == this.Brackets[drawIndex][disc].BnkNum, string.Empty);
					entrant.Seed = this.Brackets[drawIndex][disc].BnkNum;
				}
				Assert.Check(entrant.Compet[disc].Form != -1, string.Empty);
				if (entrant.Compet[disc].Form != -1)
				{
					Draw2.Bracket bracket = this.Brackets[(int)entrant.Compet[disc].Form][disc];
					if (bracket.NbRound == bracket.Round && !entrant.Compet[0].Qualified && !entrant.Compet[1].Qualified)
					{
						coach.ReserveSeed = entrant.Seed;
					}
				}
			}
			else
			{
				coach.ReserveSeed = -1;
			}
		}
		// Every selected entrant is settled. Players who are not engaged get seven rest days, zero
		// form and a travel reset, and are counted as free. Engaged players are tied to the
		// bracket they play this week.
		int freePlayers = 0;
		for (int i = 0; i < this.MatchCount; i++)
		{
			int entrantId = this.SelectedIds[i];
			Assert.Check(entrantId != -1, string.Empty);
			TournamentEntry entrant = this.GetEntrant(entrantId);
			for (int d = 0; d < 2; d++)
			{
				Draw2.CompetSlot compet = entrant.Compet[d];
				if (compet.Form == -1)
				{
					Assert.Check(!compet.Playing, string.Empty);
					compet.Playing = false;
				}
			}
			if (!this.IsEngaged(entrant, false))
			{
				if (entrant.Human)
				{
					CoachRoster.CoachTournament coach = this.GetCoachSlot(entrant);
					if (coach.HasTravelled)
					{
						this.UpdateTravel(this.GetPlayer((int)entrant.TourNum), true, true);
						coach.HasTravelled = false;
					}
				}
				this.AddRest(entrant, 7, true);
				entrant.Form = 0f;
				freePlayers++;
				this.ApplyRest(entrant);
			}
			else
			{
				// Discipline 0 is used when the entrant holds an unbeaten discipline-0 slot;
				// otherwise discipline 1 is used. A human with a loss or no Form there falls back
				// to the coach's pending slot.
				int disc = ((entrant.Compet[0].Form != -1 && entrant.Compet[0].LostRound == -1) ? 0 : 1);
				int drawIndex = -1;
				bool fromCoach = false;
				if (entrant.Human && (entrant.Compet[disc].LostRound != -1 || entrant.Compet[disc].Form == -1))
				{
					CoachRoster.CoachTournament coach = this.GetCoachSlot(entrant);
					if (coach.DrawIndex != -1)
					{
						disc = (int)coach.CourtSide;
						drawIndex = coach.DrawIndex;
						fromCoach = true;
					}
				}
				else
				{
					drawIndex = (int)entrant.Compet[disc].Form;
				}
				Assert.Check(drawIndex != -1, string.Empty);
				if (drawIndex != -1)
				{
					Draw2.Bracket bracket = this.Brackets[drawIndex][disc];
					if (bracket.NbRound == bracket.Round)
					{
						if (entrant.Human)
						{
							this.PrepareCoach(entrant);
						}
						// Arrival at an unstarted draw, other than as a qualifier, resets
						// training, form and the coach centre flag. A human whose coach GroupKey
						// differs is offered the travel plan first.
						if ((!entrant.Compet[0].Qualified && !entrant.Compet[1].Qualified) || fromCoach)
						{
							if (entrant.Human)
							{
								CoachRoster.CoachTournament coach = this.GetCoachSlot(entrant);
								if ((int)coach.GroupKey != (int)bracket.BnkNum)
								{
									this.OpenRaceMenu(Draw2.ChangeKind.TravelPlan, -1, -1, (int)entrant.TourNum, this.GetDistance(entrant, false, (int)bracket.BnkNum), 1f, false);
								}
							}
							entrant.NbTrainingHour = 0;
							entrant.Form = 0f;
							entrant.InCoachCenter = false;
						}
					}
					if (entrant.Human)
					{
						this.RefreshCoach(entrant);
					}
				}
			}
		}
		// After the draws and entrants are settled, FinishWeek runs and IsLeap is set before the
		// step reports success.
		this.FinishWeek();
		if (CGameSys.m_pDevMode.GetDouble() != 0.0)
		{
			UnityEngine.Debug.LogFormat("Week {0:D2}: Done ===========> Free Players: {1,3:D}...\n", new object[] { week, freePlayers });
		}
		this.Calendar.IsLeap = true;
		return true;
	}
}
