/*
 * Computes ranking positions per tour. UpdateRankings walks both tours, both formats (format 0 is
 * singles, by the file's own note) and two periods. For each selected entrant it sums the best
 * weekly points into a RankEntry, sorts the Orderings[0] column and writes positions back to
 * entries and player results. The format-1, period-1 column goes instead to GenerateRankings,
 * which ranks partner pairs held in the shared Pairings table and then calls itself once in update
 * mode. SortSlots hands the column to the comparer through the shared SortTour, SortRound and
 * SortDraw fields. The other members resolve indexes to entrants, players and coach slots,
 * describe state for diagnostics, and adjust skills, injuries and coach bookings.
 */
using System;
using System.Collections;

using UnityEngine;

internal partial class Draw2
{
	/// <summary>
	/// A negative index, such as the -1 GetTournamentNumber returns, gives null rather than
	/// indexing Players.
	/// </summary>
	internal Player GetPlayer(int index)
	{
		if (index < 0)
		{
			return null;
		}
		else
		{
			return Players[index];
		}
	}

	/// <summary>
	/// Same rule as GetPlayer, over Entrants: a negative index gives null.
	/// </summary>
	internal TournamentEntry GetEntrant(int index)
	{
		if (index < 0)
		{
			return null;
		}
		else
		{
			return Entrants[index];
		}
	}

	/// <summary>
	/// Maps an index within a coach's active tournaments to that tournament's TourNum. An index at
	/// or past Coaches[tour].ActiveTourCount moves on to the next coach. From a start of 0 or more,
	/// that step reaches 1 at once and returns -1. Example: CurrentTour 0, ActiveTourCount 3, index
	/// 4 leaves index 1 and tour 1, so the result is -1.
	/// </summary>
	internal int GetTournamentNumber(int index, int tour = -1)
	{
		if (tour == -1)
		{
			tour = CurrentTour;
		}
		else
		{
			Assert.Check(index < Coaches[tour].ActiveTourCount, string.Empty);
		}
		while (index >= Coaches[tour].ActiveTourCount)
		{
			index -= Coaches[tour].ActiveTourCount;
			tour++;
			Assert.Check(tour < 1, string.Empty);
			if (tour >= 1)
			{
				return -1;
			}
		}
		return Coaches[tour].Tournaments[index].TourNum;
	}

	/// <summary>
	/// A -1 from GetTournamentNumber flows into GetEntrant and gives null.
	/// </summary>
	internal TournamentEntry GetEntrantAt(int index, int tour = -1)
	{
		index = GetTournamentNumber(index, tour);
		return GetEntrant(index);
	}

	internal Player GetPlayerAt(int index, int tour = -1)
	{
		index = GetTournamentNumber(index, tour);
		return GetPlayer(index);
	}

	/// <summary>
	/// Only human entries have coach slots; the entry's Mode selects which of the coach's
	/// Tournaments is returned.
	/// </summary>
	internal CoachRoster.CoachTournament GetCoachSlot(TournamentEntry entry)
	{
		Assert.Check(entry.Human, string.Empty);
		return Coaches[entry.CoachNum].Tournaments[(int)entry.Mode];
	}

	/// <summary>
	/// Pairs are stored with the lower entrant index in BestPos and the higher in BestPoints, so
	/// the arguments are ordered first. For example, (7, 3) searches for BestPos 3, BestPoints 7.
	/// Returns the matching slot, else the first free slot (BestPos -1), else -1 when the table is
	/// full with no match.
	/// </summary>
	internal int FindPairIndex(TourType tour, int first, int second)
	{
		int freeSlot = -1;
		if (first > second)
		{
			Helpers.Swap(ref first, ref second);
		}
		for (int i = 0; i < MaxPairings; i++)
		{
			if (first == Pairings[(int)tour][i].BestPos && second == Pairings[(int)tour][i].BestPoints)
			{
				return i;
			}
			if (freeSlot == -1 && Pairings[(int)tour][i].BestPos == -1)
			{
				freeSlot = i;
			}
		}
		return freeSlot;
	}

	/// <summary>
	/// Ranks partner pairs for the format-1, period-1 column. A first pass (updateExisting false)
	/// clears ranks and rebuilds every pairing's totals from week results. It compacts and sorts
	/// the ordering column, gives pairs and their members positions, and then calls itself with
	/// updateExisting true. That second pass rebuilds only the pair found in the sorted ordering
	/// for each ranked entrant, so that entrant's Counted flags match its ranked pair.
	/// </summary>
	internal void GenerateRankings(TourType tour, RankingMode mode = RankingMode.Weekly, int reservedSlots = 0, bool updateExisting = false)
	{
		int i;
		int slot;
		int pairIndex;
		int w;
		int partner = 0;
		int foundIndex = 0;
		// Weeks considered run from 0 to the current week. Example: Week 10 gives 11 weeks, or 10
		// in Preview. A value past 52 becomes 0, so no week is read.
		int weekCount = Calendar.Week + 1;
		if (mode == RankingMode.Preview)
		{
			weekCount--;
		}
		else if (weekCount > 52)
		{
			weekCount = 0;
		}
		if (!updateExisting)
		{
			// Only the first MatchCount ordering entries are cleared here; the pairing entries set
			// below are indexed by pairing slot.
			for (i = 0; i < MatchCount; i++)
			{
				Orderings[0][i].Ranks[(int)tour][1][1] = -1;
				if (mode != RankingMode.Preview)
				{
					GetPlayer(i).Results[1][0].Pos[(int)tour][1] = -1;
				}
			}
			// Pairs with a member who is no longer active are freed so their slot can be reused.
			for (i = 0; i < MaxPairings; i++)
			{
				if (Pairings[(int)tour][i].BestPos == -1)
				{
					continue;
				}
				Assert.Check(Pairings[(int)tour][i].BestPoints != -1, string.Empty);
				if (!GetEntrant(Pairings[(int)tour][i].BestPos).Active || !GetEntrant(Pairings[(int)tour][i].BestPoints).Active)
				{
					Pairing pairing = Pairings[(int)tour][i];
					pairing.BestPoints = -1;
					pairing.BestPos = -1;
				}
			}
			// ResultMarks records, per pairing slot, the weekCount of the run that already
			// processed it; -1 means not yet processed.
			ArrayFactory.Fill(ResultMarks, (sbyte)-1, -1);
		}
		Assert.Check(MaxPairings <= SlotCapacity, string.Empty);
		// bestCount is how many best weeks a pair may count; the setting name depends on the tour,
		// defaulting to 11.
		int bestCount = Helpers.Settings.GetInt(RankingSheetNames[CurrentIndex], tour != TourType.Senior ? "NbBestTrnJuniorD" : "NbBestTrnD", 11, true);
		for (i = 0; i < MatchCount; i++)
		{
			int entrantIndex = SelectedIds[i];
			Assert.Check(entrantIndex != -1, string.Empty);
			TournamentEntry entry = GetEntrant(entrantIndex);
			CompetSlot doubles = entry.Compet[1];
			MatchResult[] results = GetPlayer(entrantIndex).Results[1];
			// In update mode the partner comes from the first ordering slot whose pair contains
			// this entrant; entrants with no pair rank are skipped.
			if (updateExisting)
			{
				if (doubles.Rank[(int)tour][1].Pos == -1)
				{
					continue;
				}
				for (slot = 0; slot < MaxPairings; slot++)
				{
					pairIndex = Orderings[0][slot].Ranks[(int)tour][1][1];
					if (pairIndex == -1)
					{
						continue;
					}
					if (Pairings[(int)tour][pairIndex].BestPos == entrantIndex || Pairings[(int)tour][pairIndex].BestPoints == entrantIndex)
					{
						foundIndex = pairIndex;
						break;
					}
				}
				Assert.Check(slot < MaxPairings, string.Empty);
				if (slot == MaxPairings)
				{
					continue;
				}
				Pairing found = Pairings[(int)tour][foundIndex];
				partner = found.BestPos == entrantIndex ? found.BestPoints : found.BestPos;
				Assert.Check(found.BestPos == entrantIndex || found.BestPoints == entrantIndex, string.Empty);
			}
			else
			{
				if (mode != RankingMode.Preview)
				{
					// The old position is kept so movement can be derived once the new position is
					// known; Preview leaves it untouched.
					doubles.Rank[(int)tour][1].PrevPos = doubles.Rank[(int)tour][1].Pos;
				}
				doubles.Rank[(int)tour][1].Pos = -1;
			}
			// Update mode runs this loop once, for the last week only, because the partner is
			// already known. The first pass visits every week to find each partner.
			for (int week = updateExisting ? weekCount - 1 : 0; week < weekCount; week++)
			{
				int countable = bestCount;
				if (!updateExisting)
				{
					// A pair is handled only from its lower-index member's side, so each pair is
					// built once per week rather than twice.
					if (results[week].Partner == -1 || results[week].Partner < entrantIndex)
					{
						continue;
					}
					partner = results[week].Partner;
					if (!GetEntrant(partner).Active)
					{
						continue;
					}
				}
				int pairSlot = FindPairIndex(tour, entrantIndex, partner);
				// With a full table and no match, the pair is built in the NoPairing scratch
				// object and copied into a slot only if it beats the weakest stored pair.
				Pairing pairing = pairSlot == -1 ? NoPairing : Pairings[(int)tour][pairSlot];
				if (pairSlot != -1 && pairing.BestPos != -1)
				{
					if (!updateExisting)
					{
						// The same pair can show up in several weeks; the mark makes sure its
						// totals are rebuilt once per run.
						if (ResultMarks[pairSlot] == weekCount)
						{
							continue;
						}
						ResultMarks[pairSlot] = (sbyte)weekCount;
						if (mode != RankingMode.Preview)
						{
							pairing.PrevPos = pairing.Pos;
						}
						// Pos temporarily holds the pairing slot; the final position is assigned
						// after sorting.
						pairing.Pos = (short)pairSlot;
					}
				}
				else
				{
					Assert.Check(!updateExisting, string.Empty);
					// A free slot found by FindPairIndex, or the scratch object, is reset and
					// filled with the two members.
					pairing.Reset();
					pairing.BestPos = (short)entrantIndex;
					pairing.BestPoints = results[week].Partner;
				}
				pairing.PeakPoint = 0;
				pairing.TotalPoint = 0;
				pairing.Tier = 0;
				int lowestIndex = -1;
				int lowestPoints = 9999999;
				int mandatoryCount = 0;
				// The first week loop handles events that must be counted (ForcedRank and not yet
				// finished) and zero-pointer weeks. Each of those reduces how many best weeks can
				// still be picked. Tier counts weeks with this partner that have a nonzero index-0
				// sum.
				for (w = 0; w < weekCount; w++)
				{
					results[w].ClearFlagAt(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate);
					bool eligible = true;
					int eventIndex = results[w].Seed;
					if (results[w].HasFlag(MatchResult.DrawFlag.Finished) && results[w].LostRound == 0)
					{
						eligible = false;
					}
					// An unfinished event in the current week is left out; the break leaves w
					// there, so the clearing loop below also clears that week.
					if (w == weekCount - 1 && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
					{
						break;
					}
					if (eventIndex != -1 && eligible)
					{
						TournamentCategory category = Categories[(int)Banks[eventIndex].Category];
						if (category.Tour != tour)
						{
							continue;
						}
						int points = -1;
						if (results[w].Partner == partner && results[w].Points[(int)tour][0] + results[w].Outcomes[(int)tour][0] != 0)
						{
							pairing.Tier++;
						}
						if (category.TypeRank == RankLimit.Mandatory)
						{
							mandatoryCount++;
						}
						if (category.ForcedRank && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
						{
							Assert.Check(results[w].Points[(int)tour][1] >= 0, string.Empty);
							if (results[w].Partner == partner)
							{
								pairing.TotalPoint += (ushort)(results[w].Points[(int)tour][1] + results[w].Outcomes[(int)tour][1]);
							}
							// Forced points are added only for this partner, but the week is
							// marked counted when the partner matches or the index-0 sum is zero.
							// Either way, the greedy pick below skips it.
							if (results[w].Partner == partner || results[w].Points[(int)tour][0] + results[w].Outcomes[(int)tour][0] == 0)
							{
								results[w].Set(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate);
							}
							if (category.Kind != CategoryKind.Runner || m_WTA)
							{
								countable--;
							}
						}
						else if (results[w].HasFlag(MatchResult.DrawFlag.ZeroPointer))
						{
							countable--;
							points = 0;
						}
						// In this method points stays -1 in the forced branch, so only
						// zero-pointer mandatory weeks are candidates, with 0 points.
						if (!m_WTA && points >= 0 && category.TypeRank == RankLimit.Mandatory)
						{
							if (lowestIndex == -1 || points < lowestPoints)
							{
								lowestIndex = w;
								lowestPoints = points;
							}
						}
					}
					else if (results[w].HasFlag(MatchResult.DrawFlag.ZeroPointer))
					{
						countable--;
					}
				}
				// With more than eight mandatory weeks on the senior non-WTA tour, the lowest is
				// uncounted and its points removed. This frees one more best-week pick.
				if (!m_WTA && tour == TourType.Senior && mandatoryCount > 8 && lowestIndex != -1)
				{
					results[lowestIndex].ClearFlagAt(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate);
					pairing.TotalPoint -= (ushort)lowestPoints;
					countable++;
				}
				for (; w < 52; w++)
				{
					results[w].ClearFlagAt(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate);
				}
				// reservedSlots holds back picks for events still to come; UpdateRankings computes
				// it.
				countable -= reservedSlots;
				Assert.Check(tour != TourType.Senior || !(countable < (m_WTA ? 2 : 5)), string.Empty);
				// Greedy pick of the highest uncounted week with this partner, repeated countable
				// times. It stops early when no positive week remains. Example: countable 2 with
				// weeks of 300, 180 and 90 adds 480 to both TotalPoint and PeakPoint. Only these
				// picks feed PeakPoint.
				for (slot = 0; slot < countable; slot++)
				{
					int bestPoints = 0;
					int bestWeek = -1;
					for (w = 0; w < weekCount; w++)
					{
						if (results[w].Partner != partner)
						{
							continue;
						}
						if (results[w].HasFlag(MatchResult.DrawFlag.Finished) && results[w].LostRound == 0)
						{
							continue;
						}
						if (w == weekCount - 1 && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
						{
							break;
						}
						int points = results[w].Points[(int)tour][1] + results[w].Outcomes[(int)tour][1];
						Assert.Check(points >= 0, string.Empty);
						if (!results[w].HasFlagAt(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate) && points > bestPoints)
						{
							bestPoints = points;
							bestWeek = w;
						}
					}
					if (bestPoints == 0)
					{
						break;
					}
					results[bestWeek].Set(MatchResult.DrawFlag.Counted, DrawPhase.YearToDate);
					pairing.TotalPoint += (ushort)bestPoints;
					pairing.PeakPoint += (ushort)bestPoints;
				}
				if (!updateExisting)
				{
					// A pair with no points frees its slot.
					if (pairing.TotalPoint == 0)
					{
						pairing.Reset();
					}
					else if (pairSlot == -1)
					{
						// When the table is full, the weakest stored pair is replaced only by a
						// strictly stronger new pair.
						int lowest = 16777215;
						int lowestSlot = -1;
						for (slot = 0; slot < MaxPairings; slot++)
						{
							if (Pairings[(int)tour][slot].TotalPoint < lowest)
							{
								Assert.Check(Pairings[(int)tour][slot].BestPos != -1, string.Empty);
								lowest = Pairings[(int)tour][slot].TotalPoint;
								lowestSlot = slot;
							}
						}
						Assert.Check(lowestSlot != -1, string.Empty);
						if (Pairings[(int)tour][lowestSlot].TotalPoint < pairing.TotalPoint)
						{
							Pairings[(int)tour][lowestSlot].CopyFrom(pairing);
							Orderings[0][lowestSlot].Ranks[(int)tour][1][1] = lowestSlot;
							ResultMarks[lowestSlot] = (sbyte)weekCount;
						}
					}
					else
					{
						Orderings[0][pairSlot].Ranks[(int)tour][1][1] = pairSlot;
					}
				}
			}
		}
		if (updateExisting)
		{
			return;
		}
		// Compaction: empty ordering entries are filled from the end so that the filled entries
		// form a prefix. Example: [5, -1, -1, 9] becomes [5, 9, -1, -1]. SortSlots counts only
		// this prefix.
		int last = 199;
		for (i = 0; i < MaxPairings; i++)
		{
			if (Orderings[0][i].Ranks[(int)tour][1][1] == -1)
			{
				for (; last > i; last--)
				{
					if (Orderings[0][last].Ranks[(int)tour][1][1] != -1)
					{
						Pairing moved = Pairings[(int)tour][Orderings[0][last].Ranks[(int)tour][1][1]];
						Assert.Check(moved.BestPos != -1, string.Empty);
						Helpers.Swap(ref Orderings[0][i].Ranks[(int)tour][1][1], ref Orderings[0][last].Ranks[(int)tour][1][1]);
						last--;
						break;
					}
				}
				if (last <= i)
				{
					break;
				}
			}
		}
		SortSlots(tour, 1, 1, RankOrder);
		for (i = 0; i < MaxPairings; i++)
		{
			foundIndex = Orderings[0][i].Ranks[(int)tour][1][1];
			if (foundIndex == -1)
			{
				break;
			}
			Assert.Check((uint)foundIndex < 200u, string.Empty);
			Pairing current = Pairings[(int)tour][foundIndex];
			// Pairs are numbered in sorted order. A pair tied with the one before it on
			// TotalPoint, PeakPoint and Tier shares that pair's position.
			current.Pos = (short)i;
			if (i != 0)
			{
				Pairing previous = Pairings[(int)tour][Orderings[0][i - 1].Ranks[(int)tour][1][1]];
				if (current.TotalPoint == previous.TotalPoint && current.PeakPoint == previous.PeakPoint && current.Tier == previous.Tier)
				{
					current.Pos = previous.Pos;
				}
			}
			// PrevPos becomes movement. Example: previously 12, now 9, gives 3. In other
			// non-preview modes, or with no previous position, it becomes UnsetRank.
			if (mode == RankingMode.Weekly && current.PrevPos != -1)
			{
				current.PrevPos -= current.Pos;
			}
			else if (mode != RankingMode.Preview)
			{
				current.PrevPos = UnsetRank;
			}
			TournamentEntry first = GetEntrant(current.BestPos);
			TournamentEntry second = GetEntrant(current.BestPoints);
			Assert.Check(first != null && first.Compet != null && second != null && second.Compet != null, string.Empty);
			CompetSlot firstSlot = first.Compet[1];
			CompetSlot secondSlot = second.Compet[1];
			int firstPos = current.Pos;
			int secondPos = current.Pos;
			if (firstSlot.Rank[(int)tour][0].Pos > secondSlot.Rank[(int)tour][0].Pos)
			{
				Helpers.Swap(ref firstPos, ref secondPos);
			}
			// Pairs are visited best first, so only the first pair that contains a player sets
			// that player's pair rank. Later pairs never beat the stored position.
			if (firstPos < firstSlot.Rank[(int)tour][1].Pos || firstSlot.Rank[(int)tour][1].Pos == -1)
			{
				Assert.Check(firstSlot.Rank[(int)tour][1].Pos == -1, string.Empty);
				firstSlot.Rank[(int)tour][1].Pos = (short)firstPos;
				firstSlot.Rank[(int)tour][1].TotalPoint = current.TotalPoint;
				if (firstSlot.CareerArchived)
				{
					GetPlayer(current.BestPos).Results[1][1].Pos[(int)tour][1] = (short)firstPos;
				}
				if (mode != RankingMode.Preview)
				{
					if (firstSlot.Rank[(int)tour][1].PrevPos == -1)
					{
						firstSlot.Rank[(int)tour][1].PrevPos = UnsetRank;
					}
					else
					{
						firstSlot.Rank[(int)tour][1].PrevPos -= (short)firstPos;
					}
				}
			}
			if (secondPos < secondSlot.Rank[(int)tour][1].Pos || secondSlot.Rank[(int)tour][1].Pos == -1)
			{
				Assert.Check(secondSlot.Rank[(int)tour][1].Pos == -1, string.Empty);
				secondSlot.Rank[(int)tour][1].Pos = (short)secondPos;
				secondSlot.Rank[(int)tour][1].TotalPoint = current.TotalPoint;
				if (secondSlot.CareerArchived)
				{
					GetPlayer(current.BestPoints).Results[1][1].Pos[(int)tour][1] = (short)secondPos;
				}
				if (mode != RankingMode.Preview)
				{
					if (secondSlot.Rank[(int)tour][1].PrevPos == -1)
					{
						secondSlot.Rank[(int)tour][1].PrevPos = UnsetRank;
					}
					else
					{
						secondSlot.Rank[(int)tour][1].PrevPos -= (short)secondPos;
					}
				}
			}
		}
		// Copies each selected entrant's pair position into its player results (slot 1 too when
		// CareerArchived); pairs without points record -1.
		for (i = 0; i < MatchCount; i++)
		{
			int entrantIndex = SelectedIds[i];
			TournamentEntry entry = GetEntrant(entrantIndex);
			RankEntry rank = entry.Compet[1].Rank[(int)tour][1];
			slot = 0;
			while (slot < (entry.Compet[1].CareerArchived ? 2 : 1))
			{
				MatchResult result = GetPlayer(entry.TourNum).Results[1][slot];
				if (rank.TotalPoint == 0 || (short)rank.TotalPoint == -1)
				{
					result.Pos[(int)tour][1] = -1;
				}
				else
				{
					result.Pos[(int)tour][1] = rank.Pos;
				}
				slot++;
			}
		}
		// Second pass: rebuilds the ranked pair of each entrant, leaving Counted flags that belong
		// to that pair.
		GenerateRankings(tour, mode, reservedSlots, true);
	}

	/// <summary>
	/// Recomputes every ranking column, finishing pending draw updates first. Tours are walked from
	/// index 1 down to 0, each with formats 0 and 1 and periods 0 and 1. The format-1, period-1
	/// column is handled by GenerateRankings; all the others are ranked per entrant here.
	/// </summary>
	internal void UpdateRankings(RankingMode mode = RankingMode.Weekly)
	{
		if (PendingUpdate[CurrentIndex])
		{
			UpdateDraws(null, UpdateKind.Full, false);
		}
		ArrayFactory.Fill(Positions, (short)-1);
		int i;
		int slot;
		int w;
		int reserved;
		for (int tourIndex = 1; tourIndex >= 0; tourIndex--)
		{
			TourType tour = (TourType)tourIndex;
			for (int format = 0; format < 2; format++)
			{
				for (int period = 0; period < 2; period++)
				{
					reserved = 0;
					// For period 1, reserved counts events of this tour that have a draw in this
					// format, end after the current week, and must be counted (ForcedRank, not
					// Runner kind, allowed this year). Non-WTA tours hold back one fewer.
					if (period == 1)
					{
						for (i = 0; i < BankCount; i++)
						{
							Tournament tournament = Banks[i];
							TournamentCategory category = Categories[(int)tournament.Category];
							if (category.Tour == tour && tournament.Draw[format] != 0 && tournament.Week + tournament.Duration[0] > Calendar.Week + 1 && category.ForcedRank && category.Kind != CategoryKind.Runner && tournament.IsYearAllowed(Calendar.ReportWeek))
							{
								reserved++;
							}
						}
						if (!m_WTA && reserved > 0)
						{
							reserved--;
						}
					}
					if (format == 1 && period == 1)
					{
						GenerateRankings(tour, mode, reserved, false);
					}
					else
					{
						int ranked = 0;
						for (i = 0; i < MatchCount; i++)
						{
							// The number of best weeks is read for each entrant from the format's
							// setting, defaulting to 16.
							int countable = Helpers.Settings.GetInt(RankingSheetNames[CurrentIndex], format != 0 ? "NbBestTrnD" : "NbBestTrnS", 16, true);
							int entrantIndex = SelectedIds[i];
							Assert.Check(entrantIndex != -1, string.Empty);
							Player player = GetPlayer(entrantIndex);
							TournamentEntry entry = GetEntrant(entrantIndex);
							RankEntry rank = entry.Compet[format].Rank[(int)tour][period];
							// Non-junior players get no junior rank: their positions are cleared
							// and they take no ordering slot.
							if (tour == TourType.Junior && !player.Junior)
							{
								slot = 0;
								while (slot < (entry.Compet[format].CareerArchived ? 2 : 1))
								{
									MatchResult result = player.Results[format][slot];
									result.Pos[(int)tour][period] = -1;
									slot++;
								}
								rank.Pos = -1;
							}
							else
							{
								MatchResult[] results = player.Results[format];
								rank.Tier = 0;
								rank.TotalPoint = 0;
								// Period 0 always looks at all 52 weeks; period 1 looks up to the
								// current week, with the same Preview and past-52 rules as
								// GenerateRankings.
								int weekCount = period == 0 ? 52 : Calendar.Week + 1;
								if (period == 1)
								{
									if (mode == RankingMode.Preview)
									{
										weekCount--;
									}
									else if (weekCount > 52)
									{
										weekCount = 0;
									}
								}
								int lowestIndex = -1;
								int lowestPoints = 9999999;
								int mandatoryCount = 0;
								for (w = 0; w < weekCount; w++)
								{
									bool eligible = true;
									int eventIndex = results[w].Seed;
									results[w].ClearFlagAt(MatchResult.DrawFlag.Counted, (DrawPhase)period);
									if (results[w].HasFlag(MatchResult.DrawFlag.Finished) && results[w].LostRound == 0)
									{
										eligible = false;
									}
									if (period == 1 && w == weekCount - 1 && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
									{
										break;
									}
									if (eventIndex != -1 && eligible)
									{
										TournamentCategory eventCategory = Categories[(int)Banks[eventIndex].Category];
										if (eventCategory.Tour != tour)
										{
											continue;
										}
										int points = -1;
										if (results[w].LostRound != 11 && eventCategory.Kind != CategoryKind.Winner2)
										{
											rank.Tier++;
										}
										if (eventCategory.TypeRank == RankLimit.Mandatory)
										{
											mandatoryCount++;
										}
										// Forced events add their points and count at once. Unlike
										// the pair version, they also set points, so they can be
										// picked as the lowest mandatory week.
										if (eventCategory.ForcedRank && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
										{
											Assert.Check(results[w].Points[(int)tour][period] >= 0, string.Empty);
											points = results[w].Points[(int)tour][period] + results[w].Outcomes[(int)tour][period];
											rank.TotalPoint += (ushort)points;
											results[w].Set(MatchResult.DrawFlag.Counted, (DrawPhase)period);
											if (eventCategory.Kind != CategoryKind.Runner || m_WTA)
											{
												countable--;
											}
										}
										else if (results[w].HasFlag(MatchResult.DrawFlag.ZeroPointer))
										{
											countable--;
											points = 0;
										}
										if (!m_WTA && points >= 0 && eventCategory.TypeRank == RankLimit.Mandatory)
										{
											if (lowestIndex == -1 || points < lowestPoints)
											{
												lowestIndex = w;
												lowestPoints = points;
											}
										}
									}
									else if (results[w].HasFlag(MatchResult.DrawFlag.ZeroPointer))
									{
										countable--;
									}
								}
								// With more than eight mandatory weeks (non-WTA), the lowest is
								// dropped. Example: nine mandatory weeks, the lowest worth 45,
								// subtracts 45 and frees one pick.
								if (!m_WTA && mandatoryCount > 8 && lowestIndex != -1)
								{
									results[lowestIndex].ClearFlagAt(MatchResult.DrawFlag.Counted, (DrawPhase)period);
									rank.TotalPoint -= (ushort)lowestPoints;
									countable++;
								}
								for (; w < 52; w++)
								{
									results[w].ClearFlagAt(MatchResult.DrawFlag.Counted, (DrawPhase)period);
								}
								rank.BestPoint = 0;
								countable -= reserved;
								Assert.Check(tour != TourType.Senior || !(countable < (m_WTA ? 2 : 5)), string.Empty);
								bool topRanked = false;
								// topRanked takes the current position, or in Preview after week 0
								// the stored week-1 result position. It is below 10 on WTA and
								// below 30 otherwise.
								if (m_WTA)
								{
									if (mode != RankingMode.Preview || Calendar.Week == 0)
									{
										topRanked = rank.Pos < 10;
									}
									else
									{
										topRanked = results[1].Pos[(int)tour][0] < 10;
									}
								}
								else if (Calendar.Week == 0)
								{
									topRanked = rank.Pos < 30;
								}
								else
								{
									int lastWeek = Calendar.Week - 1 + (mode != RankingMode.Preview ? 1 : 0);
									topRanked = results[Mathf.Min(51, lastWeek)].Pos[(int)tour][0] < 30;
								}
								for (slot = 0; slot < countable; slot++)
								{
									int bestPoints = 0;
									int bestWeek = -1;
									for (w = 0; w < weekCount; w++)
									{
										if (results[w].HasFlag(MatchResult.DrawFlag.Finished) && results[w].LostRound == 0)
										{
											continue;
										}
										if (period == 1 && w == weekCount - 1 && !results[w].HasFlag(MatchResult.DrawFlag.Finished))
										{
											break;
										}
										int points = results[w].Points[(int)tour][period] + results[w].Outcomes[(int)tour][period];
										Assert.Check(points >= 0, string.Empty);
										if (points <= 0)
										{
											continue;
										}
										Assert.Check(results[w].Seed >= 0, string.Empty);
										TournamentCategory weekCategory = Categories[(int)Banks[results[w].Seed].Category];
										bool mandatory = !weekCategory.ForcedRank && weekCategory.TypeRank == RankLimit.Mandatory;
										// For top-ranked WTA players, the first two picks may only
										// take mandatory categories that are not ForcedRank.
										if (m_WTA && topRanked && !mandatory && slot < 2)
										{
											continue;
										}
										if (!results[w].HasFlagAt(MatchResult.DrawFlag.Counted, (DrawPhase)period) && points > bestPoints)
										{
											bestPoints = points;
											bestWeek = w;
										}
									}
									// A pick with no eligible week still uses up one of the
									// countable slots.
									if (bestWeek == -1)
									{
										continue;
									}
									if (bestPoints == 0)
									{
										break;
									}
									results[bestWeek].Set(MatchResult.DrawFlag.Counted, (DrawPhase)period);
									rank.TotalPoint += (ushort)bestPoints;
									rank.BestPoint += (ushort)bestPoints;
								}
								if (mode != RankingMode.Preview)
								{
									rank.PrevPos = rank.Pos;
								}
								rank.Pos = (short)ranked;
								// Entrants are placed in slots in the order they are ranked,
								// across all orderings. Unused slots are set to -1 below before
								// the sort.
								SetSlot(tour, ranked, format, period, entrantIndex);
								ranked++;
							}
						}
						for (i = ranked; i < MatchCount; i++)
						{
							SetSlot(tour, i, format, period, -1);
						}
						SortSlots(tour, format, period, null);
						int slotCount = GetStartingSlot(tour);
						for (i = 0; i < slotCount; i++)
						{
							int entrantIndex = Orderings[0][i].Ranks[(int)tour][format][period];
							Assert.Check((uint)entrantIndex < EntrantCount2, string.Empty);
							TournamentEntry entry = GetEntrant(entrantIndex);
							RankEntry rank = entry.Compet[format].Rank[(int)tour][period];
							rank.Pos = (short)i;
							// PrevRank keeps the raw sorted index, even when a tie gives Pos the
							// earlier position.
							rank.PrevRank = (short)i;
							if (i != 0)
							{
								TournamentEntry previous = GetEntrant(Orderings[0][i - 1].Ranks[(int)tour][format][period]);
								RankEntry previousRank = previous.Compet[format].Rank[(int)tour][period];
								if (rank.TotalPoint == previousRank.TotalPoint && rank.BestPoint == previousRank.BestPoint && rank.Tier == previousRank.Tier)
								{
									// In period 1, entrants with zero points keep their own index
									// instead of sharing a tie.
									if (period != 1 || rank.TotalPoint > 0)
									{
										rank.Pos = previousRank.Pos;
									}
								}
							}
							if (mode != RankingMode.Preview)
							{
								// Reset mode and entrants with no earlier position get a movement
								// of 0; others store old position minus new.
								if (mode == RankingMode.Reset)
								{
									rank.PrevPos = 0;
								}
								else if (rank.PrevPos == -1)
								{
									rank.PrevPos = 0;
								}
								else
								{
									rank.PrevPos -= rank.Pos;
								}
							}
							Player player = GetPlayer(entry.TourNum);
							slot = 0;
							while (slot < (entry.Compet[format].CareerArchived ? 2 : 1))
							{
								MatchResult result = player.Results[format][slot];
								if (period == 1 && rank.TotalPoint == 0)
								{
									result.Pos[(int)tour][period] = -1;
								}
								else
								{
									result.Pos[(int)tour][period] = rank.Pos;
								}
								slot++;
							}
							// BestRank keeps the lowest position reached in period 0 on tour index
							// 0. -1 means none has been recorded yet.
							if (period == 0 && tourIndex == 0)
							{
								if (entry.BestRank[format] != -1)
								{
									entry.BestRank[format] = (short)Mathf.Min((int)entry.BestRank[format], (int)rank.Pos);
								}
								else
								{
									entry.BestRank[format] = rank.Pos;
								}
								if (format == 0)
								{
									player.BestRank = entry.BestRank[0]; // the singles best, read under the player's name
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The pair column sorts only the filled prefix, asserting each entry has a pair; other columns
	/// sort GetStartingSlot entries. SortTour, SortRound and SortDraw are set before Array.Sort, so
	/// they hold this column's tour, format and period while the comparer runs. Only Orderings[0]
	/// is reordered.
	/// </summary>
	internal void SortSlots(TourType tour, int format, int period, IComparer comparer = null)
	{
		int count;
		if (format == 1 && period == 1)
		{
			int slot = 0;
			for (; slot < MaxPairings; slot++)
			{
				int pairIndex = Orderings[0][slot].Ranks[(int)tour][1][1];
				if (pairIndex == -1)
				{
					break;
				}
				Assert.Check(Pairings[(int)tour][pairIndex].BestPos != -1, string.Empty);
			}
			count = slot;
		}
		else
		{
			count = GetStartingSlot(tour);
		}
		for (int i = 0; i < count; i++)
		{
			SortBuffer[i] = Orderings[0][i].Ranks[(int)tour][format][period];
		}
		SortTour = tour;
		SortRound = format;
		SortDraw = period;
		Array.Sort(SortBuffer, 0, count, comparer ?? DefaultComparer);
		for (int i = 0; i < count; i++)
		{
			Orderings[0][i].Ranks[(int)tour][format][period] = SortBuffer[i];
		}
	}

	/// <summary>
	/// Writes the same value at this slot in the eight orderings Orderings[0] to Orderings[7].
	/// </summary>
	internal void SetSlot(TourType tour, int slot, int format, int period, int entrantIndex)
	{
		for (int i = 0; i < 8; i++)
		{
			Orderings[i][slot].Ranks[(int)tour][format][period] = entrantIndex;
		}
	}

	/// <summary>
	/// Builds a diagnostic suffix from the calendar and the last event recorded by SelectEvent,
	/// with -1 for its Id when none is set.
	/// </summary>
	internal string DescribeState()
	{
		return string.Format(" ; Year = {0}; Week = {1} ; DayOfWeek = {2} ; LastTrnBnk = Ini.{3}/{4}-{5}/{6} (may not be the crashing one)", Calendar.ReportWeek, Calendar.Week, Calendar.DayOfWeek, (object)lastEvent != null ? lastEvent.Id : -1, lastEventIndex, lastEvent, m_WTA ? "WTA" : "ATP");
	}

	/// <summary>The event of a bank number; none (null) for -1, a draw slot without an event (LoadView).</summary>
	internal Tournament SelectEvent(int index)
	{
		// Recorded so DescribeState can report the last event looked up; any negative index gives
		// null.
		lastEventIndex = index;
		lastEvent = index >= 0 ? Banks[index] : null;
		return lastEvent;
	}

	/// <summary>
	/// Only entrants that were human are blended, using the first of 16 prospects with their
	/// TourNum. weight is Phase / 52. Example: Phase 13 gives 0.25, so a skill of 60 against a
	/// prospect skill of 80 becomes 65.
	/// </summary>
	internal void BlendProspectSkills(int entrantIndex)
	{
		if (!GetEntrant(entrantIndex).WasHuman)
		{
			return;
		}
		for (int i = 0; i < 16; i++)
		{
			if (Prospects[i].TourNum == entrantIndex)
			{
				float weight = Prospects[i].Phase / 52f;
				Player player = GetPlayer(entrantIndex);
				for (int skill = 0; skill < 42; skill++)
				{
					player.Skill[skill] = player.Skill[skill] * (1f - weight) + Prospects[i].Skill[skill] * weight;
				}
				return;
			}
		}
	}

	/// <summary>
	/// Counts players of a country over all EntrantCount2 entrants, or over the selected ones only.
	/// Human players are skipped unless includeHumans is set.
	/// </summary>
	internal int CountCountryPlayers(int country, bool includeHumans, bool selectedOnly = false)
	{
		int count = 0;
		int total = selectedOnly ? MatchCount : EntrantCount2;
		for (int i = 0; i < total; i++)
		{
			int index = selectedOnly ? SelectedIds[i] : i;
			if (!includeHumans && IsHumanPlayer(index))
			{
				continue;
			}
			if (GetPlayer(index).Country == country)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Reconciles weeks 1 to 52 of an entrant's coach bookings. With a source, each week takes the
	/// source's IsPaid, and takes the source's tournament when that week is booked and paid. A
	/// changed tournament clears IsWithdrawn. Without a source, IsPaid is cleared. Any week left
	/// neither paid nor withdrawn loses its tournament.
	/// </summary>
	internal void CopyCoachSlots(int entrantIndex, int sourceIndex = -1)
	{
		TournamentEntry entry = GetEntrant(entrantIndex);
		CoachRoster.CoachTournament.TournamentSlot[] slots = GetCoachSlot(entry).TournamentSlots;
		CoachRoster.CoachTournament.TournamentSlot[] sourceSlots = null;
		if (sourceIndex != -1)
		{
			TournamentEntry source = GetEntrant(sourceIndex);
			Assert.Check(IsHumanPlayer(sourceIndex), string.Empty);
			sourceSlots = Coaches[source.CoachNum].Tournaments[(int)source.Mode].TournamentSlots;
		}
		for (int week = 1; week <= 52; week++)
		{
			if (slots[week].Tournament != -1 || sourceSlots != null)
			{
				if (sourceSlots != null)
				{
					slots[week].IsPaid = sourceSlots[week].IsPaid;
					if (sourceSlots[week].Tournament != -1 && slots[week].IsPaid)
					{
						if (slots[week].Tournament != sourceSlots[week].Tournament)
						{
							slots[week].IsWithdrawn = false;
						}
						slots[week].Tournament = sourceSlots[week].Tournament;
					}
				}
				else
				{
					slots[week].IsPaid = false;
				}
				if (!slots[week].IsWithdrawn && !slots[week].IsPaid)
				{
					slots[week].Tournament = -1;
				}
			}
		}
	}

	/// <summary>
	/// Non-human entries return 0 when incapacitated and -1 otherwise. For humans, an injury that
	/// is absent, or minor while ignoreMinor is set, gives -1. The exception is an injury with a
	/// Withdrawal forfeit, which gives 1.
	/// </summary>
	internal int GetInjuryDays(int entrantIndex, bool ignoreMinor = true, bool fullLength = true)
	{
		TournamentEntry entry = GetEntrant(entrantIndex);
		if (!entry.Human)
		{
			return entry.Incapacitated ? 0 : -1;
		}
		CoachRoster.CoachTournament slot = GetCoachSlot(entry);
		if (!slot.IsInjured() || (ignoreMinor && slot.InjuryGravity == InjurySeverity.Minor))
		{
			if (slot.IsInjured() && slot.Forfeit == ForfeitKind.Withdrawal)
			{
				return 1;
			}
			return -1;
		}
		float factor = fullLength ? 1f : 0.333f;
		// Days are the ceiling of the scaled MaxExertion minus the floor of the exertion still
		// missing. Example: MaxExertion 9, Exertion 8 gives 9 - 1 = 8 at full length, and 3 - 1 =
		// 2 at a third.
		int days = Mathf.CeilToInt(slot.MaxExertion * factor / 1f);
		days -= Mathf.FloorToInt((slot.MaxExertion - slot.Exertion) / 1f);
		return days;
	}

	/// <summary>
	/// Either draws all 42 skills from a template, or reshapes the existing skills. Both paths end
	/// in ApplySkills.
	/// </summary>
	internal void InitializeSkills(Player player, bool randomize)
	{
		int i;
		int count;
		if (randomize)
		{
			int template;
			// Template 9 is used when StyleBias exceeds SkillNoiseThreshold; otherwise the
			// player's Style selects the template.
			if (player.StyleBias > SkillNoiseThreshold)
			{
				template = 9;
			}
			else
			{
				template = (int)player.Style;
			}
			for (i = 0; i < 42; i++)
			{
				int spread = SkillTemplates[template, 1, i];
				// A zero spread takes the template value as is. Skill 18 gets a uniform offset of
				// up to plus or minus spread. Other skills go through Helpers.RandomSpread, with
				// wider arguments for WideRangeSkills, and are rounded and clamped to 0 to 100.
				if (spread == 0)
				{
					player.Skill[i] = SkillTemplates[template, 0, i];
				}
				else if (i == 18)
				{
					spread = Mathf.RoundToInt((RandomUnit() * 2f - 1f) * spread);
					player.Skill[i] = Mathf.Clamp(SkillTemplates[template, 0, i] + spread, 0, 100);
				}
				else if (!Player.WideRangeSkills[i])
				{
					player.Skill[i] = Mathf.Clamp(Mathf.Round(Helpers.RandomSpread((float)SkillTemplates[template, 0, i], spread * 1.5f, spread * 0.5f)), 0f, 100f);
				}
				else
				{
					player.Skill[i] = Mathf.Clamp(Mathf.Round(Helpers.RandomSpread((float)SkillTemplates[template, 0, i], spread * 3f, (float)spread)), 0f, 100f);
				}
			}
			if (player.Talent[30] == 0f)
			{
				// An unset Talent[30] becomes 1 when RandomUnit() is below 0.9, and -1 otherwise.
				player.Talent[30] = RandomUnit() < 0.9f ? 1 : -1;
			}
		}
		else
		{
			int total = 0;
			float highest = 0f;
			count = 0;
			// Only skills whose template-0 spread is nonzero, other than skill 18, enter the sum,
			// the count and the maximum.
			for (i = 0; i < 42; i++)
			{
				if (SkillTemplates[0, 1, i] != 0 && i != 18)
				{
					total += (int)player.Skill[i];
					count++;
					highest = Mathf.Max(highest, player.Skill[i]);
				}
			}
			// Each included skill is jittered by up to 10 percent, reduced by a tenth of the
			// highest, clamped, then scaled by 45 * count / total and truncated. Example: two
			// skills of 60 give scale 0.75 and a reduction of 6, so without jitter each becomes
			// 40.
			float scale = 45f * count / total;
			highest *= 0.1f;
			for (i = 0; i < 42; i++)
			{
				if (SkillTemplates[0, 1, i] != 0 && i != 18)
				{
					player.Skill[i] = Mathf.Clamp(player.Skill[i] * (1f + Helpers.RandomSigned() * 0.1f) - highest, 0f, 100f);
					player.Skill[i] = (int)(player.Skill[i] * scale);
				}
				else if (i == 18)
				{
					// Skill 18 is only jittered and clamped, not scaled.
					player.Skill[i] = Mathf.Clamp((int)(player.Skill[i] * (1f + Helpers.RandomSigned() * 0.1f)), 0, 100);
				}
			}
		}
		ApplySkills(player, true, -1f);
	}
}
