partial class AiController : BoneChain
{
  /// <summary>
  /// Advances Velocity2 by one fixed time step from stick input or braking, clamps it to the
  /// recovery-rate speed cap and returns the resulting speed. With previewOnly it returns right
  /// after the optional auto-positioning, so Anchor5, running cost, distance, court-edge correction
  /// and swing updates are skipped, but Velocity2 has still been changed.
  /// </summary>
  internal Scalar ComputeMovement(ActionKind2 mode = ActionKind2.Default, bool autoPosition = false, bool previewOnly = false) {
    // brake starts at 7 and may later be replaced by rangeHigh or scaled; accel and grip come from
    // ComputeReach and feed the stamina cost and the low and high ranges below.
    int stepDir = 0; var maxSpeed = GetRecoveryRate(); Scalar accel, grip, speed, inputLength; Scalar brake = 7; ComputeReach(out accel, out grip);
    // Passive counts as manual here but skips projections; a locked timeline action later turns
    // manual off for None.
    bool manual = mode == ActionKind2.None || mode == ActionKind2.Passive;
    BallController ball = Game.Ball;
    // dir becomes the unit direction of travel, and the value Normalize returns is kept as
    // currentSpeed for all speed comparisons.
    FixedVector dir = Velocity2; Scalar currentSpeed = dir.Normalize(); Scalar limitX = 800, limitY = BaseHeight;
    // The x limit widens when moving or standing on the positive side within 640 of centre, and
    // shrinks by HandIndex on the negative side.
    if ((Velocity2.x > 0 || this.PosX > 0) && MathUtil.Abs(this.PosY) < 640) { limitX = CourtScene.AltBaseScale + 100; }
    else if (Velocity2.x < 0 || this.PosX < 0) { limitX -= HandIndex; }
    if (this.PosX > CourtScene.AltBaseScale + 100) limitY = 640;
    // Turbo scales accel, grip and brake together, with separate factors for human-controlled and
    // computer players, so the handling stays proportional.
    if ((Profile.Soul) != PlayerRole.Computer) {
      if ((Game.HeldButtons & ButtonMask.Turbo) != 0) { accel *= Game.Acceleration; grip *= Game.Acceleration; brake *= Game.Acceleration; maxSpeed *= Game.FlagFrame; }
      // Only None clears LastAction and re-arms Ready to the ball's side; ResetSwing runs only
      // while the ball is on this player's side.
      if (mode == ActionKind2.None) {
        LastAction = -1;
        if (Game.Ball.Side * Direction > 0) { ResetSwing();}
        Ready.Set((int)ball.Side);
      }
    } else if ((Game.HeldButtons & ButtonMask.Turbo) != 0) { accel *= Game.AiAcceleration; grip *= Game.AiAcceleration; brake *= Game.AiAcceleration; maxSpeed *= Game.AiMaxSpeed; }
    FixedVector steer = new FixedVector(0, 0, 0);
    Scalar cost = GetStaminaCost(accel); Scalar rangeLow, rangeHigh;
    ComputeRanges(grip, out rangeLow, out rangeHigh);
    FixedVector nearPos, farPos;
    if (mode != ActionKind2.Passive) {
      // If the far projection leaves the court box or falls behind limitY, the strongest braking
      // (rangeHigh) is used so the player stops short.
      ProjectPosition(out nearPos, false); ProjectPosition(out farPos, true);
      if (MathUtil.Abs(farPos.x) > limitX || MathUtil.Abs(farPos.y) > 1800 || farPos.y * Direction < limitY) {
        brake = rangeHigh;
      } else if ((Profile.Soul != PlayerRole.Computer) && (mode & ActionKind2.Hurry) != 0) { brake *= Tuning.Percent(BaseHeight); }
      // During a locked action, stick input is ignored and the player only brakes or drifts.
      if (manual && Timeline.Action >= ActionId.Locked) { manual = false; }
    } else {
      // Passive uses no projection: both points sit at the current y with x zero.
      farPos = new FixedVector(0, this.PosY, 0); nearPos = farPos;
    }
    if (manual) {
      // axisDir has the sign of -Heading2, so steer.y is accepted only while it keeps nearPos.y,
      // measured along Direction, moving back into the band between limitY and 1800.
      var axisDir = Heading2 < 0 ? 1 : (bool)Heading2 ? -1 : 0;
      if ((nearPos.y * Direction > limitY && axisDir * Direction < 0) || (nearPos.y * Direction < 1800 && axisDir * Direction > 0)) {
        steer.y = -Heading2;
      }
      // Sideways input is accepted unless the near projection is already at or past limitX on the
      // side being pushed toward; stepDir is set only in that case.
      axisDir = Input < 0 ? -1 : (bool)Input ? 1 : 0;
      if ((nearPos.x * axisDir < limitX)) {
        steer.x = Input;
        if ((Profile.Soul == PlayerRole.Human) && mode != ActionKind2.Passive) {
          if (Input == 0) {
            // With the stick released and the ball on this side, a press recorded within the last
            // 8 ticks keeps driving the player opposite ReplayOffset until ArcTarget.x is reached
            // on that side.
            if ((ReplayIndex >= 0) && (ReplayIndex >= Game.CooldownTimer - 8) && ((Game.Ball.Side * Direction) > 0)) {
              // A recording exactly one tick old is dropped once more than 600 has passed since
              // LastSyncTick.
              if ((ReplayIndex == Game.CooldownTimer - 1) && ((CGameTe.GameClock - Game.LastSyncTick) > 600)) {
                ReplayIndex = -1;
              } else if (ReplayOffset < 0) {
                if (((this.PosX + BackReach) < ArcTarget.x)) { steer.x = -ReplayOffset; }
              } else {
                if (((this.PosX - Anchor3) > ArcTarget.x)) { steer.x = -ReplayOffset; }
              }
            }
          } else {
            // Pressing starts a new record when the ball is on the far side or one is already
            // open; ReplayOffset keeps the input for the release case above.
            if (((Game.Ball.Side * Direction) < 0) || (ReplayIndex != -1)) { ReplayIndex = Game.CooldownTimer; }
            ReplayOffset = Input.cly();
          }
        }
        stepDir = axisDir;
      }
      // Diagonal input is normalised: steer (1,1) has length about 1.414 and becomes about (0.707,
      // 0.707) with inputLength 1, so diagonals are not faster.
      inputLength = steer.Length();
      if (inputLength > 1) {
        steer /= inputLength;
        inputLength = 1;
      }
    } else {
      // Without manual input, a human aiming at a target gets the default brake back whenever the
      // far projection is more than SmallStep from the target and velocity points toward it,
      // undoing the rangeHigh choice.
      if (((Profile.Soul == PlayerRole.Human) && (AimTimer != NoTarget))) {
        FixedVector target = new FixedVector(ArcTarget.x, ArcTarget.y, 0);
        if (SwingPhase == PhaseKind.Swinging) { target.x -= GetActionOffset(Timeline.Action).x * Direction; }
        FixedVector offset = farPos - target;
        if (offset.Length() > SmallStep && (offset * Velocity2) < 0) { brake = 7; }
      }
      inputLength = 0;
    }
    var canSteer = true;
    // During the Cooldown2 period steering is blocked unless there is no serve delay, this player
    // is the fault player and steer.y points against Direction.
    if (mode != ActionKind2.Passive && CGameTe.GameClock < Cooldown2) {
      if (Game.ServeDelay > 0 || Index != Game.FaultPlayer || (steer.y * Direction) >= 0) {
        canSteer = false;
      } else if (Style.Style == EventFlags.Counter && LastMove == ActionKind.Dash) { rangeLow *= 2; }
    }
    if ((((bool)steer.x) || ((bool)steer.y)) && canSteer) {
      // blend ramps from 0 at rest to 1 at cost; at half of cost it is 0.5.
      Scalar blend = currentSpeed < cost ? currentSpeed / cost : 1;
      // along is the cosine between input and travel; negative means the input reverses the
      // movement.
      Scalar along = steer * dir;
      if (mode != ActionKind2.Passive && along >= 0) {
        if (currentSpeed < cost * 2) {
          // Below twice cost, input away from Heading is damped. With unit steer, turn is 0 when
          // aligned and 2 when opposite; after halving and squaring it is 0 to 1. At rest,
          // opposite input gives a factor of 1 - 0.35 * 0.75 = 0.7375, while aligned input gives
          // 1.0875.
          int angle = 1024 * (1 + Direction.Sign) + (int)Heading;
          Scalar sinValue = -Tuning.Sin(angle);
          Scalar cosValue = Tuning.Cos(angle);
          Scalar turn = 1 - (sinValue * steer.x + cosValue * steer.y);
          Scalar ratio = currentSpeed / (cost * 2);
          turn = MathUtil.Square(turn >> 1);
          steer *= 1 - Tuning.Percent(35) * (turn - Tuning.Percent(25)) * (1 - (ratio >> 2));
          along = steer * dir;
        }
        // A heading that differs from HeadingBase by more than 1024 scales input down linearly; a
        // difference of 2048 halves it.
        if (MathUtil.Abs(Heading - HeadingBase) > 1024) steer *= 1 - MathUtil.Abs(Heading - HeadingBase) / 4096;
      }
      FixedVector forward = dir * along;
      FixedVector lateral = steer - forward;
      FixedVector rawSteer = steer;
      // Reversing above reverseLimit brakes with rangeHigh; below it, the factor currentSpeed * 2
      // / FallbackTimeStep grows with speed and falls to zero at rest.
      if (along < 0) {
        Scalar reverseLimit = cost * (Game.CounterBalance + MathUtil.Max(Tuning.Zero, Mass - 1) * Tuning.Percent(DampingFactor));
        if (currentSpeed > reverseLimit) forward *= rangeHigh;
        else forward *= currentSpeed * 2 / CGameTe.FallbackTimeStep;
      } else if (currentSpeed <= cost * along) {
        forward *= MathUtil.Lerp(rangeLow, grip, blend);
      } else if (currentSpeed > cost) {
        Scalar curve = MathUtil.Pow((currentSpeed - cost) / (maxSpeed - cost), CurveSource);
        Scalar forwardLength = forward.Length();
        if (forwardLength > 0) {
          forward *= grip * MathUtil.Min(1, (1 - curve * Tuning.Percent(90)) / forwardLength);
        }
      } else forward *= grip;
      // Weakly aligned input (below 0.5) halves blend, so lateral correction is gentler.
      if (MathUtil.Abs(along) < Tuning.Percent(50)) {
        blend >>= 1;
      }
      lateral *= MathUtil.Lerp(rangeLow, grip, blend);
      steer = forward + lateral;
      // side is the part of Velocity2 perpendicular to the new steer; it is cancelled, limited to
      // brake once it reaches brake * FallbackTimeStep, and sideLength stays as the amount
      // removed.
      FixedVector side = new FixedVector(-steer.y, steer.x, 0);
      side.Normalize();
      side *= side * Velocity2;
      Scalar sideLength = side.Length();
      if (sideLength >= brake * CGameTe.FallbackTimeStep) {
        steer -= side * brake / sideLength;
        sideLength = brake;
      } else {
        steer -= side;
      }
      // Strongly aligned input gets extra push along the raw input in proportion to the sideways
      // speed removed: at along 1 and blend 1 push is 0.2. Facing below -0.5 gives no push, and
      // between -0.5 and 0 it scales linearly, so -0.25 halves it.
      if (along > Tuning.Percent(60)) {
        int headingAngle = 1024 * (1 + Direction.Sign) + (int)HeadingBase;
        Scalar headX = -Tuning.Sin(headingAngle);
        Scalar headY = Tuning.Cos(headingAngle);
        Scalar facing = mode != ActionKind2.Passive ? headX * dir.x + headY * dir.y : Tuning.One;
        if (facing >= -Tuning.Percent(50)) {
          Scalar push = (along - Tuning.Percent(60)) * Tuning.Percent(50) * blend;
          if (facing < 0) push *= (facing + Tuning.Percent(50)) / (0 + Tuning.Percent(50));
          steer += rawSteer * sideLength * push;
        }
      }
      // PeakSpeed keeps the largest forward acceleration seen, times 0.6, and never decreases
      // here.
      if (mode != ActionKind2.Passive && along > 0) PeakSpeed = MathUtil.Max(steer.Length() * Tuning.Hundredth * 60, PeakSpeed);
    } else if ((bool)Velocity2.x || (bool)Velocity2.y) {
      // With no usable input, a fast player decelerates at brake along -dir; otherwise the
      // remaining velocity is cancelled in one step.
      if (currentSpeed > brake * CGameTe.FallbackTimeStep && currentSpeed > 1) {
        steer = -dir * brake;
      } else {
        steer = -Velocity2 / CGameTe.FallbackTimeStep;
        // Snap replaces the x braking with 0.9 in the sign of the current x velocity.
        if ((mode & ActionKind2.Snap) != 0) {
          if (Velocity2.x < 0) steer.x = -Tuning.Percent(90);
          else steer.x = Tuning.Percent(90);
        }
      }
      if ((mode & ActionKind2.LockX) != 0) steer.x = 0;
      if ((mode & ActionKind2.LockY) != 0) steer.y = 0;
    }
    // Explicit Euler step; steer is an acceleration and is multiplied by the frame time.
    Velocity2 += steer * CGameTe.FallbackTimeStep;
    speed = Velocity2.Length();
    // Clamping to maxSpeed also zeroes inputLength, so the running cost then counts only speed;
    // speeds below 0.01 snap to a full stop.
    if (speed > maxSpeed) {
      Velocity2 *= maxSpeed / speed; speed = maxSpeed; inputLength = 0;
    } else if (speed < Tuning.Hundredth) {
      speed = 0;
      Velocity2.x = Velocity2.y = 0;
    }
    if (autoPosition && Timeline.Action < ActionId.Locked) {
      // && binds tighter than ||, so computer players always auto-position here, while others must
      // meet all four ball conditions; speed is re-read because AutoPos may change Velocity2.
      if ((Direction * ball.Side > 0)
        && (this.PosY * Direction + 100 > ball.Y * Direction)
        && MathUtil.SameSign(ball.PreviousVelocity.y, this.PosY)
        && ((Ready == ball.Side) || (ball.TouchCount < 1) || (MathUtil.Abs(this.PosY) < 740) || IsAssisted)
        || (Profile.Soul == PlayerRole.Computer)) { AutoPos(ref mode); speed = Velocity2.Length(); }
    }
    if (previewOnly) return speed;
    else Anchor5 += Velocity2 * 100 * CGameTe.FallbackTimeStep;
    if (mode != ActionKind2.Passive) {
      // TopSpeed keeps 3.6 times the highest speed seen.
      TopSpeed = MathUtil.Max(speed * Tuning.Percent(360), TopSpeed);
      // Running cost: at full speed and full input it is 1 * (0.5 + 0.4) + 0.75 = 1.65; coasting
      // at full speed costs 0.5.
      ApplyCostScaled(CostKind.Running, speed / maxSpeed * (Tuning.Percent(50) + inputLength * Tuning.Percent(40)) + inputLength * Tuning.Percent(75));
      Profile.Dist[0] += (int) (speed * 100 * CGameTe.FallbackTimeStep);
      // Between BaseHeight and limitY, moving backward subtracts this step's y displacement from
      // PosY and stops y movement; below BaseHeight the player is snapped to it.
      if ((this.PosY * Direction) < limitY) {
        if ((this.PosY * Direction) < BaseHeight) {
          Velocity2.y = 0; this.PosY = BaseHeight * Direction;
        } else if ((Velocity2.y * Direction) < 0) { this.PosY -= Velocity2.y * 100 * CGameTe.FallbackTimeStep; Velocity2.y = 0; }
      }
      ApplyStep(stepDir);
      if ((Profile.Soul != PlayerRole.Computer) && ((Direction * Game.Ball.Side) > 0)) {
        if ((SwingPhase == PhaseKind.Swinging) && (!Flags.HasFlag(StateFlags.Locked))) {
          PrepareSwing();
        }
        UpdateSwing(mode != ActionKind2.Default);
        if ((SwingPhase == PhaseKind.Swinging) && (AimTimer != NoTarget)) {
          // Re-sync the swing timeline to the remaining aim time so the stroke lines up with the
          // ball.
          Timeline.BeginTransition(Timeline.Action, true, -(Actions[(int)Timeline.Action].InfoValues[0] - AimTimer * CGameTe.FallbackTimeStep));
        }
      }
      if ((bool)LastHit2) {
        Scalar elapsed = CGameTe.GameClock - LastHit2;
        // Effects are hidden once 1000 has passed since LastHit2, and LastHit2 is zeroed so this
        // check stops.
        if (elapsed >= 1000) { Effects.SetVisible(false); LastHit2 = 0; }
      }
    }
    return speed;
  }

  /// <summary>
  /// Stat for the clip as a fraction (stat times 0.01), optionally times ScaleFactor.
  /// </summary>
  internal Scalar WheelGrip(AnimationClip2 clip, bool scaled = false) { Scalar value = Stats[(int)clip] * Tuning.Hundredth; if (scaled) { value *= ScaleFactor; } return value; }
  /// <summary>
  /// Above 0.5 the full Brake is subtracted; below it the amount blends from Brake/4 to Brake, so
  /// 0.25 loses 0.625 * Brake.
  /// </summary>
  internal void ApplyDecay(ref Scalar value) {
    if (value > Tuning.Percent(50)) value -= Brake;
    else value -= MathUtil.Lerp(Brake >> 2, Brake, value << 1);
  }
  internal Scalar ComputeGrip(AnimationClip2 clip, bool scaled = false) {
    Scalar value = Stats[(int)clip] * Tuning.Hundredth;
    if (scaled) { value *= ScaleFactor; }
    // Decay applies only while Brake is nonzero; otherwise this matches WheelGrip.
    if ((bool)Brake) { ApplyDecay(ref value); return value; }
    return value;
  }
  /// <summary>
  /// Above 0.5 amount leaves value unchanged; at 0 value 0.6 becomes 0.9, moving three quarters of
  /// the way toward 1.
  /// </summary>
  internal Scalar ComputeSlip(Scalar value, Scalar amount) { if (amount > Tuning.Percent(50)) { return value; } return MathUtil.Lerp(1 - ((1 - value) >> 2), value, amount << 1); }
  internal Scalar SpeedFactor(Scalar value) { return value * 60; }
  internal Scalar ComputeSpread(Scalar value) { return SmallStep * (value * Tuning.Percent(LargeStep) + Tuning.Percent(200)); }
  internal Scalar ComputeOffset(Scalar value, Scalar scale) { return (value * 75 + 20) * scale; }
  /// <summary>
  /// Fills shot with the ball state, now or at AimTimer (Predicted), plus stroke choice, arc,
  /// timing and stat-based factors. With None it also commits the stroke: it starts the timeline
  /// transition, clears AimTimer and sets Recovering.
  /// </summary>
  internal void FillCameraData(ShotSettings shot, SteerCommand command = SteerCommand.Current) {
    BallController ball = Game.Ball;
    BallController.TrajectoryPoint point = (command == SteerCommand.Predicted ? ball.GetTrajectoryPoint(AimTimer, true) : null);
    shot.Target = (point != null) ? point.Pos : ball.Position;
    shot.Origin = (point != null) ? point.Speed : ball.PreviousVelocity;
    shot.Velocity = (point != null) ? point.Acceleration : ball.Heading;
    // Momentum is the time since LastSyncTick divided by 1000.
    shot.Momentum = (CGameTe.GameClock - Game.LastSyncTick) / 1000;
    shot.Timing = ball.TouchCount;
    if (command == SteerCommand.Predicted) {
      shot.Grip = ball.BounceState;
      // The loop walks at most two bounce steps, stopping at -1: Aim 30 with steps 12 and 40 gives
      // one extra bounce and Aim 18.
      shot.Aim = (AimTimer + ball.ElapsedTime / ball.FrameStep + Tuning.Percent(50)).cly();
      for (int i = 0; ((i < 2) && (ball.BounceSteps[i] != -1) && (shot.Aim >= ball.BounceSteps[i])); i++) {
        shot.Grip++; shot.Aim -= ball.BounceSteps[i];
      }
      shot.Momentum += AimTimer * CGameTe.SecondsPerTick / 1000;
      shot.Timing++;
    } else {
      shot.Grip = ball.BounceState;
      shot.Aim = 0;
    }
    if ((Game.CrowdNoise != 0) && (command == SteerCommand.Predicted) && (Profile.Soul == PlayerRole.Human) && (AimTimer < Frames)) {
      // Ghost is read as a 32-entry ring; the mask wraps the index into 0 to 31.
      GhostFrame frame = Ghost[(Game.CooldownTimer + AimTimer - Frames) & 0x1f];
      Phase = frame.ShotType; Heading2 = (Scalar)(int)frame.DirectionY; shot.Confidence = frame.StartValue; shot.Wind = frame.EndValue; shot.Stamina = frame.Duration;
    } else {
      if (command != SteerCommand.Predicted && Game.CrowdNoise != 0 && Profile.Soul == PlayerRole.Human) ReadReplayInput(false);
      shot.Confidence = BaseLeftCode; shot.Wind = BaseRightCode; shot.Stamina = BaseFrontCode;
    }
    shot.Spin = PickLowerLane();
    shot.Move = ActionKind.Stroke;
    if ((Game.CrowdNoise != 0) && (Profile.Soul == PlayerRole.Human)) {
      if ((Phase == 2) && !(bool)Heading2) { shot.Wind += SpeedFactor(CGameTe.FallbackTimeStep * Frames); }
      else if ((Heading2 * Direction) < 0) {
        Scalar stamina = Stats[18] * Tuning.Hundredth;
        // Stamina is pushed up by elapsed frames, but stays between ComputeSpread of the stat and
        // 90.
        shot.Stamina = MathUtil.Clamp(shot.Stamina + ComputeOffset(stamina, CGameTe.FallbackTimeStep * Frames), ComputeSpread(stamina), 90);
      }
    }
    if (command == SteerCommand.None) {
      shot.Action = Timeline.Action;
      // At Idle or later a fresh stroke is chosen: overhead above AdjustC, otherwise forehand or
      // backhand by side, and a volley when the ball has not bounced; an entry 11 further on
      // replaces it when alternate clips exist and it has speed.
      if (shot.Action >= ActionId.Idle) {
        int side = Direction * Toggles[HandIndex].cly();
        if ((shot.Target.z > AdjustC)) {
          shot.Action = ActionId.Overhead;
        } else if ((this.PosX * side) < (shot.Target.x * side)) {
          shot.Action = (ball.BounceState != 0)? (PrefersSlice() ? ActionId.ForehandSlice : ActionId.ForehandFlat + Toggles[31].cly()) : ActionId.ForehandVolley;
        } else {
          shot.Action = (ball.BounceState != 0)? (PrefersSlice() ? ActionId.BackhandSlice : (ActionId)Toggles[32].cly()) : ActionId.BackhandVolley;
        }
        if (HasAltClips() && Actions[(int)shot.Action + 11].HasSpeed()) {
          shot.Action = (ActionId)((int)shot.Action + 11);
        }
        PlannedAction = CurrentShot = shot.Action;
        Timeline.BeginTransition(shot.Action, false, -Actions[(int)shot.Action].InfoValues[0]);
      } else if (((Timeline.Progress - Actions[(int)shot.Action].InfoValues[0] > (Actions[(int)shot.Action].Reach - Actions[(int)shot.Action].InfoValues[0]) * Tuning.Percent(50)) ||
        (Timeline.Progress < Actions[(int)shot.Action].InfoValues[0] * Tuning.Percent(75)))) {
        Timeline.BeginTransition(shot.Action, false, -Actions[(int)shot.Action].InfoValues[0]);
      }
      AimTimer = NoTarget;
      SwingPhase = PhaseKind.Recovering;
    } else if (command == SteerCommand.Predicted) {
      shot.Action = PlannedAction == ActionId.Unset ? ActionId.None : PlannedAction;
    } else {
      shot.Action = Timeline.Action;
    }
    shot.Surface = GetSurface(shot.Action);
    if ((shot.Surface == SurfaceKind.Raised) || (shot.Surface == SurfaceKind.Sunken)) {
      shot.Arc = ArcMode.High;
    } else if ((shot.Action == ActionId.Overhead) || (shot.Action == ActionId.LobShot)) {
      shot.Arc = ArcMode.Lob;
    } else {
      shot.Arc = ArcMode.Normal;
    }
    ConfigureTire(shot.Surface, shot);
    AiController opponent = Game.Players[shot.Spin];
    // Bounds defaults to the opponent's Anchor5; the computer's predicted path overwrites it
    // through PlanPath.
    shot.Bounds = opponent.Anchor5;
    if ((Phase != 0) || (Profile.Soul == PlayerRole.Computer)) {
      if (((Profile.Soul == PlayerRole.Computer) && (command == SteerCommand.Predicted))) {
        shot.Landing.x = ArcTarget.x - this.PosX;
        shot.Landing.y = ArcTarget.y - this.PosY;
        shot.Landing.Normalize();
        FixedVector projected;
        ProjectPosition(out projected, false);
        Scalar timeLeft = (Aim - CGameTe.GameClock) / 1000;
        // Score from the path evaluation plus ActionTimer scaled down by BoostAmount; negative
        // scores give zero Volley.
        LastScore = EvaluatePath(ref ArcTarget, timeLeft, ref projected, out LastHit, Limits2.Strict) + ActionTimer / BoostAmount;
        shot.Volley = MathUtil.Max(Tuning.Zero, LastScore) * BoostAmount;
        shot.Landing *= LastHit;
        opponent.PlanPath(out shot.Bounds, false, timeLeft);
      } else { shot.Volley = ActionTimer; }
      Scalar distance = shot.Volley;
      if ((Profile.Soul == PlayerRole.Computer)) {
        if ((shot.Arc == ArcMode.High) || (shot.Arc == ArcMode.Lob)) {
          distance = MathUtil.Max(distance, MathUtil.Min(shot.Momentum * Tuning.Percent(20), Tuning.Percent(25)));
          distance *= Boost2;
        } else if (MathUtil.Abs(PreviousPos.y - this.PosY) > SmallStep * 60) distance = MathUtil.Max(distance * Tuning.Percent(125), Tuning.Percent(SmallStep));
      }
      if ((shot.Arc != ArcMode.High) && (shot.Arc != ArcMode.Lob) && (distance > MinRange) && (distance < MaxDistance)) {
        // The exponent comes from Stats[28] against the mean of Stats[19] and Stats[21], over 20:
        // a difference of -20 gives 1.5, and +10 gives sqrt(1/2), about 0.707, stretching mid
        // distances.
        Scalar exponent = (Stats[28] - (Stats[19] + Stats[21]) / 2) / 20;
        if (exponent <= 0) {
          exponent = 1 - (exponent / 2);
        } else {
          exponent = MathUtil.Sqrt(1 / (1 + exponent * 2));
        }
        distance = MathUtil.Pow((distance - MinRange) / MinDistance, exponent) * MinDistance + MinRange;
      }
      // Short distances get an exponential Drop, and longer ones a linear ratio to BaseDistance.
      if (distance < BaseDistance) {
        shot.Drop = MathUtil.Pow(2, distance / Tuning.Percent(SmallStep * 3)) >> 2;
      } else { shot.Drop = distance / BaseDistance; }
      shot.Precision *= shot.Drop * Mass;
    } else {
      shot.Drop = 1;
      shot.Volley = ActionTimer;
    }
    shot.Contact = ContactKind.Clean;
    Scalar offset;
    if ((command == SteerCommand.Predicted) && (Profile.Soul == PlayerRole.Computer)) {
      offset = 0;
      // A negative computer score adds a miss offset, capped at 25.
      if (LastScore < 0) offset += MathUtil.Min(25, -LastScore * Tuning.Percent(50) * LastHit);
      shot.Pos = ArcTarget;
    } else {
      offset = shot.Target.x - (this.PosX + GetActionOffset(shot.Action).x * Direction);
      shot.Pos = Anchor5;
      shot.Landing = Velocity2;
    }
    // Serve grows only once the offset passes ForehandPower, scaled by SweetSpotGain.
    shot.Serve = MathUtil.Max(Tuning.Zero, (MathUtil.Abs(offset) - ForehandPower) * SweetSpotGain);
    shot.SweetSpotScale = SweetSpotGain;
    if (Drag > 1) { shot.Serve *= ServePower; shot.SweetSpotScale *= ServePower; }
    shot.Fatigue = shot.Accuracy + 1;
    if (command != SteerCommand.Predicted) {
      Scalar elapsed = ball.ElapsedTime;
      if (ball.BounceState == 0) {
        // Before a bounce, the timing used is at least half the momentum.
        elapsed = MathUtil.Max(elapsed, shot.Momentum * Tuning.Percent(50));
      }
      shot.Slice = ComputeGrip(shot, elapsed);
    } else {
      Scalar bounceTime = shot.Aim * ball.FrameStep;
      if (shot.Grip == 0) bounceTime = MathUtil.Max(bounceTime, (shot.Momentum + (shot.Aim * ball.FrameStep - ball.ElapsedTime)) * Tuning.Percent(50));
      shot.Slice = ComputeGrip(shot, bounceTime);
    }
    shot.Reach = shot.Origin.Length() * CourtScene.NetFrameA;
    // Reach uses the full 3D speed of Origin; Footwork uses only its horizontal part.
    shot.Footwork = MathUtil.Sqrt(MathUtil.Square(shot.Origin.x) + MathUtil.Square(shot.Origin.y)) * CourtScene.NetFrameA;
    shot.Nerves = 1;
    shot.IsLeftHanded = false;
    shot.Focus = WheelGrip(AnimationClip2.Reaction);
    if (PlannedAction == ActionId.ServeFlat || PlannedAction == ActionId.ServeKick) shot.Focus += Tuning.Percent(DampingFactor);
    // Anticipation rises from 0 at Reach 35 to 1.4 at Reach 55; Reach 45 gives 0.7, before scaling
    // by the undecayed Focus.
    shot.Anticipation = Tuning.Percent(140) * MathUtil.Clamp(shot.Reach-35, Tuning.Zero, 20) / 20;
    shot.Anticipation *= shot.Focus + (IsStyle(EventFlags.Quick) ? Tuning.Percent(50) : Tuning.Zero);
    // Focus is recomputed with Brake decay after Anticipation used the plain value.
    shot.Focus = ComputeGrip(AnimationClip2.Reaction);
    if (PlannedAction == ActionId.ServeFlat || PlannedAction == ActionId.ServeKick) shot.Focus += Tuning.Percent(DampingFactor);
    shot.Rhythm = MathUtil.Abs(Velocity2.x) / GetRecoveryRate();
    // The speed term is sqrt of (Rhythm - 0.2) / 0.5 clamped to 0 to 1; Rhythm 0.45 adds about
    // 0.707.
    shot.Anticipation += MathUtil.Sqrt(MathUtil.Clamp((shot.Rhythm - Tuning.Percent(20)) / Tuning.Percent(50), Tuning.Zero, Tuning.One));
    shot.IsReturning = shot.Surface == SurfaceKind.Flat && !(bool)Toggles[31] && (!(bool)shot.Wind || (bool)shot.Stamina);
    shot.IsServing = false;
  }
}
