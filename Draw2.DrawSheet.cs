/*
 * Builds the data behind a tournament draw sheet. It orders entrant lists, maps a flat list
 * position onto a bracket and sub-draw, and fills a settings section plus per-row "RoundNN"
 * sections for the view. It also turns a page line back into a player. LoadView drives the flow:
 * it calls SelectBracket, CountSlots and GetAnnualCategoryDavis, and leaves State.BestSeed,
 * State.SubDraw, State.YeGrPartNum and State.NbScrollRound set for CountSlots and
 * ResolveSlotWithFlag to read later. LastQualif and LastTrnNum carry the previous view between
 * calls so sub-draw positions can be skipped, and LastSortKey, LastSortOrder and SortPlayer let a
 * repeated sort return early.
 */
using System;
using UnityEngine;

internal partial class Draw2
{
	/// <summary>
	/// Reorders the first EntrantCount3 entries of EntrantOrder with an in-place exchange sort:
	/// each pair i&lt;j is compared and swapped when the result is positive, so the smaller key
	/// ends up first. Modes 3 and 4 rank by records against the player in seat NumSortPlayer. A
	/// repeat call with the same key, order and player returns without work.
	/// </summary>
	internal void SortEntrants(int SortMode, int Mode, int NumSortPlayer)
	{
		if (SortMode == 3 || SortMode == 4)
		{
			if (NumSortPlayer != -1)
			{
				// Same key, order and seat player as the last sort means EntrantOrder is already
				// in this order.
				if (SortMode == this.LastSortKey && Mode == this.LastSortOrder && this.Seats[NumSortPlayer].Player == this.SortPlayer)
				{
					return;
				}
				// Clearing LastSortKey stops the general early return below from firing when only
				// the compared player changed.
				this.LastSortKey = -1;
				this.SortPlayer = this.Seats[NumSortPlayer].Player;
			}
			else
			{
				// Without a seat to compare against, the record sorts fall back to sort mode 0.
				SortMode = 0;
				this.SortPlayer = -1;
			}
		}
		else
		{
			this.SortPlayer = -1;
		}
		if (SortMode == this.LastSortKey && Mode == this.LastSortOrder)
			return;
		this.LastSortKey = SortMode;
		this.LastSortOrder = Mode;
		for (int i = 0; i < this.EntrantCount3; i++)
		{
			for (int j = i + 1; j < this.EntrantCount3; j++)
			{
				// Entrants are fetched again on every inner step because a swap changes
				// EntrantOrder[i] mid-pass.
				TournamentEntry player = this.GetEntrant(this.EntrantOrder[i]);
				TournamentEntry player2 = this.GetEntrant(this.EntrantOrder[j]);
				Player player3 = this.GetPlayer(player.TourNum);
				Player player4 = this.GetPlayer(player2.TourNum);
				int num = 0;
				switch ((SortKey)SortMode)
				{
				case SortKey.Name:
					// Case-insensitive name compare; the country case below compares the
					// countries' Notes text case-sensitively.
					num = string.Compare(player3.Name, player4.Name, true);
					break;
				case SortKey.Country:
					num = string.Compare(this.Countries[player3.Country].Notes, this.Countries[player4.Country].Notes);
					break;
				case SortKey.Win:
				case SortKey.Loss:
				{
					Record r = this.Records[NumSortPlayer][player.TourNum];
					Record r2 = this.Records[NumSortPlayer][player2.TourNum];
					// More wins (mode 3) or more losses put j first: r.Win 2 and r2.Win 5 give 3,
					// so the two are swapped.
					num = ((SortMode == 3) ? (r2.Win - r.Win) : (r2.Loss - r.Loss));
					if (num != 0)
						break;
					// On equal counts, an entrant with any recorded match (wins plus losses
					// non-zero) goes ahead of one with none; num4 - num5 is 1 when only j has
					// played.
					int num2 = r.Win + r.Loss;
					int num3 = r2.Win + r2.Loss;
					int num4;
					if (num3 != 0)
					{
						num4 = 1;
					}
					else
					{
						num4 = 0;
					}
					int num5;
					if (num2 != 0)
					{
						num5 = 1;
					}
					else
					{
						num5 = 0;
					}
					num = num4 - num5;
					if (num == 0)
					{
						// Last record tie-break: fewer losses first when sorting by wins, fewer
						// wins first when sorting by losses.
						num = ((SortMode != 3) ? (r.Win - r2.Win) : (r.Loss - r2.Loss));
					}
					break;
				}
				case SortKey.Point:
					// Positive when i has more points, so lower point totals sort first.
					num = player3.CurPoint(true) - player4.CurPoint(true);
					break;
				}
				// Shared tie-breaks: lower BestRank for this Mode, then lower PriCare[4], then
				// name; the name step is skipped for sort mode 1.
				if (num == 0)
				{
					num = player.BestRank[Mode] - player2.BestRank[Mode];
					if (num == 0)
					{
						num = player3.PriCare[4] - player4.PriCare[4];
						if (num == 0 && SortMode != 1)
						{
							num = string.Compare(player3.Name, player4.Name, true);
						}
					}
				}
				if (num > 0)
				{
					Helpers.Swap<short>(ref this.EntrantOrder[i], ref this.EntrantOrder[j]);
				}
			}
		}
	}

	/// <summary>
	/// Turns a flat list position n into a bracket and sets State.SubDraw to the sub-draw within
	/// it. Finals, or a negative n, answer Brackets[0][0]. Year-end lists non-qualifying brackets
	/// first and qualifying ones after an offset of QualifierCount * 2; ongoing mode walks the
	/// events in bank order. In both modes a Winner2 event fills several consecutive positions, one
	/// per sub-draw, while other events fill one.
	/// </summary>
	internal Bracket SelectBracket(int n, int Mode, TourType ct, bool Qual, int Round, int TrnNum = 0)
	{
		bool qualif = false;
		if (this.State.Mode == DrawMode.Finals || n < 0)
		{
			this.State.SubDraw = 0;
			Assert.Check(this.State.Mode == DrawMode.Finals, string.Empty);
			return this.Brackets[0][0];
		}
		if (this.State.Mode == DrawMode.YearEnd)
		{
			// Positions from QualifierCount * 2 on name a qualifying bracket directly by its bank
			// number once the offset is removed.
			if (n >= this.QualifierCount * 2)
			{
				qualif = true;
				n -= this.QualifierCount * 2;
			}
			else
			{
				this.State.SubDraw = 0;
			}
			int i;
			for (i = 0; i < BracketCount; i++)
			{
				Bracket bnkAcce = this.Brackets[i][Mode];
				if (qualif)
				{
					if (bnkAcce.BnkNum == n && bnkAcce.Qualif == Qual)
					{
						break;
					}
				}
				else if (bnkAcce.BnkNum != -1)
				{
					TournamentCategory category = this.Categories[this.Banks[bnkAcce.BnkNum].Category];
					if (ct == TourType.Dontcare || category.Tour == ct)
					{
						if (category.Kind == CategoryKind.Winner2)
						{
							// A Winner2 bracket spans Draw/8 positions for mode 0 and Draw/2 for
							// mode 1. With Draw 16 and mode 0, n 3 skips its 2 positions and
							// carries on with n 1.
							int num = bnkAcce.Draw / ((Mode == 1) ? 2 : 8);
							if (n < num)
							{
								this.State.SubDraw = n;
								break;
							}
							n -= num;
						}
						else
						{
							if (n == 0)
							{
								this.State.SubDraw = 0;
								break;
							}
							n--;
						}
					}
				}
			}
			Assert.Check(i != BracketCount || !qualif, string.Empty);
			// When no bracket matched, bracket 44 is returned instead.
			if (i == BracketCount)
			{
				i = 44;
			}
			return this.Brackets[i][Mode];
		}
		Assert.Check(this.State.Mode == DrawMode.OnGoing, string.Empty);
		int num2 = n;
		// Shift binds looser than subtraction, so this is 1 << (NbRound - 1), e.g. 16 when stage 0
		// has 5 rounds; the stage-1 Winner2 case below scales it.
		int trnCatWeek = 1 << this.Stages[0].NbRound - 1;
		this.State.SubDraw = 0;
		int j;
		// num2 is the target position and j the current event; each Winner2 event uses num3 extra
		// positions beyond its own, so later targets are pulled back by that amount.
		for (j = 0; j <= num2; j++)
		{
			if (j >= this.BankCount)
			{
				Assert.Check(j < this.BankCount, string.Empty);
				return this.ONGbtBnkAcceList(j - 1, Mode, Qual, Round, TrnNum, true);
			}
			Tournament bnkid = this.SelectEvent(j);
			if (this.Categories[bnkid.Category].Kind == CategoryKind.Winner2)
			{
				int num3;
				if (bnkid.DavisRound == 0 || bnkid.DavisRound > this.Stages[1].NbRound)
				{
					// Sub-draw count for an event outside stage 1's rounds: stage 0 at 5 rounds
					// and DavisRound 0 give 1 << 4 = 16.
					num3 = 1 << this.Stages[0].NbRound - bnkid.DavisRound - 1;
				}
				else
				{
					num3 = trnCatWeek << this.Stages[1].NbRound - bnkid.DavisRound;
					if (bnkid.DavisRound < this.Stages[1].NbRound)
					{
						num3 >>= 1;
					}
				}
				// Minus one because the event's first sub-draw is position j itself.
				num3--;
				// The target lies inside this event: with num3 15, j 0 and n 3, SubDraw becomes 3,
				// and the j++ here with the j-- below leaves j on this event.
				if (num2 - num3 <= j)
				{
					this.State.SubDraw = num2 - j;
					j++;
					break;
				}
				num2 -= num3;
			}
		}
		// Both exits leave j one past the chosen event, so step back.
		j--;
		return this.ONGbtBnkAcceList(j, Mode, Qual, Round, TrnNum, true);
	}

	/// <summary>
	/// Ids below 520 are translated through GroundIds; the unsigned cast sends negative ids through
	/// unchanged, along with those of 520 and above.
	/// </summary>
	internal int MapGround(int a)
	{
		return ((uint)a >= 520u) ? a : this.GroundIds[a];
	}

	/// <summary>
	/// Reads the view parameters from ThisLink, selects the bracket, and writes what the draw sheet
	/// shows into State.Data and the RoundNN settings sections. Parameters 0 to 9 give position,
	/// sex, tour, scroll round, visible rounds, qualifying, section name, scroll write-back, lines
	/// per page and scroll; parameter 10 is passed as SelectBracket's Round. For Winner2 events it
	/// may rewrite parameter 0 and call itself again.
	/// </summary>
	internal void LoadView(MenuItem.ActionEntry ThisLink)
	{
		bool flag = ThisLink.Parameters.GetBool(7);
		this.State.TrnNum = ThisLink.Parameters.GetInt(0);
		this.State.Sex = Mathf.Clamp(ThisLink.Parameters.GetInt(1), 0, 1);
		this.State.Tour = (TourType)Mathf.Clamp(ThisLink.Parameters.GetInt(2), -1, 1);
		this.State.NbScrollRound = ThisLink.Parameters.GetInt(3);
		this.State.NbRound = ThisLink.Parameters.GetInt(4);
		this.State.Qualif = ThisLink.Parameters.GetBool(5);
		this.State.BPP = ThisLink.Parameters.GetInt(8);
		this.State.Scroll = ThisLink.Parameters.GetInt(9);
		int odds = ThisLink.Parameters.GetInt(10);
		string label = ThisLink.Parameters.GetString(6);
		this.State.Data = Helpers.Settings.GetSection(label, true, false);
		int pri;
		int num4;
		int num11 = 0;
		this.State.BnkAcce = this.SelectBracket(this.State.TrnNum, this.State.Sex, this.State.Tour, this.State.Qualif, odds, 1);
		Tournament bnkid = this.SelectEvent(this.State.BnkAcce.BnkNum);
		int num5;
		if (this.State.BnkAcce.BnkNum != -1)
		{
			num5 = bnkid.Category;
		}
		else
		{
			num5 = 0;
		}
		TournamentCategory category = this.Categories[num5];
		// Finals pick the stage by the requested qualifying flag; other modes use the selected
		// bracket's own flag.
		Stage bnkPattern = this.Stages[((this.State.Mode == DrawMode.Finals) ? this.State.Qualif : this.State.BnkAcce.Qualif) ? 1 : 0];
		// Only Runner events keep records: year-end reads them from the event for this sex, other
		// modes from the bracket.
		if (category.Kind == CategoryKind.Runner)
		{
			if (this.State.Mode == DrawMode.YearEnd)
			{
				this.State.Records = bnkid.Records[this.State.Sex];
			}
			else
			{
				this.State.Records = this.State.BnkAcce.Records;
			}
		}
		else
		{
			this.State.Records = null;
		}
		this.State.Data.SetDouble("TrnBnkNum", (double)this.State.BnkAcce.BnkNum, Helpers.Settings);
		this.State.Data.SetDouble("DavisRound", -1.0, Helpers.Settings);
		this.State.Data.SetDouble("TrnLastYear", 0.0, Helpers.Settings);
		this.State.Data.SetDouble("JuniorTour", (double)(int)category.Tour, Helpers.Settings);
		bool refreshed = false;
		bool qualif;
		int num17 = -1;
		// num is the current round (Group2 when set). With the CpuMatch view setting outside
		// finals, it is remembered in num17 and reset to 0 so the sheet starts at round 0.
		int num = (this.State.BnkAcce.Group2 != -1) ? this.State.BnkAcce.Group2 : this.State.BnkAcce.Round;
		if (Helpers.Settings.GetBool("CpuMatch", "View", false) && this.State.Mode != DrawMode.Finals)
		{
			num17 = num;
			num = 0;
		}
		// num7 counts rounds from the current one to the last: NbRound 7 and round 2 give 6, and
		// with 4 visible rounds the scroll num15 becomes 2.
		int num7 = this.State.BnkAcce.NbRound + 1 - num;
		int num15 = Mathf.Max(0, num7 - this.State.NbRound);
		if (this.State.Mode == DrawMode.Finals)
		{
			this.State.Data.SetDouble("TrnName", -1.0, Helpers.Settings);
			// With stage 0's round at -1 and a non-zero week offset, the report is dated week 52
			// of the previous report year.
			if (this.Stages[0].Round == -1 && this.Calendar.WeekOffset != 0)
			{
				this.State.Data.SetDouble("TrnWeek", 52.0, Helpers.Settings);
				this.State.Data.SetDouble("TrnYear", (double)(this.Calendar.ReportWeek - 1), Helpers.Settings);
			}
			else
			{
				this.State.Data.SetDouble("TrnWeek", (double)this.Calendar.LastWeek, Helpers.Settings);
				this.State.Data.SetDouble("TrnYear", (double)this.Calendar.ReportWeek, Helpers.Settings);
			}
			this.State.Data.SetDouble("Group", 0.0, Helpers.Settings);
			this.State.Data.SetDouble("Ground", -1.0, Helpers.Settings);
			this.State.Data.SetDouble("SurfaceType", -1.0, Helpers.Settings);
			this.State.Data.SetDouble("CatType", 3.0, Helpers.Settings);
			this.State.Data.SetString("CatName", category.Format.ToText(false), Helpers.Settings);
			this.State.Data.SetDouble("Draw", (double)bnkPattern.SetCount, Helpers.Settings);
			this.State.Data.SetDouble("Team0", -1.0, Helpers.Settings);
			this.State.Data.SetDouble("Win", -2.0, Helpers.Settings);
			num = bnkPattern.Round;
			// A hosting first team shows one more round.
			if (bnkPattern.Roles[0] == Stage.TeamRole.Host)
			{
				num--;
			}
			num7 = bnkPattern.NbRound + 1 - num;
			num15 = Mathf.Max(0, num7 - this.State.NbRound);
			// No first team chosen yet means nothing to draw; refreshed leads to the empty-view
			// exit below.
			if (bnkPattern.Team[0].Country == -1)
			{
				refreshed = true;
			}
			this.State.NbDrawPage = bnkPattern.NbRound;
			this.State.TrueNbDrawPage = bnkPattern.NbRound;
			this.State.CatType = CategoryKind.Finals;
			qualif = this.State.Qualif;
		}
		else
		{
			if (this.State.BnkAcce.BnkNum == -1)
			{
				flag = false;
				this.State.Data.SetDouble("TrnName", -1.0, Helpers.Settings);
			}
			else
			{
				// In ongoing mode, marks an event whose week has not yet been reached; a
				// qualifying bracket counts one week later.
				if (this.State.Mode == DrawMode.OnGoing && bnkid.Week >= this.Calendar.Week + (this.State.BnkAcce.Qualif ? 1 : 0))
				{
					this.State.Data.SetDouble("TrnLastYear", 1.0, Helpers.Settings);
				}
				this.State.Data.SetString("TrnName", bnkid.Name, Helpers.Settings);
				this.State.Data.SetDouble("Group", 0.0, Helpers.Settings);
				this.State.Data.SetDouble("CatType", (double)(int)category.TypeRank, Helpers.Settings);
				this.State.Data.SetString("CatName", category.Format.ToText(false), Helpers.Settings);
				// Scrolls forward past leading rounds whose slot count exceeds half a page, one
				// round per step. It never goes past num7 - 1 or past the round being checked.
				for (num4 = 0; num4 < this.State.NbRound; num4++)
				{
					if (num15 >= num7 - 1)
					{
						break;
					}
					pri = this.CountSlots(this.State.BnkAcce, num4, false);
					if (pri <= this.State.BPP * 0.5f)
					{
						break;
					}
					if (num15 < num4 + 1)
					{
						num15++;
					}
				}
				if (category.Kind == CategoryKind.Winner2)
				{
					if (this.State.BnkAcce.Qualif)
					{
						// A qualifying Winner2 event with DavisRound 0 shows only its first
						// sub-draw. A later position moves back to it, or, when stepping forward
						// from a qualifying view, moves past the event's remaining positions. The
						// view then reloads with the new parameter 0.
						if (bnkid.DavisRound == 0 && this.State.SubDraw != 0)
						{
							ExpressionEvaluator.TableNode numberInput = ThisLink.Parameters.GetNode(0).Data as ExpressionEvaluator.TableNode;
							if (numberInput != null)
							{
								if (!this.LastQualif || this.State.TrnNum < this.LastTrnNum)
								{
									this.State.TrnNum -= this.State.SubDraw;
								}
								else
								{
									Assert.Check(this.State.TrnNum > this.LastTrnNum, string.Empty);
									num4 = 1 << this.Stages[0].NbRound - 1;
									Assert.Check(num4 > this.State.SubDraw, string.Empty);
									// With 16 positions per event and SubDraw 3, TrnNum grows by
									// 13, landing on the next event.
									this.State.TrnNum += num4 - this.State.SubDraw;
								}
								numberInput.Lookup.SetDouble((double)this.State.TrnNum, -1);
								this.LoadView(ThisLink);
								return;
							}
						}
						// The sub-draw count halves per DavisRound and halves again before the
						// stage's last round: SetCount 32, DavisRound 1 and 5 rounds give 8.
						num4 = bnkPattern.SetCount >> bnkid.DavisRound;
						if (bnkid.DavisRound < bnkPattern.NbRound)
						{
							num4 >>= 1;
						}
						this.State.Data.SetDouble("NbSubDraw", (double)num4, Helpers.Settings);
						if (bnkid.DavisRound != 0)
						{
							int num8 = this.GetAnnualCategoryDavis(bnkPattern.NbRound - bnkid.DavisRound + 1, this.State.BnkAcce.Qualif, this.State.Sex, bnkid, false, 0);
							this.State.Data.SetDouble("DavisRound", (double)num8, Helpers.Settings);
						}
					}
					else
					{
						// Only the first num16 sub-draws of a non-qualifying Winner2 event are
						// shown. A position beyond them moves back to the last shown one or
						// forward past the event, then the view reloads.
						int num16 = 1 << bnkPattern.NbRound - bnkid.DavisRound - 1;
						if (this.State.SubDraw >= num16)
						{
							ExpressionEvaluator.TableNode numberInput2 = ThisLink.Parameters.GetNode(0).Data as ExpressionEvaluator.TableNode;
							if (numberInput2 != null)
							{
								if (this.LastQualif || this.State.TrnNum < this.LastTrnNum)
								{
									this.State.TrnNum -= this.State.SubDraw - num16 + 1;
								}
								else
								{
									Assert.Check(this.State.TrnNum > this.LastTrnNum, string.Empty);
									num4 = this.Stages[1].SetCount >> bnkid.DavisRound;
									if (bnkid.DavisRound < this.Stages[1].NbRound)
									{
										num4 >>= 1;
									}
									Assert.Check(num4 > this.State.SubDraw, string.Empty);
									this.State.TrnNum += num4 - this.State.SubDraw;
								}
								numberInput2.Lookup.SetDouble((double)this.State.TrnNum, -1);
								this.LoadView(ThisLink);
								return;
							}
						}
						int annualCategoryDavis = this.GetAnnualCategoryDavis(bnkPattern.NbRound - bnkid.DavisRound, this.State.BnkAcce.Qualif, this.State.Sex, bnkid, false, 0);
						this.State.Data.SetDouble("DavisRound", (double)annualCategoryDavis, Helpers.Settings);
						this.State.Data.SetDouble("NbSubDraw", (double)num16, Helpers.Settings);
					}
					// Sex 0 shows 4 rows per sub-draw and sex 1 shows one row; num17 is dropped so
					// the CpuMatch shift is not applied.
					if (this.State.Sex == 0)
					{
						num7 = 4;
						this.State.Data.SetDouble("Draw", 4.0, Helpers.Settings);
						num17 = -1;
					}
					else
					{
						num7 = 1;
						this.State.Data.SetDouble("Draw", 2.0, Helpers.Settings);
						num17 = -1;
					}
					// Counts won matches per side across both sexes' brackets for this sub-draw.
					// The other sex's bracket is selected again for the same position; in year-end
					// it is found by bank number plus the qualifier offset.
					pointTotals[0] = pointTotals[1] = 0;
					for (int i = 0; i < 2; i++)
					{
						int nbMatch = ((i == 0) ? 4 : 1);
						num11 = ((i == 0) ? 4 : 2);
						Bracket bnkAcce;
						if (i != this.State.Sex)
						{
							if (this.State.Mode == DrawMode.YearEnd)
							{
								bnkAcce = this.SelectBracket(this.State.BnkAcce.BnkNum + this.QualifierCount * 2, i, this.State.Tour, this.State.BnkAcce.Qualif, odds, 0);
							}
							else
							{
								bnkAcce = this.SelectBracket(this.State.TrnNum, i, this.State.Tour, this.State.BnkAcce.Qualif, odds, 0);
							}
						}
						else
						{
							bnkAcce = this.State.BnkAcce;
						}
						for (num4 = 0; num4 < nbMatch; num4++)
						{
							// The match index is the sub-draw base plus match 0 or 1, and matches
							// 2 and 3 sit Draw/4 further on. For sex 0 with SubDraw 2 this reads
							// 4, 5, 4 + Draw/4 and 5 + Draw/4.
							int num12 = (num4 & 1) + this.State.SubDraw * (num11 >> 1);
							if (num4 >= 2)
							{
								num12 += bnkAcce.Draw / 4;
							}
							if (bnkAcce.Match[num12].Winner != -1)
							{
								pointTotals[bnkAcce.Match[num12].Winner]++;
							}
						}
					}
					num11 = ((this.State.Sex == 0) ? 4 : 2);
					this.State.Data.SetDouble("Point0", (double)pointTotals[0], Helpers.Settings);
					this.State.Data.SetDouble("Point1", (double)pointTotals[1], Helpers.Settings);
					// Team names come from the countries of the sub-draw's first two players; an
					// empty slot clears Team0 and stops.
					for (num4 = 0; num4 < 2; num4++)
					{
						pri = this.State.BnkAcce.GetPlayer(this.State.SubDraw * num11 + num4);
						if (pri <= -1)
						{
							this.State.Data.SetDouble("Team0", -1.0, Helpers.Settings);
							break;
						}
						int country = this.GetPlayer(pri).Country;
						this.State.Data.SetString((num4 != 0) ? "Team1" : "Team0", this.Countries[country].Notes, Helpers.Settings);
					}
					this.State.NbDrawPage = num11 - 1;
					this.State.Data.SetDouble("Ground", (double)this.MapGround(this.State.BnkAcce.Ground[this.State.SubDraw]), Helpers.Settings);
					this.State.Data.SetDouble("SurfaceType", (double)this.SurfaceTypes[this.State.BnkAcce.Ground[this.State.SubDraw]], Helpers.Settings);
					this.State.Data.SetDouble("SubDraw", (double)this.State.SubDraw, Helpers.Settings);
					this.State.Data.SetDouble("TrnWeek", (double)(MathUtil.WrapIndex(bnkid.Week - 1, 52) + 1), Helpers.Settings);
					this.State.Data.SetDouble("TrnYear", (double)(this.State.BnkAcce.Year + this.Calendar.StartYear), Helpers.Settings);
				}
				else
				{
					this.State.NbDrawPage = this.State.BnkAcce.NbRound;
					this.State.Data.SetDouble("Draw", (double)this.State.BnkAcce.Draw, Helpers.Settings);
					this.State.Data.SetDouble("Ground", (double)this.MapGround(bnkid.Ground), Helpers.Settings);
					this.State.Data.SetDouble("SurfaceType", (double)this.SurfaceTypes[bnkid.Ground], Helpers.Settings);
					this.State.Data.SetDouble("Team0", -1.0, Helpers.Settings);
					// The qualifying bracket is dated a week before the event, and when that lands
					// on week 52 the year is one less.
					int trnWeek = MathUtil.WrapIndex(bnkid.Week - (this.State.Qualif ? 1 : 0) - 1, 52) + 1;
					this.State.Data.SetDouble("TrnWeek", (double)trnWeek, Helpers.Settings);
					int num14 = this.State.BnkAcce.Year + this.Calendar.StartYear;
					if (this.State.Qualif && trnWeek == 52)
					{
						num14--;
					}
					this.State.Data.SetDouble("TrnYear", (double)num14, Helpers.Settings);
					if (category.Kind == CategoryKind.Runner)
					{
						// Runner events show Draw/2 - 1 group pages ahead of the knockout rounds.
						// num15 is set to that count when more rounds remain than there are group
						// pages, else to one less.
						this.State.YeGrPartNum = this.State.BnkAcce.Draw / 2 - 1;
						if (this.State.BnkAcce.Group2 != this.State.BnkAcce.Round && num7 == this.State.YeGrPartNum + 1)
						{
							num7 = this.State.YeGrPartNum;
							num17 = -1;
						}
						this.State.NbDrawPage += this.State.YeGrPartNum;
						if (num7 > this.State.YeGrPartNum)
						{
							num15 = this.State.YeGrPartNum;
						}
						else
						{
							num15 = this.State.YeGrPartNum - 1;
						}
					}
				}
			}
			// Brackets with no bank or no rounds get the empty view too.
			if (this.State.BnkAcce.BnkNum == -1 || this.State.BnkAcce.NbRound <= 0)
			{
				refreshed = true;
			}
			this.State.TrueNbDrawPage = this.State.BnkAcce.NbRound;
			this.State.CatType = category.Kind;
			qualif = this.State.BnkAcce.Qualif;
			this.State.Data.SetDouble("Win", -1.0, Helpers.Settings);
		}
		// Kept for the next call's sub-draw skipping.
		this.LastQualif = this.State.BnkAcce.Qualif;
		this.LastTrnNum = this.State.TrnNum;
		// Empty view: counts are zeroed, NbDrawPage is -1, and no RoundNN rows are written.
		if (refreshed)
		{
			this.State.TrueNbDrawPage = 0;
			this.State.Data.SetDouble("NbTotalRound", 0.0, Helpers.Settings);
			this.State.Data.SetDouble("NbScrollRound", 0.0, Helpers.Settings);
			this.State.Data.SetDouble("NbRound", 0.0, Helpers.Settings);
			this.State.Data.SetDouble("NbPlayer", 0.0, Helpers.Settings);
			this.State.Data.SetDouble("NbDrawPage", -1.0, Helpers.Settings);
			return;
		}
		// With parameter 7 set, the scroll round is recomputed and written back to parameter 3.
		if (flag)
		{
			ExpressionEvaluator.TableNode numberInput3 = ThisLink.Parameters.GetNode(3).Data as ExpressionEvaluator.TableNode;
			if (numberInput3 != null)
			{
				// Undoes the CpuMatch shift so the count runs from the current round.
				if (num17 != -1)
				{
					num7 -= num17;
				}
				if (this.State.CatType == CategoryKind.Runner)
				{
					if (num7 > this.State.YeGrPartNum)
					{
						this.State.NbScrollRound = this.State.YeGrPartNum;
					}
					else
					{
						this.State.NbScrollRound = Mathf.Max(0, this.State.TrueNbDrawPage - this.State.BnkAcce.Round - 1);
					}
				}
				else
				{
					this.State.NbScrollRound = Mathf.Max(0, num7 - this.State.NbRound);
				}
				numberInput3.Lookup.SetDouble((double)this.State.NbScrollRound, -1);
			}
		}
		this.State.Data.SetDouble("NbTotalRound", (double)this.State.TrueNbDrawPage, Helpers.Settings);
		this.State.Data.SetDouble("NbScrollRound", (double)num15, Helpers.Settings);
		// The NbRound written is the rounds remaining after the scroll, not the visible count.
		this.State.Data.SetDouble("NbRound", (double)(num7 - this.State.NbScrollRound), Helpers.Settings);
		this.State.Data.SetDouble("Loss", -1.0, Helpers.Settings);
		this.State.Data.SetDouble("PartnerNum", -1.0, Helpers.Settings);
		ThisLink.Parameters.GetNode(5).SetBool(qualif);
		bool flag2 = false;
		num = this.State.NbScrollRound;
		// flag2 marks an in-between row. Winner2 alternates full and half rows, starting on a half
		// row when the scroll is odd; Runner group pages count round 0's slots once here.
		if (this.State.CatType == CategoryKind.Winner2)
		{
			flag2 = !((num & 1) == 0);
		}
		else if (this.State.CatType == CategoryKind.Runner && num < this.State.YeGrPartNum)
		{
			num11 = this.CountSlots(this.State.BnkAcce, 0, false);
			this.State.Data.SetDouble("Group", 1.0, Helpers.Settings);
		}
		int num18 = -1;
		int num19 = -1;
		// Writes one RoundNN section per visible row, with num as the bracket round the row shows.
		for (num4 = 0; num4 < this.State.NbRound; num4++)
		{
			string text = "Round" + num4.ToString("D2");
			if (!flag2)
			{
				if (this.State.CatType == CategoryKind.Winner2)
				{
					flag2 = true;
				}
				else if (this.State.CatType == CategoryKind.Runner && num < this.State.YeGrPartNum)
				{
					flag2 = true;
				}
				else
				{
					num11 = this.CountSlots(this.State.BnkAcce, num, false);
				}
				Helpers.Settings.SetFloat(text, "NbPlayer", (double)num11);
				if (num == this.State.NbScrollRound)
				{
					this.State.Data.SetDouble("NbPlayer", (double)num11, Helpers.Settings);
					// Pages come from a ceiling division: 20 players at 8 lines per page give 3.
					this.State.Data.SetDouble("NbDrawPage", (double)((num11 + this.State.BPP - 1) / this.State.BPP), Helpers.Settings);
					this.State.BestSeed = 0;
					// BestSeed counts how often the first row's players can be doubled and still
					// fit a page. 4 players with BPP 16 give 2, and ResolveSlotWithFlag then
					// spaces column rd every 1 << (rd + BestSeed) lines.
					if (num11 * 2 <= this.State.BPP && num11 != 0)
					{
						Helpers.Settings.SetFloat(text, "Odd", 1.0);
						pri = num11;
						while (pri * 2 <= this.State.BPP)
						{
							this.State.BestSeed++;
							pri <<= 1;
						}
					}
					else
					{
						Helpers.Settings.SetFloat(text, "Odd", 0.0);
					}
				}
				else
				{
					Helpers.Settings.SetFloat(text, "Odd", 1.0);
				}
				if (this.State.CatType == CategoryKind.Winner2)
				{
					// Winner2 rows get Round 9 for the very first row, 8 while below num11, else
					// -1.
					pri = num4 + this.State.NbScrollRound;
					if (pri == 0)
					{
						pri = 9;
					}
					else if (pri < num11)
					{
						pri = 8;
					}
					else
					{
						pri = -1;
					}
				}
				else
				{
					pri = this.GetAnnualCategoryDavis(this.State.TrueNbDrawPage - num, qualif, this.State.Sex, bnkid, this.State.Mode == DrawMode.Finals, 0);
					// Runner rows that cross from group pages into the knockout, or that are the
					// last visible group row, get Round -1.
					if (this.State.CatType == CategoryKind.Runner && ((this.State.NbScrollRound < this.State.YeGrPartNum && num >= this.State.YeGrPartNum) || (num < this.State.YeGrPartNum && num4 == this.State.NbRound - 1)))
					{
						pri = -1;
					}
					if (pri != -1 && this.State.Mode != DrawMode.Finals)
					{
						int num20;
						// Round 0 reads score column 7; later rounds read the column for the
						// rounds remaining.
						if (num == 0)
						{
							num20 = 7;
						}
						else
						{
							num20 = this.State.TrueNbDrawPage - num;
						}
						num18 = category.RoundScores[(int)category.Tour][0][qualif ? 1 : 0][num20];
						num19 = category.RoundScores[(int)category.Tour][1][qualif ? 1 : 0][num20];
						Helpers.Settings.SetFloat(text, "EntryPoint", (double)num18);
						Helpers.Settings.SetFloat(text, "RacePoint", (double)num19);
					}
					// Only full rows outside Winner2 advance the bracket round; half rows keep it.
					num++;
				}
				Helpers.Settings.SetFloat(text, "Round", (double)pri);
			}
			else
			{
				// A half row shows half the players of the row before, with Round 0 unless it lies
				// beyond NbDrawPage.
				Helpers.Settings.SetFloat(text, "NbPlayer", (double)(num11 >> 1));
				Helpers.Settings.SetFloat(text, "Odd", 1.0);
				Helpers.Settings.SetFloat(text, "Round", (num4 + this.State.NbScrollRound > this.State.NbDrawPage) ? -1.0 : 0.0);
				flag2 = false;
				Helpers.Settings.SetFloat(text, "EntryPoint", -1.0);
			}
		}
		// Rows beyond the visible ones, up to Round04, are blanked with Round -1.
		for (; num4 < 5; num4++)
		{
			string text2 = "Round" + num4.ToString("D2");
			Helpers.Settings.SetFloat(text2, "Round", -1.0);
		}
		// RoundPoint carries the points of the last row that set them, or -1.
		Helpers.Settings.SetFloat("RoundPoint", "Entry", (double)num18);
		Helpers.Settings.SetFloat("RoundPoint", "Race", (double)num19);
	}

	/// <summary>
	/// Returns the first slot holding player pno, or -1 when absent. By default only first-round
	/// slots are searched; with all, every slot of NbMatch matches is.
	/// </summary>
	internal int IndexOfPlayer(Bracket ba, int pno, bool all = false)
	{
		int num = all ? (ba.NbMatch * 2) : this.CountSlots(ba, 0, true);
		for (int i = 0; i < num; i++)
		{
			if (ba.GetPlayer(i) == pno)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Builds text such as "6/4 7/6(5)" from up to five sets, stopping at the first set whose first
	/// value is -1. Games are stored from side 0, so they are swapped to put the winner's games
	/// first when side 1 won. A third value other than -1 is a tie-break in brackets. With
	/// decodewo, a walkover replaces the whole text and a retirement appends a localized suffix.
	/// </summary>
	internal string FormatScore(Match2 ba, bool decodewo = true)
	{
		string text = string.Empty;
		for (int num = 0; num < 5; num++)
		{
			int num2 = ba.Score[num][0];
			int num3 = ba.Score[num][1];
			int num4 = ba.Score[num][2];
			if (num2 == -1)
			{
				break;
			}
			if (ba.Winner != 0)
			{
				Helpers.Swap<int>(ref num2, ref num3);
			}
			if (num != 0)
			{
				text += ' ';
			}
			if (num4 != -1)
			{
				text += $"{num2}/{num3}({num4})";
			}
			else
			{
				text += $"{num2}/{num3}";
			}
		}
		if (decodewo)
		{
			if (ba.Wo)
			{
				text = Localization.GetText("DB_WO", true, 0);
			}
			else if (ba.Retired)
			{
				text += Localization.GetText("DB_Retired", true, 0);
			}
		}
		return text;
	}

	/// <summary>
	/// Number of slots shown in round rd. Standings (TopSeeds in finals) holds cumulative match
	/// offsets per round, so a round has twice its match count in slots: Standings 0 and 8 give 16
	/// slots in round 0. The round at NbRound shows its difference alone, and later rounds give 0.
	/// </summary>
	internal int CountSlots(Bracket ba, int rd, bool all = false)
	{
		if (this.State.Mode == DrawMode.Finals)
		{
			Stage bnkPattern = this.Stages[this.State.Qualif ? 1 : 0];
			if (rd == bnkPattern.NbRound)
			{
				return bnkPattern.TopSeeds[rd] - bnkPattern.TopSeeds[rd - 1];
			}
			if (rd < bnkPattern.NbRound)
			{
				return (bnkPattern.TopSeeds[rd + 1] - bnkPattern.TopSeeds[rd]) * 2;
			}
			return 0;
		}
		TournamentCategory category = this.Categories[this.Banks[ba.BnkNum].Category];
		// Winner2 sub-draw rows: even rows hold 4 players for sex 0 or 2 for sex 1, odd rows half
		// that, and rows from that count on are empty.
		if (category.Kind == CategoryKind.Winner2 && !all)
		{
			int num = (this.State.Sex == 0) ? 4 : 2;
			if (rd >= num)
			{
				return 0;
			}
			if ((rd & 1) != 0)
			{
				return num >> 1;
			}
			return num;
		}
		if (rd == ba.NbRound)
		{
			return ba.Standings[rd] - ba.Standings[rd - 1];
		}
		if (rd < ba.NbRound)
		{
			return (ba.Standings[rd + 1] - ba.Standings[rd]) * 2;
		}
		return 0;
	}

	/// <summary>
	/// Same as ResolveSlotWithFlag, discarding the flag.
	/// </summary>
	internal int ResolveSlot(Bracket ba, int rd, int scroll, ref int n, int odds)
	{
		bool mba2;
		return this.ResolveSlotWithFlag(ba, rd, scroll, ref n, odds, out mba2);
	}

	/// <summary>
	/// Maps page line n in visible column rd (bracket round rd + scroll) to a player index, or -6
	/// when the line holds no slot. A slot in column rd sits every 1 &lt;&lt; (rd + BestSeed)
	/// lines, centred in its block, with odds added before scaling. On success n is left as the
	/// index of the earlier match that fed the slot, or -1 when rd is 0.
	/// </summary>
	internal int ResolveSlotWithFlag(Bracket ba, int rd, int scroll, ref int n, int odds, out bool mba2)
	{
		int btMatch = this.CountSlots(ba, rd + scroll, false);
		mba2 = false;
		if (this.State.Mode == DrawMode.Finals)
		{
			Stage bnkPattern = this.Stages[this.State.Qualif ? 1 : 0];
			int num = (1 << rd + this.State.BestSeed) - 1;
			n -= num / 2;
			if ((n & num) != 0)
			{
				return -6;
			}
			n += odds;
			n >>= rd + this.State.BestSeed;
			if (n >= btMatch)
			{
				return -6;
			}
			int num2 = bnkPattern.TopSeeds[rd + scroll] * 2 + n;
			short[] players = bnkPattern.Match[num2 >> 1].Player;
			// In qualifying finals, a match with -2 on one side shows the other side only when it
			// is at least 1 << (stage 0 rounds - 1); two -2 sides show nothing.
			if (this.State.Qualif && (players[0] == -2 || players[1] == -2))
			{
				if (players[0] == -2 && players[1] == -2)
				{
					return -6;
				}
				int num3 = (players[0] == -2) ? players[1] : players[0];
				int num4 = 1 << this.Stages[0].NbRound - 1;
				if (num3 < num4)
				{
					return -6;
				}
			}
			num2 = players[num2 & 1];
			if (rd != 0)
			{
				n += bnkPattern.TopSeeds[rd + scroll - 1];
			}
			else
			{
				n = -1;
			}
			return num2;
		}
		TournamentCategory category = this.Categories[this.Banks[ba.BnkNum].Category];
		if (category.Kind == CategoryKind.Winner2)
		{
			// Winner2 parity: odd columns use twice the stride and half the slots.
			int half = (rd + scroll) & 1;
			int num5 = (1 << half + this.State.BestSeed) - 1;
			n -= num5 / 2;
			if ((n & num5) != 0)
			{
				return -6;
			}
			n += odds;
			n >>= half + this.State.BestSeed;
			if (n >= btMatch)
			{
				return -6;
			}
			// Columns 2 and up read the second half of the draw, shifted by Draw/2 (Draw/4 on odd
			// columns), and each sub-draw owns btMatch slots.
			if (rd + scroll >= 2)
			{
				n += ba.Draw / 2 >> half;
			}
			n += this.State.SubDraw * btMatch;
			int num6 = ba.GetPlayer(ba.Standings[half] * 2 + n);
			if (rd != 0 && half != 0)
			{
				n += ba.Standings[half - 1];
			}
			else
			{
				n = -1;
			}
			return num6;
		}
		// Runner group stage: each bracket round takes two columns, even ones showing players and
		// odd ones showing match winners; an even last visible column shows nothing.
		if (category.Kind == CategoryKind.Runner && scroll < this.State.YeGrPartNum)
		{
			if (rd + scroll * 2 >= this.State.YeGrPartNum * 2)
			{
				return -6;
			}
			int num7 = rd & 1;
			if (rd == this.State.NbRound - 1 && num7 == 0)
			{
				return -6;
			}
			int num8 = (1 << num7 + this.State.BestSeed) - 1;
			n -= num8 / 2;
			if ((n & num8) != 0)
			{
				return -6;
			}
			n += odds;
			n >>= num7 + this.State.BestSeed;
			// Collapses the column pair back to one bracket round.
			rd = rd + scroll * 2 >> 1;
			btMatch = this.CountSlots(ba, rd, false) >> num7;
			if (n >= btMatch)
			{
				return -6;
			}
			int num9;
			if (num7 != 0)
			{
				Match2 curMc2 = ba.Match[ba.Standings[rd] + n];
				// A winner column shows -1 until the match has a winner.
				num9 = ((curMc2.Winner == -1) ? (-1) : curMc2.Player[curMc2.Winner]);
				n += ba.Standings[rd];
			}
			else
			{
				num9 = ba.GetPlayer(ba.Standings[rd] * 2 + n);
				n = -1;
			}
			return num9;
		}
		int num10 = (1 << rd + this.State.BestSeed) - 1;
		int num11 = n - num10;
		// Special case for a flat non-qualifying draw in its second-to-last round, in one of the
		// first four columns. The line between the first two slots shows the second player of the
		// slot after the last round, sets mba2, and sets n to Standings[NbRound - 1] + 1.
		if (category.Kind == CategoryKind.Flat && !ba.Qualif && rd + scroll == ba.NbRound - 1 && (num11 & num10) == 0 && (num11 + odds >> rd + this.State.BestSeed) == 0 && rd < 4)
		{
			mba2 = true;
			n = ba.Standings[ba.NbRound - 1] + 1;
			return ba.GetPlayer(ba.Standings[ba.NbRound] * 2 + 1);
		}
		n -= num10 / 2;
		if ((n & num10) != 0)
		{
			return -6;
		}
		n += odds;
		n >>= rd + this.State.BestSeed;
		if (n >= btMatch)
		{
			return -6;
		}
		// Regular case: the slot index within the round is offset by twice the round's first match
		// index.
		int num12 = ba.GetPlayer(ba.Standings[rd + scroll] * 2 + n);
		if (rd != 0)
		{
			n += ba.Standings[rd + scroll - 1];
		}
		else
		{
			n = -1;
		}
		return num12;
	}
}
