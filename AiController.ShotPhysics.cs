/*
 * Decides whether an AI player touches the ball this frame, and shapes the outgoing shot from the
 * player's stats and stroke. EvaluateContact tests the ball's last step against a reach box and
 * falls back to DetectOverlap's swept-rectangle test; on a hit it updates rally counters and the
 * ball's side. ConfigureTire turns stats into the shot settings, and AdjustInputs reshapes stamina
 * and wind per stroke. ApplyTireForces then rotates the launch velocity by pitch and yaw error.
 * ComputeSteering runs that perturbation at both fixed extremes to predict landing spread, while
 * SimulateStep uses the random mode for the real launch. Static scratch arrays and the shared
 * MatchRules rotation are reused between calls.
 */
using System;
using UnityEngine;

internal partial class AiController : BoneChain
{
	internal void ComputeSteering(ShotSettings settings)
	{
		var wind = settings.Wind;
		var stamina = settings.Stamina;
		this.AdjustInputs(ref wind, ref stamina, settings.Surface);
		var toTarget = new FixedVector(settings.Confidence, settings.Luck, (Scalar)0);
		toTarget.x -= settings.Target.x;
		toTarget.y -= settings.Target.y;
		// Atan2 gets x before y, so the angle is measured from the y axis; it is negated and
		// rescaled by 2048 / Tuning.gwh into the angle-index units used elsewhere.
		settings.Pressure = -MathUtil.Atan2(toTarget.x, toTarget.y) * (2048 / Tuning.gwh);
		var ball = AiController.Game.Ball;
		FixedVector velocity;
		SolveContact(settings.Target, out velocity, ref settings.Confidence, ref settings.Luck, settings.Speed, ref stamina, ref wind, settings.Surface, settings.Precision, settings.Contact, settings.IsServing, settings.Grip != 0);
		var output = settings.SeedState;
		output.Lateral = (Scalar)0;
		var baseVelocity = velocity;
		var baseStamina = stamina;
		var baseWind = wind;
		var forward = new FixedVector(settings.Confidence - settings.Target.x, settings.Luck - settings.Target.y, (Scalar)0);
		forward.Normalize();
		var side = new FixedVector(forward.y, -forward.x, (Scalar)0);
		// Each pass restarts from the same base velocity, stamina and wind, because
		// ApplyTireForces mutates all three through ref.
		for (int pass = 0; pass < 2; pass++)
		{
			velocity = baseVelocity;
			stamina = baseStamina;
			wind = baseWind;
			this.ApplyTireForces(settings, ref velocity, ref stamina, ref wind, pass == 0 ? SkidMode.Negative : SkidMode.Positive, ref settings.Origin);
			var landing = new FixedVector();
			var spin = new FixedVector();
			ball.ComputeLaunchState(stamina, wind, true, settings.IsServing ? ShotType.Serve : ShotType.Normal, ref settings.Target, ref velocity, ref spin);
			ball.SimulateTrajectory(0, ref landing, ref settings.Target, ref velocity, ref spin, false, true);
			var offset = new FixedVector(landing.x - settings.Confidence, landing.y - settings.Luck, (Scalar)0);
			Scalar lateral = offset * side;
			Scalar along = offset * forward;
			Scalar height = landing.z;
			// Each pass adds half its absolute sideways miss, so Lateral ends as the mean of the
			// two passes.
			output.Lateral += MathUtil.Abs(lateral) / 2;
			if (pass == 0)
			{
				// Backward is capped at -20 and Forward (pass 1) floored at 40, so the predicted
				// depth window is never narrower than -20 to 40.
				output.Backward = MathUtil.Min((Scalar)(-20), along);
				output.Margin = height;
			}
			else
			{
				output.Forward = MathUtil.Max((Scalar)40, along);
				// After the swap Margin holds the lower of the two landing heights and height the
				// higher one.
				if (height < output.Margin)
				{
					Helpers.Swap<Scalar>(ref height, ref output.Margin);
				}
				if (height > 0)
				{
					if (output.Margin != height)
					{
						// This is the fraction of the way from the lower to the higher height at
						// which a straight line between them crosses zero; for example heights -10
						// and 30 give 10 / 40 = 0.25.
						output.Margin = -output.Margin / (height - output.Margin);
						// Higher precision divides the margin by more, up to 3 when 2 * Precision
						// reaches 3.
						output.Margin /= MathUtil.Clamp(2 * settings.Precision, Tuning.MinScale, (Scalar)3);
						output.Margin -= MathUtil.Min(Tuning.MinScale, output.Margin) * (Tuning.One - CourtScene.NetFrameB);
					}
					else
					{
						// Both heights are equal and positive here, so the margin falls linearly
						// with height: 15 gives 0, 45 gives -1.
						output.Margin = (15 - height) / 30;
					}
				}
				else
				{
					// Neither landing height is above zero, so the margin is set to 1.
					output.Margin = (Scalar)1;
				}
			}
		}
	}

	internal ContactResult DetectOverlap()
	{
		// Actions at index 22 and above have no swing timing here and never connect.
		if ((int)this.Timeline.Action >= 22)
		{
			return ContactResult.Miss;
		}
		// Offset of the timeline from the action's contact point in InfoValues[0]; negative means
		// early.
		var progress = this.Timeline.Progress - this.Actions[(int)this.Timeline.Action].InfoValues[0];
		var limit = Tuning.Percent(20);
		if (progress > 0)
		{
			// Late offsets are stretched by 1.7, so the window is 20% before contact but only
			// about 11.8% (20 / 1.7) after it.
			progress = progress * Tuning.Percent(170);
		}
		if (progress > limit || progress < -limit)
		{
			return ContactResult.Miss;
		}
		// Progress is now normalized into the range -1 to 1.
		progress = progress / limit;
		var ball = AiController.Game.Ball;
		int i, j;
		var start = GetActionExtent(this.Timeline.Action);
		start.x *= this.Direction;
		start.y *= this.Direction;
		var end = GetSwingEnd(this.Timeline.Action);
		end.x *= this.Direction;
		end.y *= this.Direction;
		end.z = start.z = (Scalar)0;
		// end becomes the swing vector relative to start before both are rotated.
		end -= start;
		// Start rotates by half as many angle steps as the swing vector: progress 0.5 gives 512
		// for start and 1024 for end.
		var halfTurn = progress * 1024;
		var startAngle = halfTurn.RoundToInt();
		var endAngle = (progress * 2048).RoundToInt();
		// Mirrors the rotation sense when the start point lies on the player's backward side.
		if (start.x * this.Direction < 0)
		{
			startAngle = startAngle * -1;
			endAngle = endAngle * -1;
		}
		var px = start.x;
		var py = start.y;
		start.x = px * Tuning.Cos(startAngle) + py * Tuning.Sin(startAngle);
		start.y = py * Tuning.Cos(startAngle) - px * Tuning.Sin(startAngle);
		px = end.x;
		py = end.y;
		end.x = px * Tuning.Cos(endAngle) + py * Tuning.Sin(endAngle);
		end.y = py * Tuning.Cos(endAngle) - px * Tuning.Sin(endAngle);
		end += start;
		start += this.Anchor5;
		end += this.Anchor5;
		// Lift is 50 * Unit * 0.8 toward the player's own side, applied to both ends after adding
		// Anchor5.
		var lift = 50 * this.Unit * this.Direction * Tuning.Percent(80);
		start.y -= lift;
		end.y -= lift;
		var axis = end - start;
		axis.Normalize();
		var normal = new FixedVector(axis.y, -axis.x, (Scalar)0);
		var halfWidth = (Scalar)35;
		// Corners 0 to 3 go around a rectangle 70 wide centered on the start-to-end segment;
		// BallEndPositions[j] is the direction of the edge from corner j to corner j + 1.
		AiController.BallStartPositions[0] = start + normal * halfWidth;
		AiController.BallStartPositions[1] = end + normal * halfWidth;
		AiController.BallStartPositions[2] = end - normal * halfWidth;
		AiController.BallStartPositions[3] = start - normal * halfWidth;
		AiController.BallEndPositions[0] = axis;
		AiController.BallEndPositions[1] = -normal;
		AiController.BallEndPositions[2] = -axis;
		AiController.BallEndPositions[3] = normal;
		AiController.BallBouncePositions[0] = ball.Snapshots[0].Pos;
		AiController.BallBouncePositions[1] = ball.Position;
		// The ball's previous and current positions are flattened to z = 0, matching the
		// rectangle.
		AiController.BallBouncePositions[0].z = AiController.BallBouncePositions[1].z = (Scalar)0;
		for (i = 0; i < 2; i++)
		{
			AiController.SeparatingMasks[i] = 0;
			for (j = 0; j < 4; j++)
			{
				var toPoint = AiController.BallBouncePositions[i] - AiController.BallStartPositions[j];
				// Shift binds looser than + and &, so j + 2 & 3 is (j + 2) & 3, the diagonally
				// opposite corner; the same holds for j + 1 & 3.
				var toOpposite = AiController.BallStartPositions[j + 2 & 3] - AiController.BallStartPositions[j];
				// The next edge's direction is perpendicular to edge j; a negative product means
				// the point and the opposite corner are on different sides of edge j's line, so
				// the point is outside that edge and bit j is set.
				if (toPoint * AiController.BallEndPositions[j + 1 & 3] * (toOpposite * AiController.BallEndPositions[j + 1 & 3]) < 0)
				{
					AiController.SeparatingMasks[i] |= 1 << j;
				}
			}
		}
		// Both positions lie outside the same edge, so the step cannot cross the rectangle.
		if ((AiController.SeparatingMasks[0] & AiController.SeparatingMasks[1]) != 0)
		{
			return ContactResult.Miss;
		}
		// When either position has no bits set, this edge loop is skipped and the result is
		// decided by the Late/Swept check below.
		if (AiController.SeparatingMasks[0] != 0 && AiController.SeparatingMasks[1] != 0)
		{
			for (j = 0; j < 4; j++)
			{
				// Only edges that exactly one of the two positions lies outside are examined.
				if (((AiController.SeparatingMasks[0] ^ AiController.SeparatingMasks[1]) & 1 << j) != 0)
				{
					for (i = 0; i < 2; i++)
					{
						var fromFirst = AiController.BallBouncePositions[0] - AiController.BallStartPositions[j + i & 3];
						var fromSecond = AiController.BallBouncePositions[1] - AiController.BallStartPositions[j + i & 3];
						// Product of both positions' signed distances from corner (j + i) along
						// edge j's perpendicular; negative means they straddle that line.
						AiController.ClipDots[i] = fromFirst * AiController.BallEndPositions[j + 1 & 3] * (fromSecond * AiController.BallEndPositions[j + 1 & 3]);
						if (AiController.ClipDots[i] < 0)
						{
							break;
						}
					}
					// i reaches 2 only when neither product was negative; the edge loop then stops
					// only if the two products multiply to zero or less.
					if (i == 2 && AiController.ClipDots[0] * AiController.ClipDots[1] <= 0)
					{
						break;
					}
				}
			}
			// The loop ran over all four edges without stopping, so there is no contact.
			if (j == 4)
			{
				return ContactResult.Miss;
			}
		}
		Scalar sign = (Scalar)1;
		if (axis.x * this.Direction < 0)
		{
			sign = (Scalar)(-1);
		}
		// The current ball position is measured across the swing line from its end point; the sign
		// follows the swing's horizontal direction relative to Direction, and a negative value
		// gives Late.
		if ((AiController.BallBouncePositions[1] - end) * normal * sign < 0)
		{
			return ContactResult.Late;
		}
		return ContactResult.Swept;
	}

	internal ContactResult EvaluateContact()
	{
		var ball = AiController.Game.Ball;
		// Rules out a hidden ball, a player matching ActionArgs[0], an inactive player below the
		// state limit, and a ball whose previous velocity does not point toward this player.
		if (ball.m_Hidden || AiController.Game.ActionArgs[0] == this.Index || ((int)AiController.Game.no < 7 && AiController.Game.ActiveIndex != this.Index || ball.PreviousVelocity.y * this.Direction <= 0))
		{
			return ContactResult.Miss;
		}
		// Also misses a ball on the other side, one above Adjust, or, outside match mode 0, a
		// bounced or already-hit ball unless ReachMode and the override flags allow it.
		if (ball.Side * this.Direction < 0 || (AiController.Game.MatchMode != 0 && ((ball.BounceState >= 2 || ball.HitSide != 0) && ((int)ReachMode == 0 || AiController.Game.HasBackhandOverride && AiController.Game.Flags == 3)) || ball.z > this.Adjust))
		{
			return ContactResult.Miss;
		}
		// Reach is a band along y, mirrored by Direction, from 50 units behind to 13 units in
		// front of the player, in multiples of Unit.
		var reachTop = (this.PosY * this.Direction + 13 * this.Unit).RoundToInt();
		var reachBottom = (this.PosY * this.Direction - 50 * this.Unit).RoundToInt();
		var previousY = (ball.Snapshots[0].Pos.y * this.Direction).RoundToInt();
		var currentY = (ball.Y * this.Direction).RoundToInt();
		var result = ContactResult.Miss;
		var left = this.Anchor3;
		var right = this.BackReach;
		// While sidestepping with a heading within 256 of 1024, reach grows on one side by up to
		// 15 * Unit: a heading offset of 0 gives the full amount, 128 gives half.
		if (this.CurrentLane.Action == ActionId.Sidestep && MathUtil.Abs(this.Heading - 1024) < 256)
		{
			var extra = 15 * this.Unit * (1 - MathUtil.Abs(this.Heading - 1024) / 256);
			if (this.Direction > 0)
			{
				right = right + extra;
			}
			else
			{
				left = left + extra;
			}
		}
		else if (this.CurrentLane.Action == ActionId.Sidestep && MathUtil.Abs(this.Heading + 1024) < 256)
		{
			var extra = 15 * this.Unit * (1 - MathUtil.Abs(this.Heading + 1024) / 256);
			if (this.Direction < 0)
			{
				right = right + extra;
			}
			else
			{
				left = left + extra;
			}
		}
		// Direct hit: the ball's step passes into the reach band and its x is within the
		// left/right reach.
		if (previousY <= reachTop && currentY >= reachBottom && ball.X >= this.PosX - left && ball.X <= this.PosX + right)
		{
			result = ContactResult.Direct;
		}
		else if (currentY >= reachTop && previousY < reachTop + 200 && ball.X >= this.PosX - left * Tuning.Percent(125) && ball.X <= this.PosX + right * Tuning.Percent(125))
		{
			// The ball is ahead of the band but less than 200 beyond it and within 125% width; the
			// swing's swept area is tested instead.
			if ((result = this.DetectOverlap()) == ContactResult.Miss)
			{
				// Last chance: at most a hundredth past the contact point, within 12 of the band
				// and within 110% width still counts as Swept.
				if ((int)this.Timeline.Action < 22 && this.Timeline.Progress < this.Actions[(int)this.Timeline.Action].InfoValues[0] + Tuning.Hundredth && currentY >= reachTop && previousY < reachTop + 12 && ball.X >= this.PosX - left * Tuning.Percent(110) && ball.X <= this.PosX + right * Tuning.Percent(110))
				{
					result = ContactResult.Swept;
				}
				else
				{
					return ContactResult.Miss;
				}
			}
		}
		else
		{
			return ContactResult.Miss;
		}
		// Touch counting is skipped in match modes when the ball has bounced twice or HitSide is 2
		// or more.
		if (AiController.Game.MatchMode == 0 || ball.BounceState < 2 && ball.HitSide < 2)
		{
			AiController.Game.no = PlayState.Rally;
			ball.TouchCount = ball.TouchCount + 1;
		}
		ball.LastBouncePoint = ball.Position;
		// The ball now belongs to the opponent's side, so later checks here treat it as outgoing.
		ball.Side.Set(-this.Direction);
		CGameTe.ButtonBinding15.SetValue((double)(ball.TouchCount + 1));
		return result;
	}

	internal void ApplyTireForce(ShotSettings settings, ref FixedVector velocity, ref Scalar stamina, ref Scalar wind, SkidMode mode = SkidMode.Random)
	{
		var ball = AiController.Game.Ball;
		var incoming = (ball.LastBouncePoint - ball.Snapshots[0].Pos) / ball.FrameStep;
		this.ApplyTireForces(settings, ref velocity, ref stamina, ref wind, mode, ref incoming);
	}

	internal void ApplyTireForces(ShotSettings settings, ref FixedVector velocity, ref Scalar stamina, ref Scalar wind, SkidMode mode, ref FixedVector incoming)
	{
		var speed = velocity.Length();
		var precision = settings.Precision;
		var up = new FixedVector(Tuning.Zero, Tuning.Zero, Tuning.One);
		// direction and sideAxis are taken from the velocity before it is rotated, and both
		// rotations at the end use them.
		var direction = velocity / speed;
		var sideAxis = up ^ direction;
		// Lower precision widens yaw error: precision 1 gives 0.4 * 11 = 4.4, precision 0.2 gives
		// 2 * 11 = 22.
		var yawSpread = MathUtil.Clamp(Tuning.Percent(40) / precision, Tuning.Percent(25), (Scalar)90) * 11;
		var yawVariance = MathUtil.Clamp(1 - precision, Tuning.Percent(25), Tuning.Percent(95));
		Scalar seed;
		var pitchVariance = yawVariance;
		bool mirrored;
		switch (mode)
		{
			case SkidMode.Negative:
				{
					seed = (Scalar)0;
					mirrored = true;
					break;
				}
			case SkidMode.Positive:
				{
					seed = (Scalar)0;
					mirrored = false;
					break;
				}
			case SkidMode.Random:
			default:
				{
					seed = CGameTe.RandomFixedValue();
					// Random mode takes the pitch sign from a bit of the seed; the yaw sign later
					// uses another bit of the same seed.
					mirrored = ((int)(seed << 2) & 1) != 0;
					break;
				}
		}
		var steepContact = settings.Contact == ContactKind.Drop || settings.Contact == ContactKind.Lob;
		// With positive stamina the pitch floor eases from 3.0 to 1.0 as speed goes from 2500 to
		// 4500; speed 3500 gives 2.0.
		var minSpread = stamina > 0 ? MathUtil.Lerp(Tuning.Percent(300), Tuning.Percent(100), MathUtil.Clamp((speed - 2500) / 2000, Tuning.Zero, Tuning.One)) : Tuning.Percent(75);
		var pitchSpread = MathUtil.Clamp(Tuning.Percent(40) / precision, minSpread, (Scalar)90) * 11;
		// The first return of a point gets no angular error at all; its stamina and wind are also
		// left as they are.
		var firstReturn = settings.Contact == ContactKind.Return && AiController.Game.Ball.TouchCount == 0;
		if (settings.Contact == ContactKind.Serve || settings.Contact == ContactKind.Return)
		{
			if (firstReturn)
			{
				pitchSpread = yawSpread = (Scalar)0;
			}
			else
			{
				pitchSpread = pitchSpread / 4;
			}
			if (settings.Contact == ContactKind.Serve)
			{
				pitchVariance = yawVariance = MathUtil.Max(Tuning.Percent(40), pitchVariance);
			}
			if (mirrored)
			{
				pitchSpread = -pitchSpread;
			}
		}
		else
		{
			if (steepContact)
			{
				pitchSpread = pitchSpread * 2;
			}
			if (mirrored)
			{
				// A mirrored pitch is reversed and shrunk to 75%; wind then reduces it further, so
				// wind 50 leaves a quarter.
				pitchSpread = pitchSpread * -Tuning.Percent(75);
				pitchVariance = pitchVariance * CourtScene.NetFrameB;
				if (wind > 0)
				{
					pitchSpread = pitchSpread * (1 - Tuning.Percent(75) * wind / 50);
				}
			}
			else if (stamina > 0)
			{
				// Stamina reduces the unmirrored pitch error: stamina 90 halves it.
				pitchSpread = pitchSpread * (1 - Tuning.Percent(50) * stamina / 90);
			}
		}
		var pitchAngle = mode == SkidMode.Random ? pitchSpread * CGameTe.RandomStep((Scalar)1, pitchVariance) : pitchSpread;
		if (firstReturn)
		{
		}
		else if (settings.Contact == ContactKind.Serve || settings.Contact == ContactKind.Return)
		{
			var factor = mode == SkidMode.Random ? 1 + CGameTe.RandomSignedStep(Tuning.Percent(10), Tuning.Percent(4)) : Tuning.One;
			stamina = stamina * factor;
			wind = wind * factor;
		}
		else
		{
			precision = MathUtil.Min((Scalar)1, precision);
			var originalStamina = stamina;
			var originalWind = wind;
			var scale = mode == SkidMode.Random ? CGameTe.RandomStep((Scalar)1, Tuning.Percent(10)) : Tuning.Percent(10);
			// Scale stays within 10% of the way from 1 toward precision in fixed modes; precision
			// 0.5 gives 1 - 0.5 * 0.1 = 0.95.
			scale = MathUtil.Lerp(Tuning.One, precision, scale);
			if (stamina > 0)
			{
				switch (mode)
				{
					case SkidMode.Negative:
						{
							break;
						}
					case SkidMode.Positive:
						{
							if (stamina > 5)
							{
								// Only stamina above 5 is scaled: 45 with scale 0.95 becomes 43.
								stamina = (stamina - 5) * scale + 5;
							}
							wind = wind * scale;
							break;
						}
					case SkidMode.Random:
					default:
						{
							if (stamina > 5)
							{
								stamina = (stamina - 5) * scale + 5;
							}
							wind = wind * scale;
							// Random mode also slows the ball by 20% of the lost stamina over 90;
							// losing 2 gives a factor of about 0.9956.
							velocity = velocity * (1 - Tuning.Percent(20) * (originalStamina - stamina) / 90);
							break;
						}
				}
			}
			else if (wind > 0)
			{
				switch (mode)
				{
					case SkidMode.Negative:
						{
							wind = wind * scale;
							break;
						}
					case SkidMode.Positive:
						{
							break;
						}
					case SkidMode.Random:
					default:
						{
							wind = wind * scale;
							var drop = (originalWind - wind) / 50;
							var tilt = 91 * drop;
							// Lost wind becomes a tilt of 91 angle steps per 50 units lost, about
							// the side axis.
							AiController.MatchRules.SetScalarAxisAngleIndex(sideAxis, tilt.RoundToInt());
							velocity = AiController.MatchRules * velocity;
							velocity = velocity * MathUtil.Lerp(Tuning.Percent(90), Tuning.One, scale);
							break;
						}
				}
			}
			Assert.IsTrue(stamina < 200 && originalStamina < 200, string.Empty);
		}
		if (settings.Contact != ContactKind.Serve && !firstReturn)
		{
			// Only horizontal directions are compared, so the yaw widening below depends on the
			// turn angle between incoming and outgoing paths.
			var flatIncoming = new FixedVector(incoming.x, incoming.y, (Scalar)0);
			var flatDirection = new FixedVector(direction.x, direction.y, (Scalar)0);
			var weight = (Scalar)(settings.IsReturning ? 2 : 1);
			flatIncoming.Normalize();
			flatDirection.Normalize();
			if (speed > 0)
			{
				var threshold = settings.Grip != 0 ? Tuning.Percent(300) : Tuning.Percent(150);
				var alignment = MathUtil.Abs(flatDirection * flatIncoming);
				// excess measures how much faster the shot is than the threshold times the
				// incoming speed, in units of 1111.
				var excess = (speed - threshold * incoming.Length()) / 1111;
				if (excess >= 0)
				{
					// A shot faster than the threshold halves the weight for each unit of excess;
					// a slower one raises the weight instead.
					weight = weight / MathUtil.Pow((Scalar)2, excess);
				}
				else
				{
					weight = weight * (1 - excess * Tuning.Percent(50));
				}
				// Yaw error grows with the turn: a right-angle turn with weight 1 gives min(6, 4)
				// = 4, so five times the spread, while a straight-through shot adds nothing.
				yawSpread = yawSpread * (1 + MathUtil.Min((1 - MathUtil.Square(alignment)) * 6 * weight, 4 * weight));
			}
		}
		Scalar yawAngle;
		switch (mode)
		{
			case SkidMode.Negative:
				{
					yawAngle = -yawSpread;
					break;
				}
			case SkidMode.Positive:
				{
					yawAngle = yawSpread;
					break;
				}
			case SkidMode.Random:
			default:
				{
					yawAngle = yawSpread * CGameTe.RandomSignedStep((Scalar)1, yawVariance);
					if (((int)(seed << 1) & 1) != 0)
					{
						yawAngle = -yawAngle;
					}
					break;
				}
		}
		if (mode == SkidMode.Random && !firstReturn)
		{
			// Random angles are scaled by their combined normalized radius, so small samples
			// shrink further and large ones grow.
			var norm = MathUtil.Sqrt(MathUtil.Square(yawAngle / yawSpread) + MathUtil.Square(pitchAngle / pitchSpread));
			yawAngle = yawAngle * norm;
			pitchAngle = pitchAngle * norm;
		}
		if (settings.Contact != ContactKind.Serve && !firstReturn && mode != SkidMode.Positive && speed > 2500)
		{
			var control = (settings.Control - WheelGrip(AnimationClip2.Control, false)) / Tuning.Percent(20);
			var boost = Tuning.Percent(25);
			boost = control <= 0 ? boost * (1 / (1 - control)) : boost * (1 + control / 2);
			// Fast shots lose up to a quarter of their speed with yaw: yaw 139 gives sqrt(128 /
			// 512) = 0.5, a factor of 0.875.
			velocity = velocity * (1 - Tuning.Percent(25) * MathUtil.Sqrt(MathUtil.Max(Tuning.One, MathUtil.Abs(yawAngle) - 11) / 512));
		}
		// Pitch is applied before yaw; both rotations reuse the shared MatchRules object.
		AiController.MatchRules.SetScalarAxisAngleIndex(sideAxis, pitchAngle.RoundToInt());
		velocity = AiController.MatchRules * velocity;
		AiController.MatchRules.SetScalarAxisAngleIndex(up, yawAngle.RoundToInt());
		velocity = AiController.MatchRules * velocity;
		if (settings.Contact == ContactKind.Serve)
		{
			AiController.LastLongitudinalForce = pitchAngle.ToFloat();
			AiController.LastLateralForce = yawAngle.ToFloat();
		}
	}

	internal void AdjustInputs(ref Scalar wind, ref Scalar stamina, SurfaceKind surface)
	{
		if (surface == SurfaceKind.Backhand || surface == SurfaceKind.BackhandSlice)
		{
			if ((bool)stamina)
			{
				var previous = stamina;
				var factor = (bool)this.Toggles[31] ? Tuning.Percent(65) : Tuning.Percent(75);
				// Stamina is pulled toward 10 and wind scales by the same ratio: stamina 50 with
				// 0.75 becomes 40, so wind is multiplied by 0.8.
				stamina = (stamina - 10) * factor + 10;
				wind = wind * (stamina / previous);
			}
			else if ((bool)this.Toggles[31] && (bool)wind)
			{
				// Wind is pulled 15% of the way toward 20.
				wind = (wind - 20) * Tuning.Percent(85) + 20;
			}
		}
		else if (surface == SurfaceKind.Forehand || surface == SurfaceKind.ForehandSlice)
		{
			if ((bool)this.Toggles[32] && (bool)stamina)
			{
				stamina = (stamina - 10) * Tuning.Percent(85) + 10;
			}
			if (!(bool)stamina && (bool)wind)
			{
				// With no stamina, forehand wind is pulled halfway toward 20 before the sign flip.
				wind = (wind - 20) * Tuning.Percent(50) + 20;
			}
			wind = -wind;
		}
		if ((bool)this.Brake)
		{
			stamina = stamina * Tuning.Percent(66);
		}
	}

	internal Scalar ComputeGrip(ShotSettings settings, Scalar balance)
	{
		Scalar factor;
		Scalar grip;
		var reach = MathUtil.Sqrt(MathUtil.Square(settings.Origin.x) + MathUtil.Square(settings.Origin.y));
		if (settings.Grip != 0)
		{
			grip = MathUtil.Max(Tuning.Zero, MathUtil.Abs(settings.Origin.z + 50) / 100 - 1 - this.Toggles[0] * Tuning.cmr(5));
		}
		else
		{
			factor = MathUtil.Lerp(Tuning.cmr(2), Tuning.cmr(5), MathUtil.Clamp((reach - 1500) / 2000, Tuning.Zero, Tuning.One));
			grip = MathUtil.Max(Tuning.Zero, MathUtil.Abs(settings.Origin.z) * factor - 1);
			if (settings.Target.z < this.AdjustC)
			{
				var limit = -reach / 2;
				if (settings.Origin.z < limit)
				{
					// Origin.z + limit is negative here, so grip rises: reach 1000 and Origin.z
					// -800 add 1300 / 150, about 8.7.
					grip -= (settings.Origin.z + limit) / 150;
				}
			}
		}
		if (settings.Grip != 0)
		{
			if (IsStyle(EventFlags.Aggressive))
			{
				factor = Tuning.Percent(16);
			}
			else
			{
				factor = Tuning.Percent(23);
			}
			factor -= (factor - Tuning.Percent(10)) * this.Toggles[0] * Tuning.cmr(3);
		}
		else
		{
			factor = Tuning.Percent(50);
		}
		if (factor > balance)
		{
			// A balance below the threshold scales grip up: factor 0.5 and balance 0.3 give
			// sqrt(0.6 / 0.4), about 1.22.
			grip *= MathUtil.Sqrt((factor + Tuning.Percent(10)) / (balance + Tuning.Percent(10)));
		}
		if (settings.Grip != 0)
		{
			if (IsStyle(EventFlags.Aggressive))
			{
				factor = Tuning.Percent(30);
			}
			else
			{
				factor = Tuning.Percent(40);
			}
			factor -= (factor - Tuning.Percent(15)) * this.Toggles[0] * Tuning.cmr(2);
		}
		else
		{
			factor = Tuning.Percent(70);
		}
		if (factor > balance)
		{
			// Grip is then at least ((threshold - balance) * 5.5) squared: a gap of 0.2 gives
			// 1.21.
			grip = MathUtil.Max(grip, MathUtil.Square((factor - balance) * Tuning.Percent(550)));
		}
		factor = reach / 1250;
		if (settings.Grip != 0)
		{
			var weight = this.Stats[13] * Tuning.Hundredth;
			if (!IsStyle(EventFlags.Aggressive))
			{
				weight *= Tuning.Percent(80);
			}
			factor = MathUtil.Pow(factor, 1 - weight * Tuning.Percent(70));
		}
		else
		{
			factor *= Tuning.Percent(75);
		}
		// Shift binds looser than +, so the shift applies to 1 + factor, not to factor alone.
		grip *= 1 + factor >> 1;
		var stretched = ActiveAction == ActionId.Lunge || ActiveAction == ActionId.Stretch;
		if (ActiveAction == ActionId.Sprint)
		{
			grip *= Tuning.Percent(105);
		}
		// -1 is left in place unless the high-target branch below records a value.
		AiController.LastLongitudinalForce = -1f;
		if (settings.Target.z < this.AdjustC)
		{
			factor = MathUtil.Max(Tuning.Zero, MathUtil.Abs(this.AdjustC * Tuning.Percent(50) - settings.Target.z) - 30 * this.Unit) / (this.AdjustC * Tuning.Percent(50) - 30 * this.Unit);
			var above = settings.Target.z - this.AdjustC * Tuning.Percent(50) > 0;
			// The 1.1 bonus applies when exactly one of stretched and the target-above-half-height
			// test is true.
			grip += MathUtil.Sqrt(factor) * (stretched ^ above ? Tuning.Percent(110) : (Scalar)1);
			if (settings.Origin.z > 0 && settings.Grip > 0)
			{
				var spacing = GetSpacing(-15);
				if (settings.Target.z > spacing)
				{
					factor = (settings.Target.z - spacing) / (this.AdjustC - spacing);
					grip += factor * settings.Origin.z / 50;
					factor = factor * settings.Origin.z / 50;
					AiController.LastLongitudinalForce = factor.ToFloat();
				}
			}
		}
		else
		{
			// Targets at or above AdjustC get the grip shifted right by 2 instead of the height
			// terms.
			grip >>= 2;
		}
		if (settings.Grip != 0)
		{
			factor = MathUtil.Max((Scalar)(-1), Tuning.Percent(50) - balance) / Tuning.Percent(50);
		}
		else
		{
			factor = MathUtil.Max((Scalar)(-1), Tuning.Percent(75) - balance) / Tuning.Percent(75);
		}
		// A balance above the pivot reduces grip by half of the factor: balance 1 without grip
		// gives -1/3, so a multiplier of about 0.83.
		grip *= factor >= 0 ? factor + 1 : 1 + factor * Tuning.Percent(50);
		grip += MathUtil.Max(Tuning.Zero, (settings.Target.y - settings.Pos.y) * this.Direction) / (13 * this.Unit);
		factor = MathUtil.Max(Tuning.Zero, this.Velocity2.Length() / GetRecoveryRate() - Tuning.Percent(20)) / Tuning.Percent(80);
		if (settings.Grip == 0)
		{
			factor *= Tuning.Percent(150) - this.Stats[17] * Tuning.Hundredth * Tuning.Percent(75);
		}
		// Player speed relative to GetRecoveryRate scales grip from 0.8 at 20% or less upward.
		grip *= Tuning.Percent(80) + factor * Tuning.Percent(120);
		if (stretched)
		{
			grip *= Tuning.Percent(75);
		}
		return grip;
	}

	internal void ConfigureTire(SurfaceKind surface, ShotSettings settings)
	{
		var balance = (Scalar)1;
		switch (surface)
		{
			case SurfaceKind.Forehand:
				{
					settings.Power = this.Stats[0];
					settings.Accuracy = this.Stats[1];
					settings.Height = this.Stats[2];
					if ((bool)this.Toggles[32])
					{
						balance = Tuning.Percent(90);
					}
					break;
				}
			case SurfaceKind.Backhand:
				{
					settings.Power = this.Stats[3];
					settings.Accuracy = this.Stats[4];
					settings.Height = this.Stats[5];
					if ((bool)this.Toggles[31])
					{
						balance = Tuning.Percent(90);
					}
					else
					{
						balance = Tuning.cmr(975);
					}
					break;
				}
			case SurfaceKind.Smash:
				{
					settings.Power = this.Stats[16];
					// Shift binds looser than +, so smash and slice accuracy is (a + b) >> 1 of
					// the stroke stat and Stats[17].
					settings.Accuracy = this.Stats[16] + this.Stats[17] >> 1;
					settings.Height = settings.Accuracy * Tuning.Percent(75);
					break;
				}
			case SurfaceKind.Volley:
				{
					settings.Power = this.Stats[6];
					settings.Accuracy = this.Stats[7];
					settings.Height = this.Stats[8];
					break;
				}
			case SurfaceKind.ForehandSlice:
				{
					settings.Power = this.Stats[14];
					settings.Accuracy = this.Stats[14] + this.Stats[17] >> 1;
					settings.Height = settings.Accuracy * Tuning.Percent(75);
					break;
				}
			case SurfaceKind.BackhandSlice:
				{
					settings.Power = this.Stats[15];
					settings.Accuracy = this.Stats[15] + this.Stats[17] >> 1;
					settings.Height = settings.Accuracy * Tuning.Percent(75);
					break;
				}
		}
		settings.Power *= Tuning.Hundredth;
		// Control is copied before the balance penalty, so balance does not reduce it; ScaleFactor
		// still applies to it below.
		settings.Control = settings.Power;
		settings.Accuracy *= Tuning.Hundredth;
		settings.Height *= Tuning.Hundredth;
		settings.Angle = settings.Power - (this.Stats[20] + this.Stats[23]) * Tuning.MinScale * Tuning.Hundredth;
		settings.Topspin = settings.Power - WheelGrip(AnimationClip2.Spin, false);
		// Precision doubles for each 0.2 by which Height exceeds Power: a difference of 0.2 gives
		// 2^0 = 1 before the shift and square root.
		settings.Precision = MathUtil.Pow((Scalar)2, (settings.Height - settings.Power) / Tuning.Percent(20) - 1);
		settings.Precision = MathUtil.Sqrt(settings.Precision >> 1);
		// Balance below 1 costs power: balance 0.9 and Power 0.8 subtract 0.1 * 1.8 * 0.5 = 0.09.
		settings.Power -= (1 - balance) * (1 + settings.Power) * Tuning.Percent(50);
		// Angle, Topspin and Precision were derived earlier and are not multiplied by ScaleFactor.
		settings.Power *= this.ScaleFactor;
		settings.Control *= this.ScaleFactor;
		settings.Accuracy *= this.ScaleFactor;
		settings.Height *= this.ScaleFactor;
		if ((bool)this.Brake)
		{
			if (surface != SurfaceKind.Volley)
			{
				settings.Power *= Tuning.cmr(1075);
			}
			ApplyDecay(ref settings.Power);
			ApplyDecay(ref settings.Accuracy);
		}
	}

	internal static void BlendStates(BallController.CourtCell result, BallController.CourtCell from, BallController.CourtCell to, Scalar t, ContactKind contact)
	{
		t = MathUtil.Clamp(t, Tuning.Zero, Tuning.One);
		var inverse = 1 - t;
		result.Angle = (short)(int)(from.Angle * inverse + to.Angle * t);
		result.Bias = from.Bias * inverse + to.Bias * t;
		result.Tilt = (short)(int)(from.Tilt * inverse + to.Tilt * t);
		result.Gain = from.Gain * inverse + to.Gain * t;
		result.Restitution = from.Restitution * inverse + to.Restitution * t;
		result.Friction = from.Friction * inverse + to.Friction * t;
		if (from.Scale == -1)
		{
			// threshold is the t at which the blended Restitution reaches the limit; if the limit
			// is halfway between the two restitutions, threshold is 0.5.
			var threshold = (Scalar.Raw(10700) + Scalar.Raw(335) - from.Restitution) / (to.Restitution - from.Restitution);
			if (to.Scale != -1 && t >= threshold)
			{
				Assert.IsTrue(threshold >= 0 || contact == ContactKind.Special, string.Empty);
				Scalar mid = to.Scale + to.Damping >> 1;
				mid = from.Friction * (1 - t) + mid * t;
				// The rest of the range is remapped to 0 to 1: with threshold 0.5, t = 0.75
				// becomes 0.5, halfway from mid to the target values.
				t = threshold < 1 ? (t - threshold) / (1 - threshold) : Tuning.Zero;
				inverse = 1 - t;
				result.Scale = mid * inverse + to.Scale * t;
				result.Damping = mid * inverse + to.Damping * t;
			}
			else
			{
				result.Scale = result.Damping = Tuning.cmn(-1);
			}
		}
		else if (to.Scale == -1)
		{
			// The same crossing point written from the other end; Scale and Damping are kept while
			// t is at or below it.
			var threshold = 1 - (Scalar.Raw(10700) + Scalar.Raw(335) - to.Restitution) / (from.Restitution - to.Restitution);
			if (from.Scale != -1 && t <= threshold)
			{
				Assert.IsTrue(threshold >= 0, string.Empty);
				Scalar mid = from.Scale + from.Damping >> 1;
				mid = mid * (1 - t) + to.Friction * t;
				// t is remapped onto 0 to threshold; a zero threshold gives zero.
				t = (bool)threshold ? t / threshold : Tuning.Zero;
				inverse = 1 - t;
				result.Scale = from.Scale * inverse + mid * t;
				result.Damping = from.Damping * inverse + mid * t;
			}
			else
			{
				result.Scale = result.Damping = Tuning.cmn(-1);
			}
		}
		else
		{
			result.Scale = from.Scale * inverse + to.Scale * t;
			result.Damping = from.Damping * inverse + to.Damping * t;
		}
		Assert.IsTrue(result.Bias >= 800 * Scalar.Raw(50), string.Empty);
		if (result.Restitution >= Scalar.Raw(10700) + Scalar.Raw(335))
		{
			Assert.IsTrue(result.Scale != -1 && result.Damping != -1 || contact == ContactKind.Special, string.Empty);
		}
	}

	internal BallController.CourtCell SimulateStep(ShotSettings settings, Scalar speed, Scalar stamina, Scalar wind, ContactKind contact = ContactKind.Unspecified)
	{
		var ball = AiController.Game.Ball;
		if (contact == ContactKind.Unspecified)
		{
			contact = settings.Contact;
		}
		else
		{
			settings.Contact = contact;
		}
		// The debug fields keep the inputs of the most recent step for inspection.
		AiController.DebugPosX = settings.Confidence.ToFloat();
		AiController.DebugPosY = settings.Luck.ToFloat();
		AiController.DebugInputA = speed.ToFloat();
		AiController.DebugInputB = stamina.ToFloat();
		AiController.DebugInputC = wind.ToFloat();
		AiController.DebugPrecision = settings.Precision.ToFloat();
		DebugSurface = settings.Surface;
		DebugContact = contact;
		AiController.LastProbe = Tuning.cmw(ref ball.LastBouncePoint);
		// SolveContact writes straight into ball.LastVelocity, and ApplyTireForce then perturbs it
		// before LaunchBall reads the final stamina and wind.
		var cell = SolveContact(ball.LastBouncePoint, out ball.LastVelocity, ref settings.Confidence, ref settings.Luck, speed, ref stamina, ref wind, settings.Surface, settings.Precision, contact, settings.IsServing, ball.BounceState != 0);
		this.ApplyTireForce(settings, ref ball.LastVelocity, ref stamina, ref wind, SkidMode.Random);
		ball.LaunchBall(stamina, wind, true, settings.IsServing ? ShotType.Serve : ShotType.Normal);
		return cell;
	}

	internal void ResetPosition()
	{
		this.PinLeft = this.Anchor5;
		ProjectPin(out this.PinRight, false);
	}
}
