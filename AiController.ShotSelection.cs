/*
 * Chooses and simulates an AI player's next shot, and works out the aim points used around it.
 * SimulateShot first sets a signed aim value (Confidence) from a random roll. It then picks an
 * action through a cascade of conditions and random rolls. Last, it runs AdvanceRunner in a loop,
 * accepting a result or switching to the fallback action in fqw until one passes. IsOutOfRange
 * scores whether a shot is out of this player's reach. UpdateTarget fills a.Offset, which
 * ResolveAimLine (reached directly or through SetTargetLine) uses to place ArcTarget. Several
 * members share the fields fop, Confidence and Game.Flags2, so the order of these steps matters.
 */
using System;
using System.Linq;
using UnityEngine;

internal partial class AiController : BoneChain {
    /// <summary>
    /// Returns the value from the last AdvanceRunner call. When b is true the call also records
    /// Drop. It then skips the opponent checks, the edge pull inside the loop and the lane and
    /// timeline transitions at the end.
    /// </summary>
    internal int SimulateShot(ShotSettings a, bool b = false) {
        if (b) LastPrecisionValue = a.Drop;
        // When this is false, the loop below accepts the first simulated result without testing
        // the de/df/dh/dp thresholds. It is cleared for a forced action and for the random slice
        // boost.
        bool respectPosTH = true;
        // Half-width for aim chosen by the flag of the opposite side, because (Index & 1) ^ 1
        // flips the parity. It also serves as the clamp bound for Confidence further down.
        Scalar defWid = Game.Flags2[Index & 1 ^ 1] ? CourtScene.AltBaseScale : CourtScene.BaseDelay;
        // Larger height shrinks most drag amounts, such as 200 - height * 20. Above 3 it also
        // enables the random slice boost.
        Scalar height = Profile.Level + LevelBonus;
        // With Timing 1, Precision is scaled from 70% to 105% as speedAdjust goes from 0 to 1. For
        // example, speedAdjust 0.5 gives 87.5%. Height loses more when speedAdjust is low.
        if (a.Timing == 1) {
            Scalar speedAdjust = ComputeGrip(AnimationClip2.dxy, false);
            a.Precision *= Tuning.Percent(70) + Tuning.Percent(35) * speedAdjust;
            a.Height -= Tuning.Percent(DampingFactor) * (1 - speedAdjust);
        } else if (MathUtil.Abs(a.Velocity.z) < Tuning.Percent(SmallStep)) {
            // Distance of |Pos.y| from 1114. Only within 125 of that depth does precision get a
            // bonus.
            Scalar ch = MathUtil.Abs(MathUtil.Abs(a.Pos.y) - 1114);
            if (ch < 125) {
                // The shift binds after the subtraction, so (1 - ch/125) is doubled and then
                // capped at 1. For example, ch 100 gives 0.4, and ch 30 gives 1.52, capped to 1.
                Scalar precisionMove = MathUtil.Min(Tuning.One, 1 - ch / 125 << 1);
                a.Precision += Tuning.Percent(DampingFactor) * precisionMove;
            }
        }
        ShotSettings dummy = a;
        dummy.Wind = dummy.Stamina = (Scalar)0;
        // cj is a random value spread symmetrically around zero from a random fixed value centred
        // on Tuning.Percent(50), then limited to Reserve with its sign kept, so aim can go either
        // side.
        Scalar cj = (CGameTe.RandomFixedValue() - Tuning.Percent(50)) * 2;
        // Pow only ever sees the magnitude, and the sign is put back afterwards. For example, cj =
        // -0.5 with Reserve 2 gives -0.25.
        if (cj < 0) {
            a.Confidence = -MathUtil.Pow(-cj, Reserve);
        } else {
            a.Confidence = MathUtil.Pow(cj, Reserve);
        }
        // Width grows by HandIndex and shrinks by up to 40 as Accuracy plus half of Precision
        // reaches 1. For example, 0.6 + 0.2 = 0.8 takes off 32.
        defWid += HandIndex - 40 * MathUtil.Min(Tuning.One, a.Accuracy + a.Precision * Tuning.Percent(50));
        // Only a negative Limits[5] narrows the width, by half its value. A positive one is used
        // later inside the loop instead.
        if (Limits[5] < 0) {
            defWid += Limits[5] * Tuning.Percent(50);
        }
        // Confidence turns from a unitless spread into a lateral aim position across the scaled
        // width.
        a.Confidence *= defWid;
        // landDown, filled by d.btj, is the reference point that most of the tests below compare
        // against.
        AiController d = Game.Players[a.Spin];
        FixedVector landDown;
        d.btj(out landDown, true);
        // True when Bounds.y is short and Pos.x lies within 200 of landDown.x. It blocks the deep
        // branch and some later adjustments.
        bool steepSlope = MathUtil.Abs(a.Bounds.y) < 500 && MathUtil.Abs(a.Pos.x - landDown.x) < 200;
        bool avoid = false;
        // j is how far landDown.y lies along the line from Target toward y = -914.5 * Direction. l
        // is where the aim line from Target toward Confidence has reached at that fraction. For
        // example, with Target at the origin, Direction 1 and landDown.y -457, j is about 0.5, so
        // Confidence 200 gives l near 100.
        Scalar j = (landDown.y - a.Target.y) / (-1829 * Tuning.Percent(50) * Direction - a.Target.y);
        Scalar l = (a.Confidence - a.Target.x) * j + a.Target.x;
        // An action already held in fop is kept. Thresholds are then ignored, and a nonzero
        // BaseLeftCode replaces the aim.
        if (fop != ActionKind.none) {
            respectPosTH = false;
            SetAction(a, fop, -1);
            if ((bool)BaseLeftCode) a.Confidence = BaseLeftCode;
        } else {
            // m allows the cross-court flip near the end of this branch. It is cleared only when
            // the rHoriBal switch below fires.
            bool m = true;
            // Skill score that is added to q and compared against the Landing-based random rolls
            // used by several branches.
            Scalar n = (a.Power + a.Accuracy + MathUtil.Max(Tuning.Percent(BaseHeight), MathUtil.Sqrt(a.Precision))) * 33;
            Scalar o = Stats[18] * Tuning.Hundredth;
            Scalar p = Stats[11] * Tuning.Hundredth;
            // q is a risk budget that starts from btd(). Each adjustment below raises or lowers
            // it, and it also widens the Pos.y window of the side-shot branch.
            Scalar q = btd();
            // Normalised depth: |Pos.y| of 1189 gives 0, and 1800 gives 1.
            Scalar t = (MathUtil.Abs(a.Pos.y) - 1189) / 611;
            Scalar u = MathUtil.Abs(landDown.y);
            // When not Armed, q drops by a flat 1189 and none of the style or fatigue adjustments
            // apply.
            if (!(bool)Armed) q -= 1189;
            else {
                if (IsStyle(EventFlags.ebr)) {
                    q += a.Reach * 3;
                } else {
                    // Deeper positions (larger t) lower q by 100 per unit of t past
                    // Tuning.Percent(110).
                    q -= 100 * (t - Tuning.Percent(110));
                    // Dividing a negative q shrinks its magnitude, so fatigue pulls q toward zero
                    // whatever its sign.
                    if (Profile.UseTiredness) {
                        if ((bool)Bonus2) {
                            // A nonzero Bonus2 divides q by at least 2.
                            q /= 2 + Tuning.Percent(50) * Bonus2;
                        }
                        if (Boost < DefaultFatigue) {
                            // cd is the missing share of DefaultFatigue. For example, Boost at
                            // half of DefaultFatigue gives cd 0.5, so q is divided by 1.25.
                            Scalar cd = (DefaultFatigue - Boost) / DefaultFatigue;
                            q /= 1 + Tuning.Percent(50) * cd;
                        }
                    } else {
                        if (Countdown < 1) {
                            // Countdown 0 divides q by 2.5, and Countdown 0.5 divides it by 2.25.
                            q /= 2 + Tuning.Percent(50) * (1 - Countdown);
                        }
                    }
                    if (IsStyle(EventFlags.ebm)) {
                        // For these styles a wide aim (large |cj|) rewards q, and a central aim
                        // costs more than the reward.
                        if (MathUtil.Abs(cj) >= Tuning.Percent(80)) q += 40;
                        else q -= 80;
                    } else if (IsStyle(EventFlags.ebu)) {
                        if (MathUtil.Abs(cj) >= Tuning.Percent(75)) q += 33;
                        else q -= 75;
                    } else if (MathUtil.Abs(landDown.y) > 500 && Countdown < 2) {
                        if (MathUtil.Abs(cj) >= Tuning.Percent(75)) q += 25;
                        else q -= 50;
                    }
                }
                // A landing point near the net line (under 500) adds 70 + 50p, less a height-based
                // amount.
                if (MathUtil.Abs(landDown.y) < 500) q += 70 + 50 * p - height * SmallStep;
            }
            // A previous speed or wall action adds 50.
            if (foq == ActionKind.specialSpeed || foq == ActionKind.specialWall) q += 50;
            // Touch-count bonus for the current style, kept between 0 and that style's cap.
            q += MathUtil.Clamp((Scalar)((Game.Ball.TouchCount + BaseCounts[(int)Style.Style]) * Multipliers[(int)Style.Style]), (Scalar)0, (Scalar)Caps[(int)Style.Style]);
            bool shotChosen = false;
            // First candidate is rBasA. Three conditions are random rolls. The last one passes
            // with chance 1/(2 + Reach), for example 1 in 4 when Reach is 2.
            if (u < 450 + MathUtil.Max((Scalar)350, MathUtil.Abs(a.Pos.x) - (defWid - 200))
                && MathUtil.Abs(l - a.Bounds.x) < 300
                && a.Reach < 50 + a.Accuracy * DampingFactor
                && CGameTe.RandomFixedValue() > u / (500 + 2 * MathUtil.Max(Tuning.Zero, MathUtil.Abs(a.Pos.x) - (defWid - 200)))
                && CGameTe.RandomFixedValue() < (MathUtil.Abs(a.Pos.y) - 950) / 339
                && CGameTe.RandomIntBelow(2 + Reach[(int)Style.Style]) == 0) {
                // Even after the rolls pass, rBasA is chosen only for a deep Pos, a near landDown
                // or a coin flip. The aim is then cut to 90%.
                if (MathUtil.Abs(a.Pos.y) > 640 || MathUtil.Abs(landDown.y) < 180 || CGameTe.RandomFixedValue() < Tuning.Percent(50)) {
                    a.Confidence *= Tuning.Percent(90);
                    SetAction(a, ActionKind.rBasA, 0);
                    shotChosen = true;
                }
            }
            // Cascade order: a deep position with grip and no slope, then grip or slope, then a
            // short low target close in, and finally the default branch.
            if (!shotChosen) {
                if (MathUtil.Abs(a.Pos.y) > 800 && a.Grip != 0 && !steepSlope) {
                    // ei maps Timing 10 to 20 onto 0 to 1. For example, Timing 14 gives (7 - 5) /
                    // 5 = 0.4.
                    Scalar ei = MathUtil.Clamp(new Scalar(a.Timing) / 2 - 5, Tuning.Zero, (Scalar)5) / 5;
                    // ej is the landDown.y depth needed for the rHoriBal roll. It drops when
                    // Countdown is low with a wide aim, and moves by 100 depending on whether the
                    // aim crosses Pos.x.
                    Scalar ej = 1339 - ei * 50;
                    if (Countdown < 2 && (bool)Armed && MathUtil.Abs(cj) >= Tuning.Percent(50)) ej -= 100 * (2 - Countdown);
                    if (MathUtil.OppositeSign(a.Confidence, a.Pos.x) && MathUtil.Abs(cj) >= Tuning.Percent(50)) {
                        ej -= 100;
                    } else {
                        ej += 100;
                    }
                    bool decided = false;
                    if (MathUtil.Abs(a.Pos.y) < 1289 + 100 * ei && MathUtil.Abs(landDown.y) > ej) {
                        // The denominator grows as landDown.y passes min(ej, 1189). At 200 past
                        // that point, odds is half its value at the threshold, which makes a zero
                        // roll and rHoriBal more likely.
                        Scalar odds = (SmallStep - ei * 5) * 200 / (MathUtil.Abs(landDown.y) - MathUtil.Min(ej, (Scalar)1189) + 200);
                        if (CGameTe.RandomIntBelow(odds.cly()) == 0) {
                            SetAction(a, ActionKind.rHoriBal, 1);
                            ApplyDrag(ref a.Confidence, (200 - height * 20), defWid, false);
                            decided = true;
                        }
                    }
                    // Wide aims only. The roll pairs a random number scaled by Landing.x with a
                    // Landing.y term, and must beat n + q + 128 - 64 * height.
                    if (!decided && MathUtil.Abs(cj) >= Tuning.Percent(50)) {
                        if (CGameTe.RandomIntBelow(MathUtil.Abs(a.Landing.x * 50).cly() + LargeStep) + a.Landing.y * 25 * Direction < n + q + 128 - height * 64) {
                            bool wallJump = false;
                            // The wall option needs Slice below twice Fatigue and a Countdown of
                            // at least 1.
                            if (a.Slice < a.Fatigue * 2 && Countdown >= 1) {
                                if (MathUtil.Abs(landDown.y) < 500 || MathUtil.Abs(a.Pos.y) < 1239 && MathUtil.Abs(a.Pos.x) > defWid * Tuning.Percent(40) && a.Target.z > CourtScene.SpeedSumA + SmallStep && MathUtil.OppositeSign(a.Pos.x, a.Confidence) && CGameTe.RandomFixedValue() < Tuning.Percent(HandIndex) + Tuning.Percent(50) * p) {
                                    // Low-level players may mirror the aim. At height 2 or below
                                    // it always mirrors. Above 2 it mirrors with chance 3 -
                                    // height, for example 60% at 2.4.
                                    if (height < 3 && MathUtil.Abs(landDown.y) < 500 && MathUtil.SameSign(a.Bounds.x, a.Confidence)) {
                                        if (height <= 2 || CGameTe.RandomFixedValue() < (3 - height)) {
                                            a.Confidence *= -1;
                                        }
                                    }
                                    SetAction(a, ActionKind.specialWall, 2);
                                    wallJump = true;
                                }
                            }
                            if (!wallJump) {
                                // Wall tag 3 needs a deep landDown and an aim at least half the
                                // width away from centre, from Pos.x and from landDown.x. Its
                                // chance is (t + 0.4) * 0.6. Otherwise the choice is speed tag 4.
                                if (MathUtil.Abs(landDown.y) > 1289
                                    && a.Slice < a.Fatigue * 2 && Countdown >= 1
                                    && MathUtil.Abs(a.Confidence) >= defWid * Tuning.Percent(50)
                                    && MathUtil.Abs(a.Confidence - a.Pos.x) >= defWid * Tuning.Percent(50) + 50
                                    && MathUtil.Abs(a.Confidence - landDown.x) >= defWid * Tuning.Percent(50)
                                    && CGameTe.RandomFixedValue() < (t + Tuning.Percent(40)) * Tuning.Percent(60)) {
                                    SetAction(a, ActionKind.specialWall, 3);
                                    ApplyDrag(ref a.Confidence, (200 - height * HandIndex), defWid, false);
                                } else {
                                    SetAction(a, ActionKind.specialSpeed, 4);
                                    ApplyDrag(ref a.Confidence, (BaseHeight - height * 20), defWid, false);
                                }
                            }
                            // Once the skill roll passes, some action has been set, so the later
                            // options are skipped.
                            decided = true;
                        }
                    }
                    // q widens or narrows the depth window for the side-shot option.
                    if (!decided && MathUtil.Abs(a.Pos.y) < 1089 + q) {
                        // Needs landDown off-centre or d moving sideways at more than 40% of its
                        // Pace.
                        if (MathUtil.Abs(landDown.x) > defWid * Tuning.Percent(40) || MathUtil.Abs(d.Velocity2.x) > d.Pace * Tuning.Percent(40)) {
                            if (CGameTe.RandomFixedValue() < MathUtil.Min(Tuning.Percent(90) - Tuning.Percent(40) * MathUtil.Abs(a.Landing.x) / Pace, 1 - Tuning.Percent(50) * a.Slice / a.Fatigue)) {
                                // Flips the aim when it follows d's fast lateral run, or with a
                                // coin flip when it is on landDown's side.
                                if ((a.Confidence * d.Velocity2.x > 0 && MathUtil.Abs(d.Velocity2.x) > d.Pace * Tuning.Percent(40)) || (MathUtil.SameSign(a.Confidence, landDown.x) && CGameTe.RandomIntBelow(2) != 0)) {
                                    a.Confidence *= -1;
                                }
                                // The wall threshold drops by up to 175 as d's lateral speed
                                // approaches its Pace.
                                if (MathUtil.Abs(a.Bounds.y) > 1389 - 175 * MathUtil.Abs(d.Velocity2.x) / d.Pace) {
                                    SetAction(a, ActionKind.specialWall, 5);
                                } else {
                                    SetAction(a, ActionKind.specialSpeed, 6);
                                }
                                ApplyDrag(ref a.Confidence, (200 - height * HandIndex), defWid, false);
                                decided = true;
                            }
                        }
                    }
                    if (!decided) {
                        // Fallback when nothing above decided. Ball B is chosen beyond a depth
                        // that shrinks with stat o and moves with ScratchX.
                        if (MathUtil.Abs(a.Pos.y) > 1389 - o * 200 + Game.ScratchX * BaseHeight) {
                            SetAction(a, ActionKind.specialBallB, 7);
                        } else {
                            SetAction(a, ActionKind.specialBallA, 7);
                        }
                    }
                } else if (a.Grip != 0 || steepSlope) {
                    bool fall = false;
                    // Same skill roll as the deep branch, recorded as fall.
                    if (CGameTe.RandomIntBelow((MathUtil.Abs(a.Landing.x) * 50).cly() + LargeStep) + a.Landing.y * 25 * Direction < n + q + 128 - height * 64) {
                        fall = true;
                    }
                    if (fall && a.Target.z >= 200 * Unit
                        && Countdown >= 1) {
                        SetAction(a, ActionKind.specialSpeed, 20);
                    } else if (fall && a.Target.z < 200 * Unit
                        && a.Grip != 0
                        && a.Target.z > 100 * Unit) {
                        // Wall tag 21 pushes the aim at least bb away from landDown.x. For
                        // example, with defWid 300, height 3 and Precision 1, bb is 150. Then
                        // landDown.x 100 and Confidence 150 give ba 50, so Confidence becomes 250.
                        if (MathUtil.Abs(landDown.y) < 500
                            && a.Slice < a.Fatigue * 2
                            && Countdown >= 1) {
                            SetAction(a, ActionKind.specialWall, 21);
                            Scalar ba = MathUtil.Abs(landDown.x - a.Confidence);
                            Scalar bb = defWid * (1 - height / 6) * MathUtil.Min(Tuning.One, a.Precision);
                            if (ba < bb) {
                                if (a.Confidence > landDown.x) {
                                    a.Confidence += bb - ba;
                                } else {
                                    a.Confidence -= bb - ba;
                                }
                                // A push past the width is replaced by bb on the opposite side.
                                if (MathUtil.Abs(a.Confidence) > defWid) {
                                    a.Confidence = a.Confidence > 0 ? -bb : bb;
                                }
                            }
                        } else {
                            SetAction(a, ActionKind.specialSpeed, 22);
                            ApplyDrag(ref a.Confidence, (BaseHeight - height * 20), defWid, false);
                        }
                    } else if (a.Grip != 0 || a.Target.z < 130 * Unit) {
                        // ay is how far the projected crossing l is from landDown.x.
                        Scalar ay = MathUtil.Abs(landDown.x - l);
                        if (u < 500 && ay > BaseHeight) {
                            // The rBasA chance falls linearly to zero as ay goes from BaseHeight
                            // to BaseHeight + 80.
                            if (CGameTe.RandomFixedValue() < Tuning.Percent(HandIndex) * (1 - (ay - BaseHeight) / 80)
                                && CGameTe.RandomFixedValue() > u / (500 + 2 * MathUtil.Max(Tuning.Zero, MathUtil.Abs(a.Pos.x) - (defWid - 200)))) {
                                a.Confidence *= Tuning.Percent(90);
                                SetAction(a, ActionKind.rBasA, 23);
                            } else {
                                SetAction(a, ActionKind.specialBallA, 24);
                                // When the crossing is within LargeStep of landDown.x, the aim is
                                // pushed away by between half and all of (175 + 125p), assuming
                                // the random value lies in [0, 1). It is then clamped to ±defWid.
                                if (MathUtil.Abs(l - landDown.x) < LargeStep) {
                                    Scalar bc = (CGameTe.RandomFixedValue() + 1) * Tuning.Percent(50) * (175 + 125 * p);
                                    if (l < landDown.x) a.Confidence -= bc;
                                    else a.Confidence += bc;
                                    a.Confidence = MathUtil.Clamp(a.Confidence, -defWid, defWid);
                                }
                            }
                        } else if (MathUtil.Abs(a.Pos.y) < 700 && a.Target.z >= 60 * Unit) {
                            SetAction(a, ActionKind.rHoriBal, 25);
                            ApplyDrag(ref a.Confidence, (Scalar)100, defWid, false);
                        }
                    }
                    // Catch-all for this branch when fop is still none after the options above.
                    if (fop == ActionKind.none) {
                        SetAction(a, ActionKind.specialBallA, 26);
                        ApplyDrag(ref a.Confidence, (Scalar)100, defWid, true);
                    }
                } else if (a.Target.z + MathUtil.Abs(a.Target.y) / 4 < 120 && MathUtil.Abs(a.Pos.y) < 600) {
                    if (CGameTe.RandomIntBelow(2) != 0) {
                        SetAction(a, ActionKind.specialBallA, 40);
                    } else {
                        SetAction(a, ActionKind.fwSpin, 41);
                    }
                } else {
                    // The shift binds after the multiply, so bf is the average of the two stats
                    // scaled by Hundredth.
                    Scalar bf = (Stats[BoostThreshold] + Stats[17]) * Tuning.Hundredth >> 1;
                    // The skill roll here is tested only when Target.z exceeds 200.
                    if (a.Target.z > 200) {
                        if (CGameTe.RandomIntBelow(MathUtil.Abs(a.Landing.x * 50).cly() + LargeStep) + a.Landing.y * 25 * Direction < n + q + 128 - height * 64) {
                            SetAction(a, ActionKind.specialSpeed, 50);
                            ApplyDrag(ref a.Confidence, 200 - height * 20, defWid, true);
                            shotChosen = true;
                        }
                    }
                    if (!shotChosen) {
                        // Forward spin needs a long ActionTimer, a deep landDown, a low target and
                        // a small Reach. Its chance is clamped between 4% and 35%.
                        if (ActionTimer > Tuning.Percent(SmallStep)
                            && MathUtil.Abs(landDown.y) > 1000
                            && a.Target.z < BaseHeight * Unit
                            && a.Reach < 60 + HandIndex * (Stats[BoostThreshold] + Stats[17]) * Tuning.Percent(50) * Tuning.Hundredth
                            && CGameTe.RandomFixedValue() < MathUtil.Clamp((ActionTimer - Tuning.Percent(SmallStep)) * Tuning.Percent(50) * (1 + bf * 2), Tuning.Percent(4), Tuning.Percent(35))) {
                            SetAction(a, ActionKind.fwSpin, 51);
                        } else {
                            SetAction(a, ActionKind.specialBallA, 52);
                            // bg is the average of Accuracy and Precision.
                            Scalar bg = a.Accuracy + a.Precision >> 1;
                            // A near-centred Landing adds drag with strength min(BaseHeight%, 3 -
                            // height) over a width narrowed by bg.
                            if (height < 3 && MathUtil.Abs(a.Landing.x) + MathUtil.Abs(a.Landing.y) < (CGameTe.RandomFixedValue() + Tuning.Percent(50) + bg) * Tuning.Percent(350)) {
                                Scalar xy = MathUtil.Min(Tuning.Percent(BaseHeight), 3 - height);
                                ApplyDrag(ref a.Confidence, 175 * xy, defWid - bg * DampingFactor, false);
                            }
                            Scalar bh = CGameTe.RandomFixedValue() * Recoil[(int)Style.Style];
                            // A bh below 1 shrinks the aim. For example, bh 0.6 at height 2 gives
                            // (0.6 + 0.6 - 0.1) / 1.2, about 0.92.
                            if (bh < 1) a.Confidence *= (bh + Tuning.Percent(60) - height * Tuning.Percent(5)) / Tuning.Percent(120);
                            // If the aim sits near Bounds.x and its mirror would be farther from
                            // it, it flips with chance 1 - (0.2 * Slice + DampingFactor%).
                            if (MathUtil.Abs(a.Confidence - a.Bounds.x) < BaseHeight + Recoil[(int)Style.Style] * (DampingFactor - height)
                                && MathUtil.Abs(a.Confidence - a.Bounds.x) < MathUtil.Abs(-a.Confidence - a.Bounds.x)
                                && CGameTe.RandomFixedValue() > (a.Slice * Tuning.Percent(20) + Tuning.Percent(DampingFactor))) {
                                a.Confidence *= -1;
                            }
                        }
                    }
                }
            }
            // Players with height 3 or below may swap a ball shot for rHoriBal with chance
            // 1/(height + 2), for example 25% at height 2.
            if (height <= 3) {
                if (fop == ActionKind.specialBallA || fop == ActionKind.specialBallB) {
                    if (a.Target.z < AdjustC
                        && MathUtil.Abs(a.Pos.y) < 1189
                        && a.Grip != 0) {
                        if (a.Confidence * a.Pos.x < 0 || (MathUtil.Abs(a.Confidence * a.Pos.x) > 300 && MathUtil.Abs(a.Bounds.y) >= 1364)) {
                            if (CGameTe.RandomFixedValue() * (height + 2) < 1) {
                                SetAction(a, ActionKind.rHoriBal, 60);
                                ApplyDrag(ref a.Confidence, (Scalar)BaseHeight, defWid, true);
                                m = false;
                            }
                        }
                    }
                }
            }
            // For these two kinds, a Landing.x beyond 2 + Accuracy zeroes the aim and one beyond 1
            // + Accuracy halves it.
            bool neoStump = fop == ActionKind.rBasA || fop == ActionKind.fwMinor;
            if (neoStump) {
                if (MathUtil.Abs(a.Landing.x) > (1 + a.Accuracy + 1)) {
                    a.Confidence = (Scalar)0;
                } else if (MathUtil.Abs(a.Landing.x) > (1 + a.Accuracy)) {
                    a.Confidence >>= 1;
                }
            }
            Scalar predPos = bte(d);
            // A negative product means the aim is on the other side from d's predicted position,
            // in d's facing. Only deep shots with m still true and Arc 0 qualify.
            if (m && a.Confidence * predPos * d.Direction < 0
                && MathUtil.Abs(a.Pos.y) >= 690
                && MathUtil.Abs(a.Bounds.y) >= 790
                && (int)a.Arc == 0) {
                // Multiplying by 20 and dividing by 20 cancel, so this is the grip gap times 100.
                // A negative gap is remapped before the chance min(80%, |predPos| * (20 +
                // speedGap)%).
                Scalar speedGap = (WheelGrip(AnimationClip2.dyt, true) - a.Control) * 100 * 20 / 20;
                if (speedGap < 0) speedGap = -(20 - BaseHeight / (Tuning.Percent(750) - speedGap));
                if (CGameTe.RandomFixedValue() < MathUtil.Min(Tuning.Percent(80), MathUtil.Abs(predPos) * Tuning.Percent(20 + speedGap))) {
                    // btf decides between flipping now and setting avoid, which the loop uses once
                    // for a retry.
                    if (btf()) {
                        a.Confidence *= -1;
                    } else {
                        avoid = true;
                    }
                }
            }
        }
        if (!b) {
            // Above height 3, the chance is (height - 3) / SmallStep. Slice then gains 4 to 10
            // times Fatigue and thresholds are skipped.
            if (height > 3 && CGameTe.RandomFixedValue() < (height - 3) / SmallStep) {
                a.Slice += a.Fatigue * (4 + CGameTe.RandomFixedValue() * 6);
                respectPosTH = false;
            }
            // Only when this player's side flag is set and the action is not one of the excluded
            // kinds.
            if (Game.Flags2[Index + 1 & 1] && fop != ActionKind.fwSpin && (int)fop != 0 && fop != ActionKind.rBasA && fop != ActionKind.fwMinor) {
                AiController opponent = Game.Players[a.Spin ^ 2];
                Scalar oppoSolo;
                // Same projection as j and l, but to the opponent's y. An aim passing within 140
                // of that opponent's x is mirrored, and l is recomputed to match.
                Scalar llssdd = (opponent.PosY - a.Target.y) / (-1829 * Tuning.Percent(50) * Direction - a.Target.y);
                oppoSolo = (a.Confidence - a.Target.x) * llssdd + a.Target.x;
                if (MathUtil.Abs(a.Pos.y) < 640 && MathUtil.Abs(oppoSolo - opponent.PosX) < 140) {
                    a.Confidence = -a.Confidence;
                    l = (a.Confidence - a.Target.x) * j + a.Target.x;
                }
                // When landDown is near and opposite to Pos.x with the aim on its side, the aim
                // may not pass dd.
                if (MathUtil.Abs(landDown.y) < 640
                    && MathUtil.OppositeSign(landDown.x, a.Pos.x)
                    && MathUtil.SameSign(landDown.x, a.Confidence)
                    && MathUtil.Abs(l - landDown.x) < LargeStep) {
                    // For example, landDown.x 200 and Pos.x -550 give dd 200. That is within
                    // LargeStep, so dd becomes max(0, 200 - LargeStep).
                    Scalar dd = landDown.x * MathUtil.Min(Tuning.One, MathUtil.Abs(a.Pos.x) / 550);
                    if (MathUtil.Abs(dd - landDown.x) < LargeStep) {
                        if (landDown.x < 0) dd = MathUtil.Min(Tuning.Zero, landDown.x + LargeStep);
                        else dd = MathUtil.Max(Tuning.Zero, landDown.x - LargeStep);
                    }
                    if ((a.Confidence < 0 && a.Confidence < dd)
                        || (a.Confidence > 0 && a.Confidence > dd)) {
                        a.Confidence = dd;
                    }
                }
            }
        }
        // Per-level thresholds: de and df limit dx, dh limits dv, and dg is the tolerance for the
        // edge pull.
        Scalar de = PickByLevel(Sweeps[0]);
        Scalar df = PickByLevel(Sweeps[1]);
        Scalar dg = PickByLevel(Sweeps[2]);
        Scalar dh = PickByLevel(Sweeps[3]);
        if (HasFlag(Conditions.ebx | Conditions.ecf)) {
            // dj compares Precision per Mass with dk. Below dk, the tightening dm runs from 4% up
            // to dl.
            Scalar dj = a.Precision / Mass;
            Scalar dk = Tuning.Percent(90 - 45 * Stats[31] * Tuning.Hundredth);
            Scalar dl = Tuning.Percent(20) - (Tuning.Percent(DampingFactor) - MathUtil.Clamp(dg, Tuning.Percent(-10), Tuning.Percent(DampingFactor))) / 2;
            if (IsStyle(EventFlags.ebm)) dk *= Tuning.Percent(80);
            Scalar dm;
            if (dj < dk) {
                // dj is rescaled from 0 to 1 over the range above DampingFactor, so weak precision
                // gives a value near Tuning.Percent(4).
                dj = MathUtil.Max(Tuning.Zero, dj - Tuning.Percent(DampingFactor)) / (dk - Tuning.Percent(DampingFactor));
                dm = MathUtil.Lerp(Tuning.Percent(4), dl, dj);
            } else { dm = dl; }
            // dg is lowered by dm, and half of that is given back if dg falls below -5%.
            dg -= dm;
            if (dg < Tuning.Percent(-5)) {
                dg += dm / 2;
            }
            // dn is the floor for lowering dh, reduced by Toggles[7].
            Scalar dn = IsStyle(EventFlags.ebm) ? Tuning.Percent(0) : Tuning.Percent(7);
            dn -= Toggles[7] * Tuning.Hundredth * Tuning.Percent(5);
            if (dh > dn) {
                dh = MathUtil.Max(dn, dh - dm / 2);
            }
        }
        // dp is the looser dv limit used when the fallback action is rSteady.
        Scalar dp = df + Tuning.Percent(5);
        // Without grip or at Timing 1 the limits are scaled. For example, Drag * ReferenceSpeed of
        // 4 gives dq 0.125, so de and df shrink eightfold and dg drops by 8 * SmallStep%.
        if (a.Grip == 0 || a.Timing == 1) {
            if (Drag <= 1) {
                de >>= 1;
                df >>= 1;
                dg -= Tuning.Percent(SmallStep);
            } else {
                Scalar dq = Tuning.Percent(50) / MathUtil.Max(Tuning.One, Drag * ReferenceSpeed);
                de *= dq;
                df *= dq;
                dg -= Tuning.Percent(SmallStep) / dq;
            }
        }
        int dr;
        // Each pass simulates a copy of a. It either accepts the result into a or switches fop to
        // its fallback in fqw and tries again.
        while (true) {
            DefaultShotSettings.CopyFrom(a);
            // rSteady is simulated with the aim centred and Drop folded into Precision. fwSpin
            // scales both by 1.25.
            if (fop == ActionKind.rSteady) {
                DefaultShotSettings.Precision /= a.Drop * Mass;
                DefaultShotSettings.Drop = (Scalar)1;
                DefaultShotSettings.Confidence = (Scalar)0;
            } else if (fop == ActionKind.fwSpin) {
                Scalar h = Tuning.Percent(125);
                DefaultShotSettings.Drop *= h;
                DefaultShotSettings.Precision *= h;
            }
            // fop is saved around AdvanceRunner and put back. Assert.Check reports if the runner
            // changed it.
            ActionKind cy = fop;
            dr = AdvanceRunner(DefaultShotSettings);
            Assert.Check(fop == cy, string.Empty);
            fop = cy;
            // ds and dt weight the Forward and Lateral reach by the cosine of Pressure.
            Scalar ds = MathUtil.Abs(MathUtil.Cos(DefaultShotSettings.Pressure));
            Scalar dt = 1 - ds;
            Scalar du = MathUtil.Abs(DefaultShotSettings.Luck);
            Scalar dv = DefaultShotSettings.SeedState.Margin;
            Scalar dw = du + DefaultShotSettings.SeedState.Forward * ds + DefaultShotSettings.SeedState.Lateral * dt;
            // dx is the share of the path from du to dw that lies beyond 1189. For example, du 800
            // and dw 1500 give 1 - 389/700, about 0.44.
            Scalar dx = 1 - (1189 - du) / (dw - du);
            // A specialCond fallback with no action or action xg lowers the margin by up to 20%.
            if (fqw[(int)fop] == ActionKind.specialCond) {
                if ((int)a.Action == 0 || a.Action == ActionId.xg) {
                    dv -= MathUtil.Min(Tuning.Percent(20), a.Volley / 2 + Tuning.Percent(5));
                }
            }
            // Stamina above 90 * Tuning.gwg lowers the margin.
            dv -= MathUtil.Max(Tuning.Zero, Tuning.Percent(5) * (a.Stamina / 90 - Tuning.gwg) * 2);
            // Accepts when thresholds are off, or when Lob is negative and both dx and dv are
            // under their limits (the looser df/dp apply when the fallback is rSteady), or when
            // there is no fallback left.
            if (respectPosTH == false
                || (DefaultShotSettings.Lob < 0
                && ((dx < de || (dx < df && fqw[(int)fop] == ActionKind.rSteady))
                && (dv < dh || (dv < dp && fqw[(int)fop] == ActionKind.rSteady)))
                || fqw[(int)fop] == ActionKind.none)) {
                if (fop != ActionKind.rSteady
                    && !b) {
                    Scalar dy = MathUtil.Sin(DefaultShotSettings.Pressure);
                    // dz and ea are the lateral extents on each side, chosen by the sign of
                    // sin(Pressure). The larger one becomes defWid.
                    Scalar dz = MathUtil.Abs(DefaultShotSettings.Confidence - DefaultShotSettings.SeedState.Lateral * ds - dt * (dy > 0 ? DefaultShotSettings.SeedState.Forward : -DefaultShotSettings.SeedState.Backward));
                    Scalar ea = MathUtil.Abs(DefaultShotSettings.Confidence + DefaultShotSettings.SeedState.Lateral * ds + dt * (dy < 0 ? DefaultShotSettings.SeedState.Forward : -DefaultShotSettings.SeedState.Backward));
                    Scalar eb = MathUtil.Abs(DefaultShotSettings.Confidence);
                    Scalar ec = CourtScene.ChairFrameB;
                    defWid = MathUtil.Max(dz, ea);
                    ec += Game.Flags2[Index & 1] ? CourtScene.AltBaseScale : CourtScene.BaseDelay;
                    // ed compares the overshoot past ec with the space between the aim and defWid.
                    Scalar ed = (defWid - ec) / (defWid - eb);
                    Scalar wheel = WheelGrip(AnimationClip2.dyt, true);
                    // A positive Limits[5] moves dg toward 45% for speed and wall shots off a
                    // slope.
                    if (Limits[5] > 0) {
                        if (fop == ActionKind.specialSpeed || fop == ActionKind.specialWall) {
                            if (!steepSlope) dg = MathUtil.Lerp(dg, Tuning.Percent(45), Limits[5] * Tuning.Hundredth);
                        }
                    }
                    // A Volley above a grip-dependent level cuts dg by up to 80%, based on Lateral
                    // reach.
                    if (dg > 0 && a.Volley > MathUtil.Lerp(Tuning.Percent(65), Tuning.Percent(35), wheel)) {
                        dg *= 1 - MathUtil.Clamp((wheel + 1) * MathUtil.Min((Scalar)300, DefaultShotSettings.SeedState.Lateral - 50) / 300, Tuning.Zero, Tuning.Percent(80));
                    }
                    // The pull only happens when ed exceeds the tolerance dg. The blend weight is
                    // Accuracy plus half of Precision, capped at 1, and ComputeSteering then runs
                    // on the adjusted copy.
                    if (ed > dg) {
                        eb = (defWid - eb) * (ed - dg);
                        Scalar ee;
                        if (DefaultShotSettings.Confidence >= 0) ee = MathUtil.Max(Tuning.Zero, DefaultShotSettings.Confidence - eb);
                        else ee = MathUtil.Min(Tuning.Zero, DefaultShotSettings.Confidence + eb);

                        // The aim is pulled toward the centre by eb but never across it, since ee
                        // is clamped at Tuning.Zero on the side of the current sign.
                        DefaultShotSettings.Confidence = MathUtil.Lerp(DefaultShotSettings.Confidence, ee, MathUtil.Min(Tuning.One, a.Accuracy + a.Precision * Tuning.Percent(50)));
                        ComputeSteering(DefaultShotSettings);
                    }
                }
                // The accepted simulation overwrites a, and the loop ends.
                a.CopyFrom(DefaultShotSettings);
                break;
            }
            // Before the retry, kinds 0 to 5 are recorded in Move, Wind and Stamina are cleared,
            // and fop's fallback is set with tag 100.
            if ((int)fop <= 5) a.Move = fop;
            a.Wind = a.Stamina = (Scalar)0;
            SetAction(a, fqw[(int)fop], 100);
            // A pending avoid is used at most once, on the first retry.
            if (avoid && btf()) {
                a.Confidence *= -1;
                avoid = false;
            }
        }
        // A speed shot with an action id below 11 moves to the id 11 higher when that one
        // HasSpeed.
        if (fop == ActionKind.specialSpeed && (int)a.Action < 11
            && Actions[(int)a.Action + 11].HasSpeed()) {
            a.Action = (ActionId)((int)a.Action + 11);
            CurrentAction = a.Action;
            if (!b) {
                fks = CurrentAction;
                // The lane is updated only if it was in step with Timeline. Both transitions start
                // at minus InfoValues[0].
                if (CurrentLane.Action == Timeline.Action) {
                    CurrentLane.Action = a.Action;
                    CurrentLane.BeginTransition(a.Action, false, -Actions[(int)a.Action].InfoValues[0]);
                }
                Timeline.BeginTransition(a.Action, false, -Actions[(int)a.Action].InfoValues[0]);
            }
        }
        return dr;
    }

    /// <summary>
    /// Returns false at depth 1389 or more, or for a large Luck or Confidence. Returns true inside
    /// c unless the action is rBasA or fwMinor. Otherwise it builds the score i and returns true
    /// when |PosY| - i &lt; 1189. For example, PosY 1300 needs i above 111.
    /// </summary>
    internal bool IsOutOfRange(ShotSettings a) {
        if (MathUtil.Abs(PosY) >= 1389) {
            return false;
        }
        bool b = fop == ActionKind.rBasA || fop == ActionKind.fwMinor;
        Scalar c = (Scalar)690;
        if (a.Arc == ArcMode.cuh) c -= 200;
        if (MathUtil.Abs(PosY) < c && !b) return true;
        if (MathUtil.Abs(a.Luck) > 1250 || MathUtil.Abs(a.Confidence) > 600) return false;
        BallController d = Game.Ball;
        AiController e = Game.Players[a.Spin];
        FixedVector landDown;
        btj(out landDown, false);
        FixedVector f;
        e.btj(out f, true);
        // g comes from ccy applied to the gap between e's point f and a.Offset.
        Scalar g = (f - a.Offset).ccy();
        // h is 1.25 for left-handed and 0.5 otherwise, or 1 for left-handed with style ebr. The
        // start of i is therefore 0.5 to 1.5 times g * h, assuming the random value lies in [0,
        // 1).
        Scalar h = a.IsLeftHanded ? Tuning.Percent(125) : Tuning.Percent(50);
        if (IsStyle(EventFlags.ebr) && a.IsLeftHanded) h = (Scalar)1;
        Scalar i = (Tuning.Percent(50) + CGameTe.RandomFixedValue()) * g * h;
        Scalar j = Stats[31] * Tuning.Hundredth;
        // Depth past 1189 lowers i, scaled by the style's accuracy threshold.
        i -= MathUtil.Max(Tuning.Zero, (MathUtil.Abs(PosY) - 1189) * 2 / AccuracyThresholds[(int)Style.Style]);
        j *= PowerThresholds[(int)Style.Style] - Tuning.Percent(75);
        // j is halved when the opposite side's flag is set.
        if (Game.Flags2[Index & 1 ^ 1]) j >>= 1;
        if (fop == ActionKind.specialCond && MathUtil.Abs(a.Luck) > 939) {
            // The shift binds last, so this adds (Stats[17] + 100) * 2.
            i += Stats[17] + 100 << 1;
        } else if (a.IsLeftHanded) {
            j *= IsStyle(EventFlags.ebr) ? Tuning.Percent(BaseHeight) : (Scalar)2;
        }
        // i is scaled by (1 + j), and a LargeStep share of j is then taken off.
        i *= PowerThresholds[(int)Style.Style] * (1 + j);
        i -= LargeStep * j;
        bool k = Game.Flags2[Index & 1];
        if (!k) {
            // Without the own-side flag, a closer f lowers i more, and by 1.75 times as much when
            // |f.y| is under 640.
            Scalar l = 1089 - MathUtil.Abs(f.y);
            if (MathUtil.Abs(f.y) < 640) {
                l *= Tuning.Percent(175);
            }
            i -= (1 + CGameTe.RandomFixedValue()) * l / 4;
        } else {
            i += 128;
        }
        if (!a.IsLeftHanded && Timeline.Action != ActionId.xk && Countdown >= 1) {
            i -= BaseHeight;
        } else if (IsStyle(EventFlags.ebr)) {
            i -= 100;
        } else {
            i -= 75;
        }
        // Forward motion along Direction costs 25 per unit. Backward motion makes the product
        // negative, so it raises i by 5 per unit.
        if (Velocity2.y * Direction > 0) {
            i -= Velocity2.y * Direction * 25;
        } else {
            i -= Velocity2.y * Direction * 5;
        }
        // A landDown.x beyond 100 costs half the excess.
        i -= MathUtil.Max(Tuning.Zero, MathUtil.Abs(landDown.x) - 100) >> 1;
        Scalar m = a.Confidence - d.X;
        // A non-negative n means the aim keeps going the way from PosX to the ball. The bonus then
        // peaks at LargeStep when |m| equals LargeStep and falls by 2 per unit either side.
        Scalar n = (d.X - PosX) * m;
        if (n >= 0) {
            i += LargeStep - MathUtil.Max(Tuning.Zero, MathUtil.Abs(MathUtil.Abs(m) - LargeStep)) * 2;
        } else {
            i += 100 - MathUtil.Min((Scalar)350, MathUtil.Abs(m)) * Tuning.Percent(BaseHeight);
        }
        Scalar[] o = Game.AverageStats[Index & 1].Values;
        // Needs o[16] nonzero. The ratio is compared with Baseline, blended toward o[17]/o[18] by
        // weight min(1, o[18]/2).
        if (!k && (bool)o[16]) {
            Scalar p = o[DampingFactor] / o[16];
            Scalar q = Baseline;
            if ((bool)o[18]) {
                Scalar r = o[17] / o[18];
                Scalar s = MathUtil.Min(Tuning.One, o[18] >> 1);
                q = r * s + q * (1 - s);
            }
            p -= q;
            if (p >= 0) {
                // Signed square-root scaling: with Baseline 0.5 and p at 0.75, 0.25/0.5 gives sqrt
                // 0.707, times 80, about 57.
                p = MathUtil.Sqrt(p / (1 - Baseline)) * 80;
            } else {
                p = -MathUtil.Sqrt(-p / Baseline) * 80;
            }
            i += p * MathUtil.Max(Tuning.One, o[16] >> 1);
        }
        i *= AccuracyThresholds[(int)Style.Style];
        // Subtracts a random style cost and adds up to ±1500 from Limits[3].
        i -= BaseCosts[(int)Style.Style] + CostScales[(int)Style.Style] * CGameTe.RandomFixedValue();
        i += MathUtil.LerpSigned(Tuning.Zero, (Scalar)(-1500), (Scalar)1500, Limits[3] * Tuning.Hundredth);
        if (b) i -= 600;
        // A negative score is softened for the cuh and cui arcs.
        if (i < 0) {
            if (a.Arc == ArcMode.cuh) i *= Tuning.Percent(60);
            else if (a.Arc == ArcMode.cui) i *= Tuning.Percent(80);
        }
        if (MathUtil.Abs(PosY) - i < 1189) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Places a.Offset where the shot is aimed, relative to player d and the ball.
    /// </summary>
    internal void UpdateTarget(ShotSettings a) {
        AiController d = Game.Players[a.Spin];
        BallController e = Game.Ball;
        a.Offset.z = (Scalar)0;
        // When d is nearer than |Luck| - 100, Offset.y moves to d's side. For example, with ball y
        // 0, Luck 1000 and Offset.y 800, f is 0.8, so x is 0.8 * Confidence + 0.2 * ball X.
        if (MathUtil.Abs(d.PosY) < MathUtil.Abs(a.Luck) - 100) {
            a.Offset.y = MathUtil.Max(Tuning.cmn(BaseHeight), MathUtil.Abs(a.Luck) - 200) * d.Direction;
            Scalar f = (a.Offset.y - e.Y) / (a.Luck - e.Y);
            a.Offset.x = a.Confidence * f + e.X * (1 - f);
        } else {
            a.Offset.x = a.Confidence;
            a.Offset.y = a.Luck;
            // Otherwise the aim point shifts along part of the ball's last velocity, scaled by
            // RollingFriction and a ScratchX-dependent factor.
            FixedVector g = e.LastVelocity * Tuning.Percent(66);
            FixedVector h = g * e.RollingFriction;
            Scalar i = Tuning.Percent(25) - Game.ScratchX * Tuning.cmr(125);
            a.Offset += h * i;
        }
    }

    internal void SetTargetLine(ShotSettings a, bool b) {
        // Uses BaseHeight as the minimum depth c.
        ResolveAimLine(a, b, (Scalar)BaseHeight);
    }

    internal void ResolveAimLine(ShotSettings a, bool b, Scalar c) {
        Scalar d = Game.Flags2[Index & 1 ^ 1] ? CourtScene.AltBaseScale : CourtScene.BaseDelay;
        AiController e = Game.Players[a.Spin];
        Scalar f = (Scalar)(Direction * (b ? 1039 : 865));
        // g and h are unit directions from Offset toward the two width edges at ±d. An edge that
        // Offset lies beyond uses the depth from cmn instead of f.
        FixedVector g = new FixedVector(-d - a.Offset.x, (a.Offset.x < -d ? Tuning.cmn(1189 * Direction) : f) - a.Offset.y, (Scalar)0);
        FixedVector h = new FixedVector(d - a.Offset.x, (a.Offset.x > d ? Tuning.cmn(1189 * Direction) : f) - a.Offset.y, (Scalar)0);
        g.Normalize();
        h.Normalize();
        // The sum of the two unit vectors bisects the angle between them. The aim x is read off
        // that bisector.
        FixedVector i = g + h;
        // Because && binds first, this returns early when b is false, or when e is nearer than
        // |Luck| - 100 and the own flag is clear.
        if (!b || MathUtil.Abs(e.PosY) < MathUtil.Abs(a.Luck) - 100 && !Game.Flags2[Index & 1]) {
            ArcTarget.x = (ArcTarget.y - a.Offset.y) * i.x / i.y + a.Offset.x;
            ArcTarget.x += (b ? ShiftHigh : Shift) * Direction;
            return;
        }
        // Depth is a third of PosY plus two thirds of c along Direction, never short of c.
        FixedVector aim = new FixedVector((Scalar)0, PosY * Tuning.Percent(33) + c * Tuning.Percent(66) * Direction, (Scalar)0);
        if (aim.y * Direction < c) aim.y = c * Direction;
        aim.x = (aim.y - a.Offset.y) * i.x / i.y + a.Offset.x;
        // Only a depth change over 100 calls EvaluatePath, using the time left until the ball's
        // next bounce.
        if (MathUtil.Abs(aim.y - ArcTarget.y) > 100) {
            BallController j = Game.Ball;
            Scalar k = j.NextBounceTime - j.ElapsedTime;
            Scalar l;
            FixedVector m;
            btj(out m, false);
            EvaluatePath(ref aim, k, ref m, out l, Limits2.fek);
        }
        ArcTarget = aim;
        ArcTarget.x += ShiftHigh * Direction;
    }

    internal int ComputeViewLimit(AiController a, bool b = true) {
        // Limit is 700 - |PosY|, clamped between BaseHeight (or BufferSize when b is false) and
        // 640.
        int c = Mathf.Clamp(700 - Mathf.Abs((int)a.PosY), b ? BaseHeight : BufferSize, 640);
        // When a, or a's partner Index ^ 2 while the opposite flag is set, is within 640, the
        // limit is at least 500 (400 when b is false). For example, PosY 300 gives 400, raised to
        // 500.
        if (MathUtil.Abs(a.PosY) < 640 || Game.Flags2[Index & 1 ^ 1] && MathUtil.Abs(Game.Players[a.Index ^ 2].PosY) < 640) {
            int d = 500;
            if (!b) d -= 100;
            c = Mathf.Max(c, d);
        }
        return c;
    }
}
