/*
 * Picks where and when an AI player should meet the ball, then steers toward that point.
 * TryFindTarget walks the ball's precomputed trajectory points and scores candidate meeting points
 * with EvaluatePath. It writes ArcTarget, CurrentAction, Aim and AimTimer, and in doubles it may
 * hand the ball to the partner or take it from them through Flags and the partner's own target.
 * ApplySteering reads ArcTarget and AimTimer (or AltAimTimer) and sets Velocity2.x so the
 * predicted position lines up with that target. SetAction stores a shot kind with table-driven
 * phase and heading, and ApplyDrag pulls a signed value toward a fixed magnitude.
 */
using System;
using UnityEngine;

internal partial class AiController : BoneChain
{
	/// <summary>
	/// Returns false when no usable meeting point exists, and true when ArcTarget holds either a
	/// meeting point or a holding or yielding position. The search runs in up to four stages: an
	/// optional volley scan before the bounce, a search used when the player stands deep, a general
	/// forward scan with a best-so-far fallback, and a doubles split that may send this player or
	/// the partner away.
	/// </summary>
	internal bool TryFindTarget()
	{
		BallController ball = AiController.Game.Ball;
		// With no trajectory points there is nothing to index, and every later GetTrajectoryPoint
		// call depends on this count being positive.
		if (ball.TrajectoryCount == 0)
		{
			return false;
		}
		// Before the bounce, with a first bounce step known and Anchor4.y opposite in sign to
		// Direction, the player holds its current spot with no timer.
		if (ball.BounceState == 0 && ball.BounceSteps[0] != -1 && ball.Anchor4.y * this.Direction < 0)
		{
			this.ArcTarget.x = this.PosX;
			this.ArcTarget.y = this.PosY;
			this.ArcTarget.z = (Scalar)0;
			this.AimTimer = AiController.NoTarget;
			return true;
		}
		// Index ^ 2 pairs players 0 with 2 and 1 with 3.
		AiController partner = AiController.Game.Players[this.Index ^ 2];
		if (AiController.Game.Flags2[this.Index & 1] && AiController.Game.IsReady && partner.Profile.Soul != PlayerRole.Human && AiController.Game.kq == MatchPhase.wk)
		{
			return false;
		}
		// Lowers minDepth in the final scan; the volley scan or the deep-position search may
		// overwrite it with a measured gap, 400 or 0.
		Scalar depthMargin = (Scalar)100;
		FixedVector direction = this.Velocity2;
		FixedVector reachPos;
		FixedVector targetPos = new FixedVector();
		Scalar timeLeft;
		// reachTime and reachPos come from EstimateReach and are reused for every candidate to
		// build leadPos.
		Scalar reachTime = this.EstimateReach(out reachPos, false);
		ActionId action = this.CurrentAction;
		// Converts the ball's elapsed time into the current trajectory index by multiplying by
		// CGameTe.PendingMenuAction and rounding, so no scan looks at points already passed.
		int startStep = (ball.ElapsedTime * CGameTe.PendingMenuAction).RoundToInt();
		int bestStep = -1;
		// Selects which entry of BounceSteps and PendingBounceIndex ends the search window: slot 1
		// while the ball has not bounced, slot 0 afterwards.
		int bounceSlot = (ball.BounceState != 0) ? 0 : 1;
		int step;
		Scalar score = new Scalar();
		Scalar bestScore = new Scalar();
		Scalar hit = new Scalar();
		Scalar bestHit = new Scalar();
		Scalar lowerBound = new Scalar();
		FixedVector bestTarget = new FixedVector();
		FixedVector bestReach = new FixedVector();
		FixedVector bestPoint = new FixedVector();
		FixedVector leadPos = new FixedVector();
		// Only the direction of current motion is needed to pull leadPos back along the path.
		direction.Normalize();
		targetPos.z = (Scalar)0;
		int volleyStep = -1;
		// ActionArgs[3] values 8 and 5 turn on the net-rush handling used in the volley scan and
		// the deep search.
		bool rushNet = AiController.Game.ActionArgs[3] == 8 || AiController.Game.ActionArgs[3] == 5;
		if (AiController.Game.Flags2[this.Index & 1] && rushNet && ball.BounceState == 0 && ball.PendingBounceIndex[0] != -1 && ball.BounceSteps[0] != -1)
		{
			// Clearing CurrentAction forces ChooseAction to run again in the deep-position search.
			this.CurrentAction = ActionId.None;
			step = Mathf.Max(startStep, ball.PendingBounceIndex[0]);
			for (; step < ball.BounceSteps[0]; step++)
			{
				targetPos = ball.GetTrajectoryPoint(step, false).Pos;
				// Points at or above Adjust are skipped as too high. The scan stops once the ball
				// drops below Percent(75) of AdjustC. The first point scoring at least
				// Percent(SmallStep) becomes volleyStep.
				if (targetPos.z >= this.Adjust)
				{
					continue;
				}
				if (targetPos.z < this.AdjustC * Tuning.Percent(75))
				{
					break;
				}
				// Height is zeroed so EvaluatePath scores the ground position the player must
				// reach.
				targetPos.z = (Scalar)0;
				// Time remaining until the ball reaches this step, counted from its current
				// elapsed time.
				timeLeft = step * CGameTe.FallbackTimeStep - ball.ElapsedTime;
				score = this.EvaluatePath(ref targetPos, timeLeft, ref reachPos, out hit, AiController.Limits2.Default);
				if (score >= Tuning.Percent(AiController.SmallStep))
				{
					volleyStep = step;
					// The player's distance ahead of the volley point along Direction becomes the
					// depth margin for the final scan.
					depthMargin = (this.PosY - targetPos.y) * this.Direction;
					break;
				}
			}
		}
		// Runs only when the player stands deep: |PosY| above 1000, or above 800 while not moving
		// backward faster than Percent(-50).
		if (MathUtil.Abs(this.PosY) > 1000 || MathUtil.Abs(this.PosY) > 800 && this.Velocity2.y * this.Direction > Tuning.Percent(-50))
		{
			if (AiController.Game.Ball.LastVelocity.z < 1200 && volleyStep == -1)
			{
				step = -1;
				// Before any touch, scanning starts at the first bounce (or now) and finds the
				// first point past the player's depth. Its height picks the step: below the lower
				// bound uses the next node, below Percent(90) of AdjustC uses the point itself,
				// and anything higher uses the next node after it.
				if (ball.TouchCount < 1)
				{
					int scanStep;
					if (ball.BounceState == 0 && ball.BounceSteps[0] != -1)
					{
						scanStep = ball.BounceSteps[0];
					}
					else
					{
						scanStep = startStep;
					}
					for (; scanStep < ball.TrajectoryCount; scanStep++)
					{
						FixedVector point = ball.GetTrajectoryPoint(scanStep, false).Pos;
						if (point.y * this.Direction > this.PosY * this.Direction)
						{
							if (point.z < this.GetLowerBound())
							{
								step = this.FindNextNode(true, -1);
							}
							else if (point.z < this.AdjustC * Tuning.Percent(90))
							{
								step = scanStep;
							}
							else
							{
								step = this.FindNextNode(true, scanStep);
							}
							break;
						}
					}
					// With no point past the player, a slow ball or a bounce landing short of the
					// player by more than 100 falls back to the next node.
					if (step == -1)
					{
						if (MathUtil.Abs(ball.LastVelocity.y) < 4000 || ball.BounceSteps[bounceSlot] != -1 && MathUtil.Abs(ball.GetTrajectoryPoint(ball.BounceSteps[bounceSlot], false).Pos.y) < MathUtil.Abs(this.PosY) - 100)
						{
							step = this.FindNextNode(true, -1);
						}
					}
				}
				else
				{
					step = this.FindNextNode(true, -1);
				}
				if (step == -1)
				{
					return false;
				}
				// Kept so that, under net rush, points before it are accepted only when high
				// enough.
				int firstStep = step;
				// A first bounce landing at |y| of 1239 or more moves the start past the bounce by
				// Percent(DampingFactor) of PendingMenuAction steps.
				if (ball.BounceState == 0 && ball.BounceSteps[0] != -1 && MathUtil.Abs(ball.GetTrajectoryPoint(ball.BounceSteps[0], false).Pos.y) >= 1239)
				{
					step = (ball.BounceSteps[0] + Tuning.Percent(AiController.DampingFactor) * CGameTe.PendingMenuAction + Tuning.Percent(50)).RoundToInt();
					if (step >= ball.TrajectoryCount)
					{
						return false;
					}
				}
				// ratio blends the pending bounce index P with the first bounce step B as
				// round(P·r) + (int)(B·(1−r)); for example r = 0.5, P = 40, B = 20 gives 20 + 10 =
				// 30, while ratio 1 keeps the step.
				Scalar ratio = (Scalar)1;
				if (MathUtil.Abs(ball.GetTrajectoryPoint(step, false).Pos.y) >= 1800)
				{
					ratio = Tuning.Percent(50);
				}
				else
				{
					if (this.IsStyle(EventFlags.Defensive))
					{
						ratio = Tuning.Percent(75);
					}
					Scalar bounceHeight = ball.GetTrajectoryPoint(ball.PendingBounceIndex[bounceSlot], false).Pos.z;
					if (bounceHeight <= this.GetUpperBound() * Tuning.Percent(115))
					{
						// Close to the upper bound, Toggles[0] alone decides the ratio and
						// overrides the defensive setting.
						ratio = 1 - this.Toggles[0] * Tuning.Percent(1);
					}
				}
				AiController striker = AiController.Game.Players[AiController.Game.ActionArgs[0]];
				bool useBallDepth = false;
				// Net rush survives only with Stats[16] within 65 of Stats[0] and a high pending
				// bounce. Ratio 0 then puts the step at the first bounce, and the ball's depth
				// replaces the player's.
				if (rushNet)
				{
					if (this.Stats[16] >= this.Stats[0] - 65 && ball.PendingBounceIndex[bounceSlot] != -1 && ball.GetTrajectoryPoint(ball.PendingBounceIndex[bounceSlot], false).Pos.z >= this.AdjustC)
					{
						useBallDepth = true;
						ratio = (Scalar)0;
					}
					else
					{
						rushNet = false;
					}
				}
				else if (AiController.Game.ActionArgs[3] == 9 && striker.Velocity2.y * striker.Direction < 0)
				{
					useBallDepth = true;
					ratio = MathUtil.Min(ratio, Tuning.Percent(80));
				}
				if (ratio != 1)
				{
					step = (ball.PendingBounceIndex[bounceSlot] * ratio).RoundToInt();
					if (ball.BounceState == 0)
					{
						step += (int)(ball.BounceSteps[0] * (1 - ratio));
					}
				}
				// The search never starts before the ball's current step.
				step = Mathf.Max(startStep, step);
				AiController.SearchStep searchStep = AiController.SearchStep.Forward;
				int anchorStep = step;
				FixedVector anchorPoint = ball.GetTrajectoryPoint(step, false).Pos;
				Scalar baseline = 1189 + this.Height2;
				Scalar ballDepth = MathUtil.Abs(anchorPoint.y);
				Scalar myDepth = MathUtil.Abs(useBallDepth ? anchorPoint.y : this.PosY);
				Scalar skill = this.Stats[32] * Tuning.Hundredth;
				int edgeStep = step;
				// spanFactor and spanOffset turn a random value into the fraction of the gap used
				// below, with Stats[32] shifting both.
				Scalar spanFactor = Tuning.Percent(80) - Tuning.Percent(AiController.HandIndex) * skill;
				Scalar spanOffset = Tuning.Percent(-10) + Tuning.Percent(25) * skill;
				lowerBound = this.GetLowerBound();
				// When the anchor lies inside the baseline and the player is deeper than the ball,
				// edgeStep walks forward until the ball's depth range covers the player's depth.
				// It steps back one if the ball gets too low or passes the baseline.
				if (ballDepth < baseline)
				{
					if (myDepth > ballDepth)
					{
						for (; edgeStep < ball.TrajectoryCount; edgeStep++)
						{
							FixedVector edgePoint = ball.GetTrajectoryPoint(edgeStep, false).Pos;
							Scalar edgeDepth = MathUtil.Abs(edgePoint.y);
							if (edgePoint.z <= lowerBound * Tuning.Percent(85) || edgeDepth > baseline)
							{
								edgeStep--;
								break;
							}
							if (myDepth >= ballDepth && myDepth <= edgeDepth)
							{
								break;
							}
							ballDepth = edgeDepth;
						}
						if (edgeStep > step)
						{
							// Moves back from edgeStep by a random fraction f of the gap; for
							// example step 10, edgeStep 30 and f = 0.5 give 20. Reset2 makes the
							// search try this point once before returning to the anchor.
							step = (edgeStep - (edgeStep - step) * (spanFactor * CGameTe.RandomFixedValue() + spanOffset)).RoundToInt();
							searchStep = AiController.SearchStep.Reset2;
						}
					}
				}
				else if (myDepth < ballDepth)
				{
					// Mirror case: walks backward, but no further than Percent(35) of the way from
					// the step back to the first bounce (or 0).
					int minStep = (ball.BounceState != 0) ? 0 : ball.BounceSteps[0];
					for (int lowStep = (step - (step - minStep) * Tuning.Percent(35)).RoundToInt(); edgeStep >= lowStep; edgeStep--)
					{
						FixedVector edgePoint = ball.GetTrajectoryPoint(edgeStep, false).Pos;
						Scalar edgeDepth = MathUtil.Abs(edgePoint.y);
						if (edgePoint.z >= this.AdjustC * Tuning.Percent(90) || edgeDepth < baseline)
						{
							edgeStep++;
							break;
						}
						if (myDepth >= ballDepth && myDepth <= edgeDepth)
						{
							break;
						}
						ballDepth = edgeDepth;
					}
					if (edgeStep < step)
					{
						step = (edgeStep + (step - edgeStep) * (spanFactor * CGameTe.RandomFixedValue() + spanOffset)).RoundToInt();
						searchStep = AiController.SearchStep.Reset2;
					}
				}
				// The random shift can leave the index outside the trajectory, so it is clamped
				// before use.
				step = Mathf.Clamp(step, 0, ball.TrajectoryCount - 1);
				// Search order: a Reset2 point once, then Forward from anchorStep until |y|
				// reaches 1800 or the bounce window ends, then Backward from anchorStep−2. The
				// first score at or above threshold commits at once; otherwise the best score seen
				// is kept.
				while (true)
				{
					FixedVector candidate = ball.GetTrajectoryPoint(step, false).Pos;
					if (MathUtil.Abs(candidate.y) < 1800)
					{
						if (!rushNet || candidate.z > this.AdjustC || step >= firstStep)
						{
							timeLeft = step * CGameTe.FallbackTimeStep - ball.ElapsedTime;
							targetPos.x = candidate.x;
							targetPos.y = candidate.y;
							if (this.CurrentAction == ActionId.None)
							{
								if (timeLeft < reachTime)
								{
									// If the ball arrives before the player can, reachPos is
									// pulled back along the motion by
									// Percent(50)·Acceleration·(reachTime−timeLeft)², the distance
									// that time gap covers under that acceleration.
									leadPos = reachPos - direction * Tuning.Percent(50) * this.CurrentSegment.Acceleration * MathUtil.Square(reachTime - timeLeft);
								}
								else
								{
									leadPos = reachPos;
								}
								leadPos.y = candidate.y;
								action = this.ChooseAction(ref candidate, ref leadPos);
							}
							// The target is shifted from the ball by the action's x offset and by
							// (50·Unit−7) in depth, both signed by Direction.
							targetPos.x -= this.GetActionOffset(action).x * this.Direction;
							targetPos.y += (50 * this.Unit - 7) * this.Direction;
							// A target more than 50 deeper than the player gets the
							// Tuning.Unreachable threshold; otherwise Percent(SmallStep) applies.
							Scalar threshold = (MathUtil.Abs(targetPos.y) + 50 > MathUtil.Abs(this.PosY)) ? Tuning.Unreachable : Tuning.Percent(AiController.SmallStep);
							score = this.EvaluatePath(ref targetPos, timeLeft, ref reachPos, out hit, AiController.Limits2.Default);
							if (score >= threshold)
							{
								this.ArcTarget.x = targetPos.x;
								this.ArcTarget.y = targetPos.y;
								this.ArcTarget.z = candidate.z;
								// After the swap, CurrentAction holds the chosen action and action
								// holds the previous one.
								Helpers.Swap<ActionId>(ref this.CurrentAction, ref action);
								break;
							}
							if (bestStep == -1 || score > bestScore)
							{
								bestStep = step;
								bestScore = score;
								bestHit = hit;
								bestTarget.x = targetPos.x;
								bestTarget.y = targetPos.y;
								bestTarget.z = candidate.z;
								bestPoint = candidate;
								bestReach = leadPos;
							}
						}
					}
					switch (searchStep)
					{
					case AiController.SearchStep.Reset2:
						searchStep = AiController.SearchStep.Forward;
						step = anchorStep;
						break;
					case AiController.SearchStep.Forward:
						step += (int)(Tuning.Percent(AiController.SmallStep) * CGameTe.PendingMenuAction + Tuning.Percent(50));
						break;
					case AiController.SearchStep.Backward:
						step -= (int)(Tuning.Percent(5) * CGameTe.PendingMenuAction + Tuning.Percent(50));
						break;
					}
					// Backward search ends below the first bounce step (or 0). It falls back to
					// the best candidate, or to step −1 when none was scored.
					if (searchStep == AiController.SearchStep.Backward)
					{
						if (step < ((ball.BounceState != 0) ? 0 : ball.BounceSteps[0]))
						{
							if (bestStep != -1)
							{
								step = bestStep;
								this.ArcTarget = bestTarget;
								score = bestScore;
								hit = bestHit;
								action = this.CurrentAction;
								if (this.CurrentAction == ActionId.None)
								{
									this.CurrentAction = this.ChooseAction(ref bestPoint, ref bestReach);
								}
							}
							else
							{
								step = -1;
							}
							break;
						}
					}
					else if (MathUtil.Abs(candidate.y) >= 1800 || ball.BounceSteps[bounceSlot] != -1 && step >= ball.BounceSteps[bounceSlot])
					{
						// With an anchor below 2 the loop ends without a backward pass, and step
						// stays where forward search left it.
						if (anchorStep < 2)
						{
							break;
						}
						searchStep = AiController.SearchStep.Backward;
						step = anchorStep - 2;
					}
					// A forward step past the end of the trajectory abandons the search.
					if (step >= ball.TrajectoryCount)
					{
						return false;
					}
				}
				// The target's side relative to the player, signed by Toggles[HandIndex], chooses
				// AdjustA or AdjustB as the height limit.
				Scalar heightLimit = ((this.ArcTarget.x - this.PosX) * this.Direction * this.Toggles[AiController.HandIndex] <= 0) ? this.AdjustA : this.AdjustB;
				if (this.ArcTarget.z <= heightLimit * Tuning.Percent(98) && step != -1)
				{
					Scalar delay;
					bool tryAlternate = !(this.Limits[7] == 0);
					// A negative score adds a delay weighted by dy·|dy|/(dx²+dy²); for example dx
					// = 0, dy = 100 gives weight 1, and dx = dy = 100 gives 0.5. A zero distance
					// uses DefaultRatio.
					if (score < 0)
					{
						Scalar dx = MathUtil.Abs(this.ArcTarget.x - this.PosX);
						Scalar dy = (this.ArcTarget.y - this.PosY) * this.Direction;
						Scalar distSq = MathUtil.Square(dx) + MathUtil.Square(dy);
						Scalar weight = (bool)distSq ? dy * MathUtil.Abs(dy) / distSq : Tuning.DefaultRatio;
						delay = score * Tuning.Percent(50) * weight;
						tryAlternate = false;
					}
					else
					{
						delay = (Scalar)0;
					}
					timeLeft = step * ball.FrameStep - ball.ElapsedTime;
					// Aim first holds the time left plus the delay. AimTimer converts it into
					// rounded ticks, and Aim then becomes an absolute clock value through ×1000
					// plus GameClock.
					this.Aim = timeLeft + delay;
					this.AimTimer = (this.Aim * CGameTe.PendingMenuAction + Tuning.Percent(AiController.BaseHeight)).RoundToInt();
					this.Aim = this.Aim * 1000 + CGameTe.GameClock;
					if (this.AimTimer < 0)
					{
						this.Aim = (Scalar)0;
						this.AimTimer = AiController.NoTarget;
					}
					else
					{
						this.AimPhase = PhaseKind.Aiming;
					}
					this.LastScore = score;
					this.LastHit = hit;
					this.Cursor = ball.GetTrajectoryPoint(step, false);
					// Only with 40 or more ticks left is TryAction attempted, and its failure
					// enables the alternate-side check.
					if (this.AimTimer >= 40)
					{
						tryAlternate = !this.TryAction(true);
					}
					if (tryAlternate && score > Tuning.Percent(5))
					{
						SurfaceKind side = this.GetActionSide(this.CurrentAction);
						// The alternate action is considered only when the sign of Limits[7]
						// opposes the current stroke side.
						if (side == SurfaceKind.Forehand && this.Limits[7] < 0 || side == SurfaceKind.Backhand && this.Limits[7] > 0)
						{
							Scalar surplus = score - Tuning.Percent(5) - Tuning.Percent(AiController.HandIndex) * (1 - this.WheelGrip(AnimationClip2.Stretch, true));
							if (surplus > Tuning.Percent(AiController.HandIndex) * (1 - Mathf.Abs(this.Limits[7]) * Tuning.Hundredth))
							{
								ActionId altAction = (ActionId)((side == SurfaceKind.Forehand) ? 3 + this.Toggles[31].RoundToInt() : this.Toggles[32].RoundToInt());
								targetPos = this.ArcTarget;
								// The current action's offset is removed and the alternate's
								// applied, so the same ball point is rescored for the other
								// stroke.
								targetPos.x += this.GetActionOffset(this.CurrentAction).x * this.Direction;
								targetPos.x -= this.GetActionOffset(altAction).x * this.Direction;
								score = this.EvaluatePath(ref targetPos, timeLeft, ref reachPos, out hit, AiController.Limits2.Default);
								if (score > Tuning.Percent(5))
								{
									this.Dashing = true;
									this.ArcTarget = targetPos;
									this.CurrentAction = altAction;
									this.LastScore = score;
									this.LastHit = hit;
								}
							}
						}
					}
					return true;
				}
				// Without a commit, the final scan gets a 400 margin when a step was found and the
				// player stands beyond 790; otherwise the margin is 0.
				if (step != -1 && MathUtil.Abs(this.PosY) > 790)
				{
					depthMargin = (Scalar)400;
				}
				else
				{
					depthMargin = (Scalar)0;
				}
			}
		}
		// General scan: minDepth is the player's depth along Direction minus the margin, and it is
		// lowered further to 175 short of Anchor4 when a first bounce is pending.
		Scalar minDepth = this.PosY * this.Direction - depthMargin;
		step = Mathf.Max(startStep, 0);
		lowerBound = this.GetLowerBound();
		bestStep = -1;
		if (ball.BounceState == 0 && ball.BounceSteps[0] != -1)
		{
			minDepth = MathUtil.Min(minDepth, MathUtil.Abs(ball.Anchor4.y) - 175);
		}
		action = this.CurrentAction;
		int skipStep = this.FindNextNode(true, -1);
		int firstBounce = ball.BounceSteps[0];
		if (skipStep >= 0)
		{
			// skipStep is the midpoint of the next node and the first bounce using integer halves;
			// for example 30 and 20 give 15 + 10 = 25. Steps between the first bounce and skipStep
			// are skipped.
			skipStep = skipStep * 2 / 4 + firstBounce * 2 / 4;
		}
		while (true)
		{
			FixedVector point = ball.GetTrajectoryPoint(step, false).Pos;
			Scalar reachLimit = ((point.x - this.PosX) * this.Direction * this.Toggles[AiController.HandIndex] <= 0) ? this.AdjustA : this.AdjustB;
			// A candidate must lie beyond the net-side depth limit and stay between Percent(50) of
			// the lower bound and Percent(98) of the side's height limit.
			if (point.y * this.Direction > AiController.BaseHeight - (50 * this.Unit - 7) && point.z <= reachLimit * Tuning.Percent(98) && point.z >= lowerBound * Tuning.Percent(50))
			{
				if (step < ball.BounceSteps[0] || step > skipStep)
				{
					timeLeft = step * CGameTe.FallbackTimeStep - ball.ElapsedTime;
					targetPos.x = point.x;
					targetPos.y = point.y;
					if (timeLeft < reachTime)
					{
						leadPos = reachPos - direction * Tuning.Percent(50) * this.CurrentSegment.Acceleration * MathUtil.Square(reachTime - timeLeft);
					}
					else
					{
						leadPos = reachPos;
					}
					FixedVector originalLead = leadPos;
					// The action is chosen again when none is set, or when being an overhead
					// disagrees with whether the point is at or above AdjustC.
					if (action == ActionId.None || this.GetActionSide(action) == SurfaceKind.Overhead ^ point.z >= this.AdjustC)
					{
						leadPos.y = point.y;
						action = this.ChooseAction(ref point, ref leadPos);
					}
					targetPos.x -= this.GetActionOffset(action).x * this.Direction;
					targetPos.y += (50 * this.Unit - 7) * this.Direction;
					// If the offsets push the target to the far side of the lead position from the
					// ball point, that axis is clamped to the lead position.
					if (MathUtil.OppositeSign(targetPos.x - originalLead.x, point.x - originalLead.x))
					{
						targetPos.x = originalLead.x;
					}
					if (MathUtil.OppositeSign(targetPos.y - originalLead.y, point.y - originalLead.y))
					{
						targetPos.y = originalLead.y;
					}
					score = this.EvaluatePath(ref targetPos, timeLeft, ref reachPos, out hit, AiController.Limits2.Default);
					// A non-negative score deep enough is accepted. If a bounce exists, no skip
					// node was found and an earlier best is within −Percent(5), that earlier best
					// is preferred.
					if (score >= 0 && point.y * this.Direction >= minDepth)
					{
						if (ball.BounceSteps[0] != -1 && skipStep == -1 && bestStep != -1 && bestScore >= -Tuning.Percent(5))
						{
							step = bestStep;
							this.ArcTarget = bestTarget;
							score = bestScore;
							if (this.CurrentAction == ActionId.None)
							{
								this.CurrentAction = this.ChooseAction(ref bestPoint, ref bestReach);
							}
							break;
						}
						this.ArcTarget.x = point.x - this.GetActionOffset(action).x * this.Direction;
						this.ArcTarget.y = point.y + (50 * this.Unit - 7) * this.Direction;
						this.ArcTarget.z = point.z;
						this.CurrentAction = action;
						break;
					}
					if (ball.BounceState == 0 && ball.BounceSteps[0] != -1 && step < ball.BounceSteps[0])
					{
						// Points before the bounce get a Percent(6) bonus, which affects only the
						// best-candidate comparison.
						score += Tuning.Percent(6);
					}
					if (bestStep == -1 || score > bestScore)
					{
						bestStep = step;
						bestScore = score;
						bestHit = hit;
						bestTarget.x = point.x - this.GetActionOffset(action).x * this.Direction;
						bestTarget.y = point.y + (50 * this.Unit - 7) * this.Direction;
						bestTarget.z = point.z;
						bestPoint = point;
						bestReach = leadPos;
					}
				}
			}
			step++;
			// Near the end of the bounce window, once any best exists, the scan stops and decides
			// whether to use the best or give up.
			if (ball.BounceSteps[bounceSlot] != -1 && step >= ball.BounceSteps[bounceSlot] - Tuning.Percent(AiController.SmallStep) * CGameTe.PendingMenuAction && bestStep != -1)
			{
				bool giveUp = false;
				// Reads as (at the first step and bestScore below −1) or bestScore below −2.
				if (step == startStep && bestScore < -1 || bestScore < -2)
				{
					giveUp = true;
				}
				else if (score <= Tuning.Percent(5) && AiController.Game.Flags2[this.Index & 1] && MathUtil.Abs(partner.PosY) > 1114)
				{
					Scalar gap = (this.PosY - ball.Y) * this.Direction;
					if (gap < 0 || gap > 200 || MathUtil.Abs(ball.X - this.PosX) > AiController.BaseHeight)
					{
						// Projects the ball's line from its position to the last point onto the
						// partner's depth. Yielding happens when that crossing x lies on the
						// partner's side or within BaseHeight of the centre line.
						Scalar rise = point.y - ball.Y;
						Scalar fraction = (bool)rise ? (partner.PosY - ball.Y) / rise : Tuning.DefaultRatio;
						Scalar crossX = MathUtil.Lerp(ball.X, point.x, fraction);
						if (MathUtil.SameSign(crossX, partner.PosX) || MathUtil.Abs(crossX) < AiController.BaseHeight)
						{
							giveUp = true;
						}
					}
				}
				if (giveUp)
				{
					// The partner's Moving flag is cleared only when the partner is not also
					// yielding, so the two players do not both leave the ball.
					this.Flags |= StateFlags.Moving | StateFlags.Yielding;
					if ((partner.Flags & StateFlags.Yielding) == 0)
					{
						partner.Flags &= ~StateFlags.Moving;
					}
					this.AimTimer = AiController.NoTarget;
					this.CurrentAction = ActionId.None;
					this.ArcTarget.x = this.PosX;
					this.ArcTarget.y = this.PosY;
					return true;
				}
				step = bestStep;
				this.ArcTarget = bestTarget;
				score = bestScore;
				if (this.CurrentAction == ActionId.None)
				{
					this.CurrentAction = this.ChooseAction(ref bestPoint, ref bestReach);
				}
				break;
			}
			// Trajectory exhausted: the best candidate is used if it is within −Percent(5).
			if (step >= ball.TrajectoryCount)
			{
				if (bestStep != -1 && bestScore >= -Tuning.Percent(5))
				{
					step = bestStep;
					this.ArcTarget = bestTarget;
					score = bestScore;
					hit = bestHit;
					this.LastScore = score;
					this.LastHit = hit;
					if (this.CurrentAction == ActionId.None)
					{
						this.CurrentAction = this.ChooseAction(ref bestPoint, ref bestReach);
					}
					break;
				}
				Scalar finalLimit = ((point.x - this.PosX) * this.Direction * this.Toggles[AiController.HandIndex] <= 0) ? this.AdjustA : this.AdjustB;
				if (point.z >= finalLimit * Tuning.Percent(95))
				{
					// When the last point is still high, the target depth is pushed to at least
					// 100 beyond the player, and false is still returned.
					this.ArcTarget.y = MathUtil.Max(MathUtil.Abs(this.ArcTarget.y), MathUtil.Abs(this.PosY) + 100) * this.Direction;
				}
				return false;
			}
		}
		// Doubles split: leave sends this player away, claim sends the partner away, and flip
		// mirrors the side this player leaves toward.
		if (AiController.Game.Flags2[this.Index & 1])
		{
			bool leave = false;
			bool claim = false;
			bool flip = false;
			if (this.PosX * this.ArcTarget.x <= 0)
			{
				if (score < Tuning.Percent(-35) || (score < Tuning.Percent(25) && MathUtil.Abs(this.PosX - ball.X) > AiController.BaseHeight && (MathUtil.Abs(partner.PosY) > 640 || MathUtil.Abs(this.PosX - this.ArcTarget.x) > MathUtil.Abs(partner.PosX - this.ArcTarget.x)) || MathUtil.Abs(partner.PosY) < 640 && MathUtil.SameSign(partner.PosX, this.ArcTarget.x) && MathUtil.OppositeSign(partner.PosX, this.PosX)))
				{
					leave = true;
				}
				else
				{
					claim = true;
				}
			}
			else if ((partner.Flags & StateFlags.Yielding) != 0)
			{
				if (score < Tuning.Percent(-40))
				{
					leave = true;
					flip = true;
				}
				else
				{
					claim = true;
				}
			}
			else if (MathUtil.Abs(this.ArcTarget.y) > 840 && MathUtil.OppositeSign(this.ArcTarget.x, this.ArcTarget.x + this.GetActionOffset(action).x * this.Direction) && MathUtil.Abs(partner.PosY) > 840 && MathUtil.OppositeSign(partner.ArcTarget.x, this.ArcTarget.x))
			{
				leave = true;
				flip = true;
			}
			else if (MathUtil.Abs(this.ArcTarget.y) > 840 && MathUtil.Abs(partner.PosY) > 1189 && ball.PendingBounceIndex[0] != -1 && ball.GetTrajectoryPoint(ball.PendingBounceIndex[0], false).Pos.z >= this.AdjustC && ball.BounceSteps[0] != -1 && MathUtil.Abs(ball.Anchor4.x) < 300)
			{
				leave = true;
			}
			else if (score >= 0 || MathUtil.OppositeSign(this.ArcTarget.x - this.PosX, partner.PosX - this.PosX))
			{
				claim = true;
			}
			else if (score < Tuning.Percent(-20) && ball.BounceSteps[0] != -1 && MathUtil.OppositeSign(ball.Anchor4.x, this.PosX) && MathUtil.SameSign(partner.ArcTarget.x, ball.Anchor4.x))
			{
				leave = true;
				flip = true;
			}
			else if (score < Tuning.Percent(-40))
			{
				leave = true;
				flip = true;
			}
			if (leave)
			{
				this.Flags |= StateFlags.Moving | StateFlags.Yielding;
				this.AimTimer = AiController.NoTarget;
				this.CurrentAction = ActionId.None;
				// The side is chosen by the target's x sign XOR flip, and the chosen value is
				// scaled by Percent(75).
				this.ArcTarget.x = ((this.ArcTarget.x < 0 ^ flip) ? AiController.BufferSize : -256) * Tuning.Percent(75);
				this.ArcTarget.y = this.PosY;
				if ((partner.Flags & StateFlags.Yielding) == 0 && (partner.Flags & StateFlags.Moving) != 0 && partner.AimTimer == AiController.NoTarget)
				{
					partner.Flags &= ~StateFlags.Moving;
					partner.ManeuverTimer *= Tuning.Percent(33);
				}
				return true;
			}
			if (claim)
			{
				partner.Flags |= StateFlags.Moving;
				partner.AimTimer = AiController.NoTarget;
				partner.CurrentAction = ActionId.None;
				partner.ArcTarget.y = partner.PosY;
				// The partner is sent to the side opposite this player. When the target lies
				// across x = 0, a target beyond 200 from the centre reverses that choice.
				if (MathUtil.OppositeSign(this.ArcTarget.x, this.PosX))
				{
					partner.ArcTarget.x = (Scalar)((this.PosX > 0 ^ MathUtil.Abs(this.ArcTarget.x) > 200) ? -256 : AiController.BufferSize);
				}
				else
				{
					partner.ArcTarget.x = (Scalar)((this.PosX > 0) ? -256 : AiController.BufferSize);
				}
			}
		}
		// Same timer conversion as the committed path, with no delay term.
		this.Aim = step * ball.FrameStep - ball.ElapsedTime;
		this.AimTimer = (this.Aim * CGameTe.PendingMenuAction + Tuning.Percent(AiController.BaseHeight)).RoundToInt();
		this.Aim = this.Aim * 1000 + CGameTe.GameClock;
		if (this.AimTimer < 0)
		{
			this.Aim = (Scalar)0;
			this.AimTimer = AiController.NoTarget;
		}
		return true;
	}

	/// <summary>
	/// Pushes Velocity2.x only while the ball is on this player's side and has not bounced, a timer
	/// is set, the target is low and shallow, the ball is within 400 in depth and the player stands
	/// near the net. Steering can start at most once before the Steering flag is cleared.
	/// </summary>
	internal void ApplySteering()
	{
		BallController ball = AiController.Game.Ball;
		int timer = (this.Profile.Soul == PlayerRole.Computer) ? this.AimTimer : this.AltAimTimer;
		if (ball.Side * this.Direction > 0 && timer != AiController.NoTarget && MathUtil.Abs(this.ArcTarget.y) < 740 && this.ArcTarget.z < 200 && MathUtil.Abs(ball.Y - this.PosY) < 400 && (this.Flags & StateFlags.Steering) == 0 && ball.BounceState == 0 && MathUtil.Abs(this.PosY) < 700)
		{
			// Waiting time shrinks as Stats[17] grows; a started serve skips the wait.
			if (ball.ElapsedTime >= Tuning.Percent(20) + Tuning.Percent(45) * (1 - this.Stats[17] * Tuning.Hundredth) || ball.ServeStarted)
			{
				Scalar skill = (this.Stats[21] + this.Stats[17]) * Tuning.Percent(5);
				// pressure is capped at Percent(HandIndex) and rises as CounterBalance falls below
				// Percent(50).
				Scalar pressure = MathUtil.Min(Tuning.Percent(AiController.HandIndex), (Tuning.Percent(50) - AiController.Game.CounterBalance) * 5);
				Scalar speed = (this.GetStyleFactor() * (Tuning.Percent(80) + Tuning.Percent(20) * skill) + skill) * (1 - pressure) + AiController.Bias;
				Scalar frontReach;
				Scalar backReach;
				Scalar targetX = this.ArcTarget.x;
				if (this.Profile.Soul == PlayerRole.Computer)
				{
					// Higher levels lower speed; for example Level 5 with LevelBonus 0 gives
					// (5+0−1)>>2 = 1.
					speed -= this.Profile.Level + this.LevelBonus - 1 >> 2;
					ActionId action = ((int)this.Timeline.Action < 22) ? this.Timeline.Action : this.CurrentAction;
					if (action != ActionId.None)
					{
						// The reach toward the action's own side is the gap between its offset and
						// extent minus 1; the other side uses 80.
						Scalar reach = MathUtil.Abs(this.GetActionOffset(action).x - this.GetActionExtent(action).x) - 1;
						if (this.GetActionOffset(action).x * this.Direction > 0)
						{
							frontReach = (Scalar)80;
							backReach = reach;
						}
						else
						{
							frontReach = reach;
							backReach = (Scalar)80;
						}
					}
					else
					{
						frontReach = (backReach = (Scalar)60);
					}
					if (MathUtil.Abs(ball.PreviousVelocity.y) > Tuning.Percent(AiController.SmallStep))
					{
						// Shifts the target x along the ball's previous path to the player's
						// depth: Δx = vx·(PosY−ArcTarget.y)/vy.
						targetX += ball.PreviousVelocity.x * (this.PosY - this.ArcTarget.y) / ball.PreviousVelocity.y;
					}
				}
				else
				{
					frontReach = this.Anchor3;
					backReach = this.BackReach;
				}
				if (this.Profile.UseTiredness && (bool)this.Bonus2)
				{
					Scalar fatigue = this.Bonus2 * Tuning.Percent(20);
					speed *= MathUtil.Max(Tuning.Percent(50), 1 - fatigue);
				}
				// Toggles[33]−170 is clamped to [−15, HandIndex], divided by HandIndex and offset
				// by Percent(50); the result cuts speed by up to Percent(14) of itself.
				Scalar grip = MathUtil.Clamp(this.Toggles[33] - 170, (Scalar)(-15), (Scalar)AiController.HandIndex) / AiController.HandIndex + Tuning.Percent(50);
				speed *= 1 - grip * Tuning.Percent(14);
				FixedVector predicted;
				this.PredictPosition(out predicted, timer * CGameTe.FallbackTimeStep);
				FixedVector savedVelocity = this.Velocity2;
				// Steering triggers only when both the current and the predicted positions miss
				// the target by more than the reach on that side, and only when that raises speed
				// in the needed direction.
				if (predicted.x - frontReach > targetX && this.PosX - frontReach > targetX)
				{
					if (this.Velocity2.x > -speed)
					{
						this.Velocity2.x = -speed;
						this.Flags |= (StateFlags.Moving | StateFlags.Steering);
						this.ManeuverTimer += Tuning.Percent(25);
					}
				}
				else if (predicted.x + backReach < targetX && this.PosX + backReach < targetX && this.Velocity2.x < speed)
				{
					this.Velocity2.x = speed;
					this.Flags |= (StateFlags.Moving | StateFlags.Steering);
					this.ManeuverTimer += Tuning.Percent(25);
				}
				if ((this.Flags & StateFlags.Steering) != 0)
				{
					this.PredictPosition(out predicted, timer * CGameTe.FallbackTimeStep);
					// If the sideways push still misses, the velocity is restored and redirected
					// toward a trajectory point at Percent(66) of the timer, offset by the reach.
					if (predicted.x - frontReach > targetX || predicted.x + backReach < targetX)
					{
						this.Velocity2 = savedVelocity;
						BallController.TrajectoryPoint trajectoryPoint = ball.GetTrajectoryPoint((timer * Tuning.Percent(66)).RoundToInt(), true);
						FixedVector heading = trajectoryPoint.Pos;
						if (this.PosX > heading.x)
						{
							heading.x += frontReach;
						}
						else
						{
							heading.x -= backReach;
						}
						heading.x -= this.PosX;
						heading.y -= this.PosY;
						heading.z = (Scalar)0;
						heading.Normalize();
						this.Velocity2 = heading * speed;
						this.PredictPosition(out predicted, timer * CGameTe.FallbackTimeStep);
					}
					// Every steering push costs CostKind.Steering and reduces Countdown by
					// Percent(50).
					this.ApplyCostScaled(CostKind.Steering, Tuning.Percent(50));
					this.Countdown -= Tuning.Percent(50);
				}
			}
		}
	}

	/// <summary>
	/// An out-of-range kind falls back to Default, so the table lookups below stay inside their
	/// arrays.
	/// </summary>
	internal void SetAction(ShotSettings settings, ActionKind kind, int variant = -1)
	{
		Assert.IsTrue((int)kind < 10, string.Empty);
		if ((int)kind < 0 || (int)kind >= 10)
		{
			kind = ActionKind.Default;
		}
		this.fop = kind;
		this.Phase = AiController.Costs[(int)kind];
		// The heading comes from a per-kind table, negated and signed by Direction so it mirrors
		// between court ends.
		this.Heading2 = (Scalar)(-AiController.CourtDirectionOffsets[(int)kind] * this.Direction);
		if (variant >= 0)
		{
			this.ActionVariant = variant;
		}
		if (this.fop == ActionKind.Slice)
		{
			Scalar spread = this.Stats[18] * Tuning.Hundredth;
			// Slice sets Stamina from ComputeSpread plus ComputeOffset using Stats[18], capped at
			// 90, and returns before the Drive branch.
			settings.Stamina = MathUtil.Min(this.ComputeSpread(spread) + this.ComputeOffset(spread, settings.Volley * Tuning.Percent(95)), (Scalar)90);
			return;
		}
		if (this.fop == ActionKind.Drive)
		{
			// Drive sets Wind to 20 plus SpeedFactor of Volley, capped at 50.
			settings.Wind = MathUtil.Min(20 + this.SpeedFactor(settings.Volley), (Scalar)50);
		}
	}

	/// <summary>
	/// Pulls value toward magnitude amount in its own direction; zero or negative values move
	/// toward −amount. Without randomize, value 100, amount 10 and scale 50 give 100·40/50 + 10 =
	/// 90.
	/// </summary>
	internal void ApplyDrag(ref Scalar value, Scalar amount, Scalar scale, bool randomize = false)
	{
		if (randomize)
		{
			// The randomized form adds a random share of amount first, then scales by
			// scale/(scale+amount).
			value += CGameTe.RandomFixedValue() * ((value > 0) ? amount : (-amount));
			value *= scale / (scale + amount);
			return;
		}
		value *= (scale - amount) / scale;
		value += ((value > 0) ? amount : (-amount));
	}
}
