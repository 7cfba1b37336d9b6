internal partial class CGameTe {
    /// <summary>
    /// Start-up state, stepped by OnGUI one repaint at a time: eqo and eqp show the intro, eqq runs
    /// InitializeGame, eqr waits for Update to start the game named PendingGameName, eqs shows the
    /// loading screen of a scene, and eqn is the game running.
    /// </summary>
    internal enum TeamKind { eqn, eqo, eqp, eqq, eqr, eqs }

    internal static TeamKind eur = TeamKind.eqo;
    internal static ReplayKind euc = ReplayKind.bdo;     // replay or demo mode in use
    internal static ReplayKind eud = ReplayKind.bdo;     // mode to restore when a replay ends
    internal static cj eri;                              // how demos are written (see StartDemoRecording)
    internal static CameraMode erz;                      // camera in use ("Camera" setting)
    internal static int ShadowQuality;                   // [3dEngine]Shadow
    internal static ActionId ero;                        // animation played by "playanim"

    /// <summary>
    /// The init run by OnGUI behind the intro: the settings the game watches, the cameras and the
    /// court markers, then CGame's init (menus, courts, world tour).
    /// </summary>
    internal bool InitializeGame(string gameName) {
        AiController.Game = MainGame; // the scene the players simulate (SecondaryGame only while that one runs)
        ActiveCamera.BindCamera(UnityEngine.Camera.main);
        CourtCameras[0] = ActiveCamera;
        CourtCameras[1].BindCamera(m_SplitCam);
        GameAudioListener = ActiveCamera.ActiveCamera.GetComponent<UnityEngine.AudioListener>();
        DefaultCullingMask = ActiveCamera.ActiveCamera.cullingMask;
        if (!InitializeGame2(gameName)) {
            return false;
        }
        ActiveCourtSetup = new IniFile(CourtScene.GetCourtPath(1) + "Court.Ini", true); // the first court's model sections, for the menus' players until a match loads its own
        foreach (AiController player in MainGame.Players) player.InitGameData(); // their in-game sections (updatesimpleskill writes there), as a match sets them up
        // The match clock counts milliseconds, one process frame per tick.
        SecondsPerTick = Scalar.FromFloat(CGameSys.m_TimeByFrame);
        // The simulation's steps per second and the length of one step in seconds.
        PendingMenuAction = (int)CGameSys.m_ProcessFps;
        FallbackTimeStep = Tuning.One / PendingMenuAction;
        SoundToggle = CGameSys.CreateTrackEntry("Game", "SpeedInMph", 0f);
        LodSetting = CGameSys.CreateTrackEntry("Game", "LOD", 3f);
        CameraController = CGameSys.CreateTrackEntry("Camera", "Camera", 0f);
        CameraAperture = CGameSys.CreateTrackEntry("Camera", "Aperture", 0.5f);
        DevModeToggle = CGameSys.CreateTrackEntry("3dEngine", "Interpolate", 1f);
        ChatLog = CGameSys.CreateTrackEntry("Intern", "ChatMessage", 0f);
        ButtonBinding01 = CGameSys.CreateTrackEntry("Intern", "ShotSpeed", 0f);
        ButtonBinding02 = CGameSys.CreateTrackEntry("Intern", "BallSpeedKmh", 0f);
        ButtonBinding03 = CGameSys.CreateTrackEntry("Intern", "BallSpeedMph", 0f);
        ButtonBinding04 = CGameSys.CreateTrackEntry("Intern", "ReplaySpeed", 1f);
        LodToggle = CGameSys.CreateTrackEntry("Intern", "ReplayPos", 0f);
        ButtonBinding06 = CGameSys.CreateTrackEntry("Game", "SplitScreen", 1f);
        ButtonBinding07 = CGameSys.CreateTrackEntry("Intern", "Fade", 0f);
        ButtonBinding09 = CGameSys.CreateTrackEntry("Game", "SweetSpotSound", 1f);
        ButtonBinding13 = CGameSys.CreateTrackEntry("Game", "ShowShotSpeed", 1f);
        ButtonBinding14 = CGameSys.CreateTrackEntry("Camera", "Viewer", 0f);
        ButtonBinding15 = CGameSys.CreateTrackEntry("Intern", "NbShot", 0f);
        ButtonBinding16 = CGameSys.CreateTrackEntry("Game", "LogPauseTime", 0f);
        ButtonBinding21 = CGameSys.CreateTrackEntry("Camera", "FollowMode", 0f);
        ButtonBinding22 = CGameSys.CreateTrackEntry("Game", "AutoMove", 1f);
        ButtonBinding23 = CGameSys.CreateTrackEntry("Game", "CallAllFaults", 0f);
        ButtonBinding24 = CGameSys.CreateTrackEntry("Intern", "PointTime", 0f);
        ButtonBinding25 = CGameSys.CreateTrackEntry("Intern", "MatchTime", 0f);
        ButtonBinding26 = CGameSys.CreateTrackEntry("Intern", "DemoWaiting", 0f);
        // Marker 0 points at the ball above the view, marker 1 at a player off its edges: the two
        // halves of one picture, pinned at their centre.
        UnityEngine.Texture2D markers = DataFile.LoadTexture("Menu/Art/Markers", true);
        for (int i = 0; i < CourtSprites.Length; i++) {
            CourtSprites[i] = new CourtSprite();
            CourtSprites[i].TexCoords = new UnityEngine.Rect(i * markers.width * 0.5f, 0f, markers.width * 0.5f, markers.height);
            CourtSprites[i].Pivot = CourtSprites[i].TexCoords.size * 0.5f;
            CourtSprites[i].SetTexture(markers);
        }
        ReloadInputBindings();
        UpdateCameraSettings();
        return true;
    }

    /// <summary>
    /// Ends the match in progress: demo and replay stop, the match is marked over and, with
    /// openMenu, the menus come back. quitting is set when the application closes.
    /// </summary>
    internal bool SetQuitState(bool openMenu, bool quitting) {
        // At the match's own end (wd) its MatchEnd menu is open and stays.
        bool ended = MainGame.kq == MatchPhase.wd;
        EndReplay();
        if (CGameSys.m_pDemoFile != null) {
            StopDemo();
        }
        MainGame.kq = MatchPhase.we;
        IsMatchRunning = false;
        UpdatePlayerFlags();
        if (openMenu && !quitting && !ended) {
            CGameSys.m_pCurrent.CloseGame();
        }
        return true;
    }

    /// <summary>
    /// Starts the match set up in the ini section levelName (the last one when null). During the
    /// start-up screens the start waits for Update, which calls again with check off.
    /// </summary>
    public override bool IsReadyToStart(string levelName = null, bool check = true) {
        if (levelName != null) {
            PendingGameName = levelName;
        }
        if (check && eur != TeamKind.eqn) {
            eur = TeamKind.eqr;
            return false;
        }
        ResetProcessTime();
        GameClock = new Scalar(0);
        // A name that is a playable demo (checked as loaddmoinfo checks it), or the recording's own
        // name (LastGame, StartDemoRecording), is played back: its state is read before the match is
        // set up; a demo that can't be opened gets OpenDemoFile's own answer, no match starts and
        // the menus (closed by StartGame) come back, active at once so that the next frame draws no
        // court. Any other match is recorded (StartDemoRecording).
        CGameSys.m_DemoName = PendingGameName;
        if (PendingGameName == "LastGame" || TryStartDemoPlayback(true)) {
            if (!TryStartDemoPlayback()) {
                CGameSys.m_pCurrent.CloseGame();
                MenuSystem.IsMenuActive = true;
                return false;
            }
            CGameSys.m_DemoMode = DemoMode.Playback;
        }
        MainGame.InitMatch(PendingGameName, false);
        if (CGameSys.m_DemoMode != DemoMode.Playback) {
            StartDemoRecording();
        }
        IsMatchRunning = true;
        UpdatePlayerFlags();
        return true;
    }
}

