/*
 * Records a match as a byte stream of frames and plays it back, and also plays sound cues, records
 * actions and exports statistics to settings. RecordFrame writes pad bytes, an optional flags byte
 * or two, and then payload sections in a fixed order. On playback, ReadFrame consumes the pads,
 * the flags and the injury, boost and resync sections. ApplyDemoFrame must then be called for the
 * same frame to consume the remaining sections in that same order, or the stream falls out of
 * alignment. FrameFlags, ExpectedServer, ActionMode, PendingCheat and ClipIndex carry state
 * between the writer, the reader and gameplay.
 */
using UnityEngine;

internal partial class CourtScene
{
  internal void RecordFrame(bool endOfDemo = false)
  {
    // Score goes into the first pad byte written: 3 means a flags byte follows, and 1 or 2 means a
    // point start with no flags; both the writer and ReadFrame decode it this way.
    DataFile stream = CGameSys.m_pDemoFile;
    int score = 0;
    FrameFlag flags = FrameFlag.None;
    if (ClipIndex != -1)
      flags |= FrameFlag.Resync;
    if (GiveUpTeam != -1)
      flags |= GiveUpTeam != 0 ? FrameFlag.GiveUpSecond : FrameFlag.GiveUpFirst;
    if (PendingCheat != 0)
      flags |= FrameFlag.Cheat;
    // Positions set both Fatigue and Positions, so a dirty frame carries fatigue values as well as
    // positions.
    if (FirstServeFlag || IsDirty)
      flags |= FrameFlag.Fatigue;
    if (ActionMode != 0)
    {
      flags |= FrameFlag.Counters;
      flags |= FrameFlag.Level;
    }
    if (endOfDemo)
      flags |= FrameFlag.EndOfDemo;
    if (IsDirty)
      flags |= FrameFlag.Positions;
    if (InjuredPlayer != -1)
      flags |= FrameFlag.Injury;
    if (BoostMask != 0)
      flags |= FrameFlag.Boost;
    // Any flag at all forces score 3, so the point-start side must then travel as a flag instead
    // of as the score.
    if (flags != FrameFlag.None)
      score = 3;
    if (ActionMode != 0)
    {
      // Example: ActionMode 2 with no other flags leaves score 2, so the reader sets
      // ExpectedServer 2; with an injury also pending, score is 3 and PointSecond is added
      // instead.
      if (score != 0)
        flags |= ActionMode == 2 ? FrameFlag.PointSecond : FrameFlag.PointFirst;
      else
        score = ActionMode;
    }

    bool first = true;
    for (int i = 0; i < 4; i++)
    {
      OnlineState.PadInput pad = new OnlineState.PadInput();
      AiController player = Players[i];
      // A pad byte is written for each human; slot 3 is written even if it is not human when no
      // byte has been written yet, so every frame holds at least one pad byte to carry the score.
      if (player.Profile.Soul != PlayerRole.Human && (i != 3 || !first))
        continue;
      pad.AxisX = player.Input < 0 ? -1 : player.Input > 0 ? 1 : 0;
      pad.AxisY = player.Heading2 < 0 ? -1 : player.Heading2 > 0 ? 1 : 0;
      pad.Button = player.Phase;
      if (first)
      {
        pad.Score = score;
        first = false;
      }
      else
      {
        pad.Score = 0;
      }
      stream.WriteByte(pad.Data);
    }

    // Nothing follows the pads unless score is 3, which matches the reader reading flags only in
    // that case.
    if (flags != FrameFlag.None)
    {
      // The reader checks HighByte in the first byte it reads, so the second byte is written only
      // when bits above the low eight are in use.
      if (((int)flags & 0xFF00) != 0)
        flags |= FrameFlag.HighByte;
      stream.WriteSByte((sbyte)flags);
      if ((flags & FrameFlag.HighByte) != 0)
        stream.WriteSByte((sbyte)((int)flags >> 8));
    }

    // Sections below are written in the order ReadFrame and ApplyDemoFrame read them: injury,
    // boosts, resync, positions, fatigue, counters, cheat, speed ratio, then point start.
    if ((flags & FrameFlag.Injury) != 0)
    {
      stream.WriteSByte((sbyte)InjuredPlayer);
      stream.WriteLong((long)Players[InjuredPlayer].Injury);
    }

    if ((flags & FrameFlag.Boost) != 0)
    {
      stream.WriteSByte((sbyte)BoostMask);
      for (int i = 0; i < 4; i++)
      {
        // For each player in the mask, a slot mask follows, then one byte for each set slot below
        // BaseStep; slot 9 adds two XP config bytes, which the reader stores back into Config.
        if ((BoostMask & 1 << i) != 0)
        {
          AiController player = Players[i];
          stream.WriteInt(player.BoostMask);
          for (int slot = 0; slot < BaseStep; slot++)
          {
            if ((player.BoostMask & 1 << slot) != 0)
            {
              stream.WriteSByte((sbyte)player.Limits[slot]);
              if (slot == 9)
              {
                stream.WriteSByte((sbyte)player.Config.GetInt("XpBoostCost", 0, true));
                stream.WriteSByte((sbyte)player.Config.GetInt("XpBoostNbPoint", 0, true));
              }
            }
          }
        }
      }
    }

    if ((flags & FrameFlag.Resync) != 0)
      stream.WriteInt(ClipIndex);

    // Players with no role are skipped here and by the reader, so both sides must agree on which
    // slots are occupied.
    if ((flags & FrameFlag.Positions) != 0)
    {
      stream.WriteLong((long)Ball.X);
      stream.WriteLong((long)Ball.Y);
      stream.WriteLong((long)Ball.z);
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        stream.WriteLong((long)player.PosX);
        stream.WriteLong((long)player.PosY);
        stream.WriteLong((long)player.PosZ);
      }
    }

    if ((flags & FrameFlag.Fatigue) != 0)
    {
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        // Only players using tiredness get values, both here and in ApplyDemoFrame.
        if (player.Profile.UseTiredness)
        {
          stream.WriteLong((long)player.Fatigue);
          stream.WriteLong((long)player.Boost);
        }
      }
    }

    if ((flags & FrameFlag.Counters) != 0)
    {
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        for (int c = 0; c < 4; c++)
          stream.WriteInt(player.Counters[c]);
        for (int s = 0; s < 2; s++)
        {
          stream.WriteInt(player.Speeds[s]);
          stream.WriteInt(player.Accelerations[s]);
        }
        // The level byte is written for each occupied player inside the counters section, and is
        // read back and compared there.
        if ((flags & FrameFlag.Level) != 0)
          stream.WriteSByte(player.Profile.Level);
      }
    }

    if (PendingCheat != 0)
      stream.WriteShort((short)PendingCheat);

    // Example: a speed ratio of 1.0 gives 255.99, which truncates to 255 and is stored through the
    // sbyte cast as the same bit pattern.
    if (GameMode.fyf == GameMode.MatchPhase.Network && (flags & FrameFlag.Level) != 0)
      stream.WriteSByte((sbyte)(OnlineState.ComputeSpeedRatio() * 255.99f));

    // This checks the local flags built above, as the reader does. The point-start payload
    // is read back by ApplyDemoFrame whenever ExpectedServer is non-zero.
    if ((flags & FrameFlag.Resync) == 0 && ActionMode != 0)
    {
      // The seven ints are the ActionArgs filled by RecordAction; clock, action index, optional
      // seed and the three random states follow, so playback can restore them at the point start.
      for (int i = 0; i < 7; i++)
        stream.WriteInt(ActionArgs[i]);
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul != PlayerRole.None)
          stream.WriteSByte((sbyte)player.LastAction);
      }
      stream.WriteLong((long)CGameTe.GameClock);
      stream.WriteInt(LastActionIndex);
      if (GameMode.fyf == GameMode.MatchPhase.Network)
        stream.WriteInt(LocalSeed);
      stream.WriteInt((int)CGameSys.m_Random.State1);
      stream.WriteInt((int)CGameSys.m_Random.State2);
      stream.WriteInt((int)CGameSys.m_Random.State3);
      if ((int)CGameTe.eri >= 2)
        stream.Flush();
    }

    // One-shot requests are cleared once written so they go into a single frame; IsDirty is not
    // reset here.
    PendingCheat = ButtonMask.None;
    ClipIndex = -1;
    ActionMode = 0;
    FirstServeFlag = false;
    // A give-up stops recording right after its frame, unless this call is already writing the
    // final frame.
    if (GiveUpTeam != -1 && !endOfDemo)
      (CGameSys.m_pCurrent as CGameTe).StopDemo();
  }

  /// <summary>
  /// In a match mode, ends the match unless the phase is already wd or we, then marks the demo
  /// finished so WritePlayerStats will skip saving.
  /// </summary>
  internal void EndDemo()
  {
    if (MatchMode == 0)
      MenuSystem.ExitRequested = true;
    else if (kq != MatchPhase.wd && kq != MatchPhase.we)
      EndMatch(1, true);
    CGameSys.m_DemoMode = DemoMode.Finished;
  }

  /// <summary>
  /// Returns false when playback cannot continue for this frame: the stream is exhausted or an
  /// EndOfDemo flag was read. A live stream only sets binding 26 and leaves the demo running.
  /// </summary>
  internal bool ReadFrame()
  {
    DataFile stream = CGameSys.m_pDemoFile;
    int score = 0;
    if (stream.GetCurrentPosition() >= stream.GetLength())
    {
      if (CGameSys.m_DemoStreaming == StreamingMode.Live)
        CGameTe.ButtonBinding26.Set(1d);
      else
        EndDemo();
      return false;
    }
    CGameTe.ButtonBinding26.Set(0d);

    bool first = true;
    for (int i = 0; i < 4; i++)
    {
      OnlineState.PadInput pad = new OnlineState.PadInput();
      AiController player = Players[i];
      // Mirrors the writer's pad rule so the same bytes are consumed; a non-human slot 3 byte is
      // read only for its score.
      if (player.Profile.Soul != PlayerRole.Human && (i != 3 || !first))
        continue;
      pad.Data = stream.ReadByte();
      if (player.Profile.Soul == PlayerRole.Human)
      {
        player.Input = (Scalar)pad.AxisX;
        player.Heading2 = (Scalar)pad.AxisY;
        player.Phase = pad.Button;
        player.ReadPad();
        // The decoded stick and fire values are also stored under InGame_p1 to InGame_p4 by slot
        // index, with JoyY multiplied by the player's Direction.
        string sectionName = "InGame_p" + (char)('1' + i);
        IniFile.IniSection section = Helpers.Settings.GetSection(sectionName, false, true);
        if (!ReferenceEquals(section, null))
        {
          section.SetValue("JoyX", (int)player.Input, Helpers.Settings);
          section.SetValue("JoyY", (int)player.Heading2 * player.Direction, Helpers.Settings);
          section.SetValue("JoyFire", player.Phase, Helpers.Settings);
        }
      }
      if (first)
      {
        score = pad.Score;
        first = false;
      }
    }

    // ExpectedServer is reset every frame; nonzero means this frame starts a point, serving side
    // ExpectedServer - 1.
    ExpectedServer = 0;
    bool boostsRead = false;
    if (score == 3)
    {
      FrameFlags = (FrameFlag)(stream.ReadByte() & 255);
      if ((FrameFlags & FrameFlag.HighByte) != 0)
        FrameFlags |= (FrameFlag)(stream.ReadByte() << 8);
      if ((FrameFlags & FrameFlag.EndOfDemo) != 0)
      {
        EndDemo();
        return false;
      }
      if ((FrameFlags & FrameFlag.Injury) != 0)
      {
        int injured = stream.ReadByte();
        Players[injured].Injury = (Scalar)stream.ReadLong();
      }
      if ((FrameFlags & FrameFlag.Boost) != 0)
      {
        int mask = stream.ReadByte();
        boostsRead = true;
        // Players outside the mask get ApplyBoosts(null, true), the same call used when the frame
        // has no boost section at all.
        for (int i = 0; i < 4; i++)
        {
          AiController player = Players[i];
          if ((mask & 1 << i) != 0)
          {
            int slots = stream.ReadInt();
            for (int slot = 0; slot < BaseStep; slot++)
            {
              if ((slots & 1 << slot) != 0)
              {
                // Unset slots fall back to the player's own Limits, so the array passed to
                // ApplyBoosts is complete up to BaseStep.
                BoostCosts[slot] = stream.ReadByte();
                if (slot == 9)
                {
                  player.Config.SetValue("XpBoostCost", stream.ReadByte(), Helpers.Settings);
                  player.Config.SetValue("XpBoostNbPoint", stream.ReadByte(), Helpers.Settings);
                }
              }
              else
              {
                BoostCosts[slot] = player.Limits[slot];
              }
            }
            player.ApplyBoosts(BoostCosts, false);
          }
          else
          {
            player.ApplyBoosts(null, true);
          }
        }
      }
      // A resync takes priority over a point start, and it clears ActionMode and CurrentSetIndex.
      if ((FrameFlags & FrameFlag.Resync) != 0)
      {
        Resync(stream.ReadInt());
        OnlineState.CurrentSetIndex = ActionMode = 0;
      }
      else if ((FrameFlags & FrameFlag.PointFirst) != 0)
      {
        ExpectedServer = 1;
      }
      else if ((FrameFlags & FrameFlag.PointSecond) != 0)
      {
        ExpectedServer = 2;
      }
    }
    else
    {
      // Without flags, the score itself is the point side: 0 for none, 1 or 2 for a start.
      ExpectedServer = score;
      FrameFlags = FrameFlag.None;
    }

    if (!boostsRead)
    {
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul != PlayerRole.None)
          player.ApplyBoosts(null, true);
      }
    }

    // Only a follower counts frames between point starts and checks that the count equals
    // SyncInterval + 1.
    if (IsFollowing)
    {
      FrameCount++;
      if (ExpectedServer != 0)
      {
        Assert.IsTrue(CGameTe.OldDemoFormat || FrameCount == GameMode.SyncInterval + 1, string.Empty);
        Assert.IsTrue(CGameTe.OldDemoFormat || ExpectedServer == OnlineState.CurrentSetIndex, string.Empty);
        StartPoint(ExpectedServer - 1, false);
      }
      // EffectCountdown is set by ApplyDemoFrame when fatigue arrives; when it reaches zero, the
      // quantised targets replace the raw values for every occupied player.
      if (EffectCountdown > 0)
      {
        if (--EffectCountdown == 0)
        {
          for (int i = 0; i < 4; i++)
          {
            AiController player = Players[i];
            if (player.Profile.Soul == PlayerRole.None)
              continue;
            player.Fatigue = player.TargetFatigue;
            player.Boost = player.TargetBoost;
          }
        }
      }
    }
    return true;
  }

  internal static Scalar ClampNormalized(Scalar value)
  {
    // Clamps to the fatigue range and quantises to 1/255 steps, so followers hold the same
    // precision as a byte. For example, 0.5 becomes 127 or 128 depending on Tuning.gwg, then
    // is divided by 255.
    int scaled = (int)(Mathf.Clamp((float)(long)value, (float)(long)Tuning.Zero, (float)(long)Tuning.One) * 255f + (long)Tuning.gwg);
    return new Scalar(scaled) / 255;
  }

  internal void ApplyDemoFrame()
  {
    DataFile stream = CGameSys.m_pDemoFile;
    if ((FrameFlags & FrameFlag.Positions) != 0)
    {
      // Streams older than version 3 still hold ball coordinates; they are read and thrown away to
      // keep the stream aligned.
      if ((int)DemoVersion < 3)
      {
        stream.ReadLong();
        stream.ReadLong();
        stream.ReadLong();
      }
      else
      {
        // SetAxisValue without force stores nothing unless AllowDebug, so positions are normally
        // consumed but not applied.
        SetAxisValue(stream.ReadLong(), ref Ball.Position.x, false);
        SetAxisValue(stream.ReadLong(), ref Ball.Position.y, false);
        SetAxisValue(stream.ReadLong(), ref Ball.Position.z, false);
      }
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        SetAxisValue(stream.ReadLong(), ref player.Anchor5.x, false);
        SetAxisValue(stream.ReadLong(), ref player.Anchor5.y, false);
        SetAxisValue(stream.ReadLong(), ref player.Anchor5.z, false);
      }
    }

    if ((FrameFlags & FrameFlag.Fatigue) != 0)
    {
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        if (player.Profile.UseTiredness)
        {
          // A follower keeps raw values now and stores byte-precision targets, which ReadFrame
          // copies in after CrowdNoise frames; other readers store the raw values directly via a
          // forced SetAxisValue.
          if (IsFollowing)
          {
            player.Fatigue = (Scalar)stream.ReadLong();
            player.Boost = (Scalar)stream.ReadLong();
            player.TargetFatigue = ClampNormalized(player.Fatigue);
            player.TargetBoost = ClampNormalized(player.Boost);
          }
          else
          {
            SetAxisValue(stream.ReadLong(), ref player.Fatigue, true);
            SetAxisValue(stream.ReadLong(), ref player.Boost, true);
          }
        }
      }
      EffectCountdown = CrowdNoise;
    }

    if ((FrameFlags & FrameFlag.Counters) != 0)
    {
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul == PlayerRole.None)
          continue;
        for (int c = 0; c < 4; c++)
          player.Counters[c] = stream.ReadInt();
        for (int s = 0; s < 2; s++)
        {
          player.Speeds[s] = stream.ReadInt();
          player.Accelerations[s] = stream.ReadInt();
        }
        // The level byte is read only when the Level flag is set because of the short-circuit,
        // matching the writer; a mismatch asserts unless ForcePreview is set.
        if ((FrameFlags & FrameFlag.Level) != 0 && stream.ReadByte() != player.Profile.Level && ForcePreview == -1)
          Assert.IsTrue(false, string.Empty);
      }
    }

    if ((FrameFlags & FrameFlag.Cheat) != 0)
      PendingCheat = (ButtonMask)stream.ReadShort();

    // Reads the speed ratio byte written after the cheat code and discards it.
    if (IsFollowing && (FrameFlags & FrameFlag.Level) != 0)
      stream.ReadByte();

    // GiveUpFirst ends the match with argument 1 and GiveUpSecond with 0.
    if ((FrameFlags & FrameFlag.GiveUpFirst) != 0)
      EndMatch(1, true);
    else if ((FrameFlags & FrameFlag.GiveUpSecond) != 0)
      EndMatch(0, true);

    if (PendingCheat != 0)
    {
      string cheat = null;
      // Each known cheat value is turned into a text code and replayed through HandleCheats; an
      // unknown value asserts and applies nothing.
      switch (PendingCheat)
      {
        default:
          Assert.IsTrue(false, string.Empty);
          break;
        case ButtonMask.All:
          cheat = "mtall";
          break;
        case ButtonMask.Run:
          cheat = "mtrun";
          break;
        case ButtonMask.Win:
          cheat = "mtwin";
          break;
        case ButtonMask.Bozo:
          cheat = "mtbozo";
          break;
        case ButtonMask.Kill:
          cheat = "mtkil";
          break;
      }
      if (cheat != null)
      {
        CheatBuffer = cheat;
        HandleCheats(true);
      }
      PendingCheat = ButtonMask.None;
    }

    // Reads the point-start payload in the writer's order; the recorded values overwrite local
    // ones after the asserts compare them.
    if (ExpectedServer != 0)
    {
      for (int i = 0; i < 7; i++)
        ActionArgs[i] = stream.ReadInt();
      for (int i = 0; i < 4; i++)
      {
        AiController player = Players[i];
        if (player.Profile.Soul != PlayerRole.None)
        {
          ActionId action = (ActionId)stream.ReadSByte();
          Assert.IsTrue(CGameTe.OldDemoFormat || player.LastAction == (int)action, string.Empty);
          // Action ids are clamped to None..21 before being stored.
          player.LastAction = Mathf.Clamp((int)action, (int)ActionId.None, 21);
        }
      }
      bool resynced = false;
      Assert.IsTrue(CGameTe.OldDemoFormat || ExpectedServer == ActionMode || ActionMode == -1, string.Empty);
      // A mismatch between the recorded side and the locally queued ActionMode means local play
      // drifted; the asserts on clock and random state are then skipped and StartPoint is forced
      // with true.
      if (ExpectedServer != ActionMode)
        resynced = true;
      Scalar clock = (Scalar)stream.ReadLong();
      int actionIndex = stream.ReadInt();
      Assert.IsTrue(resynced || CGameTe.OldDemoFormat || CGameTe.GameClock == clock && LastActionIndex == actionIndex, string.Empty);
      CGameTe.GameClock = clock;
      LastActionIndex = actionIndex;
      if (ExpectedServer != ActionMode)
        StartPoint(ExpectedServer - 1, true);
      // Only a follower reads the seed, while the writer adds it only in network mode.
      if (IsFollowing)
      {
        OnlineState.CurrentSetIndex = 0;
        FrameCount = 0;
        int seed = stream.ReadInt();
        Assert.IsTrue(CGameTe.OldDemoFormat || seed == LocalSeed, string.Empty);
        LocalSeed = seed;
      }
      uint seedX = (uint)stream.ReadInt();
      uint seedY = (uint)stream.ReadInt();
      uint seedZ = (uint)stream.ReadInt();
      Assert.IsTrue(resynced || CGameTe.OldDemoFormat || CGameSys.m_Random.State1 == seedX && CGameSys.m_Random.State2 == seedY && CGameSys.m_Random.State3 == seedZ, string.Empty);
      CGameSys.m_Random.State1 = seedX;
      CGameSys.m_Random.State2 = seedY;
      CGameSys.m_Random.State3 = seedZ;
    }
    else if (ExpectedServer != ActionMode)
    {
      // Local play queued a point this frame does not carry, so ActionMode -1 is set, which the
      // assert above accepts, and frames are read and applied until one starts a point or
      // ReadFrame returns false.
      ActionMode = -1;
      while (ReadFrame())
      {
        ApplyDemoFrame();
        if (ExpectedServer != 0)
          break;
      }
    }
    // ActionMode is cleared on every path so a queued point is consumed once.
    ActionMode = 0;
  }

  internal void SetAxisValue(long raw, ref Scalar target, bool force = false)
  {
    // Writes the raw long straight into the Scalar's ty field; nothing is stored unless AllowDebug
    // is set or force is true.
    if (!AllowDebug && !force)
      return;
    target.ty = raw;
  }

  internal void QueueAction(int action)
  {
    // Stored offset by one so that 0 can mean nothing queued: action 0 becomes ActionMode 1,
    // recorded as PointFirst or score 1, and replayed as StartPoint(0).
    ActionMode = action + 1;
  }

  internal void QueueTarget(int cue, int volume)
  {
    // A paused scene forwards to MainGame. Otherwise only one cue is pending at a time: further
    // calls are ignored while ExtraCueTime is positive, and the cue fires 90 clock units later,
    // e.g. clock 1000 gives 1090.
    if (IsPaused2)
    {
      CGameTe.MainGame.QueueTarget(cue, volume);
      return;
    }
    if (ExtraCueTime > 0)
      return;
    ExtraCueTime = CGameTe.GameClock + 90;
    ExtraCueId = cue;
    ExtraCueVolume = volume;
  }

  internal SoundEffect TryCastSkill(int playerIndex, bool ready, SoundEffect cue, int delay = -10000, bool positional = true, int channel = 0, int target = -1, float volume = 1f)
  {
    // A paused scene forwards to MainGame, but returns bas for a locked player who cannot act when
    // ready, or who has a nonzero Stage when not ready.
    if (IsPaused2)
    {
      if (playerIndex != -1)
      {
        AiController player = Players[playerIndex];
        if (player.IsLocked)
        {
          if (ready)
          {
            if (!player.CanAct)
              return SoundEffect.bas;
          }
          else if (player.Stage != 0)
          {
            return SoundEffect.bas;
          }
        }
      }
      return CGameTe.MainGame.TryCastSkill(playerIndex, ready, cue, delay, positional, channel, target, volume);
    }

    ActionState freeSlot = null;
    // While the secondary game is paused, each step (masked by CrowdSlots) has two slots used to
    // drop duplicate cues: a free slot is claimed, and a cue already in a slot is queued on
    // ReplayController, unless ShowBallBoys, and not played again.
    if (CGameTe.SecondaryGame.IsPaused2)
    {
      int index;
      int step = ShowBallBoys ? CGameTe.SecondaryGame.CooldownTimer : CooldownTimer;
      ActionState[] slots = playerIndex != -1 ? Players[playerIndex].ButtonSlots[step & CrowdSlots] : ButtonSlots[step & CrowdSlots];
      for (index = 0; index < 2; index++)
      {
        ActionState candidate = slots[index];
        if (candidate.Cue == 0)
        {
          candidate.Cue = cue;
          freeSlot = candidate;
          break;
        }
        if (candidate.Cue == cue)
        {
          if (!ShowBallBoys)
            CGameTe.ReplayController.QueueInput(candidate.PlayedCue, delay, candidate.Index, volume);
          return SoundEffect.bas;
        }
      }
      // Reaching here with both slots used by other cues fails the assert, and the cue is then
      // played without a slot.
      Assert.IsTrue(index < 2, string.Empty);
    }

    cue = CGameTe.PlaySound(cue, delay, positional, channel, target, volume);
    // The claimed slot remembers what was played and its sound handle so a later duplicate can
    // requeue it.
    if (freeSlot != null)
    {
      freeSlot.PlayedCue = cue;
      freeSlot.Index = CGameTe.LastSoundHandle;
    }
    return cue;
  }

  internal SoundEffect ResolveSkillType(SoundEffect cue, int target = -1)
  {
    float volume = 1f;
    // Cues 13-16 and 49-51 play at CameraPanY volume, all others at 1.
    if ((int)cue >= 13 && (int)cue <= 16 || (int)cue >= 49 && (int)cue <= 51)
      volume = CameraPanY;
    if (!ReferenceEquals(AnnounceScreen, null))
    {
      // The screen sees cue - 3; both outputs are preset to -2, so an unchanged value leaves cue
      // and target as given. Example: cue 20 is passed as 17, and a returned 17 maps back to 20.
      int offset = -3;
      AnnounceScreen.Args[0] = (int)cue + offset;
      AnnounceScreen.Args[1] = target;
      FxNumHandle.Set(-2d);
      EndTimer.Set(-2d);
      AnnounceScreen.OnEnter(false);
      int result = (int)FxNumHandle.GetDouble();
      if (result >= 0)
      {
        cue = (SoundEffect)(result - offset);
        result = (int)EndTimer.GetDouble();
        if (result >= -1)
          target = result;
      }
    }
    return CGameTe.PlaySound(cue, 0, true, 0, target, volume);
  }

  internal void RecordAction(AiController player, int stat, AiController.ActionKind kind, int direction = -1, int count = 1, int spin = 0, int power = 0, bool lob = false)
  {
    // With a player, the seven ActionArgs are refilled; these are the ints RecordFrame writes at a
    // point start. With null, the previous player and stat are reused.
    if (player != null)
    {
      ActionArgs[0] = player.Index;
      ActionArgs[1] = stat;
      ActionArgs[2] = direction;
      ActionArgs[3] = (int)kind;
      ActionArgs[4] = spin;
      ActionArgs[5] = power;
      ActionArgs[6] = lob ? 1 : 0;
      AimDistance = Ball.LastVelocity.Length() * NetFrameA;
      player.LastBrakeTick = CGameTe.GameClock;
    }
    // ActionArgs[0] must hold a valid player index, including on a null call.
    Players[ActionArgs[0]].Profile.StatTable[ActionArgs[1]][0] += count;
    LastSyncTick = CGameTe.GameClock;
  }

  internal void RecordIdleAction()
  {
    // Passes count -1, so it undoes one count of the last recorded action: if that was player 2
    // stat 3, that player's StatTable[3][0] drops by one.
    RecordAction(null, 0, AiController.ActionKind.Idle, -1, -1, 0, 0, false);
  }

  internal void UpdateStatistics(bool updateHistory = false)
  {
    // Grid row 5 holds match totals over sets 0-4: stat 5 takes the maximum over sets, all other
    // stats are summed.
    CourtSlotGrid[5][0].ClearAll();
    CourtSlotGrid[5][1].ClearAll();
    string text;
    int seconds;

    for (int set = 0; set < 5; set++)
    {
      for (int team = 0; team < 2; team++)
      {
        for (int stat = 0; stat < 35; stat++)
        {
          if (stat == 5)
            CourtSlotGrid[5][team].Values[stat] = MathUtil.Max(CourtSlotGrid[5][team].Values[stat], CourtSlotGrid[set][team].Values[stat]);
          else
            CourtSlotGrid[5][team].Values[stat] += CourtSlotGrid[set][team].Values[stat];
        }
      }
      string section = "StatTeam1Set" + (char)('1' + set);
      CourtSlotGrid[set][0].ExportStats(section, CourtSlotGrid[set][1]);
      section = "StatTeam2Set" + (char)('1' + set);
      CourtSlotGrid[set][1].ExportStats(section, CourtSlotGrid[set][0]);
    }

    Helpers.Settings.SetNumber("Intern", "CurrentSet", BallBoyCount + 1);
    // An odd ReceiverSlot writes -1 for team 1 and 0 for team 2; an even one writes the reverse.
    Helpers.Settings.SetNumber("StatTeam1Set0", "Serv", (ReceiverSlot & 1) != 0 ? -1d : 0d);
    Helpers.Settings.SetNumber("StatTeam2Set0", "Serv", (ReceiverSlot & 1) != 0 ? 0d : -1d);
    if (kq != MatchPhase.wd && kq != MatchPhase.we)
    {
      // The current set's time comes from GameClock minus LastActionIndex, the match time from the
      // whole GameClock, each divided by 1000.
      RallyLog[BallBoyCount] = ((CGameTe.GameClock - LastActionIndex) / 1000).cly();
      RallyLog[5] = (CGameTe.GameClock / 1000).cly();
      ErrorCounts[BallBoyCount] = ElapsedTime - LastGameIndex;
      ErrorCounts[5] = ElapsedTime;
    }
    CourtSlotGrid[5][0].ExportStats("StatTeam1Set0", CourtSlotGrid[5][1]);
    CourtSlotGrid[5][1].ExportStats("StatTeam2Set0", CourtSlotGrid[5][0]);

    string scoreLine = string.Empty;
    for (int set = 0; set <= BallBoyCount; set++)
    {
      string section = MenuSystem.Identity("StatTeam1Set" + (char)('1' + set));
      // Example: games 7 and 6 with a point score of 5 give "7/6(5)"; with no point score on
      // either side, just "7/6".
      if (PointScores[set][0] != -1)
        text = string.Format("{0:D}/{1:D}({2:D})", GameScores[set][0], GameScores[set][1], PointScores[set][0]);
      else if (PointScores[set][1] != -1)
        text = string.Format("{0:D}/{1:D}({2:D})", GameScores[set][0], GameScores[set][1], PointScores[set][1]);
      else
        text = string.Format("{0:D}/{1:D}", GameScores[set][0], GameScores[set][1]);
      if (set != 0)
        scoreLine += " ";
      scoreLine += text;
      Helpers.Settings.SetString(section, "PrScore", text);

      seconds = RallyLog[set];
      if (CGameTe.ButtonBinding16.GetBool())
        seconds += ErrorCounts[set];
      // Time shows as hours:minutes'seconds, e.g. 3725 gives "1:02'05"; binding 16 adds
      // ErrorCounts first.
      text = string.Format("{0:D}:{1:D2}'{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
      Helpers.Settings.SetString(section, "PrTime", text);
      Helpers.Settings.SetNumber(section, "PrTimeMin", seconds / 60);

      for (int team = 0; team < 2; team++)
      {
        Helpers.Settings.SetNumber(section, "Score", GameScores[set][team]);
        if (set == BallBoyCount && team == GiveUpTeam)
          Helpers.Settings.SetString(section, "ScoreSmall", MenuSystem.GetLocalized("EOM_Retired", true, false));
        else if (PointScores[set][team] != -1)
          Helpers.Settings.SetNumber(section, "ScoreSmall", PointScores[set][team]);
        else
          Helpers.Settings.SetNumber(section, "ScoreSmall", -1d);
        // The same section variable is switched to team 2 after team 0 is written.
        if (team == 0)
          section = MenuSystem.Identity("StatTeam2Set" + (char)('1' + set));
      }
    }

    for (int team = 0; team < 2; team++)
    {
      string section = MenuSystem.Identity("StatTeam" + (char)('1' + team));
      // A true XOR selects the local ranking values and a false one the opponent's stored values;
      // with LocalOnFirstSide true, team 0 gets the local ones.
      Helpers.Settings.SetNumber(section, "EloLevel", (team != 0) ^ GameMode.LocalOnFirstSide ? Helpers.Settings.GetInt("OnlineRanking", "Level", 0, true) : Helpers.Settings.GetInt("NW_Intern", "OtherLevel", 0, true));
      Helpers.Settings.SetNumber(section, "Elo", (team != 0) ^ GameMode.LocalOnFirstSide ? Helpers.Settings.GetInt("OnlineRanking", "Elo", 0, true) : Helpers.Settings.GetInt("NW_Intern", "OtherELO", 0, true));
      Helpers.Settings.SetNumber(section, "EloNbGame", (team != 0) ^ GameMode.LocalOnFirstSide ? Helpers.Settings.GetInt("OnlineRanking", "NbGame", 0, true) : Helpers.Settings.GetInt("NW_Intern", "OtherNbGameELO", 0, true));
      Helpers.Settings.SetNumber(section, "NbSet", Ladder[team]);
    }

    Helpers.Settings.SetString("StatTeam1Set0", "PrScore", scoreLine);
    seconds = RallyLog[5];
    if (CGameTe.ButtonBinding16.GetBool())
      seconds += ErrorCounts[5];
    text = string.Format("{0:D}:{1:D2}'{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    Helpers.Settings.SetString("StatTeam1Set0", "PrTime", text);
    Helpers.Settings.SetNumber("StatTeam1Set0", "GiveUp", GiveUpTeam);

    // Occupied players are saved into consecutive sections, so players in slots 0 and 2 become
    // InGame_p1 and InGame_p2.
    int savedPlayers = 0;
    for (int i = 0; i < 4; i++)
    {
      if (Players[i].Profile.Soul == PlayerRole.None)
        continue;
      string section = "InGame_p" + (char)('1' + savedPlayers);
      Players[i].SavePlayer(MenuSystem.Identity(section), ed.bag, true);
      savedPlayers++;
    }
    Helpers.Settings.SetNumber("Intern", "NbStatPlayer", savedPlayers);
    Helpers.Settings.SetString("Intern", "SectionMode", "InGame");

    if (updateHistory)
    {
      int games = GameScores[BallBoyCount][0] + GameScores[BallBoyCount][1];
      // Up to eight history entries are kept; the shift copies from the top down so that no entry
      // is overwritten before it is moved.
      HistoryCount = Mathf.Min(HistoryCount + 1, 8);
      for (int i = 0; i < 7; i++)
      {
        for (int team = 0; team < 2; team++)
          CourtSlotTable[8 - i - 1][team].CopyFrom(CourtSlotTable[8 - i - 2][team]);
      }
      for (int team = 0; team < 2; team++)
      {
        Scalar weightSum = (Scalar)0;
        AverageStats[team].ClearAll();
        // Entry 0 becomes the change since the last call; the first game of a set copies the set
        // as it is, and with zero games the previous set is used, or entry 0 is cleared for both
        // teams before the first set.
        if (games != 1)
        {
          int set = BallBoyCount;
          if (games == 0)
            set--;
          if (set >= 0)
          {
            for (int stat = 0; stat < 35; stat++)
              CourtSlotTable[0][team].Values[stat] = CourtSlotGrid[set][team].Values[stat] - BaselineStats[team].Values[stat];
          }
          else
          {
            foreach (PlayerStats stats in CourtSlotTable[0])
              stats.ClearAll();
          }
        }
        else
        {
          CourtSlotTable[0][team].CopyFrom(CourtSlotGrid[BallBoyCount][team]);
        }
        BaselineStats[team].CopyFrom(CourtSlotGrid[BallBoyCount][team]);
        // Newer entries weigh more: weights 16, 15, 14 for three entries sum to 45. HistoryCount
        // is at least 1 here, so the divisor is never zero.
        for (int i = 0; i < HistoryCount; i++)
        {
          Scalar weight = (Scalar)(16 - i);
          for (int stat = 0; stat < 35; stat++)
            AverageStats[team].Values[stat] += CourtSlotTable[i][team].Values[stat] * weight;
          weightSum += weight;
        }
        for (int stat = 0; stat < 35; stat++)
          AverageStats[team].Values[stat] /= weightSum;
      }
    }
  }

  internal void WritePlayerStats()
  {
    // Nothing is saved without a level name, or during playback or after a demo has finished.
    if (LevelName.Length == 0 || CGameSys.m_DemoMode == DemoMode.Playback || CGameSys.m_DemoMode == DemoMode.Finished)
      return;
    for (int i = 0; i < CGameSys.m_MaxPlayers; i++)
    {
      AiController player = Players[i];
      if (player.Profile.Soul == PlayerRole.None)
        continue;
      int slot = i;
      bool local = false;
      // In an online match (TrialTimeLeft -1 outside one) only the local side is saved, and slot is
      // remapped so that local players use sections starting at p1.
      if (CGameTe.TrialTimeLeft != -1f)
      {
        // With flag bit 4, a first-side local player saves slots 0 and 1; otherwise only slot 2 is
        // saved, as p1. Without it, the parity test keeps even slots (p1, p3) or odd slots shifted
        // down (1 to p1, 3 to p3).
        if ((Flags & 4) != 0)
        {
          if ((i != 2) ^ GameMode.LocalOnFirstSide)
            continue;
          if (GameMode.LocalOnFirstSide)
          {
            if (i >= 2)
              break;
          }
          else
          {
            slot -= 2;
          }
          local = true;
        }
        else
        {
          if ((i + (GameMode.LocalOnFirstSide ? 1 : 0) & 1) == 0)
            continue;
          slot -= GameMode.LocalOnFirstSide ? 0 : 1;
          local = true;
        }
      }

      CoachRoster.CoachTournament.MatchStatistics stats = player.Profile;
      // Column 0 holds current values and is added into the totals columns 1, 3 and 5; distance
      // adds Dist[0] / 1000 + 1.
      stats.Dist[1] += stats.Dist[0] / 1000 + 1;
      stats.Ace[1] += stats.Ace[0];
      for (int k = 0; k < 7; k++)
      {
        stats.StatTable[k][1] += stats.StatTable[k][0];
        stats.StatTable[k][3] += stats.StatTable[k][2];
        stats.StatTable[k][5] += stats.StatTable[k][4];
      }

      string section = LevelName + "_p";
      if (CGame.WorldTour.TourScreen != Draw2.ScreenState.None)
      {
        if (!CGame.WorldTour.IsHumanPlayer(player.Style.TourNum))
          continue;
        TournamentEntry entry = CGame.WorldTour.GetEntrant(player.Style.TourNum);
        CoachRoster.CoachTournament tournament = CGame.WorldTour.GetCoachSlot(entry);
        ArrayFactory.bxm<int>(tournament.Stats.StatTable, stats.StatTable, 0);
        ArrayFactory.bxm<int>(tournament.Stats.Dist, stats.Dist, 0);
        ArrayFactory.bxm<int>(tournament.Stats.Ace, stats.Ace, 0);
        section += (char)('1' + entry.Mode);
        tournament.Stats.SaveStats(MenuSystem.Identity(section), ed.dgi, true);
      }
      else
      {
        section += (char)('1' + slot);
        Scalar drag = player.Drag;
        Scalar mass = player.Mass;
        // Drag and mass are swapped to their base values only for the save, so live values are not
        // written, and are restored right after.
        player.Drag = player.BaseDrag;
        player.Mass = player.BaseMass;
        player.SavePlayer(MenuSystem.Identity(section), ed.dgi, local);
        player.Drag = drag;
        player.Mass = mass;
      }
    }
  }

  internal static void WriteMatchLogHeader(DataFile stream, string path = "Ini/MatchLog-Header.html")
  {
    // Copies the header file's text into the stream; if it is not found, a warning is logged and
    // nothing is written.
    string header = DataFile.ReadAllText(path, false);
    if (header != null)
      stream.WriteString(header);
    else
      Debug.LogWarningFormat("Can't find '{0}'", path);
  }
}
