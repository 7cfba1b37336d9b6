/*
 * Runs the points of a tennis-style match for four player slots, where slot index & 1 is the team
 * and slot ^ 2 is the partner. StartPoint clears per-point state and applies any pending status
 * effect. It then either stages a serve through PrepareServe, scripts an immediate serve toss when
 * MatchMode is 0, or resets the players and waits. PrepareServe places server, receiver and
 * partners and calls UpdateRankings, which feeds AddPressure from ranks, ratings and score.
 * UpdateFrame runs once per frame and dispatches on kq, so Service drives play until the first
 * bounce and then hands over to the rally.
 */
using UnityEngine;

internal partial class CourtScene {

    /// <summary>
    /// Clears per-point state and begins the next point. If beginServe is false, the players are
    /// reset and kq becomes wf. If MatchMode is nonzero, positioning is left to PrepareServe. If
    /// MatchMode is 0, a serve is launched at once: toss, recorded action and simulated shot.
    /// </summary>
    internal void StartPoint(bool beginServe = true, bool reserved = false) {
        // Snaps Camera to exactly +1 or -1; a zero sign counts as +1.
        Camera.Set(Camera.Sign >= 0 ? 1 : -1);
        int i;
        for (i = 0; i < 4; i++) {
            // Even slots (0, 2) face -Camera and odd slots (1, 3) face +Camera, so the two teams
            // always face each other.
            Players[i].Direction.Set((i & 1) == 0 ? -Camera : (int)Camera);
        }
        FrameParity = false;
        kt = SoundEffect.bas;
        ExpectedServer = 0;
        FirstServeFlag = true;
        IsCrowdVisible = true;
        AnimationIndex = -1;
        ForceTimeout = false;
        ApplauseTime = (Scalar)0;
        IsApplauseActive = false;
        ActionArgs[2] = -1;
        AimDistance = (Scalar)0;
        IsPaused = false;
        Ball.FadeTimer = 0f;
        this.ResetEffects();
        Ball.HitSide = Ball.BounceState = 0;
        Ball.TouchCount = 0;
        no = PlayState.xe;
        CGameSys.m_pCurrent.SetPause(false, 1);
        Ball.ElapsedTime = (Scalar)0;
        Ball.Orientation = Quaternion.identity;
        CooldownTimer = 0;
        // Past four points in the current game, the base BallFrameB value is scaled by four times
        // the step of MathUtil.Curve between the previous and current point total. At 4 or fewer
        // points the base value is kept.
        Scalar points = (Scalar)(GameScores2[0] + GameScores2[1]);
        BallFrameB = Tuning.cmn(1250);
        if (points > 4) {
            BallFrameB *= (MathUtil.Curve(points) - MathUtil.Curve(points - 1)) * 4;
        }
        CGameTe.ShowFormattedMessage(CourtNames[MatchMode]);
        // A pending status is applied to every occupied slot at most once, because it is cleared
        // to None after the loop. The scale defaults to 1 and changes per status kind.
        if (PendingStatus != ServeFlag.None) {
            Scalar scale = (Scalar)1;
            if (PendingStatus == ServeFlag.Break) {
                // Break is boosted to 125% only while GameScores[BallBoyCount] sums to zero.
                if ((GameScores[BallBoyCount][0] + GameScores[BallBoyCount][1]) == 0) {
                    scale = Tuning.Percent(125);
                }
            } else if (PendingStatus == ServeFlag.Resume) {
                // Resume is rewritten to Opening before it is applied, so players receive Opening
                // at 40% strength.
                PendingStatus = ServeFlag.Opening;
                scale = Tuning.Percent(40);
            } else if (PendingStatus == ServeFlag.Opening && (GameScores2[0] + GameScores2[1]) == 0 && ReplayFrame == 0) {
                if (!Ball.NetHit || no == PlayState.xe) {
                    scale = Tuning.Percent(200);
                }
            }
            for (i = 0; i < 4; i++) {
                if (Players[i].Profile.Soul != 0) {
                    Players[i].ApplyStatusScaled(PendingStatus, scale);
                }
            }
            PendingStatus = ServeFlag.None;
        }
        // NetHit is cleared only after the Opening check above has read it.
        Ball.NetHit = false;
        if (beginServe) {
            if (MatchMode != 0) {
                // Runs only when FlagCount and ActiveServes are both zero. ActiveServes is stored
                // four below its target, and UpdateRankings adds the 4 back. For example,
                // ServeTarget 7 stores 3 and gives a target of 7.
                if (FlagCount == 0 && ActiveServes == 0) {
                    if (BallBoyCount == ExtraGameCount && lm == TieBreak.Super) {
                        ActiveServes = LightLevel - 4;
                        MatchMode = 3;
                    } else {
                        ActiveServes = ServeTarget - 4;
                        MatchMode = 2;
                    }
                    // Receiver and left-side slots are saved here, before PrepareServe starts
                    // using them for this sequence.
                    SavedReceiver = ReceiverSlot;
                    ReturnScore = LeftSide;
                }
                kq = MatchPhase.wk;
                PointFrames = 0;
                PrepareServe();
            } else {
                // MatchMode 0 path. Slot 0 serves when it is not Human and slot 1 is not Computer;
                // otherwise slot 1 serves. The server is always slot 0 or 1.
                for (i = 0; i < 4; i++) {
                    Players[i].Reset(false);
                }
                int first = (Players[0].Profile.Soul != PlayerRole.Human && Players[1].Profile.Soul != PlayerRole.Computer) ? 0 : 1;
                int serverIndex = first;
                AiController server = Players[serverIndex];
                CGameTe.ReplayController.Reset();
                Scalar value;
                // Places the server 1300 units deep on its own side. X is 256 when Flags2 is set
                // for that team, else 0, mirrored by Direction.
                server.ArcTarget.y = value = (Scalar)(1300 * server.Direction);
                server.PosY = value;
                server.ArcTarget.x = value = (Scalar)(Flags2[serverIndex] ? (256 * server.Direction) : 0);
                server.PosX = value;
                // The ball starts at the server's toss-hand x offset, 1250 deep, at height 120.
                Ball.PlaceBall(server.PosX + server.GetHandOffset(ActionId.ServeToss).x * server.Direction, (Scalar)(1250 * server.Direction), (Scalar)(120), false);
                kq = MatchPhase.Rally;
                server.Activity = PhaseKind.Feeding;
                // The toss animation begins at a negative offset taken from the first action's
                // info value. The pose is then played and the animator updated with zero time, so
                // it is correct on the first frame.
                server.Timeline.BeginTransition(ActionId.ServeToss, false, -server.Actions[0].InfoValues[0]);
                server.PlayAnimation(false);
                server.Animator.Animator.Update(0f);
                Ball.Side.Set(-server.Direction);
                RecordAction(server, 0, AiController.ActionKind.Serve, -1, 1, 0, 0, false);
                server.SlowTimer = server.SlowFactor = 0f;
                // serverIndex is 0 or 1, so the receiving slots are the other team's pair:
                // receiver and receiver + 2.
                int receiver = (serverIndex & 1) ^ 1;
                ShotSettings shot = AiController.Owner;
                server.FillCameraData(shot, SteerCommand.Serve);
                // (1 - Direction) / 2 maps Direction +1 to team 0 and -1 to team 1. When that
                // team's Flags2 is set, the aim starts mirrored to the server's x.
                shot.Confidence = Flags2[(1 - (int)server.Direction) / 2] ? -server.PosX : Tuning.Zero;
                shot.Luck = -1829 * server.Direction * Tuning.gwg;
                shot.Precision = (Scalar)(100);
                shot.Speed = (Scalar)(95);
                shot.Grip = 1;
                // Aim components get random offsets scaled by 100 and mirrored by Direction. The
                // speed ends as 90 plus a random multiple of BaseStep.
                shot.Confidence += ((CGameTe.RandomFixedValue() - Tuning.gwg) * 100 * server.Direction);
                shot.Luck += (CGameTe.RandomFixedValue() * 100 * server.Direction);
                shot.Precision = Tuning.gwg;
                shot.Speed = (90 + (CGameTe.RandomFixedValue() * BaseStep));
                server.SimulateStep(shot, shot.Speed, (Scalar)(BaseStep), (Scalar)(0), ContactKind.Flat);
                Ball.ResetState(true);
                Players[receiver].ReadyToReceive();
                Players[receiver + 2].ReadyToReceive();
                CGameTe.PlaySound(SoundEffect.ud, (int)(Ball.X / 16), true, 0, -1, 1f);
            }
            // ElapsedTime is advanced by DefaultLayers plus any BonusScore, and the bonus is
            // consumed. A nonzero ReplayFrame adds 5 more.
            if (MatchMode == 0 || ReplayFrame == 0) {
                ElapsedTime = ElapsedTime + DefaultLayers + BonusScore;
                BonusScore = 0;
            }
            if (ReplayFrame != 0) {
                ElapsedTime += 5;
            }
        } else {
            // beginServe false path: players are reset with true, and LocalSeed is set 500 clock
            // units ahead. The ball is parked at the serve spot with zero previous velocity.
            for (i = 0; i < 4; i++) {
                Players[i].Reset(true);
            }
            LocalSeed = (CGameTe.GameClock + 500).cly();
            kq = MatchPhase.wf;
            Ball.ResetToServe();
            Ball.PreviousVelocity.x = Ball.PreviousVelocity.y = Ball.PreviousVelocity.z = (Scalar)(0);
        }
        // Keys 0 to 4 are refreshed. When MatchMode is 0, keys 1 and 4 are skipped. Key 4 becomes
        // 4 or 9 depending on which way FaultPlayer faces, and it is the only one passed false.
        for (i = 0; i < 5; i++) {
            if (MatchMode != 0 || (i != 1 && i != 4)) {
                if (i == 4) {
                    AnimationKey key = (AnimationKey)(i + (Players[FaultPlayer].Direction > 0 ? 5 : 0));
                    this.iv(key, ActionId.yz, false);
                } else {
                    this.iv((AnimationKey)i, ActionId.yz, true);
                }
            }
        }
        ks = SoundEffect.fus;
        // A full collection is forced before the game clock reset, so its time elapses before the
        // new clock starts.
        System.GC.Collect();
        CGameSys.ResetGameClock();
    }

    /// <summary>
    /// Recomputes per-team rank and rating averages, sets catch-up learning for the favourite when
    /// ranks differ enough, and then adds score-driven pressure through AddPressure.
    /// </summary>
    internal void UpdateRankings() {
        bool allRanked = true;
        for (int i = 0; i < 4; i++) {
            AiController player = Players[i];
            if (player.Profile.Soul == 0) {
                continue;
            }
            player.UpdateFormModifiers();
            if (player.Style.TourNum == -1) {
                allRanked = false;
            }
            // Slots 0 and 1 set their team's values, and slots 2 and 3 average into them. In
            // doubles a team value is therefore the mean of both partners. Empty slots are
            // skipped.
            if (i >= 2) {
                BoardIndices[i & 1] = (BoardIndices[i & 1] + player.Style.Rank) / 2;
                ClipFrames[i & 1] = (ClipFrames[i & 1] + player.Rating) / 2;
            } else {
                BoardIndices[i] = player.Style.Rank;
                ClipFrames[i] = player.Rating;
            }
        }
        // If any occupied player has TourNum -1, the gap is forced to 0 and the catch-up step is
        // skipped.
        int rankGap = allRanked ? (BoardIndices[0] - BoardIndices[1]) : 0;
        if (Mathf.Abs(rankGap) >= BaseStep) {
            // A negative gap means team 0 has the smaller rank number, so team 1 is the underdog.
            // For example, ranks 5 and 60 give -55, underdog 1, and favourites in slots 0 and 2.
            int underdog = (rankGap < 0) ? 1 : 0;
            for (int k = underdog ^ 1; k < 4; k += 2) {
                AiController favourite = Players[k];
                if (favourite.Profile.Soul == 0) {
                    continue;
                }
                // A favourite whose Ladder value is below the underdog's gets neither change.
                if (Ladder[k & 1] < Ladder[underdog]) {
                    continue;
                }
                // Only a rating lead of at least LastHit sets SecondLearnScale. A smaller lead
                // resets it to zero.
                Scalar gap = favourite.Rating - ClipFrames[underdog];
                if (gap >= LastHit) {
                    // The random roll is raised to a power taken from stat 29 divided by BaseStep,
                    // then multiplied by a weight proportional to the rating gap.
                    Scalar limit = favourite.Stats[29] / BaseStep;
                    Scalar weight = gap * AiController.CatchUpRate;
                    Scalar roll = CGameTe.RandomFixedValue();
                    roll = MathUtil.Pow(roll, limit);
                    // A nonzero SecondLearnScale moves halfway toward the new value instead of
                    // being replaced.
                    if (favourite.SecondLearnScale) {
                        favourite.SecondLearnScale = MathUtil.Lerp(favourite.SecondLearnScale, (roll * weight / favourite.Rating), Tuning.Percent(50));
                    } else {
                        favourite.SecondLearnScale = roll * weight / favourite.Rating;
                    }
                    favourite.StressLevel += roll.ToFloat() * AttritionMax;
                } else {
                    favourite.SecondLearnScale = (Scalar)(0);
                }
            }
        }
        // The team indices come from ReceiverSlot and LeftSide, reduced to 0 or 1.
        int serveTeam = ReceiverSlot & 1;
        int returnTeam = LeftSide & 1;
        // Nonzero ActiveServes selects point-based pressure against target = ActiveServes + 4.
        // With target 7, a 6-4 lead pressures the trailing team. Level scores of 9-9 or more hit
        // the third branch.
        if (ActiveServes != 0) {
            int target = ActiveServes + 4;
            if (GameScores2[serveTeam] >= (target - 1) && GameScores2[serveTeam] > GameScores2[returnTeam]) {
                this.AddPressure(returnTeam, Tuning.Percent(BaseTimeOffset));
            } else if (GameScores2[returnTeam] >= (target - 1) && GameScores2[returnTeam] > GameScores2[serveTeam]) {
                this.AddPressure(serveTeam, Tuning.Percent(DefaultLayers));
            } else if (GameScores2[serveTeam] >= (target + 2) && GameScores2[serveTeam] == GameScores2[returnTeam]) {
                this.AddPressure(serveTeam, Tuning.Percent(8));
            }
        } else {
            // When BallBoyCount equals ExtraGameCount, a team with at least 6 games that leads
            // puts 40% or 20% on its opponent. Otherwise the team with the lower Ladder value is
            // pressured by BaseStep percent.
            if (BallBoyCount == ExtraGameCount) {
                if (GameScores[BallBoyCount][serveTeam] >= 6 && GameScores[BallBoyCount][serveTeam] > GameScores[BallBoyCount][returnTeam]) {
                    this.AddPressure(returnTeam, Tuning.Percent(40));
                } else if (GameScores[BallBoyCount][returnTeam] >= 6 && GameScores[BallBoyCount][returnTeam] > GameScores[BallBoyCount][serveTeam]) {
                    this.AddPressure(serveTeam, Tuning.Percent(20));
                }
            } else if (Ladder[serveTeam] < Ladder[returnTeam]) {
                this.AddPressure(serveTeam, Tuning.Percent(BaseStep));
            }
            // A game lead of 1 or 2 pressures the trailing side, and a deficit of 2 or 3 pressures
            // the serve team. Each amount is scaled by the rating balance.
            if (GameScores[BallBoyCount][serveTeam] >= (GameScores[BallBoyCount][returnTeam] + 1) && GameScores[BallBoyCount][serveTeam] <= (GameScores[BallBoyCount][returnTeam] + 2)) {
                // Both ratings are floored at Epsilon so the division cannot be by zero. The ratio
                // is folded to at most 1, so 80 against 100 and 100 against 80 both give 0.8
                // before smoothing.
                Scalar balance = MathUtil.Max(Tuning.Epsilon, ClipFrames[0]) / MathUtil.Max(Tuning.Epsilon, ClipFrames[1]);
                balance = balance < (Scalar)(1) ? balance : (Scalar)(1) / balance;
                balance = MathUtil.Smooth(balance);
                this.AddPressure(returnTeam, Tuning.Percent(DefaultLayers) * balance);
            } else if (GameScores[BallBoyCount][serveTeam] <= (GameScores[BallBoyCount][returnTeam] - 2) && GameScores[BallBoyCount][serveTeam] >= (GameScores[BallBoyCount][returnTeam] - 3)) {
                Scalar balance = MathUtil.Max(Tuning.Epsilon, ClipFrames[0]) / MathUtil.Max(Tuning.Epsilon, ClipFrames[1]);
                balance = balance < (Scalar)(1) ? balance : (Scalar)(1) / balance;
                balance = MathUtil.Smooth(balance);
                this.AddPressure(serveTeam, Tuning.Percent(BaseStep) * balance);
            } else if (GameScores[BallBoyCount][serveTeam] == (GameScores[BallBoyCount][returnTeam] - 1) && GameScores[BallBoyCount][returnTeam] >= 5 && BallBoyCount != ExtraGameCount) {
                this.AddPressure(serveTeam, Tuning.Percent(5));
            }
        }
    }

    /// <summary>
    /// Adds pressure to both slots of a team, team and team + 2, skipping empty ones. Only the part
    /// of amount above the player's Composure counts, multiplied by PressureFactor. For example,
    /// 20% against Composure 5% with factor 2 gives a 30% gain.
    /// </summary>
    internal void AddPressure(int team, Scalar amount) {
        for (int i = team; i < 4; i += 2) {
            AiController player = Players[i];
            if (player.Profile.Soul == 0) {
                continue;
            }
            Scalar gain = MathUtil.Max(Tuning.Zero, (amount - player.Composure) * player.PressureFactor);
            // LearnScale grows by the gain but never past 75%. Negative gains are clipped to zero
            // on the line above, so pressure never lowers it.
            player.LearnScale = MathUtil.Min(Tuning.Percent(75), player.LearnScale + gain);
            player.StressLevel += 100f * gain.ToFloat();
        }
    }

    /// <summary>
    /// Moves the stored depth for the active slot, or its partner, part of the way from the current
    /// |PosY| toward a fixed depth. The result is saved under the current ReplayFrame index.
    /// Computer players are left unchanged.
    /// </summary>
    internal void SetTargetPosition(bool partner = false) {
        AiController player = Players[partner ? (ActiveIndex ^ 2) : ActiveIndex];
        if (player.Profile.Soul == PlayerRole.Computer) {
            return;
        }
        Scalar depth = partner ? (Scalar)(150) : player.Profile.Soul == PlayerRole.Computer ? (Scalar)(1289) : (Scalar)(840);
        // Lerps with the fraction 1 / (1 + cmr(1689)). The partner target is 150 and the player's
        // own target is 840.
        Scalar target = MathUtil.Lerp(MathUtil.Abs(player.PosY), depth, 1 / (1 + Tuning.cmr(1689)));
        if (!partner) {
            player.Speeds[ReplayFrame] = target.cly();
            // Only when Flags2 is set for the player's team does the call recurse once for the
            // partner. That inner call cannot recurse again, because partner is true.
            if (Flags2[player.Index & 1]) {
                SetTargetPosition(true);
            }
        } else {
            player.PartnerDepths[ReplayFrame] = target.cly();
        }
    }

    /// <summary>
    /// Sets up a serve: chooses the server (FaultPlayer) and receiver (ActiveIndex) when newGame is
    /// true, then places all players and the ball and starts their ready animations. A false
    /// newGame keeps ReplayFrame, FaultPlayer and ActiveIndex, as used for a let or a receiver
    /// swap.
    /// </summary>
    internal void PrepareServe(bool newGame = true) {
        this.ResetEffects();
        no = PlayState.wy;
        CooldownTimer = 0;
        if (newGame) {
            // A pending mode held in CGameTe.eud is applied once and then reset to bdo.
            if (CGameTe.eud != ReplayKind.bdo) {
                CGameTe.SetCurrentMode(CGameTe.eud);
                CGameTe.eud = ReplayKind.bdo;
            }
            ReplayFrame = 0;
            // When Flags2 is set for the team, the slot itself serves. Otherwise the team index,
            // slot 0 or 1, serves.
            if (Flags2[ReceiverSlot & 1]) {
                FaultPlayer = ReceiverSlot;
            } else {
                FaultPlayer = ReceiverSlot & 1;
            }
            if (Flags2[LeftSide & 1]) {
                // Addition binds tighter than &, so this is ((LeftSide + 1 - Facing) & 3) ^
                // ScoreCounts[team]. For example, LeftSide 1 with Facing 1 gives 1, and a
                // ScoreCounts value of 2 turns that into slot 3.
                ActiveIndex = (LeftSide + (1 - (int)Ball.Facing) & 3) ^ ScoreCounts[LeftSide & 1];
                AiController candidate = Players[ActiveIndex];
                AiController candidatePartner = Players[ActiveIndex ^ 2];
                // Only in the first two games with no points scored does a human on the receiving
                // team get a timed choice. LocalSeed is set 10000 ahead, and Service runs the
                // countdown while no is AwaitingPlayer.
                if ((GameScores[BallBoyCount][0] + GameScores[BallBoyCount][1]) <= 1 && (GameScores2[0] + GameScores2[1]) == 0) {
                    if (candidate.Profile.Soul == PlayerRole.Human || candidatePartner.Profile.Soul == PlayerRole.Human) {
                        Helpers.Settings.SetString("Intern", "IGM_Param1", (candidate.Profile.Soul == PlayerRole.Human ? candidate : candidatePartner).Style.Name);
                        LocalSeed = (CGameTe.GameClock + 10000).cly();
                        no = PlayState.AwaitingPlayer;
                    }
                }
            } else {
                ActiveIndex = LeftSide & 1;
            }
            // The receiver's aim timer starts at -1000.
            Players[ActiveIndex].AimTimer = -1000;
            // At 0-0 in the game, the serve cue is disabled and the board state is refreshed.
            if (GameScores2[0] == 0 && GameScores2[1] == 0) {
                AllowServeCue = false;
                this.UpdateBoardState(true);
            }
            ElapsedTime2 = 0;
        }
        AiController server = Players[FaultPlayer];
        AiController receiver = Players[ActiveIndex];
        PointFrames = 0;
        Aim.Aiming = AimMode.Off;
        Ball.ResetToServe();
        Ball.NetHit = false;
        Ball.Side.Set(0);
        Ball.ElapsedTime = (Scalar)(0);
        Ball.HitSide = Ball.BounceState = 0;
        IsReplay = false;
        for (int i = 0; i < 4; i++) {
            Players[i].Reset(true);
        }
        this.UpdateRankings();
        for (int i = 0; i < 4; i++) {
            AiController player = Players[i];
            if (player.Profile.Soul != 0) {
                player.SimulateRun();
            }
        }
        CGameTe.ShowFormattedMessage(BoardNames[ReplayFrame]);
        // A human server's x comes from Counters[Facing + 1 + ReplayFrame]. With Facing 1 and
        // ReplayFrame 0 that reads Counters[2], which ResetStats sets to -100. A computer server
        // stands at -175 with Flags2 or -100 without, mirrored by Direction and Facing.
        if (server.Profile.Soul == PlayerRole.Human) {
            server.PosX = (Scalar)(server.Counters[(int)Ball.Facing + 1 + ReplayFrame] * server.Direction);
        } else {
            server.PosX = (Scalar)((Flags2[FaultPlayer & 1] ? -175 : -100) * server.Direction * Ball.Facing);
        }
        Scalar value;
        // The server's position is copied into LastBouncePoint and ArcTarget, so the ball and
        // movement target start where the server stands.
        Ball.LastBouncePoint.x = value = server.PosX;
        server.ArcTarget.x = value;
        value = (Scalar)(1189 * server.Direction);
        server.PosY = value;
        Ball.LastBouncePoint.y = value;
        server.ArcTarget.y = value;
        if (Flags2[FaultPlayer & 1]) {
            AiController serverPartner = Players[FaultPlayer ^ 2];
            value = (Scalar)(350 * serverPartner.Direction * Ball.Facing);
            serverPartner.PosX = value;
            serverPartner.ArcTarget.x = value;
            value = (Scalar)(380 * serverPartner.Direction);
            serverPartner.PosY = value;
            serverPartner.ArcTarget.y = value;
        }
        // The receiver's depth is computed before its x, and both are computed from the server's
        // placement.
        receiver.PosY = receiver.ComputeTarget(server);
        receiver.PosX = receiver.ComputeCameraX(server, false);
        if (Flags2[ActiveIndex & 1]) {
            AiController receiverPartner = Players[ActiveIndex ^ 2];
            value = (Scalar)(200 * receiverPartner.Direction * Ball.Facing);
            receiverPartner.PosX = value;
            receiverPartner.ArcTarget.x = value;
            // The receiving partner's depth is read from the PartnerDepths entry for the current
            // ReplayFrame, which SetTargetPosition updates.
            value = (Scalar)(receiverPartner.PartnerDepths[ReplayFrame] * receiverPartner.Direction);
            receiverPartner.PosY = value;
            receiverPartner.ArcTarget.y = value;
        }
        ArrowFrame = (Scalar)(0);
        server.Activity = PhaseKind.Serving;
        receiver.Timeline.BeginTransition(ActionId.ReceiveReady, false, (Scalar)(0));
        // With HasBackhandOverride set, the alternate serve pose starts at a negative offset taken
        // from action 23.
        if (HasBackhandOverride) {
            server.Timeline.BeginTransition(ActionId.ServeAlternate, false, -server.Actions[23].InfoValues[1]);
        } else {
            server.Timeline.BeginTransition(ActionId.ServeReady, false, (Scalar)(0));
        }
        for (int i = 0; i < 4; i++) {
            AiController player = Players[i];
            if (player.Profile.Soul != 0) {
                player.SetLookTarget(-1);
                player.UpdatePose(true);
            }
        }
        if (IsPaused2) {
            ReplayFlag = true;
        }
    }

    /// <summary>
    /// Shows the last ball speed, multiplied by NetFrameA, in two bindings. Each is rounded by
    /// adding 0.5 before truncating: 100.6 shows 101, and 100.6 × 0.621 = 62.47 shows 62.
    /// </summary>
    internal void UpdateSpeedDisplay() {
        RightFrame = Ball.LastVelocity.Length() * NetFrameA;
        CGameTe.ButtonBinding03.SetValue((double)(int)(RightFrame.ToFloat() * 0.621f + 0.5f));
        CGameTe.ButtonBinding02.SetValue((double)(int)(RightFrame.ToFloat() + 0.5f));
    }

    /// <summary>
    /// Restores default positioning tables for every slot. Counters become 100, 100, -100, -100.
    /// Speeds become 1439 and 1314 for indices 0 and 1, and both PartnerDepths become 590.
    /// </summary>
    internal void ResetStats(bool reserved = false) {
        for (int i = 0; i < 4; i++) {
            AiController player = Players[i];
            player.Counters[0] = player.Counters[1] = (100);
            player.Counters[2] = player.Counters[3] = (-100);
            for (int k = 0; k < 2; k++) {
                player.Speeds[k] = (1439 - k * 125);
                player.PartnerDepths[k] = (590);
            }
        }
    }

    /// <summary>
    /// Advances the match by one frame. It returns false only when demo playback cannot read the
    /// next frame; every other path returns true.
    /// </summary>
    internal bool UpdateFrame() {
        if (!IsPaused2) {
            if (GameMode.fyf == GameMode.MatchPhase.Online) {
                // Online only: the input slots for this frame are cleared. CooldownTimer &
                // CrowdSlots works as a ring index when CrowdSlots is one less than a power of
                // two, such as 7 giving slots 0 to 7.
                foreach (ActionState slot in ButtonSlots[CooldownTimer & CrowdSlots]) {
                    slot.ResetAll();
                }
                for (int i = 0; i < 4; i++) {
                    AiController player = Players[i];
                    if (player.Profile.Soul != 0) {
                        foreach (ActionState playerSlot in player.ActionSlots[CooldownTimer & CrowdSlots]) {
                            playerSlot.ResetAll();
                        }
                    }
                }
            }
            // GiveUpTeam starts as the injured player's team. A human world-tour entrant with
            // TrainWhenInjured enabled keeps playing instead: skill 26 gains 5, capped at 100, and
            // GiveUpTeam returns to -1.
            if (InjuredPlayer >= 0) {
                AiController injured = Players[InjuredPlayer];
                GiveUpTeam = InjuredPlayer & 1;
                if (injured.Style.TourNum != -1) {
                    TournamentEntry entry = CGame.WorldTour.GetEntrant(injured.Style.TourNum);
                    if (entry.Human) {
                        bool retire = !Helpers.Settings.GetBool("WT_Intern", "TrainWhenInjured", false);
                        if (!retire) {
                            Player record = CGame.WorldTour.GetPlayer(injured.Style.TourNum);
                            record.Skill[26] = Mathf.Min(100f, record.Skill[26] + 5f);
                            injured.fhq = Scalar.FromFloat(CGame.WorldTour.GetCoachSlot(entry).GetInjuryEfficiency());
                            GiveUpTeam = -1;
                        }
                    }
                }
                if (GiveUpTeam != -1) {
                    // & binds tighter than ^, so the opposing team is passed. For example, an
                    // injured slot 2 is team 0, so team 1 is passed.
                    this.EndMatch(InjuredPlayer & 1 ^ 1, true);
                }
            }
        }
        if (CGameSys.m_DemoMode == DemoMode.Playback && !this.ReadFrame()) {
            return false;
        }
        // Each computer slot that wants a boost sets bit i. For example, slots 1 and 3 give a
        // BoostMask of 10.
        if (RoundIndex > 0) {
            BoostMask = 0;
            for (int i = 0; i < 4; i++) {
                AiController player = Players[i];
                if (player.Profile.Soul == PlayerRole.Computer) {
                    BoostMask |= (player.WantsBoost(null, false) ? 1 : 0) << i;
                }
            }
        }
        // Incremented before the ghost write below, so this frame's ghost lands one ring slot past
        // the input slots just cleared.
        CooldownTimer++;
        FrameParity = !FrameParity;
        // Both timers are published before they advance, so the bindings show the value at the
        // start of the frame.
        CGameTe.ButtonBinding24.SetValue((double)ArrowFrame.ToFloat());
        ArrowFrame += CGameTe.FallbackTimeStep;
        CGameTe.ButtonBinding25.SetValue((double)ElapsedTime2);
        ElapsedTime2 += CGameSys.m_SecondByFrame;
        // A timed ramp from CameraAngle lasting CameraDistance, with ramps of length CameraPanX.
        // It rises from -1 to 0 as sin(t·π/2) − 1, holds at 0, then falls back toward -1. Halfway
        // up it shows about -0.293. At the end it reads -1 and is disabled by CameraAngle = -1.
        if (CameraAngle != -1) {
            float now = CGameTe.GameClock.ToFloat();
            if (now >= CameraAngle + CameraDistance) {
                CGameTe.ButtonBinding07.SetValue((double)(-1));
                CameraAngle = -1;
            } else if (now >= CameraAngle + CameraDistance - CameraPanX) {
                float fadeOut = (now - (CameraAngle + CameraDistance - CameraPanX)) / CameraPanX;
                CGameTe.ButtonBinding07.SetValue((double)(Mathf.Sin((fadeOut + 1) * Mathf.PI * 0.5f) - 1));
            } else if (now < CameraAngle + CameraPanX) {
                float fadeIn = (now - CameraAngle) / CameraPanX;
                CGameTe.ButtonBinding07.SetValue((double)(Mathf.Sin(fadeIn * Mathf.PI * 0.5f) - 1));
            } else {
                CGameTe.ButtonBinding07.SetValue((double)(0));
            }
        }
        Ball.FadeTimer -= Time.deltaTime;
        if (CrowdNoise != 0) {
            for (int i = 0; i < 4; i++) {
                AiController player = Players[i];
                if (player.Profile.Soul != PlayerRole.Human) {
                    continue;
                }
                // Human inputs for this frame are stored in the ghost ring.
                AiController.GhostFrame frame = player.Ghost[CooldownTimer & CrowdSlots];
                frame.ShotType = (sbyte)(player.Phase);
                frame.DirectionX = (sbyte)(int)player.Input;
                frame.DirectionY = (sbyte)(int)player.Heading2;
                frame.StartValue = player.BaseLeftCode;
                frame.EndValue = player.BaseRightCode;
                frame.Duration = player.BaseFrontCode;
                // The human server before PlayState.xe gets min(BaseStep, CrowdNoise). Everyone
                // else gets (CrowdNoise × 75 − 66) / 100 − 2, clamped to between 0 and
                // DefaultLayers. For example, CrowdNoise 10 gives 4 under integer arithmetic.
                player.Frames = FaultPlayer == player.Index && no < PlayState.xe ? Mathf.Min(BaseStep, CrowdNoise) : Mathf.Clamp((CrowdNoise * 75 - 66) / 100 - 2, 0, DefaultLayers);
                if (Ball.TouchCount == 1 && player.Index == ActiveIndex) {
                    // On the first touch the active slot's value is halved, rounding up, so 5
                    // becomes 3.
                    player.Frames = (player.Frames + 1) >> 1;
                }
            }
        }
        // kq values not listed here do nothing.
        switch (kq) {
        case MatchPhase.wk:
            Service();
            break;
        case MatchPhase.Rally:
            this.UpdateBall();
            break;
        case MatchPhase.wf:
            this.Tick();
            break;
        case MatchPhase.wd:
            // Until LocalSeed is reached the ball keeps updating. Afterwards, the quit reason is
            // written, the MatchEnd menu is opened, the system is stopped and kq moves to we, so
            // this runs once.
            if (CGameTe.GameClock >= LocalSeed) {
                if (GameMode.fyf == GameMode.MatchPhase.Online || GameMode.fyf == GameMode.MatchPhase.Lan) {
                    // TrialTimeLeft values map to codes: -3 (LAN only) to 2, 0 to 3 and -2 to 4.
                    // Any other value stores true exactly when (GiveUpTeam != 0) matches IsGuest.
                    if (GameMode.fyf == GameMode.MatchPhase.Lan && CGameTe.TrialTimeLeft == -3f) {
                        Helpers.Settings.SetUInt("NW_Intern", "OtherQuit", 2ul);
                    } else if (CGameTe.TrialTimeLeft == 0f) {
                        Helpers.Settings.SetUInt("NW_Intern", "OtherQuit", 3ul);
                    } else if (CGameTe.TrialTimeLeft == -2f) {
                        Helpers.Settings.SetUInt("NW_Intern", "OtherQuit", 4ul);
                    } else {
                        Helpers.Settings.SetBool("NW_Intern", "OtherQuit", !(GiveUpTeam == 0) == GameMode.IsGuest);
                    }
                    Helpers.Settings.SetUInt("NW_Intern", "OtherPeerState", 0ul);
                } else {
                    Helpers.Settings.SetNumber("NW_Intern", "OtherQuit", 0f);
                }
                if (CGameTe.OpenMenu("MatchEnd")) {
                    Helpers.Settings.SetNumber("Intern", "Replay", CGameTe.ReplayController.SnapshotCount != 0 ? 1 : 0);
                }
                CGameSys.m_pCurrent.Stop(null);
                kq = MatchPhase.we;
            } else {
                this.UpdateBall();
            }
            break;
        case MatchPhase.wg:
            this.UpdateBall();
            // Once LocalSeed is reached, kq takes the value held in kr.
            if (CGameTe.GameClock >= LocalSeed) {
                kq = kr;
            }
            break;
        }
        if (AnimationIndex != -1) {
            // && binds tighter than ||, so the branch runs for kq wd regardless of the other
            // conditions. It also runs when no is xe and either kq is wf or, outside MatchMode 0,
            // HitSide is 2.
            if (no == PlayState.xe && (kq == MatchPhase.wf || (MatchMode != 0 && Ball.HitSide == 2)) || kq == MatchPhase.wd) {
                for (int i = 0; i < 4; i++) {
                    AiController player = Players[i];
                    if (player.Profile.Soul != PlayerRole.Human || (player.Activity != 0 && player.Activity != PhaseKind.Feeding)) {
                        continue;
                    }
                    // Only human players standing in Phase 3 with an action below CrowdSlots
                    // react. The team that differs from AnimationIndex uses the Lose poses and the
                    // other team uses the Win poses.
                    if ((int)player.Timeline.Action < CrowdSlots && player.Phase == 3) {
                        CameraSettings.Set(-player.Direction);
                        if ((i & 1) != AnimationIndex) {
                            // Only a pure stick direction triggers a pose: back or forward from
                            // Heading2 when Input is zero, left or right from Input when Heading2
                            // is zero. A diagonal triggers nothing.
                            if (!player.Input) {
                                if ((player.Heading2 * CameraSettings) < 0) {
                                    player.Timeline.BeginTransition(ActionId.LoseBack, true, (Scalar)(0));
                                } else if ((player.Heading2 * CameraSettings) > 0) {
                                    player.Timeline.BeginTransition(ActionId.LoseForward, true, (Scalar)(0));
                                }
                            } else if (!player.Heading2) {
                                // For left and right, the facing-based sign is also multiplied by
                                // Toggles[BaseTimeOffset], which can flip or zero it.
                                CameraSettings.Sign *= (sbyte)(int)player.Toggles[BaseTimeOffset];
                                if ((player.Input * CameraSettings) < 0) {
                                    player.Timeline.BeginTransition(ActionId.LoseLeft, true, (Scalar)(0));
                                } else if ((player.Input * CameraSettings) > 0) {
                                    player.Timeline.BeginTransition(ActionId.LoseRight, true, (Scalar)(0));
                                }
                            }
                        } else {
                            if (!player.Input) {
                                if ((player.Heading2 * CameraSettings) < 0) {
                                    player.Timeline.BeginTransition(ActionId.WinBack, true, (Scalar)(0));
                                } else if ((player.Heading2 * CameraSettings) > 0) {
                                    player.Timeline.BeginTransition(ActionId.WinForward, true, (Scalar)(0));
                                }
                            } else if (!player.Heading2) {
                                CameraSettings.Sign *= (sbyte)(int)player.Toggles[BaseTimeOffset];
                                if ((player.Input * CameraSettings) < 0) {
                                    player.Timeline.BeginTransition(ActionId.WinLeft, true, (Scalar)(0));
                                } else if ((player.Input * CameraSettings) > 0) {
                                    player.Timeline.BeginTransition(ActionId.WinRight, true, (Scalar)(0));
                                }
                            }
                        }
                    }
                }
            }
        }
        if (!IsPaused2) {
            if (CGameSys.m_DemoMode == DemoMode.Playback) {
                ApplyDemoFrame();
            } else {
                HandleCheats(false);
                if (CGameSys.m_DemoMode == DemoMode.bcj) {
                    this.RecordFrame(false);
                }
            }
            // A set ApplauseTime that has come due takes priority. Only otherwise does
            // ApplauseTimer fire its cue and clear itself.
            if (ApplauseTime && ApplauseTime <= CGameTe.GameClock) {
                Applause();
            } else if (ApplauseTimer > 0 && ApplauseTimer < CGameTe.GameClock) {
                ResolveSkillType(SoundEffect.uj, -1);
                ApplauseTimer = (Scalar)(0);
            }
            if (ExtraCueTime > 0 && ExtraCueTime < CGameTe.GameClock) {
                CGameTe.PlaySound((SoundEffect)(ExtraCueId), ExtraCueVolume, true, 0, -1, 1f);
                ExtraCueTime = (Scalar)(0);
            }
            // IsMuted keeps InjuredPlayer for one more frame; without it, the injury is cleared
            // after this frame.
            if (!IsMuted) {
                InjuredPlayer = -1;
            } else {
                IsMuted = false;
            }
        }
        this.UpdateClock();
        // The HUD stats are skipped for unpaused online frames with CrowdNoise set outside kq wd
        // and we. Otherwise they update when unpaused, or when ShowNet is set.
        if (!IsPaused2 && CrowdNoise != 0 && GameMode.fyf == GameMode.MatchPhase.Online && kq != MatchPhase.wd && kq != MatchPhase.we) {
        } else if (!IsPaused2 || ShowNet) {
            UpdateHudStats();
        }
        if (!IsPaused2 && DebugLog) {
            // Full player stats are dumped only while the game clock is within cmn(17). Ball and
            // player state are then logged every frame.
            if (CGameTe.GameClock <= Tuning.cmn(17)) {
                for (int i = 0; i < 4; i++) {
                    AiController player = Players[i];
                    if (player.Profile.Soul == 0) {
                        continue;
                    }
                    Debug.LogFormat("Player{0:D}\n", i);
                    for (int skill = 0; skill < 42; skill++) {
                        Debug.LogFormat("Skill{0:D}; {1:f1}\n", skill, player.Stats[skill].ToFloat());
                    }
                    for (int talent = 0; talent < 35; talent++) {
                        Debug.LogFormat("Talent{0:D}; {1:f1}\n", talent, player.Toggles[talent].ToFloat());
                    }
                    Debug.LogFormat("Level = {0:D} - {1:g}\n", player.Profile.Level, player.LevelBonus.ToFloat());
                }
                Debug.LogFormat("HiDecel: {0:g}; CounterBalance: {1:g}\n", BottomFrame.ToFloat(), CounterBalance.ToFloat());
            }
            Debug.LogFormat("\n====== Frame {0:D} =====\n", CooldownTimer);
            Debug.LogFormat("Ball : {0:f1} {1:f1} {2:f1} ; {3:f1} {4:f1} {5:f1}\n", Ball.X.ToFloat(), Ball.Y.ToFloat(), Ball.z.ToFloat(), Ball.PreviousVelocity.x.ToFloat(), Ball.PreviousVelocity.y.ToFloat(), Ball.PreviousVelocity.z.ToFloat());
            for (int i = 0; i < 4; i++) {
                AiController player = Players[i];
                if (player.Profile.Soul == 0) {
                    continue;
                }
                Debug.LogFormat("Player{0:D} : ({1:g} - {2:g} - {3:D}) {4:f2} {5:f2} {6:f2} ; {7:f2} {8:f2} {9:f2}\n", i, player.Input.ToFloat(), player.Heading2.ToFloat(), player.Phase, player.PosX.ToFloat(), player.PosY.ToFloat(), player.PosZ.ToFloat(), player.Velocity2.x.ToFloat(), player.Velocity2.y.ToFloat(), player.Velocity2.z.ToFloat());
            }
        }
        return true;
    }

    /// <summary>
    /// Handles play from the serve until the first bounce: the ball, the players in serve order,
    /// the receiver-swap countdown, and the let or bounce outcome.
    /// </summary>
    internal void Service() {
        // The ball moves only once no has reached PlayState.wz or later.
        if (no >= PlayState.wz) {
            Ball.UpdateBall();
        }
        UpdateCourtObjects();
        for (int i = 0; i < 4; i++) {
            // Iteration starts at FaultPlayer and wraps, so the server is always updated first.
            // For example, FaultPlayer 2 gives the order 2, 3, 0, 1.
            AiController player = Players[(i + FaultPlayer) % 4];
            if (player.Profile.Soul == 0) {
                continue;
            }
            if (player.Profile.Soul == PlayerRole.Human) {
                if (FaultPlayer == player.Index && no < PlayState.xb) {
                    player.UpdateIdle();
                } else if (player.Phase != 0) {
                    player.UpdateMomentum(true);
                } else {
                    // The -4 mask clears the two lowest state bits. The front and right values are
                    // zeroed only for a player facing against the ball's side (Direction × Side <
                    // 0).
                    player.StateBits &= (StateFlags)(-4);
                    player.BaseLeftCode = (Scalar)(0);
                    if ((player.Direction * Ball.Side) < 0) {
                        player.BaseFrontCode = player.BaseRightCode = (Scalar)(0);
                    }
                    player.ComputeMovement(ActionKind2.Idle, false, false);
                }
            } else {
                if (FaultPlayer == player.Index && no < PlayState.xb) {
                    player.RunStrike();
                } else {
                    player.UpdateMovement();
                }
            }
            player.bsf();
            if (player.Index == FaultPlayer) {
                player.ApplyHold(false);
            }
        }
        // The countdown allows a human to trade receiving slots with the partner. PrepareServe set
        // LocalSeed 10000 ahead, so LocalSeed − 9700 is the first 300 units, during which stick
        // input does not end the wait.
        if (no == PlayState.AwaitingPlayer) {
            AiController human = Players[Players[ActiveIndex].Profile.Soul == PlayerRole.Human ? ActiveIndex : (ActiveIndex ^ 2)];
            if (CGameTe.GameClock < LocalSeed && (human.Phase == 0 || CGameTe.GameClock < (LocalSeed - 9700))) {
                if (MathUtil.Near(human.PosX, human.ArcTarget.x)) {
                    Helpers.Settings.SetNumber("Intern", "IG_Message", -1f);
                    // Toggling bit 2 of ScoreCounts makes PrepareServe's XOR pick the swapped slot
                    // for the team's later serves. The return skips the let and bounce checks this
                    // frame.
                    ScoreCounts[ActiveIndex & 1] ^= 2;
                    ActiveIndex ^= 2;
                    PrepareServe(false);
                    return;
                }
                Helpers.Settings.SetUInt("Intern", "IG_Message", 1ul);
                // Remaining time is shown in whole seconds, rounded: 6400 units show 6.
                Helpers.Settings.SetNumber("Intern", "IGM_Param2", Mathf.Floor((long)(LocalSeed - CGameTe.GameClock) / 1000f + 0.5f));
                ArrowFrame = (Scalar)(0);
            } else {
                Helpers.Settings.SetNumber("Intern", "IG_Message", -1f);
                no = PlayState.wy;
            }
        }
        // A let waits until LocalSeed, then re-serves with PrepareServe(false), keeping
        // ReplayFrame. The announcer cue is 46 + ReplayFrame.
        if (no == PlayState.Let) {
            if (CGameTe.GameClock >= LocalSeed) {
                if (Ball.HitSide == 0) {
                    this.RecordIdleAction();
                }
                if (Ball.NetHit && !IsPaused2) {
                    ResolveSkillType((SoundEffect)(46 + ReplayFrame), AnnLang);
                }
                PrepareServe(false);
            }
        } else if (Ball.BounceState != 0) {
            no = PlayState.Bounced;
            if (Ball.HitSide != 0 || Ball.NetHit) {
                // A HitSide bounce with ReplayFrame already nonzero starts the next point.
                // Otherwise the let is delayed 1000 units, and a HitSide bounce sets ReplayFrame
                // to 1 for the re-serve.
                if (ReplayFrame != 0 && Ball.HitSide != 0) {
                    kq = MatchPhase.Rally;
                    this.StartPoint(-1, true);
                } else {
                    no = PlayState.Let;
                    LocalSeed = (CGameTe.GameClock + 1000).cly();
                    if (Ball.HitSide != 0) {
                        ReplayFrame = 1;
                    }
                }
            } else {
                // A clean bounce starts the rally. The deuce message appears at 3-3 outside point
                // counting when DeuceCount is nonzero; otherwise the court name is shown.
                kq = MatchPhase.Rally;
                if (Ball.HitSide == 0) {
                    if (DeuceCount != 0 && GameScores2[0] == 3 && GameScores2[1] == 3 && ActiveServes == 0) {
                        CGameTe.ShowFormattedMessage("Deuce#", DeuceCount);
                    } else {
                        CGameTe.ShowFormattedMessage(CourtNames[MatchMode]);
                    }
                }
            }
        }
    }
}
