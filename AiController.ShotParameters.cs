internal partial class AiController : BoneChain {
	/// <summary>
	/// Adjusts the shot's members in place and returns an integer cost. It first reworks skill and
	/// stamina on a fast surface and scales Precision and Drop for tiredness and motion. Then Phase
	/// and the sign of Heading2 * Direction pick one branch, which sets ShotKind, a base cost, the
	/// Luck target, Speed, Stamina, Wind and Slice. Shared steps follow: Slice becomes a Lob value,
	/// Stamina and Speed are capped by target distance, and lob landings are corrected.
	/// ComputeSteering runs last so it sees every final value.
	/// </summary>
	internal int AdvanceRunner(ShotSettings shot) {
		Scalar factor, grip;
		Scalar skill = Stats[18] * global::Tuning.Hundredth;
		// depth is the ratio of |Pos.y| to 1189, and overrun is the part of |Pos.y| past 1189
		// divided by 611. For |Pos.y| = 1500, depth ≈ 1.26 and overrun = 311/611 ≈ 0.51. For
		// |Pos.y| = 1000, depth ≈ 0.84 and overrun is 0.
		Scalar depth = global::MathUtil.Abs(shot.Pos.y) / 1189;
		Scalar overrun = global::MathUtil.Max(global::Tuning.Zero, global::MathUtil.Abs(shot.Pos.y) - 1189) / 611;
		Scalar heightCap = (Scalar)90;
		// Every branch below assigns its own base cost, so this 0 is only the initial value.
		int cost = 0;
		if (shot.Surface == SurfaceKind.Fast) {
			if ((bool)Toggles[11] || (bool)Toggles[BoostThreshold]) {
				bool hadStamina = shot.Stamina != 0;
				Scalar ratio = global::Tuning.Zero;
				if (hadStamina) {
					shot.Stamina -= ComputeSpread(skill);
					ratio = shot.Stamina / ComputeOffset(skill, (Scalar)1);
				}
				skill += Toggles[11] * global::Tuning.Hundredth * global::Tuning.Percent(40);
				heightCap *= 1 + global::MathUtil.Max(global::Tuning.Zero, skill - global::Tuning.Percent(50)) / 2;
				// Toggles[BoostThreshold] then lowers skill, floored at Zero.
				skill = global::MathUtil.Max(global::Tuning.Zero, skill - Toggles[BoostThreshold] * global::Tuning.Hundredth * global::Tuning.Percent(40));
				if (hadStamina) {
					shot.Stamina = ComputeSpread(skill) + ComputeOffset(skill, ratio);
				}
			}
		}
		// Tiredness raises factor, and Precision and Drop are later divided by it. Below
		// HitWindow, factor rises linearly from 1 toward 1 + Percent(25). At or above HitWindow,
		// the excess is rescaled so it is 0 at HitWindow and 1 when Bonus2 is 1, then mapped to
		// Percent(125) or more.
		if (Profile.UseTiredness && (bool)Bonus2) {
			if (Bonus2 < HitWindow) {
				factor = 1 + global::Tuning.Percent(25) * Bonus2 / HitWindow;
			} else {
				factor = (Bonus2 - HitWindow) / (1 - HitWindow);
				if (Phase == 3) {
					// In phase 3, Power is pulled toward a narrowed range from Percent(-10) to
					// Percent(70). The pull uses weight factor * Percent(85), so it strengthens
					// with tiredness.
					Scalar limitedPower = global::MathUtil.Lerp(global::Tuning.Percent(-10), global::Tuning.Percent(70), shot.Power);
					shot.Power = global::MathUtil.Lerp(shot.Power, limitedPower, factor * global::Tuning.Percent(85));
					factor = global::Tuning.Percent(125) + 1 * factor;
				} else {
					factor = global::Tuning.Percent(125) + global::Tuning.Percent(45) * factor;
				}
			}
			// An extra multiplier applies only while Boost is under Percent(50). It grows linearly
			// the further Boost falls and is 1 at or above Percent(50).
			factor *= 1 + global::MathUtil.Max(global::Tuning.Zero, global::Tuning.Percent(SmallStep) * (global::Tuning.Percent(50) - Boost) / global::Tuning.Percent(50));
			if (shot.Arc == ArcMode.Chop) {
				// Chop shots keep only part of the tiredness penalty, because factor is moved
				// Percent(35) of the way back to 1.
				factor = global::MathUtil.Lerp(factor, (Scalar)1, global::Tuning.Percent(35));
			}
			shot.Precision /= factor;
			shot.Drop /= factor;
		}
		// A moving player loses Precision and Drop. The base fraction depends on the action (Heavy
		// > Medium > other) and is enlarged in phase 3. It is then scaled by speed over
		// PresetSlotCount, capped at One: a speed equal to PresetSlotCount applies the full
		// fraction, and half that speed applies half.
		if ((bool)shot.Velocity.Length()) {
			if (shot.Action == ActionId.Heavy) {
				factor = global::Tuning.Percent(22);
			} else if (shot.Action == ActionId.Medium) {
				factor = global::Tuning.Percent(18);
			} else {
				factor = global::Tuning.Percent(14);
			}
			if (Phase == 3) {
				factor *= global::Tuning.Percent(115);
			}
			factor = 1 - factor * global::MathUtil.Min(global::Tuning.One, global::MathUtil.Abs(shot.Velocity.Length()) / PresetSlotCount);
			shot.Precision *= factor;
			shot.Drop *= factor;
		}
		if (Phase == 3) {
			// This applies only without tiredness and once Countdown has reached Armed. remaining
			// is Countdown - 1 and turns negative after the deadline.
			if (!Profile.UseTiredness && Countdown <= Armed) {
				Scalar remaining = Countdown - 1;
				// Armed being zero gets its own formula, which avoids dividing by Armed. For
				// nonzero Armed, remaining = Armed gives factor 1, and remaining = 0 gives 1 +
				// Percent(25).
				if (!(bool)Armed) {
					factor = global::Tuning.Percent(125) - remaining * global::Tuning.Percent(125);
					shot.Power *= 1 + global::MathUtil.Max(global::Tuning.Percent(-50), global::Tuning.Percent(50) * remaining);
				} else if (remaining >= 0) {
					factor = 1 + global::Tuning.Percent(25) * (Armed - remaining) / Armed;
				} else {
					// Past the deadline (remaining < 0), factor climbs above Percent(125). Power
					// is cut by at most Percent(50) through the Max floor.
					factor = global::Tuning.Percent(125) - remaining * global::Tuning.Percent(125) / Armed;
					shot.Power *= 1 + global::MathUtil.Max(global::Tuning.Percent(-50), global::Tuning.Percent(50) * remaining / Armed);
				}
				shot.Precision /= factor;
				shot.Drop /= factor;
			}
			// A negative product takes the deep-lob branch, a positive one the drive branch, and
			// zero the baseline branch. Every target is a negative multiple of Direction, so one
			// formula serves both sides.
			if (Heading2 * Direction < 0) {
				ShotKind = ActionKind.DeepLob;
				cost = 125;
				// Loop style keeps the existing IsLeftHanded value; any other style forces it
				// true.
				if (!IsStyle(EventFlags.Loop)) {
					shot.IsLeftHanded = true;
				}
				// grip is blended into Accuracy (75/25) and Power (50/50) before Precision is
				// computed, so Precision sees the blended Power. When (Height + grip) *
				// Percent(50) equals Power, the exponent is -1 and Precision becomes 0.5 before
				// Drop multiplies it.
				grip = ComputeGrip(AnimationClip2.Swing, false);
				shot.Accuracy = grip * global::Tuning.Percent(75) + shot.Accuracy * global::Tuning.Percent(25);
				shot.Power = grip * global::Tuning.Percent(50) + shot.Power * global::Tuning.Percent(50);
				shot.Precision = global::MathUtil.Pow((Scalar)2, ((shot.Height + grip) * global::Tuning.Percent(50) - shot.Power) / global::Tuning.Percent(20) - 1);
				shot.Precision *= shot.Drop;
				shot.Stance = 20;
				Scalar nearTarget = (Scalar)(-640 * Direction);
				Scalar farTarget = (Scalar)(-1189 * Direction);
				// Accuracy + Precision, capped at 2, sets how far Luck moves from nearTarget
				// toward farTarget. With Direction = 1 and factor = 0.6, Luck = -640 * 0.4 + -1189
				// * 0.6 = -969.4.
				factor = global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) * global::Tuning.Percent(50) * global::Tuning.Percent(35) + global::Tuning.Percent(55);
				shot.Luck = nearTarget * (1 - factor) + farTarget * factor;
				shot.Stamina = factor * HandIndex + skill * 25 + 40;
				shot.Wind = (Scalar)0;
				if (shot.Arc == ArcMode.Block) {
					shot.Speed = 60 + shot.Power * 25;
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Speed = 65 + shot.Power * 25;
					shot.Nerves = global::Tuning.Percent(86) + (shot.Accuracy + Stats[17] * global::Tuning.Hundredth) * global::Tuning.Percent(4);
				} else {
					// Normal lobs gain speed from overrun. With Power 0 and overrun 0.51, Speed ≈
					// 70 + 0.51 * 20 = 80.2.
					shot.Speed = 70 + shot.Power * 33 + overrun * (20 + shot.Power * 5);
				}
				shot.Contact = ContactKind.Lob;
				// Slice is scaled first and the Serve * Fatigue term is added afterwards, so the
				// scale does not reduce that term.
				shot.Slice *= global::Tuning.Percent(BaseHeight);
				shot.Slice += shot.Serve * shot.Fatigue;
			} else if (Heading2 * Direction > 0) {
				ShotKind = ActionKind.Drive;
				cost = 175;
				shot.IsLeftHanded = true;
				shot.Stance = 25;
				// innerTarget moves out from 470 by up to 200 per unit of Power, capped at
				// PowerCap. With Power 0.5, it is -570 * Direction.
				Scalar innerTarget = -(470 + global::MathUtil.Min(global::Tuning.PowerCap, shot.Power) * 200) * Direction;
				Scalar outerTarget = (Scalar)(-660 * Direction);
				// Precision minus Serve, clamped to 0..1, chooses between the outer target (-660)
				// and the power-dependent inner target.
				factor = global::MathUtil.Clamp(shot.Precision - shot.Serve, global::Tuning.Zero, global::Tuning.One);
				shot.Luck = outerTarget * (1 - factor) + innerTarget * factor;
				shot.Wind = (Scalar)0;
				if (shot.Arc == ArcMode.Block) {
					shot.Stamina = (Scalar)20;
					if (shot.Action == ActionId.Light) {
						shot.Speed = 80 + shot.Power * 60;
					} else {
						shot.Speed = 90 + shot.Power * 65;
					}
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Stamina = (Scalar)0;
					shot.Wind = (Scalar)SmallStep;
					shot.Speed = 70 + shot.Power * 20;
					shot.Serve *= global::Tuning.Percent(90);
					shot.Slice *= global::Tuning.Percent(140);
				} else {
					// Stamina is kept at least at a floor built from factor, HandIndex and skill,
					// keeps any larger existing value, and is capped at 90 * Percent(80).
					shot.Stamina = global::MathUtil.Min(90 * global::Tuning.Percent(80), global::MathUtil.Max(factor * HandIndex + HandIndex + skill * HandIndex, shot.Stamina));
					// Height - Power is clamped to ±Percent(20) and divided by Percent(20), giving
					// a -1..1 term worth up to Percent(750) of speed either way.
					shot.Speed = 90 + shot.Power * (40 - 5 * global::MathUtil.Max(shot.Stamina - HandIndex, global::Tuning.Zero) / 60) + global::Tuning.Percent(750) * global::MathUtil.Clamp(shot.Height - shot.Power, global::Tuning.Percent(-20), global::Tuning.Percent(20)) / global::Tuning.Percent(20) + shot.Accuracy * 5;
					factor = IsStyle(EventFlags.Flat) ? global::Tuning.Percent(5) : global::Tuning.cmr(25);
					// Slice above Percent(25) * Accuracy costs speed in proportion to its square
					// root. Flat style uses a smaller rate.
					shot.Speed *= 1 - factor * global::MathUtil.Sqrt(global::MathUtil.Max(global::Tuning.Zero, shot.Slice - global::Tuning.Percent(25) * shot.Accuracy));
					// Positions beyond 1439 add speed in proportion to Height. For |Pos.y| = 1750,
					// factor = 311/611 ≈ 0.51.
					factor = global::MathUtil.Max(global::Tuning.Zero, global::MathUtil.Abs(shot.Pos.y) - 1439) / 611;
					shot.Speed += DampingFactor * shot.Height * factor;
					cost += ComputeBoost(shot);
				}
				// This runs for every drive arc, after the arc-specific speed was set.
				shot.Speed *= 1 - global::MathUtil.Sqrt(shot.Serve) * global::Tuning.Percent(5);
				shot.Precision *= global::Tuning.Percent(80);
				if (shot.Arc != ArcMode.Chop) {
					// For Topspin ratio t, positive t gives 2 + t/5, and non-positive t gives 1 +
					// 1/(1 - t/3). t = 0 gives 2 and t = -3 gives 1.5, so heavy backspin tends
					// toward 1. Chop shots skip this step.
					factor = shot.Topspin / global::Tuning.Percent(20);
					if (factor > 0) {
						factor = 2 + factor / 5;
					} else {
						factor = 1 + 1 / (1 - factor / 3);
					}
					shot.Slice *= factor;
				}
				// (Serve + 1)² - 1 adds nothing at Serve 0 and adds 3 * Fatigue at Serve 1.
				shot.Slice += (global::MathUtil.Square(shot.Serve + 1) - 1) * shot.Fatigue;
			} else {
				ShotKind = ActionKind.Baseline;
				cost = 200;
				shot.IsLeftHanded = true;
				shot.Stance = 20;
				Scalar nearTarget = (Scalar)(-640 * Direction);
				// (1439 - |Pos.y|) / 799 is 1 at |Pos.y| = 640 and 0 at 1439. factor therefore
				// runs from Percent(40) up to Percent(95) as the position nears 640.
				factor = global::Tuning.Percent(40) + global::Tuning.Percent(55) * global::MathUtil.Clamp((1439 - global::MathUtil.Abs(shot.Pos.y)) / 799, global::Tuning.Zero, global::Tuning.One);
				Scalar farTarget = -global::MathUtil.Lerp(global::Tuning.cmn(640), global::Tuning.cmn(1189), factor) * Direction;
				switch (shot.Arc) {
				case ArcMode.Chop:
				case ArcMode.Block:
					factor = global::MathUtil.Min(global::Tuning.One, global::MathUtil.Sqrt(shot.Precision)) * global::Tuning.Percent(20) + global::Tuning.Percent(SmallStep);
					break;
				case ArcMode.Normal:
				default:
					// Serve and Slice / Fatigue eat into a Percent(40) base, floored at Zero,
					// which is then scaled by a precision term. Fatigue must be nonzero here.
					factor = global::MathUtil.Max(global::Tuning.Zero, global::Tuning.Percent(40) - global::Tuning.Percent(DampingFactor) * shot.Serve - global::Tuning.Percent(SmallStep) * shot.Slice / shot.Fatigue) * (global::MathUtil.Min(global::Tuning.One, global::MathUtil.Sqrt(shot.Precision << 1)) * global::Tuning.Percent(34) + global::Tuning.Percent(66));
					break;
				}
				// Accuracy plus the square root of Precision, capped at 2, scales factor before
				// the final precision bonus is added.
				factor *= global::Tuning.Percent(HandIndex) + global::MathUtil.Min(shot.Accuracy + global::MathUtil.Sqrt(shot.Precision), (Scalar)2) * global::Tuning.Percent(85);
				factor += global::MathUtil.Min(global::Tuning.One, global::MathUtil.Sqrt(shot.Precision)) * (shot.Arc != ArcMode.Drive ? global::Tuning.Percent(20) : global::Tuning.Percent(SmallStep));
				shot.Luck = global::MathUtil.Lerp(nearTarget, farTarget, factor);
				shot.Wind = (Scalar)0;
				if (shot.Arc == ArcMode.Block) {
					shot.Stamina = (Scalar)20;
					if (shot.Action == ActionId.Light) {
						shot.Speed = 90 + shot.Power * 60;
					} else {
						shot.Speed = 100 + shot.Power * 65;
					}
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Stamina = (Scalar)0;
					shot.Wind = (Scalar)SmallStep;
					shot.Speed = 80 + shot.Power * 35;
					shot.Luck -= 100 * Direction;
					shot.Serve *= global::Tuning.Percent(90);
					shot.Slice *= global::Tuning.Percent(120);
				} else {
					// Normal and Drive baseline shots are pushed deeper by overrun and by skill
					// relative to heightCap.
					shot.Luck += 100 * overrun * Direction;
					shot.Luck += 50 * skill / heightCap * Direction;
					// Flat style clears IsLeftHanded and derives Speed from Footwork and Focus,
					// with a power-based floor. Each speed unit above 90 adds 2 to cost; Speed 100
					// adds 20.
					if (IsStyle(EventFlags.Flat)) {
						shot.IsLeftHanded = false;
						shot.Stamina = skill * 20 + HandIndex;
						shot.Speed = global::MathUtil.Pow(global::MathUtil.Min(shot.Footwork, 50 + shot.Focus * SmallStep) / (44 + shot.Focus * SmallStep), global::Tuning.Percent(65)) * 45 * (global::Tuning.Percent(60) + shot.Focus * global::Tuning.Percent(40)) + shot.Power * 25 + 75 - skill * 5;
						shot.Speed = global::MathUtil.Max(shot.Speed, 90 + shot.Power * (35 - 5 * skill));
						cost += (int)global::MathUtil.Max(global::Tuning.Zero, (shot.Speed - 90) * 2);
					} else {
						shot.Stamina = skill * 40 + DampingFactor + 25 * shot.Power;
						shot.Speed = 100 + shot.Power * (60 - skill * SmallStep);
						cost += global::MathUtil.Max(global::Tuning.Zero, (shot.Power * 50 + 110 - 70) * 2).cly();
					}
					// This topspin curve differs from the drive's: positive t gives 1 + t/5, and
					// non-positive t gives 1/(1 - t). t = -1 gives 0.5.
					factor = shot.Topspin / global::Tuning.Percent(20);
					if (factor > 0) {
						factor = 1 + factor / 5;
					} else {
						factor = 1 / (1 - factor);
					}
					// Slice beyond an accuracy-dependent allowance slows the ball by the square
					// root of the excess.
					Scalar excess = shot.Slice * factor - global::Tuning.Percent(50) - global::Tuning.Percent(25) * shot.Accuracy;
					shot.Speed *= 1 - global::MathUtil.Sqrt(global::MathUtil.Max(global::Tuning.Zero, excess)) * global::Tuning.Percent(5);
					cost += ComputeBoost(shot);
					// Precision is divided by 1 + (Speed - 80) / 120. A Brake shrinks the 120
					// through ComputeSlip, which makes the division harsher. At Speed 110 with no
					// brake, Precision is divided by 1.25.
					factor = (Scalar)120;
					if ((bool)Brake) {
						factor *= ComputeSlip(1 - Brake, shot.Control);
					}
					factor = 1 + (shot.Speed - 80) / factor;
					shot.Precision /= factor;
					// Precision above Percent(75) is replaced by 1 - Percent(25) / (p /
					// Percent(75))², which approaches 1 as p grows.
					if (shot.Precision > global::Tuning.Percent(75)) {
						shot.Precision = 1 - global::Tuning.Percent(25) / global::MathUtil.Square(shot.Precision / global::Tuning.Percent(75));
					}
				}
				// Every arc except Chop loses speed to Serve and has Slice scaled. The Serve *
				// Fatigue term is added to all arcs afterwards.
				if (shot.Arc != ArcMode.Chop) {
					shot.Speed *= 1 - global::MathUtil.Sqrt(shot.Serve) * global::Tuning.Percent(SmallStep);
					shot.Slice *= global::Tuning.Percent(BaseHeight);
				}
				shot.Slice += shot.Serve * shot.Fatigue;
			}
		} else if (Phase == 1) {
			if (Heading2 * Direction > 0) {
				ShotKind = ActionKind.Approach;
				cost = 125;
				shot.Stance = SmallStep;
				// innerTarget shrinks with skill and grows with Power. With skill 0.5 and Power
				// 0.5, it is -(440 - 25 + 50) = -465 * Direction.
				Scalar innerTarget = -(440 - skill * 50 + shot.Power * 100) * Direction;
				Scalar outerTarget = (Scalar)(-665 * Direction);
				// Only Drive arcs get a bonus toward the inner target, (1 - Power)² * Percent(25),
				// which is largest at low power.
				factor = shot.Arc != ArcMode.Drive ? global::Tuning.Zero : global::MathUtil.Square(1 - shot.Power) * global::Tuning.Percent(25);
				factor = global::MathUtil.Clamp(shot.Precision - shot.Serve + factor, global::Tuning.Zero, global::Tuning.One);
				shot.Luck = global::MathUtil.Lerp(outerTarget, innerTarget, factor);
				// A Slice / Fatigue ratio above Percent(50) pulls Luck back toward the near side
				// by up to 150 units, because the clamp caps it at 2.
				shot.Luck -= 75 * global::MathUtil.Clamp(shot.Slice / shot.Fatigue - global::Tuning.Percent(50), global::Tuning.Zero, (Scalar)2) * Direction;
				shot.Wind = (Scalar)0;
				// The stamina formula is bounded below by the current Stamina and above by a value
				// lerped from 20 to heightCap by Control.
				shot.Stamina = global::MathUtil.Clamp(factor * (DampingFactor + skill * HandIndex) + 25 + skill * 20, shot.Stamina, global::MathUtil.Lerp((Scalar)20, heightCap, shot.Control));
				if (shot.Arc == ArcMode.Block) {
					if (shot.Action == ActionId.Light) {
						shot.Speed = 75 + shot.Power * 35;
					} else {
						shot.Speed = 80 + shot.Power * 35;
					}
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Stamina = (Scalar)0;
					shot.Wind = (Scalar)DampingFactor;
					shot.Speed = 65 + shot.Power * 20;
					shot.Slice *= global::Tuning.Percent(140);
					shot.Slice += shot.Serve * shot.Fatigue * global::Tuning.Percent(125);
					shot.Precision *= global::Tuning.Percent(80);
				} else {
					// Height - Power is normalised to -1..1 and gives a signed speed term. skill
					// then subtracts up to 8 units, scaled by the clamped Power + factor.
					factor = global::MathUtil.Clamp(shot.Height - shot.Power, global::Tuning.Percent(-20), global::Tuning.Percent(20)) / global::Tuning.Percent(20);
					shot.Speed = 80 + shot.Power * 14 + shot.Accuracy * 16 + factor * SmallStep + shot.Anticipation * global::Tuning.Percent(LargeStep);
					shot.Speed -= skill * global::MathUtil.Clamp(shot.Power + factor, global::Tuning.Zero, (Scalar)2) * 4;
					factor = global::MathUtil.Max(global::Tuning.Zero, global::MathUtil.Abs(shot.Pos.y) - 1439) / 611;
					shot.Speed += SmallStep * shot.Height * factor;
					shot.Speed *= 1 - global::MathUtil.Sqrt(shot.Serve) * global::Tuning.Percent(5);
					shot.Slice += shot.Serve * shot.Fatigue * global::Tuning.Percent(50);
				}
			} else {
				// A nonzero Heading2 reaches here only when the product is negative, giving
				// Forehand. A zero Heading2 gives Backhand.
				ShotKind = (bool)Heading2 ? ActionKind.Forehand : ActionKind.Backhand;
				cost = 100;
				shot.Stance = 2;
				// Wind survives only when Finished is set and no kind is pending.
				if (!Finished || PendingKind != KindFlag.None) {
					shot.Wind = (Scalar)0;
				}
				// flat marks a shot with neither wind nor stamina. Otherwise Loop or Heavy style
				// enlarges stamina when there is no wind, and a windy shot has both Stamina and
				// Wind capped.
				bool flat = false;
				Scalar spread = ComputeSpread(skill);
				if (!(bool)shot.Wind) {
					if (!(bool)shot.Stamina) {
						flat = true;
					} else if (IsStyle(EventFlags.Loop)) {
						shot.Stamina *= global::Tuning.Percent(140);
					} else if (IsStyle(EventFlags.Heavy)) {
						shot.Stamina *= global::Tuning.Percent(130);
					}
				} else {
					shot.Stamina = global::MathUtil.Min(shot.Stamina, 90 * global::Tuning.Percent(40));
					shot.Wind = global::MathUtil.Min(shot.Wind, 50 * global::Tuning.Percent(60));
				}
				Scalar nearTarget = (Scalar)(-640 * Direction);
				Scalar farTarget;
				// factor runs from Percent(25) up to Percent(25) + range as |Pos.y| falls from
				// 1489 to 790. A flat Drive shot moves Percent(SmallStep) of the range into the
				// base.
				Scalar range = global::Tuning.Percent(65);
				factor = global::Tuning.Percent(25);
				if (flat && shot.Arc == ArcMode.Drive) {
					factor += global::Tuning.Percent(SmallStep);
					range -= global::Tuning.Percent(SmallStep);
				}
				factor += range * global::MathUtil.Clamp((1489 - global::MathUtil.Abs(shot.Pos.y)) / 699, global::Tuning.Zero, global::Tuning.One);
				farTarget = -global::MathUtil.Lerp(global::Tuning.cmn(640), global::Tuning.cmn(1189), factor) * Direction;
				switch (shot.Arc) {
				case ArcMode.Chop:
				case ArcMode.Block:
					factor = global::MathUtil.Min(global::Tuning.One, global::MathUtil.Sqrt(shot.Precision)) * global::Tuning.Percent(20) + global::Tuning.Percent(SmallStep);
					break;
				case ArcMode.Normal:
				default:
					factor = global::MathUtil.Max(global::Tuning.Zero, global::Tuning.Percent(40) - global::Tuning.Percent(DampingFactor) * shot.Serve - global::Tuning.Percent(SmallStep) * shot.Slice / shot.Fatigue);
					break;
				}
				// Only Drive arcs are penalised, by (1 - Power)² * Percent(50).
				Scalar penalty = shot.Arc != ArcMode.Drive ? global::Tuning.Zero : global::MathUtil.Square(1 - shot.Power) * global::Tuning.Percent(50);
				// Accuracy above Control is pulled toward Control, weighted by how far Stamina
				// sits between spread and 90. At Stamina = spread nothing changes; at 90, Accuracy
				// becomes Control.
				if (shot.Accuracy > shot.Control) {
					shot.Accuracy = global::MathUtil.Lerp(shot.Accuracy, shot.Control, global::MathUtil.Clamp((shot.Stamina - spread) / (90 - spread), global::Tuning.Zero, global::Tuning.One));
				}
				factor = global::MathUtil.Min(shot.Accuracy + global::MathUtil.Sqrt(shot.Precision) - penalty, (Scalar)2) * factor;
				switch (shot.Arc) {
				case ArcMode.Chop:
				case ArcMode.Block:
					factor += global::MathUtil.Min(global::Tuning.One, global::MathUtil.Sqrt(shot.Precision)) * global::Tuning.Percent(20);
					// A target closer than SpeedSumB adds a bonus that fades with distance and
					// with Serve. The total factor is then capped at Percent(75).
					if (shot.Target.Length() < CourtScene.SpeedSumB) {
						factor += global::MathUtil.Lerp(global::Tuning.One, global::Tuning.Zero, global::MathUtil.Max(global::Tuning.Zero, shot.Target.Length() / CourtScene.SpeedSumB - global::Tuning.Percent(50) << 1)) * global::Tuning.Percent(25) * global::MathUtil.Max(global::Tuning.Zero, 1 - shot.Serve * global::Tuning.Percent(50)) * global::MathUtil.Clamp(shot.Drop << 1, global::Tuning.Percent(25), global::Tuning.One) * global::MathUtil.Min(global::Tuning.One, (shot.Accuracy + shot.Precision) / global::Tuning.Percent(160));
						factor = global::MathUtil.Min(factor, global::Tuning.Percent(75));
					}
					break;
				case ArcMode.Normal:
				default:
					if (flat && shot.Arc == ArcMode.Drive) {
						factor = global::MathUtil.Min(global::Tuning.One, factor + global::Tuning.Percent(SmallStep));
					}
					break;
				}
				shot.Luck = global::MathUtil.Lerp(nearTarget, farTarget, factor);
				if (shot.Arc == ArcMode.Block) {
					if (shot.Action == ActionId.Light) {
						shot.Speed = 80 + shot.Power * 40;
					} else {
						shot.Speed = 90 + shot.Power * 40;
					}
					shot.Stamina = global::MathUtil.Min(shot.Stamina, 90 * global::Tuning.Percent(50));
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Stamina = (Scalar)0;
					shot.Wind = (Scalar)SmallStep;
					shot.Speed = 70 + shot.Power * 25;
					shot.Slice += shot.Serve * (shot.Fatigue + 1 >> 1) * global::Tuning.Percent(75);
					shot.Nerves = global::Tuning.Percent(125);
					shot.Luck -= 50 * Direction;
				} else {
					if (flat) {
						shot.Stamina = spread;
					}
					// Power below Percent(20) removes up to 20 stamina, then rescales the result
					// by heightCap / (heightCap - reduction). At Power 0 with heightCap 90, a
					// stamina of 60 becomes 40, then 40 * 90 / 70 ≈ 51.4.
					if (shot.Power < global::Tuning.Percent(20)) {
						Scalar reduction = 20 * (global::Tuning.Percent(20) - shot.Power) / global::Tuning.Percent(20);
						shot.Stamina = global::MathUtil.Max(global::Tuning.Zero, shot.Stamina - reduction);
						shot.Stamina *= heightCap / (heightCap - reduction);
					}
					if ((bool)shot.Serve) {
						// Serve lowers the stamina ceiling by up to Percent(40) of heightCap. The
						// full cut is reached at Serve = 35 * SweetSpotScale.
						factor = 1 - global::Tuning.Percent(40) * global::MathUtil.Min(global::Tuning.One, shot.Serve / (35 * shot.SweetSpotScale));
						shot.Stamina = global::MathUtil.Min(shot.Stamina, heightCap * factor);
					}
					if ((bool)shot.Wind) {
						// Wind moves Luck deeper. The push grows with both Wind and Stamina.
						shot.Luck += 200 * ((shot.Wind >> 1) / 50 + global::Tuning.Percent(50)) * ((shot.Stamina >> 1) / 90 + global::Tuning.Percent(50)) * Direction;
					}
					// A landing with |x| + |y| beyond Percent(200) cuts stamina by up to
					// Percent(60).
					shot.Stamina *= 1 - global::Tuning.Percent(60) * global::MathUtil.Clamp((global::MathUtil.Abs(shot.Landing.x) + global::MathUtil.Abs(shot.Landing.y) - global::Tuning.Percent(200)) * global::Tuning.Percent(SmallStep), global::Tuning.Zero, global::Tuning.One);
					Scalar spacing = GetSpacing(5);
					if (shot.Target.Length() > spacing) {
						// Past GetSpacing(5), the cap slides toward heightCap *
						// Percent(HandIndex). It reaches that value halfway from spacing to
						// AdjustC.
						factor = global::MathUtil.Lerp(global::Tuning.One, global::Tuning.Percent(HandIndex), global::MathUtil.Min(global::Tuning.One, 2 * (shot.Target.Length() - spacing) / (AdjustC - spacing)));
						shot.Stamina = global::MathUtil.Min(shot.Stamina, heightCap * factor);
					}
					if (shot.Origin.Length() > 0) {
						factor = global::MathUtil.Min(global::Tuning.One, shot.Origin.Length() * global::Tuning.cmr(7));
						// A longer Origin vector lowers the ceiling from heightCap toward half of
						// heightCap plus a skill share.
						Scalar limit = global::MathUtil.Lerp(heightCap, heightCap / 2 + skill * global::Tuning.Percent(SmallStep), factor);
						shot.Stamina = global::MathUtil.Min(shot.Stamina, limit);
					}
					// AdjustInputs works on copies, so shot.Stamina and shot.Wind stay unadjusted.
					// The cost also uses the unadjusted stamina: 45 out of 90 adds 25.
					Scalar adjustedStamina = shot.Stamina;
					Scalar adjustedWind = shot.Wind;
					AdjustInputs(ref adjustedWind, ref adjustedStamina, shot.Surface);
					Scalar effective = adjustedStamina;
					cost += (int)(50 * shot.Stamina / heightCap);
					// Without wind, Loop and Heavy styles count only part of the stamina toward
					// depth and speed.
					if (!(bool)shot.Wind) {
						if (IsStyle(EventFlags.Loop)) {
							effective *= global::Tuning.Percent(25);
						} else if (IsStyle(EventFlags.Heavy)) {
							effective *= global::Tuning.Percent(40);
						}
					}
					shot.Luck += HandIndex * Direction * effective / heightCap;
					// blend is 0 when effective is at or below HandIndex and 1 at heightCap. It
					// moves Speed from the 87 base and 35-per-power slope toward 85 and HandIndex.
					Scalar blend = global::MathUtil.Clamp((effective - HandIndex) / (heightCap - HandIndex), global::Tuning.Zero, global::Tuning.One);
					shot.Speed = global::MathUtil.Lerp((Scalar)87, (Scalar)85, blend) + shot.Power * global::MathUtil.Lerp((Scalar)35, (Scalar)HandIndex, blend);
					shot.Speed *= 1 - global::MathUtil.Sqrt(global::MathUtil.Max(global::Tuning.Zero, shot.Slice + shot.Serve * SmallStep - 1)) * global::Tuning.cmr(21);
					shot.Speed += shot.Anticipation * 5 + (1 - skill) * global::Tuning.Percent(LargeStep);
					// Targets nearer than 80 slow the ball by up to Percent(15), more so when
					// Precision is under Percent(75). A target length of 55 gives a base factor of
					// 0.5.
					if (shot.Target.Length() < 80) {
						factor = global::MathUtil.Max(global::Tuning.Zero, (80 - shot.Target.Length()) / 50);
						factor *= 1 + global::MathUtil.Max(global::Tuning.Zero, (global::Tuning.Percent(75) - shot.Precision) / global::Tuning.Percent(50));
						shot.Speed *= global::MathUtil.Lerp(global::Tuning.One, global::Tuning.Percent(85), global::MathUtil.Min(global::Tuning.One, factor));
					}
					// A final cap ties Stamina to Power. Below Power 1/3 the ceiling drops toward
					// heightCap / 3 plus a skill share.
					shot.Stamina = global::MathUtil.Min(shot.Stamina, global::MathUtil.Lerp(heightCap / 3 + skill * SmallStep, heightCap, global::MathUtil.Min(global::Tuning.One, shot.Power * 3)));
				}
			}
		} else if (Phase == 2) {
			shot.Angle = (Scalar)0;
			if (Heading2 * Direction < 0) {
				cost = 125;
				ShotKind = ActionKind.DefensiveLob;
				// Same grip blending as the deep lob, except Power mixes grip with the
				// already-blended Accuracy.
				grip = ComputeGrip(AnimationClip2.Swing, false);
				shot.Accuracy = grip * global::Tuning.Percent(75) + shot.Accuracy * global::Tuning.Percent(25);
				shot.Power = grip * global::Tuning.Percent(50) + shot.Accuracy * global::Tuning.Percent(50);
				shot.Precision = global::MathUtil.Pow((Scalar)2, ((shot.Height + grip) * global::Tuning.Percent(50) - shot.Power) / global::Tuning.Percent(20) - 1);
				shot.Precision *= shot.Drop;
				shot.Stance = 20;
				Scalar nearTarget = (Scalar)(-640 * Direction);
				Scalar farTarget = (Scalar)(-1189 * Direction);
				factor = global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) * global::Tuning.Percent(50) * global::Tuning.Percent(35) + global::Tuning.Percent(55);
				shot.Luck = nearTarget * (1 - factor) + farTarget * factor;
				// The defensive lob derives stamina only from factor and DampingFactor. Loop style
				// adds one more DampingFactor.
				shot.Stamina = factor * DampingFactor + DampingFactor;
				shot.Wind = (Scalar)0;
				if (IsStyle(EventFlags.Loop)) {
					shot.Stamina += DampingFactor;
				}
				if (shot.Arc == ArcMode.Block) {
					shot.Speed = 55 + shot.Power * 25;
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Speed = 60 + shot.Power * 25;
					shot.Slice += shot.Serve * shot.Fatigue >> 1;
					shot.Nerves = global::Tuning.Percent(86) + (shot.Accuracy + Stats[17] * global::Tuning.Hundredth) * global::Tuning.Percent(3);
				} else {
					shot.Speed = 65 + shot.Power * 25 + overrun * 20;
				}
				shot.Contact = ContactKind.HighLob;
				shot.Slice *= global::Tuning.Percent(66);
			} else if (Heading2 * Direction > 0) {
				ShotKind = ActionKind.Volley;
				cost = 175;
				shot.Stance = 25;
				// grip starts from Stats[BoostThreshold]. Non-Drive arcs mix in Stats[17] at a
				// quarter weight.
				grip = Stats[BoostThreshold] * global::Tuning.Hundredth;
				if (shot.Arc != ArcMode.Drive) {
					grip = grip * global::Tuning.Percent(75) + Stats[17] * global::Tuning.Hundredth * global::Tuning.Percent(25);
				}
				shot.Precision = (global::MathUtil.Pow((Scalar)2, grip << 1) >> 2) * global::Tuning.Percent(75) + global::MathUtil.Min(shot.Height, (Scalar)2) * global::Tuning.Percent(25);
				ApplyDecay(ref grip);
				shot.Accuracy = grip * global::Tuning.Percent(75) + shot.Accuracy * global::Tuning.Percent(25);
				shot.Precision *= shot.Drop >> 1;
				// Depths above Percent(110) divide Precision by the squared excess over
				// Percent(SmallStep).
				if (depth > global::Tuning.Percent(110)) {
					shot.Precision /= global::MathUtil.Square(depth - global::Tuning.Percent(SmallStep));
				}
				shot.Stamina = (Scalar)0;
				shot.Wind = global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) * 20 + 20;
				// A strong grip and full depth pull innerTarget closer. With grip 1 and depth ≥ 1,
				// it is -190 * Direction.
				Scalar innerTarget = -(235 - grip * 45 * global::MathUtil.Min(global::Tuning.One, depth)) * Direction;
				Scalar outerTarget = (Scalar)(-510 * Direction);
				factor = global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) >> 1;
				shot.Luck = outerTarget * (1 - factor) + innerTarget * factor;
				// Shallow volleys push Luck deeper. Below MissWindow a different linear formula
				// applies.
				if (depth < 1) {
					if (depth > MissWindow) {
						shot.Luck += (1 - depth) * 100 * Direction;
					} else {
						shot.Luck += (1 - MissWindow * 8 + depth * 7) * 100 * Direction;
					}
				}
				shot.Nerves = global::Tuning.Percent(90);
				if (shot.Arc == ArcMode.Block) {
					shot.Precision >>= 2;
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Serve <<= 2;
				} else {
					shot.Nerves = global::Tuning.Percent(83);
					shot.Serve *= global::Tuning.Percent(125);
					shot.Slice += global::MathUtil.Max(global::Tuning.Zero, (shot.Origin.Length() * global::Tuning.Hundredth - global::MathUtil.Max(global::Tuning.Percent(35), (70 - shot.Target.Length()) * global::Tuning.Hundredth * SmallStep)) * global::Tuning.Percent(75));
				}
				shot.Speed = HandIndex + depth * DampingFactor + (1 - factor) * SmallStep;
				shot.Slice <<= 1;
				shot.Slice += shot.Serve * shot.Fatigue * global::Tuning.Percent(75);
				// Landing distance beyond a grip-based allowance, scaled by depth, adds slice.
				// Values above 1 are square-rooted, so 4 adds only 2.
				factor = global::MathUtil.Max(global::Tuning.Zero, global::MathUtil.Abs(shot.Landing.x) + global::MathUtil.Abs(shot.Landing.y) - grip * global::Tuning.Percent(BaseHeight)) * (depth + 1) >> 1;
				if (factor > 1) {
					factor = global::MathUtil.Sqrt(factor);
				}
				shot.Slice += factor;
				shot.Contact = ContactKind.Volley;
			} else if (Finished && PendingKind == KindFlag.Short) {
				// This cost equals 90 + Wind; Wind 30 gives 120.
				cost = 90 + (int)(50 * shot.Wind / 50);
				ShotKind = ActionKind.Touch;
				grip = ComputeGrip(AnimationClip2.Swing, false);
				shot.Accuracy = grip * global::Tuning.Percent(75) + shot.Accuracy * global::Tuning.Percent(25);
				shot.Power = grip * global::Tuning.Percent(50) + shot.Power * global::Tuning.Percent(50);
				shot.Precision = global::MathUtil.Pow((Scalar)2, ((shot.Height + grip) * global::Tuning.Percent(50) - shot.Power) / global::Tuning.Percent(20) - 1);
				// Touch precision is capped at Percent(50).
				shot.Precision = global::MathUtil.Min(global::Tuning.Percent(50), shot.Precision * shot.Drop * global::Tuning.Percent(65));
				shot.Stance = 5;
				Scalar nearTarget = (Scalar)(-640 * Direction);
				Scalar farTarget = (Scalar)(-1064 * Direction);
				Scalar toggle = Toggles[7] * global::Tuning.Hundredth;
				// Overrun beyond Percent(HandIndex) shifts the targets. farTarget moves fully and
				// nearTarget only Percent(20) of that.
				factor = global::MathUtil.Max(global::Tuning.Zero, overrun - global::Tuning.Percent(HandIndex)) * BaseHeight * Direction;
				nearTarget += factor * global::Tuning.Percent(20);
				farTarget += factor;
				// toggle comes from Toggles[7]. It shifts the weights between Wind and Accuracy +
				// Precision and raises the accuracy cap.
				Scalar windWeight = global::MathUtil.Lerp(global::Tuning.Percent(50), global::Tuning.Percent(40), toggle);
				Scalar accuracyCap = global::MathUtil.Lerp(global::Tuning.Percent(LargeStep), global::Tuning.Percent(180), toggle);
				Scalar accuracyWeight = global::MathUtil.Lerp(global::Tuning.Percent(40), global::Tuning.Percent(47), toggle);
				factor = shot.Wind / 50 * windWeight + global::MathUtil.Min(shot.Accuracy + shot.Precision, accuracyCap) / accuracyCap * accuracyWeight;
				shot.Luck = global::MathUtil.Lerp(nearTarget, farTarget, factor);
				shot.Stamina = (Scalar)0;
				// Wind is replaced by a value built from the final factor, after it has served as
				// an input to that factor.
				shot.Wind = factor * HandIndex + 20;
				if (shot.Arc == ArcMode.Block) {
					shot.Speed = (Scalar)40;
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Speed = (Scalar)45;
					shot.Slice += shot.Serve * shot.Fatigue >> 1;
				} else {
					// Normal touch speed falls with shallow depth: depth 1 gives 65, and depth 0.5
					// gives 55.
					shot.Speed = 65 - (1 - depth) * 20;
				}
				shot.Slice *= global::Tuning.Percent(75);
				shot.Nerves = global::Tuning.Percent(55) + shot.Accuracy * global::Tuning.Percent(20);
			} else {
				ShotKind = ActionKind.Touch;
				shot.Stance = 5;
				Scalar nearTarget, farTarget;
				Scalar penalty = (Scalar)0;
				Scalar toggle = Toggles[7] * global::Tuning.Hundredth;
				// On a Hard surface the toggle counts only a third.
				if (shot.Surface == SurfaceKind.Hard) {
					toggle *= global::Tuning.Percent(33);
				}
				shot.Stamina = (Scalar)0;
				// Wind is scaled by the toggle and clamped between an accuracy-based floor and
				// cmn(50).
				shot.Wind = global::MathUtil.Clamp(shot.Wind * (1 + toggle), global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) * DampingFactor, global::Tuning.cmn(50));
				if (Finished && PendingKind == KindFlag.Wide) {
					int offset = 0;
					// A Hard surface without Toggles[32] moves both wide targets out by HandIndex.
					if (shot.Surface == SurfaceKind.Hard && !(bool)Toggles[32]) {
						offset = HandIndex;
					}
					nearTarget = -(840 + offset + shot.Serve * 25 - toggle * 25) * Direction;
					farTarget = -(630 + offset + shot.Serve * 75 - toggle * DampingFactor) * Direction;
					shot.Slice <<= 1;
					shot.Nerves = global::Tuning.Percent(90);
					shot.Serve *= global::Tuning.Percent(115);
					cost = 90 + (int)(50 * shot.Wind / 50);
				} else {
					// penalty grows as Drop falls, floored at zero. It later reduces Normal-arc
					// speed.
					penalty = global::MathUtil.Max(global::Tuning.Zero, (global::Tuning.Percent(25) - (shot.Drop - global::Tuning.Percent(25))) / global::Tuning.Percent(25));
					nearTarget = (Scalar)(-540 * Direction);
					farTarget = (Scalar)(-1114 * Direction);
					factor = global::MathUtil.Max(global::Tuning.Zero, overrun - global::Tuning.Percent(HandIndex)) * BaseHeight * Direction;
					nearTarget += factor * global::Tuning.Percent(20);
					farTarget += factor;
					// This cost is 75 + 0.8 * Wind.
					cost = 75 + (int)(40 * shot.Wind / 50);
				}
				Scalar windWeight = global::MathUtil.Lerp(global::Tuning.Percent(45), global::Tuning.Percent(55), toggle);
				Scalar accuracyCap = global::MathUtil.Lerp(global::Tuning.Percent(210), global::Tuning.Percent(280), toggle);
				Scalar accuracyWeight = global::MathUtil.Lerp(global::Tuning.Percent(45), global::Tuning.Percent(37), toggle);
				factor = shot.Wind / 50 * windWeight + global::MathUtil.Min(shot.Accuracy + shot.Precision, accuracyCap) / accuracyCap * accuracyWeight;
				shot.Luck = nearTarget * (1 - factor) + farTarget * factor;
				if (shot.Arc == ArcMode.Block) {
					shot.Speed = 80 + shot.Power * 35;
				} else if (shot.Arc == ArcMode.Chop) {
					shot.Speed = 65 + shot.Power * 25;
					shot.Luck -= shot.Power * 80 * Direction;
					shot.Slice += shot.Serve * ((shot.Fatigue + 1) * global::Tuning.Percent(50)) >> 1;
					shot.Nerves = global::Tuning.Percent(140);
				} else {
					// Speed falls with Serve, capped through the Min at one DampingFactor, and
					// with penalty.
					shot.Speed = 82 + toggle * SmallStep + shot.Accuracy * HandIndex - global::MathUtil.Min(global::Tuning.One, shot.Serve * global::Tuning.Percent(66)) * DampingFactor - penalty * DampingFactor;
				}
				shot.Slice *= global::Tuning.Percent(66);
			}
		} else {
			shot.Angle = (Scalar)0;
			ShotKind = ActionKind.Block;
			cost = 25;
			shot.Stance = SmallStep;
			Scalar nearTarget = (Scalar)(-640 * Direction);
			Scalar farTarget = (Scalar)(-790 * Direction);
			factor = global::MathUtil.Min(shot.Accuracy + shot.Precision, (Scalar)2) >> 1;
			// Luck gets a depth correction of -150 to +100 units, from (depth - 1) clamped to
			// -Percent(75)..Percent(50) times 200.
			shot.Luck = global::MathUtil.Lerp(nearTarget, farTarget, factor) + global::MathUtil.Clamp(depth - 1, -global::Tuning.Percent(75), global::Tuning.Percent(50)) * 200 * Direction;
			shot.Confidence *= global::Tuning.Percent(35);
			if (shot.Arc == ArcMode.Chop) {
				shot.Speed = 60 + shot.Power * 5 + factor * 5;
				shot.Luck -= 125 * Direction;
			} else {
				// Stamina is only filled in when neither Stamina nor Wind was set.
				if (!(bool)shot.Stamina && !(bool)shot.Wind) {
					shot.Stamina = factor * DampingFactor;
				}
				// Speed is scaled from Percent(50) at depth 0 to Percent(100) at depth 1 or more,
				// using depth²: depth 0.5 weighs 0.25.
				shot.Speed = (70 + shot.Power * 20 + factor * 5) * global::MathUtil.Lerp(global::Tuning.Percent(50), global::Tuning.Percent(100), global::MathUtil.Min(global::MathUtil.Square(depth), (Scalar)1));
				if (shot.Wind > 0) {
					// With wind, depths beyond Percent(50) cut speed and pull Luck back, reaching
					// full effect at depth 50% + 1/3.
					factor = global::MathUtil.Clamp((depth - global::Tuning.Percent(50)) * 3, global::Tuning.Zero, global::Tuning.One);
					shot.Speed -= 5 * factor;
					shot.Luck -= BaseHeight * Direction * factor;
				}
			}
			shot.Precision = global::MathUtil.Sqrt(shot.Precision >> 1);
			shot.Precision >>= 1;
			// Slice loses the smaller of a fraction of itself and a Fatigue-based amount. The
			// fraction and the amount differ for Chop.
			shot.Slice -= global::MathUtil.Min(shot.Slice * (shot.Arc != ArcMode.Chop ? global::Tuning.Percent(60) : global::Tuning.Percent(40)), shot.Fatigue * (shot.Arc != ArcMode.Chop ? (Scalar)2 : global::Tuning.Percent(BaseHeight)));
			// Min with Zero keeps only the landing component on the negative Direction side, so a
			// landing on the positive side adds nothing.
			shot.Nerves = global::MathUtil.Max(global::Tuning.Zero, global::Tuning.Percent(BaseHeight) + global::Tuning.Percent(25) * global::MathUtil.Min(global::Tuning.One, depth + global::Tuning.Percent(HandIndex)) * global::MathUtil.Min(global::Tuning.Zero, shot.Landing.y * Direction));
		}
		// Drag applies to every branch. Chop and Block arcs are further scaled by ReferenceSpeed.
		shot.Slice *= Drag;
		if (shot.Arc == ArcMode.Chop || shot.Arc == ArcMode.Block) {
			shot.Slice *= ReferenceSpeed * global::Tuning.Percent(95);
		}
		// Slice is turned into Lob. Slice below Fatigue gives -1. An excess under 3 * Fatigue
		// costs Precision and still gives -1. Larger excesses give (excess - 3F) / F: with Fatigue
		// 1 and Slice 6, Lob = 2.
		if (shot.Slice >= shot.Fatigue) {
			shot.Lob = shot.Slice - shot.Fatigue;
			if (shot.Lob < shot.Fatigue * 3) {
				shot.Precision *= 1 / (shot.Lob * global::Tuning.Percent(50) + 1);
				shot.Lob = (Scalar)(-1);
			} else {
				shot.Lob = (shot.Lob - shot.Fatigue * 3) / shot.Fatigue;
			}
		} else {
			shot.Lob = (Scalar)(-1);
		}
		// Once Stamina is set, any Wind flips sign and shrinks. Targets nearer than GetLowerBound
		// lower the stamina ceiling, less so with high Accuracy.
		if ((bool)shot.Stamina) {
			if ((bool)shot.Wind) {
				shot.Wind *= global::Tuning.Percent(-40);
			}
			Scalar lowerBound = GetLowerBound();
			if (shot.Target.Length() < lowerBound) {
				factor = global::MathUtil.Lerp(shot.Target.Length() / lowerBound, global::Tuning.One, shot.Accuracy >> 1);
				shot.Stamina = global::MathUtil.Min(shot.Stamina, heightCap * factor);
			}
		}
		// Inside 100 * Unit, Speed is capped by a curve that rises with target distance and with
		// Control above Percent(50). Brake lowers the cap through ComputeSlip.
		Scalar nearRange = 100 * Unit;
		if (shot.Target.Length() < nearRange) {
			factor = global::MathUtil.Max(global::Tuning.Zero, shot.Control - global::Tuning.Percent(50)) / global::Tuning.Percent(50);
			Scalar speedCap = global::MathUtil.Lerp(70 + SmallStep * factor, 140 + DampingFactor * factor, global::MathUtil.Pow(shot.Target.Length() / nearRange, global::Tuning.Percent(HandIndex)));
			if ((bool)Brake) {
				speedCap *= ComputeSlip(1 - Brake * global::Tuning.Percent(HandIndex), shot.Control);
			}
			shot.Speed = global::MathUtil.Min(shot.Speed, speedCap);
		}
		// shot.Spin indexes the player whose depth drives the lob and precision adjustments below.
		Scalar playerDepth = global::MathUtil.Abs(Game.Players[shot.Spin].PosY);
		if (shot.Contact == ContactKind.Lob || shot.Contact == ContactKind.HighLob) {
			// Lob landings beyond ±(1 + Accuracy) correct Luck lengthwise, at different rates for
			// each side, and Confidence sideways.
			Scalar margin = 1 + shot.Accuracy;
			if (shot.Landing.y * Direction < -margin) {
				shot.Luck += (shot.Landing.y + margin * Direction) * 100 * global::Tuning.Percent(66);
			} else if (shot.Landing.y * Direction > margin) {
				shot.Luck += (shot.Landing.y - margin * Direction) * 100 * global::Tuning.Percent(33);
			}
			if (shot.Landing.x > margin) {
				shot.Confidence += (shot.Landing.x - margin) * 100 * global::Tuning.Percent(90);
			} else if (shot.Landing.x < -margin) {
				shot.Confidence += (shot.Landing.x + margin) * 100 * global::Tuning.Percent(90);
			}
			int threshold = 715;
			// A player at or beyond 715 pushes lob Luck deeper, by at least Percent(BaseHeight) of
			// 70 units.
			if (playerDepth >= threshold) {
				factor = global::MathUtil.Max(global::Tuning.Percent(BaseHeight), (playerDepth - threshold) / (1189 - threshold));
				shot.Luck += 70 * factor * Direction;
			}
		}
		// A player nearer than 640 boosts Precision by Percent(130), but only for no shot kind or
		// a Drive.
		if (playerDepth < 640) {
			if (ShotKind == ActionKind.None || ShotKind == ActionKind.Drive) {
				shot.Precision *= global::Tuning.Percent(130);
			}
		}
		ComputeSteering(shot);
		return cost;
	}
}
