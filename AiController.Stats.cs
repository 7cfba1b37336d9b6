/*
 * Derives an AI player's rates, scores and stamina state from its Stats array, and advances its
 * movement and animation one step per call. SimulateRun decays Stats, recomputes Score, Pace and
 * Drive, then runs a throwaway movement simulation that fills the Sections, LastSection,
 * CurrentSegment and FinishSection records, and finally restores position, velocity, input,
 * heading and held buttons. UpdateRates fills Rates, and ApplyCostScaled later indexes that array
 * by CostKind. Costs and status events both feed Fatigue, Boost and Bonus2, with costs routed
 * through ApplyStatusScaled in the sprint case. UpdateAi steps the Timeline and CurrentLane motion
 * states, may start a swing, and picks a locomotion action and heading. It then calls
 * PlayAnimation, which passes the resulting transitions to the body Animator and to the racket rig
 * held in Audio.
 */
using System;
using System.Linq;
using UnityEngine;

internal partial class AiController : BoneChain {
    /// <summary>
    /// Decays stats, rebuilds scoring and movement tuning from them, then measures a simulated run
    /// into the section records, leaving the live player state as it found it.
    /// </summary>
    internal void SimulateRun() {
        Scalar loss;
        // Each stat loses LearnScale of its own value, masked per index by ForehandStrokeMask, so
        // a zero mask entry leaves that stat untouched.
        for (int i = 0; i < 42; i++) {
            loss = Stats[i] * LearnScale * ForehandStrokeMask[i];
            Stats[i] -= loss;
        }
        // The second decay is skipped when SecondLearnScale is zero, and otherwise applies only to
        // stats that row 0 of InfluenceTable weights positively.
        if (SecondLearnScale != (Scalar)0) {
            for (int i = 0; i < 42; i++) {
                if (Draw2.InfluenceTable[0, i] > 0) {
                    loss = Stats[i] * SecondLearnScale * ForehandStrokeMask[i];
                    Stats[i] -= loss;
                }
            }
        }
        // PrevAttributes keeps the decayed values as they were before RefreshStats runs.
        for (int i = 0; i < 42; i++) {
            PrevAttributes[i] = Stats[i];
        }
        RefreshStats();
        Score = Tuning.Percent(SmallStep);
        if (Toggles[32] != (Scalar)0) {
            Score -= Tuning.Percent(5);
        }
        // Each of the three gain pairs adds the difference between entry i and entry 3+i, scaled
        // by Hundredth over Percent(45).
        for (int i = 0; i < 3; i++) {
            Score += (Gains[i] - Gains[3 + i]) * Tuning.Hundredth / Tuning.Percent(45);
        }
        // Signed square root: the magnitude is compressed and the sign kept, so a raw 0.25 becomes
        // 0.5 and -0.25 becomes -0.5.
        Score = MathUtil.Sign(Score) * MathUtil.Sqrt(MathUtil.Abs(Score));
        Score *= Toggles[HandIndex];
        // Trainees at level 5 or above get zero Countdown and Armed; every other player derives
        // Countdown from Stats[20] plus the ShotSpins entry for their style.
        if (Profile.Level >= 5 && Profile.Soul == PlayerRole.Trainee) {
            Countdown = (Scalar)0;
            Armed = (Scalar)0;
        } else {
            int spin = ShotSpins[(int)(byte)Style.Style];
            Countdown = (Stats[20] + Tuning.Percent(50)) / 25 + 1 + spin;
            Armed = 1 + Tuning.Percent(BaseHeight) * WheelGrip(AnimationClip2.Reflex, false);
        }
        Scalar grip = WheelGrip(AnimationClip2.Footwork, false);
        // Footwork grip pushes Pace and CurveSource in opposite directions: Pace is interpolated
        // from 20 toward 31, and CurveSource from 3 toward 2.
        Pace = MathUtil.Lerp((Scalar)20, (Scalar)31, grip) / Tuning.Percent(360);
        CurveSource = MathUtil.Lerp((Scalar)3, (Scalar)2, grip);
        Drive = (ComputeGrip(AnimationClip2.Footwork, false) + ComputeGrip(AnimationClip2.Endurance, false)) * Tuning.Percent(50);
        if (Brake != (Scalar)0) {
            Drive += Tuning.cmr(65) * (1 - 2 * MathUtil.Min(Toggles[33] - 155, (Scalar)40) / 35);
        } else {
            Drive += Tuning.cmr(65) * (1 - 2 * MathUtil.Min(Toggles[33] - 170, (Scalar)45) / HandIndex);
        }
        // Trainee-only tuning resets Phase to 0 and pulls per-level curve values through
        // PickByLevel. Other roles only get a ScaleFactor of 1 and keep their existing Reserve and
        // boost fields.
        if (Profile.Soul == PlayerRole.Trainee) {
            Phase = 0;
            if (Profile.Level >= 2) {
                // At level 2 and above, pace is cut in proportion to Level + LevelBonus - 2. Level
                // 0 instead raises it by (1 - LevelBonus) * 2, and level 1 leaves it unchanged.
                Pace *= 1 - Tuning.Percent(SmallStep * (Profile.Level + LevelBonus - 2));
            } else if (Profile.Level == 0) {
                Pace += (1 - LevelBonus) * 2;
            }
            ScaleFactor = PickByLevel(ForehandSpeedCurve);
            Reserve = PickByLevel(BackhandSpeedCurve);
            // The stamina share is measured from 80 in Stats[33]: above 80 it is positive, below
            // 80 negative.
            Scalar staminaShare = (Stats[33] - 80) * Tuning.Hundredth;
            // A reserve below Percent(DampingFactor) loses at most a cmr(667) share of itself. A
            // larger reserve is capped at Percent(SmallStep).
            Scalar cap = Reserve < Tuning.Percent(DampingFactor) ? Reserve * Tuning.cmr(667) : Tuning.Percent(SmallStep);
            Reserve -= MathUtil.Lerp(Tuning.Zero, cap, staminaShare);
            BoostAmount = PickByLevel(SmashSpeedCurve);
            Boost2 = PickByLevel(StepsD);
            ApplyLevelTuning();
        } else {
            ScaleFactor = (Scalar)1;
        }
        // Rates are refreshed from the decayed stats before the simulated run below.
        UpdateRates();
        LeanTarget = Bonus2;
        // Everything the simulation changes is saved here and restored after the loop. Confirm is
        // masked out of the held buttons for the duration.
        ButtonMask savedButtons = Game.HeldButtons;
        Game.HeldButtons &= ~ButtonMask.Confirm;
        Scalar savedX = PosX;
        Scalar savedY = PosY;
        Scalar savedVelX = Velocity2.x;
        Scalar savedVelY = Velocity2.y;
        Scalar savedInput = Input;
        Scalar savedHeading = Heading2;
        // The simulation starts from a fixed spot: x at 0, y at Direction times 1189, at rest,
        // with heading 0 and Input 1 selecting the first phase.
        PosX = (Scalar)0;
        PosY = (Scalar)(Direction * 1189);
        Velocity2.y = (Scalar)0;
        Velocity2.x = (Scalar)0;
        Input = (Scalar)1;
        Heading2 = (Scalar)0;
        Scalar elapsed = (Scalar)0;
        Scalar recovery = GetRecoveryRate();
        int section = 0;
        Scalar costScale = GetStaminaCost(Drive) / Pace;
        Scalar sectionStart = (Scalar)0;
        Scalar sectionDist = (Scalar)0;
        Scalar lastMark = (Scalar)0;
        Scalar previous = (Scalar)0;
        Scalar previousRate = (Scalar)0;
        bool averaging = false;
        // The seeding test below treats a section whose InitialVelocity is zero as fresh.
        for (int i = 0; i < Sections.Length; i++) {
            Sections[i].ResetState();
        }
        // Three phases are keyed by Input: positive records up to seven sections, negative waits
        // for x velocity to turn negative, and zero waits for movement to stop. The break in the
        // zero phase is the only exit, so ComputeMovement must eventually report zero distance.
        while (true) {
            Scalar distance = ComputeMovement(ActionKind2.Simulate, false, false);
            elapsed += CGameTe.FallbackTimeStep;
            if (Input > (Scalar)0) {
                BallTrajectory current = Sections[section];
                // ComputeMovement returns a cumulative distance, so the per-step rate is its
                // change divided by the fixed time step.
                Scalar rate = (distance - previous) / CGameTe.FallbackTimeStep;
                // The first rate seen in a section seeds InitialVelocity. On the next step it is
                // moved halfway toward that step's rate, and after that it is left alone.
                if (current.InitialVelocity == 0) {
                    current.InitialVelocity = rate;
                    averaging = true;
                } else if (averaging) {
                    averaging = false;
                    current.InitialVelocity += (rate - current.InitialVelocity) / 2;
                }
                // Sections 0 to 5 close when distance reaches recovery times costScale, after
                // which costScale is moved halfway toward One, so later thresholds approach
                // recovery itself. Section 6 closes at recovery and also ends this phase.
                if (section < 6) {
                    if (distance >= recovery * costScale) {
                        current.Time = elapsed - sectionStart;
                        current.Dist = MathUtil.Abs(PosX) - sectionDist;
                        // EndVelocity and StartVelocity hold distances rather than speeds: the
                        // distance covered within this section, and the cumulative mark at its
                        // start.
                        current.EndVelocity = distance - lastMark;
                        current.StartVelocity = lastMark;
                        sectionStart = elapsed;
                        sectionDist = MathUtil.Abs(PosX);
                        lastMark = distance;
                        current.ComputeAcceleration();
                        current.Solve(rate, previousRate);
                        // section advances only here and stops at 6, so Sections must hold at
                        // least seven entries.
                        section++;
                        costScale = MathUtil.Lerp(costScale, Tuning.One, Tuning.Percent(50));
                    }
                } else if (distance >= recovery) {
                    current.Time = elapsed - sectionStart;
                    current.Dist = MathUtil.Abs(PosX) - sectionDist;
                    current.EndVelocity = distance - lastMark;
                    current.StartVelocity = lastMark;
                    current.ComputeAcceleration();
                    current.Solve(rate, previousRate);
                    LastSection.Time = elapsed;
                    LastSection.Dist = MathUtil.Abs(PosX);
                    LastSection.ComputeAcceleration();
                    // Position and the clock reset so that CurrentSegment measures from zero, and
                    // Input -1 switches to the second phase.
                    PosX = (Scalar)0;
                    elapsed = (Scalar)0;
                    Input = (Scalar)(-1);
                }
                previous = distance;
                previousRate = rate;
            } else if (Input < (Scalar)0) {
                // Once ComputeMovement drives x velocity negative, the segment is recorded and the
                // player relaunches at Pace with Input 0 for the final phase.
                if (Velocity2.x < (Scalar)0) {
                    CurrentSegment.Time = elapsed;
                    CurrentSegment.Dist = MathUtil.Abs(PosX);
                    CurrentSegment.ComputeAcceleration();
                    Velocity2.x = Pace;
                    PosX = (Scalar)0;
                    elapsed = (Scalar)0;
                    Input = (Scalar)0;
                }
            } else if (distance == 0) {
                FinishSection.Time = elapsed;
                FinishSection.Dist = MathUtil.Abs(PosX);
                FinishSection.ComputeAcceleration();
                break;
            }
        }
        // Restores every value saved before the simulation.
        PosX = savedX;
        PosY = savedY;
        Velocity2.x = savedVelX;
        Velocity2.y = savedVelY;
        Input = savedInput;
        Heading2 = savedHeading;
        Game.HeldButtons = savedButtons;
    }
    /// <summary>
    /// 影響力から計算する、能力値への影響率
    /// </summary>
    /// <param name="value">能力への影響力</param>
    /// <param name="statIndex">能力のID</param>
    /// <param name="sourceIndex">影響力を与える能力のID</param>
    internal Scalar ScaleStat(Scalar value, int statIndex, int sourceIndex, Scalar[] modifiers) {
        // A null modifiers array counts as a zero modifier, which leaves the plain table weight. A
        // positive modifier is added to the weight; a negative one divides the result by its
        // magnitude instead, so weight 2 with modifier -4 gives value*2/4.
        Scalar modifier = modifiers != null ? modifiers[statIndex] : Tuning.Zero;
        Scalar weight = (Scalar)Draw2.InfluenceTable[sourceIndex, statIndex];
        if (modifier > (Scalar)0) {
            // For stats 14 to 17, the weight is damped by the RecentShots count of the source
            // before the modifier is added.
            if (statIndex >= 14 && statIndex <= 17) {
                weight /= 1 + RecentShots[sourceIndex] * Tuning.SpinFactor;
            }
            weight += modifier;
        }
        value *= weight;
        if (modifier < (Scalar)0) {
            value /= -modifier;
        }
        return value;
    }
    /// <summary>
    /// Sums stats weighted by ScaleStat into a score. Modes 1 and -2 remap the style, mode 0
    /// applies an opponent handicap, mode -2 scales by Stats[36], and modes at or below -1
    /// normalise by the bonus.
    /// </summary>
    internal Scalar ComputeScore(int mode, Scalar[] modifiers, Scalar bonus, AiController opponent, bool includeAll = true) {
        EventFlags style = Style.Style;
        // Modes 1 and -2 score against a substitute style: Defensive and Baseline map to AllCourt,
        // and every other style maps to Baseline.
        if (mode == 1 || mode == -2) {
            if (style == EventFlags.Defensive || style == EventFlags.Baseline) {
                style = EventFlags.AllCourt;
            } else {
                style = EventFlags.Baseline;
            }
        }
        // Stats 0–2 and 3–5 are each weighted twice, once with their own weight indices (direct)
        // and once with the other triple's indices (cross). For example, Stats[0] uses weight
        // index 0 in directFirst and index 3 in crossFirst.
        Scalar directFirst = ScaleStat(Stats[0], 0, (byte)style, modifiers) + ScaleStat(Stats[1], 1, (byte)style, modifiers) + ScaleStat(Stats[2], 2, (byte)style, modifiers);
        Scalar crossFirst = ScaleStat(Stats[0], 3, (byte)style, modifiers) + ScaleStat(Stats[1], 4, (byte)style, modifiers) + ScaleStat(Stats[2], 5, (byte)style, modifiers);
        Scalar directSecond = ScaleStat(Stats[3], 3, (byte)style, modifiers) + ScaleStat(Stats[4], 4, (byte)style, modifiers) + ScaleStat(Stats[5], 5, (byte)style, modifiers);
        Scalar crossSecond = ScaleStat(Stats[3], 0, (byte)style, modifiers) + ScaleStat(Stats[4], 1, (byte)style, modifiers) + ScaleStat(Stats[5], 2, (byte)style, modifiers);
        // In mode 0, an opponent more than 25 ahead in Stats[31] sets both halves of each pair to
        // their minimum. Beyond 50 ahead, one half of each pair also drops to 90 percent of that
        // minimum.
        if (mode == 0 && opponent != null && opponent.Stats[31] > Stats[31] + 25) {
            if (opponent.Stats[31] > Stats[31] + 50) {
                if (directFirst < directSecond) {
                    directSecond = directFirst;
                    directFirst *= Tuning.Percent(90);
                } else {
                    directFirst = directSecond;
                    directSecond *= Tuning.Percent(90);
                }
                if (crossFirst < crossSecond) {
                    crossSecond = crossFirst;
                    crossFirst *= Tuning.Percent(90);
                } else {
                    crossFirst = crossSecond;
                    crossSecond *= Tuning.Percent(90);
                }
            } else {
                directFirst = directSecond = MathUtil.Min(directFirst, directSecond);
                crossFirst = crossSecond = MathUtil.Min(crossFirst, crossSecond);
            }
        }
        // Of the direct and cross sums, the larger is kept.
        bool useCross = directFirst + directSecond < crossFirst + crossSecond;
        // When Stats[DampingFactor] is below Stats[14], those two stats trade values in the loop
        // below while keeping their own weight indices.
        bool swapped = Stats[DampingFactor] < Stats[14];
        Scalar total = useCross ? crossFirst + crossSecond : directFirst + directSecond;
        {
            int end = includeAll ? 42 : 27;
            int i = SmallStep;
            Scalar stat;
            // The accumulation sits in the for-increment, so it still runs after continue. In the
            // swap case, stat holds the partner's value and is added under index i. The body
            // always sets stat before the first increment reads it. With includeAll false the loop
            // stops at 27 instead of 42.
            for (; i < end; total += ScaleStat(stat, i, (byte)style, modifiers), i++) {
                if (swapped) {
                    if (i == DampingFactor || i == 14) {
                        stat = Stats[i == DampingFactor ? 14 : DampingFactor];
                        continue;
                    }
                }
                stat = Stats[i];
            }
        }
        // An opponent whose Talent entry at HandIndex is exactly -1 cuts the score to 96 percent,
        // but only in modes above -1.
        if (mode > -1 && opponent != null && opponent.Style.Talent[HandIndex] == -1f) {
            total *= Tuning.Percent(96);
        }
        total /= 4;
        if (mode == -2) {
            // Mode -2 multiplies by Percent(65) plus a Percent(35) part that grows with Stats[36].
            total *= Tuning.Percent(65) + Tuning.Percent(35) * Stats[36] * Tuning.Hundredth;
        } else if (mode != 1 && modifiers != null) {
            // balance is positive when Stats[18] is under 50. modifiers[42] is squared with its
            // sign kept, so modifiers needs at least 43 entries on this path. The same skew scales
            // both total and bonus, with different weights.
            Scalar balance = (50 - Stats[18]) * Tuning.Hundredth;
            Scalar skew = balance * MathUtil.Abs(modifiers[42]) * modifiers[42];
            total *= 1 + skew * Tuning.Percent(25);
            bonus *= 1 + skew * Tuning.Percent(DampingFactor);
        }
        total += bonus;
        // Modes at or below -1 divide by (10000 + bonus) times Hundredth.
        if (mode <= -1) {
            total /= (10000 + bonus) * Tuning.Hundredth;
        }
        return total;
    }
    /// <summary>
    /// Raises the stat at Game.IsFault toward 100, and possibly its neighbours. Each rise is gain
    /// times the distance left to 100, so with a gain of 0.05 a stat of 60 gains 2.
    /// </summary>
    internal void ApplyTraining(int side, int amount, bool doubled) {
        // A doubled gain uses Percent(2) per unit instead of Percent(1); side 1 then shifts the
        // gain right by one, and Toggles[17] scales it between Percent(80) and Percent(120).
        Scalar gain = (doubled ? Tuning.Percent(2) : Tuning.Percent(1)) * amount;
        if (side == 1) {
            gain >>= 1;
        }
        gain *= MathUtil.Lerp(Tuning.Percent(80), Tuning.Percent(120), Toggles[17] / 100);
        // A nonzero EdgeOffset gives full gain to one neighbour chosen by its sign (IsFault-1 if
        // negative, IsFault+1 if positive). Otherwise both neighbours get half gain: the lower
        // only when IsFault is above 37, the upper only below 41. So IsFault 41 touches only 40.
        if (Game.EdgeOffset != (Scalar)0) {
            int index = (Game.EdgeOffset < 0 ? -1 : 1) + Game.IsFault;
            Stats[index] += (100 - Stats[index]) * gain;
        } else {
            if (Game.IsFault > 37) {
                int lower = Game.IsFault - 1;
                Stats[lower] += (100 - Stats[lower]) * gain / 2;
            }
            if (Game.IsFault < 41) {
                int upper = Game.IsFault + 1;
                Stats[upper] += (100 - Stats[upper]) * gain / 2;
            }
        }
        Stats[Game.IsFault] += (100 - Stats[Game.IsFault]) * gain;
    }
    /// <summary>
    /// 女性化しているか
    /// </summary>
    internal bool Feminize() {
        // && binds tighter than ||, so the Always mode returns true regardless. Otherwise the
        // result needs a TourNum other than -1 and a mode other than Never.
        return Style.TourNum != -1 && Game.Feminize != CourtScene.FeminizeMode.Never || Game.Feminize == CourtScene.FeminizeMode.Always;
    }
    /// <summary>
    /// 運動能力の計算
    /// </summary>
    internal void UpdateRates() {
        // Rates[2] grows as a power of 2 of the gap between Stats[19] and Stats[20], shifted left
        // by one. Brake adds Percent(4) to the gap, and an injury trims the result to 95 percent.
        Scalar balance = (Stats[19] - Stats[20]) * Tuning.Hundredth;
        if (Brake != (Scalar)0) {
            balance += Tuning.Percent(4);
        }
        Rates[2] = MathUtil.Pow((Scalar)2, balance << 1);
        Rates[2] *= CGameTe.FallbackTimeStep * 1 / 40;
        if (HasFlag(Conditions.Injured)) {
            Rates[2] *= Tuning.Percent(95);
        }
        // recovery is interpolated by Stats[20]. Rates[0] reads it before the style's ShotSpins
        // entry inflates it, and Rates[1] reads it after, so spin affects only Rates[1].
        Scalar recovery = MathUtil.Lerp(Tuning.Percent(875), Tuning.cmn(20), Stats[20] * Tuning.Hundredth);
        Rates[0] = 1 / (recovery * Tuning.Percent(50) + Tuning.Percent(750)) * Tuning.Percent(5);
        int spin = ShotSpins[(int)(byte)Style.Style];
        recovery *= 1 + new Scalar(spin) / SmallStep;
        Rates[1] = 1 / recovery;
        // form raises Rates[0] and Rates[1] when Stats[32] exceeds the mean of Stats[19] and
        // Stats[21], and lowers them when it is below. Rates[2] is left out.
        Scalar form = 1 + Tuning.Percent(SmallStep) * (Stats[32] - (Stats[19] + Stats[21]) / 2) / 20;
        Rates[0] *= form;
        Rates[1] *= form;
    }
    /// <summary>
    /// 運動能力 - 動き
    /// </summary>
    internal void ApplyStatus(ServeFlag status) {
        ApplyStatusScaled(status, (Scalar)1);
    }
    /// <summary>
    /// 運動能力 - 動き
    /// </summary>
    /// <param name="strength">強度</param>
    internal void ApplyStatusScaled(ServeFlag status, Scalar strength) {
        // Row 1 of AimCurves gives the boost gain and row 0 the fatigue gain, both indexed by
        // status.
        Scalar boostGain = AimCurves[1][(int)status] * strength;
        Scalar fatigueGain = AimCurves[0][(int)status] * strength;
        switch (status) {
        // Break only floors Fatigue at Percent(DampingFactor) before the shared update below.
        case ServeFlag.Break:
            Fatigue = MathUtil.Max(Tuning.Percent(DampingFactor), Fatigue);
            break;
        case ServeFlag.PointWon:
        case ServeFlag.Opening:
            if (status == ServeFlag.PointWon) {
                int[] score = Game.GameScores[Game.BallBoyCount];
                // When the current game's two scores sum to 1, each gain is combined with entry 0
                // of its curve. Because + binds tighter than >>, the shift applies to the whole
                // sum.
                if (score[0] + score[1] == 1) {
                    boostGain = boostGain + AimCurves[1][0] * strength >> 1;
                    fatigueGain = fatigueGain + AimCurves[0][0] * strength >> 1;
                }
                // The extra boost factor shrinks as Boost rises and is clipped at zero, so once 1
                // - Boost*3 turns negative no extra is added.
                boostGain *= 1 + MathUtil.Max(Tuning.Zero, (1 - Boost * 3) * 3);
            }
            // Fatigue gain grows when Stats[20] exceeds Stats[19], with the clamped factor capped
            // at Tuning.One.
            fatigueGain *= Tuning.One + Tuning.Percent(SmallStep) * MathUtil.Clamp((Stats[20] - Stats[19]) / 20, Tuning.Zero, Tuning.One);
            break;
        }
        // Boost gain scales with Game.FlagCount, as (FlagCount + 2) / 8.
        boostGain *= (Game.FlagCount + 2) / new Scalar(8);
        // Diminishing returns: the gain is weighted by the mean of the interpolated multiplier at
        // the old level and at the level after the gain, and that multiplier falls as the level
        // rises.
        Scalar low = MathUtil.Lerp(Tuning.One, Tuning.Percent(60), Boost);
        Scalar high = MathUtil.Lerp(Tuning.One, Tuning.Percent(60), Boost + boostGain);
        boostGain *= Tuning.Percent(85);
        fatigueGain *= Tuning.Percent(90);
        Boost = MathUtil.Min(Tuning.One, Boost + boostGain * (low + high) * Tuning.Percent(50));
        // Boost is capped at Tuning.One and then at GetEnergyLimit.
        Boost = MathUtil.Min(Boost, GetEnergyLimit());
        low = MathUtil.Lerp(Tuning.One, Tuning.Percent(50), Fatigue);
        high = MathUtil.Lerp(Tuning.One, Tuning.Percent(50), Fatigue + fatigueGain);
        // Multiplication binds before >>, so the shift applies to fatigueGain*(low+high) as a
        // whole.
        Fatigue += fatigueGain * (low + high) >> 1;
        // Only Exertion may leave Fatigue below zero. The cap at GetMaxBoost then ties Fatigue to
        // the square root of Boost.
        if (status != ServeFlag.Exertion) {
            Fatigue = MathUtil.Max(Tuning.Zero, Fatigue);
        }
        Fatigue = MathUtil.Min(Fatigue, GetMaxBoost());
        // Bonus2 falls linearly as Fatigue moves from DefaultHeight to MaxFatigue and is floored
        // at zero. Values above 1, which occur when Fatigue is below DefaultHeight, are compressed
        // by a square root.
        Bonus2 = MathUtil.Max(Tuning.Zero, 1 - (Fatigue - DefaultHeight) / (MaxFatigue - DefaultHeight));
        if (Bonus2 > (Scalar)1) {
            Bonus2 = MathUtil.Sqrt(Bonus2);
        }
    }
    /// <summary>
    /// 運動能力 - 動き上限
    /// </summary>
    internal Scalar GetMaxBoost() {
        return MathUtil.Sqrt(Boost);
    }
    /// <summary>
    /// 運動能力 - 体力
    /// </summary>
    internal void ApplyCost(CostKind kind) {
        ApplyCostScaled(kind, (Scalar)1);
    }
    /// <summary>
    /// 運動能力 - 体力
    /// </summary>
    /// <param name="amount">強度</param>
    internal void ApplyCostScaled(CostKind kind, Scalar amount) {
        // Costs are ignored in play state xe and when MatchMode is 0.
        Scalar boostRatio = Tuning.cmr(70);
        if (Game.no == PlayState.xe || Game.MatchMode == 0) {
            return;
        }
        // Rates is indexed by CostKind, so the values UpdateRates wrote set each kind's cost.
        // Boost loses a cmr(70) share of the same amount and is floored at zero.
        amount *= Rates[(int)kind];
        Fatigue -= amount;
        Boost = MathUtil.Max(Tuning.Zero, Boost - amount * boostRatio);
        // wear is taken from the scaled cost before amount is reused below as the exertion
        // strength.
        Scalar wear = amount * Game.BallFrameB;
        // A cheap Sprint during a Rally, with Fatigue under 110 percent of MaxFatigue, becomes an
        // Exertion status. Its strength shrinks as the cost grows and as Fatigue nears MaxFatigue,
        // and ApplyStatusScaled then recomputes Bonus2.
        if (kind == CostKind.Sprint && Fatigue < MaxFatigue * Tuning.Percent(110) && amount < Tuning.Percent(BoostThreshold) && Game.kq == MatchPhase.Rally) {
            amount = 1 - amount * 8;
            amount *= 1 - Tuning.Percent(50) * MathUtil.Clamp(Fatigue / MaxFatigue, Tuning.Zero, Tuning.One);
            ApplyStatusScaled(ServeFlag.Exertion, amount);
        } else if (Fatigue < MaxFatigue) {
            Bonus2 = MathUtil.Max(Tuning.Zero, 1 - Fatigue / MaxFatigue);
            if (Bonus2 > (Scalar)1) {
                Bonus2 = MathUtil.Sqrt(Bonus2);
            }
        } else {
            Bonus2 = (Scalar)0;
        }
        // Wear is scaled by Limits[0]; Stats[25] loses a Percent(33) share of what Stats[24]
        // loses.
        wear *= Limits[0] * Tuning.Hundredth;
        Stats[24] -= wear;
        Stats[25] -= wear * Tuning.Percent(33);
    }
    /// <summary>
    /// Advances one step of motion. It steps Timeline and CurrentLane, counts down AimTimer, and
    /// starts a planned swing when its lead time is reached. It then picks a run, step or idle
    /// action with a rate-limited heading, and hands off to position, facing and PlayAnimation.
    /// </summary>
    internal void UpdateAi() {
        ActionId action = ActionId.None;
        // An active player (the game's ActiveIndex, with the play state before Rally) idles in
        // IdleReady rather than Idle.
        bool isActive = Index == Game.ActiveIndex && Game.no < PlayState.Rally;
        // DefaultPlan snapshots Timeline before any stepping. It seeds CurrentLane later, when
        // movement starts with no lane running.
        DefaultPlan.CopyFrom(Timeline);
        if (!Game.IsPaused2) {
            UpdateInput(false);
        }
        // Timeline steps only during a motion phase or in Stumble, Idle or IdleReady. CurrentLane
        // steps alongside it when both share an action.
        if (MotionPhase != 0 || Timeline.Action == ActionId.Stumble || Timeline.Action == ActionId.Idle || Timeline.Action == ActionId.IdleReady) {
            if (CurrentLane.Action == Timeline.Action) {
                CurrentLane.Step(Actions);
            }
            if (!isActive && Timeline.cty == ActionId.IdleReady) {
                Timeline.cty = ActionId.None;
            }
            switch (Timeline.Step(Actions)) {
            case ActionResult.Finished:
                // On finish, Progress is parked Epsilon short of Reach, on the side that matches
                // the playback direction, before blending to idle.
                if (Actions[(int)Timeline.Action].Speed >= 0) {
                    Timeline.Progress = Actions[(int)Timeline.Action].Reach - Tuning.Epsilon;
                } else {
                    Timeline.Progress = -(Actions[(int)Timeline.Action].Reach - Tuning.Epsilon);
                }
                Timeline.BeginTransition(isActive ? ActionId.IdleReady : ActionId.Idle, true, default(Scalar));
                MotionPhase = PhaseKind.Recovering;
                // An active player queues IdleReady as the follow-up about half the time, decided
                // by the fixed random value.
                if (isActive && CGameTe.RandomFixedValue() < Tuning.Percent(50)) {
                    Timeline.cty = ActionId.IdleReady;
                } else {
                    Timeline.cty = ActionId.None;
                }
                // A negative AimTimer when a motion ends means the window has passed, so the timer
                // is cleared.
                if (AimTimer < 0) {
                    AimTimer = NoTarget;
                }
                break;
            case ActionResult.Looped:
                if (Timeline.Action != ActionId.Wait) {
                    MotionPhase = PhaseKind.Recovering;
                }
                if (AimTimer < 0) {
                    AimTimer = NoTarget;
                }
                break;
            }
        }
        if (CurrentLane.Action == ActionId.Stumble && CurrentLane.Step(Actions) == ActionResult.Finished) {
            CurrentLane.Action = ActionId.None;
        }
        // AimTimer counts down by one per call. It stays at -1 to -3, and is cleared when it would
        // reach -4.
        if (AimTimer != NoTarget) {
            AimTimer--;
            if (AimTimer < -3) {
                AimTimer = NoTarget;
            }
        }
        BallController ball = Game.Ball;
        // Dashing halves the aim window by a right shift.
        int aimWindow = Dashing ? CGameTe.PendingMenuAction >> 1 : CGameTe.PendingMenuAction;
        // Swing planning needs a live target, no swing already under way, and the ball on this
        // player's side (Direction times ball.Side positive).
        if (AimTimer != NoTarget && MotionPhase != PhaseKind.Swinging && Direction * ball.Side > 0) {
            if ((Flags & StateFlags.Tracking) != 0 && AimTimer <= aimWindow || Profile.Soul == PlayerRole.Computer) {
                // Computer players replan on every call; others plan a shot only once. The Trainee
                // role is asserted never to reach the planner.
                if (Profile.Soul == PlayerRole.Computer || PlannedShot == ActionId.None) {
                    Assert.IsTrue(Profile.Soul != PlayerRole.Trainee, string.Empty);
                    FixedVector target;
                    PlanPath(out target, false, (AimTimer - 1) * CGameTe.FallbackTimeStep);
                    PlannedShot = action = ChooseAction(ref ArcTarget, ref target);
                } else {
                    if (Cursor != null) {
                        // A non-computer player with a Cursor tries the planned action once the
                        // time left falls to the shot's lead time, with HandIndex steps as the
                        // minimum lead.
                        Scalar lead = MathUtil.Max(Actions[(int)PlannedShot].InfoValues[0], HandIndex * CGameTe.FallbackTimeStep);
                        if (lead >= AimTimer * CGameTe.FallbackTimeStep) {
                            TryAction(false);
                        }
                    }
                    action = PlannedShot;
                }
                // The swing starts once the action's lead time, InfoValues[0], covers the time
                // left on AimTimer. The surplus becomes lag, which is passed negated to
                // BeginTransition.
                if (Actions[(int)action].InfoValues[0] >= AimTimer * CGameTe.FallbackTimeStep) {
                    if (ball.BounceState < 2 && ball.HitSide == 0 || Game.MatchMode == 0) {
                        Scalar targetX = (Flags & StateFlags.Tracking) != 0 ? ArcTarget.x : ball.X;
                        // reach widens with the depth gap: 40 plus an eighth of |PosY - ball.Y|,
                        // so a gap of 160 gives 60.
                        Scalar reach = 40 + MathUtil.Abs(PosY - ball.Y) / 8;
                        // Actions whose code modulo 11 is 6 switch to BackhandDrive (plus 11 when
                        // the original code is 11 or above) if the target lies beyond reach on the
                        // hand side with Heading not far the other way, or if Heading itself is
                        // past 1024 that way. Adjust is chosen to match the outcome.
                        if ((int)action % 11 == 6) {
                            if ((targetX - PosX) * Direction * Toggles[HandIndex] > reach * Unit && Heading * Toggles[HandIndex] > -1024 || Heading * Toggles[HandIndex] > 1024) {
                                PlannedShot = ActionId.BackhandDrive;
                                Adjust = AdjustB;
                                if ((int)action >= 11) {
                                    PlannedShot += 11;
                                }
                                action = PlannedShot;
                            } else {
                                Adjust = AdjustA;
                            }
                        } else {
                            Adjust = AdjustC * Tuning.Percent(105);
                        }
                        Scalar lag = Actions[(int)action].InfoValues[0] - AimTimer * CGameTe.FallbackTimeStep;
                        ActiveShot = action;
                        Timeline.BeginTransition(action, true, -lag);
                        MotionPhase = PhaseKind.Swinging;
                        Timeline.cty = ActionId.None;
                        Dashing = false;
                    }
                }
            }
        }
        // Heading eases toward zero by up to 64 per call. previousHeading keeps the value before
        // this easing, for the turn limit later on.
        Scalar previousHeading = Heading;
        HeadingBase = (Scalar)0;
        MathUtil.MoveTowards(ref Heading, Tuning.Zero, (Scalar)64);
        bool released = false;
        // Actions 31 and up release the player at once during a motion phase; otherwise they
        // release when Timeline stops stepping or the action reports IsReady.
        if ((int)Timeline.Action >= 31) {
            if (MotionPhase != 0) {
                released = true;
            } else {
                if (CurrentLane.Action == Timeline.Action && CurrentLane.Step(Actions) == ActionResult.Finished) {
                    CurrentLane.Action = ActionId.None;
                }
                if (Timeline.Step(Actions) == 0 || Actions[(int)Timeline.Action].IsReady) {
                    released = true;
                }
            }
            // Actions 39 and up near the baseline (|PosY| up to LargeStep) push the heading
            // outward by 34 per call, capped at ±1024, and shift PosY by 2.
            if ((int)Timeline.Action >= 39 && MathUtil.Abs(PosY) <= LargeStep) {
                if (previousHeading < 0) {
                    previousHeading = MathUtil.Max((Scalar)(-1024), previousHeading - 34);
                } else {
                    previousHeading = MathUtil.Min((Scalar)1024, previousHeading + 34);
                }
                if (PosY < 0) {
                    PosY = MathUtil.Max((Scalar)(-250), PosY - 2);
                } else {
                    PosY = MathUtil.Min((Scalar)LargeStep, PosY + 2);
                }
                Heading = previousHeading;
            }
        }
        Scalar speed = Velocity2.Length();
        // Speed threshold for counting as moving: 2 normally. While Returning it is 4 minus six
        // times the ball's elapsed time, floored at 2, so an elapsed time of 0.1 gives 3.4.
        Scalar threshold = MotionPhase == PhaseKind.Returning ? MathUtil.Max((Scalar)2, 4 - ball.ElapsedTime * 6) : (Scalar)2;
        bool moving = (released || MotionPhase != 0) && speed > threshold && Timeline.Action != ActionId.Serve;
        // Lane handoff: a stopped player either syncs CurrentLane to Timeline during a motion or
        // folds it back into Timeline. A player who starts moving with no lane gets the
        // DefaultPlan snapshot.
        if (!moving) {
            if (CurrentLane.Action != ActionId.None) {
                if (MotionPhase != 0 || released) {
                    if (CurrentLane.Action != Timeline.Action) {
                        CurrentLane.BeginTransition(Timeline.Action, true, -Timeline.Progress);
                    }
                } else {
                    Timeline.CopyFrom(CurrentLane);
                    CurrentLane.Action = ActionId.None;
                }
            }
        } else if (CurrentLane.Action == ActionId.None) {
            CurrentLane.CopyFrom(DefaultPlan);
        } else if (!released && MotionPhase == 0) {
            // Timeline is restarted one step's worth of action speed behind the lane, and the Step
            // call below advances it again.
            Scalar progress = CurrentLane.Progress - CGameTe.FallbackTimeStep * Actions[(int)Timeline.Action].Speed;
            Timeline.BeginTransition(CurrentLane.Action, true, -progress);
            Timeline.Step(Actions);
        }
        // SteerTimer accumulates while a lane runs during a motion. While moving, it is clamped to
        // Percent(50) and then reduced by one step, floored at zero; in all other cases it resets.
        if ((MotionPhase != 0 || released) && CurrentLane.Action != ActionId.None) {
            SteerTimer += CGameTe.FallbackTimeStep;
        } else if (moving) {
            SteerTimer = MathUtil.Max(Tuning.Zero, MathUtil.Min(Tuning.Percent(50), SteerTimer) - CGameTe.FallbackTimeStep);
        } else {
            SteerTimer = (Scalar)0;
        }
        // Locomotion reads CurrentLane when moving and Timeline otherwise. The block runs when
        // moving, or when idle outside any motion phase.
        MotionState lane = moving ? CurrentLane : Timeline;
        if (!released && MotionPhase == 0 || moving) {
            int turnMode = 0;
            // A step or run action already in progress tests its own axis against
            // Percent(HandIndex) instead of Percent(45).
            Scalar sideLimit = (lane.Action == ActionId.StepRight || lane.Action == ActionId.StepLeft) ? Tuning.Percent(HandIndex) : Tuning.Percent(45);
            Scalar forwardLimit = (lane.Action == ActionId.Run || lane.Action == ActionId.StepBack) ? Tuning.Percent(HandIndex) : Tuning.Percent(45);
            Scalar minTurn = (Heading != 0) ? (Scalar)1 : Tuning.Percent(190);
            ActionId idleAction = isActive ? ActionId.IdleReady : ActionId.Idle;
            if (isActive && lane.Action == ActionId.IdleReady) {
                idleAction = ActionId.IdleReady;
            }
            action = idleAction;
            Scalar forwardScale = (Scalar)1;
            // Moving away along Direction discounts forward speed to 75 percent in the lateral
            // test.
            if (Velocity2.y * Direction > 0) {
                forwardScale = Tuning.Percent(75);
            }
            Scalar bias = (Scalar)0;
            // bias tilts the test toward the current action: +1 keeps a sideways step once its
            // axis is over the limit, and -1 favours forward movement for Run and StepBack.
            if (lane.Action == ActionId.StepRight || lane.Action == ActionId.StepLeft) {
                if (MathUtil.Abs(Velocity2.x) >= sideLimit) {
                    bias = (Scalar)1;
                }
            } else if (lane.Action == ActionId.Run || lane.Action == ActionId.StepBack) {
                if (MathUtil.Abs(Velocity2.y) >= forwardLimit) {
                    bias = (Scalar)(-1);
                }
            }
            bool backhand;
            bool forehand;
            // The swing side is known only while Swinging. Otherwise both flags stay false, and
            // every side-specific check below passes.
            if (MotionPhase == PhaseKind.Swinging) {
                backhand = (Timeline.Action == ActionId.BackhandLow || Timeline.Action == ActionId.BackhandHigh || Timeline.Action == ActionId.BackhandWide || Timeline.Action == ActionId.BackhandSlice || Timeline.Action == ActionId.BackhandDrive);
                forehand = (Timeline.Action == 0 || Timeline.Action == ActionId.ForehandLow || Timeline.Action == ActionId.ForehandHigh || Timeline.Action == ActionId.ForehandWide);
            } else {
                backhand = forehand = false;
            }
            // Lateral branch: sideways speed dominates, or a swing is under way while moving
            // forward along Direction faster than forwardLimit.
            if (MathUtil.Abs(Velocity2.y) * forwardScale < MathUtil.Abs(Velocity2.x) + bias || (backhand || forehand) && Velocity2.y * Direction > forwardLimit) {
                Scalar runLimit = (lane.Action == ActionId.Run) ? Tuning.Percent(350) : Tuning.Percent(425);
                Scalar lateral = Velocity2.x * Direction * Toggles[HandIndex];
                // Beyond |PosY| 790 the run threshold depends on the ball. It is zero if the
                // player is more than 50 past the trajectory point at BounceSteps[1] along
                // Direction, and otherwise reduced by the ArcTarget-to-Anchor5 gap. Trainees away
                // from the ball get level-based thresholds.
                if (MathUtil.Abs(PosY) >= 790) {
                    if (ball.Side * Direction > 0 && ball.BounceState < 2) {
                        if (Game.no >= PlayState.xe && ball.BounceSteps[1] != -1 && PosY * Direction > ball.GetTrajectoryPoint(ball.BounceSteps[1], false).Pos.y * Direction + 50) {
                            runLimit = (Scalar)0;
                        } else {
                            runLimit = (lane.Action == ActionId.Run) ? (Scalar)3 : Tuning.Percent(400);
                            Scalar gap = (ArcTarget - Anchor5).Length();
                            runLimit -= MathUtil.Max(Tuning.Zero, gap * Tuning.Hundredth - 2) * Tuning.Percent(BaseHeight);
                        }
                    } else if (Profile.Soul == PlayerRole.Trainee) {
                        if ((int)AiLevel >= 2) {
                            runLimit = (lane.Action == ActionId.Run) ? Tuning.Percent(475) : Tuning.Percent(550);
                        } else {
                            runLimit = (lane.Action == ActionId.Run) ? Tuning.Percent(450) : (Scalar)5;
                            runLimit -= MathUtil.Max(Tuning.Zero, (ArcTarget - Anchor5).Length() * Tuning.Hundredth - Tuning.Percent(BaseHeight)) * Tuning.Percent(BaseHeight);
                        }
                    }
                }
                // During a swing with forward motion, lateral is rebuilt from y velocity, with the
                // sign flipped for forehand, and turnMode -1 or -2 records the side.
                if ((backhand || forehand) && Velocity2.y * Direction > forwardLimit) {
                    lateral = -Velocity2.y * Direction * Toggles[HandIndex];
                    if (forehand) {
                        lateral *= -1;
                        turnMode = -2;
                    } else {
                        turnMode = -1;
                    }
                } else if (moving) {
                    if (backhand) {
                        if (lateral > 0) {
                            runLimit = (Scalar)0;
                        }
                    } else if (Timeline.Action == ActionId.ForehandLow && lateral < 0) {
                        runLimit = (Scalar)0;
                    }
                }
                // Run needs speed above runLimit and motion toward ArcTarget.x. The direction test
                // is waived for computer players while the ball is on the other side, and when
                // MatchMode is 0. During a swing, the target must also lie more than 5 beyond the
                // hitting side.
                if (Velocity2.Length() > runLimit * Unit
                    && (Velocity2.x * (ArcTarget.x - PosX) >= 0 || (Profile.Soul == PlayerRole.Computer && ball.Side * Direction < 0) || Game.MatchMode == 0)
                    && (!forehand || (ArcTarget.x - PosX) * Direction * Toggles[HandIndex] < -5)
                    && (!backhand || (PosX - ArcTarget.x) * Direction * Toggles[HandIndex] < -5)) {
                    action = ActionId.Run;
                    turnMode = 1;
                } else if (lateral <= -sideLimit) {
                    action = ActionId.StepLeft;
                } else if (lateral >= sideLimit) {
                    action = ActionId.StepRight;
                }
            } else if (Velocity2.y * Direction < -forwardLimit) {
                // Moving backward against Direction faster than forwardLimit always runs.
                action = ActionId.Run;
            } else if (Timeline.Action == ActionId.Run
                && (!forehand || (ArcTarget.x - PosX) * Direction * Toggles[HandIndex] < -5)
                && (!backhand || (PosX - ArcTarget.x) * Direction * Toggles[HandIndex] < -5)
                && MathUtil.Abs(ArcTarget.x - PosX) > 35 && MathUtil.Abs(ArcTarget.y - PosY) > 35
                && (MathUtil.Abs(Velocity2.x) > 5 || MathUtil.Abs(Velocity2.y) > 5)) {
                // An existing Run continues with turnMode -3 while the target is more than 35 away
                // on both axes and speed exceeds 5 on either axis.
                action = ActionId.Run;
                turnMode = -3;
            } else if (Velocity2.y * Direction > forwardLimit) {
                // Forward motion becomes a Run with turnMode -3 only for actions 22 and up, when
                // the ball has been touched and its pending bounce point is higher than AdjustC.
                // The player must also be inside |PosY| 1189 or more than 100 behind the ball;
                // otherwise the action is StepBack.
                if ((int)Timeline.Action >= 22
                    && (MathUtil.Abs(PosY) < 1189 || (ball.Y - PosY) * Direction > 100)
                    && ball.TouchCount > 0 && ball.PendingBounceIndex[0] != -1
                    && ball.GetTrajectoryPoint(ball.PendingBounceIndex[0], false).Pos.z > AdjustC
                    && (!forehand || (ArcTarget.x - PosX) * Direction * Toggles[HandIndex] < -5)
                    && (!backhand || (PosX - ArcTarget.x) * Direction * Toggles[HandIndex] < -5)) {
                    action = ActionId.Run;
                    turnMode = -3;
                } else {
                    action = ActionId.StepBack;
                }
            }
            // A non-idle choice starts its lane and steps it at speed over Percent(240)*Unit. On
            // finish, Progress wraps by Reach, so the cycle repeats instead of stopping.
            if (action != idleAction) {
                if (lane.Action != action) {
                    lane.BeginTransition(action, true, default(Scalar));
                }
                Scalar rate = speed / (Tuning.Percent(240) * Unit);
                if (lane.StepWith(Actions, rate, ActionId.Walk) == ActionResult.Finished) {
                    if (Actions[(int)lane.Action].Speed >= 0) {
                        lane.Progress -= Actions[(int)lane.Action].Reach;
                    } else {
                        lane.Progress += Actions[(int)lane.Action].Reach;
                    }
                }
                // Heading follows the velocity through Atan2, and the code wraps headings by 4096.
                // turnMode -1 and -2 offset the result by 1024 toward the swing side and wrap it
                // when the x velocity points the other way.
                if (turnMode != 0 || MathUtil.Abs(Velocity2.y) >= minTurn) {
                    if (action == ActionId.Run || turnMode < 0) {
                        Heading = MathUtil.Atan2(Direction * Velocity2.x, -Velocity2.y * Direction) * 2048 / Tuning.gwh;
                        if (turnMode == -1) {
                            Heading -= 1024 * Toggles[HandIndex];
                            if (Velocity2.x * Direction * Toggles[HandIndex] <= 0) {
                                Heading += 4096 * Toggles[HandIndex];
                            }
                        } else if (turnMode == -2) {
                            Heading += 1024 * Toggles[HandIndex];
                            if (Velocity2.x * Direction * Toggles[HandIndex] >= 0) {
                                Heading -= 4096 * Toggles[HandIndex];
                            }
                        } else if (turnMode == -3) {
                            // For turnMode -3, the wrap side is chosen by whether the aim x lies
                            // within reachX on the hand side, with previousHeading/16 biasing the
                            // cut-off near ±2047.
                            Scalar aimX = (Scalar)0;
                            if (AimTimer != NoTarget) {
                                aimX = ArcTarget.x;
                            } else if (ball.PendingBounceIndex[0] != -1) {
                                aimX = ball.GetTrajectoryPoint(ball.PendingBounceIndex[0], false).Pos.x;
                            }
                            Scalar reachX = 40 + MathUtil.Abs(PosY - ball.Y) / 8;
                            if ((aimX - PosX) * Direction < reachX * Toggles[HandIndex]) {
                                if (Heading >= 2047 + previousHeading / 16) {
                                    Heading -= 4096;
                                }
                            } else if (Heading <= -2047 + previousHeading / 16) {
                                Heading += 4096;
                            }
                        }
                        // Keeps Heading inside the open range -4096 to 4096.
                        if (Heading <= -4096) {
                            Heading += 4096;
                        } else if (Heading >= 4096) {
                            Heading -= 4096;
                        }
                        turnMode = 1;
                    }
                }
                // Turns are rate-limited to 50 per call from the heading before easing: a previous
                // 100 with a target of 300 gives 150. HeadingBase records that starting value.
                if (turnMode != 0) {
                    HeadingBase = previousHeading;
                    if (Heading < previousHeading) {
                        Heading = MathUtil.Max(previousHeading - 50, Heading);
                    } else if (Heading > previousHeading) {
                        Heading = MathUtil.Min(previousHeading + 50, Heading);
                    }
                }
            } else if (lane.Action != idleAction) {
                // While idling, a moving lane rejoins Timeline's action at its progress, and a
                // stopped lane blends to idle.
                if (moving) {
                    lane.BeginTransition(Timeline.Action, true, -Timeline.Progress);
                } else {
                    lane.BeginTransition(idleAction, true, default(Scalar));
                }
            }
        }
        // Position and facing update after the action choice, so both use this call's Heading.
        UpdatePosition(-1);
        UpdateFacing(-1, false);
        // Unless paused (ShowNet overrides the pause), replay kind bdo keeps previousHeading in
        // SavedSteer, and any other kind clears the slow-motion values.
        if (!Game.IsPaused2 || Game.ShowNet) {
            if (CGameTe.euc != ReplayKind.bdo) {
                SlowTimer = (SlowFactor = 0f);
            } else {
                SavedSteer = previousHeading;
            }
        }
        PlayAnimation(false);
    }
    /// <summary>
    /// Action codes 26 to 29, plus Stumble, are the states whose animator speed parameter is set
    /// from the transition.
    /// </summary>
    internal static bool IsSpecialState(ActionId action) {
        return (int)action >= 26 && (int)action <= 29 || action == ActionId.Stumble;
    }
    /// <summary>
    /// With no CurrentLane, the body Animator plays Timeline and the racket rig follows it. With a
    /// lane, the rig blends on Timeline's transition and the body plays the lane's transition.
    /// </summary>
    internal void PlayAnimation(bool skipReplay = false) {
        // The replay codec for this player's Index records its state unless skipReplay is set.
        if (!skipReplay) {
            CGameTe.ReplayController.ActionCodecs[Index].Set(this);
        }
        PendingTransition transition;
        if (CurrentLane.Action == ActionId.None) {
            transition = Timeline.Transition;
            // Switching the rig to Follow resyncs its animator to the body's current clip and
            // time. A negative time falls back to 0.0001 before the clip's end.
            if (Audio.fdi != 0 && Audio.fdi != RacketRig.RacketState.Follow) {
                Audio.SetState(RacketRig.RacketState.Follow);
                float time = Animator.GetStateTime(false);
                if (time < 0f) {
                    time = Actions[(int)Animator.ctp].Length - 0.0001f;
                }
                Audio.Animator.Play(Animator.ctp, time, true, 0);
                if (IsSpecialState(Animator.ctp)) {
                    Audio.Animator.SetSpeedParameter(transition.Speed, Animator.ctp);
                }
            }
        } else {
            PendingTransition racketTransition = Timeline.Transition;
            // Entering Blend resyncs the rig from the body's clip in fixed time, unless the rig is
            // already in Blend or Locked.
            if (Audio.fdi != RacketRig.RacketState.Blend && Audio.fdi != RacketRig.RacketState.Locked) {
                Audio.SetState(RacketRig.RacketState.Blend);
                float time = Animator.GetStateTime(false);
                if (time < 0f) {
                    time = Actions[(int)Animator.ctp].Length - 0.0001f;
                }
                Audio.Animator.PlayInFixedTime(Animator.ctp, time, 0);
            }
            if (racketTransition.Action != ActionId.None) {
                // A transition is replayed only when the clip differs, or when its time drifts
                // more than m_SecondByFrame*DefaultMinSaturation from the target, so a matching
                // state is not restarted on every call.
                if (racketTransition.Action != Audio.Animator.ctp || Mathf.Abs(racketTransition.Delay - Audio.Animator.GetStateTime(false)) > CGameSys.m_SecondByFrame * DefaultMinSaturation) {
                    Audio.Animator.Play(racketTransition.Action, racketTransition.Delay, racketTransition.Crossfade, 0);
                }
                racketTransition.Action = ActionId.None;
            }
            if (IsSpecialState(Audio.Animator.ctp)) {
                Audio.Animator.SetSpeedParameter(racketTransition.Speed, Audio.Animator.ctp);
            }
            transition = CurrentLane.Transition;
        }
        if (transition.Action != ActionId.None) {
            // The same clip-or-drift test applies to the body Animator before it plays the chosen
            // transition.
            if (transition.Action != Animator.ctp || Mathf.Abs(transition.Delay - Animator.GetStateTime(false)) > CGameSys.m_SecondByFrame * DefaultMinSaturation) {
                Animator.Play(transition.Action, transition.Delay, transition.Crossfade, 0);
            }
            transition.Action = ActionId.None;
        }
        if (IsSpecialState(Animator.ctp)) {
            Animator.SetSpeedParameter(transition.Speed, Animator.ctp);
        }
    }
}
