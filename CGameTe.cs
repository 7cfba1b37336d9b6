internal partial class CGameTe : CGame {
    /// <summary>
    /// MainGame is the court that every match path reads and draws. SecondaryGame is swapped in
    /// only while its IsPaused2 is set and no replay runs: RenderCourt and UpdateCameras point
    /// AiController.Game at it for one call and set it back to MainGame right after. PlaySound also
    /// reads ball speed from SecondaryGame when MainGame.ShowBallBoys is set.
    /// </summary>
    internal static CourtScene MainGame = new CourtScene();
    internal static CourtScene SecondaryGame = new CourtScene();
    /// <summary>
    /// While ReplayController.IsReplaying is true, SetPause returns at once and Update feeds
    /// playback input instead of stepping the match. ProcessFixedStep also calls ApplySeek in place
    /// of MainGame.UpdateFrame.
    /// </summary>
    internal static ReplayRecorder ReplayController = new ReplayRecorder();
    /// <summary>
    /// When non-null, maps a player slot to an index into CGameSys.m_pInput, where -1 means the
    /// slot reads no device. When null, slot i reads m_pInput[i] directly. IsFirstPlayerActive and
    /// ProcessFixedStep both follow this rule, so the two must stay in step.
    /// </summary>
    internal static int[] PlayerInputMap;
    internal static int[] ReserveSlots = new int[9];
    internal static int LastSoundHandle = -1;
    /// <summary>
    /// Seven devices by ten strike mappings. ReloadInputBindings fills devices 1 to 6 from the Keys
    /// and Joy sections and leaves device 0 as it is. AlternateStrikeYFlags uses the same device
    /// index.
    /// </summary>
    internal static ButtonMapping[][] StrikeKeyBindings = System.Array.ConvertAll(new int[7], device => ArrayFactory.bwx<ButtonMapping>(10));
    internal static bool[] AlternateStrikeYFlags = new bool[7];
    /// <summary>
    /// Set by UpdateCameras each frame to 1, or to the fraction of a fixed step elapsed since the
    /// last fixed step, for blending drawn positions between simulation steps.
    /// </summary>
    internal static float FadeAlpha;
    internal static bool OldDemoFormat;
    internal static bool ReservedFlag;
    /// <summary>
    /// Cleared at the start of each game-frame pass of Update. It is set again when no menu covers
    /// the court or when the open menu has flag 512, and ProcessFixedStep may clear it through
    /// OnlineState.CanPlay. It gates stepping, HUD markers and the work done in LateUpdate.
    /// </summary>
    internal static bool IsMatchRunning;
    internal static bool IsCourtReady;
    /// <summary>
    /// True only while Save2dCourt renders its capture. Meanwhile OnGUI skips the HUD and the base
    /// GUI, and UpdateCameras skips MainGame.UpdateFrame2, so nothing extra lands in the image.
    /// </summary>
    internal static bool IsCapturingCourt;
    internal static Scalar SecondsPerTick;
    internal static Scalar FallbackTimeStep;
    /// <summary>
    /// Advanced by SecondsPerTick for each simulated frame in which MainGame.UpdateFrame returns
    /// true. Update reads it to decide whether the autoback countdown runs and how far to push back
    /// LastPauseTime when a menu closes.
    /// </summary>
    internal static Scalar GameClock;
    internal static int PendingMenuAction;
    internal static int LastMenuAction;
    internal static CommandHandler LoadingScreen = new CommandHandler();
    internal static CGameSys.SettingHandle SoundToggle;
    internal static CGameSys.SettingHandle ButtonBinding01;
    internal static CGameSys.SettingHandle ButtonBinding02;
    internal static CGameSys.SettingHandle ButtonBinding03;
    internal static CGameSys.SettingHandle ButtonBinding04;
    internal static CGameSys.SettingHandle LodToggle;
    internal static CGameSys.SettingHandle LodSetting;
    internal static CGameSys.SettingHandle ButtonBinding06;
    internal static CGameSys.SettingHandle ButtonBinding07;
    internal static CGameSys.SettingHandle ButtonBinding08;
    internal static CGameSys.SettingHandle ButtonBinding09;
    internal static CGameSys.SettingHandle ButtonBinding10;
    internal static CGameSys.SettingHandle CameraController;
    internal static CGameSys.SettingHandle CameraAperture;
    internal static CGameSys.SettingHandle ButtonBinding13;
    internal static CGameSys.SettingHandle ButtonBinding14;
    internal static CGameSys.SettingHandle ButtonBinding15;
    internal static CGameSys.SettingHandle ButtonBinding16;
    internal static CGameSys.SettingHandle ButtonBinding17;
    internal static CGameSys.SettingHandle ButtonBinding18;
    internal static CGameSys.SettingHandle ButtonBinding19;
    internal static CGameSys.SettingHandle ButtonBinding20;
    internal static CGameSys.SettingHandle ButtonBinding21;
    internal static CGameSys.SettingHandle ButtonBinding22;
    internal static CGameSys.SettingHandle ButtonBinding23;
    internal static CGameSys.SettingHandle ButtonBinding24;
    internal static CGameSys.SettingHandle ButtonBinding25;
    internal static CGameSys.SettingHandle ButtonBinding26;
    internal static CGameSys.SettingHandle DevModeToggle;
    internal static CGameSys.SettingHandle ChatLog;
    internal static IniFile ActiveCourtSetup = null;
    /// <summary>
    /// The only rule merged by ApplySubBuildModifications: it targets entry NoNormalization of
    /// section WT_Static with value "0".
    /// </summary>
    internal static CGameSys.ConfigRule[] SubBuildSettings = new CGameSys.ConfigRule[]{new CGameSys.ConfigRule() {Level = 20190614, Section = "WT_Static", Entry = "NoNormalization", Value = "0"}};
    internal static GameMode.PeerStatus ReplayCursor;
    /// <summary>
    /// Bit 1 is set while a menu other than hb.hha is up, and bit 0 while the application is
    /// inactive; UpdatePlayerFlags builds it. Update refreshes LastMenuOpenTime only when both bits
    /// are clear.
    /// </summary>
    internal static int PlayerFlags = 0;
    /// <summary>
    /// -1 means nothing is pending, and Update consumes any other value once. A value of 2 marks
    /// the connection rejected, closes the session and goes back a menu. 0 unpauses and any other
    /// value pauses, both through SetPause with notify -1, so no pause message is sent back to the
    /// peer.
    /// </summary>
    internal static int PendingConnectionAction = -1;
    internal static int PendingQuitAction;
    /// <summary>
    /// A nonzero value asks Update to end the match with EndMatch(value - 1) and then reset this to
    /// 0. ProcessFixedStep sets it to 2 or 1, depending on GameMode.fyh, when the trial time runs
    /// out.
    /// </summary>
    internal static int PendingSessionAction;
    /// <summary>
    /// When set, the next online pass of Update calls ApplyQuitPenalty, which applies any stored
    /// penalty and clears this flag.
    /// </summary>
    internal static bool HasPendingRankingSync;
    internal static bool RankingNeedsUpload;
    // An online match's trial time: counted down in play, 0 once it ran out, -2/-3 the other ends the
    // match reads (OtherQuit); -1 outside an online session.
    internal static float TrialTimeLeft = -1f;
    /// <summary>
    /// Counted down by CGameSys.m_TimeByFrame while an online match sits behind a menu; at 0 Update
    /// closes all menus and returns to play. In online live play a value below 20000 blocks opening
    /// menus or stats (block reason 1). DrawHud shows it divided by 1000 and rounded.
    /// </summary>
    internal static float AutobackTimer;
    /// <summary>
    /// These hold Helpers.CurrentTimeMs stamps. Update treats play within 1500 ms of LastPauseTime
    /// as still in a rally, so input that would open menus stays blocked. Resuming from the pause
    /// key backdates the stamp by 500 ms, and closing a menu before the clock starts backdates it
    /// by 5000 ms.
    /// </summary>
    internal static double LastMenuOpenTime;
    internal static double LastPauseTime;
    internal static double LastRankingTime;
    internal static double LastTrainingTime;
    internal static Menu HudOverlay = null;
    /// <summary>
    /// The two split-screen cameras. ApplyPostProcessing and ApplyQualitySettings walk both, and in
    /// split view PlaySound decides pan mirroring from the first.
    /// </summary>
    internal static CameraController[] CourtCameras = ArrayFactory.bwx<CameraController>(2);
    internal static CameraController ActiveCamera = new CameraController();
    internal static UnityEngine.AudioListener GameAudioListener;
    internal static bool IsDemoRecording;
    internal static bool IsDemoLoopEnabled;
    internal static bool IsDemoSkipping;
    /// <summary>
    /// Restored on ActiveCamera and m_SplitCam each frame the court is visible. Update sets both
    /// masks to 0 while a menu hides the court, so nothing renders behind it.
    /// </summary>
    internal static int DefaultCullingMask;
    /// <summary>
    /// A snapshot taken by StartDemoMode of the value its mode watches: the set count, the games in
    /// the current set, or the GameScores2 total. ProcessFixedStep returns to normal mode once the
    /// live value differs, which ends the fast-forward.
    /// </summary>
    internal static int DemoTargetValue;
    /// <summary>
    /// -1 when idle. In recording mode bdq it holds the game total at the moment a timeout was due.
    /// Once MainGame.CooldownTimer reaches 0 and the total differs, the fast-forward stops and a
    /// replay starts.
    /// </summary>
    internal static int DemoStoredScore;
    /// <summary>
    /// These constants build UpdateCamera's default placement. Elevation below CameraBlendPoint
    /// moves the camera from distance 3567, height 400 to 4458.75, 1500; above it, the camera moves
    /// toward 320, 2300, and CameraFocalNear is also the distance the aperture blend pulls toward.
    /// Example for elevation 0.5: 0.5 / 0.65 = 0.769, distance 3567 + 891.75 × 0.769 ≈ 4253, height
    /// 400 + 1100 × 0.769 ≈ 1246.
    /// </summary>
    internal const float CameraFocalNear = 320f;
    internal const float CameraDistanceFar = 4458.75f;
    internal const float CameraDistanceNear = 3567f;
    internal const float CameraHeightLow = 400f;
    internal const float CameraHeightHigh = 1500f;
    internal const float CameraHeightTop = 2300f;
    internal const float CameraBlendPoint = 0.65f;
    internal static bool IsSessionQuitting = false;
    /// <summary>
    /// Triples of action, input kind and index: 16 actions, 48 strings. The directions read analog
    /// axes 0 and 1 with a sign, and the rest name button numbers 0 to 11. DefaultKeyboardMappings
    /// below pairs the same 16 actions with key names.
    /// </summary>
    internal static string[] DefaultKeyMappings = new string[]{"Up", "AnalogAxeNeg", "1", "Down", "AnalogAxePos", "1", "Left", "AnalogAxeNeg", "0", "Right", "AnalogAxePos", "0", "Button1", "Button", "0", "Button2", "Button", "1", "Button3", "Button", "2", "Menu", "Button", "3", "Button4", "Button", "4", "Button5", "Button", "5", "Button6", "Button", "6", "Button7", "Button", "7", "Button8", "Button", "8", "Button9", "Button", "9", "StrikeUp", "Button", "10", "StrikeDown", "Button", "11"};
    internal static string[] DefaultKeyboardMappings = new string[]{"Up", "UpArrow", "Down", "DownArrow", "Left", "LeftArrow", "Right", "RightArrow", "Button1", "LeftShift", "Button2", "LeftControl", "Button3", "LeftAlt", "Menu", "Return", "Button4", "Z", "Button5", "X", "Button6", "C", "Button7", "V", "Button8", "B", "Button9", "N", "StrikeUp", "S", "StrikeDown", "D"};
    private static bool SkipStrikeBindings;
    /// <summary>
    /// The number of simulation frames per fixed step while a demo fast-forwards with
    /// MainGame.CooldownTimer above 0. ProcessFixedStep retunes it from the measured frame rate
    /// within 3 to 12000, and maxLoopWhenSkipping keeps its peak for the quit log.
    /// </summary>
    private float loopsPerFrame = 100f;
    public UnityEngine.Camera m_SplitCam;
    private static string PendingGameName;
    private static string LoadingSceneName;
    private static string DebugText = string.Empty;
    internal static UnityEngine.Networking.UnityWebRequest CrashUploadRequest;
    internal static bool IsCrashUploading;
    internal static bool IsCrashPending;
    /// <summary>
    /// The loop phase seen when the crash was caught. The report subject calls it "Bug" for the
    /// Exit phase and "Crash" otherwise.
    /// </summary>
    private static LoopTracker.LoopPhase LastCrashKind;
    /// <summary>
    /// Each name goes through CGame.WorldTour.tm before lookup, and the file is attached to a crash
    /// report when found.
    /// </summary>
    private static string[] TourIniFiles = new string[]{"Ini/TourCategory.ATP.ini", "Ini/Tour.ATP.ini", "Ini/Players.ATP.ini"};
    /// <summary>
    /// Handshake with the tour worker. The main thread resets Done, sets Start and waits up to one
    /// second on Done, while the worker sets Done and blocks on Start between passes. Both events
    /// are auto-reset, so each Set releases one waiter.
    /// </summary>
    internal static System.Threading.AutoResetEvent WorkerStartEvent = new System.Threading.AutoResetEvent(false);
    internal static System.Threading.AutoResetEvent WorkerDoneEvent = new System.Threading.AutoResetEvent(false);
    internal static System.Threading.Thread TourWorkerThread;
    /// <summary>
    /// True while the worker sits in WaitForWorker with waiting set; OnApplicationQuit then keeps
    /// pulsing Start until IsWorkerFinished. IsShuttingDown makes WaitForWorker return false, which
    /// ends TourWorkerLoop.
    /// </summary>
    internal static bool IsWaitingForWorker;
    internal static bool IsShuttingDown;
    internal static bool IsWorkerFinished;
    /// <summary>
    /// Both are one-shot requests consumed by FlushPendingUpdates. HasPendingRender is raised after
    /// a batch of steps and leads to SyncPlayerBones. HasPendingCameraReset is raised by a frame in
    /// a recordable phase and leads to ReplayController.RecordSnapshot.
    /// </summary>
    internal static bool HasPendingRender;
    internal static bool HasPendingCameraReset;
    private float maxLoopWhenSkipping;
    public bool m_LogTeRandom;
    private static Drawable IntroImage;
    private static Drawable LoadingImage;
    private static bool ExtraFlagA;
    private static bool ExtraFlagB;
    private static TausRandom LocalRandom = new TausRandom();
    /// <summary>
    /// Index 0 marks the ball when it leaves the top of the view, and index 1 marks a player whose
    /// head falls below or beside it; see DrawPlayerMarkers.
    /// </summary>
    internal static CourtSprite[] CourtSprites = new CourtSprite[2];
    public UnityEngine.PostProcessing.PostProcessingProfile m_PostProcessingOutdoor;
    public UnityEngine.PostProcessing.PostProcessingProfile m_PostProcessingIndoor;
    /// <summary>
    /// A pan value meaning no panning. PlaySound plays such a cue centred but still queues it to
    /// the replay with this value.
    /// </summary>
    internal const int NoSoundPan = -10000;
    internal const int PlayerSlotCount = 4;
    internal const string DemosFolder = "Profiles/Demos/";
    /// <summary>
    /// The first string of every demo file; OpenDemoFile rejects any file whose header differs.
    /// </summary>
    internal const string DemoFileHeader = "DemoTEM2-0.952";
    internal const float DefaultSpeedFactor = 30f;

    internal CGameTe() {
    }

    /// <summary>
    /// The profiles come from the running game instance, so CGameSys.m_pCurrent must be a CGameTe
    /// here.
    /// </summary>
    internal static void SetIndoorPostProcessing(bool indoor) {
        CGameTe game = CGameSys.m_pCurrent as CGameTe;
        ApplyPostProcessing(indoor ? game.m_PostProcessingIndoor : game.m_PostProcessingOutdoor);
    }

    /// <summary>
    /// With a null profile nothing is touched, not even display settings. Otherwise each court
    /// camera gets the profile where it has a PostProcessing component, and re-applies display
    /// settings either way.
    /// </summary>
    internal static void ApplyPostProcessing(UnityEngine.PostProcessing.PostProcessingProfile profile) {
        if (profile != null) {
            for (int i = 0; i < CourtCameras.Length; i++) {
                CameraController camera = CourtCameras[i];
                if (camera.PostProcessing != null) {
                    camera.PostProcessing.profile = profile;
                }
                camera.ApplyDisplaySettings();
            }
        }
    }

    /// <summary>
    /// Scales the shared generator's float by max and truncates toward zero, so a draw of 0.73 with
    /// max 10 gives 7. It draws from CGameSys.m_Random, whose three state words demo files store,
    /// so any added call shifts every later draw in a recorded match.
    /// </summary>
    internal static int RandomIntBelow(int max) {
        return (int)(CGameSys.m_Random.NextFloat() * max);
    }

    /// <summary>
    /// Wraps the generator's unsigned 32-bit draw, widened to long, as a Scalar.
    /// </summary>
    internal static Scalar RandomFixedValue() {
        return new Scalar((long)CGameSys.m_Random.NextUInt());
    }

    /// <summary>
    /// The draw is recentred on Percent(50) and doubled; the shift applies after the subtraction.
    /// Its magnitude is then raised to an exponent such that Percent(50)^exponent = range / scale.
    /// So a magnitude equal to Percent(50) yields exactly range, and a magnitude of one yields
    /// scale. The sign of the recentred draw gives the sign of the step.
    /// </summary>
    internal static Scalar RandomSignedStep(Scalar scale, Scalar range) {
        Scalar exponent = MathUtil.Log(range / scale) / MathUtil.Log(Tuning.Percent(50));
        Scalar offset = RandomFixedValue() - Tuning.Percent(50) << 1;
        Scalar step = scale * MathUtil.Pow(MathUtil.Abs(offset), exponent);
        return offset > 0 ? step : -step;
    }

    /// <summary>
    /// The same curve as RandomSignedStep, but only the magnitude is kept, so the sign no longer
    /// follows the draw.
    /// </summary>
    internal static Scalar RandomStep(Scalar scale, Scalar range) {
        Scalar exponent = MathUtil.Log(range / scale) / MathUtil.Log(Tuning.Percent(50));
        Scalar offset = RandomFixedValue() - Tuning.Percent(50) << 1;
        Scalar step = scale * MathUtil.Pow(MathUtil.Abs(offset), exponent);
        return step;
    }

    internal static void UpdatePlayerFlags() {
        int inMenu;
        if (CGameSys.m_Menu != hb.hha) {
            inMenu = 1;
        } else {
            inMenu = 0;
        }
        // Example: a menu other than hb.hha up while the application is active gives 2; no menu
        // and an inactive application gives 1.
        PlayerFlags = inMenu << 1 | (CGameSys.m_Active ? 0 : 1) << 0;
    }

    internal static void UpdateCameraSettings() {
        // Copies the court's normal camera onto the active one. The distance keeps its current
        // sign so the camera stays on its side of the court, and the angle is negated into the
        // pitch.
        ActiveCamera.focalScale = MainGame.NormalCamera.Focal;
        ActiveCamera.ViewOffset.y = MainGame.NormalCamera.Height;
        ActiveCamera.ViewOffset.z = ActiveCamera.ViewOffset.z > 0f ? MainGame.NormalCamera.Dist : -MainGame.NormalCamera.Dist;
        ActiveCamera.ViewRotation.x = -MainGame.NormalCamera.Angle;
        ShadowQuality = Helpers.Settings.GetInt("3dEngine", "Shadow", 2, true);
    }

    /// <summary>
    /// Always returns true, even when the base call rejects the change. The ball controller
    /// switches to the current stadium type, and a changed MeshLOD rebuilds every player that has a
    /// root object.
    /// </summary>
    public override bool ApplyResolution() {
        if (base.ApplyResolution()) {
            MainGame.BallController.ChangeMode(GetStadiumType(), false);
            int meshLod = Helpers.Settings.GetInt("3dEngine", "MeshLOD", 1, true);
            if (meshLod != CGameSys.m_MeshLod) {
                CGameSys.m_MeshLod = meshLod;
                for (int i = 0; i < 4; i++) {
                    AiController player = MainGame.Players[i];
                    if (player.Root != null) {
                        // The state time is read before RebuildModel so the rebuilt model can
                        // replay the same state at the same time. Update(0) applies that pose at
                        // once, before targets are snapshotted and committed.
                        float animTime = player.Animator.GetStateTime(false);
                        player.RebuildModel(false);
                        if (player.Animator.ctp != ActionId.tz) {
                            player.Animator.PlayInFixedTime(player.Animator.ctp, animTime, 0);
                        }
                        player.Animator.Animator.Update(0f);
                        player.bsk(-1);
                        player.SnapshotTargets();
                        player.CommitStarts();
                    }
                }
            }
        }
        return true;
    }

    public override bool ApplyQualitySettings(bool force = false) {
        // The base result is ignored; both court cameras re-apply display settings and true is
        // returned.
        base.ApplyQualitySettings(force);
        for (int i = 0; i < CourtCameras.Length; i++) {
            CourtCameras[i].ApplyDisplaySettings();
        }
        return true;
    }

    public override void OnGameReady() {
        base.OnGameReady();
        // Cameras are set up again only for split view, when the ball controller's view is not bdl
        // and a court config is loaded.
        if (MainGame.BallController.fw != ViewKind.bdl && MainGame.lk == CourtScene.ViewMode.Split && MainGame.Config != null) {
            MainGame.SetupCameras(false);
        }
        if (CGame.CoachCenter != null) {
            CGame.CoachCenter.OnCoachCenterUpdate();
        }
    }

    public override bool LoadSceneAsync(string sceneName) {
        // When the load is accepted, the loading image is kept if the same scene loads again and
        // released otherwise. Setting eur to eqs makes OnGUI draw the loading screen, and Update
        // skips its game work until eur changes.
        if (base.LoadSceneAsync(sceneName)) {
            if (LoadingImage != null && sceneName != LoadingSceneName) {
                LoadingImage.Release();
                LoadingImage = null;
            }
            LoadingSceneName = sceneName;
            eur = TeamKind.eqs;
            return true;
        }
        // When the load is refused, the Coach Center is set up instead, or an assertion fires if
        // it is absent.
        if (CGame.CoachCenter != null) {
            CGame.CoachCenter.Set();
        } else {
            Assert.Check(CGame.CoachCenter != null, "Coach Center isn't loaded ?!?");
        }
        return false;
    }

    public override void OnSceneLoadStart(string sceneName) {
        // Reloading the scene that is already active deactivates the Coach Center; any other case
        // only checks that it exists.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == sceneName && CGame.CoachCenter != null) {
            CGame.CoachCenter.Deactivate();
        } else {
            Assert.Check(CGame.CoachCenter != null, "Coach Center isn't loaded ?!?");
        }
    }

    internal static ViewKind GetStadiumType() {
        // A trial with no days left in online phase gd forces view bdk. Otherwise the Stadium3d
        // setting (default 1) is used as is.
        if (CGameSys.m_Trial && CGameSys.m_DayLeft < 0 && GameMode.fyf == GameMode.MatchPhase.gd) {
            return ViewKind.bdk;
        }
        return (ViewKind)Helpers.Settings.GetInt("3dEngine", "Stadium3d", 1, true);
    }

    public override void OnFirstTimeRun() {
        base.OnFirstTimeRun();
        // Tier 2 with quality level 3 or more counts as high, and tier 1 with level 2 or more as
        // medium; high implies medium. High gets shadow 3 and FSAA 2, medium gets FSAA 1, and
        // lower gets FSAA 0. Shadow is 2 unless high, and ambient occlusion follows medium.
        bool highQuality = (int)UnityEngine.Graphics.activeTier >= 2 && !(UnityEngine.QualitySettings.GetQualityLevel() < 3);
        bool mediumQuality = (int)UnityEngine.Graphics.activeTier >= 1 && !(UnityEngine.QualitySettings.GetQualityLevel() < 2);
        Helpers.Settings.SetDouble("3dEngine", "MeshLOD", 1d);
        Helpers.Settings.SetDouble("3dEngine", "Shadow", highQuality ? 3f : 2f);
        Helpers.Settings.SetDouble("3dEngine", "Stadium3d", 1d);
        Helpers.Settings.SetDouble("Game", "LOD", 3d);
        Helpers.Settings.SetDouble("Display", "FSAA", highQuality ? 2 : mediumQuality ? 1 : 0);
        Helpers.Settings.SetBool("Display", "AmbientOcclusion", mediumQuality);
    }

    internal static void ShowFormattedMessage(string key, params object[] Params) {
        // The localized text is the format string, so its placeholders must match Params or
        // string.Format throws. The result goes to the ChatLog setting.
        ChatLog.SetString(string.Format(MenuSystem.GetLocalized(key, true, false), Params));
    }

    internal static void ShowRawMessage(string format, params object[] Params) {
        ChatLog.SetString(string.Format(format, Params));
    }

    /// <summary>
    /// Besides answering, this sets CGameSys.m_NbPlayer to 4 for doubles and 2 otherwise, except
    /// during demo playback, which returns false first. Returns true when any human (djv) player
    /// among those slots reads the first attached input, mapped through PlayerInputMap when it is
    /// present.
    /// </summary>
    public override bool IsFirstPlayerActive(int doubles) {
        if (CGameSys.m_DemoMode == DemoMode.Playback) {
            return false;
        }
        if (doubles != 0) {
            CGameSys.m_NbPlayer = 4;
        } else {
            CGameSys.m_NbPlayer = 2;
        }
        for (int i = 0; i < CGameSys.m_NbPlayer; i++) {
            AiController player = MainGame.Players[i];
            if (player.Profile.Soul != PlayerRole.djv) {
                continue;
            }
            if (PlayerInputMap != null) {
                if (PlayerInputMap[i] != -1 && CGameSys.m_pInput[PlayerInputMap[i]] == CGameSys.m_pAttachedInput[0]) {
                    return true;
                }
            } else if (CGameSys.m_pInput[i] == CGameSys.m_pAttachedInput[0]) {
                return true;
            }
        }
        return false;
    }

    public override void SetPause(bool pause, int notify = 1) {
        // Pausing is ignored during a replay.
        if (ReplayController.IsReplaying) {
            return;
        }
        bool wasPaused = CGameSys.m_Pause;
        // The base handles the pause when the menu is not hb.hhc or the open menu has flag 512;
        // otherwise only the field is set.
        if (CGameSys.m_Menu != hb.hhc || MenuSystem.CurrentMenu != null && ((int)MenuSystem.CurrentMenu.gep & 512) != 0) {
            base.SetPause(pause, notify);
        } else {
            CGameSys.m_Pause = pause;
        }
        Helpers.Settings.SetDouble("Intern", "IG_Message", pause ? 0 : -1);
        // On a real change, any notify other than -1 becomes 1. Pausing saves the generator state
        // and resuming restores it, so the match resumes from the saved state. Resuming also
        // stamps LastPauseTime for the rally guard in Update.
        if (pause != wasPaused) {
            if (notify != -1) {
                notify = 1;
            }
            if (!pause) {
                CGameSys.m_Random.RestoreState();
                LastPauseTime = Helpers.CurrentTimeMs;
            } else {
                CGameSys.m_Random.SaveState();
            }
        }
        // Notify 1 sends the pause state and, if the peer was marked hhm, records it as hgr.
        // Otherwise, online in phase gd, the local peer state flips between hgr and hhm without
        // sending anything.
        if (notify == 1) {
            OnlineState.SetActive(pause ? 1 : 0, true);
            if (GameMode.fyg == GameMode.PeerStatus.hhm) {
                OnlineState.SaveOtherPeerState(GameMode.PeerStatus.hgr);
            }
        } else if (GameMode.fyf == GameMode.MatchPhase.gd) {
            if (!pause) {
                if (OnlineState.PeerState == GameMode.PeerStatus.hhm) {
                    OnlineState.PeerState = GameMode.PeerStatus.hgr;
                }
            } else {
                if (OnlineState.PeerState == GameMode.PeerStatus.hgr) {
                    OnlineState.PeerState = GameMode.PeerStatus.hhm;
                }
            }
        }
        // Assigned again last, so the field holds the requested value whichever branch ran.
        CGameSys.m_Pause = pause;
    }

    /// <summary>
    /// Parameters hold the minimum (0), maximum (1), step count (2) and slot (3), and index -1 is
    /// the current value. Example: 0, 100, 100 steps, current 40 and offset +1 give ratio 0.4 and
    /// step (int)(40 + 0.5) + 1 = 41.
    /// </summary>
    internal static void ApplyEditSheetValue(MenuItem context, MenuItem.ActionEntry entry, int offset, ref bool changed, ref int repeat) {
        IniFile.IniSection section = entry.Parameters.Current.Section;
        float ratio;
        float currentValue = entry.Parameters.GetFloat(-1);
        int step;
        int slot = (int)entry.Parameters.GetDouble(3);
        // An analog axis override replaces the position and drops the offset. Repeat is zeroed
        // once the axis was already in use on an earlier frame.
        if (MenuSystem.AxisOverride != -1f && ((int)context.gep & 65536) != 0) {
            ratio = MenuSystem.AxisOverride;
            offset = 0;
            if (MenuSystem.AxisFrame != 0) {
                repeat = 0;
            }
            MenuSystem.AxisFrame = 1;
        } else {
            ratio = currentValue;
            ratio -= entry.Parameters.GetFloat(0);
            float span = entry.Parameters.GetFloat(1) - entry.Parameters.GetFloat(0);
            // A zero span leaves the ratio as the plain difference rather than dividing by zero.
            if (UnityEngine.Mathf.Abs(span) != 0f) {
                ratio /= span;
            }
        }
        step = (int)(entry.Parameters.GetDouble(2) * ratio + 0.5) + offset;
        float newValue = ComputeSkillValue(section, Player.GetSkillIndex(entry.Parameters.Current.Key), currentValue, step, entry.Parameters.GetInt(0), entry.Parameters.GetInt(1), entry.Parameters.GetInt(2), slot);
        entry.Parameters.Current.SetNumber(newValue);
    }

    /// <summary>
    /// The EditSheet mode selects the rules: 5 spends TotalPoints over all editable skills, 4
    /// spends Experience and 3 spends training hours. Any other mode trips the assertion and keeps
    /// bounds of 0 to stepCount. Returns the new value with the old fractional part reattached.
    /// </summary>
    internal static float ComputeSkillValue(IniFile.IniSection section, int skill, float current, int step, float rangeMin, float rangeMax, float stepCount, int slot) {
        int editMode = Helpers.Settings.GetInt("Intern", "EditSheet", 0, true);
        float budget = 0f;
        float savedBudget = 0f;
        float lowerBound = 0f;
        float upperBound = stepCount;
        float cost;
        // The fraction is split off here and re-added at the end. At 0.5 or more, the step is
        // lowered by one to undo the +0.5 rounding in ApplyEditSheetValue. Example: current 40.6
        // with 100 steps gives step 41, lowered to 40, so the integer part stays 40.
        float fraction = current - UnityEngine.Mathf.Floor(current);
        current = UnityEngine.Mathf.Floor(current);
        if (fraction >= 0.5f) {
            upperBound--;
            step--;
        }
        if (section != null) {
            // Modes 3 and 4 read Experience and the others read TotalPoints; a missing key counts
            // as 100.
            string key = (editMode == 4 || editMode == 3) ? "Experience" : "TotalPoints";
            budget = section.GetInt(key, 100, true);
        }
        // In mode 5 the budget is how far all 42 skills can still rise. Each skill with a nonzero
        // kind adds its headroom to 100, measured through ScoreToPercent for kind 2. The fraction
        // is dropped, so the result is a whole step value.
        if (editMode == 5) {
            float spent = 0f;
            fraction = 0f;
            if (section != null) {
                float total = 0f;
                float maxPercent = Player.ScoreToPercent(100f);
                for (int i = 0; i < 42; i++) {
                    if (Player.ehs[i] == 0) {
                        continue;
                    }
                    float value = section.GetFloat(Player.ehl[i], 0f, true);
                    if (Player.ehs[i] == 2) {
                        spent += Player.ScoreToPercent(value);
                        total += maxPercent;
                    } else {
                        spent += value;
                        total += 100f;
                    }
                }
                budget = total - spent;
            }
        } else if (editMode == 4 || editMode == 3) {
            Player player = CGame.WorldTour.GetPlayerAt(slot % 4, -1);
            // Mode 3 spends training time: hours times the rate bwk, rounded down after adding
            // 0.25. The Experience budget is kept aside to restore later.
            if (editMode == 3) {
                savedBudget = budget;
                budget = UnityEngine.Mathf.Floor(CGame.WorldTour.cnx.NbTrainingHour * CGame.WorldTour.cnx.bwk + 0.25f);
                // Kind 0 skills may move either way from the player's base skill within the
                // training budget. Example: base 50, current 53 and budget 10 give cost 3, a lower
                // bound of max(0, 50 - 10 - 3) = 37 and an upper bound of min(stepCount, 63).
                if (Player.ehs[skill] == 0) {
                    cost = current - UnityEngine.Mathf.Floor(player.Skill[skill]);
                    if (cost >= 0f) {
                        lowerBound = UnityEngine.Mathf.Max(0f, UnityEngine.Mathf.Floor(player.Skill[skill]) - budget - cost);
                        upperBound = UnityEngine.Mathf.Min(upperBound, current + budget);
                    } else {
                        lowerBound = UnityEngine.Mathf.Max(0f, current - budget);
                        upperBound = UnityEngine.Mathf.Min(100f, UnityEngine.Mathf.Floor(player.Skill[skill]) + budget - cost);
                    }
                } else {
                    // Other kinds cannot fall below the base skill, and non-kind-2 ones may rise
                    // at most by the budget.
                    lowerBound = UnityEngine.Mathf.Floor(player.Skill[skill]);
                    if (Player.ehs[skill] != 2) {
                        upperBound = UnityEngine.Mathf.Min(current + budget, upperBound);
                    }
                }
            } else {
                // Mode 4: kind 0 spans 0 to 100 freely, and other non-kind-2 skills may rise at
                // most by the budget.
                lowerBound = 0f;
                if (Player.ehs[skill] == 0) {
                    upperBound = 100f;
                } else if (Player.ehs[skill] != 2) {
                    upperBound = UnityEngine.Mathf.Min(current + budget, upperBound);
                }
            }
        } else {
            Assert.Check(false, string.Empty);
        }
        float result, newValue;
        // Kind 2 skills in modes 3 and 4 map the step straight to a value and clamp it. The value
        // is then lowered one point at a time until its ScoreToPercent rise fits the budget.
        if ((Player.ehs[skill] == 2) && (editMode == 4 || editMode == 3)) {
            newValue = step * (rangeMax - rangeMin);
            if (stepCount != 0f) {
                newValue /= stepCount;
            }
            newValue += rangeMin;
            newValue = UnityEngine.Mathf.Clamp(newValue, lowerBound, upperBound);
            float currentPercent = Player.ScoreToPercent(current);
            while (true) {
                float newPercent = Player.ScoreToPercent(newValue);
                cost = newPercent - currentPercent;
                if (cost <= budget) {
                    break;
                }
                newValue -= 1f;
            }
            result = newValue + fraction;
        } else {
            // The other cases clamp the step itself and map it from 0..stepCount onto
            // rangeMin..rangeMax. The rise is charged in percent for kind 2 and in points
            // otherwise.
            step = (int)UnityEngine.Mathf.Clamp(step, lowerBound, upperBound);
            newValue = step * (rangeMax - rangeMin);
            if (stepCount != 0f) {
                newValue /= stepCount;
            }
            newValue += rangeMin;
            result = newValue + fraction;
            if (Player.ehs[skill] == 2) {
                cost = Player.ScoreToPercent(newValue) - Player.ScoreToPercent(current);
            } else {
                cost = newValue - current;
            }
        }
        if (section != null) {
            // In training mode a kind 0 skill is charged by its change in distance from the base
            // skill, so moving back toward the base refunds. Example: base 50 with a move from 53
            // to 55 costs 5 - 3 = 2.
            if (editMode == 3) {
                if (Player.ehs[skill] == 0) {
                    Player trainee = CGame.WorldTour.GetPlayerAt(slot % 4, -1);
                    cost = UnityEngine.Mathf.Abs(newValue - trainee.Skill[skill]) - UnityEngine.Mathf.Abs(current - trainee.Skill[skill]);
                }
                // Hours drop by cost / bwk. Days are hours over 6, rounded up after taking 0.01
                // off, so 13.5 hours gives ceil(2.24) = 3. When bwl holds text, the hours are
                // stored as H:MM: 13.5 gives minutes floor(810.5) % 60 = 30, hence "13:30".
                CGame.WorldTour.cnx.NbTrainingHour -= cost / CGame.WorldTour.cnx.bwk;
                CGame.WorldTour.cnx.NbTrainingDay = UnityEngine.Mathf.Ceil(CGame.WorldTour.cnx.NbTrainingHour / 6f - 0.01f);
                int minutes = (int)UnityEngine.Mathf.Floor(CGame.WorldTour.cnx.NbTrainingHour * 60f + 0.5f) % 60;
                if (CGame.WorldTour.cnx.bwl.Length > 0) {
                    CGame.WorldTour.cnx.bwl = string.Format("{0:D}:{1:D2}", (int)(CGame.WorldTour.cnx.NbTrainingHour + 0.05f), minutes);
                    Helpers.Settings.SetString("WT_Intern", "NbTrainingHour", CGame.WorldTour.cnx.bwl);
                } else {
                    Helpers.Settings.SetDouble("WT_Intern", "NbTrainingHour", CGame.WorldTour.cnx.NbTrainingHour);
                }
                Helpers.Settings.SetDouble("WT_Intern", "NbTrainingDay", CGame.WorldTour.cnx.NbTrainingDay);
                // The Experience budget is restored so the writes below charge the cost against
                // it.
                budget = savedBudget;
            }
            // Experience is charged in mode 3 and for non-kind-0 skills in mode 4. TotalPoints is
            // charged for nonzero kinds and, in mode 3, for every kind, and it is always written
            // back.
            if ((editMode == 4 && Player.ehs[skill] != 0) || editMode == 3) {
                section.SetDouble("Experience", budget - cost, Helpers.Settings);
            }
            if (Player.ehs[skill] != 0 || editMode == 3) {
                budget -= cost;
            }
            section.SetDouble("TotalPoints", budget, Helpers.Settings);
        }
        // Free editing saves the slot's basic stats right away, under the section's name.
        if (editMode == 5 && section != null) {
            MainGame.Players[slot % 4].SaveBasicStats(section.Name);
        }
        return result;
    }

    /// <summary>
    /// Parameter 0 names the section, which must exist, and parameter 1 is the slot. Each editable
    /// skill below its floor in WorldTour.cny is raised through ComputeSkillValue on a 0 to 100
    /// scale in 100 steps, so the step equals the rounded floor. Its cost is charged as the current
    /// EditSheet mode dictates.
    /// </summary>
    internal static void ApplyTrainingCaps(MenuItem.ActionEntry entry) {
        IniFile.IniSection section = Helpers.Settings.GetSection(entry.Parameters.GetString(0), false, false);
        int slot = (int)entry.Parameters.GetDouble(1);
        for (int i = 0; i < 42; i++) {
            if (Player.ehs[i] == 0) {
                continue;
            }
            float value = section.GetFloat(Player.ehl[i], 0f, true);
            if (value < CGame.WorldTour.cny[i]) {
                float capped = ComputeSkillValue(section, i, value, (int)UnityEngine.Mathf.Round(CGame.WorldTour.cny[i]), 0f, 100f, 100f, slot);
                section.SetDouble(Player.ehl[i], capped, Helpers.Settings);
            }
        }
    }

    /// <summary>
    /// CameraController here is the static setting handle, not the camera type; without it the
    /// camera is left unchanged. A negative elevation or aperture is read from the Camera settings,
    /// default 0.5.
    /// </summary>
    internal static void UpdateCamera(CameraController camera = null, float elevation = -1f, float aperture = -1f, bool refreshScene = true) {
        if (CameraController == null) {
            return;
        }
        if (camera == null) {
            camera = ActiveCamera;
        }
        if (elevation < 0f) {
            elevation = Helpers.Settings.GetFloat("Camera", "Elevation", 0.5f);
        }
        if (aperture < 0f) {
            aperture = Helpers.Settings.GetFloat("Camera", "Aperture", 0.5f);
        }
        camera.CommitView();
        erz = (CameraMode)CameraController.GetInt();
        bool isCustom = false;
        // A custom camera comes from the court's CameraData when the view is not bdl, otherwise
        // from the Camera settings. Focal falls back to CustomFocal × 1.3333334 × 0.5, so 1.5
        // gives 1.0. The distance keeps its sign, yaw is 0 behind and π in front, and the angle is
        // stored in degrees.
        if (Helpers.Settings.GetBool("Camera", "Custom", false) || (MainGame.CameraData != null && MainGame.BallController.fw != ViewKind.bdl)) {
            IniFile.IniSection section = MainGame.CameraData ?? Helpers.Settings.GetSection("Camera", true, false);
            float focal = section.GetFloat("Focal", -1f, true);
            if (focal <= 0f) {
                focal = section.GetFloat("CustomFocal", -1f, true) * 1.3333334f * 0.5f;
            }
            if (focal > 0f) {
                camera.focalScale = focal;
            }
            camera.ViewOffset.y = section.GetFloat("Height", camera.ViewOffset.y, true);
            bool behind = camera.ViewOffset.z < 0f;
            camera.ViewOffset.z = section.GetFloat("Dist", UnityEngine.Mathf.Abs(camera.ViewOffset.z), true);
            if (behind) {
                camera.ViewOffset.z *= -1f;
            }
            camera.ViewRotation.y = behind ? 0f : 3.1415927f;
            camera.baseOffset = camera.ViewRotation.x = section.GetFloat("Angle", camera.ViewRotation.x * 57.29578f, true) * 0.017453292f;
            isCustom = true;
        }
        // View bdl gets the full placement below; other views only clear the sideways offset and
        // fit maxZoom to two court corners.
        if (MainGame.BallController.fw == ViewKind.bdl) {
            camera.BeginTransition(false);
            camera.shiftX = camera.shiftY = 0f;
            // Modes 5 and up take the focal from an aperture. Mode bet uses the CameraAperture
            // setting: 0.8888889 / (a × 0.4 + 0.3), so 0.5 gives 1.78. The other modes use the
            // aperture argument with 0.6 and 0.2, and zoom 1.4 - 0.4 × the setting.
            if ((int)erz >= 5) {
                if (erz == CameraMode.bet) {
                    camera.fovSmoothing = 1f;
                    camera.focalScale = 0.8888889f / (CameraAperture.GetFloat() * 0.4f + 0.3f);
                    camera.zoomScale = 1f;
                } else {
                    camera.fovSmoothing = aperture;
                    camera.focalScale = 0.8888889f / (aperture * 0.6f + 0.2f);
                    camera.zoomScale = 1.4f - CameraAperture.GetFloat() * 0.4f;
                }
                camera.defaultNearClip = 0.1f;
                camera.shakeAmount = elevation;
                camera.minZoom = 1f;
                camera.shakeSpeed = 0f;
                UnityEngine.QualitySettings.shadowDistance = 80f;
            } else {
                float blend = aperture;
                UnityEngine.Vector3 savedRotation = camera.ViewRotation;
                UnityEngine.Vector3 savedOffset = camera.ViewOffset;
                MainGame.PlayerIndex = 0;
                camera.ViewOffset.x = 0f;
                // A custom camera uses its focal as the blend. Otherwise the two-segment elevation
                // curve sets the distance and height, and the aperture is scaled into a blend
                // running 0.425 to 0.5 to 0.25 along the curve.
                if (isCustom) {
                    blend = aperture = camera.focalScale;
                } else {
                    camera.shakeAmount = elevation;
                    if (elevation < CameraBlendPoint) {
                        elevation /= CameraBlendPoint;
                        camera.ViewOffset.z = -UnityEngine.Mathf.Lerp(CameraDistanceNear, CameraDistanceFar, elevation);
                        camera.ViewOffset.y = UnityEngine.Mathf.Lerp(CameraHeightLow, CameraHeightHigh, elevation);
                        blend *= UnityEngine.Mathf.Lerp(0.425f, 0.5f, elevation);
                    } else {
                        elevation = (elevation - CameraBlendPoint) / (1f - CameraBlendPoint);
                        camera.ViewOffset.z = -UnityEngine.Mathf.Lerp(CameraDistanceFar, CameraFocalNear, elevation);
                        camera.ViewOffset.y = UnityEngine.Mathf.Lerp(CameraHeightHigh, CameraHeightTop, elevation);
                        blend *= UnityEngine.Mathf.Lerp(0.5f, 0.25f, elevation);
                    }
                    float nearDistance = CameraFocalNear;
                    // The blend pulls the camera toward distance CameraFocalNear at height 0. With
                    // elevation and aperture both 0.5: blend 0.5 × 0.483 ≈ 0.241, distance -4253 +
                    // 4573 × 0.241 ≈ -3150, height 1246 × 0.759 ≈ 945.
                    camera.ViewOffset.z = UnityEngine.Mathf.Lerp(camera.ViewOffset.z, nearDistance, blend);
                    camera.ViewOffset.y = UnityEngine.Mathf.Lerp(camera.ViewOffset.y, 0f, blend);
                }
                camera.fovSmoothing = aperture;
                // Translation × 800 × 1.25 is reused below as the sideways offset, signed by
                // HudLayer.Lens.
                camera.shakeSpeed = (Helpers.Settings.GetFloat("Camera", "Translation", 0f) * 800f) * 1.25f;
                UnityEngine.Vector3 nearTarget = new UnityEngine.Vector3(0f, 0f, -1389f);
                UnityEngine.Vector3 farTarget = new UnityEngine.Vector3(0f, 300f, 2100f);
                // The base pitch points along the bisector of the directions to two court points,
                // (0, 0, -1389) and (0, 300, 2100). The stored pitch may differ from it by at most
                // 0.1 radian.
                UnityEngine.Vector3 toNear = nearTarget - camera.ViewOffset;
                UnityEngine.Vector3 toFar = farTarget - camera.ViewOffset;
                toNear.Normalize();
                toFar.Normalize();
                UnityEngine.Vector3 direction = toNear + toFar;
                direction.Normalize();
                camera.baseOffset = UnityEngine.Mathf.Asin(direction.y);
                float pitch = UnityEngine.Mathf.Clamp(camera.ViewRotation.x, camera.baseOffset - 0.1f, camera.baseOffset + 0.1f);
                // To fit the focal, the camera is measured at focal 1, zoom 1 and a full viewport;
                // the rect, zoom and pitch are restored afterwards.
                camera.focalScale = 1f;
                camera.ViewRotation = UnityEngine.Vector3.zero;
                camera.ViewRotation.x = camera.baseOffset;
                UnityEngine.Rect savedRect = camera.ActiveCamera.rect;
                float savedZoom = camera.zoomScale;
                camera.ActiveCamera.rect = new UnityEngine.Rect(0f, 0f, 1f, 1f);
                camera.zoomScale = 1f;
                camera.Update(1f, false);
                UnityEngine.Vector3 point = new UnityEngine.Vector3(Tuning.cmz(CourtScene.AltBaseScale), -1389f, 200f);
                if (UnityEngine.Mathf.Abs(camera.baseOffset) >= 40f * 0.017453292f) {
                    point.y = -1800f;
                }
                // Each focal is 1 over the larger clip coordinate, which places the point on the
                // frame edge. The smaller focal of the two points, at heights 200 and 0, is kept.
                // From about 40 degrees of pitch on, the point moves to y = -1800.
                UnityEngine.Vector3 clip = camera.WorldToClipPosition(point);
                camera.focalScale = 1f / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clip.x), UnityEngine.Mathf.Abs(clip.y));
                point.z = 0f;
                clip = camera.WorldToClipPosition(point);
                camera.focalScale = UnityEngine.Mathf.Min(camera.focalScale, 1f / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clip.x), UnityEngine.Mathf.Abs(clip.y)));
                // minZoom is the zoom, relative to that focal, that still frames x = 800 at both
                // heights, capped at 1. It is then raised where needed so the y = -1800 point sits
                // at or beyond clip -1.063.
                point = new UnityEngine.Vector3(800f, -1389f, 200f);
                clip = camera.WorldToClipPosition(point);
                float zoom = 1f / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clip.x), UnityEngine.Mathf.Abs(clip.y));
                camera.minZoom = UnityEngine.Mathf.Min(1f, zoom / camera.focalScale);
                point.z = 0f;
                clip = camera.WorldToClipPosition(point);
                zoom = 1f / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clip.x), UnityEngine.Mathf.Abs(clip.y));
                camera.minZoom = UnityEngine.Mathf.Min(camera.minZoom, zoom / camera.focalScale);
                point.y = -1800f;
                clip = camera.WorldToClipPosition(point);
                if (clip.y > -1.063f / camera.focalScale) {
                    camera.minZoom = UnityEngine.Mathf.Max(camera.minZoom, 1.063f / (camera.focalScale * UnityEngine.Mathf.Abs(clip.y)));
                    camera.minZoom = UnityEngine.Mathf.Min(1f, camera.minZoom);
                }
                camera.ViewRotation.x = pitch;
                camera.ActiveCamera.rect = savedRect;
                camera.zoomScale = savedZoom;
                // Mode 0 keeps the computed rotation. Modes 1 and 2 restore the saved rotation but
                // keep the pitch, and higher modes restore the saved rotation and the sideways
                // offset.
                if ((int)erz != 0) {
                    float keptPitch = camera.ViewRotation.x;
                    camera.ViewRotation = savedRotation;
                    if ((int)erz <= 2) {
                        camera.ViewRotation.x = keptPitch;
                    } else {
                        camera.ViewOffset.x = savedOffset.x;
                    }
                }
                // The sign of the distance and of the sideways offset follows HudLayer.Lens, so the
                // camera ends up on that side of the court.
                camera.ViewOffset.z = -UnityEngine.Mathf.Abs(camera.ViewOffset.z) * (int)MainGame.HudLayer.Lens;
                camera.ViewOffset.x = camera.shakeSpeed * (int)MainGame.HudLayer.Lens;
                // Beyond distance 1980, the near clip grows with the overshoot and with the height
                // above 250: distance 3150 and height 945 give sqrt(1170² + 695²) × 0.01 ≈ 13.6.
                // Closer in, it is height × 0.01 - 6, kept within 0.5 to 3. Shadow distance also
                // grows with distance: 80 + 31.5 in this example.
                float overshoot = UnityEngine.Mathf.Abs(camera.ViewOffset.z) - 1980f;
                if (overshoot > 0f) {
                    camera.defaultNearClip = UnityEngine.Mathf.Sqrt(MathUtil.SquareFloat(overshoot) + MathUtil.SquareFloat(UnityEngine.Mathf.Max(0f, camera.ViewOffset.y - 250f))) * 0.01f;
                } else {
                    camera.defaultNearClip = UnityEngine.Mathf.Clamp(camera.ViewOffset.y * 0.01f - 6f, 0.5f, 3f);
                }
                UnityEngine.QualitySettings.shadowDistance = 80f + UnityEngine.Mathf.Abs(camera.ViewOffset.z) * 0.01f;
                savedRect = camera.ActiveCamera.rect;
                camera.Update(1f, true);
            }
            // historyC holds the full view angles at minimum zoom and historyA the half angles at
            // the fitted focal. cullDistance is the horizontal half angle gained by zooming out to
            // minZoom, and historyB and historyD hold the sines.
            camera.historyC[0] = 2f * UnityEngine.Mathf.Atan(camera.m_AspectRatio * 0.5f / (camera.focalScale * camera.minZoom));
            camera.historyC[1] = 2f * UnityEngine.Mathf.Atan(0.5f / (camera.focalScale * camera.minZoom));
            camera.historyA[0] = UnityEngine.Mathf.Atan(camera.m_AspectRatio * 0.5f / camera.focalScale);
            camera.historyA[1] = UnityEngine.Mathf.Atan(0.5f / camera.focalScale);
            camera.cullDistance = UnityEngine.Mathf.Atan(camera.m_AspectRatio * 0.5f / (camera.minZoom * camera.focalScale)) - camera.historyA[0];
            for (int i = 0; i < 2; i++) {
                camera.historyB[i] = UnityEngine.Mathf.Sin(camera.historyA[i]);
                camera.historyD[i] = UnityEngine.Mathf.Sin(camera.historyC[i]);
            }
            camera.ViewOffset.x = camera.savedPosition.x * 100f;
            camera.ViewRotation.y = camera.previousViewRotation.y;
        } else {
            camera.ViewOffset.x = camera.ViewRotation.y = 0f;
            // The near clip grows by 0.01 per unit of distance past 2000, never below 0.5.
            camera.defaultNearClip = UnityEngine.Mathf.Max(0.5f, (UnityEngine.Mathf.Abs(camera.ViewOffset.z) - 2000f) * 0.01f);
            UnityEngine.Rect viewRect = camera.ActiveCamera.rect;
            camera.ActiveCamera.rect = new UnityEngine.Rect(0f, 0f, 1f, 1f);
            camera.Update(1f, false);
            camera.ActiveCamera.ResetAspect();
            camera.ActiveCamera.ResetProjectionMatrix();
            UnityEngine.Vector3 corner = new UnityEngine.Vector3(0f, 1189f, 200f);
            UnityEngine.Vector3 clipCorner = camera.WorldToClipPosition(corner);
            // maxZoom frames the far corner (0, 1189, 200) and the near ground corner (0, -1189,
            // 0) at the current zoomScale, keeping the smaller value.
            camera.maxZoom = camera.zoomScale / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clipCorner.x), UnityEngine.Mathf.Abs(clipCorner.y));
            corner.y = -corner.y;
            corner.z = 0f;
            clipCorner = camera.WorldToClipPosition(corner);
            camera.maxZoom = UnityEngine.Mathf.Min(camera.maxZoom, camera.zoomScale / UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(clipCorner.x), UnityEngine.Mathf.Abs(clipCorner.y)));
            camera.ActiveCamera.rect = viewRect;
            camera.Update(1f, true);
        }
        if (refreshScene) {
            if (MainGame.Config != null) {
                MainGame.SetupCameras(true);
            }
        }
        // The near clip is left alone mid-transition, so the transition is not cut short.
        if (!camera.IsTransitioning()) {
            camera.ActiveCamera.nearClipPlane = camera.defaultNearClip;
        }
    }

    /// <summary>
    /// A disabled component does nothing on quit.
    /// </summary>
    internal void OnApplicationQuit() {
        if (!base.enabled) {
            return;
        }
        UnityEngine.Debug.LogFormat("\tm_MaxLoopWhenSkipping = {0:0.#}\n", maxLoopWhenSkipping);
        // With a crash upload still running, the CrashLogUploading menu is opened once, guarded by
        // IsSessionQuitting, and the quit is cancelled; a later quit proceeds.
        if (CrashUploadRequest != null && CrashUploadRequest.uploadProgress < 1f && LoadingScreen != null && !IsSessionQuitting) {
            IsSessionQuitting = true;
            if (MenuSystem.OpenMenuByName("CrashLogUploading", 0f, MenuSystem.MenuOpenFlags.hfg)) {
                UnityEngine.Application.CancelQuit();
                return;
            }
        }
        // Pulses Start and waits on Done until the worker sees IsShuttingDown and reports itself
        // finished.
        IsShuttingDown = true;
        if (IsWaitingForWorker) {
            while (!IsWorkerFinished) {
                WorkerStartEvent.Set();
                WorkerDoneEvent.WaitOne();
            }
        }
        bool matchInProgress = MainGame.kq != MatchPhase.we;
        bool inTour = CGame.WorldTour.TourScreen == Draw2.ScreenState.bwf;
        // Autosave needs a begun career, Autosave above 0, no new game being created, no NoSave
        // flag and no custom save. It also needs either dev mode off or an exit requested from the
        // menu.
        bool canAutosave = CGame.WorldTour.CareerBegun && Helpers.Settings.GetInt("Game", "Autosave", 3, true) > 0 && !Helpers.Settings.GetBool("WT_Intern", "CreatingNewGame", false) && !Helpers.Settings.GetBool("WT_Intern", "NoSave", false) && (!CGameSys.m_pDevMode.GetBool() || MenuSystem.ExitRequested) && !CGame.HasCustomSave;
        // Cleared around the saves and quit calls, then set again before teardown.
        IsShuttingDown = false;
        // In a tour, the career saves to slot bjw and the match is marked over. An open match is
        // then announced as quit with SetQuitState, and outside a tour the save goes to slot hs.
        if (inTour) {
            if (canAutosave) {
                CGame.WorldTour.Save("WT_Current.Sav", Draw2.SaveSlot.bjw);
            }
            MainGame.kq = MatchPhase.we;
        }
        if (matchInProgress) {
            OnlineState.SetActive(9, true);
            SetQuitState(!inTour, true);
        }
        if (!inTour && canAutosave) {
            CGame.WorldTour.Save("WT_Current.Sav", Draw2.SaveSlot.hs);
        }
        IsShuttingDown = true;
        MenuSystem.CommitEditSlots();
        MainGame.BallController.ClearState();
        MainGame.Clear(true);
        MainGame.Aim.bdd();
        GameMode.SaveCourtState(true);
        CGameSys.m_pMenuManager.Unload();
        CGameSys.m_pMenuManager = null;
        ActiveCourtSetup = null;
        // Both events are set last so a thread still waiting on either is released.
        if (WorkerStartEvent != null) {
            WorkerStartEvent.Set();
            WorkerDoneEvent.Set();
        }
        SecondaryGame = null;
        CGame.WorldTour.CareerBegun = false;
        base.OnApplicationQuit();
    }

    private void Start() {
        UnityEngine.Debug.LogFormat("Start - CGameTe\n");
        // The game's key list, read by the bindings of InitGame: as many buttons as a device has slots (je).
        CGameSys.m_pJoyIniString = DefaultKeyMappings;
        CGameSys.m_pKeyIniString = DefaultKeyboardMappings;
        CGameSys.m_NbInputButtons = 14;
        base.StartCoroutine(WaitForFixedUpdateLoop()); // the point recorder, after each fixed step
        // The configuration loads inside the hqk phase bracket; an exception is logged and the
        // phase re-entered rather than escaping Start.
        LoopTracker.Enter(@in.hqk);
        try {
            base.LoadConfiguration("Tennis.Ini");
            LoopTracker.Exit(@in.hqk);
        } catch (System.Exception ex) {
            UnityEngine.Debug.LogErrorFormat("Crashed in CGameTe.Start() : {0}", ex);
            LoopTracker.TryEnter(@in.hqk);
        }
    }

    internal bool ApplySubBuildModifications(IniFile scheme) {
        // True when either the base defaults or the sub-build rules changed the scheme.
        bool changed = base.MergeExtraDefaults(scheme);
        if (SubBuildSettings != null) {
            changed |= CGameSys.ApplyMenuRules(scheme, SubBuildSettings, AppConstants.ErrorCount, "SubBuildTe");
        }
        return changed;
    }

    public override void ReloadInputBindings() {
        base.ReloadInputBindings();
        // Skips the strike bindings when SkipStrikeBindings is set.
        if (SkipStrikeBindings) {
            return;
        }
        for (int device = 0; device < 7; device++) {
            if (device == 0) {
                continue;
            }
            // Devices 1 and 2 read sections Keys1 and Keys2, and devices 3 to 6 read Joy1 to Joy4.
            string section = device <= 2 ? string.Format("Keys{0:D}", device - 1 + 1) : string.Format("Joy{0:D}", device - 3 + 1);
            AlternateStrikeYFlags[device] = Helpers.Settings.GetBool(section, "AlternateStrikeY", false);
            for (int strike = 0; strike < 10; strike++) {
                ButtonMapping binding = StrikeKeyBindings[device][strike];
                ButtonMapping defaults = AiController.ButtonAxisMappings[strike];
                string key = string.Format("Strike{0:D}Button", strike + 1);
                // The button is read and written back zero-based, with a default one below the
                // default mapping, then shifted past 3: a stored 2 stays 2 and a stored 3 becomes
                // 4. The axis is read and written back as is.
                binding.Button = Helpers.Settings.GetInt(section, key, defaults.Button - 1, true);
                Helpers.Settings.SetDouble(MenuSystem.Identity(section), MenuSystem.Identity(key), binding.Button);
                if (binding.Button >= 3) {
                    binding.Button++;
                }
                key = string.Format("Strike{0:D}Axe", strike + 1);
                binding.Axe = Helpers.Settings.GetInt(section, key, defaults.Axe, true);
                Helpers.Settings.SetDouble(MenuSystem.Identity(section), MenuSystem.Identity(key), binding.Axe);
            }
        }
    }

    /// <summary>
    /// Also updates CGameSys.m_NbPlayer, as a side effect of IsFirstPlayerActive.
    /// </summary>
    internal static void RefreshCursorState() {
        bool canPlay = CGameSys.m_pCurrent.IsFirstPlayerActive(MainGame.Flags);
        MenuSystem.SetCursorMode(canPlay ? MenuSystem.CursorMode.hfm : MenuSystem.CursorMode.hfo, false);
    }

    /// <summary>
    /// Resets both the process and fixed time counters, so ProcessFixedStep starts from zero.
    /// </summary>
    internal static void ResetProcessTime() {
        CGameSys.ResetGameClock();
        CGameSys.m_ProcessTime = CGameSys.m_FixedTime = 0d;
    }

    public override void TakeCrashScreenshot() {
        base.TakeCrashScreenshot();
        // IsCrashPending holds the tour worker back in Update until SendCrashReportCoroutine
        // clears it.
        IsCrashPending = true;
    }

    internal static void StartCrashReport(string email = null, string body = null) {
        CGameSys.m_pCurrent.StartCoroutine(SendCrashReportCoroutine(email, body));
    }

    /// <summary>
    /// The caps are 30408704 bytes (29 MiB) in all and 29360128 (28 MiB) per file. Data that would
    /// break either cap is replaced by a compressed note giving its size, under the field name plus
    /// "_TooBig.txt". Returns the new running total, which callers pass into each following call.
    /// </summary>
    internal static int AddBinaryFormField(UnityEngine.WWWForm form, int totalSize, string fieldName, byte[] data, string fileName = null, string mimeType = null) {
        if (data.Length + totalSize > 30408704 || data.Length > 29360128) {
            data = System.Text.Encoding.UTF8.GetBytes(string.Format("File '{0}' is too big (Size = {1}KB ; Current Total Size = {2}KB)", fileName ?? fieldName, data.Length / 1024, totalSize / 1024));
            data = DataFile.CompressBytes(data);
            fieldName += "_TooBig.txt";
        }
        form.AddBinaryData(fieldName, data, fileName, mimeType);
        totalSize += data.Length;
        return totalSize;
    }

    internal static int AddTextFormField(UnityEngine.WWWForm form, int totalSize, string fieldName, string fileName = null, string mimeType = null) {
        // The fileName argument is both the path that is read and compressed and the name given to
        // the upload.
        return AddBinaryFormField(form, totalSize, fieldName, DataFile.CompressToBytes(fileName, true, 1024), fileName, mimeType);
    }

    internal static System.Collections.IEnumerator SendCrashReportCoroutine(string email, string body) {
        // Memory is freed before the upload, and if no screenshot was taken one is awaited, one
        // frame at a time.
        IsCrashUploading = true;
        System.GC.Collect();
        UnityEngine.Resources.UnloadUnusedAssets();
        if (CGameSys.m_CrashScreenshot == null) {
            CGameSys.m_pCurrent.CaptureScreenshot(null, true);
            while (CGameSys.m_CrashScreenshot == null) {
                yield return null;
            }
        }
        byte[] screenshot = CGameSys.m_CrashScreenshot;
        // Clearing the screenshot stops Update from reporting the same crash again.
        CGameSys.m_CrashScreenshot = null;
        IsCrashPending = false;
        System.DateTime now = System.DateTime.Now;
        string kind = LastCrashKind == LoopTracker.LoopPhase.Exit ? "Bug" : "Crash";
        string tag = string.Format("Crash - {0} - {1}-{2:D2}-{3:D2}_{4:D2}.{5:D2} - ", CGameSys.m_GameNameShort, now.Year, now.Month, now.Day, now.Hour, now.Minute);
        string url = "https://reports.example/mail.php";
        // A null address becomes "Trial" in a trial and the user's address otherwise; an empty one
        // becomes "anonymous".
        if (email == null) {
            email = CGameSys.m_Trial ? "Trial" : CGameSys.m_UserEmail;
        } else if (email.Length == 0) {
            email = "anonymous";
        }
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("subject", string.Format("{0}Report: {1} [{2}]", kind, CGameSys.m_GameNameShort, CGameSys.GetVersionString()));
        form.AddField("email", email);
        form.AddField("tag", tag);
        if (body != null) {
            form.AddField("body", body);
        }
        try {
            int totalSize = 0;
            if (screenshot != null) {
                totalSize = AddBinaryFormField(form, totalSize, "screenshot", screenshot, "Screenshot.jpg", "image/jpeg");
            }
            string savePath = CGame.FindCustomCourtPath();
            if (savePath != null) {
                // Attaches each save in WorldTour.PlayerDirs, then up to three names, Tour22.sav
                // to Tour24.sav, beside the first, skipping any name already in the list. Missing
                // files are skipped, and each save brings its .ini and .match companions when
                // present.
                for (int i = 0; i < CGame.WorldTour.PlayerDirs.Length + 3; i++) {
                    if (i < CGame.WorldTour.PlayerDirs.Length) {
                        savePath = CGame.WorldTour.PlayerDirs[i];
                    } else if (CGame.WorldTour.PlayerDirs[0] != null) {
                        int extra = i - CGame.WorldTour.PlayerDirs.Length;
                        savePath = DataFile.ReplaceFileName(CGame.WorldTour.PlayerDirs[0], string.Format("Tour{0}.sav", 22 + extra));
                        int j;
                        for (j = 0; j < CGame.WorldTour.PlayerDirs.Length; j++) {
                            if (savePath.Equals(CGame.WorldTour.PlayerDirs[j], System.StringComparison.InvariantCultureIgnoreCase)) {
                                break;
                            }
                        }
                        if (j < CGame.WorldTour.PlayerDirs.Length) {
                            continue;
                        }
                    } else {
                        break;
                    }
                    if (savePath == null || !DataFile.FileExists(savePath, true)) {
                        continue;
                    }
                    string label = DataFile.EnsureExtension(DataFile.GetFileName(savePath), string.Empty);
                    UnityEngine.Debug.LogFormat("Label{0} = {1}", i, label);
                    totalSize = AddBinaryFormField(form, totalSize, label + ".sav", DataFile.CompressToBytes(savePath, true, 1024), null, null);
                    string iniPath = DataFile.EnsureExtension(savePath, ".ini");
                    if (DataFile.FileExists(iniPath, true)) {
                        totalSize = AddBinaryFormField(form, totalSize, label + ".ini", DataFile.CompressToBytes(iniPath, true, 1024), null, null);
                    }
                    string matchPath = DataFile.EnsureExtension(savePath, ".match");
                    if (DataFile.FileExists(matchPath, true)) {
                        totalSize = AddBinaryFormField(form, totalSize, label + ".match", DataFile.CompressToBytes(matchPath, true, 1024), null, null);
                    }
                }
            }
            // Tour ini files go along when a save path is still set from the search above, when
            // the pending loop is phase hqk, or when the player was in the tour.
            if (savePath != null || LoopTracker.pendingLoop == @in.hqk || Helpers.Settings.GetBool("WT_Intern", "InWT", false)) {
                for (int i = 0; i < TourIniFiles.Length; i++) {
                    string iniName = CGame.WorldTour.tm(TourIniFiles[i]);
                    string iniFile = DataFile.FindExistingFile(iniName);
                    if (iniFile != null) {
                        totalSize = AddBinaryFormField(form, totalSize, iniName, DataFile.CompressToBytes(iniFile, true, 1024), null, null);
                    }
                }
            }
            if (DataFile.FileExists("Tennis.ini", true)) {
                totalSize = AddBinaryFormField(form, totalSize, "Tennis.ini", DataFile.CompressToBytes("Tennis.ini", true, 1024), null, null);
            }
            if (!string.Equals(DataFile.GetFileName(CGameSys.m_Profile), "Default", System.StringComparison.InvariantCultureIgnoreCase) && DataFile.FileExists(CGameSys.m_Profile + ".ini", true)) {
                totalSize = AddBinaryFormField(form, totalSize, DataFile.GetFileName(CGameSys.m_Profile) + ".ini", DataFile.CompressToBytes(CGameSys.m_Profile + ".ini", true, 1024), null, null);
            }
            // An open demo is flushed and sent as LastGame.dmo. With no menu up and a finished
            // demo on disk, it goes as LastGameDone.dmo.
            if (CGameSys.m_pDemoFile != null) {
                CGameSys.m_pDemoFile.Flush();
                totalSize = AddBinaryFormField(form, totalSize, "LastGame.dmo", DataFile.CompressToBytes(CGameSys.m_DemoName, true, 1024), null, null);
            } else if (CGameSys.m_Menu == hb.hha && !string.IsNullOrEmpty(CGameSys.m_DemoName) && DataFile.FileExists(CGameSys.m_DemoName, true)) {
                totalSize = AddBinaryFormField(form, totalSize, "LastGameDone.dmo", DataFile.CompressToBytes(CGameSys.m_DemoName, true, 1024), null, null);
            }
        } catch (System.Exception ex) {
            UnityEngine.Debug.LogErrorFormat("Crashed in SendCrash ! ({0})", ex);
        }
        UnityEngine.Debug.LogFormat("{0} Tour Base(s) Modded", CGame.WorldTour.tv());
        string logPath = Helpers.PlayerLogPath();
        string logText = string.Format("Log '{0}' Not Found", logPath);
        // The player log is opened with shared read-write access, and its backslashes turn into
        // slashes; without it, a not-found note is sent.
        if (logPath != null && logPath.Length > 0) {
            UnityEngine.Debug.LogFormat("LogFile = {0}", logPath);
            TextFileHandle logFile = DataFile.OpenFileInternal(logPath, true, System.IO.FileAccess.Read, false, System.IO.FileShare.ReadWrite) as TextFileHandle;
            if (logFile != null) {
                logText = logFile.ReadRemaining().Replace('\\', '/');
                logFile.Close();
                logFile = null;
            }
        }
        form.AddField("atcm", logText);
        // The request is kept in a static field so OnApplicationQuit can see an unfinished upload.
        CrashUploadRequest = UnityEngine.Networking.UnityWebRequest.Post(url, form);
        yield return CrashUploadRequest.Send();
        if (CrashUploadRequest.isError) {
            UnityEngine.Debug.Log(CrashUploadRequest.error);
        } else {
            UnityEngine.Debug.LogFormat("Form upload complete :\n{0}", CrashUploadRequest.downloadHandler.text);
        }
        IsCrashUploading = false;
    }

    /// <summary>
    /// Runs on the worker thread. It returns false at once during shutdown; otherwise it hands
    /// control back to the main thread and blocks until woken, returning false if woken for
    /// shutdown. The waiting argument marks the worker as waiting for OnApplicationQuit.
    /// </summary>
    internal static bool WaitForWorker(string message = null, bool waiting = true) {
        if (IsShuttingDown) {
            return false;
        }
        if (message != null && CGameSys.m_BufferedMenu != null) {
            UnityEngine.Debug.Log(message);
        }
        // Idle before Done is signalled, so the main thread's step after this pass (bbi) sees it.
        CGame.WorldTour.IsMenuBusy = false;
        IsWaitingForWorker = waiting;
        WorkerDoneEvent.Set();
        WorkerStartEvent.WaitOne();
        IsWaitingForWorker = false;
        CGame.WorldTour.IsMenuBusy = true;
        return !IsShuttingDown;
    }

    /// <summary>
    /// Runs one tour pass per wake-up, and its result goes to CGame.SaveCheckDone, which decides
    /// whether Update wakes the worker again. Exceptions are logged and the phase re-entered so the
    /// loop keeps running. On shutdown the worker reports itself finished and signals Done, so
    /// OnApplicationQuit's loop ends.
    /// </summary>
    internal void TourWorkerLoop() {
        CGame.WorldTour.IsMenuBusy = true;
        while (true) {
            LoopTracker.Enter(@in.hqs);
            try {
                CGame.SaveCheckDone = CGame.WorldTour.bbh();
                LoopTracker.Exit(@in.hqs);
            } catch (System.Exception ex) {
                LoopTracker.LogException("Crashing in Tour", ex, MenuItem.DescribeCurrentState() + CGame.WorldTour.DescribeState());
                LoopTracker.TryEnter(@in.hqs);
            }
            if (!WaitForWorker(null, false)) {
                IsWorkerFinished = true;
                WorkerDoneEvent.Set();
                return;
            }
        }
    }

    public override void OnApplicationFocus(bool focus) {
        // Focus changes reach the base only when the court is loaded or no match runs.
        if (MainGame.IsLoaded || !IsMatchRunning) {
            base.OnApplicationFocus(focus);
        }
    }

    public override void Update() {
        // A crash screenshot outside the Enter phase means a crash was caught. The last save path,
        // or "-1", is stored, and the CrashLog menu opens (value 1 for an Exit-phase bug); when
        // that menu cannot open, the report is sent straight away. The phase is then reset, so
        // this runs once.
        if (LoopTracker.currentPhase != LoopTracker.LoopPhase.Enter && CGameSys.m_CrashScreenshot != null) {
            string lastSave = CGame.FindCustomCourtPath();
            Helpers.Settings.SetString("Intern", "LastSavedGame", lastSave ?? "-1");
            LastCrashKind = LoopTracker.currentPhase;
            if (LoadingScreen == null || !MenuSystem.OpenMenuByName("CrashLog", (LoopTracker.currentPhase == LoopTracker.LoopPhase.Exit ? 1f : 0f), MenuSystem.MenuOpenFlags.hfg)) {
                StartCrashReport();
            }
            LoopTracker.currentPhase = LoopTracker.LoopPhase.Enter;
            eur = TeamKind.eqn;
        }
        // While the loading or intro screen runs, Update only starts the pending game in state
        // eqr; OnGUI advances the other states.
        if (eur != TeamKind.eqn) {
            if (eur == TeamKind.eqr) {
                LoopTracker.Enter(@in.hqk);
                try {
                    IsReadyToStart(PendingGameName, false);
                    eur = TeamKind.eqn;
                    LoopTracker.Exit(@in.hqk);
                } catch (System.Exception ex) {
                    LoopTracker.LogException("Crashed in StartGame()", ex, MenuItem.DescribeCurrentState() + CGame.WorldTour.DescribeState());
                    LoopTracker.TryEnter(@in.hqk);
                }
            }
            return;
        }
        int index;
        hb previousMenu = CGameSys.m_Menu;
        Menu previousScreen = MenuSystem.CurrentMenu;
        base.Update();
        // base.Update may have started a scene load, in which case the rest waits for the next
        // frame.
        if (eur == TeamKind.eqr) {
            return;
        }
        if (GameMode.fyf == GameMode.MatchPhase.gc || GameMode.fyf == GameMode.MatchPhase.ge || GameMode.fyf == GameMode.MatchPhase.gh || GameMode.fyf == GameMode.MatchPhase.gd || PendingSessionAction != 0) {
            OnlineState.ClearState();
            if (CGameSys.m_Menu == hb.hha && CGameSys.m_Active && PlayerFlags == 0) {
                // 19499.999 ms is just under 19.5 s. LastMenuOpenTime is refreshed while the peer
                // is hgr, or while the last refresh was less than that long ago.
                if (GameMode.fyg == GameMode.PeerStatus.hgr || Helpers.CurrentTimeMs < LastMenuOpenTime + 19499.999284744263) {
                    LastMenuOpenTime = Helpers.CurrentTimeMs;
                }
            }
            // While an online point is in progress, the ranking stamp is kept fresh within one
            // second of a menu stamp or 19.5 s of the last ranking stamp.
            if (GameMode.fyg == GameMode.PeerStatus.hgr && (int)MainGame.kq < 4) {
                if (Helpers.CurrentTimeMs < LastMenuOpenTime + 1000d || Helpers.CurrentTimeMs < LastRankingTime + 19499.999284744263) {
                    LastRankingTime = Helpers.CurrentTimeMs;
                }
            }
            if (HasPendingRankingSync) {
                ApplyQuitPenalty();
            }
            // A pending online status request starts here; the next pass in phase ge consumes it,
            // clamping a negative fys to 0.
            if (GameMode.fyr == 2 && GameMode.fyh && GameMode.fyf == GameMode.MatchPhase.gc) {
                if (CGameSys.m_Active) {
                    CGameSys.PlaySoundEffect(SoundEffect.bix, true, 0, 0, -1, 0, 1f);
                }
                OnlineState.GetStatus();
                OnlineState.IsPending = true;
            }
            if (GameMode.fyf == GameMode.MatchPhase.ge && GameMode.fyh && GameMode.fys != 0 && OnlineState.IsPending) {
                if (GameMode.fys < 0) {
                    GameMode.fys = 0;
                }
                GameMode.cbd(true, null);
                OnlineState.IsPending = false;
            }
            if (PendingSessionAction != 0) {
                MainGame.EndMatch(PendingSessionAction - 1, true);
                PendingSessionAction = 0;
            }
            if (PendingConnectionAction != -1) {
                if (PendingConnectionAction == 2) {
                    Helpers.Settings.SetDouble("NW_Intern", "Rejected", 1d);
                    Helpers.Settings.SetDouble("NW_Intern", "CloseSession", 0d);
                    GameMode.CloseSession();
                    MenuSystem.GoBack(true, true);
                } else {
                    SetPause(PendingConnectionAction == 0 ? false : true, -1);
                }
                PendingConnectionAction = -1;
            }
            // Outside live play, or with the match over, a menu up or the game paused, the online
            // update runs with its first argument false.
            if (GameMode.fyf != GameMode.MatchPhase.gd || MainGame.kq == MatchPhase.we || CGameSys.m_Menu != hb.hha || CGameSys.m_Pause) {
                GameMode.cbd(false, null);
            }
        } else if (GameMode.fyl != 0) {
            GameMode.cbc(true, false);
            if (!CGameSys.m_Active) {
                return;
            }
        }
        // An inactive application idles 10 ms per frame, except in online phase gd, where the
        // match keeps running.
        if (!CGameSys.m_Active && GameMode.fyf != GameMode.MatchPhase.gd) {
            System.Threading.Thread.Sleep(10);
            return;
        }
        int blockReason = -1;
        IsMatchRunning = false;
        bool allInputs = true;
        bool blocked = false;
        bool inRally = false;
        bool openMenu = false;
        // Online live play only. A running rally, or a pause that ended under 1.5 s ago, gives
        // block reason 0; otherwise an autoback timer under 20000 gives reason 1. Reason -1 leaves
        // menu and chat keys free.
        if ((int)CGameSys.m_Menu <= 0 && GameMode.fyf == GameMode.MatchPhase.gd && !ReplayController.IsReplaying && !CGameSys.m_Pause && GameMode.fyg == GameMode.PeerStatus.hgr) {
            inRally = MainGame.kq != MatchPhase.wf && (((int)MainGame.kq != 0 || MainGame.no != PlayState.wy || MainGame.ArrowFrame > 1000) && MainGame.Ball.BounceState < 2) || Helpers.CurrentTimeMs - LastPauseTime < 1500d;
            if (MainGame.kq != MatchPhase.we) {
                if (AutobackTimer < 20000f || inRally) {
                    blockReason = inRally ? 0 : 1;
                }
            }
        }
        if (InputBuffer.ciq()) {
            if (GameMode.fyf == GameMode.MatchPhase.gd) {
                // One online key ends the chat with cbe(-1); the others send message key - acw
                // unless blocked. In online play allInputs goes false, so attached inputs 1 and 2
                // cannot open the menu through button 7.
                if (InputBuffer.cjd(hq.acv)) {
                    GameMode.cbe(-1, false);
                    if (GameMode.fyj) {
                        SetPause(false, 1);
                    }
                } else if (GameMode.fyk) {
                    GameMode.cbe(41, true);
                } else {
                    for (hq key = hq.acw; key <= hq.adt; key++) {
                        if (InputBuffer.cjd(key)) {
                            if (!inRally && blockReason < 0) {
                                GameMode.cbe(key - hq.acw, false);
                            } else {
                                blocked = true;
                            }
                        }
                    }
                }
                allInputs = false;
            }
            // Stats and pause open only with no menu or a blocked menu, and no block reason.
            bool canOpenStats = ((int)CGameSys.m_Menu <= 0 || MenuSystem.IsBlocked()) && blockReason == -1;
            openMenu = InputBuffer.cjd(hq.glc);
            if (InputBuffer.cjd(hq.abu)) {
                if (canOpenStats) {
                    if (OpenMenu("MatchStat")) {
                        Helpers.Settings.SetDouble("Intern", "MatchBoardSet", MainGame.BallBoyCount + 1);
                        OnlineState.SetActive(8, true);
                    }
                } else {
                    blocked = true;
                }
            }
            int playerCount;
            int statPlayer = -1;
            index = playerCount = 0;
            // The player stats key gives the ordinal among occupied slots. With slots 0, 1 and 3
            // occupied, slot 3's key gives 2, and NbStatPlayer gets the count reached at that
            // point.
            while (index < 4) {
                if (MainGame.Players[index].Profile.Soul != 0) {
                    if (InputBuffer.cjd(hq.ach + index)) {
                        statPlayer = playerCount;
                        break;
                    }
                    playerCount++;
                }
                index++;
            }
            if (statPlayer >= 0) {
                if (canOpenStats) {
                    Helpers.Settings.SetDouble("Intern", "NbStatPlayer", playerCount);
                    if (OpenMenu("PlayerStat")) {
                        OnlineState.SetActive(8, true);
                    }
                    Helpers.Settings.SetDouble("Intern", "StatPlayer", statPlayer);
                } else {
                    blocked = true;
                }
            }
            if (InputBuffer.cjd(hq.acn)) {
                if (canOpenStats) {
                    if (GameMode.fyk) {
                        GameMode.cbe(41, true);
                    } else {
                        SetPause(!CGameSys.m_Pause, 1);
                        if (!CGameSys.m_Pause) {
                            LastPauseTime = Helpers.CurrentTimeMs - 500d;
                        }
                    }
                } else {
                    blocked = true;
                }
            }
            // A blocked request shows its reason for half a second of game time.
            if (blocked) {
                Helpers.Settings.SetDouble("NW_Intern", "CantNum", blockReason);
                Helpers.Settings.SetDouble("NW_Intern", "CantTime", Helpers.GameTime + 0.5);
            }
        }
        // A menu was up when the frame began.
        if (previousMenu == hb.hhc) {
            if (openMenu) {
                // A menu that closed or changed during this frame does not open again from the
                // same press.
                if (CGameSys.m_Menu == hb.hha || MenuSystem.CurrentMenu != previousScreen) {
                    openMenu = false;
                }
            }
            // Online, with the match live and the peer not hgs, the menu counts down once the
            // clock has started; at zero everything closes and play resumes.
            if (CGameSys.m_Menu == hb.hhc && MainGame.kq != MatchPhase.we && GameMode.fyf == GameMode.MatchPhase.gd && GameMode.fyg != GameMode.PeerStatus.hgs && (long)GameClock >= 0.001f) {
                AutobackTimer -= CGameSys.m_TimeByFrame;
                if (AutobackTimer <= 0f) {
                    UnityEngine.Debug.LogFormat("\tAutoback: GS {0:D} ; OPS {1:D} ; Time {2:g}", MainGame.kq, GameMode.fyg, GameClock);
                    MenuSystem.CloseAllMenus();
                    AutobackTimer = 0f;
                    CGameSys.m_Menu = hb.hha;
                }
            }
            // The menu closed this frame, so the cursor and pause state are sent again and the
            // rally guard restarts. The guard is backdated 5 s when GameClock converts to false.
            if (CGameSys.m_Menu == hb.hha) {
                RefreshCursorState();
                SetPause(CGameSys.m_Pause, 1);
                LastPauseTime = Helpers.CurrentTimeMs;
                if (!(bool)GameClock) {
                    LastPauseTime -= 5000d;
                }
            } else if (MenuSystem.CurrentMenu != null && ((int)MenuSystem.CurrentMenu.gep & 512) != 0) {
                IsMatchRunning = true;
            }
        } else {
            IsMatchRunning = true;
            // Online and paused, with peer hhm or the match over, the online idle step runs, and
            // attached inputs 1 and 2 lose menu access.
            if (GameMode.fyf == GameMode.MatchPhase.gd) {
                if (CGameSys.m_Pause || GameMode.fyg == GameMode.PeerStatus.hhm || MainGame.kq == MatchPhase.we) {
                    GameMode.cbf();
                    allInputs = false;
                }
            }
            index = 0;
            while (index < CGameSys.m_MaxPlayers) {
                if (MainGame.Players[index].Profile.Soul == PlayerRole.djv) {
                    if (allInputs || (CGameSys.m_pInput[index] != CGameSys.m_pAttachedInput[1] && CGameSys.m_pInput[index] != CGameSys.m_pAttachedInput[2])) {
                        // Button 7 of a human player's device opens the menu when nothing blocks
                        // it.
                        if (((je)CGameSys.m_pInput[index]).cij(7) == ho.b.gkr) {
                            if (blockReason == -1) {
                                openMenu = true;
                            } else {
                                Helpers.Settings.SetDouble("NW_Intern", "CantNum", blockReason);
                                Helpers.Settings.SetDouble("NW_Intern", "CantTime", Helpers.GameTime + 0.5);
                            }
                        }
                    }
                }
                index++;
            }
        }
        CheckBufferedMenu();
        // Wakes the tour worker for one pass unless a crash report is pending or the tour menu is
        // busy, creating the thread the first time. A pass longer than one second leaves
        // m_OnAnotherThread set and logs a warning; the flag clears on a later frame once the
        // worker idles.
        if (CGame.SaveCheckDone && !IsCrashPending) {
            if (!CGame.WorldTour.IsMenuBusy) {
                CGameSys.m_OnAnotherThread = true;
                if (TourWorkerThread == null) {
                    TourWorkerThread = new System.Threading.Thread(new System.Threading.ThreadStart(TourWorkerLoop));
                    TourWorkerThread.Start();
                } else {
                    WorkerDoneEvent.Reset();
                    WorkerStartEvent.Set();
                }
                if (WorkerDoneEvent.WaitOne(1000)) {
                    CGameSys.m_OnAnotherThread = false;
                    CheckBufferedMenu();
                } else {
                    UnityEngine.Debug.LogWarning("ThreadedTourProcess() Timed out");
                }
            }
        } else if (CGameSys.m_OnAnotherThread && !CGame.WorldTour.IsMenuBusy) {
            CGameSys.m_OnAnotherThread = false;
        }
        CGame.WorldTour.bbi();
        // Sound requests buffered by the worker are played here, on the main thread.
        if (CGameSys.m_BufferedSound != SoundEffect.bas) {
            CGameSys.PlaySoundEffect(CGameSys.m_BufferedSound, CGameSys.m_BufferSoundAllowDuplicate, 0, 0, -1, 0, 1f);
            CGameSys.m_BufferedSound = SoundEffect.bas;
        }
        if (CGameSys.m_DoScreenShot) {
            CGameSys.m_DoScreenShot = false;
            base.StartCoroutine(CGameSys.m_pCurrent.ScreenshotCoroutine(CGameSys.m_ScreenShotFileName, CGameSys.m_ScreenShotForCrashLog));
        }
        // At time scale 0, the court is still drawn when the GUI is hidden behind a menu. Time
        // resumes once a match runs with no replay, pause or overlay.
        if (CGameSys.m_TimeScale == 0f) {
            if (CGameSys.m_Menu == hb.hhc && !MenuSystem.IsMenuActive && MenuSystem.CanShowGui) {
                RenderCourt();
            }
            if (IsMatchRunning && !ReplayController.IsReplaying && !CGameSys.m_Pause && !CSteam.m_OverlayOn) {
                CGameSys.m_TimeScale = 1f;
            }
        }
        // Dev-mode camera and time keys. Two modifier keys scale the steps by 5 or 0.1, and the
        // time scale changes by a factor of 1.333 within 0.001 to 100, offline only.
        if (CGameSys.m_pDevMode.GetBool() && IsMatchRunning && InputBuffer.cir()) {
            bool cameraChanged = false;
            float speed = 1f;
            if (InputBuffer.cjj(hq.abo)) {
                speed *= 5f;
            }
            if (InputBuffer.cjj(hq.abp)) {
                speed *= 0.1f;
            }
            if (InputBuffer.cjd(hq.adu) && GameMode.fyf != GameMode.MatchPhase.gd) {
                CGameSys.m_TimeScale = UnityEngine.Mathf.Min(100f, CGameSys.m_TimeScale * 1.333f);
            }
            if (InputBuffer.cjd(hq.adv) && GameMode.fyf != GameMode.MatchPhase.gd) {
                CGameSys.m_TimeScale = UnityEngine.Mathf.Max(0.001f, CGameSys.m_TimeScale / 1.333f);
            }
            if (InputBuffer.cjd(hq.aeb)) {
                ActiveCamera.ViewRotation.x -= 0.01f * speed;
                ActiveCamera.baseOffset -= 0.01f * speed;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.aea)) {
                ActiveCamera.ViewRotation.x += 0.01f * speed;
                ActiveCamera.baseOffset += 0.01f * speed;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.aec)) {
                ActiveCamera.focalScale *= 1.025f;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.aed)) {
                ActiveCamera.focalScale /= 1.025f;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.adw)) {
                ActiveCamera.ViewOffset.y += 1f * speed;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.adx)) {
                ActiveCamera.ViewOffset.y -= 1f * speed;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.ady)) {
                ActiveCamera.ViewOffset.z += 1f * speed;
                cameraChanged = true;
            }
            if (InputBuffer.cjd(hq.adz)) {
                ActiveCamera.ViewOffset.z -= 1f * speed;
                cameraChanged = true;
            }
            // Saving stores the active camera as the custom camera. Toggling flips Custom and
            // rebuilds the camera, taking the court's camera section when Custom was off.
            if (InputBuffer.cjd(hq.aeg) || InputBuffer.cjd(hq.aee)) {
                bool customCamera = Helpers.Settings.GetBool("Camera", "Custom", false);
                if (InputBuffer.cjd(hq.aee) || customCamera) {
                    Helpers.Settings.SetDouble("Camera", "Custom", 1d);
                    Helpers.Settings.SetDouble("Camera", "CustomFocal", ActiveCamera.focalScale);
                    Helpers.Settings.SetDouble("Camera", "Height", ActiveCamera.ViewOffset.y);
                    Helpers.Settings.SetDouble("Camera", "Dist", UnityEngine.Mathf.Abs(ActiveCamera.ViewOffset.z));
                    Helpers.Settings.SetDouble("Camera", "Angle", ActiveCamera.ViewRotation.x * 180f / 3.1415927f);
                }
                if (!customCamera) {
                    MainGame.CameraData = (MainGame.Config != null) ? MainGame.Config.GetSection("Camera", false, false) : null;
                } else {
                    MainGame.CameraData = null;
                }
                if (InputBuffer.cjd(hq.aeg)) {
                    Helpers.Settings.SetBool("Camera", "Custom", !customCamera);
                    UpdateCamera(null, -1f, -1f, true);
                } else if (MainGame.Config != null) {
                    MainGame.SetupCameras(true);
                }
            }
            if (InputBuffer.cjd(hq.aef)) {
                Helpers.Settings.SetDouble("Camera", "Custom", 0d);
                MainGame.CameraData = (MainGame.Config != null) ? MainGame.Config.GetSection("Camera", false, false) : null;
                UpdateCamera(null, -1f, -1f, true);
            }
            if (InputBuffer.cjd(hq.aeh)) {
                index = 0;
                while (index < 4) {
                    AiController player = MainGame.Players[index];
                    if (player.Profile.Soul == PlayerRole.djv) {
                        player.RebuildAnimations(true);
                    }
                    index++;
                }
            }
            if (cameraChanged && MainGame.Config != null) {
                MainGame.SetupCameras(true);
            }
        }
        if (InputBuffer.ciq()) {
            if (InputBuffer.cjj(hq.abr)) {
                if (IsMatchRunning && allInputs) {
                    StartReplay();
                }
            }
            if (InputBuffer.cjj(hq.abs) && CameraController.GetInt() < 5) {
                MainGame.jj();
            }
            if (InputBuffer.cjj(hq.abt)) {
                SoundToggle.SetBool(!SoundToggle.GetBool());
            }
            if (InputBuffer.cjj(hq.aco)) {
                // ServeCount cycles through 0, 1 and 2.
                MainGame.ServeCount++;
                if (MainGame.ServeCount > 2) {
                    MainGame.ServeCount = 0;
                }
            }
            if (InputBuffer.cjj(hq.acl)) {
                // LOD cycles 0 to 3 and shows message LOD_01 to LOD_04, since (char)(49 + index)
                // is '1' to '4'.
                index = ((LodSetting.GetInt() + 1) % 4);
                LodSetting.SetDouble(index);
                ShowFormattedMessage("LOD_0" + ((char)(49 + index)), new object[0]);
                MainGame.SetFrame(-111, false);
            }
            if (CGameSys.m_DemoMode == DemoMode.Playback) {
                if (InputBuffer.cjj(hq.acs)) {
                    StartDemoMode(ReplayKind.bds, false, false, false, SkillFlags.bdu);
                }
                if (InputBuffer.cjj(hq.acr)) {
                    StartDemoMode(ReplayKind.bdr, false, false, false, SkillFlags.bdu);
                }
                if (InputBuffer.cjj(hq.acq)) {
                    StartDemoMode(ReplayKind.bdq, false, false, false, SkillFlags.bdu);
                }
                if (InputBuffer.cjj(hq.acp)) {
                    StartDemoMode(ReplayKind.bdp, false, false, false, SkillFlags.bdu);
                }
            }
            if (InputBuffer.cjj(hq.acm)) {
                // Saves a PNG under a unique name plus a JPG of the same name; online, it also
                // sends message 42.
                string screenshotPath = DataFile.GetUniqueFileName(CGameSys.m_GameNameShort + "_Screenshot.png", 9999);
                UnityEngine.Application.CaptureScreenshot(screenshotPath, Helpers.Settings.GetInt("Game", "ScreenshotSizeX", 1, true));
                base.CaptureScreenshot(DataFile.EnsureExtension(screenshotPath, ".jpg"), false);
                if (GameMode.fyf == GameMode.MatchPhase.gd) {
                    GameMode.cbe(42, false);
                }
            }
            if (InputBuffer.cjj(hq.acu)) {
                base.StartCoroutine(Save2dCourt());
            }
            if (InputBuffer.cjj(hq.act)) {
                LoopTracker.SetCurrentPhase(LoopTracker.LoopPhase.Exit);
            }
        }
        // Opening a menu stops aiming, unpauses and leaves demo mode. It shows MatchEnd after a
        // match and InGame otherwise, with Replay enabled only when snapshots exist.
        if (openMenu) {
            if ((int)CGameSys.m_Menu <= 0 || MenuSystem.IsBlocked()) {
                MainGame.Aim.Aiming = AimMode.cvm;
                SetPause(false, 1);
                SetCurrentMode(ReplayKind.bdo);
                if (MainGame.kq == MatchPhase.we) {
                    OpenMenu("MatchEnd");
                } else if (OpenMenu("InGame")) {
                    OnlineState.SetActive(2, true);
                    Helpers.Settings.SetBool("Intern", "Replay", ReplayController.SnapshotCount > 0);
                }
                IsMatchRunning = false;
            }
        }
        // Cameras are updated and shown while the court is visible; otherwise the culling masks go
        // to 0.
        if ((int)CGameSys.m_Menu <= 0 || !MenuSystem.IsMenuActive && MenuSystem.CanShowGui) {
            if (!CGameSys.m_Quitted) {
                UpdateCameras();
            }
            ActiveCamera.ActiveCamera.cullingMask = DefaultCullingMask;
            m_SplitCam.cullingMask = DefaultCullingMask;
        } else {
            ActiveCamera.ActiveCamera.cullingMask = 0;
            m_SplitCam.cullingMask = 0;
        }
        // Replays read playback input. Demo modes step the simulation here, since FixedUpdate only
        // steps normal mode, and normal mode advances frame interpolation by the frame time.
        if (IsMatchRunning) {
            if (ReplayController.IsReplaying) {
                ReplayController.UpdatePlaybackInput();
            } else if (euc != ReplayKind.bdo) {
                ResetClavicleBones();
                SafeFixedStep();
                FlushPendingUpdates(true);
            } else {
                MainGame.iz(UnityEngine.Time.deltaTime);
            }
        } else {
            ResetClavicleBones();
        }
    }

    /// <summary>
    /// Menus requested from the worker are opened here on the main thread, with m_OnAnotherThread
    /// cleared for the call and restored afterwards. A menu without flag 512 stops the match, and a
    /// failure is logged and turns rendering off.
    /// </summary>
    private void CheckBufferedMenu() {
        if (CGameSys.m_BufferedMenu != null) {
            bool onAnotherThread = CGameSys.m_OnAnotherThread;
            CGameSys.m_OnAnotherThread = false;
            UnityEngine.Debug.Log("Set Buffered Menu " + CGameSys.m_BufferedMenu);
            LoopTracker.Enter(@in.hqj);
            try {
                MenuSystem.OpenMenu(CGameSys.m_BufferedMenu, MenuSystem.MenuOpenFlags.hfg);
                if (((int)MenuSystem.CurrentMenu.gep & 512) == 0) {
                    IsMatchRunning = false;
                }
                LoopTracker.Exit(@in.hqj);
            } catch (System.Exception ex) {
                LoopTracker.LogException("Crashed in CheckBufferedMenu()", ex, MenuItem.DescribeCurrentState() + CGame.WorldTour.DescribeState());
                LoopTracker.TryEnter(@in.hqj);
                MenuSystem.IsRendering = false;
            }
            CGameSys.m_BufferedMenu = null;
            CGameSys.m_OnAnotherThread = onAnotherThread;
        }
    }

    /// <summary>
    /// A running match updates court objects after animation; with a menu up, pending work is still
    /// flushed.
    /// </summary>
    private void LateUpdate() {
        if (IsMatchRunning) {
            MainGame.UpdateCourtObjects();
        } else if (CGameSys.m_Menu == hb.hhc) {
            FlushPendingUpdates(false);
        }
    }

    private void ResetClavicleBones() {
        foreach (AiController player in MainGame.Players) {
            if (player.Root != null && player.Root.activeSelf) {
                player.BoneClavicleL.Bone.localPosition = player.ClavicleLPos;
                player.BoneClavicleR.Bone.localPosition = player.ClavicleRPos;
            }
        }
    }

    /// <summary>
    /// With fixedStep set, only audio updates, and during a replay only once a key frame is loaded.
    /// On a render pass, scales apply, the visible racket copies the mesh racket, starts flagged by
    /// fhw commit once, and outside replays a ball holder snaps to its anchor.
    /// </summary>
    private void SyncPlayerBones(bool fixedStep) {
        foreach (AiController player in MainGame.Players) {
            if (player.Root != null && player.Root.activeSelf) {
                if (!ReplayController.IsReplaying || ReplayController.LoadedKeyFrame) {
                    player.Audio.Update(fixedStep);
                }
                if (!fixedStep) {
                    player.ApplyScales();
                    player.BoneRacketVisible.Bone.position = player.BoneRacketMesh.Bone.position;
                    player.BoneRacketVisible.Bone.rotation = player.BoneRacketMesh.Bone.rotation;
                    player.bsm();
                    player.SnapshotTargets();
                    if (player.fhw) {
                        player.CommitStarts();
                        player.fhw = false;
                    }
                }
            }
        }
        if (!fixedStep && MainGame.Ball.HoldingPlayer != null && !ReplayController.IsReplaying) {
            MainGame.Ball.HoldingPlayer.SnapToAnchor();
        }
    }

    public override void OnPreRender() {
        base.OnPreRender();
        if (IsMatchRunning && MainGame.BallController.Flag) {
            CustomGui.ClearScreen(false, 1f);
        }
    }

    private System.Collections.IEnumerator WaitForFixedUpdateLoop() {
        UnityEngine.WaitForFixedUpdate wait = new UnityEngine.WaitForFixedUpdate();
        while (true) {
            yield return wait;
            // In normal mode, the work queued by ProcessFixedStep is flushed after each physics
            // step.
            if (euc == ReplayKind.bdo) {
                FlushPendingUpdates(false);
            }
        }
    }

    /// <summary>
    /// Each flag is cleared before its work runs, so each request runs once.
    /// </summary>
    private void FlushPendingUpdates(bool fixedStep = false) {
        if (HasPendingRender) {
            HasPendingRender = false;
            SyncPlayerBones(fixedStep);
        }
        if (HasPendingCameraReset) {
            HasPendingCameraReset = false;
            ReplayController.RecordSnapshot(false);
        }
    }

    /// <summary>
    /// Only normal mode steps from FixedUpdate; demo modes step from Update.
    /// </summary>
    private void FixedUpdate() {
        if (euc == ReplayKind.bdo) {
            SafeFixedStep();
        }
    }

    private void SafeFixedStep() {
        // Exceptions are logged with menu and tour state and the phase re-entered, so a failing
        // step does not stop later ones.
        LoopTracker.Enter(@in.hqr);
        try {
            ProcessFixedStep();
            LoopTracker.Exit(@in.hqr);
        } catch (System.Exception ex) {
            LoopTracker.LogException("Crashed in FixedUpdate()", ex, MenuItem.DescribeCurrentState() + CGame.WorldTour.DescribeState());
            LoopTracker.TryEnter(@in.hqr);
        }
    }

    private void ProcessFixedStep() {
        // The same idle rule as Update: when inactive and not in online live play, the step is
        // skipped.
        if (!CGameSys.m_Active && GameMode.fyf != GameMode.MatchPhase.gd) {
            return;
        }
        CGameSys.m_LastFixedTime = UnityEngine.Time.time;
        if (!CGameSys.m_Pause && IsMatchRunning) {
            int i;
            float remaining = UnityEngine.Time.fixedDeltaTime;
            int loopCount = 0;
            int stepCount = 0;
            // When fast-forwarding, loopsPerFrame chases the rate that would hold about 15 frames
            // per second. At 100 loops and 30 fps the target is 200, and the lerp gives 166.
            if (euc != ReplayKind.bdo && CGameSys.m_Fps.HasNewSample()) {
                float fps = CGameSys.m_Fps.GetFrequency();
                float target = (loopsPerFrame * fps / 15f);
                loopsPerFrame = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Lerp(loopsPerFrame, target, 0.66f), 3f, 12000f);
                if (loopsPerFrame >= maxLoopWhenSkipping) {
                    maxLoopWhenSkipping = loopsPerFrame;
                }
            }
            CGameSys.m_ProcessTime += remaining;
            do {
                // Fast-forward runs loopsPerFrame frames per step while CooldownTimer is above 0
                // and no menu is up, or the menu has flag 512. Otherwise, demo skipping runs 1000
                // frames in the listed phases. Anything else runs one frame, as does any batch
                // once a tour save check is done.
                if (euc != ReplayKind.bdo && (CGameSys.m_Menu <= hb.hha || MenuSystem.CurrentMenu == null || ((int)MenuSystem.CurrentMenu.gep & 512) != 0)) {
                    loopCount = MainGame.CooldownTimer > 0 ? (int)loopsPerFrame : 1;
                } else if (IsDemoSkipping && !ReplayController.IsReplaying && (((int)MainGame.kq >= 7 && (MainGame.Ball.BounceState >= (MainGame.Ball.HitSide != 0 ? 2 : 3) || MainGame.Ball.m_Hidden)) || MainGame.no < PlayState.wz)) {
                    loopCount = 1000;
                } else {
                    loopCount = 1;
                }
                if (CGame.SaveCheckDone) {
                    loopCount = 1;
                }
                // Reaching the count realigns process time to fixed time and ends the batch.
                if (stepCount >= loopCount) {
                    CGameSys.m_ProcessTime = CGameSys.m_FixedTime;
                    break;
                }
                // Extra steps in the same batch advance each active animator by one fixed delta by
                // hand and flush pending work between steps.
                if (stepCount > 0) {
                    if (euc == ReplayKind.bdo) {
                        i = 0;
                        while (i < 4) {
                            AiController player = MainGame.Players[i];
                            if (player.Profile.Soul != 0) {
                                player.Animator.Animator.Update(UnityEngine.Time.fixedDeltaTime);
                                if ((int)player.Audio.fdi != 0) {
                                    player.Audio.Animator.Animator.Update(UnityEngine.Time.fixedDeltaTime);
                                    player.Audio.Update(false);
                                }
                            }
                            i++;
                        }
                    }
                    FlushPendingUpdates(euc != ReplayKind.bdo);
                }
                i = 0;
                while (i < 4) {
                    AiController player = MainGame.Players[i];
                    if (player.Profile.Soul != PlayerRole.djv) {
                        i++;
                        continue;
                    }
                    if (PlayerInputMap != null) {
                        if (PlayerInputMap[i] != -1) {
                            player.UpdatePlayerInput(CGameSys.m_pInput[PlayerInputMap[i]]);
                        }
                    } else {
                        player.UpdatePlayerInput(CGameSys.m_pInput[i]);
                    }
                    i++;
                }
                // In online live play, OnlineState decides whether this step may run; if not, the
                // secondary court's poses are reset.
                if (CGameSys.m_Menu == hb.hha && GameMode.fyf == GameMode.MatchPhase.gd && MainGame.kq != MatchPhase.wd && MainGame.kq != MatchPhase.we) {
                    IsMatchRunning = OnlineState.CanPlay(stepCount);
                    if (IsMatchRunning) {
                        // Countdown example: 125 s left shows as 02'05. At 0 the match ends
                        // through PendingSessionAction and the peer is told.
                        if (TrialTimeLeft > 0f) {
                            TrialTimeLeft -= CGameSys.m_SecondByFrame;
                            if (TrialTimeLeft <= 0f) {
                                TrialTimeLeft = 0f;
                                PendingSessionAction = (GameMode.fyh ? 2 : 1);
                                UpdatePlayerFlags();
                                OnlineState.SaveOtherPeerState(GameMode.PeerStatus.hhp);
                                OnlineState.SetActive(5, true);
                            }
                            i = (int)TrialTimeLeft;
                            string trialTime = (i / 60).ToString("D2") + '\'' + (i % 60).ToString("D2");
                            Helpers.Settings.SetString("NW_Intern", "TrialTime", trialTime);
                        }
                        if (MainGame.ArrowFrame > 20 && GameMode.fyg == GameMode.PeerStatus.hiv) {
                            OnlineState.SaveOtherPeerState(GameMode.PeerStatus.hgr);
                        }
                    } else {
                        i = 0;
                        while (i < 4) {
                            SecondaryGame.Players[i].ResetPlayerPose(false);
                            i++;
                        }
                    }
                }
                if (IsMatchRunning) {
                    if (ReplayController.IsReplaying) {
                        ReplayController.ApplySeek();
                    } else if (MainGame.UpdateFrame()) {
                        GameClock += SecondsPerTick;
                        // Phases Rally, wf and wd, or phase 0 with play state at least wz, queue a
                        // replay snapshot; other phases clear pending replay input.
                        if (MainGame.kq == MatchPhase.Rally || MainGame.kq == MatchPhase.wf || MainGame.kq == MatchPhase.wd || ((int)MainGame.kq == 0 && MainGame.no >= PlayState.wz)) {
                            HasPendingCameraReset = true;
                        } else {
                            ReplayController.PendingInputCount = 0;
                        }
                    }
                }
                CGameSys.m_NbFrame++;
                stepCount++;
                // From the third step on, the remaining time shrinks by one frame and MainGame.iy
                // advances by that frame.
                if (stepCount > 2) {
                    remaining -= CGameSys.m_TimeByFrame;
                    if (IsMatchRunning) {
                        MainGame.iy(CGameSys.m_TimeByFrame);
                    }
                }
                if ((CGameSys.m_ProcessTime - CGameSys.m_FixedTime) < 0.0 && euc != ReplayKind.bdo) {
                    CGameSys.m_ProcessTime += CGameSys.m_TimeByFrame;
                }
                CGameSys.m_FixedTime += CGameSys.m_TimeByFrame;
                // In demo modes, the fast-forward stops when the match ends or when its watched
                // value leaves DemoTargetValue.
                if (euc != ReplayKind.bdo && MainGame.MatchMode != 0) {
                    if (MainGame.kq == MatchPhase.wd || MainGame.kq == MatchPhase.we) {
                        SetCurrentMode(ReplayKind.bdo);
                    } else {
                        switch (euc) {
                            case ReplayKind.bds:
                                if (MainGame.BallBoyCount != DemoTargetValue) {
                                    SetCurrentMode(ReplayKind.bdo);
                                }
                                break;
                            case ReplayKind.bdr:
                                if (MainGame.GameScores[MainGame.BallBoyCount][0] + MainGame.GameScores[MainGame.BallBoyCount][1] != DemoTargetValue) {
                                    SetCurrentMode(ReplayKind.bdo);
                                }
                                break;
                            case ReplayKind.bdq:
                                // In recording mode bdq, once a timeout score is stored and the
                                // cooldown ends, a changed score stops skipping and starts a
                                // replay, looping back afterwards if enabled.
                                if (IsDemoRecording && DemoStoredScore >= 0) {
                                    if (MainGame.CooldownTimer == 0) {
                                        if (DemoStoredScore != MainGame.GameScores[MainGame.BallBoyCount][0] + MainGame.GameScores[MainGame.BallBoyCount][1]) {
                                            if (IsDemoLoopEnabled) {
                                                eud = euc;
                                            }
                                            SetCurrentMode(ReplayKind.bdo);
                                            StartReplay();
                                        }
                                        DemoStoredScore = -1;
                                    }
                                }
                                if (MainGame.ShouldCallTimeout()) {
                                    if (IsDemoRecording && !MainGame.IsFirstGame()) {
                                        DemoStoredScore = MainGame.GameScores[MainGame.BallBoyCount][0] + MainGame.GameScores[MainGame.BallBoyCount][1];
                                    } else {
                                        if (IsDemoLoopEnabled) {
                                            eud = euc;
                                        }
                                        SetCurrentMode(ReplayKind.bdo);
                                    }
                                }
                                break;
                            case ReplayKind.bdt:
                                break;
                            default:
                                if (MainGame.GameScores2[0] + MainGame.GameScores2[1] != DemoTargetValue) {
                                    SetCurrentMode(ReplayKind.bdo);
                                }
                                break;
                        }
                    }
                }
                // Normal mode runs one step per call unless loopCount is above 100.
                if (euc == ReplayKind.bdo && loopCount <= 100) {
                    break;
                }
            } while (IsMatchRunning);
            // The leftover time advances frame interpolation, and the next flush syncs the bones.
            if (IsMatchRunning) {
                MainGame.iy(remaining);
                HasPendingRender = true;
                ResetClavicleBones();
            }
        }
        RenderCourt();
    }

    /// <summary>
    /// Draws only in normal mode with no loading screen, and only when the court is visible.
    /// </summary>
    private void RenderCourt() {
        if (euc == ReplayKind.bdo && eur == TeamKind.eqn) {
            if (CGameSys.m_Menu <= hb.hha || !MenuSystem.IsMenuActive && MenuSystem.CanShowGui) {
                // The secondary court draws with AiController.Game pointed at it, first taking the
                // main camera and HUD when no match runs. Its camera and HUD are copied back into
                // the main court afterwards.
                if (SecondaryGame.IsPaused2 && !ReplayController.IsReplaying) {
                    if (!IsMatchRunning) {
                        SecondaryGame.NormalCamera.gc(MainGame.NormalCamera);
                        SecondaryGame.HudLayer.gc(MainGame.HudLayer);
                    }
                    AiController.Game = SecondaryGame;
                    SecondaryGame.jk();
                    AiController.Game = MainGame;
                    MainGame.NormalCamera.gc(SecondaryGame.NormalCamera);
                    MainGame.HudLayer.gc(SecondaryGame.HudLayer);
                } else {
                    MainGame.jk();
                }
            }
        }
    }

    /// <summary>
    /// Renders the court to a large target, 8192 × 4096 by default, saves it as a PNG under a
    /// unique name, and logs Court.ini lines for the camera used. ji(false) before and ji(true)
    /// after bracket the capture.
    /// </summary>
    private System.Collections.IEnumerator Save2dCourt() {
        float aspectRatio = 0f;
        if (MainGame.Placements != null) {
            MainGame.ji(false);
            ActiveCamera.ApplyAntialiasing(global::CameraController.AntialiasMode.hx);
            aspectRatio = ActiveCamera.m_AspectRatio;
            IsCapturingCourt = true;
            UnityEngine.RenderTexture previousTarget = UnityEngine.RenderTexture.active;
            UnityEngine.RenderTexture renderTarget = new UnityEngine.RenderTexture(Helpers.Settings.GetInt("3dEngine", "RenderTexW", 8192, true), Helpers.Settings.GetInt("3dEngine", "RenderTexH", 4096, true), 24, UnityEngine.RenderTextureFormat.ARGB32);
            ActiveCamera.ActiveCamera.targetTexture = renderTarget;
            UnityEngine.RenderTexture.active = renderTarget;
            ActiveCamera.ActiveCamera.aspect = aspectRatio;
            // Waits one frame for the camera to render into the target, then waits for the end of
            // frame before reading pixels.
            yield return null;
            yield return new UnityEngine.WaitForEndOfFrame();
            UnityEngine.Texture2D image = new UnityEngine.Texture2D(renderTarget.width, renderTarget.height, UnityEngine.TextureFormat.RGB24, false);
            UnityEngine.RenderTexture.active = renderTarget;
            image.ReadPixels(new UnityEngine.Rect(0f, 0f, renderTarget.width, renderTarget.height), 0, 0);
            image.Apply();
            string imagePath = DataFile.GetUniqueFileName("TEM2_2dCourt.png", 9999);
            System.IO.File.WriteAllBytes(imagePath, image.EncodeToPNG());
            ActiveCamera.ApplyAntialiasing(global::CameraController.AntialiasMode.ht);
            UnityEngine.RenderTexture.active = previousTarget;
            ActiveCamera.ActiveCamera.targetTexture = null;
            ActiveCamera.ActiveCamera.ResetAspect();
            UnityEngine.Object.Destroy(renderTarget);
            MainGame.ji(true);
            IsCapturingCourt = false;
            string courtIni = "[Data]\n" + Helpers.IniLine("Boards", MainGame.Config.GetString("Data", "Boards", string.Empty), 0);
            UnityEngine.Light light = MainGame.BallController.GetShadowingLight();
            if (light != null) {
                courtIni += Helpers.IniFloatLine("LightRotX", light.transform.localEulerAngles.x, 0) + Helpers.IniFloatLine("LightRotY", light.transform.localEulerAngles.y, 0);
            }
            // Focal is 1 / (2 tan(fov / 2)), so 30 degrees gives about 1.87. The angle is written
            // in degrees and the distance as a positive value.
            courtIni += string.Format("\n\n[Camera]\n{0}{1}{2}{3}{4}", Helpers.IniFloatLine("AspectRatio", ActiveCamera.m_AspectRatio, 0), Helpers.IniFloatLine("Focal", 1f / (2f * UnityEngine.Mathf.Tan(ActiveCamera.ActiveCamera.fieldOfView * 0.5f * 0.017453292f)), 0), Helpers.IniFloatLine("Angle", ActiveCamera.ViewRotation.x * 57.29578f, 0), Helpers.IniFloatLine("Dist", UnityEngine.Mathf.Abs(ActiveCamera.ViewOffset.z), 0), Helpers.IniFloatLine("Height", ActiveCamera.ViewOffset.y, 0));
            UnityEngine.Debug.Log("Put this in your Court.ini:\n" + courtIni);
        }
    }

    /// <summary>
    /// While eur is not eqn, only repaint events draw, on a 1280 × 720 layout. They show the
    /// loading image for LoadingSceneName, or the intro image, each loaded on first use.
    /// </summary>
    private void OnGUI() {
        if (eur != TeamKind.eqn) {
            if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint) {
                return;
            }
            Drawable background;
            if (eur == TeamKind.eqs) {
                if (LoadingImage == null) {
                    LoadingImage = Drawable.dif("Menu/Loading" + LoadingSceneName, true, false);
                }
                background = LoadingImage;
            } else {
                if (IntroImage == null) {
                    IntroImage = Drawable.dif("Menu/Intro", true, false);
                }
                background = IntroImage;
            }
            UnityEngine.Vector2 textSize = default(UnityEngine.Vector2);
            CustomGui.BeginScreen(MenuLayer.hlf);
            CustomGui.ClearScreen(false, 1f);
            background.Draw(new UnityEngine.Rect(0f, 0f, 1280f, 720f), false);
            CGameSys.m_DefaultFont.CopyFrom(CGameSys.m_DefaultFontParam);
            CGameSys.m_DefaultFont.ShadowColor.a = 0f;
            CGameSys.m_DefaultFont.ico = 18f;
            CGameSys.m_DefaultFont.BaseSize = 24f;
            // The loading screen centres white text on a dark band across the middle; the intro
            // reads its colour and alignment from the Menu settings.
            if (eur == TeamKind.eqs) {
                CGameSys.m_DefaultFont.icv = CGameSys.m_DefaultFont.icw = CustomGui.TextAlign.Center;
                UnityEngine.GUI.color = new UnityEngine.Color(0, 0, 0, 0.8f);
                CustomGui.DrawTexture(new UnityEngine.Rect(0, 335, 1280, 50), UnityEngine.Texture2D.whiteTexture);
                UnityEngine.GUI.color = UnityEngine.Color.white;
                CGameSys.m_DefaultFont.TextColor = UnityEngine.Color.white;
            } else {
                CGameSys.m_DefaultFont.TextColor = Menu.ParseHexColor(Helpers.Settings.GetString("Menu", "LoadColor", "0xFFFFFFFF"));
                CGameSys.m_DefaultFont.icv = (CustomGui.TextAlign)Helpers.Settings.GetInt("Menu", "LoadJustH", 0, true);
                CGameSys.m_DefaultFont.icw = (CustomGui.TextAlign)Helpers.Settings.GetInt("Menu", "LoadJustV", 2, true);
            }
            CustomGui.SetFont(CGameSys.m_DefaultFont);
            string text = MenuSystem.GetLocalized(eur == TeamKind.eqs ? "Loading" + LoadingSceneName : "loading", true, false);
            CustomGui.LayoutText(out textSize, text);
            UnityEngine.Vector2 textPos = new UnityEngine.Vector2();
            // End aligns 20 from the right or bottom, Center centres, and anything else sits 20
            // from the left or top; a 300-wide line centres at x 490.
            switch (CGameSys.m_DefaultFont.icv) {
                case CustomGui.TextAlign.End: {
                        textPos.x = 1280f - 20f - textSize.x;
                        break;
                    }
                case CustomGui.TextAlign.Center: {
                        textPos.x = (1280f - textSize.x) * 0.5f;
                        break;
                    }
                default: {
                        textPos.x = 20f;
                        break;
                    }
            }
            switch (CGameSys.m_DefaultFont.icw) {
                case CustomGui.TextAlign.End: {
                        textPos.y = 720f - 20f - textSize.y;
                        break;
                    }
                case CustomGui.TextAlign.Center: {
                        textPos.y = (720f - textSize.y) * 0.5f;
                        break;
                    }
                default: {
                        textPos.y = 20f;
                        break;
                    }
            }
            CustomGui.SetTextPos(textPos);
            CustomGui.PrintFormat(text, new object[0]);
            // Each repaint advances eur one step. On reaching eqq the game initialises once, then
            // eur returns to eqn unless init asked to start a game, and the intro image is
            // released.
            if (eur >= TeamKind.eqr) {
                return;
            }
            eur++;
            if (eur < TeamKind.eqq) {
                return;
            }
            LoopTracker.Enter(@in.hqk);
            try {
                InitializeGame("Tennis Elbow Manager 2");
                LoopTracker.Exit(@in.hqk);
            } catch (System.Exception ex) {
                LoopTracker.LogException("Crashed in Init", ex, MenuItem.DescribeCurrentState() + CGame.WorldTour.DescribeState());
                LoopTracker.TryEnter(@in.hqk);
            }
            if (eur != TeamKind.eqr) {
                Assert.Check(eur == TeamKind.eqq, string.Empty);
                eur = TeamKind.eqn;
            }
            if (IntroImage != null) {
                IntroImage.Release();
                IntroImage = null;
            }
        }
        // The HUD draws on repaint only, while the base GUI handles every event; both are skipped
        // during a court capture.
        if (!IsCapturingCourt) {
            if (UnityEngine.Event.current.type == UnityEngine.EventType.Repaint) {
                DrawHud();
            }
            base.OnGUI();
        }
        if (CGameSys.m_pDevMode.GetBool() && UnityEngine.Event.current.type == UnityEngine.EventType.Repaint) {
            AiController player1 = MainGame.Players[0];
            AiController player2 = MainGame.Players[1];
            float speed1 = player1.Velocity2.Length().ToFloat() * 3.6f;
            float speed2 = player2.Velocity2.Length().ToFloat() * 3.6f;
            CGameSys.m_DefaultFont.CopyFrom(CGameSys.m_DefaultFontParam);
            CustomGui.SetFont(CGameSys.m_DefaultFont);
            CustomGui.SetTextPos(CustomGui.FromScreenPoint(UnityEngine.Vector2.zero));
            // The debug text is rebuilt only when a new frame-rate sample arrives, and printed on
            // every repaint.
            if (CGameSys.m_Fps.HasNewSample()) {
                DebugText = string.Format("Fps: {0,2:f1}; TimeS: {1,2:f2}\nSpin: {2:f}; Preci: {3:f2}; BallDif: {4:f2}; Sweet: {5:f2}\nSpeedIn: {6:f}; OoC: {7:f1}; Serve: {8:g}\nSsId: {9:g}-{10} ; Speed: {11,2:f0} / {12,2:f0} ; Wz: {13:f}\nWanted: {14:f}; Got: {15:f}; Extra: {16:f1} / {17:f1} ; B{18:D}{19} / B{20:D}{21}",
                                            CGameSys.m_Fps.GetFrequency(), UnityEngine.Time.timeScale,
                                            AiController.fgg, AiController.LastPrecision, AiController.LastDiff, AiController.LastSpot, AiController.LastSpin, AiController.LastLift, AiController.AnimState, AiController.SavedCounter, AiController.ShotTypeNames[(int)AiController.fgr], speed1, speed2, player1.BaseFrontCode.ToFloat(), AiController.LastSpeed, MainGame.AimDistance.ToFloat(), AiController.LastLongitudinalForce, AiController.LastLateralForce, player1.Phase, (player1.Heading2 > 0 ? 'u' : player1.Heading2 < 0 ? 'd' : 'c'), player2.Phase, (player2.Heading2 > 0 ? 'u' : player2.Heading2 < 0 ? 'd' : 'c'));
            }
            CustomGui.PrintFormat(DebugText, new object[0]);
        }
    }

    /// <summary>
    /// Bones are synced for rendering before the menu page opens, which requires m_pCurrent to be a
    /// CGameTe.
    /// </summary>
    public static bool OpenMenu(string menuName = "InGame") {
        (CGameSys.m_pCurrent as CGameTe).SyncPlayerBones(false);
        return CGameSys.ShowMenuPage(menuName);
    }

    /// <summary>
    /// A running match ends through SetQuitState. With reason SaveMatch, it is first saved and
    /// marked over: to LastLoaded.match in the tour, or to TrainingClub otherwise. With no match
    /// running, the game closes.
    /// </summary>
    public override bool Stop(string reason = null) {
        if (MainGame.kq != MatchPhase.we) {
            if (reason != null && reason.Equals("SaveMatch", System.StringComparison.OrdinalIgnoreCase)) {
                if (CGame.WorldTour.TourScreen == Draw2.ScreenState.bwf) {
                    CGame.WorldTour.SaveMatch("LastLoaded.match");
                    Helpers.Settings.SetDouble("WT_Sav", "InMatch", 1d);
                    CGame.WorldTour.TourScreen = Draw2.ScreenState.bwe;
                } else {
                    CGame.WorldTour.SaveMatch("TrainingClub");
                }
                MainGame.kq = MatchPhase.we;
            }
            return SetQuitState(true, false);
        } else {
            base.CloseGame();
            return true;
        }
    }

    /// <summary>
    /// The ball marker appears when the ball is above the top edge and in front, at its x on the
    /// top edge. Its scale is 0.75 + 3 × (y - 1), so y 1.1 gives 1.05. Player markers use a point
    /// above Anchor5, raised by PrevHeight × 0.0095, and appear clamped onto the edge when that
    /// point is in front but below or beside the view.
    /// </summary>
    internal static void DrawPlayerMarkers(CameraController camera) {
        BallController ball = MainGame.Ball;
        UnityEngine.Vector3 viewportPos = camera.ActiveCamera.WorldToViewportPoint(SceneObject.ToScenePosition(ball.Position));
        if ((viewportPos.z > 1f) && (viewportPos.y > 1f)) {
            UnityEngine.Rect pixelRect = camera.ActiveCamera.pixelRect;
            UnityEngine.Vector2 markerPos = new UnityEngine.Vector2(viewportPos.x * pixelRect.width, pixelRect.height) + pixelRect.position;
            float markerScale = 0.75f + ((viewportPos.y) - 1f) * 3f;
            CourtSprites[0].Draw(markerPos, markerScale);
        }
        for (int i = 0; i < 4; i++) {
            AiController player = MainGame.Players[i];
            if (player.Profile.Soul != 0) {
                UnityEngine.Vector3 headPos = SceneObject.ToScenePosition(player.Anchor5);
                headPos.y += (player.PrevHeight.ToFloat() * 0.0095f);
                viewportPos = camera.ActiveCamera.WorldToViewportPoint(headPos);
                if (viewportPos.z > 0.25f) {
                    if ((viewportPos.y < 0f || viewportPos.x < 0f || viewportPos.x > 1f)) {
                        UnityEngine.Rect pixelRect = camera.ActiveCamera.pixelRect;
                        UnityEngine.Vector2 markerPos = new UnityEngine.Vector2(UnityEngine.Mathf.Clamp01(viewportPos.x) * pixelRect.width, UnityEngine.Mathf.Max(0f, viewportPos.y) * pixelRect.height) + pixelRect.position;
                        CourtSprites[1].Draw(markerPos, 1f);
                    }
                }
            }
        }
    }

    internal static void DrawHud() {
        if (IsMatchRunning) {
            UnityEngine.GUI.matrix = UnityEngine.Matrix4x4.identity;
            if (MainGame.lk == CourtScene.ViewMode.Split) {
                DrawPlayerMarkers(CourtCameras[0]);
                DrawPlayerMarkers(CourtCameras[1]);
            } else {
                DrawPlayerMarkers(ActiveCamera);
            }
        }
        // HUD screens draw with no menu up, or inside a menu group with no active menu; the custom
        // HUD draws first.
        if (CGameSys.m_Menu <= hb.hha || (!MenuSystem.IsMenuActive && MenuSystem.IsInMenuGroup)) {
            if (MainGame.HudAboveScreen != null) {
                if (MenuSystem.PendingFocus) {
                    if (CGameSys.m_pDevMode.GetBool()) {
                        LoadingScreen.RefreshCurrentMenu(Menu.LoadFlags.git);
                    }
                    MenuSystem.PendingFocus = false;
                }
                bool inMenu = CGameSys.m_Menu > hb.hha;
                MenuSystem.ResetLayoutCache();
                if (MainGame.CustomHudScreen != null) {
                    MenuSystem.UpdateMenuLayout(MainGame.CustomHudScreen, false);
                    MainGame.CustomHudScreen.Draw(UnityEngine.Vector2.zero, false, true, true);
                }
                MenuSystem.UpdateMenuLayout(MainGame.HudAboveScreen, false);
                MainGame.HudAboveScreen.Draw(UnityEngine.Vector2.zero, false, true, inMenu);
            }
        }
        // Online, behind a menu, HudOverlay shows the autoback seconds.
        if (CGameSys.m_Menu > hb.hha && GameMode.fyf == GameMode.MatchPhase.gd && MainGame.kq != MatchPhase.we && HudOverlay != null) {
            HudOverlay.FallbackScales[0] = UnityEngine.Mathf.Floor((AutobackTimer / 1000f) + 0.5f);
            HudOverlay.Draw(UnityEngine.Vector2.zero, false, true, false);
        }
    }

    internal static void UpdateCameras() {
        // 1 when no match runs, DevModeToggle is off, the game is paused, or a menu hides the
        // court outside replays and demo playback. Otherwise it is the fraction of a fixed step
        // since the last one: 0.01 s into a 0.02 s step gives 0.5.
        FadeAlpha = (CGameSys.m_Menu == hb.hhc &&
             ((MenuSystem.IsMenuActive || !MenuSystem.CanShowGui) &&
             (!ReplayController.IsReplaying && (CGameSys.m_DemoMode != DemoMode.Playback || ReplayController.IsReplaying))) ||
             (!IsMatchRunning || !DevModeToggle.GetBool() || CGameSys.m_Pause)) ?
             1f :
             UnityEngine.Mathf.Clamp01((UnityEngine.Time.time - CGameSys.m_LastFixedTime) / UnityEngine.Time.fixedDeltaTime);
        if (SecondaryGame.IsPaused2 && !ReplayController.IsReplaying) {
            AiController.Game = SecondaryGame;
            SecondaryGame.UpdateFrame2();
            AiController.Game = MainGame;
        } else if (!IsCapturingCourt) {
            MainGame.UpdateFrame2();
        }
    }

    /// <summary>
    /// Returns false when already replaying or when the recorder did not start. The ball's hidden
    /// state is saved in HasPendingSeek and the ball is shown for the replay; EndReplay restores
    /// it.
    /// </summary>
    internal static bool StartReplay() {
        if (ReplayController.IsReplaying) {
            return false;
        }
        ReplayController.Start();
        if (!ReplayController.IsReplaying) {
            return false;
        }
        ReplayController.HasPendingSeek = MainGame.Ball.m_Hidden;
        MainGame.Ball.m_Hidden = false;
        if (OpenMenu("Replay")) {
            OnlineState.SetActive(7, true);
            ShowFormattedMessage("Replay", new object[0]);
            return true;
        }
        return false;
    }

    internal static void EndReplay() {
        if (!ReplayController.IsReplaying) {
            return;
        }
        ReplayController.End();
        ShowFormattedMessage(CourtScene.CourtNames[MainGame.MatchMode], new object[0]);
        MainGame.Ball.m_Hidden = ReplayController.HasPendingSeek;
        // A demo mode saved in eud while looping is resumed once.
        if (eud != ReplayKind.bdo) {
            SetCurrentMode(eud);
            eud = ReplayKind.bdo;
        }
    }

    /// <summary>
    /// Values are clamped first. The stored Mana word is ((elo + 1) × (games + 1) + give-ups),
    /// masked to 16 bits and XORed with 4664: 1000, 10 and 1 give 11012 ^ 4664 = 14652. The section
    /// is then copied to Profiles/Mana.dat.
    /// </summary>
    public override void OnPlayerAction(int elo, int gameCount, int giveUpCount, bool skipSave = false, bool skipLevels = false, bool ignorePlayers = false) {
        elo = UnityEngine.Mathf.Clamp(elo, 400, 65000);
        gameCount = UnityEngine.Mathf.Min(65000, gameCount);
        giveUpCount = UnityEngine.Mathf.Min(65000, giveUpCount);
        if (!skipSave) {
            int checksum = (elo + 1) * (gameCount + 1) + giveUpCount;
            checksum &= 65535;
            checksum ^= 4664;
            Helpers.Settings.SetDouble("OnlineRanking", "Elo", elo);
            Helpers.Settings.SetDouble("OnlineRanking", "NbGame", gameCount);
            Helpers.Settings.SetDouble("OnlineRanking", "NbGiveUp", giveUpCount);
            Helpers.Settings.SetDouble("OnlineRanking", "Mana", checksum);
            Helpers.Settings.SetDouble("OnlineRanking", "Level", OnlineState.GetSkillLevel(elo, gameCount));
            MenuSystem.CopyIniSection("OnlineRanking", "Profiles/Mana.dat", false, null, false, true, false, true);
            RankingNeedsUpload = false;
        }
        if (!skipLevels) {
            int levelChanges = 0;
            if (!ignorePlayers) {
                for (int i = 0; i < 4; i++) {
                    AiController player = MainGame.Players[i];
                    if (player.Profile.Soul == 0 || player.Phase2 == 0) {
                        continue;
                    }
                    int level = player.Phase2 ^ (119 + player.Index);
                    if (level == player.Profile.Level) {
                        continue;
                    }
                    levelChanges |= (player.Profile.Level << 4) + level << player.Index * 8;
                }
            }
        }
    }

    /// <summary>
    /// Adds the stored quit penalty to elo, clears it, and saves the ranking with one give-up
    /// fewer. The flag is cleared even when there is no penalty.
    /// </summary>
    internal static void ApplyQuitPenalty() {
        int elo = Helpers.Settings.GetInt("OnlineRanking", "Elo", 1000, true);
        int gameCount = Helpers.Settings.GetInt("OnlineRanking", "NbGame", 0, true);
        int giveUpCount = Helpers.Settings.GetInt("OnlineRanking", "NbGiveUp", 0, true);
        int penalty = Helpers.Settings.GetInt("NW_Intern", "QuitPenalty", 0, true);
        if (penalty != 0) {
            elo += penalty;
            Helpers.Settings.SetDouble("NW_Intern", "QuitPenalty", 0d);
            CGameSys.m_pCurrent.OnPlayerAction(elo, gameCount, giveUpCount - 1, false, false, false);
        }
        HasPendingRankingSync = false;
    }

    /// <summary>
    /// Tour logs are named from the first player's name and the calendar value; training logs are
    /// numbered.
    /// </summary>
    internal static string GetMatchLogPath(bool tourLog, out int index, bool mustExist = false) {
        string path, fileName;
        int i, prefixLength;
        DataFile logFile = null;
        index = 1;
        if (tourLog) {
            if ((!AppConstants.IsEnabled && CGameSys.m_Trial) || CGame.WorldTour.GetPlayerAt(0, -1) == null) {
                path = "<none>";
            } else {
                path = CGame.WorldTour.GetPlayerAt(0, -1).Name;
                fileName = "MatchLog - ";
                prefixLength = fileName.Length;
                for (i = 0; i < path.Length; i++) {
                    // OR-ing with 32 folds A-Z onto a-z, so only ASCII letters, digits and spaces
                    // stay: "Ab-C d.e" becomes "AbC de".
                    if (((path[i] | 32) >= 97 && (path[i] | 32) <= 122) ||
                        (path[i] >= '0' && path[i] <= '9') ||
                        path[i] == ' ') {
                        fileName += path[i];
                    }
                }
                fileName += string.Format(" [{0:X8}].html", CGame.WorldTour.Calendar.btt);
                path = CGameSys.BuildProfilePath(fileName, CGame.WorldTour.m_WTA ? "WTA" : null);
            }
        } else {
            // Doubles the number while files exist, then halves the gap between the last found and
            // the first missing. With 001 to 005 present the probes go 1, 2, 4, 8, 6, 5, returning
            // 005 with index 5; with none present it returns 001 and index 1.
            bool growing = true;
            int lastFound = 0;
            int firstMissing = 0;
            while (true) {
                fileName = string.Format("MatchLog - TrainingClub.{0:D3}.html", index);
                path = CGameSys.BuildProfilePath(fileName, null);
                logFile = DataFile.OpenFile(path, System.IO.FileAccess.Read, true);
                if (!growing) {
                    if (logFile != null) {
                        lastFound = index;
                    } else {
                        firstMissing = index;
                    }
                } else if (logFile != null) {
                    lastFound = index;
                } else {
                    growing = false;
                    firstMissing = index;
                    if (index == 1) {
                        break;
                    }
                }
                if (logFile != null) {
                    logFile.Close();
                }
                logFile = null;
                if (growing) {
                    index += index;
                } else {
                    int middle = (lastFound + firstMissing) / 2;
                    if (middle == index) {
                        break;
                    }
                    index = middle;
                }
            }
        }
        if (mustExist && !DataFile.FileExists(path, true)) {
            return null;
        }
        return path;
    }

    internal static bool TryStartDemoPlayback(bool checkOnly = false) {
        int scoreIndex;
        return OpenDemoFile(out scoreIndex, checkOnly);
    }

    /// <summary>
    /// Tries the name as given, then under the data folder's Demos path, then with ".dmo" appended;
    /// the name that was tried last stays in m_DemoName. With checkOnly set, the file is only
    /// validated and closed.
    /// </summary>
    internal static bool OpenDemoFile(out int scoreIndex, bool checkOnly = false) {
        scoreIndex = -1;
        CGameSys.m_pDemoFile = DataFile.OpenFile(CGameSys.m_DemoName, System.IO.FileAccess.Read, true);
        if (CGameSys.m_pDemoFile == null) {
            CGameSys.m_DemoName = CGameSys.m_DataFolder + DemosFolder + CGameSys.m_DemoName;
            CGameSys.m_pDemoFile = DataFile.OpenFile(CGameSys.m_DemoName, System.IO.FileAccess.Read, true);
            if (CGameSys.m_pDemoFile == null) {
                CGameSys.m_DemoName += ".dmo";
                CGameSys.m_pDemoFile = DataFile.OpenFile(CGameSys.m_DemoName, System.IO.FileAccess.Read, true);
            }
        }
        if (CGameSys.m_pDemoFile == null) {
            if (!checkOnly) {
                UnityEngine.Debug.LogWarningFormat("Warning: can't find Demo file '{0}'\n", CGameSys.m_DemoName);
            }
            CGameSys.m_DemoMode = DemoMode.bci;
            return false;
        }
        string header = CGameSys.m_pDemoFile.ReadString();
        if (header != DemoFileHeader) {
            if (!checkOnly || CGameSys.m_pDevMode.GetBool()) {
                UnityEngine.Debug.LogWarningFormat("Error: DemoFile '{0}' is not in good format\n", CGameSys.m_DemoName);
            }
            if (checkOnly) {
                CGameSys.m_DemoMode = DemoMode.bci;
            }
            CGameSys.m_pDemoFile.Close();
            CGameSys.m_pDemoFile = null;
            return false;
        }
        // Build 35 is the current layout. Playback accepts other sub-builds with a note, while a
        // check rejects other builds.
        int build = CGameSys.m_pDemoFile.ReadByte();
        uint subBuild = CGameSys.m_pDemoFile.ReadUInt();
        OldDemoFormat = build != 35;
        if (build != 35 || subBuild != AppConstants.ErrorCount) {
            if (checkOnly) {
                if (build != 35) {
                    CGameSys.m_pDemoFile.Close();
                    CGameSys.m_pDemoFile = null;
                    return false;
                }
            } else {
                UnityEngine.Debug.LogFormat("Info: going to play a demo with a different Build or SubBuild (demo = {0:D}.{1:D})\n", build, subBuild);
            }
        }
        if (checkOnly) {
            CGameSys.m_pDemoFile.Close();
            CGameSys.m_pDemoFile = null;
            return true;
        }
        // Reads the match state and then three random state words, in the order StartDemoRecording
        // writes them, so playback starts from the recorded sequence.
        scoreIndex = MainGame.ReadState(CGameSys.m_pDemoFile);
        CGameSys.m_Random.State1 = CGameSys.m_pDemoFile.ReadUInt();
        CGameSys.m_Random.State2 = CGameSys.m_pDemoFile.ReadUInt();
        CGameSys.m_Random.State3 = CGameSys.m_pDemoFile.ReadUInt();
        UnityEngine.Debug.LogFormat("\tDemo Seed = {0:X8} {1:X8} {2:X8}\n",
            CGameSys.m_Random.State1,
            CGameSys.m_Random.State2,
            CGameSys.m_Random.State3);
        return true;
    }

    /// <summary>
    /// The file layout is: header, build byte 35, sub-build, match state, three random words, then
    /// the tour match when lines are visible. Files go to LastGame.dmo in the demos folder.
    /// </summary>
    internal static bool StartDemoRecording() {
        Assert.Check(CGameSys.m_pDemoFile == null, "Demo File wasn't close ?!");
        if (CGameSys.m_pDemoFile != null) {
            CGameSys.m_pDemoFile.Close();
        }
        CGameSys.m_DemoName = CGameSys.m_DataFolder + DemosFolder;
        DataFile.CreateFolder(CGameSys.m_DemoName);
        CGameSys.m_DemoName += "LastGame.dmo";
        if (eri >= cj.bfd) {
            CGameSys.m_pDemoFile = DataFile.OpenWriteStream(CGameSys.m_DemoName, false, System.IO.FileAccess.Write, 0, 21600);
        } else {
            CGameSys.m_pDemoFile = DataFile.OpenForWrite(CGameSys.m_DemoName);
        }
        if (CGameSys.m_pDemoFile == null) {
            UnityEngine.Debug.LogFormat("Warning: can't create Demo file '{0}'\n", CGameSys.m_DemoName);
            CGameSys.m_DemoMode = DemoMode.bci;
            return false;
        }
        CGameSys.m_DemoMode = DemoMode.bcj;
        CGameSys.m_pDemoFile.WriteString(DemoFileHeader);
        CGameSys.m_pDemoFile.WriteByte((byte)35);
        CGameSys.m_pDemoFile.WriteUInt(AppConstants.ErrorCount);
        MainGame.WriteState(CGameSys.m_pDemoFile);
        CGameSys.m_pDemoFile.WriteUInt(CGameSys.m_Random.State1);
        CGameSys.m_pDemoFile.WriteUInt(CGameSys.m_Random.State2);
        CGameSys.m_pDemoFile.WriteUInt(CGameSys.m_Random.State3);
        UnityEngine.Debug.LogFormat("\tDemo Seed = {0:X8} {1:X8} {2:X8}\n",
            CGameSys.m_Random.State1,
            CGameSys.m_Random.State2,
            CGameSys.m_Random.State3);
        if (MainGame.IsLineVisible) {
            CGame.WorldTour.SaveMatch(CGameSys.m_pDemoFile);
        }
        return true;
    }

    /// <summary>
    /// A recording gets its final frame written and is closed. Unless eri is bfc, it is renamed
    /// with the local time, both players and each set score, as in "YYYY-MM-DD.HH-MM - A vs B 6-4
    /// 7-5.dmo". Slashes in names become '&amp;', so the names form no folders.
    /// </summary>
    internal void StopDemo() {
        if (CGameSys.m_pDemoFile != null) {
            if (CGameSys.m_DemoMode == DemoMode.bcj) {
                MainGame.RecordFrame(true);
                CGameSys.m_pDemoFile.Close();
                CGameSys.m_pDemoFile = null;
                if (eri != cj.bfc) {
                    System.DateTime now = System.DateTime.Now;
                    string demoName = DataFile.ReplaceFileName(CGameSys.m_DemoName, string.Empty);
                    demoName += string.Format("{0:D4}-{1:D2}-{2:D2}.{3:D2}-{4:D2} - {5} vs {6}",
                        now.Year, now.Month, now.Day, now.Hour, now.Minute,
                        MainGame.PlayerNames[0], MainGame.PlayerNames[1]).Replace('/', '&');
                    if (MainGame.MatchMode != 0) {
                        for (int set = 0; set < MainGame.BallBoyCount + 1; set++) {
                            demoName += string.Format(" {0:D}-{1:D}", MainGame.GameScores[set][0], MainGame.GameScores[set][1]);
                        }
                    }
                    demoName += ".dmo";
                    DataFile.RenameFile(CGameSys.m_DemoName, demoName);
                }
            } else {
                CGameSys.m_pDemoFile.Close();
                CGameSys.m_pDemoFile = null;
            }
        }
        CGameSys.m_DemoMode = DemoMode.bci;
    }

    /// <summary>
    /// Player objects show only in normal mode. On the return to normal mode, the racket bone and
    /// its mirror regain their stored local transforms; leaving normal mode zeroes the ball blend.
    /// </summary>
    internal static void SetCurrentMode(ReplayKind mode) {
        if (mode != euc) {
            euc = mode;
            bool visible = euc == ReplayKind.bdo;
            for (int i = 0; i < 4; i++) {
                AiController player = MainGame.Players[i];
                if (player.Profile.Soul != 0) {
                    if (visible) {
                        if (player.BoneRacket != null) {
                            UnityEngine.Transform mirrorRacket = player.Audio.PivotBone.Bone;
                            UnityEngine.Vector3 racketPos = player.RacketLocalPos;
                            player.BoneRacket.Bone.localPosition = racketPos;
                            mirrorRacket.localPosition = racketPos;
                            UnityEngine.Transform mirrorRacketRot = player.Audio.PivotBone.Bone;
                            UnityEngine.Quaternion racketRot = player.RacketLocalRot;
                            player.BoneRacket.Bone.localRotation = racketRot;
                            mirrorRacketRot.localRotation = racketRot;
                        }
                    }
                    player.Root.SetActive(visible);
                    player.Audio.Root.SetActive(visible);
                }
            }
            if (!visible) {
                MainGame.BallController.SetBlend(0f, true);
            }
        }
    }

    internal static void StartDemoMode(ReplayKind mode, bool recording = false, bool loop = false, bool skipping = false, SkillFlags flags = SkillFlags.bdu) {
        // Mode bdn only stores the flags below and keeps the current mode.
        if (mode != ReplayKind.bdn) {
            SetCurrentMode(mode);
            CGameSys.m_pCurrent.SetPause(false, 1);
            CGameSys.m_TimeScale = 1f;
            eud = ReplayKind.bdo;
            Helpers.Settings.SetDouble("Intern", "IG_Message", -1d);
        }
        switch (mode) {
            case ReplayKind.bdp: {
                    DemoTargetValue = MainGame.GameScores2[0] + MainGame.GameScores2[1];
                    break;
                }
            case ReplayKind.bdr: {
                    DemoTargetValue = MainGame.GameScores[MainGame.BallBoyCount][0] + MainGame.GameScores[MainGame.BallBoyCount][1];
                    break;
                }
            case ReplayKind.bds: {
                    DemoTargetValue = MainGame.BallBoyCount;
                    break;
                }
            case ReplayKind.bdn:
            case ReplayKind.bdq: {
                    MainGame.Skills = flags;
                    IsDemoRecording = recording;
                    IsDemoLoopEnabled = loop;
                    IsDemoSkipping = skipping;
                    break;
                }
        }
    }

    internal static void ApplyVolumes() {
        // Volumes map through a power of 0.33, so 0.5 becomes about 0.80, and negative values
        // count as 0. Crowd volume lands in CameraPanY and grunt volume in CameraRoll, which
        // PlaySound uses as the volume of cues 52 and up.
        MainGame.CameraPanY = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Max(Helpers.Settings.GetFloat("Sound", "CrowdVolume", 1f), 0f), 0.33f);
        MainGame.CameraRoll = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Max(Helpers.Settings.GetFloat("Sound", "GruntVolume", 1f), 0f), 0.33f);
    }

    internal static SoundEffect PlaySound(SoundEffect cue, int pan = NoSoundPan, bool allowDuplicate = true, int option = 0, int source = -1, float volume = 1f) {
        // Negative cues are returned unplayed.
        if (cue < 0) {
            return cue;
        }
        bool soundFx = CGameSys.m_SoundFx;
        // Demo modes mute effects for the call, except cues with a source in mode bdp; the setting
        // is restored at the end.
        if (euc != ReplayKind.bdo) {
            if (source == -1 || euc != ReplayKind.bdp) {
                CGameSys.m_SoundFx = false;
            }
        }
        CourtScene game;
        int speed;
        Scalar speedSum;
        // A ball hit picks one of three cues by squared speed: ua below 2300², ub below 3200², and
        // uc otherwise.
        if (cue == SoundEffect.vy) {
            CourtScene source2;
            if (MainGame.ShowBallBoys) {
                source2 = SecondaryGame;
            } else {
                source2 = MainGame;
            }
            game = source2;
            speedSum = MathUtil.Square(game.Ball.LastVelocity.x) + MathUtil.Square(game.Ball.LastVelocity.y) + MathUtil.Square(game.Ball.LastVelocity.z);
            speed = speedSum.cly();
            if (speed < MathUtil.SquareInt(2300)) {
                cue = SoundEffect.ua;
            } else if (speed < MathUtil.SquareInt(3200)) {
                cue = SoundEffect.ub;
            } else {
                cue = SoundEffect.uc;
            }
        }
        float finalVolume;
        if ((int)cue >= 52) {
            finalVolume = MainGame.CameraRoll;
        } else {
            finalVolume = volume;
        }
        int finalPan;
        // The pan is mirrored when the active camera, or the first split camera, sits on the
        // positive side.
        if (pan == NoSoundPan) {
            finalPan = 0;
        } else if ((MainGame.lk != CourtScene.ViewMode.Split && ActiveCamera.ViewOffset.z > 0f) ||
            (MainGame.lk == CourtScene.ViewMode.Split && CourtCameras[0].ViewOffset.z > 0f)) {
            finalPan = -pan;
        } else {
            finalPan = pan;
        }
        SoundEffect requested = cue;
        // Cues 4 to 11 are offset by the court's BaseSoundNum. The replay queue gets the played
        // cue with the pan and volume passed in, and the caller gets the cue before the offset.
        if ((int)cue >= 4 && (int)cue <= 11) {
            cue = (SoundEffect)((int)cue + MainGame.BaseSoundNum);
        }
        LastSoundHandle = CGameSys.PlaySoundEffect(cue, allowDuplicate, option, finalPan, source, 0, finalVolume);
        if (!MainGame.ShowBallBoys) {
            ReplayController.QueueInput(cue, pan, LastSoundHandle, volume);
        }
        CGameSys.m_SoundFx = soundFx;
        return requested;
    }

    /// <summary>
    /// A sub-image drawn around a pivot point, with sizes in pixels scaled to the screen height.
    /// </summary>
    internal class CourtSprite {
        internal UnityEngine.Texture2D Texture;
        internal UnityEngine.Rect TexCoords;
        internal UnityEngine.Vector2 Pivot;
        internal UnityEngine.Vector2 Size;

        /// <summary>
        /// Converts pixel coordinates to normalised ones, keeping the pixel size as Size if none
        /// was set. Call it once, since a second call would divide again.
        /// </summary>
        internal void SetTexture(UnityEngine.Texture2D texture) {
            if (Size.x == 0f) {
                Size = TexCoords.size;
            }
            Texture = texture;
            TexCoords.x /= texture.width;
            TexCoords.width /= texture.width;
            TexCoords.y /= texture.height;
            TexCoords.height /= texture.height;
        }

        /// <summary>
        /// Sizes follow a 720-pixel tall layout, and y is flipped to GUI coordinates; on a
        /// 1080-pixel screen, scale 1 becomes 1.5.
        /// </summary>
        internal void Draw(UnityEngine.Vector2 position, float scale = 1f) {
            scale *= UnityEngine.Screen.height / 720f;
            position.y = UnityEngine.Screen.height - position.y;
            UnityEngine.Rect screenRect = new UnityEngine.Rect {
                position = position - Pivot * scale,
                size = Size * scale
            };
            UnityEngine.GUI.DrawTextureWithTexCoords(screenRect, Texture, TexCoords);
        }
    }
}
