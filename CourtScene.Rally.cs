internal partial class CourtScene
{
	/// <summary>
	/// Runs one frame of the rally in a fixed order. It advances the ball and lets doubles pairs
	/// split the next ball between them. It may trigger applause when the ball gets past the
	/// server's team, moves each occupied player and then ends the point when the ball is finished.
	/// Later steps read the ball state produced by Ball.UpdateBall, so that call must stay first.
	/// </summary>
	internal void UpdateBall()
	{
		Ball.UpdateBall();
		int index;
		// Returns 0 when Ball.Side has the same sign as Players[0].Direction or either is zero,
		// otherwise 1; the result indexes Flags2 and the player pair server and server + 2.
		int server = this.GetServerIndex();
		// IsReady is cleared just inside, so this split decision runs at most once until IsReady
		// is set true again. It needs a pending first bounce, MatchPhase.Rally and a PlayState of
		// 7 or more.
		if (Flags2[server] && IsReady && Ball.BounceSteps[0] != -1 && kq == MatchPhase.Rally && (int)no >= 7)
		{
			int firstIndex = server;
			int secondIndex = server + 2;
			// Slots server and server + 2 are the pair examined here; the swap makes a djw player
			// "first" whenever the partner is djv.
			if (Players[secondIndex].Profile.Soul == PlayerRole.djv && Players[firstIndex].Profile.Soul == PlayerRole.djw)
			{
				global::Helpers.Swap<int>(ref firstIndex, ref secondIndex);
			}
			AiController first = Players[firstIndex];
			AiController second = Players[secondIndex];
			global::Assert.Check(global::MathUtil.OppositeSign(first.PosX, second.PosX) || (first.Index & 1 ^ 1) != 0 || global::MathUtil.Abs(first.PosY) < 1189 || global::MathUtil.Abs(second.PosY) < 1189, string.Empty);
			IsReady = false;
			if (second.Profile.Soul != PlayerRole.djv)
			{
				// When the ball is above 275 at the pending bounce, both crossing points are taken
				// on the line at 640 (via Tuning.cmn) along first.Direction rather than at each
				// player's own y.
				bool highBall = Ball.GetTrajectoryPoint(Ball.PendingBounceIndex[0], false).Pos.z > 275;
				Scalar crossFirst, crossSecond;
				// The ball's path is the line from LastBouncePoint to Anchor4, and each crossing
				// is the x of that line at the chosen y. For example, LastBouncePoint (0, -1000)
				// and Anchor4 (200, 1000) give slope 0.1, and at y = 600 the crossing is (600 +
				// 1000) * 0.1 = 160.
				Scalar slope = (Ball.Anchor4.x - Ball.LastBouncePoint.x) / (Ball.Anchor4.y - Ball.LastBouncePoint.y);
				crossFirst = ((highBall ? global::Tuning.cmn(640 * first.Direction) : first.PosY) - Ball.LastBouncePoint.y) * slope + Ball.LastBouncePoint.x;
				crossSecond = ((highBall ? global::Tuning.cmn(640 * first.Direction) : second.PosY) - Ball.LastBouncePoint.y) * slope + Ball.LastBouncePoint.x;
				// A side flag is true when the path crosses that player's y on the same x half
				// (left or right) as the player.
				bool firstSide = global::MathUtil.SameSign(crossFirst, first.PosX);
				bool secondSide = global::MathUtil.SameSign(crossSecond, second.PosX);
				CourtScene.BallOutcome outcome = CourtScene.BallOutcome.None;
				// A pair standing at mixed depths is neither bothBack nor bothFront, so the
				// outcome stays None and no target changes.
				bool bothBack = global::MathUtil.Abs(first.PosY) >= 640 && global::MathUtil.Abs(second.PosY) >= 640;
				bool bothFront = global::MathUtil.Abs(first.PosY) < 640 && global::MathUtil.Abs(second.PosY) < 640;
				if (bothBack || bothFront)
				{
					// The estimated landing spot is Anchor4 moved by one eighth of BounceVelocity;
					// for example, Anchor4.x = 100 and BounceVelocity.x = 160 give landing.x =
					// 120.
					FixedVector landing = new FixedVector(Ball.Anchor4.x + (Ball.BounceVelocity.x >> 3), Ball.Anchor4.y + (Ball.BounceVelocity.y >> 3), (Scalar)0);
					// If the path is on second's half only, the result is ReturnInside (both back
					// and landing on the far x half from second) or ReturnOutside. If it is on
					// first's half only, the result is ReturnLine. If both or neither, it falls
					// through to the landing tests below.
					if (secondSide)
					{
						if (!firstSide)
						{
							if (bothBack && global::MathUtil.OppositeSign(landing.x, second.PosX))
							{
								outcome = CourtScene.BallOutcome.ReturnInside;
							}
							else
							{
								outcome = CourtScene.BallOutcome.ReturnOutside;
							}
						}
					}
					else if (firstSide)
					{
						outcome = CourtScene.BallOutcome.ReturnLine;
					}
					if (outcome == CourtScene.BallOutcome.None)
					{
						// Back-court tie-break by the landing x: on second's half and away from
						// first gives ReturnOutside, and on first's half only gives ReturnLine.
						// Any other case stays None for the distance test.
						if (bothBack)
						{
							if (global::MathUtil.SameSign(landing.x, second.PosX))
							{
								if (global::MathUtil.OppositeSign(landing.x, first.PosX))
								{
									outcome = CourtScene.BallOutcome.ReturnOutside;
								}
							}
							else if (global::MathUtil.SameSign(landing.x, first.PosX))
							{
								outcome = CourtScene.BallOutcome.ReturnLine;
							}
						}
						if (bothFront)
						{
							// Both at the net: the player whose x is nearer his crossing point
							// gets ReturnLine; an equal gap goes to ReturnOutside.
							Scalar gapFirst = global::MathUtil.Abs(crossFirst - first.PosX);
							Scalar gapSecond = global::MathUtil.Abs(crossSecond - second.PosX);
							if (gapFirst < gapSecond)
							{
								outcome = CourtScene.BallOutcome.ReturnLine;
							}
							else
							{
								outcome = CourtScene.BallOutcome.ReturnOutside;
							}
						}
						else if (outcome == CourtScene.BallOutcome.None)
						{
							// Last resort for a back-court pair: the smaller ccy() of landing
							// minus each player's Anchor5 decides, and ties go to ReturnOutside.
							Scalar distFirst = (landing - first.Anchor5).ccy();
							Scalar distSecond = (landing - second.Anchor5).ccy();
							if (distFirst < distSecond)
							{
								outcome = CourtScene.BallOutcome.ReturnLine;
							}
							else
							{
								outcome = CourtScene.BallOutcome.ReturnOutside;
							}
						}
					}
				}
				// ReturnInside and ReturnOutside re-aim first, while ReturnLine re-aims second.
				// ReturnInside changes nothing unless first is djw.
				if (outcome == CourtScene.BallOutcome.ReturnInside || outcome == CourtScene.BallOutcome.ReturnOutside)
				{
					if (first.Profile.Soul == PlayerRole.djw || outcome == CourtScene.BallOutcome.ReturnOutside)
					{
						first.StopMovement();
						if (first.Profile.Soul == PlayerRole.djw)
						{
							// The new x is ±256, with the sign from second.PosX < 0 XOR
							// secondSide. For example, second at x = -300 with secondSide true
							// gives false, so 256. The other player mirrors it unless his cyd flag
							// is set.
							first.ArcTarget.x = (Scalar)(second.PosX < 0 ^ secondSide ? -256 : 256);
							if ((second.Flags & StateFlags.cyd) == 0)
							{
								second.ArcTarget.x = (-first.ArcTarget.x);
							}
							// A target deeper than 640 may be pulled in to 540 along Direction by
							// a random draw. The threshold 1000 / (|LastVelocity.y| + 2000 + cost
							// * BaseStep) shrinks as the ball gets faster or the style's random
							// cost grows.
							if (global::MathUtil.Abs(first.ArcTarget.y) > 640)
							{
								Scalar cost = global::AiController.BaseCosts[(int)(byte)first.Style.Style] + global::AiController.CostScales[(int)(byte)first.Style.Style] * CGameTe.RandomFixedValue();
								if (CGameTe.RandomFixedValue() < 1000 / (global::MathUtil.Abs(Ball.LastVelocity.y) + 2000 + cost * BaseStep))
								{
									first.ArcTarget.y = (Scalar)(540 * first.Direction);
								}
							}
						}
					}
				}
				else if (outcome != CourtScene.BallOutcome.None)
				{
					second.StopMovement();
					second.ArcTarget.x = (Scalar)(first.PosX < 0 ^ firstSide ? -256 : 256);
					if ((first.Flags & StateFlags.cyd) == 0)
					{
						first.ArcTarget.x = (-second.ArcTarget.x);
					}
					if (global::MathUtil.Abs(second.ArcTarget.y) > 640)
					{
						Scalar cost = global::AiController.BaseCosts[(int)(byte)second.Style.Style] + global::AiController.CostScales[(int)(byte)second.Style.Style] * CGameTe.RandomFixedValue();
						if (CGameTe.RandomFixedValue() < 1000 / (global::MathUtil.Abs(Ball.LastVelocity.y) + 2000 + cost * BaseStep))
						{
							second.ArcTarget.y = (Scalar)(540 * first.Direction);
						}
					}
				}
			}
		}
		// A second pass over both teams keeps a djw partner covering the x half away from a djv
		// lead. It runs only while the partner is not in phase cya and is further from the ball in
		// y than an eighth of the ball's previous y speed.
		for (index = 0; index < 2; index++)
		{
			if (!Flags2[index])
			{
				continue;
			}
			int leadIndex = index;
			int partnerIndex = index + 2;
			if (Players[partnerIndex].Profile.Soul == PlayerRole.djv && Players[leadIndex].Profile.Soul == PlayerRole.djw)
			{
				global::Helpers.Swap<int>(ref leadIndex, ref partnerIndex);
			}
			AiController lead = Players[leadIndex];
			AiController partner = Players[partnerIndex];
			if (lead.Profile.Soul == PlayerRole.djv && partner.Profile.Soul == PlayerRole.djw && partner.fkr != PhaseKind.cya && global::MathUtil.Abs(partner.PosY - Ball.Y) > (global::MathUtil.Abs(Ball.PreviousVelocity.y) >> 3))
			{
				bool shifted = false;
				// When the lead is more than 100 behind the ball along Direction and not moving
				// forward at Percent(250) or more, the partner crosses to the ball's x half
				// (Anchor4.x of 0 counts as right). This happens only before the pending bounce
				// and only if the partner's AimTimer is -1000 or its LastScore is at most 0.
				if (lead.PosY * lead.Direction < Ball.Y * lead.Direction - 100 && lead.Velocity2.y * lead.Direction < global::Tuning.Percent(250))
				{
					if (Ball.BounceSteps[0] != -1 && Ball.BounceState == 0 && global::MathUtil.OppositeSign(partner.ArcTarget.x, Ball.Anchor4.x))
					{
						if (partner.AimTimer == -1000 || partner.LastScore <= 0)
						{
							partner.ArcTarget.x = (Scalar)(Ball.Anchor4.x >= 0 ? 256 : -256);
							shifted = true;
						}
					}
				}
				else if (lead.PosX > 64 && lead.Velocity2.x >= 0 && (lead.Phase != 0 || lead.Input >= 0) && partner.ArcTarget.x > 0)
				{
					partner.ArcTarget.x = (Scalar)(-256);
					shifted = true;
				}
				else if (lead.PosX < (-64) && lead.Velocity2.x <= 0 && (lead.Phase != 0 || lead.Input <= 0) && partner.ArcTarget.x < 0)
				{
					partner.ArcTarget.x = (Scalar)256;
					shifted = true;
				}
				if (shifted)
				{
					// After a shift, the lowest flag bit is cleared when the ball is on the
					// partner's side with a pending bounce and his new x agrees in sign with
					// Anchor4.x; otherwise cyd is set. AimTimer -1000 also satisfies the check on
					// later frames.
					if (Ball.Side * partner.Direction > 0 && Ball.BounceSteps[0] != -1 && Ball.BounceState == 0 && (partner.ArcTarget.x * Ball.Anchor4.x) >= 0)
					{
						partner.Flags &= (StateFlags)(-2);
					}
					else
					{
						partner.Flags |= StateFlags.cyd;
					}
					partner.AimTimer = -1000;
				}
			}
		}
		// The x limit for the applause test is ChairFrameB plus AltBaseScale only when the ball
		// has a side and the server's team has Flags2 set; every other case adds BaseDelay.
		int sideLimit = ChairFrameB.cly();
		if ((int)Ball.Side != 0)
		{
			if (Flags2[server])
			{
				sideLimit += (int)AltBaseScale;
			}
			else
			{
				sideLimit += (int)BaseDelay;
			}
		}
		else
		{
			sideLimit += (int)BaseDelay;
		}
		// The next-bounce entry is BounceSteps[1] while BounceState is 0, else BounceSteps[0].
		int stepIndex = Ball.BounceState == 0 ? 1 : 0;
		if (MatchMode != 0 && no == PlayState.xe && Ball.BounceSteps[stepIndex] != -1 && ks == SoundEffect.fus)
		{
			// By C# precedence, z > 40 applies only to the two outward cases (|y| > 1189 or |x| >
			// sideLimit while still moving outward). A ball with BounceState already nonzero
			// qualifies at any height.
			if (Ball.BounceState != 0 || (global::MathUtil.Abs(Ball.Y) > 1189 && Ball.Y * Ball.PreviousVelocity.y > 0 || global::MathUtil.Abs(Ball.X) > sideLimit && Ball.X * Ball.PreviousVelocity.x > 0) && Ball.z > 40)
			{
				// The time left until that bounce is its step count times FallbackTimeStep minus
				// the ball's elapsed time.
				Scalar timeLeft = Ball.BounceSteps[stepIndex] * CGameTe.FallbackTimeStep - Ball.ElapsedTime;
				FixedVector bouncePoint = Ball.GetTrajectoryPoint(Ball.BounceSteps[stepIndex], false).Pos;
				index = 0;
				// The server's team is checked one player, or two with Flags2, at Players[server +
				// index * 2]. The loop stops at the first player within 150 of level with the ball
				// or whose EvaluatePath margin to the bounce point is at least Percent(-75).
				while (index < (Flags2[server] ? 2 : 1))
				{
					AiController defender = Players[server + index * 2];
					if (defender.PosY * defender.Direction + 150 >= Ball.Y * defender.Direction)
					{
						break;
					}
					FixedVector reach;
					FixedVector target = new FixedVector(bouncePoint.x, bouncePoint.y, (Scalar)0);
					defender.btj(out reach, false);
					Scalar arrival;
					Scalar margin = defender.EvaluatePath(ref target, timeLeft, ref reach, out arrival, global::AiController.Limits2.Default);
					if (margin >= global::Tuning.Percent(-75))
					{
						break;
					}
					index++;
				}
				// Only when no player stopped the loop (index reached the count) is the shot
				// judged out of reach and applauded.
				if (index == (Flags2[server] ? 2 : 1))
				{
					Applause();
				}
			}
		}
		for (index = 0; index < 4; index++)
		{
			// FrameParity reverses the update order, from slot 3 down to 0. Slots whose Soul is 0
			// are skipped.
			AiController current = Players[FrameParity ? (4 - index - 1) : index];
			if ((byte)current.Profile.Soul == 0)
			{
				continue;
			}
			if (current.Profile.Soul == PlayerRole.djv)
			{
				if (current.Phase != 0)
				{
					current.UpdateMomentum(true);
				}
				else
				{
					// Clears the two lowest flag bits. After more than 350 clock units since
					// Timer, it also resets fms and Finished and, outside phase cya, zeroes the
					// three base codes.
					current.Flags &= (StateFlags)(-4);
					if (CGameTe.GameClock - current.Timer > 350)
					{
						current.fms = KindFlag.cyv;
						current.Finished = false;
						if (current.fkr != PhaseKind.cya)
						{
							current.BaseLeftCode = current.BaseRightCode = current.BaseFrontCode = (Scalar)0;
						}
					}
					current.ComputeMovement(ActionKind2.cyh, false, false);
				}
				current.bsf();
			}
			else
			{
				current.UpdateMovement();
				current.bsf();
			}
			current.Racket(false);
		}
		jc();
		if (kq == MatchPhase.Rally)
		{
			// The point ends when HitSide is 3 or more, when the ball has bounced twice in a
			// MatchMode other than 0, or when the ball rests. On HitSide 3 the position is clamped
			// by CheckBoundaries before scoring.
			if (Ball.HitSide >= 3 || (Ball.BounceState >= 2 && MatchMode != 0 || Ball.IsBallResting()))
			{
				if (Ball.HitSide == 3)
				{
					Ball.CheckBoundaries(ref Ball.Position, true, true);
				}
				this.StartPoint(-1, true);
			}
		}
	}

	/// <summary>
	/// Scores the finished point for side winner, or derives the side when winner is -1. It then
	/// schedules the next point in LocalSeed, routes the score by MatchMode, may change ends and
	/// resets the players. With resetTimer false, a future deadline that is already waiting is
	/// kept.
	/// </summary>
	internal void StartPoint(int winner = -1, bool resetTimer = true)
	{
		// HitSide 4 is cleared first, so that point is scored and counted below exactly like
		// HitSide 0.
		if (Ball.HitSide == 4)
		{
			Ball.HitSide = 0;
		}
		int side;
		// While the bat bit of lj is set (the all-points toggles in HandleCheats), side 0 wins
		// every point.
		if ((lj & ButtonMask.bat) != 0)
		{
			side = 0;
		}
		else
		{
			AiController hitter = Players[ActionArgs[0]];
			// A nonzero HitSide awards the point to the team opposite the last hitter (Index & 1
			// flipped), and 0 awards it to the hitter's team. Fall mode czd flips the result
			// again; for example, hitter index 2 with HitSide 0 gives side 0, or 1 with czd.
			if (Ball.HitSide != 0)
			{
				side = hitter.Index & 1 ^ 1;
			}
			else
			{
				side = hitter.Index & 1;
			}
			if (hitter.fkq == FallMode.czd)
			{
				side ^= 1;
			}
		}
		if (winner != -1)
		{
			side = winner;
		}
		// The point's statistics: won by side (the match's total is FinishMatch's Counters[19]); a
		// ball in that the other side never played back is the last hitter's winner, an ace when
		// it was the serve (no touch yet).
		AiController last = Players[ActionArgs[0]];
		CourtSlotGrid[BallBoyCount][side].Values[19]++;
		if (Ball.HitSide == 0 && (last.Index & 1) == side)
		{
			last.Profile.StatTable[ActionArgs[1]][4]++;
			if (Ball.TouchCount == 0)
			{
				last.Profile.Ace[0]++;
			}
		}
		// Captured before kq is overwritten below; it decides at the end whether the animators are
		// reset.
		bool wasWaiting = kq == MatchPhase.wf;
		// The next point starts at GameClock + 2000, plus 500, 1000 or 1500 when the current cue
		// ks is uk, ul or um. For example, clock 10000 with ul gives 13000. The value is mirrored
		// to the settings as NextPointTime.
		if (resetTimer || kq != MatchPhase.wf || LocalSeed < CGameTe.GameClock)
		{
			LocalSeed = (CGameTe.GameClock + 2000).cly();
			if (ks == SoundEffect.uk)
			{
				LocalSeed += 500;
			}
			else if (ks == SoundEffect.ul)
			{
				LocalSeed += 1000;
			}
			else if (ks == SoundEffect.um)
			{
				LocalSeed += 1500;
			}
			global::Helpers.Settings.SetDouble("Intern", "NextPointTime", (double)LocalSeed);
		}
		kq = MatchPhase.wf;
		no = PlayState.xe;
		if (MatchMode == 0)
		{
			CGameTe.SetCurrentMode(ReplayKind.bdo);
		}
		Applause();
		if (MatchMode != 0)
		{
			this.hk(side, resetTimer);
		}
		else
		{
			this.im(side);
		}
		{
			// Both modes record the point for the demo stream and settle the change of ends.
			QueueAction(side);
			PendingStatus = ServeFlag.PointWon;
			// In demo mode 2, a side that disagrees with ExpectedServer returns early and skips
			// the end change, the repositioning, the per-player counters, the message and the
			// animator reset.
			if (CGameSys.m_DemoMode == (DemoMode)2)
			{
				global::Assert.Check(ExpectedServer == side + 1, string.Empty);
				if (ExpectedServer != side + 1)
				{
					return;
				}
			}
			AnimationIndex = side;
			// ChangeEnds sets ln itself, so the change happens once per request.
			if ((int)ln != 0)
			{
				this.ChangeEnds();
			}
		}
		if (MatchMode == 0)
		{
			// In MatchMode 0 every seat is reset. Teams without Flags2 go to x 0. Otherwise a
			// player goes opposite a djv partner's x, or by slot: (1 - (slot & 2)) * 256 *
			// Direction gives +256 along Direction for slots 0 and 1 and -256 for slots 2 and 3.
			// All go to depth 1300.
			for (int slot = 0; slot < 4; slot++)
			{
				AiController player = Players[slot];
				if (!Flags2[slot & 1])
				{
					player.ArcTarget.x = (Scalar)0;
				}
				else
				{
					int partnerIndex = slot ^ 2;
					if (Players[partnerIndex].Profile.Soul == PlayerRole.djv)
					{
						player.ArcTarget.x = (Scalar)((Players[partnerIndex].PosX < 0) ? 256 : -256);
					}
					else
					{
						player.ArcTarget.x = (Scalar)((1 - (slot & 2)) * 256 * player.Direction);
					}
				}
				player.ArcTarget.y = (Scalar)(1300 * player.Direction);
				player.StopMovement();
				player.Anchor3 = player.BackReach = (Scalar)50;
			}
		}
		for (int seat = 0; seat < 4; seat++)
		{
			AiController player = Players[seat];
			if ((byte)player.Profile.Soul == 0)
			{
				continue;
			}
			// fmx counts points down; on reaching 0 it clears bzw and saves XpBoostChoice as 0.
			// fnd drops by PostShotDelay per point, floored at zero.
			if (player.fmx > 0)
			{
				if ((player.fmx -= 1) == 0)
				{
					player.bzw = (Scalar)0;
					player.foz.SetDouble("XpBoostChoice", 0.0, global::Helpers.Settings);
				}
			}
			if (player.fnd > 0)
			{
				player.fnd = global::MathUtil.Max(global::Tuning.Zero, player.fnd - global::AiController.PostShotDelay);
			}
		}
		// The deuce message needs DeuceCount nonzero, both game scores at 3 and ActiveServes 0;
		// otherwise the court name for MatchMode is shown.
		if (DeuceCount != 0 && GameScores2[0] == 3 && GameScores2[1] == 3 && ActiveServes == 0)
		{
			CGameTe.ShowFormattedMessage("Deuce#", DeuceCount);
		}
		else
		{
			CGameTe.ShowFormattedMessage(CourtNames[MatchMode]);
		}
		// Only a point that was not already waiting returns the five animators to action za.
		if (!wasWaiting)
		{
			for (int animIndex = 0; animIndex < 5; animIndex++)
			{
				AnimationKey key = (AnimationKey)animIndex;
				if (Animators[(int)key].Action != ActionId.za)
				{
					this.iv(key, ActionId.za, true);
				}
			}
		}
	}

	/// <summary>
	/// Publishes both teams' game scores to the settings. With ActiveServes nonzero the raw number
	/// is stored, as a two-digit string below BaseStep (5 becomes "05"). Otherwise a localized
	/// label is used whose key is "Score0" plus the character 49 + score, so 0 gives "Score01" and
	/// 3 gives "Score04".
	/// </summary>
	internal void ReportScores()
	{
		global::Helpers.Settings.SetDouble("Intern", "TieBreak", (double)ActiveServes);
		for (int team = 0; team < 2; team++)
		{
			string section = ((team == 0) ? "StatTeam1Set0" : "StatTeam2Set0");
			if (ActiveServes != 0)
			{
				if (GameScores2[team] < BaseStep)
				{
					global::Helpers.Settings.SetString(section, "Score", GameScores2[team].ToString("D2"));
				}
				else
				{
					global::Helpers.Settings.SetDouble(section, "Score", (double)GameScores2[team]);
				}
			}
			else
			{
				string key = "Score0" + (char)(49 + GameScores2[team]);
				global::Helpers.Settings.SetString(section, "Score", global::MenuSystem.GetLocalized(key, true, false));
			}
			global::Helpers.Settings.SetDouble(section, "ScoreNum", (double)GameScores2[team]);
		}
	}

	/// <summary>
	/// Swaps ends for all four seats: each starts transition 22, enters phase cxz and has Direction
	/// negated, so every Direction-scaled target mirrors from now on. The current kq is kept in kr
	/// while kq is wg, play resumes 1000 clock units later, and the camera flips too.
	/// </summary>
	internal void ChangeEnds()
	{
		ln = ca.bbv;
		for (int slot = 0; slot < 4; slot++)
		{
			AiController player = Players[slot];
			MotionState timeline = player.Timeline;
			timeline.BeginTransition((ActionId)22, false, new Scalar());
			player.fkr = PhaseKind.cxz;
			player.Direction.Negate();
		}
		kr = kq;
		kq = MatchPhase.wg;
		Scalar resumeTime = CGameTe.GameClock + 1000;
		LocalSeed = resumeTime.cly();
		CGameTe.ShowFormattedMessage("ChangeOfEnds");
		Camera.Negate();
	}

	internal SoundEffect Applause()
	{
		// Returns SoundEffect.fus (no cue) without changes while applause is already active or the game is paused.
		if (IsApplauseActive || IsPaused2)
		{
			return SoundEffect.fus;
		}
		SoundEffect cue = SoundEffect.fus;
		ApplauseTime = (Scalar)0;
		IsApplauseActive = true;
		ApplauseTimer = (Scalar)0;
		AiController hitter = Players[ActionArgs[0]];
		bool rallyWon = false;
		// PointFrames builds up a crowd level: +80 for an unreturned ball or fall mode czd, and
		// +20 for fall mode cze. Any other point counts as a rally won. If the level is above 100
		// and one of the ActionArgs conditions holds, the level is zeroed and ForceTimeout is set;
		// otherwise it is halved.
		if (Ball.HitSide == 0 || hitter.fkq == FallMode.czd)
		{
			PointFrames += 80;
		}
		else if (Ball.HitSide == 0 || hitter.fkq == FallMode.cze)
		{
			PointFrames += 20;
		}
		else
		{
			rallyWon = true;
			if (PointFrames > 100 && ((ActionArgs[1] == 4 && ActionArgs[4] > 300) || (ActionArgs[3] == 6 && ActionArgs[4] > 500) || (((ActionArgs[3] == 3) || (ActionArgs[3] == 4)) && (UnityEngine.Mathf.Abs(ActionArgs[5]) < 1139 && ActionArgs[4] > 250))))
			{
				PointFrames = 0;
				ForceTimeout = true;
			}
			else
			{
				PointFrames /= 2;
			}
		}
		// Outside MatchMode 0, a level above 20 picks a cue and a new level: below 60 gives uj and
		// 192, below 120 gives uk and 256, below 200 or any rally won gives ul and 320, else um
		// and 384. For example, 90 gives uk and 256.
		if (MatchMode != 0 && PointFrames > 20)
		{
			if (PointFrames < 60)
			{
				cue = SoundEffect.uj;
				PointFrames = 192;
			}
			else if (PointFrames < 120)
			{
				cue = SoundEffect.uk;
				PointFrames = 256;
			}
			else if (PointFrames < 200 || rallyWon)
			{
				cue = SoundEffect.ul;
				PointFrames = 320;
			}
			else
			{
				cue = SoundEffect.um;
				PointFrames = 384;
			}
		}
		else
		{
			// With no cue from the levels, the level returns to 0, and only a pending ForceTimeout
			// yields the vv cue.
			if (ForceTimeout)
			{
				cue = SoundEffect.vv;
			}
			PointFrames = 0;
		}
		if (cue != SoundEffect.fus)
		{
			// The deadline is the clip length in milliseconds after now. With no clip it is (2 +
			// PointFrames * cmr(5)) * 1000 after now. Without a cue ks is left unchanged and
			// returned as it was.
			ks = ResolveSkillType(cue, -1);
			AudioDeadline = -1;
			if (SoundEngine.CurrentClip != null)
			{
				AudioDeadline = (CGameTe.GameClock.cly() + (int)(SoundEngine.CurrentClip.length * 1000f));
			}
			if (AudioDeadline < 0)
			{
				AudioDeadline = ((CGameTe.GameClock + (2 + PointFrames * global::Tuning.cmr(5)) * 1000).cly());
			}
			LastShotPower = PointFrames;
		}
		return ks;
	}

	/// <summary>
	/// Recomputes px as the set or match status for the current set's game scores (row
	/// BallBoyCount) outside ActiveServes. A team at FlagCount - 1 games or more and ahead gets the
	/// match form (baz or bbe) when its Ladder is NbSet - 1, else the set form (bay or bbd).
	/// ReceiverSlot's team is checked first. With notify false only px changes.
	/// </summary>
	internal void UpdateBoardState(bool notify = true)
	{
		px = BallState.bbo;
		if (ActiveServes == 0)
		{
			if (GameScores[BallBoyCount][ReceiverSlot & 1] >= FlagCount - 1 && GameScores[BallBoyCount][ReceiverSlot & 1] > GameScores[BallBoyCount][LeftSide & 1])
			{
				if (Ladder[ReceiverSlot & 1] == NbSet - 1)
				{
					if (notify)
					{
						SendHudState(BallState.baz, 0f, 0, true);
					}
					px = BallState.baz;
				}
				else
				{
					if (notify)
					{
						SendHudState(BallState.bay, 0f, 0, true);
					}
					px = BallState.bay;
				}
			}
			else if (GameScores[BallBoyCount][LeftSide & 1] >= FlagCount - 1 && GameScores[BallBoyCount][LeftSide & 1] > GameScores[BallBoyCount][ReceiverSlot & 1])
			{
				if (Ladder[LeftSide & 1] == NbSet - 1)
				{
					if (notify)
					{
						SendHudState(BallState.bbe, 0f, 0, true);
					}
					px = BallState.bbe;
				}
				else
				{
					if (notify)
					{
						SendHudState(BallState.bbd, 0f, 0, true);
					}
					px = BallState.bbd;
				}
			}
		}
	}

	internal void Tick()
	{
		if (!IsPaused2 && (int)kt != 0)
		{
			// A pending kt fires once: 150 before LocalSeed, or 1500 before it when no cue is
			// playing. For kt vn or vo it may first open the MatchStat menu and record the replay
			// and set number. kt is then cleared.
			if (CGameTe.GameClock + 150 > LocalSeed || (CGameTe.GameClock + 1500 > LocalSeed && ks == SoundEffect.fus))
			{
				if (kt == SoundEffect.vn || kt == SoundEffect.vo)
				{
					if (CGameTe.euc != ReplayKind.bdt && global::Helpers.Settings.GetBool("Game", "EndOfSetStat", true) && CGameTe.OpenMenu("MatchStat"))
					{
						IniFile preferences = global::Helpers.Settings;
						preferences.SetDouble("Intern", "Replay", (double)(CGameTe.ReplayController.SnapshotCount != 0 ? 1 : 0));
						global::Helpers.Settings.SetDouble("Intern", "MatchBoardSet", (double)BallBoyCount);
					}
				}
				ResolveSkillType(kt, AnnLang);
				kt = (SoundEffect)0;
			}
		}
		this.UpdateBall();
		// StartPoint runs only once the clock reaches LocalSeed, and not while following an online
		// game whose CurrentSetIndex is nonzero.
		if (CGameTe.GameClock < LocalSeed || (IsFollowing && OnlineState.CurrentSetIndex != 0))
		{
			return;
		}
		this.StartPoint(true, false);
	}

	internal int GetServerIndex()
	{
		return (Ball.Side * Players[0].Direction >= 0) ? 0 : 1;
	}

	/// <summary>
	/// Reads debug cheats from two key chords and from a typed buffer that must start with "mt",
	/// followed by a command matched on its characters at positions 2 to 4. A recognized command
	/// empties the buffer. An unknown one is kept, so more letters can still be typed. PendingCheat
	/// records the bit of the last cheat applied.
	/// </summary>
	internal void HandleCheats(bool force = false)
	{
		if (global::GameMode.fyf != (GameMode.MatchPhase)6)
		{
			if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.BackQuote) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.KeypadMinus))
			{
				if ((lj & ButtonMask.bat) == 0)
				{
					CGameTe.ShowFormattedMessage("WinAllPoints");
					PendingCheat = ButtonMask.bat;
				}
				lj |= ButtonMask.bat;
			}
			else if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftAlt) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.Keypad0))
			{
				if ((lj & ButtonMask.bat) != 0)
				{
					CGameTe.ShowFormattedMessage("NormalPoints");
					PendingCheat = ButtonMask.bat;
				}
				lj &= (ButtonMask)(-2);
			}
		}
		// Text typed before "mt" is dropped so the buffer starts at the prefix; an "mt" already at
		// index 0, or no "mt" at all, leaves it as is.
		int start = CheatBuffer.IndexOf("mt");
		if (start >= 1)
		{
			CheatBuffer = CheatBuffer.Substring(start);
		}
		if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Backspace))
		{
			if (CheatBuffer.Length != 0)
			{
				CheatBuffer = CheatBuffer.Substring(0, CheatBuffer.Length - 1);
			}
			CGameTe.ShowRawMessage(CheatBuffer);
		}
		else if (InputBuffer.ciq() || force)
		{
			if (!force)
			{
				if (CheatBuffer.Length == 0)
				{
					// Only 'm' can start the buffer and only 't' can follow it; after that any A
					// to Z key down is appended, relying on Unity's KeyCode letters being
					// consecutive.
					if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.M))
					{
						CheatBuffer = "m";
					}
				}
				else if (CheatBuffer.Length == 1)
				{
					if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.T))
					{
						CheatBuffer = "mt";
					}
				}
				else
				{
					for (UnityEngine.KeyCode key = UnityEngine.KeyCode.A; key <= UnityEngine.KeyCode.Z; key++)
					{
						if (UnityEngine.Input.GetKeyDown(key))
						{
							CheatBuffer += (char)('a' + (key - UnityEngine.KeyCode.A));
						}
					}
				}
			}
			if (CheatBuffer.Length > 2)
			{
				bool handled = true;
				CGameTe.ShowRawMessage(CheatBuffer);
				if (CheatBuffer.Length > 4 && CheatBuffer[2] == 'b' && CheatBuffer[3] == 'a' && CheatBuffer[4] == 'l')
				{
					// Cycles SlowMotionSource through 0 to BaseStep - 1, wrapping to 0, which
					// restores the normal ball.
					int ballSize = global::BallController.SlowMotionSource.GetInt() + 1;
					if (ballSize >= BaseStep)
					{
						ballSize = 0;
					}
					global::BallController.SlowMotionSource.SetDouble((double)ballSize);
					if (ballSize != 0)
					{
						CGameTe.ShowFormattedMessage("BallGrows");
					}
					else
					{
						CGameTe.ShowFormattedMessage("NormalBall");
					}
				}
				else if (global::GameMode.fyf == (GameMode.MatchPhase)6)
				{
					handled = false;
				}
				else if (CheatBuffer == "mtbozo")
				{
					lj ^= ButtonMask.baw;
					for (int slot = 0; slot < 4; slot++)
					{
						Players[slot].Bozo();
						Players[slot].bpz();
					}
					CGameTe.ShowFormattedMessage((((lj & ButtonMask.baw) != 0)) ? "Bozo" : "NoBozo");
					PendingCheat = ButtonMask.baw;
				}
				else if (CheatBuffer.Length > 4 && CheatBuffer[2] == 'w' && CheatBuffer[3] == 'i' && CheatBuffer[4] == 'n' && BallBoyCount < (NbSet << 1) - 1)
				{
					LocalSeed = (CGameTe.GameClock + 2000).cly();
					kq = MatchPhase.wf;
					ReceiverSlot = (ReceiverSlot - 1) & 3;
					LeftSide = (LeftSide - 1) & 3;
					Ball.Facing.Set(1);
					GameScores2[0] = GameScores2[1] = 0;
					FaultCount = 0;
					this.hn(0);
					if (Ladder[0] >= NbSet)
					{
						global::Helpers.Settings.SetDouble("Intern", "Retired", 1.0);
					}
					CGameTe.ShowFormattedMessage("CheatingSet");
					PendingCheat = ButtonMask.bav;
				}
				else if (CheatBuffer.Length > 4 && CheatBuffer[2] == 'k' && CheatBuffer[3] == 'i' && CheatBuffer[4] == 'l')
				{
					global::Helpers.Settings.SetDouble("Intern", "Retired", 1.0);
					Ladder[0] = NbSet;
					this.EndMatch(0, false);
					PendingCheat = ButtonMask.bax;
				}
				else if (CheatBuffer.Length > 4 && CheatBuffer[2] == 'r' && CheatBuffer[3] == 'u' && CheatBuffer[4] == 'n')
				{
					lj ^= ButtonMask.bau;
					if ((lj & ButtonMask.bau) != 0)
					{
						CGameTe.ShowFormattedMessage("HighSpeed");
					}
					else
					{
						CGameTe.ShowFormattedMessage("NormalSpeed");
					}
					PendingCheat = ButtonMask.bau;
				}
				else if (CheatBuffer.Length > 4 && CheatBuffer[2] == 'a' && CheatBuffer[3] == 'l' && CheatBuffer[4] == 'l')
				{
					if ((lj & ButtonMask.bat) == 0)
					{
						CGameTe.ShowFormattedMessage("WinAllPoints");
					}
					else
					{
						CGameTe.ShowFormattedMessage("NormalPoints");
					}
					lj ^= ButtonMask.bat;
					PendingCheat = ButtonMask.bat;
				}
				else
				{
					handled = false;
				}
				if (handled)
				{
					CheatBuffer = string.Empty;
				}
			}
		}
	}

	internal void ReportSweetSpot()
	{
		AiController hitter = Players[ActionArgs[0]];
		if (CGameTe.ButtonBinding09.GetBool() && (ActionArgs[2] != -1 && kq != MatchPhase.wd))
		{
			hitter.bsg();
			hitter.AimLeft.SnapAndCapture();
			hitter.AimRight.SnapAndCapture();
			global::Helpers.Settings.SetDouble("Intern", "TimeSweetSpot", global::Helpers.RealTime);
			global::Helpers.Settings.SetDouble("Intern", "HudSweetSpot", (double)ActionArgs[2]);
			global::Helpers.Settings.SetDouble("Intern", "SweetSpotSide", (double)(hitter.Direction * HudLayer.Lens));
		}
	}

	/// <summary>
	/// Counts a fault for the hitter's team in the current set. Kind 6 goes to Values[9] and kind 5
	/// adds nothing there. Other kinds go to Values[12] or, for fall mode cze, Values[11], may
	/// spawn an effect on the first touch and arm ApplauseTime once, 500 ahead. The hitter's own
	/// StatTable counts every kind when fkq is 0.
	/// </summary>
	internal void RecordFault()
	{
		int team = ActionArgs[0] & 1;
		AiController hitter = Players[ActionArgs[0]];
		CGameTe.ShowFormattedMessage("Fault");
		if (ActionArgs[1] == 6)
		{
			CourtSlotGrid[BallBoyCount][team].Values[9]++;
		}
		else if (ActionArgs[1] != 5)
		{
			if ((int)hitter.fkq == 0)
			{
				CourtSlotGrid[BallBoyCount][team].Values[12]++;
			}
			else if (hitter.fkq == FallMode.cze)
			{
				CourtSlotGrid[BallBoyCount][team].Values[11]++;
			}
			if (Ball.TouchCount == 1 && MatchMode != 0)
			{
				Players[FaultPlayer].SpawnEffect(5 + ReplayFrame, ref Ball.Position, ShotSnapshot.ShotResult.czj, true);
			}
			if (!(bool)ApplauseTime)
			{
				ApplauseTime = CGameTe.GameClock + 500;
			}
		}
		if ((int)hitter.fkq == 0)
		{
			hitter.Profile.StatTable[ActionArgs[1]][2]++;
		}
	}

	/// <summary>
	/// Asks gd for a timeout while CooldownTimer has run out. A team counts only when it has at
	/// least 3 + ActiveServes points and leads. The flag checked depends on ActiveServes, Ladder
	/// and the board state px, with LeftSide's team tried before ReceiverSlot's. It ends with a
	/// first-game check.
	/// </summary>
	internal bool ShouldCallTimeout()
	{
		if (CooldownTimer > 0)
		{
			return false;
		}
		if (GameScores2[LeftSide & 1] >= 3 + ActiveServes && GameScores2[LeftSide & 1] > GameScores2[ReceiverSlot & 1])
		{
			if (ActiveServes != 0)
			{
				if (Ladder[LeftSide & 1] == NbSet - 1 && this.gd(SkillFlags.bdz))
				{
					return true;
				}
				if (this.gd(SkillFlags.bdx))
				{
					return true;
				}
			}
			if (px == BallState.bbe && this.gd(SkillFlags.bdz))
			{
				return true;
			}
			if (px == BallState.bbd && this.gd(SkillFlags.bdx))
			{
				return true;
			}
			if (this.gd(SkillFlags.bdw))
			{
				return true;
			}
		}
		if (GameScores2[ReceiverSlot & 1] >= 3 + ActiveServes && GameScores2[ReceiverSlot & 1] > GameScores2[LeftSide & 1])
		{
			if (ActiveServes != 0)
			{
				if (Ladder[ReceiverSlot & 1] == NbSet - 1 && this.gd(SkillFlags.bdz))
				{
					return true;
				}
				if (this.gd(SkillFlags.bdx))
				{
					return true;
				}
			}
			if (px == BallState.baz && this.gd(SkillFlags.bdz))
			{
				return true;
			}
			if ((int)px == 0 && this.gd(SkillFlags.bdx))
			{
				return true;
			}
			if (this.gd(SkillFlags.bdv))
			{
				return true;
			}
		}
		if (this.IsFirstGame() && this.gd(SkillFlags.bdy))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reseeds the shared random generator with seed before restarting the point, so the following
	/// draws depend on seed. It then sets the status by phase, restarts without forcing a new
	/// deadline, shifts ElapsedTime back by DefaultLayers, counts the resync in fyp and resets the
	/// statistics.
	/// </summary>
	internal void Resync(int seed = 0)
	{
		CGameSys.m_Random.Initialize((uint)seed, 613566701u, 858993401u);
		if ((int)kq == 0 && (int)no < 7)
		{
			PendingStatus = ServeFlag.Opening;
		}
		else
		{
			PendingStatus = ServeFlag.PointWon;
		}
		this.StartPoint(-1, false);
		global::Helpers.Settings.SetDouble("NW_Intern", "TimeResync", global::Helpers.RealTime);
		ClipIndex = seed;
		ElapsedTime -= DefaultLayers;
		global::GameMode.fyp++;
		ResetStats(true);
	}

	/// <summary>
	/// Serializes the match setup, the global tuning values and each occupied seat. Every field
	/// must keep the exact order and width that ReadState reads. Scalar values are written as
	/// longs, and the stream ends with the trailer value 4660.
	/// </summary>
	internal bool WriteState(DataFile stream)
	{
		stream.WriteByte(0);
		stream.WriteByte((byte)CourtIndex);
		stream.WriteSByte((sbyte)Flags);
		stream.WriteSByte((sbyte)FlagCount);
		stream.WriteSByte((sbyte)(byte)lm);
		stream.WriteSByte((sbyte)ServeTarget);
		stream.WriteSByte((sbyte)LightLevel);
		stream.WriteSByte((sbyte)(int)Arcade);
		stream.WriteBool(IsDoubles);
		stream.WriteSByte((sbyte)NbSet);
		stream.WriteLong((long)global::AiController.ForehandPower);
		stream.WriteLong((long)global::AiController.SweetSpotGain);
		stream.WriteSByte((sbyte)GameType);
		stream.WriteLong((long)global::AiController.RoundClock);
		stream.WriteSByte((sbyte)(int)SkillMode);
		stream.WriteLong((long)Ball.RollingFriction);
		stream.WriteLong((long)Ball.Cushion);
		stream.WriteBool(Ball.IsGrass);
		stream.WriteLong((long)Ball.EnergyDelta);
		stream.WriteLong((long)ScratchX);
		stream.WriteLong((long)BottomFrame);
		stream.WriteLong((long)CounterBalance);
		stream.WriteSByte((sbyte)BreakPoints);
		stream.WriteSByte((sbyte)GameCount);
		stream.WriteLong((long)Ball.StaticFriction);
		stream.WriteLong((long)Ball.DragCoefficient);
		stream.WriteLong((long)Ball.Aerodynamics.tv);
		stream.WriteLong((long)Ball.Aerodynamics.tw);
		stream.WriteLong((long)Ball.Aerodynamics.tx);
		stream.WriteLong((long)Ball.Aerodynamics.ty);
		for (int weight = 0; weight < 43; weight++)
		{
			stream.WriteLong((long)global::AiController.AnimationWeights[weight]);
		}
		stream.WriteByte((byte)(int)lj);
		stream.WriteLong((long)Acceleration);
		stream.WriteLong((long)FlagFrame);
		stream.WriteLong((long)AiAcceleration);
		stream.WriteLong((long)AiMaxSpeed);
		stream.WriteByte((byte)(int)Feminize);
		stream.WriteSByte((sbyte)LeftSide);
		stream.WriteSByte((sbyte)ReceiverSlot);
		stream.WriteBool(global::GameMode.fyf == (GameMode.MatchPhase)6);
		stream.WriteSByte((sbyte)global::GameMode.@or);
		stream.WriteLong((long)global::AiController.ServePower);
		stream.WriteLong((long)global::AiController.Guard);
		stream.WriteBool(DarkMode);
		stream.WriteLong((long)global::AiController.BaseAcceleration);
		stream.WriteLong((long)global::AiController.Bonus);
		stream.WriteBool(IsLineVisible);
		stream.WriteLong((long)global::AiController.ReferenceSpeed);
		stream.WriteLong((long)global::AiController.cnu);
		stream.WriteLong((long)global::AiController.cnv);
		stream.WriteInt(LastHit);
		stream.WriteLong((long)BallFrameA);
		stream.WriteFloat(BallController.Alpha);
		stream.WriteUInt(BallController.Seed);
		for (int slot = 0; slot < 4; slot++)
		{
			AiController player = Players[slot];
			// Soul is written even for an empty seat; a 0 ends that seat's record, so the reader
			// must test the same value before reading on.
			stream.WriteSByte((sbyte)(byte)player.Profile.Soul);
			if ((byte)player.Profile.Soul == 0)
			{
				continue;
			}
			player.Profile.Write(stream);
			player.Style.bgc(stream);
			for (int stat = 0; stat < 42; stat++)
			{
				stream.WriteLong((long)player.Stats[stat]);
				stream.WriteLong((long)player.Gains[stat]);
			}
			for (int toggle = 0; toggle < 35; toggle++)
			{
				stream.WriteLong((long)player.Toggles[toggle]);
			}
			for (int limit = 0; limit < BaseStep; limit++)
			{
				stream.WriteShort((short)player.Limits[limit]);
			}
			stream.WriteLong((long)player.Drag);
			stream.WriteLong((long)player.Mass);
			stream.WriteLong((long)player.LevelBonus);
			stream.WriteLong((long)player.bzn);
			stream.WriteLong((long)player.MaxFatigue);
			stream.WriteLong((long)player.fhq);
			stream.WriteLong((long)player.fna);
			stream.WriteLong((long)player.fnc);
			stream.WriteBool(player.fnh);
		}
		stream.WriteInt(4660);
		return true;
	}

	/// <summary>
	/// Reads the stream in WriteState's order. The leading byte is discarded. The bool written from
	/// the phase-6 test lands in IsFollowing, and the one written from IsLineVisible lands in
	/// DemoPending.
	/// </summary>
	internal int ReadState(DataFile stream)
	{
		stream.ReadByte();
		CourtIndex = stream.ReadByte();
		int result = -1;
		Flags = stream.ReadSByte();
		FlagCount = stream.ReadSByte();
		lm = (TieBreak)(byte)stream.ReadSByte();
		ServeTarget = stream.ReadSByte();
		LightLevel = stream.ReadSByte();
		Arcade = (CourtScene.ArcadeMode)stream.ReadSByte();
		IsDoubles = stream.ReadBool();
		NbSet = stream.ReadSByte();
		global::AiController.ForehandPower = (Scalar)stream.ReadLong();
		global::AiController.SweetSpotGain = (Scalar)stream.ReadLong();
		GameType = stream.ReadSByte();
		global::AiController.RoundClock = (Scalar)stream.ReadLong();
		SkillMode = (SkillModeKind)stream.ReadSByte();
		Ball.RollingFriction = (Scalar)stream.ReadLong();
		Ball.Cushion = (Scalar)stream.ReadLong();
		Ball.IsGrass = stream.ReadBool();
		Ball.EnergyDelta = (Scalar)stream.ReadLong();
		ScratchX = (Scalar)stream.ReadLong();
		BottomFrame = (Scalar)stream.ReadLong();
		CounterBalance = (Scalar)stream.ReadLong();
		BreakPoints = stream.ReadSByte();
		GameCount = stream.ReadSByte();
		Ball.StaticFriction = (Scalar)stream.ReadLong();
		Ball.DragCoefficient = (Scalar)stream.ReadLong();
		Ball.Aerodynamics.tv = (Scalar)stream.ReadLong();
		Ball.Aerodynamics.tw = (Scalar)stream.ReadLong();
		Ball.Aerodynamics.tx = (Scalar)stream.ReadLong();
		Ball.Aerodynamics.ty = (Scalar)stream.ReadLong();
		for (int weight = 0; weight < 43; weight++)
		{
			global::AiController.AnimationWeights[weight] = (Scalar)stream.ReadLong();
		}
		lj = (ButtonMask)stream.ReadByte();
		Acceleration = (Scalar)stream.ReadLong();
		FlagFrame = (Scalar)stream.ReadLong();
		AiAcceleration = (Scalar)stream.ReadLong();
		AiMaxSpeed = (Scalar)stream.ReadLong();
		Feminize = (CourtScene.FeminizeMode)stream.ReadSByte();
		LeftSide = stream.ReadSByte();
		ReceiverSlot = stream.ReadSByte();
		IsFollowing = stream.ReadBool();
		global::GameMode.@or = stream.ReadSByte();
		global::AiController.ServePower = (Scalar)stream.ReadLong();
		global::AiController.Guard = (Scalar)stream.ReadLong();
		DarkMode = stream.ReadBool();
		global::AiController.BaseAcceleration = (Scalar)stream.ReadLong();
		global::AiController.Bonus = (Scalar)stream.ReadLong();
		DemoPending = stream.ReadBool();
		global::AiController.ReferenceSpeed = (Scalar)stream.ReadLong();
		// A stored ReferenceSpeed of 0 falls back to Percent(100).
		if (!(bool)global::AiController.ReferenceSpeed)
		{
			global::AiController.ReferenceSpeed = global::Tuning.Percent(100);
		}
		global::AiController.cnu = (Scalar)stream.ReadLong();
		global::AiController.cnv = (Scalar)stream.ReadLong();
		LastHit = stream.ReadInt();
		BallFrameA = (Scalar)stream.ReadLong();
		BallController.Alpha = stream.ReadFloat();
		BallController.Seed = stream.ReadUInt();
		for (int slot = 0; slot < 4; slot++)
		{
			AiController player = Players[slot];
			player.Profile.Soul = (PlayerRole)(byte)stream.ReadSByte();
			if ((byte)player.Profile.Soul == 0)
			{
				continue;
			}
			player.Profile.Load(stream, 1000);
			player.Style.Load(stream, 1000);
			for (int stat = 0; stat < 42; stat++)
			{
				player.Stats[stat] = (Scalar)stream.ReadLong();
				player.Gains[stat] = (Scalar)stream.ReadLong();
				player.Stats[stat] = player.Gains[stat];
			}
			for (int toggle = 0; toggle < 35; toggle++)
			{
				player.Toggles[toggle] = (Scalar)stream.ReadLong();
			}
			for (int limit = 0; limit < BaseStep; limit++)
			{
				player.Limits[limit] = stream.ReadShort();
			}
			player.Drag = (Scalar)stream.ReadLong();
			player.Mass = (Scalar)stream.ReadLong();
			player.LevelBonus = (Scalar)stream.ReadLong();
			player.bzn = (Scalar)stream.ReadLong();
			player.MaxFatigue = (Scalar)stream.ReadLong();
			player.fhq = (Scalar)stream.ReadLong();
			player.fna = (Scalar)stream.ReadLong();
			player.fnc = (Scalar)stream.ReadLong();
			player.fnh = stream.ReadBool();
		}
		// A missing 4660 trailer is only logged; the values already read stay in place.
		if ((int)stream.ReadInt() != 4660)
		{
			UnityEngine.Debug.Log((object)"Error: .dmo header corrupted!\n");
		}
		return result;
	}
}
