/*
 * Runs one player's serve from the pre-serve stance to the struck ball. While Game.no is 1 or
 * less, UpdateIdle moves the server along the baseline, starts or aborts the toss, and uses
 * ApplyHold to keep the ball in hand or to launch it. Once Game.no is above 1, UpdateIdle calls
 * UpdateAttack on every tick. UpdateAttack first releases the toss and later resolves the hit,
 * using ComputeHit to turn the serve ratings and a risk value into power, spin, luck and a success
 * roll. The aim values BaseFrontCode, BaseRightCode and BaseLeftCode, the ball's LastVelocity and
 * LastBouncePoint, and ArcTarget are shared across these methods.
 */
using System;
using UnityEngine;

internal partial class AiController : BoneChain
{

    // Methods

    internal void                 UpdateAttack            ( ShotSettings args )
    {
        // Two stages share this method: the hit branch runs once progress is within half a time
        // step of Actions[8].InfoValues[0], and the release branch at the bottom runs earlier,
        // from InfoValues[2]. Each branch rewrites Game.no, which closes its own entry condition,
        // so each fires once per serve.
        Scalar                         progress                       = Timeline.Progress;
        BallController                 ball                           = Game.Ball;
        // The active player is the receiver here; after the hit its aim values, position and
        // movement are reset further down.
        AiController                   activePlayer                   = Game.Players[Game.ActiveIndex];
        if (Timeline.Action == ActionId.Serve && progress >= Actions[8].InfoValues[0] - (CGameTe.FallbackTimeStep >> 1) && (int)Game.no < 4)
        {
            Scalar                             risk;
            Scalar                             margin                         = (Scalar)0;
            // With the backhand override set, the ball is snapped to the serve contact point
            // before anything reads its position.
            if (Game.HasBackhandOverride)
            {
                Game.Ball.Position = GetActionPoint(ActionId.Serve);
            }
            // Human servers can still steer during the swing: a same-sign heading grows
            // BaseRightCode with elapsed frames, and an opposite heading grows BaseFrontCode,
            // which never drops below the stat-based spread floor.
            if (Game.CrowdNoise != 0 && Profile.Soul == PlayerRole.Human)
            {
                PollInput(false);
                if (Phase != 0)
                {
                    if (Heading2 * Direction > 0)
                    {
                        BaseRightCode += SpeedFactor(CGameTe.FallbackTimeStep * Frames);
                    }
                    else if (Heading2 * Direction < 0)
                    {
                        Scalar                                     spreadStat                    = Stats[18] * Tuning.Hundredth;
                        BaseFrontCode = MathUtil.Max(BaseFrontCode + ComputeOffset(spreadStat, CGameTe.FallbackTimeStep * Frames), ComputeSpread(spreadStat));
                    }
                }
            }
            // maxAngle begins at 90 and is reduced by the slice and power cases, then scaled again
            // further down before it caps BaseFrontCode.
            Scalar                         maxAngle                       = (Scalar)90;
            // The default label sits between the other cases, so Phase 0, Phase 2 and any value
            // not listed all take the flat serve.
            switch (Phase)
            {
            case 1:
                CurrentMove = ActionKind.SliceServe;
                // A negative risk is blended with the server's own safety inside ComputeHit; for
                // example, -0.5 with a safety of 0.8 becomes 0.5 * 0.8 + 0.5 = 0.9.
                risk = Tuning.Percent(-50);
                if (Game.ReplayFrame != 0)
                {
                    Countdown -= Tuning.Percent(50);
                    ApplyCostScaled(CostKind.Stamina, Tuning.Percent(50));
                    // margin is subtracted from risk in ComputeHit's final comparison, so a
                    // positive margin widens the chance of landing the serve.
                    margin = Tuning.Percent(4);
                }
                BaseFrontCode *= Tuning.Percent(75);
                maxAngle -= 5 + Stats[6] * (Tuning.Hundredth * 5);
                break;
            default:
                CurrentMove = ActionKind.FlatServe;
                if (Profile.Soul == PlayerRole.Computer)
                {
                    // A computer flat serve takes a risk of 93% plus up to 5% from stat 7. For
                    // example, stat 7 = 60 gives 0.93 + 0.05 * 0.6 = 0.96. A human's risk of 1
                    // leaves the final roll to ComputeHit's own safety logic.
                    risk = Tuning.Percent(93) + Tuning.Percent(5) * Stats[7] * Tuning.Hundredth;
                }
                else
                {
                    risk = (Scalar)1;
                }
                Scalar                             spreadStat2                   = Stats[18] * Tuning.Hundredth;
                // frontScale runs from 140% down to 90% as stat 18 rises from 0 to 100.
                Scalar                             frontScale                    = Tuning.Percent(140) - spreadStat2 * Tuning.Percent(50);
                if ((bool)BaseRightCode)
                {
                    // By C# precedence this is (frontScale + 1) >> 1, so with side aim set the
                    // scale is shifted together with one instead of on its own.
                    frontScale = frontScale + 1 >> 1;
                }
                BaseFrontCode *= frontScale;
                break;
            case 3:
                CurrentMove = ActionKind.PowerServe;
                risk = (Scalar)0;
                if (Game.ReplayFrame != 0)
                {
                    Countdown--;
                    ApplyCost(CostKind.Stamina);
                    margin = Tuning.Percent(6);
                }
                BaseFrontCode *= Tuning.Percent(60);
                maxAngle -= DampingFactor + Stats[6] * (Tuning.Hundredth * SmallStep);
                break;
            }
            // Moving Game.no past the hit threshold here means later ticks no longer satisfy the <
            // 4 test above.
            Game.no = PlayState.xb;
            Game.RecordAction(this, Game.ReplayFrame != 0 ? 6 : 5, CurrentMove, -1, 1, 0, 0, false);
            Cooldown2 = CGameTe.GameClock + 75;
            Scalar                         power;
            Scalar                         luckRoll;
            bool                           onTarget;
            // ComputeHit fills power, args.Precision and luckRoll in one call; onTarget decides
            // between the net-cord, clean and fault paths below.
            onTarget = ComputeHit(risk, out power, out args.Precision, out luckRoll, margin);
            if (Phase == 0)
            {
                power *= Tuning.Percent(85);
                BaseLeftCode = (Scalar)0;
            }
            // The trajectory starts from the ball's current X and Y, lifted to the toss point's
            // height, and later simulations read LastBouncePoint as their origin.
            ball.LastBouncePoint.X = ball.X;
            ball.LastBouncePoint.Y = ball.Y;
            FixedVector                    tossPoint                      = GetActionPoint(ActionId.Serve);
            Scalar                         tossHeight                     = tossPoint.Z;
            ball.z = tossHeight;
            ball.LastBouncePoint.Z = tossHeight;
            // The cue index starts at 9 and is raised by (power - 120) / HandIndex clamped to
            // 0..2, so only power above 120 changes the cue.
            SoundEffect                          cue                            = (SoundEffect)(9 + UnityEngine.Mathf.Clamp((((int)power - 120) / HandIndex), 0, 2));
            bool                           cueCast                        = Game.TryCastSkill(Index, true, cue, (int)(ball.X.ToFloat() / 16f), true, 0, -1, 1f) != SoundEffect.bas;
            // A target is queued only when one is set and the cast result differs from
            // SoundEffect.bas; even then it requires Phase 1 or above, or serve style 3.
            if (Target != -1 && cueCast)
            {
                if (Phase >= 1 || Style.ServeStyle == 3)
                {
                    Game.QueueTarget(Target, (int)(PosX.ToFloat() / 16f));
                }
            }
            args.Confidence = BaseLeftCode;
            // Luck starts at a fixed 640 units toward the server's own side (sign from Direction);
            // a missed roll then shifts it by a fixed 125 in Phase 0, or otherwise by an amount
            // that grows as precision or power falls, plus a random term scaled by 165 - 75 *
            // luckRoll.
            args.Luck = (Scalar)(-640 * Direction);
            if (!onTarget)
            {
                if (Phase == 0)
                {
                    args.Luck += 125 * Direction;
                }
                else
                {
                    args.Luck += (DampingFactor + MathUtil.Max(SmallStep / args.Precision, MathUtil.Max(Tuning.Zero, 200 - power))) * Direction;
                    args.Luck += CGameTe.RandomFixedValue() * (165 - 75 * luckRoll) * Direction;
                }
            }
            args.Confidence >>= 1;
            // Confidence is halved and then increased by half of BaseDelay, signed by ball facing
            // times Direction.
            args.Confidence += CourtScene.BaseDelay * ball.Facing * Direction >> 1;
            // With no side aim, forward aim is raised to at least 20. With side aim, side aim
            // shrinks to 90% if forward aim is also set, and otherwise to 66%.
            if (!(bool)BaseRightCode)
            {
                BaseFrontCode = MathUtil.Max(BaseFrontCode, (Scalar)20);
            }
            else if ((bool)BaseFrontCode)
            {
                BaseRightCode *= Tuning.Percent(90);
            }
            else
            {
                BaseRightCode *= Tuning.Percent(66);
            }
            // The allowed angle shrinks more with side aim (50-70% by Toggles[6]) than without it
            // (75-100% by Toggles[5]).
            if ((bool)BaseRightCode)
            {
                maxAngle *= MathUtil.Lerp(Tuning.Percent(50), Tuning.Percent(70), Toggles[6] * Tuning.Hundredth);
            }
            else
            {
                maxAngle *= MathUtil.Lerp(Tuning.Percent(75), Tuning.One, Toggles[5] * Tuning.Hundredth);
            }
            BaseFrontCode = MathUtil.Min(BaseFrontCode, maxAngle);
            // frontExcess is the share of forward aim above 20, scaled to at most 7%. For example,
            // maxAngle 70 and BaseFrontCode 55 give 35 * 0.07 / 50 = 0.049. Together with the side
            // share, it cuts power in the next lines.
            Scalar                         frontExcess                    = MathUtil.Max(Tuning.Zero, BaseFrontCode - 20) * Tuning.Percent(7) / (maxAngle - 20);
            Scalar                         frontShare                     = MathUtil.Min(BaseFrontCode, Tuning.cmn(90) >> 1) * Tuning.Percent(3) / maxAngle;
            Scalar                         rightShare                     = MathUtil.Min(BaseRightCode, Tuning.cmn(50)) * Tuning.Percent(10) / 50;
            power *= 1 - frontExcess * Tuning.Percent(70) - rightShare * Tuning.Percent(70) - DampingFactor * frontShare * rightShare;
            // The side-aim limit falls once power passes 100; for example, power 200 halves it.
            // Below 100 the divisor stays at one.
            Scalar                         rightLimit                     = Tuning.cmn(50) / MathUtil.Max(Tuning.One, power / 100);
            rightLimit *= MathUtil.Lerp(Tuning.Percent(70), Tuning.Percent(85), Toggles[(bool)BaseFrontCode ? 6 : 4] * Tuning.Hundredth);
            BaseRightCode = MathUtil.Min(BaseRightCode, rightLimit);
            // Forward aim loses up to a third of the side aim as power climbs past 120 toward 120
            // + HandIndex.
            BaseFrontCode = MathUtil.Min(BaseFrontCode, maxAngle - MathUtil.Clamp((power - 120) / HandIndex, Tuning.Zero, Tuning.One) * BaseRightCode / 3);
            // Precision shrinks linearly as side aim approaches its limit, down to 90% of its
            // value in Phase 2 and 75% otherwise.
            args.Precision *= MathUtil.Lerp(Tuning.One, Phase == 2 ? Tuning.Percent(90) : Tuning.Percent(75), BaseRightCode / rightLimit);
            // mishit is set when a random draw falls below 4%; it excludes the net-cord branch and
            // sends the clean simulation down the mishit search.
            bool                           mishit                         = CGameTe.RandomFixedValue() < Tuning.Percent(4);
            // A landed serve without a mishit takes the net-cord path whenever RandomIntBelow(2)
            // returns 0. After simulation, that path lowers vertical speed in proportion to the
            // absolute forward speed divided by 4000.
            if (onTarget && !mishit && CGameTe.RandomIntBelow(2) == 0)
            {
                args.Precision = (Scalar)2;
                SimulateStep(args, power, BaseFrontCode, BaseRightCode, ContactKind.NetCord);
                ball.LastVelocity.Z -= (Tuning.Percent(2600) + CGameTe.RandomStep((Scalar)DampingFactor, (Scalar)6)) * MathUtil.Abs(ball.LastVelocity.Y) / 4000;
                AnimState = 0f;
            }
            else
            {
                // Extra side spin is added only for a human's off-target serve with side aim and
                // no forward aim; the alternative Phase 2 branch instead pushes luck by 50.
                bool                               addSpin                       = !(bool)BaseFrontCode && (bool)BaseRightCode && !onTarget && !mishit && Profile.Soul == PlayerRole.Human;
                if (addSpin)
                {
                    args.Confidence += BaseRightCode * Toggles[HandIndex] * Direction << 1;
                }
                else if ((bool)BaseFrontCode && (bool)BaseRightCode && Phase == 2)
                {
                    args.Luck += 50 * Direction;
                }
                // fatigue is 1 - Boost / ServeDuration. For example, Boost at half of
                // ServeDuration gives 0.5, so precision is divided by 1.075, and power by 1.075 in
                // Phase 3 or by 1.025 in Phase 1.
                if (Profile.UseTiredness && Boost < ServeDuration)
                {
                    Scalar                                 fatigue                       = 1 - Boost / ServeDuration;
                    args.Precision /= 1 + Tuning.Percent(15) * fatigue;
                    if (Phase == 3)
                    {
                        power /= 1 + Tuning.Percent(15) * fatigue;
                    }
                    else if (Phase == 1)
                    {
                        power /= 1 + Tuning.Percent(5) * fatigue;
                    }
                }
                SimulateStep(args, power, BaseFrontCode, BaseRightCode, mishit ? ContactKind.Mishit : ContactKind.Clean);
                if (mishit)
                {
                    FixedVector                        landing;
                    landing = new FixedVector();
                    FixedVector                        velocity                      = ball.LastVelocity;
                    // Bisection on vertical speed within [Z - 75, Z + 175]: a landing Z of zero or
                    // more lowers the upper bound, a landing Z at or below -ReferenceSpeed raises
                    // the lower bound, and the loop stops once the landing Z lies strictly between
                    // -ReferenceSpeed and 0.
                    Scalar                             low                           = ball.LastVelocity.Z - 75;
                    Scalar                             high                          = ball.LastVelocity.Z + 175;
                    int             step;
                    for (step = 0; step < 8; step++)
                    {
                        // (low + high) >> 1 by precedence, the midpoint step of the search.
                        velocity.Z = low + high >> 1;
                        ball.SimulateTrajectory(0, ref landing, ref ball.LastBouncePoint, ref velocity, ref ball.SpinVector, true, true);
                        if (landing.Z >= 0)
                        {
                            high = velocity.Z;
                            continue;
                        }
                        if (landing.Z > -CourtScene.ReferenceSpeed)
                        {
                            break;
                        }
                        low = velocity.Z;
                    }
                    // The assertion only fires when all 8 halvings ran without a break; the last
                    // tried speed is still applied.
                    Assert.IsTrue(step < 8, string.Empty);
                    ball.LastVelocity.Z = velocity.Z;
                    AnimState = 4f;
                    // The number of search steps used is stored in LastLateralForce.
                    LastLateralForce = step;
                }
                else if (onTarget)
                {
                    // A landed clean serve gets a random extra lift of at least 40 on top of the
                    // simulated vertical speed.
                    ball.LastVelocity.Z += 40 + CGameTe.RandomStep((Scalar)40, (Scalar)DampingFactor);
                    AnimState = 1f;
                }
                else
                {
                    AnimState = 3f;
                    FixedVector                        landing2;
                    landing2 = new FixedVector();
                    FixedVector                        velocity2                     = ball.LastVelocity;
                    // The fault search tries the simulated speed first and only bisects from the
                    // second attempt. A landing Z below zero raises the lower bound. A landing Z
                    // of zero or more ends the search when -Y * Direction is at most 640 +
                    // ChairFrameB, and otherwise lowers the upper bound.
                    Scalar                             low2                          = ball.LastVelocity.Z - 125;
                    Scalar                             high2                         = ball.LastVelocity.Z + 100;
                    int             attempt;
                    for (attempt = 0; attempt < 6; attempt++)
                    {
                        if (attempt != 0)
                        {
                            velocity2.Z = low2 + high2 >> 1;
                        }
                        ball.SimulateTrajectory(0, ref landing2, ref ball.LastBouncePoint, ref velocity2, ref ball.SpinVector, false, true);
                        if (landing2.Z < 0)
                        {
                            low2 = velocity2.Z;
                        }
                        else
                        {
                            if (-landing2.Y * Direction <= 640 + CourtScene.ChairFrameB)
                            {
                                break;
                            }
                            high2 = velocity2.Z;
                        }
                    }
                    Assert.IsTrue(attempt < 6, string.Empty);
                    ball.LastVelocity.Z = velocity2.Z;
                }
            }
            Game.UpdateSpeedDisplay();
            CGameTe.ButtonBinding15.SetDouble(1.0);
            // All of this player's aim values and the receiver's forward and side aims are
            // cleared, so the next serve starts from zero.
            BaseFrontCode = (BaseRightCode = (BaseLeftCode = (Scalar)0));
            activePlayer.BaseFrontCode = (activePlayer.BaseRightCode = (Scalar)0);
            activePlayer.ResetPosition();
            ball.Side.Set(-Direction);
            activePlayer.StopMovement();
            ball.ResetState(true);
            if (activePlayer.Profile.Soul == PlayerRole.Computer)
            {
                activePlayer.ApplyManeuver(EffectKind.ServeHit);
            }
            ShotPhase = PhaseKind.FollowThrough;
            // The follow-through velocity is a signed square root of the ball speed. For example,
            // a forward speed of 4900 gives 70 / 35 = 2, and the sign of each axis is restored
            // below.
            Velocity2.Y = MathUtil.Sqrt(MathUtil.Abs(ball.LastVelocity.Y)) / 35;
            Velocity2.X = MathUtil.Sqrt(MathUtil.Abs(ball.LastVelocity.X)) / 55;
            if (ball.LastVelocity.Y < 0)
            {
                Velocity2.Y *= -1;
            }
            if (ball.LastVelocity.X < 0)
            {
                Velocity2.X *= -1;
            }
            // The serve position is stored at an index built from ball facing plus 1 plus
            // ReplayFrame, mirrored by Direction so both ends record the same side.
            Counters[(int)ball.Facing + 1 + Game.ReplayFrame] = (PosX * Direction).RoundToInt();
            Game.SetTargetPosition(false);
            // When the receiver is not human, the shadow appears for a human server at level 2 or
            // higher; if Flags2 is set for the receiver's team, the check uses the player at index
            // args.Spin ^ 2 instead. A human receiver of level 2 or higher gets the shadow unless
            // IsPaused2 is set without Bonus3.
            if (activePlayer.Profile.Soul != PlayerRole.Human)
            {
                if (Game.Flags2[activePlayer.Index & 1])
                {
                    int             partner                        = args.Spin ^ 2;
                    if (Game.Players[partner].Profile.Soul == PlayerRole.Human && Game.Players[partner].Profile.Level >= 2)
                    {
                        ball.StartShadow(true);
                    }
                }
                else if (Profile.Soul == PlayerRole.Human && Profile.Level >= 2)
                {
                    ball.StartShadow(true);
                }
            }
            else if (activePlayer.Profile.Level >= 2 && (!Game.IsPaused2 || Bonus3))
            {
                ball.StartShadow(true);
            }
        }
        else
        {
            // Release stage: it waits until progress reaches InfoValues[2] and only runs while
            // Game.no is below 3; setting it to Released prevents a second release.
            if (!(progress >= Actions[8].InfoValues[2]) || (int)Game.no >= 3)
            {
                return;
            }
            Game.ElapsedTime2 += 10f;
            Game.no = PlayState.Released;
            CGameTe.ReplayController.Reset();
            // The ball is placed at the player's toss offset, with X and Y mirrored by Direction
            // and added to the player's position.
            ball.PlaceBall(Offset.X * Direction + PosX, Offset.Y * Direction + PosY, Offset.Z, true);
            if (BoneRacket != null)
            {
                // With a racket bone, the ball is aimed to reach the serve contact point in the
                // time left before the hit threshold; without one, fixed velocities derived from
                // Unit are used.
                AimAt(GetActionPoint(ActionId.Serve), Actions[8].InfoValues[0] - progress);
            }
            else
            {
                ball.LastVelocity.Z = 455 * MathUtil.Sqrt(Unit);
                ball.LastVelocity.X = 100 * Direction * Toggles[HandIndex] * MathUtil.Square(Unit);
                ball.LastVelocity.Y = (Scalar)0;
            }
            ball.ResetState(true);
            activePlayer.BaseLeftCode = (activePlayer.BaseRightCode = (activePlayer.BaseFrontCode = (Scalar)0));
            PollInput(true);
        }
    }
    /// <summary>
    /// Pre-serve update: once Game.no is above 1, it hands over to UpdateAttack, otherwise it runs
    /// the toss timeline, toss aborts and baseline walking.
    /// </summary>
    internal void                 UpdateIdle              ( )
    {
        Scalar                         progress                       = Timeline.Progress;
        BallController                 ball                           = Game.Ball;
        if ((int)Game.no > 1)
        {
            if (Phase != 0)
            {
                UpdateMomentum(false);
            }
            else if ((int)Game.no >= 4)
            {
                StopMovement();
                BaseLeftCode = (Scalar)0;
                ComputeMovement(ActionKind2.Stand, false, false);
            }
            FillCameraData(Owner, SteerCommand.Serve);
            UpdateAttack(Owner);
        }
        else
        {
            // tossLimit is the ArrowFrame count beyond which a toss can be aborted: 20 normally,
            // 12 with the backhand override.
            Scalar                         tossLimit                      = (Scalar)((!Game.HasBackhandOverride) ? 20 : 12);
            Timeline.cty = ActionId.Toss;
            ball.LastVelocity.Y = (Scalar)0;
            if ((int)Game.no != 0)
            {
                // Past the limit, the toss is cut back to Ready when progress is about to pass the
                // toss's reach or is still at or before InfoValues[0].
                if (Game.ArrowFrame > tossLimit)
                {
                    if (progress + CGameTe.FallbackTimeStep > Actions[23].Reach || progress <= Actions[23].InfoValues[0])
                    {
                        Game.no = PlayState.wz;
                        Timeline.cty = ActionId.Ready;
                        Timeline.BeginTransition(ActionId.Ready, false, (Scalar)0);
                        BaseFrontCode = (BaseRightCode = (Scalar)0);
                    }
                }
                // Moving ArrowFrame to tossLimit + 1 arms the abort check above for a following
                // tick once the threshold has been reached in a non-zero phase.
                if (Phase != 0 && Game.ArrowFrame >= Actions[23].InfoValues[0] * Tuning.Percent(50) / 60 && (!Game.HasBackhandOverride || Game.ArrowFrame >= 1))
                {
                    Game.ArrowFrame = tossLimit + 1;
                    BaseRightCode = (BaseFrontCode = (BaseLeftCode = (Scalar)0));
                }
            }
            // Within one time step after InfoValues[2], the toss restarts partway in unless
            // RandomIntBelow(3) returns 0, and only while ArrowFrame is under the limit.
            if (Game.ArrowFrame < tossLimit && progress >= Actions[23].InfoValues[2] && progress < Actions[23].InfoValues[2] + CGameTe.FallbackTimeStep && CGameTe.RandomIntBelow(3) != 0)
            {
                Timeline.BeginTransition(ActionId.Toss, false, -Actions[23].InfoValues[1]);
            }
            if (Phase == 0 && (bool)Input)
            {
                Scalar                             limit                      = (Scalar)360;
                // Walking moves PosX by 3 per input unit and then keeps it between 40 and 360
                // units from the centre, on the side set by facing; for example, PosX -50 with
                // input -5 becomes -65.
                PosX += 3 * Input;
                if (Direction * ball.Facing > 0)
                {
                    PosX = MathUtil.Clamp( PosX, -limit,(Scalar)( - 40));
                }
                else
                {
                    PosX = MathUtil.Clamp( PosX,     (Scalar)40, limit);
                }
                // The forced hold keeps the ball in hand while walking, and the receiver's camera
                // X is recomputed for the new server position.
                ApplyHold(true);
                Game.Players[Game.ActiveIndex].ComputeCameraX(this, true);
            }
        }
    }
    /// <summary>
    /// Decides each tick whether the ball sits in the server's hand, is launched for the toss, or
    /// flies freely. The holder is cleared first, so every early return leaves the ball unheld.
    /// </summary>
    internal void                 ApplyHold               ( bool forced = false )
    {
        BallController                 ball                           = Game.Ball;
        ball.HoldingPlayer = null;
        if ((int)Game.no >= 3 || BoneHandL == null)
        {
            return;
        }
        // Outside a forced call, the toss window runs from InfoValues[3] to InfoValues[2]; the
        // first time step after InfoValues[3] launches the ball.
        if (!forced && Timeline.Action == ActionId.Toss && Timeline.Progress > Actions[23].InfoValues[3] && Timeline.Progress < Actions[23].InfoValues[2])
        {
            if (Timeline.Progress >= Actions[23].InfoValues[3] && Timeline.Progress < Actions[23].InfoValues[3] + CGameTe.FallbackTimeStep)
            {
                ball.PlaceBall(Velocity.X * Direction + PosX, Velocity.Y * Direction + PosY, Velocity.Z, false);
                ball.LastVelocity.X = (ball.LastVelocity.Y = (Scalar)0);
                // The upward speed is solved so the ball starts at height Velocity.Z over the toss
                // time, using a drag term and a flight time shortened by 1 + 1 / Cushion. It is
                // then scaled by 2.75 - Cushion.
                Scalar                             flightTime                     = Actions[23].InfoValues[2] - Actions[23].InfoValues[3];
                Scalar                             drag                           = 1 * ball.ServeLine * CourtScene.NetFrameA;
                drag /= flightTime * Tuning.Percent(BaseHeight) + 1;
                flightTime /= 1 + 1 / ball.Cushion;
                ball.LastVelocity.Z = (Tuning.Percent(50) * 978 * MathUtil.Square(flightTime) - Velocity.Z) / (flightTime - Tuning.Percent(50) * drag * MathUtil.Square(flightTime));
                ball.LastVelocity.Z *= Tuning.Percent(275) - ball.Cushion;
                ball.LaunchBall((Scalar)0, (Scalar)0, true, ShotType.Toss);
                ball.ResetState(true);
                ball.UpdateBall();
                return;
            }
            // Once launched, the ball keeps running its own physics while it has elapsed time or
            // sits below half the toss height, and is falling or below the toss height; otherwise
            // it drops through to being held.
            if (ball.ElapsedTime != 0 || ball.z < Velocity.Z * Tuning.Percent(50))
            {
                if (ball.PreviousVelocity.Z < 0 || ball.z < Velocity.Z)
                {
                    ball.UpdateBall();
                    return;
                }
            }
        }
        if (!Game.IsPaused2 || Game.ShowNet)
        {
            ball.HoldingPlayer = this;
            // The ball shows in hand only when not paused, not forced, and CooldownTimer is above
            // 1.
            ball.IsBallVisible = (!Game.IsPaused2 && !forced && Game.CooldownTimer > 1);
        }
        ball.ElapsedTime = (Scalar)0;
    }
    /// <summary>
    /// Puts the ball on the left hand bone, offset by Anchor2, and keeps its current visibility.
    /// </summary>
    internal void                 SnapToAnchor            ( )
    {
        FixedVector                    anchor;
        BallController                 ball                           = Game.Ball;
        GetBonePosition(BoneHandL, Anchor2, out anchor);
        ball.PlaceBall(anchor.X, anchor.Y, anchor.Z, ball.IsBallVisible);
    }
    /// <summary>
    /// ComputeHit with zero margin, discarding luck.
    /// </summary>
    internal bool                 RollOutcome             ( Scalar risk,  out Scalar power,  out Scalar spin )
    {
        Scalar                         luck;
        return ComputeHit(risk, out power, out spin, out luck, (Scalar)0);
    }
    /// <summary>
    /// Turns serve control, power and spin ratings plus a risk into a power value, a spin factor
    /// and a luck value in 0..1, and returns whether the random roll beats risk - margin.
    /// </summary>
    internal bool                 ComputeHit              ( Scalar risk, out Scalar power, out Scalar spin, out Scalar luck, Scalar margin )
    {
        Scalar                         control                        = WheelGrip(AnimationClip2.ServeControl,  true);
        Scalar                         strength                       = WheelGrip(AnimationClip2.ServePower,  true);
        spin = WheelGrip(AnimationClip2.ServeSpin, true);
        Scalar                         basePower                      = 100 + 106 * strength;
        Scalar                         safety;
        Scalar                         curve                          = Tuning.cmr(631);
        // Safety is 70% when control equals power. It rises toward 100% as control leads and drops
        // below 70% as power leads, and a control lead also steepens the curve exponent.
        if (control >= strength)
        {
            safety = 1 - Tuning.Percent(30) * MathUtil.Pow(Tuning.Percent(90), (control - strength) * Tuning.Percent(1750));
            curve += (control - strength) * Tuning.Percent(55);
        }
        else
        {
            safety = Tuning.Percent(70) * MathUtil.Pow(Tuning.cmr(875), (strength - control) * 10);
        }
        if (risk < 0)
        {
            risk = (1 + risk) * safety - risk;
        }
        else
        {
            risk = (Scalar)MathUtil.Max(safety, risk);
        }
        // Low safety widens spread and lowers expected power; a low risk (high chance) pushes
        // power back up, by at most 50% above expected.
        Scalar                         spread                         = 1 + Tuning.Percent(50) * MathUtil.Pow(1 - safety, curve);
        Scalar                         expected                       = basePower / spread;
        Scalar                         chance                         = 1 - risk;
        power = expected * (1 + Tuning.Percent(50) * MathUtil.Pow(chance, curve));
        control -= strength;
        Scalar                         roll                           = (Scalar)CGameTe.RandomSignedStep((Scalar)1,       Tuning.Percent(30)       );
        // skew is 1 when control equals power; a control lead gives a skew under 1, which bends
        // the rolled value toward the upper end of the range after the remap.
        Scalar                         skew                           = MathUtil.Log(MathUtil.Clamp(control, Tuning.Percent(-99), Tuning.Percent(99)) * Tuning.Percent(50) + Tuning.Percent(50)) /
                         MathUtil.Log(Tuning.Percent(50));
        // (roll + 1) >> 1 by precedence: the roll is mapped onto the upper half, raised to skew,
        // and spread back around zero.
        roll = 2 * (MathUtil.Pow(roll + 1 >> 1, skew) - Tuning.Percent(50));
        // strength is recomputed from final power, so spin compares the spin rating with the
        // effective power and not the raw rating.
        strength = (power - 100) / 106;
        // For example, spin equal to strength gives 2^-1 = 0.5, then sqrt(0.5 >> 1) = 0.5, then
        // 0.375, before the mass factor.
        spin = MathUtil.Pow((Scalar)2, (spin - strength) / Tuning.Percent(20) - 1);
        spin = MathUtil.Sqrt(spin >> 1);
        spin *= Tuning.Percent(75);
        spin *= 1 + Mass >> 1;
        // variance grows from 4% to 10% as chance rises to about 30%; negative rolls are damped to
        // 30% before changing power.
        Scalar                         variance                       = Tuning.Percent(4) + Tuning.Percent(6) * MathUtil.Min(Tuning.One, chance * Tuning.Percent(333));
        luck = (roll + 1) / 2;
        if (roll < 0)
        {
            roll *= Tuning.Percent(30);
        }
        power = power * (1 + roll * variance * Tuning.Percent(135));
        if ((bool)Brake)
        {
            power = power * ComputeSlip(Guard, strength);
        }
        if (Profile.Soul == PlayerRole.Computer && (bool)Bonus)
        {
            power = power * (1 + Bonus);
        }
        // A positive margin lowers the threshold, so a larger margin makes a true result more
        // likely.
        return (CGameTe.RandomFixedValue() > risk - margin);
    }
    /// <summary>
    /// Sets how deep the return is aimed, mirrored by Direction; computer players start from
    /// Speeds[ReplayFrame] and adjust for server strength against their own readiness.
    /// </summary>
    internal Scalar               ComputeTarget           ( AiController opponent )
    {
        ArcTarget.Y = (Scalar)Speeds[Game.ReplayFrame];
        if (Profile.Soul == PlayerRole.Computer)
        {
            Scalar                         returnSkill                    = WheelGrip(AnimationClip2.ReturnSkill,  false);
            Scalar                         reflexes                       = WheelGrip(AnimationClip2.Reflexes,  false);
            Scalar                         anticipation                   = ComputeGrip(AnimationClip2.Anticipation,  false);
            Scalar                         serve                          = opponent.ComputeGrip(AnimationClip2.ServePower,  false);
            // By precedence the three ratings are summed and then shifted right by one, and a
            // readiness lead over the serve counts half.
            Scalar                         readiness                      = returnSkill + reflexes + anticipation >> 2;
            if (Game.ReplayFrame != 0 && serve > 0)
            {
                serve *= Tuning.Percent(70);
            }
            Scalar                         gap                            = serve - readiness;
            if (gap < 0)
            {
                gap >>= 1;
            }
            int                 nearest                        = 1164;
            if (Game.ReplayFrame != 0)
            {
                nearest += (int)((1 - Game.ScratchX) * 125);
            }
            // The depth stays between nearest and 1800; nearest starts at 1164 and, when
            // ReplayFrame is non-zero, grows as ScratchX falls below 1.
            ArcTarget.Y = (Scalar)UnityEngine.Mathf.Clamp((int)(ArcTarget.Y + 450 * gap - Game.ScratchX * 50 + Tuning.gwg), nearest, 1800);
            ArcTarget.Y = MathUtil.LerpSigned( ArcTarget.Y,  Tuning.cmn( 1039 - Game.ReplayFrame * 100),  Tuning.cmn( 1800 - Game.ReplayFrame * 150),  Limits[6] * Tuning.Hundredth);
        }
        ArcTarget.Y *= Direction;
        return ArcTarget.Y;
    }
    /// <summary>
    /// Picks the X where the return is aimed across the court line at ArcTarget.Y. It sums two unit
    /// directions from the player, each widened on the facing side and the hand side, and projects
    /// that bisector onto ArcTarget.Y.
    /// </summary>
    internal Scalar               ComputeCameraX          ( AiController player, bool smooth = false )
    {
        BallController                 ball                           = Game.Ball;
        // This first estimate is kept when smoothing is on and the projected value differs from it
        // by 4 or less.
        ArcTarget.X = -player.PosX * Tuning.Percent(66) + (280 - Game.ReplayFrame * 64) * player.Direction * ball.Facing + Shift * Direction;
        FixedVector                    left                           = new FixedVector(-player.PosX, -(565 * player.Direction) - player.PosY, (Scalar)0);
        FixedVector                    right                          = new FixedVector(-player.PosX, left.Y, (Scalar)0);
        if (player.Direction * ball.Facing > 0)
        {
            right.X += CourtScene.BaseDelay;
        }
        else
        {
            left.X -= CourtScene.BaseDelay;
        }
        if (player.Direction * player.Toggles[HandIndex] > 0)
        {
            right.X += DampingFactor;
        }
        else
        {
            left.X -= DampingFactor;
        }
        left.Normalize();
        right.Normalize();
        FixedVector                    sum                            = left + right;
        Scalar                         cameraX                        = (ArcTarget.Y - player.PosY) * sum.X / sum.Y + player.PosX + Shift * Direction;
        cameraX *= Tuning.Percent(99);
        if (!smooth || MathUtil.Abs(ArcTarget.X - cameraX) > 4)
        {
            ArcTarget.X = cameraX;
        }
        return ArcTarget.X;
    }
    /// <summary>
    /// Sets the ball velocity so it reaches target from LastBouncePoint in a whole number of time
    /// steps. For example, a delay of 0 gives one step. Horizontal and vertical components use
    /// different drag divisors.
    /// </summary>
    internal void                 AimAt                   ( FixedVector target, Scalar delay )
    {
        BallController                 ball                           = Game.Ball;
        target -= ball.LastBouncePoint;
        Scalar                         flightTime                     = MathUtil.Floor( 1 + delay * CGameTe.PendingMenuAction) * CGameTe.FallbackTimeStep;
        Scalar                         drag                           = (Scalar)(1 * ball.ServeLine * CourtScene.NetFrameA);
        drag /= flightTime * 5 + 1;
        ball.LastVelocity.X = target.X / (flightTime - Tuning.Percent(50) * drag * MathUtil.Square( flightTime));
        ball.LastVelocity.Y = target.Y / (flightTime - Tuning.Percent(50) * drag * MathUtil.Square( flightTime));
        drag = (Scalar)(1 * ball.ServeLine * CourtScene.NetFrameA);
        drag /= flightTime * Tuning.Percent(125) + 1;
        // The vertical speed adds 0.5 * 978 * t^2 to the height gap before dividing by the
        // drag-corrected time.
        ball.LastVelocity.Z = (Tuning.Percent(50) * 978 * MathUtil.Square( flightTime) + target.Z) / (flightTime - Tuning.Percent(50) * drag * MathUtil.Square( flightTime));
    }
    /// <summary>
    /// Records a shot snapshot in one of two ring pools of 350 entries: contact 5 uses pool 0 and
    /// every other contact pool 1. replaceLast rewrites only the result of the previous entry
    /// without advancing the cursor.
    /// </summary>
    internal void                 SpawnEffect             ( int  contactId, ref FixedVector pos, ShotSnapshot.ShotResult result, bool  replaceLast = false )
    {
        int             poolIndex = (contactId == 5) ? 0 : 1;
        int             slot = PoolCursors[poolIndex];
        if (replaceLast)
        {
            slot--;
        }
        ShotSnapshot                     snapshot = Pool[poolIndex][slot % 350];
        if (!replaceLast)
        {
            // Location is stored mirrored by Direction so both ends share one frame, with Z raised
            // to at least ReferenceSpeed.
            snapshot.Location.X = Direction * pos.X;
            snapshot.Location.Y = Direction * pos.Y;
            snapshot.Location.Z = MathUtil.Max(CourtScene.ReferenceSpeed, pos.Z);
            PoolCursors[poolIndex]++;
            snapshot.Status.Set(((int)Game.Ball.Facing));
            if (result == ShotSnapshot.ShotResult.czh)
            {
                // For the czh result, Y is replaced by -5 times the sign of the stored Y.
                snapshot.Location.Y = MathUtil.Sign( snapshot.Location.Y) * -5;
            }
        }
        snapshot.Result = result;
    }
}
