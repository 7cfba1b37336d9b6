/*
 * Holds the state of a match on a court scene and builds the visible court around it. The
 * constructor sets the camera defaults and numbers the players. LoadCourt picks the ground
 * texture, blends in wear if needed, and copies HUD positions from Config into the shared
 * settings. It then calls SetupCourt, which places the net, umpire, ball boys, stands, camera men,
 * line judges and chairs, builds the persistent crowd instances once, and fills the Placements
 * table. SetupCameras separately chooses one full view or a two-camera split and publishes the
 * derived border widths. Clear(true) releases scene objects and textures, while Clear() only
 * clears the four players.
 */
using UnityEngine;

internal partial class CourtScene
{
    internal const int WideCourtWidth = 137;

    internal const int WideCourtDepth = 1189;

    internal const int BaseWidth = 640;

    internal const int MaxRallyCount = 4;

    internal const int SplitGap = 150;

    internal const int BallSpeedLimit = 1800;

    internal const int HeightLimit = 800;

    internal const int DistanceLimit = 1000;

    internal const int CameraRange = 2000;

    internal const int FocusRange = 1850;

    internal const int ServeOffset = 350;

    internal const int PlayerCount = 8;

    internal const int JudgeCount = 7;

    internal const int ChairCount = 8;

    internal const int BackhandTalentSlot = 32;

    internal const int CrowdSlots = 31;

    internal const int FieldSides = 2;

    internal const int CourtSides = 2;

    internal const int BaseStep = 10;

    internal const float AttritionMax = 50f;

    internal const float AttritionStep = 0.03f;

    internal const float MinShade = 0f;

    internal const float MaxShade = 0f;

    internal static readonly Scalar BaseDelay;

    internal static readonly Scalar AltBaseScale;

    internal static readonly Scalar ReferenceSpeed;

    internal static readonly Scalar SpeedOffset;

    internal static readonly Scalar ChairFrameA;

    internal static readonly Scalar ChairFrameB;

    internal static readonly Scalar SpeedSumA;

    internal static readonly Scalar SpeedSumB;

    internal static readonly Scalar BoardWidthLeft;

    internal static readonly Scalar BoardWidthRight;

    internal static readonly Scalar NetFrameA;

    internal static readonly Scalar NetFrameB;

    internal static readonly Scalar BallFrame;

    internal static string[] CourtNames;

    internal int LocalSeed;

    internal int AudioDeadline;

    internal int PointFrames;

    internal int LastShotPower;

    internal int MatchMode;

    internal int ExtraGameCount;

    internal int AnnLang;

    internal int CourtIndex;

    internal int BreakPoints;

    internal int GameCount;

    internal int FrameCount;

    internal int ElapsedTime;

    internal int BonusScore;

    internal int CooldownTimer;

    internal int LastHit;

    internal int InjuredPlayer;

    internal bool IsLoaded;

    internal bool IsReady;

    internal bool IsPaused;

    internal bool IsReplay;

    internal bool IsServing;

    internal bool IsDoubles;

    internal bool IsFollowing;

    internal bool HasBackhandOverride;

    internal bool ForceTimeout;

    internal bool IsApplauseActive;

    internal bool IsPaused2;

    internal bool ShowNet;

    internal bool ShowBallBoys;

    internal bool ShowCameraMen;

    internal bool ReplayFlag;

    internal bool DarkMode;

    internal bool BlinkTime;

    internal bool IsDirty;

    internal bool DebugLog;

    internal bool HideDangerZone;

    internal bool IsMuted;

    internal bool ColonBlinkOn;

    internal float ElapsedTime2;

    internal float CameraHeight;

    internal float AttritionAmount;

    internal int PlayerOneScore;

    internal int ForcePreview;

    internal int ServeCount;

    /// <summary>
    /// Default single-view camera values, set in the constructor. Angle, height, distance and focal
    /// scale are read back into HudLayer when the split view is not used.
    /// </summary>
    internal CameraSettings2 NormalCamera = new CameraSettings2();

    /// <summary>
    /// Camera values for the current layout. The split branch of SetupCameras fills them with fixed
    /// numbers when that view kind or a custom camera is active. Otherwise they are read back from
    /// the main camera after it updates.
    /// </summary>
    internal CameraSettings2 HudLayer = new CameraSettings2();

    internal string CourtPrefix;

    internal string LevelName = string.Empty;

    internal string ClockText;

    internal string ClockTextSpaced;

    internal string CheatBuffer;

    internal string CurrentTextureKey;

    internal string[] PlayerNames = new string[2];

    internal string[] PlayerTags = new string[2];

    internal IniFile Config;

    internal IniFile.IniSection CameraData;

    internal string CourtId;

    internal Menu HudScreen;

    internal Menu HudAboveScreen;

    internal Menu CustomHudScreen;

    internal Menu AnnounceScreen;

    internal CGameSys.SettingHandle FxNumHandle;

    internal CGameSys.SettingHandle EndTimer;

    /// <summary>
    /// Ground texture shown on the court. IsTextureOwned records whether it must be destroyed as
    /// owned, CurrentTextureKey is the path it came from, and AttritionAmount is the wear blend
    /// baked into it. LoadCourt compares all three to decide whether a reload is needed.
    /// </summary>
    internal Texture2D CourtTexture;

    internal int GameType;

    internal int NbSet;

    internal int Flags;

    internal int BallBoyCount;

    internal int CrowdCount;

    internal int FlagCount;

    internal int ServeTarget;

    internal int LightLevel;

    internal int ReplayFrame;

    internal int ActiveServes;

    /// <summary>
    /// Indexed by court side, with judges 0..4 reading slot 0 and judges 5..9 reading slot 1. A
    /// true value makes those judges use AltBaseScale instead of BaseDelay for their spacing.
    /// </summary>
    internal bool[] Flags2 = new bool[2];

    internal int[] ScoreCounts = new int[2];

    internal int ActiveIndex;

    internal int FaultPlayer;

    internal int LeftSide;

    internal int ReceiverSlot;

    internal int SavedReceiver;

    internal int ReturnScore;

    internal int GiveUpTeam;

    internal int[] ActionArgs = new int[7];

    internal int[][] GameScores = ArrayFactory.bwy<int>(5, 2);

    internal int[][] PointScores = ArrayFactory.bwy<int>(5, 2);

    internal int[] GameScores2 = new int[2];

    internal int[] Ladder = new int[2];

    internal int[] RallyLog = new int[6];

    internal int[] ErrorCounts = new int[6];

    internal int LastActionIndex;

    internal int LastGameIndex;

    internal int LastPointIndex;

    internal int DeuceCount;

    internal int HistoryCount;

    internal int CrowdNoise;

    internal int PlayerIndex;

    internal int HideOppHelperMode;

    internal int FaultCount;

    internal int EffectCountdown;

    internal int IsFault;

    internal PlayerStats[][] CourtSlotGrid = ArrayFactory.bwy<PlayerStats>(6, 2);

    internal PlayerStats[][] CourtSlotTable = ArrayFactory.bwy<PlayerStats>(8, 2);

    internal PlayerStats[] AverageStats = ArrayFactory.bwx<PlayerStats>(2);

    internal PlayerStats[] BaselineStats = ArrayFactory.bwx<PlayerStats>(2);

    internal float CameraAngle;

    internal float CameraDistance;

    internal float CameraPanX;

    internal float CameraPanY;

    internal float CameraZoom;

    internal float CameraRoll;

    internal Scalar AimDistance;

    internal Scalar RightFrame;

    internal Scalar ScratchX;

    internal Scalar BottomFrame;

    internal Scalar CounterBalance;

    internal Scalar BallFrameA;

    internal Scalar BallFrameB;

    internal Scalar EdgeOffset;

    internal Scalar ApplauseTime;

    internal Scalar ApplauseTimer;

    internal Scalar ArrowFrame;

    internal Scalar ExtraCueTime;

    internal Scalar LastSyncTick;

    internal Scalar Acceleration;

    internal Scalar FlagFrame;

    internal Scalar AiAcceleration;

    internal Scalar AiMaxSpeed;

    internal bool FrameParity;

    internal bool FirstServeFlag;

    internal bool IsCrowdVisible;

    internal bool AllowServeCue;

    internal bool IsLineVisible;

    internal bool DemoPending;

    internal bool AllowDebug;

    internal bool IsTextureOwned;

    internal int AnimationIndex;

    internal int ClipIndex;

    internal int ExpectedServer;

    internal int ActionMode;

    internal int ExtraCueId;

    internal int ExtraCueVolume;

    internal int BaseSoundIndex;

    internal int BaseSoundNum;

    internal int RoundIndex;

    internal int BoostMask;

    internal int[] PlayerOrder = new int[2];

    internal int[] CourtOrder = new int[2];

    internal BallController Ball = new BallController();

    /// <summary>
    /// Four players. Index parity gives the side: even indices set bit 0 of the human-side mask in
    /// SetupCameras and odd indices set bit 1.
    /// </summary>
    internal AiController[] Players = ArrayFactory.bwx<AiController>(4);

    internal FloatRect TextureSettings = new FloatRect();

    internal MotionState[] Animators = ArrayFactory.bwx<MotionState>(18);

    internal Polarity Camera = new Polarity();

    internal float ScreenScale;

    internal float InputScale;

    internal float HalfWidthPadding;

    internal float ViewOffsetY;

    internal float ViewBorder;

    internal Matrix4x4[] ViewMatrices = ArrayFactory.bwx<Matrix4x4>(2);

    internal GameObject CourtObject;

    internal SceneObject BallTraceObject;

    internal SceneObject BallPreviewObject;

    internal SceneObject DangerZoneObject;

    internal SceneObject BallShadowObject;

    internal SceneObject[] BallBoys = new SceneObject[2];

    internal SceneObject[] PlayerStands = new SceneObject[4];

    internal SceneObject NetPost;

    internal SceneObject Umpire;

    internal Transform UmpireHead;

    internal SceneObject[] CameraMen = new SceneObject[2];

    /// <summary>
    /// Ten line judges, five per side. Index modulo 5 gives the post, and indices 5 and up are
    /// mirrored to the other end.
    /// </summary>
    internal SceneObject[] LineJudges = new SceneObject[10];

    internal SceneObject[] LineJudgeChairs = new SceneObject[4];

    internal SceneObject[] CrowdAnimators = new SceneObject[8];

    internal AnimatorPlayer[] LineJudgeAnimators = new AnimatorPlayer[10];

    internal ArmAnimator[] CrowdAnimatorRigs = new ArmAnimator[8];

    /// <summary>
    /// Crowd instances indexed [variant][sex][slot]. Variant 1 uses the "Static" models, sex 1 is
    /// female, and there are eight slots each, giving 32 objects built once in SetupCourt.
    /// </summary>
    internal SceneObject[][][] CrowdMeshes = ArrayFactory.CreateJagged3D<SceneObject>(2, 2, 8);

    internal Placement[] Placements;

    /// <summary>
    /// Thirteen animation slots. Slots 0..10 hold the judge clips for ids 41..51 and slots 11..12
    /// hold the crowd clips for ids 52..53, as assigned in BindCrowdAnimations.
    /// </summary>
    internal AnimationInfo[] CrowdPlacements = ArrayFactory.bwx<AnimationInfo>(13);

    internal Stadium BallController = new Stadium();

    internal ScoreBoard Aim = new ScoreBoard();

    internal ActionState[][] ButtonSlots = ArrayFactory.bwy<ActionState>(32, 2);

    internal const int TotalLayers = 2;

    private static readonly string[] CourtLineNames;

    private static readonly GameObject[] CourtLineObjects;

    private static readonly string[] AnimationNames;

    private static readonly int[][] AnimationIndices;

    private static readonly Scalar[] MaterialsA;

    private static readonly Scalar[] MaterialsB;

    private static readonly string[] BoardNames;

    internal static readonly int[] BoardIndices;

    private static readonly Scalar[] ClipFrames;

    private static readonly int[] BoostCosts;

    private const int MaxTextureBytes = 1048576;

    private const string HtmlFooter = "</body>\n</html>\n";

    private static readonly CourtPart[] CourtParts;

    internal static string DefaultCourtName;

    internal static string DefaultStadiumName;

    private const int NoFrame = -111;

    private const int BaseTimeOffset = 30;

    private const int DefaultLayers = 15;

    private static Scalar BaseFrame;

    private static readonly float[] ClampScratch;

    private static FloatRect CurrentCamera;

    private static FloatRect CurrentRig;

    private static readonly Polarity CameraSettings;

    private static SceneObject ActiveAimMarker;

    private int ActiveIndex2 = -1;

    /// <summary>
    /// Marks the scene loaded, seeds the default camera, links the ball back to this scene, and
    /// gives each of the four players its own index so side parity works later.
    /// </summary>
    internal CourtScene()
    {
        IsLoaded = true;
        NormalCamera.Angle = 0.3008f;
        NormalCamera.Height = 885f;
        NormalCamera.Dist = 3088f;
        NormalCamera.Focal = 1.4356f;
        NormalCamera.Lens.Set(1);
        kq = MatchPhase.we;
        Ball.Court = this;
        for (int i = 0; i < 4; i++)
        {
            Players[i].Index = i;
        }
    }

    /// <summary>
    /// True when any bit of flag is also set in Skills. Passing several flags tests whether at
    /// least one of them is present.
    /// </summary>
    internal bool gd(SkillFlags flag)
    {
        return (Skills & flag) != 0;
    }

    /// <summary>
    /// True only once serving has been counted (ActiveServes nonzero) and both sides still have
    /// zero games. For example, 0-0 with one serve counted gives true, and 1-0 gives false.
    /// </summary>
    internal bool IsFirstGame()
    {
        return ActiveServes != 0 && GameScores2[0] == 0 && GameScores2[1] == 0;
    }

    internal void Unload()
    {
        Clear(true);
    }

    /// <summary>
    /// With full false only the players are cleared. With full true the config, texture, stadium
    /// state, crowd objects and all staff objects are released first, and the players are then
    /// cleared with the full flag.
    /// </summary>
    internal void Clear(bool full = false)
    {
        if (full)
        {
            Config = null;
            // Destroys the texture using the ownership flag recorded when it was loaded or built.
            Helpers.DestroyTexture(ref CourtTexture, IsTextureOwned);
            BallController.ClearState();
            // Walks every variant, sex and slot, releasing each crowd instance and nulling it. The
            // next SetupCourt sees CrowdMeshes[0][0][0] as null and rebuilds the whole set.
            for (int i = 0; i < CrowdMeshes.Length; i++)
            {
                for (int x = 0; x < CrowdMeshes[i].Length; x++)
                {
                    for (int y = 0; y < CrowdMeshes[i][x].Length; y++)
                    {
                        if (CrowdMeshes[i][x][y] != null)
                        {
                            CrowdMeshes[i][x][y].Release();
                            CrowdMeshes[i][x][y] = null;
                        }
                    }
                }
            }
            for (int j = 0; j < CrowdAnimators.Length; j++)
            {
                if (CrowdAnimators[j] != null)
                {
                    CrowdAnimators[j].Release();
                    CrowdAnimators[j] = null;
                }
            }
            for (int k = 0; k < CrowdPlacements.Length; k++)
            {
                CrowdPlacements[k].ResetSpeed();
            }
            if (CourtObject != null)
            {
                Helpers.DestroyObject(ref CourtObject);
                // The two static court-line objects are destroyed together with CourtObject and
                // only when it exists.
                Helpers.DestroyObject(ref CourtLineObjects[0]);
                Helpers.DestroyObject(ref CourtLineObjects[1]);
            }
            // The staff, ball and helper objects are released as one group keyed on
            // BallTraceObject. Every member is expected to exist whenever BallTraceObject does,
            // since none is checked on its own.
            if (BallTraceObject != null)
            {
                DangerZoneObject.Release();
                DangerZoneObject = null;
                BallTraceObject.Release();
                BallTraceObject = null;
                BallPreviewObject.Release();
                BallPreviewObject = null;
                NetPost.Release();
                NetPost = null;
                Umpire.Release();
                Umpire = null;
                Ball.Release();
                Ball = null;
                BallShadowObject.Release();
                BallShadowObject = null;
                for (int l = 0; l < 2; l++)
                {
                    BallBoys[l].Release();
                    BallBoys[l] = null;
                    CameraMen[l].Release();
                    CameraMen[l] = null;
                }
                for (int m = 0; m < 4; m++)
                {
                    PlayerStands[m].Release();
                    PlayerStands[m] = null;
                    LineJudgeChairs[m].Release();
                    LineJudgeChairs[m] = null;
                }
                for (int lj = 0; lj < LineJudges.Length; lj++)
                {
                    LineJudges[lj].Release();
                    LineJudges[lj] = null;
                }
                ArrayFactory.bxh(LineJudgeAnimators);
                ArrayFactory.bxh(CrowdAnimatorRigs);
            }
        }
        for (int n = 0; n < 4; n++)
        {
            Players[n].Clear(full);
        }
    }

    /// <summary>
    /// Chooses between one full-screen camera and two stacked cameras, then derives the widescreen
    /// borders. With keepView true the single-view path skips the general camera update and may
    /// keep the current yaw.
    /// </summary>
    internal void SetupCameras(bool keepView = false)
    {
        int humanSides = 0;
        // Builds a two-bit mask of sides that have a human: players 0 and 2 set bit 0, and players
        // 1 and 3 set bit 1. Guests are skipped in the Career phase. A value of 3 means humans on
        // both sides.
        for (int i = 0; i < 4; i++)
        {
            if (Players[i].Profile.Soul == PlayerRole.Human)
            {
                if (GameMode.fyf == GameMode.MatchPhase.Career && Players[i].IsGuest)
                {
                    continue;
                }
                humanSides |= 1 << (i & 1);
            }
        }
        BallController.Flag = false;
        // Outside that view kind, a camera setting of 5 or more is pulled back to 3 before
        // anything else reads it.
        if (BallController.fw != ViewKind.bdl && CGameTe.CameraController.GetInt() >= 5)
        {
            CGameTe.CameraController.SetValue(3.0);
        }
        int splitSetting = CGameTe.ButtonBinding06.GetInt();
        // During demo playback, setting 1 (split only for two human sides) is turned off, while
        // setting 2 still forces the split.
        if (CGameSys.m_DemoMode == DemoMode.Playback && splitSetting == 1)
        {
            splitSetting = 0;
        }
        // Split happens when forced (2), or when set to 1 with humans on both sides and either not
        // in Career or IsFlagSet() true.
        bool splitScreen = splitSetting == 2 || (splitSetting == 1 && humanSides == 3 && (GameMode.fyf != GameMode.MatchPhase.Career || IsFlagSet()));
        // Ratio of a 4:3 frame to the screen ratio. On 16:9 (about 1.7778) this gives 0.75. The
        // split view halves it to 0.375 because each camera gets half the height.
        ScreenScale = 4f / 3f / CustomGui.m_Ratio;
        // Court width in 640-based units: 640 times the stadium scale, over 4/3, which is 480
        // times the scale.
        float courtWidth = 640f * BallController.GetScale() / 1.3333334f;
        if (splitScreen)
        {
            ScreenScale *= 0.5f;
        }
        // Snaps values within 0.001 of 1 to exactly 1, so tiny ratio errors do not produce
        // fractional borders.
        if (Mathf.Abs(ScreenScale - 1f) < 0.001f)
        {
            ScreenScale = 1f;
        }
        // Visible width in 640-based units. At ScreenScale 0.75 it is 853.33, so ViewBorder is
        // (853.33 - 640) / 2 = 106.67 on each side.
        float viewWidth = 640f / ScreenScale;
        ViewBorder = (viewWidth - 640f) * 0.5f;
        // For screens wider than 4:3 the padding is how far the court overhangs the view, never
        // negative. Narrower screens scale the court up and floor the result to whole units.
        if (ScreenScale <= 1f)
        {
            HalfWidthPadding = Mathf.Max(0f, (courtWidth - viewWidth) * 0.5f);
            ViewOffsetY = (courtWidth - viewWidth) * 0.5f;
        }
        else
        {
            HalfWidthPadding = Mathf.Floor((courtWidth * ScreenScale - 640f) * 0.5f);
            ViewOffsetY = (courtWidth * ScreenScale - 640f) * 0.5f;
        }
        // Padding under half a unit is treated as none.
        if (Mathf.Abs(HalfWidthPadding) < 0.5f)
        {
            HalfWidthPadding = 0f;
        }
        // Publishes the border to the Intern settings. WideBorderLeft and WideBorderRight are the
        // visible x range, for example -106.67 and 746.67 on 16:9.
        Helpers.Settings.SetDouble("Intern", "WideBorder", ViewBorder);
        Helpers.Settings.SetDouble("Intern", "WideBorderNeg", Mathf.Min(0f, ViewBorder));
        Helpers.Settings.SetDouble("Intern", "WideBorderLeft", 0f - ViewBorder);
        Helpers.Settings.SetDouble("Intern", "WideBorderRight", 640f + ViewBorder);
        if (splitScreen)
        {
            lk = ViewMode.Split;
            CGameTe.CourtCameras[1].SetVisible(true);
            if (BallController.fw == ViewKind.bdl || Helpers.Settings.GetBool("Camera", "Custom"))
            {
                HudLayer.Angle = 0.1492f;
                HudLayer.Height = 459f;
                HudLayer.Dist = 3293f;
                HudLayer.Focal = 1.4859f;
            }
            bool swap = Helpers.Settings.GetBool("Game", "SplitScreenSwap");
            for (int j = 0; j < 2; j++)
            {
                CameraController cam = CGameTe.CourtCameras[j];
                // Camera 0 takes the bottom half of the screen and camera 1 the top half.
                cam.ActiveCamera.rect = ((j == 0) ? new Rect(0f, 0f, 1f, 0.5f) : new Rect(0f, 0.5f, 1f, 0.5f));
                cam.ViewOffset.y = HudLayer.Height;
                cam.ViewRotation.x = 0f - HudLayer.Angle;
                // Without swap, camera 0 sits at +Dist turned a half turn and camera 1 sits at
                // -Dist unturned. SplitScreenSwap exchanges the two.
                cam.ViewOffset.z = ((!((j == 0) ^ swap)) ? HudLayer.Dist : (-HudLayer.Dist));
                cam.ViewRotation.y = ((!((j == 0) ^ swap)) ? Mathf.PI : 0f);
                // A camera on the positive-z side is turned a half turn.
                if (cam.ViewOffset.z > 0f)
                {
                    cam.ViewRotation.y = Mathf.PI;
                }
                if (cam.usesCustomProjection)
                {
                    cam.minZoom = 1.5140024f;
                }
                // Each split camera is updated with a fifth of the main camera's shake amount and
                // the main camera's smoothing.
                CGameTe.UpdateCamera(cam, CGameTe.ActiveCamera.shakeAmount * 0.2f, CGameTe.ActiveCamera.fovSmoothing);
                cam.eyd = (DefaultMode)Helpers.Settings.GetInt("Camera", "FollowMode", 0);
                cam.ApplyViewport(BallController);
            }
            // Reflection cameras follow camera 0 only, even though two views are drawn.
            BallController.UpdateReflectionCameras(CGameTe.CourtCameras[0], true);
        }
        else
        {
            CameraController mainCam = CGameTe.ActiveCamera;
            HudLayer.gc(NormalCamera);
            CGameTe.CourtCameras[1].SetVisible(false);
            if (!keepView)
            {
                // A null camera with -1 values is passed for the general update when the view is
                // not being kept.
                CGameTe.UpdateCamera(null, -1f, -1f);
            }
            mainCam.ActiveCamera.rect = new Rect(0f, 0f, 1f, 1f);
            lk = ((GameMode.fyf == GameMode.MatchPhase.Career && !GameMode.IsTeamPlay && !IsFlagSet()) ? ViewMode.Panorama : ViewMode.Normal);
            CameraMode mode = (CameraMode)CGameTe.CameraController.GetInt();
            bool still = Mathf.Abs(mainCam.shakeSpeed) < 0.1f;
            // The yaw is reset to face the court from the camera's side of the net unless keepView
            // is set. It is reset anyway for the listed modes, for mode values of 0 or less, and
            // for one further mode while the camera is nearly still (shake speed under 0.1).
            if (!keepView || mode == CameraMode.Top || mode == CameraMode.bet || ((int)mode <= 0 && still) || (mode == CameraMode.beu && still))
            {
                mainCam.ViewRotation.y = ((mainCam.ViewOffset.z > 0f) ? Mathf.PI : 0f);
            }
            // HudLayer is refreshed from the main camera after its update. Distance is stored
            // unsigned and the angle is the negated base offset, mirroring how the split branch
            // writes them.
            HudLayer.Focal = mainCam.focalScale;
            HudLayer.Height = mainCam.ViewOffset.y;
            HudLayer.Dist = Mathf.Abs(mainCam.ViewOffset.z);
            HudLayer.Angle = 0f - mainCam.baseOffset;
            mainCam.eyd = (DefaultMode)Helpers.Settings.GetInt("Camera", "FollowMode", 0);
            mainCam.ApplyViewport(BallController);
            BallController.UpdateReflectionCameras(mainCam);
            if (mainCam.usesCustomProjection)
            {
                mainCam.minZoom = 1f;
            }
        }
    }

    /// <summary>
    /// Maps a court number to its folder. Numbers up to the AutoNbBaseCourt count (default 8) are
    /// base courts, for example 3 gives "Courts/Court03/". Larger numbers are renumbered from 1 as
    /// custom courts, for example 10 gives "Courts/CustomCourt02/".
    /// </summary>
    internal static string GetCourtPath(int index)
    {
        int baseCourts = Helpers.Settings.GetInt("Intern", "AutoNbBaseCourt", 8);
        if (index > baseCourts)
        {
            index -= baseCourts;
            return "Courts/" + $"CustomCourt{index:D2}/";
        }
        return "Courts/" + $"Court{index:D2}/";
    }

    /// <summary>
    /// Needs Config and LevelName set before it runs. Reads the level's Attrition value (0 by
    /// default), rebuilds the ground texture only when it is missing, the path changed, or the wear
    /// changed, then copies HUD anchors and finishes with SetupCourt.
    /// </summary>
    internal void LoadCourt()
    {
        float attrition = Helpers.Settings.GetFloat(LevelName, "Attrition", 0f);
        string texturePath = GetCourtPath(CourtIndex) + "Court";
        if (BallController.fw == ViewKind.bdl)
        {
            texturePath += "Tex";
        }
        Texture2D usedTexture = null;
        string usedPath = null;
        bool usedOwned = false;
        // An attrition of exactly 1 means the worn texture replaces the base one outright, so it
        // is loaded with the extra flags used for a final texture.
        bool fullyUsed = attrition == 1f;
        // The worn texture is loaded only when a rebuild may be needed and some wear is requested.
        // With attrition 0 it is never loaded.
        if (CourtTexture == null || texturePath != CurrentTextureKey || (attrition != 0f && !Mathf.Approximately(attrition, AttritionAmount)))
        {
            usedPath = texturePath + "_used";
            usedTexture = DataFile.LoadTexture(usedPath, ref usedOwned, false, fullyUsed, fullyUsed, false);
        }
        // A change in wear forces a rebuild only if there is a worn texture to blend or a previous
        // blend must be undone. Going from 0.3 to 0 rebuilds, while changing a value with no worn
        // file and nothing applied does not.
        if (CourtTexture == null || texturePath != CurrentTextureKey || (!Mathf.Approximately(attrition, AttritionAmount) && (usedTexture != null || AttritionAmount != 0f)))
        {
            Helpers.DestroyTexture(ref CourtTexture, IsTextureOwned);
            CurrentTextureKey = texturePath;
            if (attrition != 0f && usedTexture != null)
            {
                AttritionAmount = attrition;
                if (fullyUsed)
                {
                    CourtTexture = usedTexture;
                    CourtTexture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
                    IsTextureOwned = usedOwned;
                }
                else
                {
                    // For partial wear the base texture is loaded readable, so its pixels can be
                    // mixed with the worn one.
                    CourtTexture = DataFile.LoadTexture(texturePath, ref IsTextureOwned, true, false, false, false);
                    if (usedTexture.width == CourtTexture.width && usedTexture.height == CourtTexture.height)
                    {
                        Color32[] pixels = CourtTexture.GetPixels32();
                        Color32[] usedPixels = usedTexture.GetPixels32();
                        int count = usedPixels.Length;
                        for (int i = 0; i < count; i++)
                        {
                            // Blends each pixel toward the worn texture by the attrition factor.
                            // With attrition 0.25 a channel of 200 over a worn 100 becomes 175.
                            pixels[i] = Color32.Lerp(pixels[i], usedPixels[i], attrition);
                        }
                        int width = usedTexture.width;
                        int height = usedTexture.height;
                        Helpers.DestroyTexture(ref CourtTexture, IsTextureOwned);
                        Helpers.DestroyTexture(ref usedTexture, usedOwned);
                        // The blend is written into a new RGB24 texture with mipmaps, compressed,
                        // and made unreadable. It is created here rather than loaded, so it is
                        // marked not owned.
                        CourtTexture = new Texture2D(width, height, TextureFormat.RGB24, mipChain: true);
                        CourtTexture.SetPixels32(pixels);
                        CourtTexture.Apply();
                        CourtTexture.Compress(highQuality: true);
                        CourtTexture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
                        IsTextureOwned = false;
                    }
                    else
                    {
                        // When sizes differ no blend is done and the plain base texture loaded
                        // above stays in use, while AttritionAmount already holds the requested
                        // value.
                        Debug.LogWarningFormat("Can't do attrition on {0} with {1} because the dimensions don't match ({2}x{3} vs {4}x{5})", new object[6]
                        {
                            texturePath,
                            usedPath,
                            CourtTexture.width,
                            CourtTexture.height,
                            usedTexture.width,
                            usedTexture.height
                        });
                    }
                }
            }
            else
            {
                // No wear is applied, because attrition is 0 or no worn file exists.
                AttritionAmount = 0f;
            }
            // Covers every case where nothing was assigned above, such as no wear or a missing
            // worn file, by loading the base texture normally.
            if (CourtTexture == null)
            {
                CourtTexture = DataFile.LoadTexture(texturePath, ref IsTextureOwned, true, true, true, false);
            }
        }
        CameraData = Config.GetSection("Camera");
        // HUD anchors come from the court's own config and fall back to the defaults shown. They
        // are copied into the shared Intern section for other code to read.
        Helpers.Settings.SetDouble("Intern", "InfoX", Config.GetDouble("HUD", "InfoX", 320.0));
        Helpers.Settings.SetDouble("Intern", "InfoY", Config.GetDouble("HUD", "InfoY", 0.5));
        Helpers.Settings.SetDouble("Intern", "ServeX", Config.GetDouble("HUD", "ServeX", 90.5));
        Helpers.Settings.SetDouble("Intern", "ServeY", Config.GetDouble("HUD", "ServeY", 15.0));
        Helpers.Settings.SetDouble("Intern", "TimeX", Config.GetDouble("HUD", "TimeX", 537.0));
        Helpers.Settings.SetDouble("Intern", "TimeY", Config.GetDouble("HUD", "TimeY", 59.0));
        SetupCourt();
    }

    /// <summary>
    /// Returns "Textures/" plus the configured value. When the key is missing it returns the
    /// Path/MeshText setting (default "Textures") without adding a prefix.
    /// </summary>
    internal static string GetTexturePath(string section, string key)
    {
        string path = Helpers.Settings.GetString(section, key);
        if (path == null)
        {
            return Helpers.Settings.GetString("Path", "MeshText", "Textures");
        }
        return "Textures/" + path;
    }

    /// <summary>
    /// Places all fixed court props around the current texture and stadium, reusing objects that
    /// already exist and creating missing ones. When LevelName is empty it only resolves the
    /// stadium index, and the staff objects are not created here.
    /// </summary>
    internal void SetupCourt()
    {
        Texture2D texture = CourtTexture;
        if (texture != null)
        {
            // Half-texel offsets for the texture's UV range. A width of 1024 gives Left 0.000488
            // and Right 1.000488.
            TextureSettings.Left = 0.5f / (float)texture.width;
            TextureSettings.Right = 1f + 0.5f / (float)texture.width;
            TextureSettings.Top = 0.5f / (float)texture.height;
            TextureSettings.Bottom = 1f + 0.5f / (float)texture.height;
        }
        BallController.ApplyGroundTexture(CourtTexture, Config.GetFloat("Data", "Smoothness", 0.5f));
        if (BallController.fw != ViewKind.bdl)
        {
            // Both court cameras have offset, yaw and shift cleared and zoom reset to the fixed
            // split value, except in that view kind.
            for (int i = 0; i < 2; i++)
            {
                CameraController cam = CGameTe.CourtCameras[i];
                cam.ViewOffset.x = 0f;
                cam.ViewRotation.y = 0f;
                cam.shiftX = (cam.shiftY = 0f);
                cam.minZoom = (cam.zoomScale = 1.5140024f);
            }
        }
        if (LevelName.Length > 0)
        {
            for (int j = 0; j < 2; j++)
            {
                if (BallBoys[j] == null)
                {
                    BallBoys[j] = new SceneObject("BallBoy");
                }
                Transform boyAnchor = BallBoys[j].Anchor;
                Vector3 boyPosition = boyAnchor.localPosition;
                // Ball boys sit at x -1.37 when Flags is nonzero and at 0 otherwise. The second
                // boy is mirrored in x and turned 180 degrees to face the other way.
                boyPosition.x = ((Flags != 0) ? (-1.37f) : 0f);
                if (j != 0)
                {
                    boyPosition.x *= -1f;
                }
                boyAnchor.localPosition = boyPosition;
                if (j == 1)
                {
                    boyAnchor.localRotation = Quaternion.Euler(0f, 180f, 0f);
                }
            }
            for (int k = 0; k < 4; k++)
            {
                if (PlayerStands[k] == null)
                {
                    PlayerStands[k] = new SceneObject("BallBoyStand");
                }
                Transform standAnchor = PlayerStands[k].Anchor;
                Vector3 standRotation = Vector3.zero;
                Vector3 standPosition = Vector3.zero;
                // Stand 0 sits at x -750, just past the view distance plus 25 on its end, turned
                // 22.5 degrees. Odd stands mirror x and turn, and stands 2 and 3 are flipped to
                // the far end using the far-side distance with an extra 180-degree turn.
                standPosition.x = -750f;
                standPosition.y = 0f - (BallController.GetViewDistance(k < 2) + 25f);
                standRotation.y = 22.5f;
                if ((k & 1) != 0)
                {
                    standPosition.x *= -1f;
                    standRotation.y *= -1f;
                }
                if (k >= 2)
                {
                    standPosition.x *= -1f;
                    standPosition.y *= -1f;
                    standRotation.y += 180f;
                }
                standAnchor.localPosition = SceneObject.ToScenePosition(standPosition);
                standAnchor.localRotation = Quaternion.Euler(standRotation);
            }
            for (int l = 0; l < 2; l++)
            {
                if (CameraMen[l] == null)
                {
                    CameraMen[l] = new SceneObject("CameraMan");
                }
                Transform manAnchor = CameraMen[l].Anchor;
                Vector3 manRotation = Vector3.zero;
                Vector3 manPosition = Vector3.zero;
                // Camera man 0 sits at (-1140, -1300, -30) with yaw -20 - 90 = -110. Camera man 1
                // mirrors y and the yaw, giving +20 - 90 = -70.
                manRotation.y = -20f;
                manPosition.x = -1140f;
                manPosition.y = -1300f;
                manPosition.z = -30f;
                if (l != 0)
                {
                    manRotation.y *= -1f;
                    manPosition.y *= -1f;
                }
                manRotation.y -= 90f;
                manAnchor.localPosition = SceneObject.ToScenePosition(manPosition);
                manAnchor.localRotation = Quaternion.Euler(manRotation);
                // Camera men move to the InDark layer under indoor lighting and to the default
                // layer 0 otherwise.
                Helpers.SetLayer(manAnchor, BallController.UsesIndoorLighting() ? LayerMask.NameToLayer("InDark") : 0);
            }
            if (Umpire == null)
            {
                Umpire = new SceneObject();
            }
            Vector3 position = Vector3.zero;
            position.x = ((Flags != 0) ? 0.685f : 0f);
            // The umpire model is recreated for the current lighting on every call, at x 0.685
            // when Flags is nonzero, turned 90 degrees.
            Umpire.Create(BallController.UsesIndoorLighting() ? "ChairUmpireIndoor" : "ChairUmpire");
            Umpire.Anchor.localPosition = position;
            Umpire.Anchor.localRotation = Quaternion.Euler(0f, 90f, 0f);
            // Cached head transform, found by path under the umpire model. It is null if the model
            // has no such child.
            UmpireHead = Umpire.Anchor.Find("Ump_Body/Ump_Head");
            for (int m = 0; m < 10; m++)
            {
                if (LineJudges[m] == null)
                {
                    LineJudges[m] = new SceneObject("LineJudge");
                    LineJudgeAnimators[m] = new AnimatorPlayer(LineJudges[m].Root);
                }
                Transform judgeAnchor = LineJudges[m].Anchor;
                // Judges 0..4 read Flags2[0] and 5..9 read Flags2[1] to pick their spacing scale.
                bool wide = Flags2[Helpers.ToInt(m >= 5)];
                JudgePost post = (JudgePost)(m % 5);
                Vector3 rotation = Vector3.zero;
                // Posts 0, 1 and 2 stand in a row at the view distance, at x = -w, 0 and +w for
                // scale w. Posts 3 and 4 stand at x -845, at depth 1189 for the Baseline post and
                // 640 otherwise, turned -90 degrees.
                if ((int)post < 3)
                {
                    position.x = Tuning.cmz(wide ? AltBaseScale : BaseDelay) * ((int)post - 1f);
                    position.y = BallController.GetViewDistance(m >= 5);
                }
                else
                {
                    position.x = -845f;
                    position.y = ((post == JudgePost.Baseline) ? 1189 : 640);
                    rotation.y = -90f;
                }
                // The far side mirrors depth, and its row posts turn 180. After the final +180 the
                // near row faces 180, the far row faces 360, and the side posts face 90 on both
                // ends.
                if (m >= 5)
                {
                    position.y *= -1f;
                    if ((int)post < 3)
                    {
                        rotation.y = 180f;
                    }
                }
                rotation.y += 180f;
                judgeAnchor.localPosition = SceneObject.ToScenePosition(position);
                judgeAnchor.localEulerAngles = rotation;
            }
            for (int n = 0; n < 4; n++)
            {
                if (LineJudgeChairs[n] == null)
                {
                    LineJudgeChairs[n] = new SceneObject("LineJudgeChair");
                    // Chair n belongs to judge n%2 + (n/2)*5 + 3, so chairs 0..3 go with judges 3,
                    // 4, 8 and 9, the two side posts at each end. A chair copies its judge's
                    // position and angles only when it is created.
                    int judgeIndex = n % 2 + n / 2 * 5 + 3;
                    Transform chairAnchor = LineJudgeChairs[n].Anchor;
                    Transform judgeAnchor = LineJudges[judgeIndex].Anchor;
                    chairAnchor.localPosition += judgeAnchor.localPosition;
                    chairAnchor.localEulerAngles = judgeAnchor.localEulerAngles;
                }
            }
            // The crowd is built once per session, on this view kind only, under an inactive root
            // that survives scene loads. Clear(true) releasing the first instance is what triggers
            // a rebuild.
            if (BallController.fw == ViewKind.bdl && CrowdMeshes[0][0][0] == null)
            {
                Transform prefabRoot = new GameObject("CrowdPrefabRoot").transform;
                Object.DontDestroyOnLoad(prefabRoot.gameObject);
                prefabRoot.gameObject.SetActive(value: false);
                for (int variant = 0; variant < 2; variant++)
                {
                    for (int sex = 0; sex < 2; sex++)
                    {
                        string prefabName = ((sex != 0) ? "CrowdFemale" : "CrowdMale");
                        if (variant == 1)
                        {
                            prefabName += "Static";
                        }
                        GameObject prefab = CGameSys.LoadModel(prefabName);
                        for (int slot = 0; slot < 8; slot++)
                        {
                            string name = "Crowd";
                            if (variant == 1)
                            {
                                name += "Static";
                            }
                            // For example variant 1, female, slot 2 gives the name
                            // "CrowdStaticF_3" and the material "female_3".
                            name = name + ((sex != 0) ? "F_" : "M_") + (slot + 1);
                            SceneObject crowd = new SceneObject
                            {
                                Root = Object.Instantiate(prefab)
                            };
                            CrowdMeshes[variant][sex][slot] = crowd;
                            Object.DontDestroyOnLoad(crowd.Root);
                            crowd.Root.name = name;
                            crowd.Anchor = crowd.Root.transform;
                            crowd.Anchor.SetParent(prefabRoot, worldPositionStays: false);
                            string materialName = ((sex != 0) ? "female_" : "male_") + (slot + 1);
                            crowd.Material = Resources.Load("Models/Materials/" + materialName, typeof(Material)) as Material;
                            // The material is applied to the first renderer found. A model with no
                            // renderer keeps the material only on the SceneObject.
                            Renderer renderer = crowd.Root.GetComponentInChildren<Renderer>();
                            if (renderer != null)
                            {
                                renderer.sharedMaterial = crowd.Material;
                            }
                            crowd.SetVisible(false);
                        }
                    }
                }
                int animIndex = 0;
                BallController.Probe = new GameObject("CrowdAnimatorRoot");
                Object.DontDestroyOnLoad(BallController.Probe);
                // Two sexes times four rigs fill all eight animator slots in order, at index sex*4
                // + rig, under their own persistent root.
                for (int sex = 0; sex < 2; sex++)
                {
                    GameObject animPrefab = CGameSys.LoadModel((sex != 0) ? "CrowdFemaleAnim" : "CrowdMaleAnim");
                    for (int rig = 0; rig < 4; rig++)
                    {
                        string animName = ((sex != 0) ? "CrowdAnimF_" : "CrowdAnimM_") + (rig + 1);
                        SceneObject crowdAnimator = new SceneObject
                        {
                            Root = Object.Instantiate(animPrefab)
                        };
                        CrowdAnimators[animIndex] = crowdAnimator;
                        Object.DontDestroyOnLoad(crowdAnimator.Root);
                        crowdAnimator.Root.name = animName;
                        crowdAnimator.Anchor = crowdAnimator.Root.transform;
                        CrowdAnimatorRigs[animIndex] = new ArmAnimator(crowdAnimator.Root);
                        crowdAnimator.Anchor.SetParent(BallController.Probe.transform, worldPositionStays: false);
                        animIndex++;
                    }
                }
            }
        }
        else
        {
            BallController.ResolveIndex(Helpers.Settings.GetInt(LevelName, "Stadium", -1));
        }
        // Must run after the judges and crowd rigs exist, because it reads the clips from
        // LineJudgeAnimators[0] and CrowdAnimatorRigs[0].
        BindCrowdAnimations();
        for (int i = 0; i < 5; i++)
        {
            AnimationKey key = (AnimationKey)i;
            MotionState state = Animators[(int)key];
            // The first five animator slots get a starting action by view kind, then iv is called
            // for each.
            if (BallController.fw == ViewKind.bdl)
            {
                state.Action = ActionId.za;
            }
            else
            {
                state.Action = ActionId.yz;
            }
            // In match mode 0 (practice), slots 1 and 4 sit and the rest get down to watch.
            if (MatchMode == 0)
            {
                if (i == 1 || i == 4)
                {
                    iv(key, ActionId.Sit, true);
                    continue;
                }
            }
            iv(key, ActionId.yz, true);
        }
        if (NetPost == null)
        {
            // The net model name comes from the stadium's settings section, with "Net" as the
            // default.
            NetPost = new SceneObject(Helpers.Settings.GetString(BallController.SceneName, "Net", "Net"));
        }
        // With Flags nonzero the net is stretched in x by the ratio of the two board widths, each
        // plus 10. Otherwise it keeps scale 1.
        NetPost.Anchor.localScale = new Vector3((Flags != 0) ? ((BoardWidthRight.ToFloat() + 10f) / (BoardWidthLeft.ToFloat() + 10f)) : 1f, 1f, 1f);
        // Builds the 24-entry table in a fixed order: net, umpire, two ball boys, two camera men,
        // four stands, ten line judges and four chairs. Placements refers to the objects set up
        // above, so it must be rebuilt after them.
        Placements = new Placement[24]
        {
            new Placement
            {
                Target = NetPost,
                Progress = 0f,
                Index = 0,
                Frame = 1
            },
            new Placement
            {
                Target = Umpire,
                Progress = 0f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = BallBoys[0],
                Progress = 0f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = BallBoys[1],
                Progress = 0f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = CameraMen[0],
                Progress = 1f,
                Index = 3,
                Frame = 10,
                IsActive = true
            },
            new Placement
            {
                Target = CameraMen[1],
                Progress = -1f,
                Index = 3,
                Frame = 10,
                IsActive = true
            },
            new Placement
            {
                Target = PlayerStands[0],
                Progress = 1f,
                Index = 3,
                Frame = 2,
                IsActive = true,
                IsLocked = true
            },
            new Placement
            {
                Target = PlayerStands[1],
                Progress = 1f,
                Index = 3,
                Frame = 2,
                IsActive = true,
                IsLocked = true
            },
            new Placement
            {
                Target = PlayerStands[2],
                Progress = -1f,
                Index = 3,
                Frame = 2,
                IsActive = true,
                IsLocked = true
            },
            new Placement
            {
                Target = PlayerStands[3],
                Progress = -1f,
                Index = 3,
                Frame = 2,
                IsActive = true,
                IsLocked = true
            },
            new Placement
            {
                Target = LineJudges[0],
                Progress = 1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[1],
                Progress = 1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[2],
                Progress = 1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[3],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[4],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[5],
                Progress = -1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[6],
                Progress = -1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[7],
                Progress = -1f,
                Index = 1,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[8],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudges[9],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudgeChairs[0],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudgeChairs[1],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudgeChairs[2],
                Progress = 0f,
                Index = 3,
                Frame = 2
            },
            new Placement
            {
                Target = LineJudgeChairs[3],
                Progress = 0f,
                Index = 3,
                Frame = 2
            }
        };
        // Helper visuals are tinted by the stadium description's color scale on that view kind
        // when a description exists, and by 1 otherwise.
        float colorScale = ((BallController.fw == ViewKind.bdl && BallController.Desc != null) ? BallController.Desc.m_ColorScale : 1f);
        SetColorScale(DangerZoneObject, colorScale);
        SetColorScale(BallTraceObject, colorScale);
        SetColorScale(BallPreviewObject, colorScale);
        SetColorScale(Aim.Pointer, colorScale);
        SetColorScale(Aim.Center, colorScale);
        SetColorScale(Aim.Arrow, colorScale);
        SetColorScale(Players[0].Effects, colorScale);
        for (int i = 0; i < 4; i++)
        {
            AiController player = Players[i];
            // Aim markers are tinted only for players whose Soul is not the zero role value.
            if (player.Profile.Soul != 0)
            {
                SetColorScale(player.AimLeft, colorScale);
                SetColorScale(player.AimRight, colorScale);
            }
        }
    }

    /// <summary>
    /// Linear map of level 0..3 onto 0.8..1.2, so level 1 gives about 0.933. Mathf.Lerp clamps, so
    /// levels above 3 give 1.2 and negative levels give 0.8.
    /// </summary>
    internal static float GetScaleFactor(int level)
    {
        return Mathf.Lerp(0.8f, 1.2f, (float)level / 3f);
    }

    /// <summary>
    /// Resets every animation slot's speed, then matches each clip of the first judge animator and
    /// the first crowd rig to an action id by name suffix. Any clip that matches no id fails the
    /// assert.
    /// </summary>
    internal void BindCrowdAnimations()
    {
        for (int i = 0; i < CrowdPlacements.Length; i++)
        {
            CrowdPlacements[i].Speed = Tuning.DefaultSpeed;
        }
        for (int j = 0; j < 2; j++)
        {
            bool isJudge = j == 0;
            // Pass 0 scans judge clips against ids 41..51 and pass 1 scans crowd clips against ids
            // 52..53. A missing animator skips its pass.
            AnimatorPlayer player = (isJudge ? LineJudgeAnimators[0] : CrowdAnimatorRigs[0]);
            if (player == null)
            {
                continue;
            }
            Animator animator = player.Animator;
            AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
            for (int k = 0; k < clips.Length; k++)
            {
                int id = (isJudge ? 41 : 52);
                int end = (isJudge ? (id + 11) : 54);
                for (; id < end; id++)
                {
                    AnimationClip clip = clips[k];
                    if (AiController.AnimNames[id] != null && AiController.AnimNames[id].EndsWith(clip.name))
                    {
                        // Slots are offset from 41, so judge id 45 lands in slot 4 and crowd id 53
                        // in slot 12, within the 13 CrowdPlacements.
                        int slot = id - 41;
                        CrowdPlacements[slot].Action = (ActionId)id;
                        CrowdPlacements[slot].ApplyClip(clip);
                        break;
                    }
                }
                // The inner loop breaks on a match, so reaching end means the clip's name matched
                // no action name in the range.
                Assert.Check(id < end, clips[k].name);
            }
        }
    }
}
