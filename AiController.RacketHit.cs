/*
 * Resolves one racket contact for this player and adjusts the shared ball, the other players and
 * the match state. Racket first rates the contact and fills the shared ShotSettings (Owner), then
 * places, scales, rotates and colours the two aim markers. In preview mode it stops there and
 * restores Phase and Heading2. Otherwise it reworks the aim and ball velocity by case (frame hit
 * or mishit, lob, normal drive), records the action, charges costs, resets the players and ends
 * the strike. ComputeBoost rates how well a shot's contact height and momentum fit a spacing
 * window, adds that to the shot's speed and returns the bonus scaled to an integer.
 */
using UnityEngine;

internal partial class AiController : BoneChain
{
	/// <summary>
	/// With preview set, contact stays None and is never evaluated, so only the aim markers are
	/// refreshed; without it, a None contact returns at once with nothing changed.
	/// </summary>
	internal void Racket(bool preview = false)
	{
		ContactResult contact = ContactResult.None;
		BallController ball = Game.Ball;
		if (!preview)
		{
			contact = EvaluateContact();
			if (contact == ContactResult.None)
			{
				return;
			}
		}
		// A Chop or Swing that catches the frame on the ball's first touch is downgraded to
		// Mishit, so it takes the mishit branch below and not the frame deflection.
		bool isCutAction = CurrentAction == ActionId.Chop || CurrentAction == ActionId.Swing;
		if (isCutAction && contact == ContactResult.Frame && ball.TouchCount == 1)
		{
			contact = ContactResult.Mishit;
		}
		// Saved so the preview exit can put Phase and Heading2 back as they were.
		int savedPhase = Phase;
		int savedHeading = Heading2.cly();
		int cooldown = 0;
		// In match mode, a ball with BounceState or HitSide of 2 or more passes through: the ball
		// is only partly reset, its BounceState is incremented, and the action record, stamina
		// costs and movement resets are skipped.
		bool passThrough = Game.MatchMode != 0 && (ball.BounceState >= 2 || ball.HitSide >= 2);
		Flagged = false;
		ShotSettings shot = Owner;
		FillCameraData(shot, preview ? SteerCommand.Preview : SteerCommand.Normal);
		if (!preview)
		{
			// These values feed the speed display and the dev-mode stats written further down
			// (LastDiff and LastSpot are multiplied by PercentScale there).
			LastSpot = shot.Serve.ToFloat();
			LastDiff = shot.Slice.ToFloat();
			LastSpin = shot.Reach.ToFloat();
			LastLift = 0f;
			LastPrecision = shot.Drop.ToFloat();
			if (Profile.Soul == PlayerRole.Cpu)
			{
				cooldown = SimulateShot(shot, false);
			}
		}
		// Human players get their cooldown from AdvanceRunner even in preview; it is added to the
		// game clock for Cooldown2 only on a real hit.
		if (Profile.Soul == PlayerRole.Human)
		{
			cooldown = AdvanceRunner(shot);
		}
		bool aimVisible = AimLeft.Root.activeSelf;
		if (aimVisible)
		{
			AimLeft.SnapToTarget();
			AimRight.SnapToTarget();
		}
		// Both markers share the x scale (twice the lateral extent) but differ in z: the left one
		// uses Backward and the right one Forward; 1.02 makes each 2% larger than the raw extent.
		Vector3 scale = new Vector3(MathUtil.Abs(shot.SeedState.Lateral).ToFloat() * 2f * 1.02f, 1f, MathUtil.Abs(shot.SeedState.Backward).ToFloat() * 1.02f);
		AimLeft.Anchor.localScale = scale;
		scale.z = MathUtil.Abs(shot.SeedState.Forward).ToFloat() * 1.02f;
		AimRight.Anchor.localScale = scale;
		// The 0.01 factor applies to all three parts, so a Confidence of 500 puts the markers 5
		// units across, with a 0.0003 height offset.
		Vector3 localPosition = new Vector3(shot.Confidence.ToFloat(), 0.03f, shot.Luck.ToFloat()) * 0.01f;
		AimLeft.Anchor.localPosition = localPosition;
		AimRight.Anchor.localPosition = localPosition;
		// 2048 units of Pressure make a full turn, so a Pressure of 512 gives a yaw of -90°; the
		// right marker faces the opposite way.
		float yaw = -shot.Pressure.ToFloat() * 360f / 2048f;
		AimLeft.Anchor.localEulerAngles = new Vector3(0f, yaw, 0f);
		AimRight.Anchor.localEulerAngles = new Vector3(0f, 180f + yaw, 0f);
		Color value = new Color();
		// Colour choice: a lob uses the last stop outright, a Slice below Fatigue uses the first
		// stop, and otherwise the colour is blended across the three stops.
		if (shot.Lob >= 0)
		{
			for (int i = 0; i < 3; i++)
			{
				value[i] = ColorStops[2][i];
			}
		}
		else if (shot.Slice >= shot.Fatigue)
		{
			float blend = Tuning.cmz(shot.Slice - shot.Fatigue) / (shot.Fatigue.ToFloat() * 3f);
			blend = blend * 0.5f + DefaultMinSaturation;
			// The blend is split at 0.5 into two halves: for example, 0.7 becomes (0.7 - 0.5) * 2
			// = 0.4 of the way from stop 1 to stop 2, and 0.3 becomes 0.6 of the way from stop 0
			// to stop 1.
			if (blend < 0.5f)
			{
				blend *= 2f;
				for (int j = 0; j < 3; j++)
				{
					value[j] = Mathf.Lerp(ColorStops[0][j], ColorStops[1][j], blend);
				}
			}
			else
			{
				blend = (blend - 0.5f) * 2f;
				for (int k = 0; k < 3; k++)
				{
					value[k] = Mathf.Lerp(ColorStops[1][k], ColorStops[2][k], blend);
				}
			}
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				value[i] = ColorStops[0][i];
			}
		}
		value.a = 1f;
		Color color = value;
		AimLeft.Material.color = color;
		AimRight.Material.color = color;
		if (preview || (Profile.Soul == PlayerRole.Human && Profile.Level >= 5))
		{
			RefreshGuide();
		}
		// Markers that were already visible before a preview keep easing toward the new target; in
		// every other case they jump to it.
		if (!aimVisible || !preview)
		{
			AimLeft.SnapToTarget();
			AimRight.SnapToTarget();
		}
		AimLeft.CaptureTarget();
		AimRight.CaptureTarget();
		if (preview)
		{
			Phase = savedPhase;
			Heading2 = (Scalar)savedHeading;
			return;
		}
		if (Profile.Soul == PlayerRole.Human && (!Game.IsPaused2 || Bonus3))
		{
			Game.IsPaused = true;
		}
		Cooldown2 = CGameTe.GameClock + cooldown;
		// Counts weak presses while a Pending hit is in play: two in a row with Phase 0 and Rhythm
		// below Percent(HandIndex) open the "InGamePressButton" menu. Pending is cleared each
		// time, so one hit counts at most once.
		if (Pending && ball.BounceState != 0 && GameMode.fyf != GameMode.MatchPhase.Online && CGameSys.m_DemoMode != DemoMode.Playback && CGameTe.ButtonBinding22.IsEnabled())
		{
			if (Phase != 0)
			{
				PressCount = 0;
			}
			else if (shot.Rhythm < Tuning.Percent(HandIndex))
			{
				PressCount++;
				if (PressCount >= 2)
				{
					CGameTe.OpenMenu("InGamePressButton");
					PressCount = 0;
				}
			}
			Pending = false;
		}
		FallMode fall = FallMode.None;
		Scalar baseX = shot.Confidence;
		Scalar baseY = shot.Luck;
		Scalar lobBoost = (Scalar)0;
		BallController.CourtCell cell = new BallController.CourtCell();
		shot.IsServing = false;
		// The shot is marked as serving only when there is no contact kind, Wind is nonzero,
		// Stamina is zero and the aim X lies on the same side of the player as the ball.
		if (shot.Contact == ContactKind.None && shot.Wind != 0 && shot.Stamina == 0 && MathUtil.SameSign(shot.Confidence - PosX, ball.X - PosX))
		{
			shot.IsServing = true;
		}
		// Repeats the step while it yields a follow-up Move and the ball stays inside the
		// boundaries. Each pass applies that Move, clears it, restores the original aim and sets
		// lobBoost from the restored |Luck|. A mishit or frame contact, a lob, or |Luck| of 1189
		// or more stops the loop after one step.
		for (; ; )
		{
			cell = SimulateStep(shot, shot.Speed, shot.Stamina, shot.Wind, ContactKind.Normal);
			if (shot.Move == ActionKind.None || contact >= ContactResult.Mishit || shot.Lob >= 0 || MathUtil.Abs(shot.Luck) >= 1189)
			{
				break;
			}
			FixedVector pos = new FixedVector(shot.Confidence, shot.Luck, (Scalar)0);
			if (!ball.CheckBoundaries(ref pos, false, true))
			{
				break;
			}
			SetAction(shot, shot.Move, HandIndex);
			shot.Move = ActionKind.None;
			shot.Confidence = baseX;
			shot.Luck = baseY;
			lobBoost = MathUtil.Min(Tuning.Percent(SmallStep), 3 * (MathUtil.Abs(shot.Luck) / 1189 - 1) + Tuning.Percent(SmallStep));
		}
		// A nonzero lobBoost turns the shot into a lob, so the lob branch below handles it.
		if (lobBoost != 0)
		{
			shot.Lob = lobBoost;
		}
		// Low-precision shots (Drop under 40%) become a stretch when the farther pin lies beyond
		// the square root of the reach. The reach grows with Momentum above Percent(DampingFactor)
		// and is zero below it.
		if (shot.Drop < Tuning.Percent(40))
		{
			Scalar reach = Pace * MathUtil.Max(Tuning.Zero, shot.Momentum - Tuning.Percent(DampingFactor)) * HandIndex;
			Scalar distance = MathUtil.Max((Anchor5 - PinLeft).ccy(), (Anchor5 - PinRight).ccy());
			if (distance > MathUtil.Sqrt(reach))
			{
				fall = FallMode.Stretch;
			}
		}
		if (contact >= ContactResult.Mishit)
		{
			if (contact == ContactResult.Frame)
			{
				// Frame hit: the aim moves BaseHeight toward the side of the last bounce and is
				// re-simulated as a deflection at half stamina and wind. The ball then loses more
				// upward speed the faster it travels along Y and the closer the player stands to
				// the centre (heightFactor 0 at PosY 0, 1 from |PosY| 1189).
				shot.Confidence = baseX + BaseHeight * ((ball.LastBouncePoint.X - PosX > 0) ? 1 : (-1));
				shot.Luck = baseY;
				cell = SimulateStep(shot, shot.Speed, shot.Stamina * Tuning.Percent(50), shot.Wind * Tuning.Percent(50), ContactKind.Deflect);
				Scalar heightFactor = MathUtil.Min(Tuning.One, MathUtil.Abs(PosY) / 1189);
				ball.LastVelocity.Z -= (MathUtil.Abs(ball.LastVelocity.Y) * DampingFactor + 600) / 1500 + (1 - heightFactor) * HandIndex;
				fall = FallMode.Stretch;
			}
			else
			{
				// Mishit: the aim moves sideways by 400 plus 50 per whole unit of Speed (Speed 3
				// gives 550) and is scattered randomly along Y. It is then simulated at 40% speed
				// and 25% stamina and wind, and the hitter lunges.
				shot.Confidence = PosX + (400 + MathUtil.Floor(shot.Speed) * 50) * ((ball.LastBouncePoint.X - PosX > 0) ? 1 : (-1));
				shot.Luck = PosY + (CGameTe.RandomFixedValue() - Tuning.Percent(50)) * (LargeStep + shot.Speed * 4);
				cell = SimulateStep(shot, shot.Speed * Tuning.Percent(40), shot.Stamina * Tuning.Percent(25), shot.Wind * Tuning.Percent(25), ContactKind.Mishit);
				fall = FallMode.Lunge;
			}
		}
		else if (shot.Lob >= 0)
		{
			if (MathUtil.Abs(ball.LastVelocity.Y) > 1800 && MathUtil.Abs(PosY) > 350)
			{
				// A fast, steeply rising ball (vertical at least 33% of the Y speed) struck deep
				// has its Y speed divided down and gains 50 upward per (Lob + 2), so a Lob of 1
				// adds 150.
				if (ball.LastVelocity.Z >= 100 && ball.LastVelocity.Z / MathUtil.Abs(ball.LastVelocity.Y) >= Tuning.Percent(33) && MathUtil.Abs(PosY) > 500)
				{
					ball.LastVelocity.Y /= shot.Lob + Tuning.Percent(LargeStep);
					ball.LastVelocity.Z += (shot.Lob + 2) * 50;
				}
				else if (MathUtil.Abs(PosY) < 1189 && Phase != 0)
				{
					shot.Confidence = baseX;
					shot.Luck = baseY;
					cell = SimulateStep(shot, shot.Speed, shot.Stamina, shot.Wind, ContactKind.Deflect);
					ball.LastVelocity.Z -= (20 + SmallStep * MathUtil.Floor(shot.Lob)) * (MathUtil.Abs(ball.LastVelocity.Y) * Tuning.Percent(66) + 600) / 1500;
				}
				else
				{
					// The aim is moved to netY along the line from the ball to the original aim: X
					// is interpolated by how far netY is along that line in Y, so the direction of
					// the shot is kept.
					Scalar netY = -(1214 + shot.Lob * 20) * Direction;
					shot.Confidence = (baseX - ball.X) * (netY - ball.Y) / (baseY - ball.Y) + ball.X;
					shot.Luck = netY;
					shot.Precision = (Scalar)2;
					cell = SimulateStep(shot, shot.Speed, shot.Stamina, shot.Wind, ContactKind.Normal);
				}
				LastLift = shot.Lob.ToFloat();
			}
			else if (MathUtil.Abs(PosY) < 500 || (MathUtil.Abs(PosY) < 715 && ball.BounceState == 0) || MathUtil.Abs(shot.Luck) < 500)
			{
				if (MathUtil.Abs(shot.Luck) < 500 && ball.LastVelocity.Z > 200)
				{
					ball.LastVelocity.Z -= 350 - 200 / (shot.Lob + 1);
					ball.LastVelocity.Y *= Tuning.Percent(BaseHeight) - Tuning.Percent(80) / (shot.Lob + 1);
				}
				else if (ball.z < CourtScene.SpeedSumA + MathUtil.Abs(PosY) * Tuning.Percent(SmallStep))
				{
					ball.LastVelocity.Z = -(MathUtil.Max(ball.z - 60, ball.z * Tuning.Percent(235) - (CourtScene.SpeedSumA + MathUtil.Abs(PosY) * Tuning.Percent(SmallStep)) + 20 * MathUtil.Floor(shot.Lob)) * (MathUtil.Abs(ball.LastVelocity.Y) + 500) / 1500);
				}
				else
				{
					// Confidence is scaled by the same ratio as Luck, which keeps the aim on the
					// same line through the origin: baseY 1000 and a new Luck of 1219 multiply X
					// by 1.219.
					shot.Luck = -(1219 + MathUtil.Floor(shot.Lob) * 125) * Direction;
					if (baseY != 0)
					{
						shot.Confidence *= shot.Luck / baseY;
					}
					shot.Precision = (Scalar)100;
					cell = SimulateStep(shot, MathUtil.Max((Scalar)75, shot.Speed), shot.Stamina, shot.Wind, ContactKind.Normal);
				}
			}
			else
			{
				shot.Luck = -(1289 + MathUtil.Floor(shot.Lob) * 200) * Direction;
				if (shot.Contact == ContactKind.Chip || shot.Contact == ContactKind.Block)
				{
					// Chip and Block lobs land 50 further in the hitter's Direction.
					shot.Luck -= 50 * Direction;
				}
				if (baseY != 0)
				{
					shot.Confidence *= shot.Luck / baseY;
				}
				shot.Precision = (Scalar)100;
				cell = SimulateStep(shot, MathUtil.Min((Scalar)110, shot.Speed * Tuning.Percent(120)), shot.Stamina, shot.Wind, ContactKind.Normal);
			}
		}
		else
		{
			// Normal drive: limit is the speed the shot can take without help. When Reach exceeds
			// it, a push is added against the previous velocity, then the velocity is capped at
			// 135% (high arc) or 160% of the entry speed.
			Scalar speed = ball.LastVelocity.Length() * CourtScene.NetFrameA;
			Scalar limit;
			Scalar blendStart;
			Scalar factor;
			if (shot.Arc == ArcMode.High)
			{
				factor = 1 + shot.Accuracy * Tuning.Percent(75);
				limit = speed * factor + 20;
				blendStart = (Scalar)40;
			}
			else
			{
				factor = 1 + shot.Accuracy * Tuning.Percent(20);
				limit = speed * factor - Tuning.Percent(20);
				blendStart = (Scalar)20;
			}
			// The extra term falls from blendStart to 5 as the entry speed goes from 0 to 100; the
			// Drag divisor doubles the limit at Drag 0 and leaves it unchanged at Drag 1.
			limit += MathUtil.Lerp(blendStart, (Scalar)5, MathUtil.Min(Tuning.One, speed / 100)) * Toggles[1] * Tuning.Gain;
			limit *= shot.Nerves;
			limit *= 2 / MathUtil.Max(Tuning.Percent(SmallStep), Drag + 1);
			if (limit < shot.Reach)
			{
				factor = shot.Reach - limit;
				FixedVector push = -ball.PreviousVelocity * (Tuning.Percent(SmallStep) + Tuning.Percent(90) * MathUtil.Floor(factor / shot.Reach));
				FixedVector up = new FixedVector((Scalar)0, (Scalar)0, (Scalar)1);
				FixedVector direction = ball.LastVelocity;
				direction.Normalize();
				FixedVector side = up ^ direction;
				side ^= direction;
				Scalar pushLength = push.Length();
				factor = push * side / pushLength;
				push = push * Tuning.Percent(50) - side * factor * (Scalar)2;
				Scalar maxSpeed = speed * ((shot.Arc == ArcMode.High) ? Tuning.Percent(135) : Tuning.Percent(160));
				// A rising ball is scaled as a whole instead of being pushed, so its direction is
				// kept; topspin keeps only 22% per whole unit of the factor.
				if (ball.LastVelocity.Z > 0)
				{
					speed = ball.LastVelocity.Length();
					factor = (MathUtil.Abs(factor) + 1) >> 1;
					factor = pushLength * factor / speed;
					if (shot.Contact == ContactKind.Topspin)
					{
						factor = MathUtil.Floor(factor) * Tuning.Percent(22);
					}
					ball.LastVelocity *= 1 + factor;
				}
				else
				{
					ball.LastVelocity += push;
				}
				speed = ball.LastVelocity.Length() * CourtScene.NetFrameA;
				if (speed > maxSpeed)
				{
					ball.LastVelocity *= maxSpeed / speed;
				}
				LastLift = push.Length().ToFloat() * 3.6f / PercentScale;
			}
			// Rates a doubles rally shot for applause. Eight tests add a point and two subtract
			// one: for example, landing 700 from where the receiver is predicted to be adds 2, and
			// under 350 subtracts 1. A score of 4 (5 with the backhand override) makes applause
			// possible with chance factor against a random roll.
			if (Game.MatchMode != 0 && ball.TouchCount > 1)
			{
				AiController receiver = Game.Players[shot.Spin];
				Scalar recovery = MathUtil.Abs(receiver.Velocity2.X) / receiver.GetRecoveryRate();
				bool hardShot = shot.IsLeftHanded || shot.Contact == ContactKind.Topspin || shot.Arc == ArcMode.Low || CurrentMove == ActionKind.Overhead || CurrentMove == ActionKind.HalfVolley;
				int score = 0;
				FixedVector receiverSpot;
				Scalar courtWidth = Game.Flags2[Index & 1 ^ 1] ? CourtScene.AltBaseScale : CourtScene.BaseDelay;
				if (Profile.Soul == PlayerRole.Human)
				{
					UpdateTarget(shot);
				}
				receiver.PredictPosition(out receiverSpot, true);
				factor = MathUtil.Abs(shot.Offset.X) / courtWidth;
				score += (shot.Rhythm > Tuning.Percent(HandIndex)) ? 1 : 0;
				score += (shot.Rhythm > Tuning.Percent(45) + (Game.HasBackhandOverride ? Tuning.Percent(SmallStep) : (Scalar)0)) ? 1 : 0;
				score += hardShot ? 1 : 0;
				score += (MathUtil.Abs(PosX) > courtWidth * Tuning.Percent(90)) ? 1 : 0;
				score += (recovery > Tuning.Percent(20) + (Game.HasBackhandOverride ? Tuning.Percent(35) : (Scalar)0)) ? 1 : 0;
				score += (MathUtil.Abs(shot.Offset.X - receiverSpot.X) > 600) ? 1 : 0;
				score += (MathUtil.Abs(shot.Offset.X - receiverSpot.X) > 450) ? 1 : 0;
				score -= (MathUtil.Abs(shot.Offset.X - receiverSpot.X) < 350) ? 1 : 0;
				score += (MathUtil.Abs(PosY) < 1189 && ball.BounceState != 0) ? 1 : 0;
				score -= (shot.Wind != 0 && shot.Stamina == 0) ? 1 : 0;
				Scalar roll = CGameTe.RandomFixedValue();
				if (score >= (Game.HasBackhandOverride ? 5 : 4))
				{
					factor *= MathUtil.Max(shot.Rhythm, recovery) + Tuning.Percent(20);
					factor *= MathUtil.Max(Tuning.Percent(80), MathUtil.Abs(shot.Offset.X - receiverSpot.X) / 400);
					if (hardShot)
					{
						if (!Game.HasBackhandOverride)
						{
							factor *= Tuning.Percent(125);
						}
					}
					else
					{
						factor *= Tuning.Percent(60);
					}
					factor *= MathUtil.Clamp((Scalar)(Game.PointFrames / 100), Tuning.Percent(50), Tuning.Percent(BaseHeight));
					if (factor > Tuning.Percent(20) && roll < factor)
					{
						// Because roll is below factor here, the timer lands 200 plus less than
						// 100 times roll over factor after the current clock.
						Game.ApplauseTimer = CGameTe.GameClock + 200 + 100 * roll / factor;
						Game.CameraZoom = 1f;
					}
				}
			}
		}
		if (shot.Contact == ContactKind.Topspin)
		{
			Scalar pitch = shot.Stamina;
			Scalar input = shot.Wind;
			// Copies are adjusted, so the shot's own Wind and Stamina stay unchanged.
			AdjustInputs(ref input, ref pitch, shot.Surface);
			ball.LaunchBall((Scalar)0, -input * Toggles[HandIndex], true, ShotType.Topspin);
		}
		if (!passThrough)
		{
			// Quality is -1 for the CPU; for a human it is 0 below 5 × SweetSpotScale, 1 below 60
			// × and 2 above, so Serve 30 with scale 1 rates 1.
			int quality = (Profile.Soul == PlayerRole.Cpu) ? (-1) : ((shot.Serve < 5 * shot.SweetSpotScale) ? 0 : ((shot.Serve < 60 * shot.SweetSpotScale) ? 1 : 2));
			if (fall == FallMode.Lunge)
			{
				// On a lunge the fall goes to the player named by the first action argument, and
				// no action is recorded.
				AiController partner = Game.Players[Game.ActionArgs[0]];
				partner.Fall = FallMode.Lunge;
			}
			else
			{
				Game.RecordAction(this, GetActionSurfaceCode(shot.Action), CurrentMove, quality, 1, (ActionTimer * 1000).cly(), PosY.cly(), shot.IsTwoHanded);
				Fall = fall;
			}
			Strike = ball.BounceState == 0;
			ball.ResetState(true);
		}
		else
		{
			ball.ResetState(false);
			ball.BounceState++;
		}
		LastSpeed = shot.Speed.ToFloat();
		if (CGameTe.ButtonBinding13.IsEnabled())
		{
			if (CGameTe.SoundToggle.IsEnabled())
			{
				// 0.621 converts km/h to mph and + 0.5 rounds on truncation: 100 km/h shows as 62
				// mph.
				CGameTe.ShowRawMessage("{0} mph", new object[] { (int)(Game.AimDistance.ToFloat() * 0.621f + 0.5f) });
			}
			else
			{
				CGameTe.ShowRawMessage("{0} km/h", new object[] { (int)(Game.AimDistance.ToFloat() + 0.5f) });
			}
		}
		if (!Game.IsPaused2)
		{
			float speedValue = CGameTe.SoundToggle.IsEnabled() ? Mathf.Floor(Game.AimDistance.ToFloat() * 0.621f + 0.5f) : Mathf.Floor(Game.AimDistance.ToFloat() + 0.5f);
			CGameTe.ButtonBinding01.SetValue(speedValue);
			Display.SetValue(speedValue);
			IniFile.IniSection section = Helpers.Settings.GetSection(Display.ItemSection, true, true);
			section.SetNumber("StrikeSpin", (int)Game.Ball.SpinVector.Length(), Helpers.Settings);
			if (CGameSys.m_pDevMode.IsEnabled())
			{
				section.SetNumber("StrikeHeight", (int)Game.Ball.LastBouncePoint.Z, Helpers.Settings);
				section.SetNumber("StrikeY", (int)MathUtil.Abs(Game.Ball.LastBouncePoint.Y) - 1189, Helpers.Settings);
				section.SetNumber("StrikeDiff", (int)(LastDiff * PercentScale), Helpers.Settings);
				section.SetNumber("StrikeSpot", (int)(LastSpot * PercentScale), Helpers.Settings);
				section.SetNumber("StrikeID", StrikeId, Helpers.Settings);
				section.SetString("StrikeName", ShotTypeNames[(int)CurrentMove], Helpers.Settings);
				section.SetNumber("Precision", (int)(shot.Drop * 100), Helpers.Settings);
				if (LastPrecisionValue != 0)
				{
					section.SetNumber("DeltaPrecision", (int)((shot.Drop - LastPrecisionValue) * 100), Helpers.Settings);
				}
				else
				{
					section.SetString("DeltaPrecision", "--", Helpers.Settings);
				}
			}
		}
		FixedVector restPosition;
		PredictPosition(out restPosition, false);
		// When the predicted rest spot lies past BaseHeight, the player's Y velocity is pulled
		// back in proportion to the ball's Y speed; low-arc shots pull back half as much.
		if (MathUtil.Abs(restPosition.Y) > BaseHeight)
		{
			Scalar reachSpeed = shot.Reach * Tuning.Percent(2778);
			Scalar drift = MathUtil.Max(Tuning.Zero, (MathUtil.Abs(ball.LastVelocity.Y) - 1000 - reachSpeed * Tuning.Percent(160)) / 2000);
			drift = (MathUtil.Floor(drift) * Tuning.Percent(LargeStep) + MathUtil.Abs(ball.LastVelocity.Y) * Tuning.cmr(200)) * Direction;
			if (shot.Arc == ArcMode.Low)
			{
				drift >>= 1;
			}
			Velocity2.Y -= drift;
		}
		if (shot.IsLeftHanded)
		{
			// The special effect plays once the countdown runs out, or while Bonus2 is set when
			// tiredness is in use; the special cost grows by one for every two steps of Angle.
			Countdown--;
			if ((Profile.UseTiredness && Bonus2 != 0) || (!Profile.UseTiredness && Countdown < 1))
			{
				if (!Game.IsPaused2)
				{
					Effects.SetPosition(ball.LastBouncePoint);
					Effects.SetVisible(true);
					Sparks.Clear();
					Sparks.Play();
					LastHit2 = CGameTe.GameClock;
				}
			}
			if (!passThrough)
			{
				ApplyCostScaled(CostKind.Special, 1 + (shot.Angle >> 1));
			}
		}
		else if (!passThrough)
		{
			Scalar cost = (Scalar)1;
			if (IsStyle(EventFlags.Aggressive))
			{
				cost += Tuning.Percent(35) * MathUtil.Floor(shot.Slice);
				if (Phase == 3 && shot.Arc == ArcMode.Normal)
				{
					cost += Tuning.Percent(LargeStep);
				}
			}
			// Stamina over 45 adds half of each whole 45 above it: Stamina 135 gives (135 - 45) /
			// 45 = 2, shifted to 1.
			cost += MathUtil.Max(Tuning.Zero, (shot.Stamina - 90 * Tuning.Percent(50)) / 45) >> 1;
			ApplyCostScaled(CostKind.Normal, cost + (shot.Angle >> 2));
		}
		// Any result other than SoundEffect.bas counts as a cast.
		bool canCast = Game.TryCastSkill(Index, true, SoundEffect.ue, (int)(ball.X.ToFloat() / 16f), true, 0, -1, 1f) != SoundEffect.bas;
		if (Target != -1 && canCast && Style.AssistLevel > 0 && shot.Arc != ArcMode.High && CurrentMove < ActionKind.Smash)
		{
			// Assist level 3 always queues the target; level 2 also needs strong rhythm or a drive
			// or half-volley; any level queues it for left-handed, overhead or half-volley shots.
			if (Style.AssistLevel == 3 || (Style.AssistLevel == 2 && (shot.Rhythm > Tuning.Percent(HandIndex) || CurrentMove == ActionKind.Drive || CurrentMove == ActionKind.HalfVolley)) || (Style.AssistLevel >= 1 && (shot.IsLeftHanded || CurrentMove == ActionKind.Overhead || CurrentMove == ActionKind.HalfVolley)))
			{
				Game.QueueTarget(Target, (int)(PosX.ToFloat() / 16f));
			}
		}
		if (!passThrough)
		{
			if (Profile.Soul == PlayerRole.Cpu)
			{
				PredictPosition(out ArcTarget, true);
				ResetMovement();
			}
			// In doubles the partner (Index ^ 2) drops its own action. A human hitter near the
			// centre (|PosX| under 100) is sent to the side away from the partner, and a CPU
			// partner repositions to its predicted spot.
			if (Game.Flags2[Index & 1])
			{
				AiController partner = Game.Players[Index ^ 2];
				partner.CurrentAction = ActionId.None;
				partner.Cursor = null;
				partner.CancelAction();
				if (partner.PhaseState == PhaseKind.Waiting)
				{
					partner.PhaseState = PhaseKind.Ready;
				}
				if (Profile.Soul == PlayerRole.Human)
				{
					if (MathUtil.Abs(PosX) < 100)
					{
						ArcTarget.X = (Scalar)((partner.PosX < 0) ? BufferSize : (-256));
					}
					else
					{
						ArcTarget.X = PosX;
					}
				}
				if (Profile.Soul == PlayerRole.Cpu && partner.Profile.Soul == PlayerRole.Human)
				{
					ArcTarget.X = (Scalar)((partner.PosX < 0) ? BufferSize : (-256));
				}
				else if (partner.Profile.Soul == PlayerRole.Cpu)
				{
					partner.PredictPosition(out partner.ArcTarget, true);
					partner.ApplyManeuver(EffectKind.Reposition);
				}
			}
		}
		// Visits the receiver shot.Spin and its partner (shot.Spin ^ 2), starting from the even or
		// odd slot that matches.
		for (int index = shot.Spin & 1; index < 4; index += 2)
		{
			AiController player = Game.Players[index];
			if (!passThrough)
			{
				player.ResetMovement();
			}
			player.ClearMotion();
			player.ResetPosition();
		}
		for (int index = 0; index < 4; index++)
		{
			AiController player = Game.Players[index];
			// Height is projected 50 steps ahead from each player's current Y speed.
			player.Height = player.PosY + player.Velocity2.Y * 50;
		}
		BaseRightCode = (BaseFrontCode = (BaseLeftCode = (Scalar)0));
		Game.ClearActions();
		CurrentAction = ActionId.None;
		PreviousMove = CurrentMove;
		CurrentMove = ActionKind.None;
		ActionTimer = (Scalar)0;
		Cursor = null;
		KindState = KindFlag.None;
		Finished = false;
		Adjust = AdjustA;
		// PointFrames keeps growing through the point; the applause chance reads PointFrames /
		// 100, clamped to its range.
		Game.PointFrames += shot.Stance;
		// When the receiver is not human, the shot is handed to this human hitter or to its human
		// doubles partner.
		if (Game.Players[shot.Spin].Profile.Soul != PlayerRole.Human)
		{
			if (Profile.Soul == PlayerRole.Human)
			{
				shot.Spin = Index;
			}
			else if (Game.Flags2[Index & 1] && Game.Players[Index ^ 2].Profile.Soul == PlayerRole.Human)
			{
				shot.Spin = Index ^ 2;
			}
		}
		int partnerIndex = shot.Spin ^ 2;
		// The ball shadow starts for a receiver who is human at level 3 or above, or for such a
		// doubles partner when the aim lies on the opposite side from the hitter.
		if ((Game.Players[shot.Spin].Profile.Level >= 3 && Game.Players[shot.Spin].Profile.Soul == PlayerRole.Human) || (Game.Flags2[shot.Spin & 1] && Game.Players[partnerIndex].Profile.Soul == PlayerRole.Human && Game.Players[partnerIndex].Profile.Level >= 3 && MathUtil.OppositeSign(shot.Luck, PosY)))
		{
			if (!Game.IsPaused2 || Bonus3 || Profile.Soul != PlayerRole.Human)
			{
				ball.StartShadow(true);
			}
		}
		if (!passThrough && GameMode.fyf == GameMode.MatchPhase.Online && !Game.IsPaused2)
		{
			OnlineState.SetSetIndex(2);
		}
		EndStrike(true);
		// The stroke (SetAction) wrote Phase and Heading2; a human's pad keeps the read input, as bsf
		// keeps it and a demo records it (RecordFrame) and plays it back at the step's start.
		if (Profile.Soul == PlayerRole.Human)
		{
			Phase = ReadPhase;
			PollInput(false);
		}
	}

	/// <summary>
	/// Returns 0 when the contact sits between twice the height limit and |Origin.Y|, or when
	/// Momentum does not exceed the minimum. Otherwise the bonus is largest when GetSpacing matches
	/// Target.Z.
	/// </summary>
	internal int ComputeBoost(ShotSettings a)
	{
		Scalar height = a.Accuracy * 120 + HandIndex;
		Scalar minMomentum = Tuning.Percent(120) - a.Accuracy * Tuning.Percent(HandIndex);
		if (a.Origin.Z > height * 2 && a.Origin.Z < MathUtil.Abs(a.Origin.Y))
		{
			return 0;
		}
		if (a.Momentum <= minMomentum)
		{
			return 0;
		}
		int step = 5;
		switch (a.Action)
		{
			case ActionId.Slam:
				step -= DampingFactor;
				break;
			case ActionId.Chop:
				step -= SmallStep;
				break;
			case ActionId.Swing:
				step -= 5;
				break;
		}
		Scalar boost = MathUtil.Abs(GetSpacing(step) - a.Target.Z);
		Scalar window = HandIndex * Unit * Tuning.Percent(70);
		if (boost >= window)
		{
			return 0;
		}
		boost /= window;
		// The closest 40% of the window earns the full bonus, after which it falls off linearly: a
		// miss of 0.7 of the window gives (0.7 - 0.4) / 0.6 = 0.5, which keeps half.
		boost = MathUtil.Max(Tuning.Zero, boost - Tuning.Percent(40)) / (1 - Tuning.Percent(40));
		boost = (5 + SmallStep * a.Accuracy + DampingFactor * MathUtil.Max(Tuning.One, a.Drop * Tuning.Percent(40))) * (1 - boost) * MathUtil.Min(Tuning.Percent(110), MathUtil.Sqrt(Unit));
		if (a.Grip != 0)
		{
			boost >>= 1;
		}
		if (a.Origin.Z > height)
		{
			// Above the height limit the bonus tapers linearly and reaches zero at twice the
			// limit: at 1.5 times the limit, half remains.
			boost *= (height * 2 - a.Origin.Z) / height;
		}
		if (a.Momentum < minMomentum + Tuning.Percent(40))
		{
			// Momentum just above the minimum ramps the bonus in over the next 40%, so 20% above
			// it keeps half.
			boost *= (a.Momentum - minMomentum) / Tuning.Percent(40);
		}
		if (CurrentMove == ActionKind.Volley)
		{
			boost *= Tuning.Percent(75);
		}
		Scalar styleScore = ShotScores[(int)Style.Style];
		Scalar actionScore = (Scalar)0;
		if (HasFlag(Conditions.Fast | Conditions.Hard))
		{
			// Under fast or hard conditions the style score moves toward 50% as Drop nears 120%.
			styleScore = MathUtil.Lerp(styleScore, Tuning.Percent(50), MathUtil.Min(Tuning.One, a.Drop / Tuning.Percent(120)));
		}
		switch (a.Action)
		{
			case ActionId.Slam:
				actionScore = (Scalar)2;
				break;
			case ActionId.Chop:
				actionScore = Tuning.Percent(BaseHeight);
				break;
			case ActionId.Swing:
				actionScore = (Scalar)1;
				break;
		}
		// Speed gains the bonus divided by one plus the style and action scores, while the
		// returned value is the undivided bonus times 6, truncated.
		a.Speed += boost / (1 + styleScore + actionScore);
		a.IsTwoHanded = true;
		return (int)(6 * boost);
	}
}
