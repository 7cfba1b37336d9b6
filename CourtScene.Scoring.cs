using UnityEngine;

/// <summary>
/// CourtScene's match state fields, the scoring of points, games, tie-breaks and sets, the end of
/// a match, the line judges' animations and the per-frame render calls CGameTe makes.
/// </summary>
internal partial class CourtScene
{
    /// <summary>Split view puts one camera per human side on the screen.</summary>
    internal enum ViewMode
    {
        Normal,
        Split,
        Panorama
    }

    /// <summary>Network "Arcade" setting; indexes MaterialsA/MaterialsB (player drag and mass).</summary>
    internal enum ArcadeMode
    {
        Off,
        On
    }

    /// <summary>"Feminize" setting: never, for tour players only, or always.</summary>
    internal enum FeminizeMode
    {
        Never,
        Auto,
        Always
    }

    /// <summary>Where a doubles partner stands for the return (UpdateBall).</summary>
    internal enum BallOutcome
    {
        None,
        ReturnInside,
        ReturnOutside,
        ReturnLine
    }

    internal MatchPhase kq;

    /// <summary>Phase to go back to after a change of ends.</summary>
    internal MatchPhase kr;

    internal PlayState no;

    internal ViewMode lk;

    /// <summary>Cheat switches (mtall, mtrun, mtbozo...).</summary>
    internal ButtonMask lj;

    /// <summary>Cheat entered this frame, written to the demo stream.</summary>
    internal ButtonMask PendingCheat;

    internal ButtonMask HeldButtons;

    internal TieBreak lm;

    internal ServeFlag PendingStatus;

    internal SkillFlags Skills;

    internal BallState px;

    /// <summary>Crowd cue of the last point; fus when none.</summary>
    internal SoundEffect ks;

    /// <summary>Announcement queued for the end of the wait between points (end of a set).</summary>
    internal SoundEffect kt;

    /// <summary>Set by the scoring when the players change ends before the next point.</summary>
    internal ca ln;

    internal ArcadeMode Arcade;

    internal FeminizeMode Feminize;

    internal SkillModeKind SkillMode;

    internal FrameFlag FrameFlags;

    /// <summary>Version of the demo being played; positions of older demos are skipped.</summary>
    internal int DemoVersion = CurrentDemoVersion;

    internal const int CurrentDemoVersion = 3;

    /// <summary>Replay mode seen by the last UpdateCamera (CGameTe.euc).</summary>
    internal ReplayKind sy;

    static CourtScene()
    {
        // Court geometry in centimetres: half widths of the singles and doubles courts (8.23 m and
        // 10.97 m), whose difference is WideCourtWidth.
        BaseDelay = new Scalar("411.5");
        AltBaseScale = BaseDelay + WideCourtWidth;
        // The ball's radius (6.7 cm ball): bounce height, line call margin, lowest contact height;
        // in metres for the spin ratio, which compares it with the flight speed in m/s.
        ChairFrameA = new Scalar("3.35");
        ChairFrameB = ChairFrameA;
        SpeedOffset = new Scalar("0.0335");
        ReferenceSpeed = ChairFrameA;
        // Net height at the centre (0.914 m) and at the posts (1.07 m).
        SpeedSumA = new Scalar("91.4");
        SpeedSumB = (Scalar)107;
        // Net posts 0.914 m outside the singles and the doubles sidelines.
        BoardWidthLeft = BaseDelay + SpeedSumA;
        BoardWidthRight = AltBaseScale + SpeedSumA;
        // cm/s to km/h.
        NetFrameA = new Scalar("0.036");
        NetFrameB = Tuning.Percent(50);
        BallFrame = (Scalar)1;
        BaseFrame = Tuning.Percent(25);
        CourtNames = new string[] { "Practice", "PlayBall", "TieBreak", "SuperTieBreak" };
        CourtLineNames = new string[] { "CourtLines", "CourtLinesNoCorridor" };
        CourtLineObjects = new GameObject[2];
        AnimationNames = new string[] { "HudInfoName01", "HudInfoName02" };
        AnimationIndices = new int[][] { new int[] { 90, 4 }, new int[] { 70, 2 }, new int[] { 0, 1 } };
        MaterialsA = new Scalar[] { Tuning.One, Tuning.Percent(150) };
        MaterialsB = new Scalar[] { Tuning.One, Tuning.Percent(150) };
        BoardNames = new string[] { "FirstServe", "SecondServe" };
        BoardIndices = new int[2];
        ClipFrames = new Scalar[2];
        BoostCosts = new int[10];
        CourtParts = new CourtPart[0];
        DefaultCourtName = "Court01";
        DefaultStadiumName = "Stadium01";
        ClampScratch = new float[2];
        CurrentCamera = new FloatRect();
        CurrentRig = new FloatRect();
        CameraSettings = new Polarity();
    }

    /// <summary>
    /// A point won by team side in a match: the game score, deuce, the tie-break, games, sets
    /// and the end of the match.
    /// </summary>
    internal void hk(int side, bool resetTimer)
    {
        int other = side ^ 1;
        GameScores2[side]++;
        if (ActiveServes != 0)
        {
            int total = GameScores2[0] + GameScores2[1];
            if (GameScores2[side] >= ActiveServes + 4 && GameScores2[side] - GameScores2[other] >= 2)
            {
                PointScores[BallBoyCount][0] = GameScores2[0];
                PointScores[BallBoyCount][1] = GameScores2[1];
                // The player who received first in the tie-break serves the next set.
                ReceiverSlot = SavedReceiver;
                LeftSide = ReturnScore;
                GameWon(side);
                return;
            }
            // In a tie-break the serve changes after the first point and then every two points,
            // and the ends change every six points.
            if ((total & 1) != 0)
            {
                NextServer();
            }
            if (total % 6 == 0)
            {
                ln = ca.ChangeEnds;
            }
            // Serves alternate between the right (even totals) and the left court.
            Ball.Facing.Set((total & 1) == 0 ? 1 : -1);
            ReportScores();
            return;
        }
        if (GameScores2[0] == 4 && GameScores2[1] == 4)
        {
            // Advantage lost: back to deuce.
            GameScores2[0] = GameScores2[1] = 3;
        }
        if (GameScores2[0] == 3 && GameScores2[1] == 3)
        {
            DeuceCount++;
        }
        if (GameScores2[side] >= 4 && GameScores2[side] - GameScores2[other] >= 2)
        {
            GameWon(side);
            return;
        }
        Ball.Facing.Set(((GameScores2[0] + GameScores2[1]) & 1) == 0 ? 1 : -1);
        ReportScores();
        UpdateBoardState(true);
    }

    /// <summary>A point of practice: counted for the winning side and shown.</summary>
    internal void im(int side)
    {
        GameScores2[side]++;
        Helpers.Settings.SetNumber(side == 0 ? "StatTeam1Set0" : "StatTeam2Set0", "ScoreNum", GameScores2[side]);
    }

    /// <summary>The game goes to side: the set, the tie-break at GamesPerSet all, or the next game.</summary>
    private void GameWon(int side)
    {
        int other = side ^ 1;
        GameScores2[0] = GameScores2[1] = 0;
        DeuceCount = 0;
        GameScores[BallBoyCount][side]++;
        CrowdCount++;
        int[] games = GameScores[BallBoyCount];
        bool lastSet = BallBoyCount == ExtraGameCount;
        if (ActiveServes != 0 || (games[side] >= FlagCount && games[side] - games[other] >= 2))
        {
            hn(side);
            return;
        }
        if (games[side] == FlagCount && games[other] == FlagCount && !(lastSet && lm == TieBreak.None))
        {
            // Games all at GamesPerSet: a tie-break, a super tie-break in the last set if set so.
            bool super = lastSet && lm == TieBreak.Super;
            ActiveServes = (super ? LightLevel : ServeTarget) - 4;
            MatchMode = super ? 3 : 2;
            NextServer();
            SavedReceiver = ReceiverSlot;
            ReturnScore = LeftSide;
        }
        else
        {
            NextServer();
        }
        // Ends change after every odd game of a set.
        if (((games[0] + games[1]) & 1) != 0)
        {
            ln = ca.ChangeEnds;
        }
        ReportScores();
        UpdateStatistics(false); // the set score shown by the HUD
        UpdateBoardState(true);
    }

    /// <summary>The serve goes to the next slot, alternating the teams; the receiver follows.</summary>
    private void NextServer()
    {
        ReceiverSlot = (ReceiverSlot + 1) & 3;
        LeftSide = (LeftSide + 1) & 3;
        Ball.Facing.Set(1);
    }

    /// <summary>
    /// The set goes to team: sets won, the end of the match at NbSet, otherwise the next set with
    /// its statistics announced before the next point.
    /// </summary>
    internal void hn(int team)
    {
        int set = BallBoyCount;
        int[] games = GameScores[set];
        Ladder[team]++;
        GameScores2[0] = GameScores2[1] = 0;
        DeuceCount = 0;
        if (ActiveServes != 0)
        {
            ActiveServes = 0;
            MatchMode = 1;
        }
        RallyLog[set] = ((CGameTe.GameClock - LastActionIndex) / 1000).cly();
        ErrorCounts[set] = ElapsedTime - LastGameIndex;
        if (Ladder[team] >= NbSet)
        {
            EndMatch(team, false);
            return;
        }
        NextServer();
        if (((games[0] + games[1]) & 1) != 0)
        {
            ln = ca.ChangeEnds;
        }
        BallBoyCount = Mathf.Min(set + 1, GameScores.Length - 1);
        LastActionIndex = CGameTe.GameClock.cly();
        LastGameIndex = ElapsedTime;
        kt = team == 0 ? SoundEffect.vn : SoundEffect.vo;
        PendingStatus = ServeFlag.Break;
        ReportScores();
        UpdateBoardState(true);
    }

    /// <summary>
    /// Ends the match with winner's team ahead; retired marks a give-up (injury, quit). The
    /// statistics are written and MatchEnd opens once the delay runs out (UpdateFrame).
    /// </summary>
    internal void EndMatch(int winner, bool retired)
    {
        if (kq == MatchPhase.wd || kq == MatchPhase.we)
        {
            return;
        }
        if (retired)
        {
            GiveUpTeam = winner ^ 1;
            Helpers.Settings.SetValue("Intern", "Retired", 1.0);
        }
        if (Ladder[winner] <= Ladder[winner ^ 1])
        {
            Ladder[winner] = Mathf.Max(Ladder[winner ^ 1] + 1, Mathf.Min(NbSet, Ladder[winner] + 1));
        }
        ActiveServes = 0;
        ln = ca.bbv;
        AnimationIndex = winner;
        kq = MatchPhase.wd;
        LocalSeed = (CGameTe.GameClock + 3000).cly();
        Helpers.Settings.SetNumber("Intern", "Winner", winner);
        ReportScores();
        UpdateStatistics(true);
        WritePlayerStats();
    }

    /// <summary>
    /// Restores the serve of a match resumed at a changeover: team serves, the receiver is on the
    /// other team; after a give-up the serve is not moved.
    /// </summary>
    internal void RestoreServer(int team, bool keep)
    {
        if (keep)
        {
            return;
        }
        if ((ReceiverSlot & 1) != team)
        {
            NextServer();
        }
    }

    /// <summary>
    /// Plays action on a line judge. restart plays it even when it is already running, and also on
    /// the mirrored judge five slots on (left and right swapped): without it only the judge of one
    /// end is played (the baseline and service line calls, the receiver's service line judge).
    /// </summary>
    internal void iv(AnimationKey key, ActionId action, bool restart)
    {
        int slot = (int)key;
        MotionState state = Animators[slot];
        if (!restart && state.Action == action)
        {
            return;
        }
        state.BeginTransition(action, !restart, new Scalar());
        if (LineJudgeAnimators[slot] != null)
        {
            LineJudgeAnimators[slot].Play(action, 0f, !restart, 0);
        }
        if (restart && slot < 5 && LineJudgeAnimators[slot + 5] != null)
        {
            ActionId mirrored = iu(action);
            Animators[slot + 5].BeginTransition(mirrored, !restart, new Scalar());
            LineJudgeAnimators[slot + 5].Play(mirrored, 0f, !restart, 0);
        }
    }

    /// <summary>The same judge animation seen from the other end: left and right calls swap.</summary>
    internal static ActionId iu(ActionId action)
    {
        if (action == ActionId.zc)
        {
            return ActionId.zd;
        }
        if (action == ActionId.zd)
        {
            return ActionId.zc;
        }
        return action;
    }

    /// <summary>
    /// Court level of detail (0 to 3, NoFrame for the LOD setting): ball boys from 1, camera men
    /// and the crowd from 2, the crowd's animation from 3.
    /// </summary>
    internal void SetFrame(int lod, bool force)
    {
        if (lod == NoFrame)
        {
            lod = (int)CGameTe.LodSetting.GetValue();
        }
        ShowBallBoys = lod >= 1;
        ShowCameraMen = lod >= 2;
        for (int i = 0; i < BallBoys.Length; i++)
        {
            if (BallBoys[i] != null)
            {
                BallBoys[i].SetVisible(ShowBallBoys);
            }
        }
        for (int i = 0; i < CameraMen.Length; i++)
        {
            if (CameraMen[i] != null)
            {
                CameraMen[i].SetVisible(ShowCameraMen);
            }
        }
        for (int i = 0; i < CrowdAnimators.Length; i++)
        {
            if (CrowdAnimators[i] != null)
            {
                CrowdAnimators[i].SetVisible(lod >= 3);
            }
        }
        BallController.SetBlend(lod >= 2 ? 1f : 0f, force);
    }

    /// <summary>Shadow casting of the court's people for a shadow quality (-1: the setting).</summary>
    internal void SetCameraMode(int quality)
    {
        if (quality < 0)
        {
            quality = (int)CGameTe.ShadowQuality;
        }
        for (int i = 0; i < Players.Length; i++)
        {
            if (Players[i].Root != null)
            {
                SetCastShadows(Players[i].Root, quality >= 1);
            }
        }
        SceneObject[][] groups = { BallBoys, CameraMen, LineJudges, LineJudgeChairs, CrowdAnimators };
        foreach (SceneObject[] group in groups)
        {
            foreach (SceneObject item in group)
            {
                if (item != null && item.Root != null)
                {
                    SetCastShadows(item.Root, quality >= 2);
                }
            }
        }
        if (Umpire != null && Umpire.Root != null)
        {
            SetCastShadows(Umpire.Root, quality >= 2);
        }
    }

    internal static void SetCastShadows(GameObject root, bool cast)
    {
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            renderer.shadowCastingMode = cast ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    /// <summary>Clears the per-point effects: danger zone, ball trace and preview, aim markers.</summary>
    internal void ResetEffects()
    {
        EffectCountdown = 0;
        if (DangerZoneObject != null)
        {
            DangerZoneObject.SetVisible(false);
        }
        if (BallTraceObject != null)
        {
            BallTraceObject.SetVisible(false);
        }
        if (BallPreviewObject != null)
        {
            BallPreviewObject.SetVisible(false);
        }
        if (ActiveAimMarker != null)
        {
            ActiveAimMarker.SetVisible(false);
            ActiveAimMarker = null;
        }
    }

    /// <summary>The match clock shown by the HUD (ClockText, "[Intern]Clock"); the colon blinks.</summary>
    internal void UpdateClock()
    {
        int seconds = (CGameTe.GameClock / 1000).cly();
        bool blink = BlinkTime && (seconds & 1) != 0;
        ClockText = string.Format("{0:D}:{1:D2}", seconds / 60, seconds % 60);
        ClockTextSpaced = string.Format("{0:D} {1:D2}", seconds / 60, seconds % 60);
        ColonBlinkOn = blink;
        Helpers.Settings.SetString("Intern", "Clock", blink ? ClockTextSpaced : ClockText);
    }

    /// <summary>Ball boys, the umpire's head and the ball shadow follow the ball.</summary>
    internal void UpdateCourtObjects()
    {
        Vector3 ball = SceneObject.ToScenePosition(Ball.Position);
        if (UmpireHead != null && !Ball.m_Hidden)
        {
            UmpireHead.LookAt(ball);
        }
        if (BallShadowObject != null)
        {
            BallShadowObject.SetVisible(!Ball.m_Hidden);
            BallShadowObject.SetPosition(new Vector3(Ball.X.ToFloat(), Ball.Y.ToFloat(), BallFrame.ToFloat()));
        }
    }

    /// <summary>After the players moved: the active index passes to the next hitter once the ball crossed the net.</summary>
    internal void jc()
    {
        if (Ball.PreviousVelocity.y == 0)
        {
            return;
        }
        int side = Ball.PreviousVelocity.y > 0 ? 1 : -1;
        for (int i = 0; i < 4; i++)
        {
            AiController player = Players[i];
            if (player.Profile.Soul != PlayerRole.None && player.Direction * side < 0 && i != ActionArgs[0] && (i & 1) != (ActionArgs[0] & 1))
            {
                ActiveIndex = ((ActiveIndex & 1) == (i & 1)) ? ActiveIndex : i;
                break;
            }
        }
    }

    /// <summary>A bounce: the judge nearest to the bounce looks at it.</summary>
    internal void ix()
    {
        AnimationKey key = Ball.Y * Ball.Side > 640 ? AnimationKey.baa : AnimationKey.zy;
        if (Animators[(int)key].Action != ActionId.yy)
        {
            iv(key, ActionId.yy, false);
        }
    }

    /// <summary>True when the crowd may show: a 3D stadium and the court objects loaded.</summary>
    internal bool je()
    {
        return BallController.fw == ViewKind.bdl && IsLoaded && CourtTexture != null;
    }

    /// <summary>Projects a court point (cm) into the 640 x 480 overlay of camera.</summary>
    internal void ToOverlayPoint(CameraController camera, float x, float y, float z, out float overlayX, out float overlayY)
    {
        Vector3 clip = camera.WorldToClipPosition(new Vector3(x, y, z));
        overlayX = (clip.x + 1f) * 320f;
        overlayY = (clip.y + 1f) * 240f;
    }

    /// <summary>
    /// A new strike: the judges drop the calls of the last shot and watch again. The recorded
    /// action (ActionArgs) stays: its hitter may not strike again and its fault is still called.
    /// </summary>
    internal void ClearActions()
    {
        for (int i = 0; i < 5; i++)
        {
            if (Animators[i].Action != ActionId.yy)
            {
                iv((AnimationKey)i, ActionId.yy, true);
            }
        }
    }

    /// <summary>Frames left before the server may move, while the receiver takes position.</summary>
    internal int ServeDelay
    {
        get { return no == PlayState.AwaitingPlayer ? (LocalSeed - CGameTe.GameClock).cly() : 0; }
    }

    /// <summary>
    /// Menu action FormatTeamName: the name of the team given as first parameter ("A / B" in
    /// doubles) goes into the second parameter.
    /// </summary>
    internal void FormatScoreText(MenuItem.ActionEntry entry)
    {
        int team = entry.Parameters.GetInt(0) & 1;
        entry.Parameters.SetString(PlayerNames[team] ?? string.Empty, 1);
    }

    /// <summary>Camera of the frame, both views when split (CGameTe.UpdateCameras).</summary>
    internal void UpdateFrame2()
    {
        if (lk == ViewMode.Split)
        {
            UpdateCamera(CGameTe.CourtCameras[0], false);
            UpdateCamera(CGameTe.CourtCameras[1], true);
        }
        else
        {
            UpdateCamera(CGameTe.ActiveCamera, false);
        }
    }

    /// <summary>Visual update after the fixed steps of a frame: ball and court objects.</summary>
    internal void iy(float time)
    {
        ElapsedTime2 += time;
        Ball.UpdateVisuals();
        UpdateCourtObjects();
    }

    /// <summary>Visual update of a frame without fixed steps (paused or replay).</summary>
    internal void iz(float time)
    {
        iy(time);
    }

    /// <summary>Draws the court's moving things for the frame (CGameTe.RenderCourt).</summary>
    internal void jk()
    {
        Ball.Draw();
    }

    /// <summary>Shows or hides what moves on the court, for the picture of the bare 2D court.</summary>
    internal void ji(bool show)
    {
        for (int i = 0; i < Players.Length; i++)
        {
            if (Players[i].Root != null)
            {
                Players[i].Root.SetActive(show);
            }
        }
        SceneObject[] items = { BallShadowObject, BallTraceObject, BallPreviewObject, DangerZoneObject, Umpire };
        foreach (SceneObject item in items)
        {
            if (item != null)
            {
                item.SetVisible(show);
            }
        }
        Ball.m_Hidden = !show;
    }

    /// <summary>Views the court from the other end.</summary>
    internal void jj()
    {
        CameraController camera = CGameTe.ActiveCamera;
        camera.ViewOffset.z = -camera.ViewOffset.z;
        camera.ViewRotation.y = (camera.ViewOffset.z > 0f) ? Mathf.PI : 0f;
    }
}

/// <summary>Pending change of ends (CourtScene.ln).</summary>
internal enum ca
{
    bbv = 0,
    ChangeEnds = 1
}
