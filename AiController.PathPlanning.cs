/*
 * Drives an AI player's movement and shot choice, advancing its timers by one FallbackTimeStep per
 * call; the code treats Index & 1 as the team, Index ^ 2 as the partner and slots 0 to 3 as the
 * players. UpdateMovement steers toward ArcTarget through CheckSafeStep. CheckSafeStep compares
 * the point PlanPath predicts the player will stop at with the target and writes the steering
 * vector to Input and Heading2. UpdateMovement also counts down ManeuverTimer, which ApplyManeuver
 * re-arms, before looking for a new target. EvaluatePath uses the seven Sections stages to
 * estimate how much of a time budget is left after reaching a target, and it can pull the target
 * back to what is reachable in time. TryAction applies the shot ChooseAction picks, and
 * FindNextNode scans the ball's predicted trajectory for the first point low enough. State is
 * shared through fields such as ArcTarget, fnn, Flags, BrakeTime, ManeuverTimer and BaseLeftCode,
 * and through AiController.Game.
 */
using System;
using UnityEngine;

internal partial class AiController : BoneChain
{
	/// <summary>
	/// Predicts the point the player reaches while slowing to a threshold speed, writes it to
	/// target and returns the braking time. A timeLimit of -1000 or less means there is no limit.
	/// </summary>
	internal Scalar PlanPath(out FixedVector target, bool useDefaults, Scalar timeLimit)
	{
		Scalar deceleration;
		Scalar threshold;
		// With useDefaults the deceleration is 7 and the threshold 1. Otherwise both come from
		// ComputeReach and ComputeRanges, and the threshold grows with reach by Percent(50) of it.
		if (!useDefaults)
		{
			Scalar reach;
			Scalar range;
			this.ComputeReach(out reach, out range);
			Scalar unusedRange;
			this.ComputeRanges(range, out unusedRange, out deceleration);
			threshold = 1 + reach * Tuning.Percent(50);
		}
		else
		{
			deceleration = (Scalar)7;
			threshold = (Scalar)1;
		}
		target = this.Anchor5;
		// From here on, deceleration is the speed lost per FallbackTimeStep, so the model below
		// counts whole steps.
		deceleration *= CGameTe.FallbackTimeStep;
		int limitSteps = (timeLimit / CGameTe.FallbackTimeStep).cly();
		FixedVector velocity = this.Velocity2;
		// speed takes the value Normalize returns, and velocity is used afterwards as the
		// direction that this speed scales.
		Scalar speed = velocity.Normalize();
		// Number of whole steps needed to bring speed down to the threshold; it is zero when the
		// speed is already at or below the threshold.
		int stopSteps = MathUtil.Floor(MathUtil.Max(Tuning.Zero, speed - threshold) / deceleration);
		Scalar stopTime = stopSteps * CGameTe.FallbackTimeStep;
		int steps;
		// -1000 is the value CheckSafeStep passes when there is no limit. With a limit, the
		// simulation stops at whichever count comes first.
		if (timeLimit > -1000)
		{
			steps = Mathf.Min(stopSteps, limitSteps);
		}
		else
		{
			steps = stopSteps;
		}
		int i;
		int sum;
		// sum ends as 1 + 2 + ... + steps, the total of the per-step speed reductions.
		for (i = (sum = 0); i < steps; i++)
		{
			sum += i + 1;
		}
		// The distance adds up speed minus k decelerations for k = 1..steps, which is steps*speed
		// - deceleration*sum, floored at zero and scaled by the step and 100. Example: speed =
		// threshold + 4d, with d the per-step deceleration, gives stopSteps 4, sum 10 and 4*speed
		// - 10d.
		target += velocity * MathUtil.Max(Tuning.Zero, steps * speed - deceleration * sum) * CGameTe.FallbackTimeStep * (Scalar)100;
		// If the speed is still above the threshold, one extra step is counted. stopTime is never
		// cut by timeLimit; only the distance is. When braking ran in full with tuned values, one
		// step at threshold speed is taken back off the point.
		if (speed > threshold)
		{
			stopTime += CGameTe.FallbackTimeStep;
			if (!useDefaults && steps >= stopSteps)
			{
				target -= velocity * threshold * CGameTe.FallbackTimeStep * (Scalar)100;
			}
		}
		return stopTime;
	}

	/// <summary>
	/// Resets ManeuverTimer to the ApproachSpeeds entry picked by level, scaled per kind, minus a
	/// delay for that kind, plus a term that shrinks as Stats[22] grows, and clears BrakeTime.
	/// Kinds without a case, such as the cvw that UpdateMovement passes, take the default branch.
	/// </summary>
	internal void ApplyManeuver(EffectKind kind)
	{
		Scalar delay = (Scalar)0;
		Scalar scale = (Scalar)1;
		switch (kind)
		{
		default:
			// The default kind adds a delay based on style and level only while the target is
			// within 500 of y = 0.
			if (MathUtil.Abs(this.ArcTarget.y) < 500)
			{
				delay = AiController.ShotPriorities[(int)this.Style.Style] * (this.Profile.Level + this.LevelBonus) * CGameTe.FallbackTimeStep;
			}
			break;
		case EffectKind.cvy:
			scale = Tuning.Percent(50);
			break;
		case EffectKind.cvx:
			scale = Tuning.Percent(75);
			delay = Tuning.cmr(-25);
			break;
		case EffectKind.cvz:
			scale = Tuning.Percent(125);
			break;
		case EffectKind.cwa:
		{
			scale = Tuning.Percent(50);
			Scalar grip = this.ComputeGrip(AnimationClip2.dxy, false);
			// bias centres grip on Percent(50) and then becomes an exponent. A negative bias gives
			// 4/(4 + bias*Percent(250)), above 1; a non-negative bias gives 1 - bias*Percent(75),
			// at most 1; zero gives 1. A larger exponent pushes the random draw toward 0, so the
			// lerp moves toward its cmr(-60) end.
			Scalar bias = (grip - Tuning.Percent(50)) * 2;
			bias = ((bias < 0) ? (Scalar)(4 / (4 + bias * Tuning.Percent(250))) : (1 - bias * Tuning.Percent(75)));
			delay += MathUtil.Lerp(Tuning.cmr(-60), Tuning.cmr(0), MathUtil.Pow(CGameTe.RandomFixedValue(), bias)) - Tuning.cmr(150) + grip * Tuning.cmr(30);
			delay += AiController.BaseAcceleration;
			break;
		}
		case EffectKind.cwb:
			scale = Tuning.Percent(50);
			break;
		}
		this.ManeuverTimer = this.PickByLevel(AiController.ApproachSpeeds) * scale;
		this.ManeuverTimer -= delay;
		this.ManeuverTimer += ((1 - this.Stats[22] * Tuning.Hundredth) * Tuning.Percent(5) + CGameTe.FallbackTimeStep * Tuning.Percent(50)) * scale;
		this.BrakeTime = (Scalar)0;
	}

	/// <summary>
	/// Updates fnn from the gap between the predicted stop point and target. While the player still
	/// has to move, it writes the steering vector and returns false; it returns true when no
	/// steering is set. force skips the dead zone and the wait gate, and it plans with tuned
	/// braking instead of the defaults.
	/// </summary>
	internal bool CheckSafeStep(FixedVector target, bool force = false)
	{
		FixedVector stop;
		// An AimTimer of -1000 means unset, which turns the time limit off.
		this.PlanPath(out stop, !force, (this.AimTimer != -1000) ? ((this.AimTimer - 1) * CGameTe.FallbackTimeStep) : new Scalar(-1000));
		Scalar arrivalSpeed;
		FixedVector origin;
		this.btj(out origin, false);
		// A result of zero or less from EvaluatePath means the target cannot be reached within
		// AimTimer's time.
		if (!force && this.AimTimer != -1000 && this.EvaluatePath(ref target, (this.AimTimer - 1) * CGameTe.FallbackTimeStep, ref origin, out arrivalSpeed, AiController.Limits2.Default) <= 0)
		{
			this.ApplySteering();
		}
		Scalar speed = this.Velocity2.ccy();
		Scalar distance = (target - stop).ccy();
		Scalar tolerance = (Scalar)10;
		Scalar reach;
		Scalar range;
		this.ComputeReach(out reach, out range);
		// Slow players get a doubled tolerance of 20.
		if (speed <= this.GetStaminaCost(reach))
		{
			tolerance *= 2;
		}
		// Near the target, the mode is tz if speed is within Percent(150) of CachedSpeed, and cyp
		// otherwise. Farther away, an existing tz is kept until the gap reaches 10*Percent(250),
		// giving hysteresis between the two distances.
		if (distance < tolerance)
		{
			this.fnn = ((speed <= AiController.CachedSpeed * Tuning.Percent(150)) ? AiMode.tz : AiMode.cyp);
		}
		else if (this.fnn != AiMode.tz || distance >= 10 * Tuning.Percent(250))
		{
			this.fnn = AiMode.cyo;
			// A negative dot product means the current position Anchor5 and the stop point lie on
			// opposite sides of target, so the player would run past it; this gives cyq.
			if (this.AimTimer != -1000 && (stop - target) * (this.Anchor5 - target) < 0)
			{
				this.fnn = AiMode.cyq;
			}
		}
		// wait*1000 is compared with GameClock - LastBrakeTick to hold back steering while fkr is
		// cyb. It depends on the action and on how far the target lies from the stop point and
		// from y = 0.
		Scalar wait = Tuning.Percent(30);
		if (this.Timeline.Action == ActionId.xn)
		{
			wait = ((MathUtil.Abs(this.ArcTarget.y) >= 1189) ? Tuning.Percent(20) : Tuning.Percent(5));
		}
		else if (MathUtil.Abs(target.y - stop.y) > 350)
		{
			if (this.Timeline.Action == ActionId.xh || this.Timeline.Action == ActionId.xk)
			{
				wait = Tuning.Percent(7);
			}
			else
			{
				wait = Tuning.Percent(15);
			}
		}
		else if (MathUtil.Abs(target.y) < 600)
		{
			wait = Tuning.Percent(25);
		}
		// Steering is skipped when the mode is settled (tz or cyp). Otherwise it needs force, a
		// phase other than cyb, or the wait to have passed.
		if (this.fnn != AiMode.tz && this.fnn != AiMode.cyp && (force || this.fkr != PhaseKind.cyb || CGameTe.GameClock - this.LastBrakeTick > wait * 1000))
		{
			// BrakeTime counts down one step per call. While it lasts, y motion is cancelled by
			// pinning target.y to PosY, except in the volley case where (PosY -
			// target.y)*Direction is 200 or more.
			if (this.BrakeTime > 0)
			{
				this.BrakeTime -= CGameTe.FallbackTimeStep;
				if (this.BrakeTime > 0)
				{
					bool volleyAction = AiController.Game.ActionArgs[3] == 8 || AiController.Game.ActionArgs[3] == 5;
					if (!volleyAction || (this.PosY - target.y) * this.Direction < 200)
					{
						target.y = this.PosY;
					}
				}
				else
				{
					// When the countdown ends, BrakeTime stays at zero if TryFindTarget succeeds;
					// otherwise it restarts at cmr(1) and retries.
					this.BrakeTime = (this.TryFindTarget() ? Tuning.Zero : Tuning.cmr(1));
				}
			}
			// Steering is measured from the predicted stop point, not the current position, so
			// momentum is already counted; y is negated.
			this.Input = target.x - stop.x;
			this.Heading2 = -(target.y - stop.y);
			// Unforced calls zero any component under 5.
			if (!force)
			{
				if (MathUtil.Abs(this.Input) < 5)
				{
					this.Input = (Scalar)0;
				}
				if (MathUtil.Abs(this.Heading2) < 5)
				{
					this.Heading2 = (Scalar)0;
				}
			}
			if ((bool)this.Input || (bool)this.Heading2)
			{
				// length is half the magnitude, so the result has magnitude 2. Example: (3, 4)
				// becomes (1.2, 1.6).
				Scalar length = MathUtil.Sqrt(MathUtil.Square(this.Input) + MathUtil.Square(this.Heading2)) >> 1;
				this.Input /= length;
				this.Heading2 /= length;
			}
			return false;
		}
		return true;
	}

	internal void UpdateMovement()
	{
		ActionKind2 movement = ActionKind2.cyh;
		BallController ball = AiController.Game.Ball;
		// Steering is rebuilt from zero each call, so a branch that never calls CheckSafeStep
		// leaves the player with no input.
		this.Input = (this.Heading2 = (Scalar)0);
		if ((this.Flags & StateFlags.cye) == StateFlags.tz)
		{
			// true means no steering was produced. movement switches to cyi only when the mode has
			// settled to tz.
			if (this.CheckSafeStep(new FixedVector(this.ArcTarget.x, this.ArcTarget.y, Tuning.Zero), false))
			{
				if ((this.Flags & StateFlags.cyd) != StateFlags.tz)
				{
					this.ActionTimer += CGameTe.FallbackTimeStep * this.BoostAmount;
				}
				if (this.fnn == AiMode.tz)
				{
					movement = ActionKind2.cyi;
				}
			}
			else if (Mathf.Abs((int)this.PosY) > 1114 && this.fnn != AiMode.cyq && !AiController.Game.Flags2[this.Index + 1 & 1] && (MathUtil.Abs(this.PosX) < CourtScene.BaseDelay * Tuning.Percent(75) || (this.Velocity2.ccy() > this.Pace >> 1 && MathUtil.OppositeSign(this.PosX, this.Velocity2.x))))
			{
				// This branch is reached when CheckSafeStep returned false and the player is deep
				// (|PosY| > 1114), not overshooting, with the other team's Flags2 off, and either
				// near the middle or fast and heading toward x = 0. With the ball on the far side,
				// the player stops only if the opponent in slot (Index + 1) & 1 will strike within
				// reactionTime. That window widens as BottomFrame falls below Percent(65) and
				// CounterBalance below Percent(50).
				if (this.Direction * ball.Side < Tuning.Zero)
				{
					AiController opponent = AiController.Game.Players[this.Index + 1 & 1];
					Scalar reactionTime = Tuning.Percent(20);
					reactionTime += (Tuning.Percent(65) - AiController.Game.BottomFrame) * Tuning.Percent(25) + (Tuning.Percent(50) - AiController.Game.CounterBalance) * Tuning.Percent(50);
					if (opponent.AimTimer != -1000 && opponent.AimTimer * CGameTe.FallbackTimeStep < reactionTime)
					{
						this.Heading2 = (this.Input = (Scalar)0);
						this.fnn = AiMode.cyp;
					}
				}
				else if ((this.Flags & StateFlags.cyd) == StateFlags.tz)
				{
					this.Heading2 = (this.Input = (Scalar)0);
				}
			}
		}
		else if (AiController.Game.Flags2[this.Index & 1] && this.Velocity2.ccy() <= Tuning.Percent(90) && this.fkr != PhaseKind.cyb && (ball.Y * this.Direction > this.PosY * this.Direction + 150 || this.Direction * ball.Side < Tuning.Zero))
		{
			// This branch runs when cye is set and the team's Flags2 is on. The player moves
			// beside the partner at x = 256 on the side opposite the partner's ArcTarget.x, halved
			// when guess and the partner share a side.
			AiController partner = AiController.Game.Players[this.Index ^ 2];
			FixedVector guess;
			this.btj(out guess, false);
			this.ArcTarget.x = (Scalar)((partner.ArcTarget.x < Tuning.Zero) ? 256 : -256);
			if (guess.x * partner.PosX >= Tuning.Zero)
			{
				this.ArcTarget.x >>= 1;
			}
			// cyd is set again only while the ball is on the far side. Otherwise, if guess and the
			// partner lie on opposite sides of x = 0, the player holds its position, and cyc is
			// cleared.
			this.Flags &= ~StateFlags.cyd;
			if (this.Direction * ball.Side < Tuning.Zero)
			{
				this.Flags |= StateFlags.cyd;
			}
			else
			{
				if (guess.x * partner.PosX < Tuning.Zero)
				{
					this.ArcTarget.x = this.PosX;
					this.ArcTarget.y = this.PosY;
				}
				this.Flags &= ~StateFlags.cyc;
			}
		}
		// Choosing cyi also sets ComputeMovement's second argument.
		this.ComputeMovement(movement, movement == ActionKind2.cyi, false);
		// This branch handles the ball on the far side, judged by Side times Direction.
		if (ball.Side * this.Direction < Tuning.Zero)
		{
			if ((this.Flags & StateFlags.cyd) == StateFlags.tz)
			{
				if (ball.BounceSteps[0] != -1)
				{
					this.SteerTowardTarget();
				}
			}
			else if (this.foq == ActionKind.cup && ball.HitSide == 0)
			{
				// When the ball is falling after a bounce and the target lies beyond 989, the
				// target is pulled in to 989 unless an opponent can strike before ball.z / 4.
				Scalar baseline = (Scalar)989;
				if (MathUtil.Abs(this.ArcTarget.y) > baseline && ball.BounceState > 0 && ball.PreviousVelocity.z < Tuning.Zero)
				{
					int index;
					// Checks both opponents ((Index & 1) ^ 1 and that index + 2). The loop ends with
					// index >= 4 only if neither can strike soon.
					for (index = (this.Index & 1) ^ 1; index < 4; index += 2)
					{
						AiController other = AiController.Game.Players[index];
						if (other.AimTimer != -1000 && other.AimTimer < ball.z / 4)
						{
							break;
						}
					}
					if (index >= 4)
					{
						this.ArcTarget.y = baseline * this.Direction;
					}
				}
			}
		}
		else if ((this.Flags & StateFlags.cyd) == StateFlags.tz)
		{
			// This branch covers the ball on this side (or Side*Direction equal to zero) with cyd
			// clear, and counts ManeuverTimer down.
			this.ManeuverTimer -= CGameTe.FallbackTimeStep;
			// A timer left inside the last step fires early with probability 1 - timer/step.
			// Example: a quarter step left fires about three times in four, so fractional timers
			// average out.
			if (this.ManeuverTimer > Tuning.Zero && this.ManeuverTimer < CGameTe.FallbackTimeStep && CGameTe.RandomFixedValue() > this.ManeuverTimer / CGameTe.FallbackTimeStep)
			{
				this.ManeuverTimer = Tuning.Zero;
			}
			if (this.ManeuverTimer <= Tuning.Zero)
			{
				// Deep players (|PosY| > 640) re-arm with cvw, which takes ApplyManeuver's default
				// branch; others use cvx.
				if (MathUtil.Abs(this.PosY) > 640)
				{
					this.ApplyManeuver(EffectKind.cvw);
				}
				else
				{
					this.ApplyManeuver(EffectKind.cvx);
				}
				this.PreviousPos = this.ArcTarget;
				if (this.TryFindTarget() && (this.Flags & StateFlags.cyd) == StateFlags.tz)
				{
					this.ActionTimer = Tuning.Zero;
					this.Flags |= StateFlags.cyd;
					// scoreLimit moves between Percent(-15) and zero as Limits[0] changes. When
					// LastScore is below it and both the player and the target are deeper than
					// 939, the player stops and retargets through btj.
					Scalar scoreLimit = MathUtil.Lerp(Tuning.Percent(-15), Tuning.Zero, 2 * (1 - this.Limits[0] * Tuning.Hundredth));
					if (this.LastScore < scoreLimit && MathUtil.Abs(this.PosY) > 939 && MathUtil.Abs(this.ArcTarget.y) > 939)
					{
						this.StopMovement();
						this.btj(out this.ArcTarget, true);
						if (CGameTe.RandomFixedValue() < Tuning.Percent(75))
						{
							// About three times in four, x is nudged toward the ball's Anchor4.x.
							// The gap beyond 100 is capped at 125, multiplied by a random
							// fraction, and applied only if the result is at least 40. Example: a
							// gap of 300 gives up to 125; a gap of 150 gives at most 50, applied
							// only when the fraction reaches 0.8.
							Scalar shift = AiController.Game.Ball.Anchor4.x - this.ArcTarget.x;
							shift = MathUtil.Sign(shift) * MathUtil.Clamp(MathUtil.Abs(shift) - 100, Tuning.Zero, (Scalar)125) * CGameTe.RandomFixedValue();
							if (MathUtil.Abs(shift) >= 40)
							{
								this.ArcTarget.x += shift;
							}
						}
					}
					if (this.ArcTarget.z < this.AdjustC)
					{
						// For a low target, BrakeTime = 1/(Percent(225) + skill), where skill
						// comes from the mean of four stats. A multiplier falling from One to
						// Percent(70) applies as |spin x| rises from 35 over the next 55. It is
						// then scaled by how deep the bounce and the player are (2378 is 2*1189),
						// reduced by the ball's elapsed time, and capped at Percent(80) of the aim
						// time.
						Scalar skill = (this.Stats[27] + this.Stats[31] + this.Stats[32] + this.Stats[22]) / 4 * Tuning.Hundredth * Tuning.Percent(100);
						this.BrakeTime = 1 / (Tuning.Percent(225) + skill);
						this.BrakeTime *= MathUtil.Lerp(Tuning.One, Tuning.Percent(70), MathUtil.Max(Tuning.Zero, MathUtil.Abs(ball.SpinVector.x) - 35) / 55);
						this.BrakeTime *= (MathUtil.Min(Tuning.cmn(1189), MathUtil.Abs(ball.LastBouncePoint.y)) + MathUtil.Min(Tuning.cmn(1189), MathUtil.Abs(this.PosY))) / 2378;
						this.BrakeTime -= ball.ElapsedTime;
						if (this.AimTimer != -1000)
						{
							this.BrakeTime = MathUtil.Min(this.BrakeTime, this.AimTimer * CGameTe.FallbackTimeStep * Tuning.Percent(80));
						}
					}
					// A new target returns the mode to cyo and sets Game.IsReady.
					this.fnn = AiMode.cyo;
					AiController.Game.IsReady = true;
				}
			}
		}
		// This is a one-shot decision, latched by cyf, on whether to leave the ball. It needs the
		// ball before its bounce, a predicted bounce, a nonzero MatchMode, the ball on this side,
		// and Game.no of at least 4.
		if ((this.Flags & StateFlags.cyf) == StateFlags.tz && ball.BounceState == 0 && ball.BounceSteps[0] != -1 && AiController.Game.MatchMode != Tuning.Zero && ball.Side * this.Direction > Tuning.Zero && (int)AiController.Game.no >= 4)
		{
			this.Flags |= StateFlags.cyf;
			Scalar margin;
			if (AiController.Game.Flags2[this.Index & 1])
			{
				margin = CourtScene.AltBaseScale;
			}
			else
			{
				margin = CourtScene.BaseDelay;
			}
			// sideOut and longOut give how far Anchor4 lies beyond the side margin, or beyond y =
			// 1189, plus ChairFrameB; a positive value means outside.
			Scalar sideOut = MathUtil.Abs(AiController.Game.Ball.Anchor4.x) - margin - CourtScene.ChairFrameB;
			Scalar longOut = MathUtil.Abs(AiController.Game.Ball.Anchor4.y) - 1189 - CourtScene.ChairFrameB;
			Scalar bias;
			// bias depends on whether the player stands behind the ball's Anchor4 along Direction.
			// Both distances then move away from zero by bias.
			if (this.PosY * this.Direction > ball.Anchor4.y * this.Direction)
			{
				bias = AiController.BoostTable[(int)this.Style.Style] * Tuning.Percent(50) - 2;
			}
			else
			{
				bias = AiController.ShotStaminaCosts[(int)this.Style.Style] * Tuning.Percent(75);
			}
			if (sideOut > Tuning.Zero)
			{
				sideOut += bias;
			}
			else
			{
				sideOut -= bias;
			}
			if (longOut > Tuning.Zero)
			{
				longOut += bias;
			}
			else
			{
				longOut -= bias;
			}
			// With Percent(n) read as n/100, leaving is accepted with chance Percent(50) + 4 per
			// cent per unit of sideOut (2 for longOut), for values above -12. Examples: 0 gives
			// one half, 12.5 gives certainty, and -11 gives about 6 per cent.
			if ((sideOut > -12 && CGameTe.RandomFixedValue() < Tuning.Percent(50) + sideOut * Tuning.Percent(4)) || (longOut > -12 && CGameTe.RandomFixedValue() < Tuning.Percent(50) + longOut * Tuning.Percent(2)))
			{
				AiController.Game.Ball.HitSide = 1;
				this.IsCharging = true;
				// When the ball is clearly out or the target is short, the player stops and holds
				// its spot, with the same random drift toward the ball. Unless fkr is tz, it
				// starts transition xw and enters phase cxz.
				if (MathUtil.Abs(this.ArcTarget.y) < 600 || sideOut > 75 || longOut > 125)
				{
					this.StopMovement();
					this.ArcTarget.x = this.PosX;
					this.ArcTarget.y = this.PosY;
					if (CGameTe.RandomFixedValue() < Tuning.Percent(75))
					{
						Scalar drift = AiController.Game.Ball.Anchor4.x - this.ArcTarget.x;
						drift = MathUtil.Sign(drift) * MathUtil.Clamp(MathUtil.Abs(drift) - 100, Tuning.Zero, (Scalar)125) * CGameTe.RandomFixedValue();
						if (MathUtil.Abs(drift) >= 40)
						{
							this.ArcTarget.x += drift;
						}
					}
					if (this.fkr != PhaseKind.tz)
					{
						this.Timeline.BeginTransition(ActionId.xw, true, new Scalar());
						this.fkr = PhaseKind.cxz;
					}
				}
			}
		}
	}

	/// <summary>
	/// Estimates the time to run from Anchor5 to target using the seven Sections stages, and
	/// returns budget minus that time, so zero or less means the budget is too short. arrivalSpeed
	/// receives the estimated speed on arrival. Mode fel models braking to a stop within the
	/// budget. Mode fek pulls target back along the path to the point reached at budget and then
	/// switches to fem.
	/// </summary>
	internal Scalar EvaluatePath(ref FixedVector target, Scalar budget, ref FixedVector origin, out Scalar arrivalSpeed, AiController.Limits2 mode = AiController.Limits2.Default)
	{
		int stageIndex;
		FixedVector toOrigin = origin - this.Anchor5;
		FixedVector direction = target - this.Anchor5;
		direction.z = (Scalar)0;
		arrivalSpeed = (Scalar)0;
		// distance takes Normalize's return value, and direction then serves as the heading in the
		// dot products below.
		Scalar distance = direction.Normalize();
		Scalar projection = toOrigin * direction;
		FixedVector projected = direction * projection;
		Scalar elapsed = (Scalar)0;
		Scalar timeScale = (Scalar)1;
		Scalar reach;
		Scalar range;
		this.ComputeReach(out reach, out range);
		Scalar minSpeed = this.GetStaminaCost(reach);
		if (this.Profile.UseTiredness)
		{
			timeScale += Tuning.Percent(10) * (this.Bonus2 - this.LeanTarget);
		}
		// When origin is not ahead of the start along the target direction, the time to cover the
		// projected offset from rest is sqrt(2*offset/(100*Acceleration)), and the run is measured
		// from origin.
		if (projection <= 0)
		{
			direction = target - origin;
			direction.z = (Scalar)0;
			Scalar offset = projected.ccy();
			elapsed = MathUtil.Sqrt(2 * offset / (100 * this.CurrentSegment.Acceleration)) * timeScale;
			distance = direction.Normalize();
		}
		else
		{
			// When origin is ahead, the velocity component along direction counts as a head start,
			// and the run is measured from the start shifted sideways onto origin's line.
			Scalar lateralSpeed = (direction * (this.Velocity2 * direction)).ccy();
			FixedVector lateral = toOrigin - projected;
			direction = target - (this.Anchor5 + lateral);
			direction.z = (Scalar)0;
			distance = direction.Normalize();
			Scalar skipped = (Scalar)0;
			// Stages whose EndVelocity the current speed already covers are skipped. Their time is
			// collected in skipped, and their distance is added so that distance counts from the
			// profile's start.
			for (stageIndex = 0; stageIndex < 7; stageIndex++)
			{
				AiController.BallTrajectory passed = this.Sections[stageIndex];
				if (passed.EndVelocity > lateralSpeed)
				{
					break;
				}
				lateralSpeed -= passed.EndVelocity;
				skipped += passed.Time;
				distance += passed.Dist;
			}
			// In the first stage not skipped, partTime is the positive root of Velocity*t*t/2 +
			// InitialVelocity*t = lateralSpeed; only stage 6 may fail this.
			if (stageIndex < 7)
			{
				AiController.BallTrajectory current = this.Sections[stageIndex];
				Scalar discriminant = MathUtil.Square(current.InitialVelocity) + 2 * current.Velocity * lateralSpeed;
				Assert.Check(discriminant > 0 || stageIndex == 6, string.Empty);
				Scalar partTime = (-current.InitialVelocity + MathUtil.Sqrt(MathUtil.Max(Tuning.Zero, discriminant))) / current.Velocity;
				Assert.Check((partTime >= 0 && partTime <= current.Time) || stageIndex == 6, string.Empty);
				skipped += partTime;
				distance += current.DistanceAt(partTime);
			}
			// elapsed starts negative by the skipped time, so timing the full profile below
			// cancels out the head start.
			elapsed -= skipped * timeScale;
		}
		Scalar unusedRange;
		Scalar deceleration;
		this.ComputeRanges(range, out unusedRange, out deceleration);
		FixedVector alongVelocity = direction * (this.Velocity2 * direction);
		Scalar turnLimit = minSpeed * 2;
		Scalar alongSpeed = alongVelocity.ccy();
		Scalar speedLoss = (Scalar)0;
		Scalar turnPenalty = (Scalar)0;
		// Below twice minSpeed along the path, m = 1 - dot(heading, direction) is 0 when facing
		// the target and 2 when facing away. It costs m^3*weight*minSpeed in speed and
		// Percent(15)*weight*(m^4 - 1)/15 in time. m = 2 gives 1 and m = 0 gives -1/15, a small
		// credit; weight is the lesser of the speed shortfall and distance/250.
		if (alongSpeed < turnLimit)
		{
			int angle = 1024 * (1 + this.Direction.Sign) + (int)this.Heading;
			Scalar headingX = -Tuning.Sin(angle);
			Scalar headingY = Tuning.Cos(angle);
			Scalar misalignment = 1 - (headingX * direction.x + headingY * direction.y);
			Scalar turnWeight = MathUtil.Min(1 - alongSpeed / turnLimit, distance / 250);
			Scalar curve = MathUtil.Square(misalignment) * misalignment;
			speedLoss = curve * turnWeight * minSpeed;
			curve *= misalignment;
			curve = (curve - 1) / 15;
			turnPenalty = Tuning.Percent(15) * curve * turnWeight;
			elapsed += turnPenalty;
		}
		bool found = false;
		// The stages consume distance, and the stage where it runs out sets found, stepTime and
		// arrivalSpeed. FindTimeForDistance takes the distance negated, and PositionAt's result is
		// used as a speed.
		for (stageIndex = 0; stageIndex < 7; stageIndex++)
		{
			AiController.BallTrajectory stage = this.Sections[stageIndex];
			Scalar stepTime;
			Scalar distanceBefore = distance;
			if (distance <= stage.Dist)
			{
				stepTime = stage.FindTimeForDistance(-distance);
				found = true;
				arrivalSpeed = stage.PositionAt(stepTime);
				distance = (Scalar)0;
			}
			else
			{
				stepTime = stage.Time;
				distance -= stage.Dist;
				arrivalSpeed = stage.StartVelocity + stage.EndVelocity;
			}
			// In fel mode, 100*v*v/14 is the stopping distance at deceleration 7. Braking starts
			// in this stage once that distance reaches the remaining distance minus 5 and time is
			// still left.
			if (mode == AiController.Limits2.fel)
			{
				Scalar brakeDistance = 100 * MathUtil.Square(arrivalSpeed) / 14;
				Scalar slack = budget - (elapsed + stepTime * timeScale);
				if (brakeDistance >= distance - 5 && slack > 0)
				{
					Scalar startDistance = distance;
					Scalar fullTime = stepTime;
					// If the stopping distance overshoots by 5 or more, the code bisects up to 6
					// times for the time in this stage where the stopping distance matches the
					// remaining distance within 5.
					if (brakeDistance >= distance + 5)
					{
						Scalar low = (Scalar)0;
						Scalar high = stepTime;
						int iteration;
						for (iteration = 0; iteration < 6; iteration++)
						{
							stepTime = (low + high) >> 1;
							distance = distanceBefore - stage.DistanceAt(stepTime);
							arrivalSpeed = stage.PositionAt(stepTime);
							Scalar error = 100 * MathUtil.Square(arrivalSpeed) / 14 - distance;
							if (error > 5)
							{
								high = stepTime;
							}
							else if (error < -5)
							{
								low = stepTime;
							}
							else
							{
								break;
							}
						}
						Assert.Check(iteration < 6, string.Empty);
					}
					found = true;
					// brakeTime is the time needed to slow to speed 1 at deceleration 7.
					Scalar brakeTime = (arrivalSpeed - 1) / 7;
					Scalar surplus = budget - (elapsed + (stepTime + brakeTime) * timeScale);
					// Short of budget, the code first tries to reach the target in the next stage
					// without braking. Otherwise it bisects the switch time so that braking for
					// the rest of the budget ends within 5 of the target. gap is the distance left
					// after that braking, and arrivalSpeed is the speed at the end of the budget.
					if (surplus < 0)
					{
						Scalar lowTime = stepTime;
						Scalar highTime = budget - elapsed;
						Scalar gap = Tuning.Zero;
						AiController.BallTrajectory nextStage = (stageIndex < 6) ? this.Sections[stageIndex + 1] : null;
						bool search = true;
						if (highTime > stage.Time && nextStage != null)
						{
							Scalar nextTime = nextStage.FindTimeForDistance(-startDistance);
							if (nextTime + stage.Time >= highTime)
							{
								stepTime = nextTime + stage.Time;
								arrivalSpeed = nextStage.PositionAt(nextTime);
								distance = (Scalar)0;
								search = false;
							}
						}
						if (search)
						{
							int attempt;
							for (attempt = 0; attempt < 6; attempt++)
							{
								stepTime = (lowTime + highTime) >> 1;
								if (stepTime > stage.Time && nextStage != null)
								{
									Scalar nextLocal = stepTime - stage.Time;
									distance = distanceBefore - (stage.Dist + nextStage.DistanceAt(nextLocal));
									arrivalSpeed = nextStage.PositionAt(nextLocal);
								}
								else
								{
									distance = distanceBefore - stage.DistanceAt(stepTime);
									arrivalSpeed = stage.PositionAt(stepTime);
								}
								Scalar remainingTime = MathUtil.Max(Tuning.Zero, budget - (elapsed + stepTime * timeScale));
								gap = distance - 100 * (arrivalSpeed * remainingTime - 7 * MathUtil.Square(remainingTime) / 2);
								arrivalSpeed = arrivalSpeed - 7 * remainingTime;
								if (gap < -5)
								{
									highTime = stepTime;
								}
								else if (gap > 5)
								{
									lowTime = stepTime;
								}
								else
								{
									break;
								}
							}
							// If the bisection runs out with more than 10 still to cover, the time
							// is extended by gap/arrivalSpeed.
							if (attempt == 6)
							{
								if (startDistance > 0 && gap > 10 && arrivalSpeed > 0)
								{
									stepTime += gap / arrivalSpeed;
								}
								else
								{
									Assert.Check(attempt < 6 || gap < 10 || startDistance > 0, string.Empty);
								}
							}
						}
					}
					else
					{
						// lead is elapsed plus the stage time minus turnPenalty. When lead is
						// negative and lead*arrivalSpeed < -10, up to 4 bisections between
						// stepTime and the unbraked fullTime find where stopping from arrivalSpeed
						// - 1 at the tuned deceleration fits the distance plus 10.
						Scalar lead = elapsed - turnPenalty + stepTime * timeScale;
						if (lead < 0 && lead * arrivalSpeed < -10)
						{
							Scalar lowBound = stepTime;
							Scalar highBound = fullTime;
							int tries;
							for (tries = 0; tries < 4; tries++)
							{
								stepTime = (lowBound + highBound) >> 1;
								distance = distanceBefore + 10 - stage.DistanceAt(stepTime);
								arrivalSpeed = stage.PositionAt(stepTime);
								Scalar mismatch = 100 * MathUtil.Square(MathUtil.Max(Tuning.Zero, arrivalSpeed - 1)) / (2 * deceleration) - distance;
								if (mismatch > 5)
								{
									highBound = stepTime;
								}
								else if (mismatch < -5)
								{
									lowBound = stepTime;
								}
								else
								{
									break;
								}
							}
							Assert.Check(tries < 4, string.Empty);
							Scalar adjustedLead = elapsed - turnPenalty + stepTime * timeScale;
							Scalar decelTime = (arrivalSpeed - 1) / deceleration;
							// If adjustedLead is still negative, the code adds decelTime plus half
							// of (decelTime - elapsed) when the speed is over 1 and elapsed <
							// Percent(-4), and adds -2*elapsed otherwise. If it is not negative,
							// arrival is at rest and decelTime is scaled by lead/(adjustedLead -
							// lead).
							if (adjustedLead < 0)
							{
								Scalar probeTime = stepTime + adjustedLead;
								arrivalSpeed = stage.PositionAt(probeTime);
								if (arrivalSpeed > 1 && elapsed < Tuning.Percent(-4))
								{
									stepTime += decelTime;
									stepTime += (decelTime - elapsed) * Tuning.Percent(50);
								}
								else
								{
									stepTime += -2 * elapsed;
								}
							}
							else
							{
								arrivalSpeed = (Scalar)0;
								stepTime -= decelTime * lead / (adjustedLead - lead);
							}
							// An arrival below minSpeed trims up to min(budget/2, Percent(10)),
							// weighted by a triangle that peaks at minSpeed/2 and is zero at 0 and
							// at minSpeed.
							if (arrivalSpeed < minSpeed)
							{
								stepTime -= MathUtil.Min(budget / 2, Tuning.Percent(10)) * (1 - MathUtil.Abs(arrivalSpeed - minSpeed / 2) / (minSpeed / 2));
							}
						}
						else
						{
							arrivalSpeed = (Scalar)0;
						}
					}
				}
				else
				{
					// In fel mode, a stage with no braking point reports arrivalSpeed 0.
					arrivalSpeed = (Scalar)0;
				}
			}
			elapsed += stepTime * timeScale;
			// In fek mode, passing the budget pulls target back by the distance this stage covers
			// after the cut time; switching to fem makes this happen only once.
			if (mode == AiController.Limits2.fek && elapsed > budget)
			{
				Scalar cutTime = stepTime - (elapsed - budget);
				Scalar overshoot = stage.DistanceAt(stepTime) - stage.DistanceAt(cutTime);
				target -= direction * overshoot;
				mode = AiController.Limits2.fem;
			}
			if (found)
			{
				break;
			}
		}
		// When the profile runs out with distance left, the player cruises at GetRecoveryRate,
		// covering speed*100 per unit time. In fel mode the stopping distance at deceleration 7 is
		// held back. Over budget, elapsed grows by the shortfall and the speed still left is 7
		// times it. With time to spare, speed is 0, and a Percent(10) credit applies if the cruise
		// speed is over 1.
		if (stageIndex == 7)
		{
			arrivalSpeed = this.GetRecoveryRate();
			if (mode == AiController.Limits2.fel)
			{
				Scalar stopDistance = 100 * MathUtil.Square(arrivalSpeed) / 14;
				distance -= stopDistance;
				Scalar cruiseTime = distance / (arrivalSpeed * 100);
				Scalar stopTime = (arrivalSpeed - 1) / 7;
				Scalar leftover = budget - (elapsed + cruiseTime + stopTime * timeScale);
				if (leftover < 0)
				{
					elapsed -= leftover;
					arrivalSpeed = -7 * leftover;
				}
				else
				{
					if (arrivalSpeed > 1)
					{
						elapsed -= timeScale * Tuning.Percent(10);
					}
					arrivalSpeed = (Scalar)0;
				}
				elapsed += cruiseTime;
			}
			else
			{
				Scalar runTime = distance / (arrivalSpeed * 100);
				elapsed += runTime;
				// In fek mode over budget, the pull-back distance uses Pace. It covers only the
				// overrun if the budget ends during the cruise, or the whole cruise plus the tail
				// of stage 6 if the budget ends before it.
				if (mode == AiController.Limits2.fek && elapsed > budget)
				{
					AiController.BallTrajectory lastStage = this.Sections[6];
					Scalar overshootDistance;
					Scalar before = elapsed - runTime;
					if (budget >= before)
					{
						overshootDistance = this.Pace * 100 * (elapsed - budget);
					}
					else
					{
						Scalar lastTime = lastStage.Time - (before - budget);
						overshootDistance = this.Pace * 100 * runTime;
						overshootDistance += lastStage.Dist - lastStage.DistanceAt(lastTime);
					}
					target -= direction * overshootDistance;
				}
			}
		}
		// Velocity across the path also has to be braked away, so elapsed is at least three times
		// (sideDrift - 1)/(2*deceleration).
		Scalar sideDrift = (this.Velocity2 - alongVelocity).ccy();
		Scalar correction = MathUtil.Max(Tuning.Zero, (sideDrift - 1) / (2 * deceleration));
		elapsed = MathUtil.Max(elapsed, correction * 3);
		arrivalSpeed = MathUtil.Max(Tuning.Zero, arrivalSpeed - speedLoss);
		// A positive return is spare time.
		return budget - elapsed;
	}

	/// <summary>
	/// Returns the index of the first predicted trajectory point whose z is at or below
	/// GetUpperBound, or -1 if there is no pending bounce or no such point. The scan starts at
	/// start, or at the ball's pending index when start is negative. early raises the bound by
	/// (30*Unit) &gt;&gt; 2. With early, a point at |y| 1800 or beyond also returns the first point
	/// at or below AdjustC, or that point itself.
	/// </summary>
	internal int FindNextNode(bool early = false, int start = -1)
	{
		Scalar limit = this.GetUpperBound();
		BallController ball = AiController.Game.Ball;
		// A BounceState of 0 reads slot 1; any other state reads slot 0.
		int side = (ball.BounceState != 0) ? 0 : 1;
		if (ball.PendingBounceIndex[side] == -1)
		{
			return -1;
		}
		if (early)
		{
			limit += 30 * this.Unit >> 2;
		}
		int firstLow = -1;
		for (int i = ((start < 0) ? ball.PendingBounceIndex[side] : start); i < ball.TrajectoryCount; i++)
		{
			FixedVector pos = ball.GetTrajectoryPoint(i, false).Pos;
			if (early)
			{
				if (firstLow == -1 && pos.z <= this.AdjustC)
				{
					firstLow = i;
				}
				// The |y| check comes before the z check, so such a point ends the scan even when
				// it is low.
				if (MathUtil.Abs(pos.y) >= 1800)
				{
					if (firstLow != -1)
					{
						return firstLow;
					}
					return i;
				}
				else if (pos.z <= limit)
				{
					return i;
				}
			}
			else if (pos.z <= limit)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Without retry, it may go to the net (fop cup), play xk with a random lateral aim (fop cuq),
	/// or take the owner's simulated shot. With retry, it may pick a special shot below level 5.
	/// ActionId.tz means no action.
	/// </summary>
	internal ActionId ChooseAction(bool retry)
	{
		BallController ball = AiController.Game.Ball;
		// & binds before ^, so the flag read is the other team's; laneWidth is that half width
		// minus 10.
		Scalar laneWidth = (AiController.Game.Flags2[this.Index & 1 ^ 1] ? CourtScene.AltBaseScale : CourtScene.BaseDelay) - 10;
		Assert.Check(this.Cursor != null, string.Empty);
		Scalar reach;
		Scalar range;
		Scalar upper = this.GetUpperBound();
		Scalar level = (int)this.Profile.Level + this.LevelBonus;
		AiController opponent = AiController.Game.Players[this.PickLowerLane()];
		FixedVector opponentTarget;
		opponent.btj(out opponentTarget, true);
		this.ComputeReach(out reach, out range);
		// incoming means the ball has bounced, or a bounce is predicted and the player stands
		// deeper than the ball's Anchor4.
		bool incoming = ball.BounceState != 0 || (ball.BounceSteps[0] != -1 && MathUtil.Abs(this.PosY) > MathUtil.Abs(ball.Anchor4.y));
		if (!retry)
		{
			if (incoming && (this.LastScore > Tuning.Percent(25) || MathUtil.Abs(this.Cursor.Pos.y) < 700))
			{
				Scalar ballSpeed = this.Cursor.Speed.ccy() * CourtScene.NetFrameA;
				Scalar netGap = MathUtil.Max(Tuning.Zero, 1189 - MathUtil.Abs(this.Cursor.Pos.y));
				Scalar advantage = (this.Stats[12] - opponent.Stats[19] * Tuning.Percent(75) - opponent.Stats[21] * Tuning.Percent(25)) * Tuning.cmr(1);
				// rally is 0 up to 10 touches and 1 from 30 on. Example: 20 touches gives (10 -
				// 5)/10 = 0.5.
				Scalar rally = MathUtil.Clamp(new Scalar(ball.TouchCount) / 2 - 5, Tuning.Zero, (Scalar)10) / 10;
				// The net approach passes only when RandomFixedValue*odds < 1, so larger odds
				// lower its chance. advantage gets its Limits[8] shift only after odds is set, so
				// that shift acts only in the position test.
				Scalar odds = 1 + ballSpeed / 5 + 4 * MathUtil.Max(Tuning.Zero, 1689 - MathUtil.Abs(opponentTarget.y)) / 250 + 1 * advantage;
				Scalar bias = this.Limits[8] * Tuning.Hundredth;
				advantage += MathUtil.LerpSigned(Tuning.Zero, -Tuning.Percent(10), Tuning.Percent(10), bias * MathUtil.Abs(bias));
				odds *= MathUtil.LerpSigned(Tuning.One, (Scalar)10, Tuning.Percent(10), bias * MathUtil.Abs(bias));
				// The opponent's predicted |y| (PosY plus 2*vy*|vy|) must exceed 1439, less half
				// the net gap, 50 per unit of advantage, and up to 100 for a long rally.
				if (this.ArcTarget.z <= upper && MathUtil.Abs(opponent.PosY + opponent.Velocity2.y * MathUtil.Abs(opponent.Velocity2.y) * 2) > 1439 - netGap * Tuning.Percent(50) - advantage * 50 - rally * 100 && ballSpeed < 35 + 20 * this.Stats[12] * Tuning.Hundredth && CGameTe.RandomFixedValue() * odds < 1)
				{
					this.fop = ActionKind.cup;
					return (this.GetActionSide(this.CurrentAction) == SurfaceKind.tz) ? ActionId.xc : ActionId.xf;
				}
			}
			if (this.LastScore > Tuning.Percent(-5) + Tuning.Percent(20) * AiController.BaseCosts[(int)this.Style.Style] / 150 && this.GetActionSide(this.CurrentAction) == SurfaceKind.wi && incoming && (this.LastScore > Tuning.Percent(5) || (MathUtil.Abs(this.ArcTarget.y) < MathUtil.Abs(this.PosY) && MathUtil.Abs(this.ArcTarget.y - this.PosY) > MathUtil.Abs(this.ArcTarget.x - this.PosX) * 2)) && MathUtil.Abs(this.ArcTarget.x) < laneWidth && this.ArcTarget.z <= upper && MathUtil.Abs(this.ArcTarget.y) >= 690 && MathUtil.Abs(this.ArcTarget.y) <= 1389 - AiController.BaseCosts[(int)this.Style.Style] && MathUtil.Abs(opponentTarget.y) > 1089 && CGameTe.RandomFixedValue() < Tuning.Percent(60) / (1 + 11 * (AiController.CostScales[(int)this.Style.Style] - 50) / 150) + MathUtil.Max(Tuning.Zero, this.ArcTarget.z - this.AdjustC * Tuning.Percent(50)) / (this.AdjustC >> 1))
			{
				// The lateral aim lies between offset and laneWidth, skewed by Reserve. It takes
				// the sign of ArcTarget.x and is flipped about three times in ten.
				Scalar offset = MathUtil.Abs(this.ArcTarget.x) - 50;
				offset *= this.Stats[17] * Tuning.Hundredth * Tuning.Percent(50) * (1 + level / 7);
				this.BaseLeftCode = MathUtil.Pow(CGameTe.RandomFixedValue(), this.Reserve) * (laneWidth - offset) + offset;
				if (this.ArcTarget.x < Tuning.Zero)
				{
					this.BaseLeftCode *= -1;
				}
				if (CGameTe.RandomFixedValue() < Tuning.Percent(30))
				{
					this.BaseLeftCode *= -1;
				}
				this.fop = ActionKind.cuq;
				return ActionId.xk;
			}
			// Otherwise the owner's data is filled and simulated, and its Confidence becomes
			// BaseLeftCode. If fop is cuq after these calls, the result is xc or xf.
			this.FillCameraData(AiController.Owner, SteerCommand.czn);
			this.SimulateShot(AiController.Owner, true);
			this.BaseLeftCode = AiController.Owner.Confidence;
			if (this.fop == ActionKind.cuq)
			{
				return (this.GetActionSide(this.CurrentAction) == SurfaceKind.tz) ? ActionId.xc : ActionId.xf;
			}
			return this.CurrentAction;
		}
		// On retry, power = Stats[0] - Stats[3]*factor. A negative Limits[7] negates it and marks
		// backhand, which selects the fallback id 3 + Toggles[31].cly() instead of
		// Toggles[32].cly().
		Scalar power = -this.Stats[3];
		power *= ((bool)this.Toggles[31] ? Tuning.Percent(90) : Tuning.cmr(975));
		power += this.Stats[0];
		bool backhand = false;
		if (this.Limits[7] < 0)
		{
			power = -power;
			backhand = true;
		}
		ActionId fallback = (ActionId)(backhand ? (3 + this.Toggles[31].cly()) : this.Toggles[32].cly());
		// aimX shifts the target x from the current action's offset to the fallback's, and
		// reachDistance is measured to that point.
		Scalar aimX = this.ArcTarget.x;
		aimX += this.GetActionOffset(this.CurrentAction).x * this.Direction;
		aimX -= this.GetActionOffset(fallback).x * this.Direction;
		Scalar reachDistance = MathUtil.Sqrt(MathUtil.Square(aimX - this.PosX) + MathUtil.Square(this.ArcTarget.y - this.PosY));
		// power is then pulled toward 250 by |Limits[7]|*Hundredth.
		power = MathUtil.Lerp(power, (Scalar)250, Mathf.Abs(this.Limits[7]) * Tuning.Hundredth);
		if (incoming && this.Profile.Level < 5 && this.GetActionSide(this.CurrentAction) == SurfaceKind.wi && power >= 5 && this.ArcTarget.z <= upper && MathUtil.Abs(this.ArcTarget.y) > 800 && MathUtil.Abs(this.ArcTarget.y) < 1439 && MathUtil.Abs(opponentTarget.y) >= 1089 && (bool)this.Armed && this.LastScore > Tuning.Percent(110) - MathUtil.Min(Tuning.Percent(25), power * Tuning.Hundredth) - reach * Tuning.Percent(10) - Tuning.Percent(40) * MathUtil.Max(Tuning.Zero, 600 - reachDistance) / 600 + CGameTe.RandomFixedValue() * Tuning.Percent(15) * (Tuning.Percent(150) - this.Stats[32] * Tuning.Hundredth))
		{
			// chance is out of 300: btd() + 150 - 10 per level, less 100*(depth - Percent(10)).
			// depth is 0 at |PosY| 1189 and 1 at 1800. Tiredness, low Boost, or a Countdown under
			// 1 divide it further.
			Scalar chance = this.btd() + 150 - level * 10;
			Scalar depth = (MathUtil.Abs(this.PosY) - 1189) / 611;
			chance -= 100 * (depth - Tuning.Percent(10));
			if (this.Profile.UseTiredness)
			{
				if ((bool)this.Bonus2)
				{
					chance /= 1 + Tuning.Percent(25) * this.Bonus2;
				}
				if (this.Boost < AiController.DefaultFatigue)
				{
					Scalar fatigue = (AiController.DefaultFatigue - this.Boost) / AiController.DefaultFatigue;
					chance /= 1 + Tuning.Percent(50) * fatigue;
				}
			}
			else if (this.Countdown < 1)
			{
				chance /= 1 + Tuning.Percent(25) * (1 - this.Countdown);
			}
			if (CGameTe.RandomIntBelow(300) < chance)
			{
				// A draw r of at least Percent(50) gives r^Reserve; a lower draw gives -(r +
				// Percent(50))^Reserve. The result is then scaled by laneWidth*Direction.
				this.BaseLeftCode = CGameTe.RandomFixedValue();
				if (this.BaseLeftCode >= Tuning.Percent(50))
				{
					this.BaseLeftCode = MathUtil.Pow(this.BaseLeftCode, this.Reserve);
				}
				else
				{
					this.BaseLeftCode = -MathUtil.Pow(this.BaseLeftCode + Tuning.Percent(50), this.Reserve);
				}
				this.BaseLeftCode *= laneWidth * this.Direction;
				this.Dashing = true;
				if (aimX * this.BaseLeftCode < Tuning.Zero && MathUtil.Abs(opponentTarget.y) >= 1289 && this.ArcTarget.z >= 95 * this.Unit && CGameTe.RandomFixedValue() < Tuning.Percent(30))
				{
					this.fop = ActionKind.cum;
				}
				else
				{
					this.fop = ActionKind.cun;
				}
				ActionId special;
				// The special shot is used only if its entry HasSpeed; otherwise the fallback is
				// returned.
				if (backhand)
				{
					special = ((bool)this.Toggles[31] ? ActionId.xp : ActionId.xo);
					if (this.Actions[(int)special].HasSpeed())
					{
						return special;
					}
					return fallback;
				}
				special = ((bool)this.Toggles[32] ? ActionId.xm : ActionId.xl);
				if (this.Actions[(int)special].HasSpeed())
				{
					return special;
				}
				return fallback;
			}
		}
		return ActionId.tz;
	}

	/// <summary>
	/// Shifts ArcTarget.x by the offset change from the old action to the new one and passes the
	/// Cursor position to bsa. Only after that are CurrentAction and Cursor replaced, because the
	/// shift reads the old action and bsa reads the cursor. A cya phase moves to cxz.
	/// </summary>
	internal bool TryAction(bool retry = false)
	{
		ActionId action = this.ChooseAction(retry);
		if (action != ActionId.tz)
		{
			this.ArcTarget.x += this.GetActionOffset(this.CurrentAction).x * this.Direction;
			this.ArcTarget.x -= this.GetActionOffset(action).x * this.Direction;
			this.bsa(action, this.Cursor.Pos, ref this.ArcTarget);
			this.CurrentAction = action;
			this.Cursor = null;
			if (this.fkr == PhaseKind.cya)
			{
				this.fkr = PhaseKind.cxz;
			}
			return true;
		}
		// A failed first try drops Cursor; a failed retry keeps it.
		if (!retry)
		{
			this.Cursor = null;
		}
		return false;
	}
}
