public partial class CGameSys : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Scene objects that InitGame keeps alive across scene loads; InitGame also takes the mesh of
    /// the first one's MeshFilter as m_Quad.
    /// </summary>
    public UnityEngine.GameObject[] m_Background3D;
    public UnityEngine.Camera m_CameraBackground;
    public UnityEngine.Camera m_CameraMenu3D;
    public UnityEngine.Light m_MenuLight;
    public bool m_LogGameplay;
    /// <summary>
    /// The single live instance, set by the instance constructor and again in InitGame; static
    /// members such as MergeDefaultIniValues, InitSound, InitMenu and SendMenuEvent call instance
    /// and virtual members through it, so a CGameSys must exist before they run.
    /// </summary>
    public static CGameSys m_pCurrent;
    public static double m_FixedTime;
    public static double m_ProcessTime;
    /// <summary>
    /// Milliseconds per fixed step; with m_ProcessFps 30 it is 1000 / 30 = 33.33.
    /// </summary>
    public static float m_TimeByFrame;
    public static float m_SecondByFrame;
    public static float m_MouseSens;
    /// <summary>
    /// Fixed-step rate in frames per second; the static constructor sets 1, and InitGame replaces
    /// it with Game/FrameBySecond clamped to 10..2000.
    /// </summary>
    public static float m_ProcessFps;
    public static float m_LastFixedTime;
    public static BigText m_DefaultFont;
    public static TextStyle m_DefaultFontParam;
    public static UnityEngine.Mesh m_Quad;
    public static CMenuObject3d m_VisibilityCameraMenu3D;
    public static FrequencyMeter m_Fps;
    public static RateBuffer m_SmoothFps;
    public static TausRandom m_Random;
    /// <summary>
    /// Number of players in the current game; IsFirstPlayerActive only scans this many m_pInput
    /// slots.
    /// </summary>
    public static int m_NbPlayer;
    public static int m_NbFrame;
    public static int m_SmoothMouse;
    /// <summary>
    /// Zero means "not set by code": InitGame then reads Game/MaxPlayers (default 1); the value
    /// sizes m_pInput and the loop in ReloadInputBindings.
    /// </summary>
    public static int m_MaxPlayers;
    /// <summary>
    /// Zero means "read Game/MaxDayTrial" (default 10); InitMenu shows the trial menus only while
    /// this is not -1.
    /// </summary>
    public static int m_MaxDayTrial;
    public static bool m_1stTimeRun;
    public static bool m_Pause;
    public static bool m_Trial;
    public static bool m_ForcedTrial;
    /// <summary>
    /// Update does nothing while this is false; InitMenu sets it when it opens the main menu, and
    /// OnApplicationFocus makes it follow window focus.
    /// </summary>
    public static bool m_Active;
    public static bool m_SoundFx;
    public static bool m_LoadingScreen43;
    /// <summary>
    /// While true, screenshot and sound effect requests are only stored in the
    /// m_DoScreenShot/m_ScreenShot* and m_Buffered* fields, and PlayMusic records the music without
    /// starting it.
    /// </summary>
    public static bool m_OnAnotherThread;
    public static CGameSys.SettingHandle m_pDevMode;
    public static CGameSys.SettingHandle m_FpsEntry;
    /// <summary>
    /// Every handle made by CreateTrackEntry is added here, so ReloadTrackEntries can rebind each
    /// one after Helpers.Settings is replaced.
    /// </summary>
    public static ModList m_pTrackEntryStack;
    public static DataFile m_pDemoFile;
    public static BigText m_pBigFont;
    public static int m_DemoRename;
    public static hs m_KeyboardHook;
    /// <summary>
    /// Default joystick table in groups of three: action name, input type, default number;
    /// BindDevice reads entry button * 3 to button * 3 + 2.
    /// </summary>
    public static string[] DftJoyIniString;
    /// <summary>
    /// Default keyboard table in pairs: action name, default key name; BindDevice reads entry
    /// button * 2 and button * 2 + 1.
    /// </summary>
    public static string[] DftKeyIniString;
    /// <summary>
    /// Active tables, pointing at the defaults unless replaced; with m_NbInputButtons 8 the
    /// joystick table needs 24 entries and the key table 16.
    /// </summary>
    public static string[] m_pJoyIniString;
    public static string[] m_pKeyIniString;
    public const string m_DefaultIni = "MyGame.ini";
    public static MenuSystem m_pMenuManager;
    /// <summary>
    /// One input object per device number 0..6 (see InputDeviceCount); m_pInput entries are
    /// references into this array, not copies.
    /// </summary>
    public static je[] m_pAttachedInput;
    public static je[] m_pInput;
    /// <summary>
    /// The menu state: Update and OnGUI only process and render menus when it equals hb.hhc, and
    /// drop it to hb.hha when ProcessMenus or RenderMenus returns false.
    /// </summary>
    public static hb m_Menu;
    public static DemoMode m_DemoMode;
    // Where the demo played back comes from: a file, or a live stream that may still grow.
    public static StreamingMode m_DemoStreaming;
    /// <summary>
    /// MusicId.bas stands for "no music"; PlayMusic stores the request even while music is off, so
    /// InitSound can start it when music is switched on.
    /// </summary>
    public static MusicId m_CurrentMusic = MusicId.bas;
    /// <summary>
    /// Only the last sound requested while m_OnAnotherThread is kept; a later request overwrites it
    /// and its duplicate flag.
    /// </summary>
    public static SoundEffect m_BufferedSound;
    public UnityEngine.GUISkin m_MyGuiSkin;
    public static Steamworks.AppId_t m_SteamAppID;
    public static string m_TrialRegKey;
    public static string m_TrialOverMenu;
    /// <summary>
    /// The static constructor sets 10; when non-zero, InitGame builds m_SteamAppID from it, and
    /// CheckTrialStatus exports it as the SteamAppId environment variable for store users.
    /// </summary>
    public static uint m_SteamAppIdNum;
    public static string m_DemoName;
    public static string m_Profile;
    public static string m_DataFolder;
    public static string m_UserName;
    public static string m_UserEmail;
    public static string m_UserCode;
    /// <summary>
    /// InitMenu opens "NagDayLeft" when this is 0 or more and "TrialOver" when it is negative.
    /// </summary>
    public static int m_DayLeft;
    public static bool m_Steam;
    /// <summary>
    /// Set by InitGame when mod folders are listed or a "Menu" or "Models" folder exists in the
    /// data folder; Intern/PakAllSigned is written as its opposite.
    /// </summary>
    public static bool m_Modded;
    /// <summary>
    /// The ini name given to LoadConfiguration; on quit, if the active settings file has another
    /// name, ProfileStartUp is copied back into this file.
    /// </summary>
    public static string m_pIniDft;
    public static string m_pScreenshot;
    public static int m_NbKeys;
    public static int m_MeshLod;
    public static int m_NbInputButtons;
    /// <summary>
    /// Five default section names used as m_pMusicMask when none is supplied; InitGame asserts
    /// m_NbMusic is 5 in that case.
    /// </summary>
    public static string[] g_pDefaultMusicFolder;
    /// <summary>
    /// One array of track paths per music id, filled by BuildMusicFileList; entry 0 being null
    /// makes InitSound build all of them.
    /// </summary>
    public static string[][] m_pMusicFile;
    public static string[] m_pMusicMask;
    public static int m_NbSound;
    public static int m_NbMusic;
    /// <summary>
    /// Both volumes are clamped to 0..1 by LoadVolumes; menu-bank effects are scaled by both, other
    /// effects by m_FxVolume only.
    /// </summary>
    public static float m_FxVolume;
    public static float m_MenuVolume;
    public static bool m_MusicOn;
    public static bool m_MusicLoop;
    /// <summary>
    /// Groups of three strings read by CheckTrialStatus; a group whose middle entry is null is
    /// compared with the user code, any other group with the email.
    /// </summary>
    public static string[] m_pKeyForbidList;
    public static string m_TrialCheckFile;
    public static string m_GameVersion;
    public static string m_AlternateTextEntry;
    public static string m_AlternateTextSection;
    public static string m_GameName;
    public static string m_GameNameNoVersion;
    public static string m_GameNameShort;
    public static string m_GameUnityName;
    public static string m_pTrialAccount;
    public static string m_pInstallFolderFileCheck;
    /// <summary>
    /// GetVersionString prints this as the part before the dash and splits m_GameSubBuild into
    /// three two-digit-style parts.
    /// </summary>
    public static uint m_GameBuild;
    public static uint m_GameSubBuild;
    public static string m_TrialCheckCode;
    /// <summary>
    /// Created or emptied by LoadSceneAsync each time it starts loading a different scene.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, C3dMenuObject> m_StringToSceneGameObject;
    private static readonly CGameSys.LanguageEntry[] s_Languages;
    /// <summary>
    /// Request fields stored by CaptureScreenshot while m_OnAnotherThread; m_CrashScreenshot
    /// receives the JPG bytes when a capture is made for a crash log.
    /// </summary>
    public static string m_ScreenShotFileName;
    public static bool m_DoScreenShot;
    public static bool m_ScreenShotForCrashLog;
    public static byte[] m_CrashScreenshot;
    /// <summary>
    /// Time scale saved when focus is lost during active play, restored when focus returns;
    /// m_HasFocusTimeScale tells whether one was saved.
    /// </summary>
    private float m_FocusTimeScale;
    private bool m_HasFocusTimeScale;
    /// <summary>
    /// Set at the end of OnApplicationQuit so OnDestroy does not send the stats a second time.
    /// </summary>
    public static bool m_Quitted;
    /// <summary>
    /// -1 means no level recorded; OnApplicationQuit sends each stat only when it is 0 or more.
    /// </summary>
    public static int m_DifficultyLevel;
    public static int m_Difficulty3dLevel;
    /// <summary>
    /// Unscaled time from which UpdatePlayTime counts the seconds played; reset on focus gain and
    /// after each count.
    /// </summary>
    private static float s_PlayTimeStart;
    public static Menu m_BufferedMenu;
    public static bool m_BufferSoundAllowDuplicate;
    /// <summary>
    /// Number of device slots; the static constructor makes m_pAttachedInput this long and the
    /// device loops stop here.
    /// </summary>
    private const int InputDeviceCount = 7;
    public static bool m_InvalidKey;
    public static bool m_Store;
    public static ulong m_KeyCrypt;
    /// <summary>
    /// Makes CheckTrialStatus return the cached m_Trial after the first call unless forced.
    /// </summary>
    private static bool s_TrialChecked;
    private static readonly string[] s_ModelFolders;
    /// <summary>
    /// Folder passed to the menu manager's Initialize in InitMenu; can be changed per component in
    /// the inspector.
    /// </summary>
    public string m_MenuPath = "Menu";
    /// <summary>
    /// Sets m_pCurrent as soon as Unity creates the component, so static code can reach it before
    /// InitGame runs.
    /// </summary>
    public CGameSys() {
        m_pCurrent = this;
    }
    /// <summary>
    /// Pass-through to Unity's Time.timeScale with no stored copy, so changes made elsewhere show
    /// up here at once.
    /// </summary>
    public static float m_TimeScale {
        get {
            return UnityEngine.Time.timeScale;
        }
        set {
            UnityEngine.Time.timeScale = value;
        }
    }
    /// <summary>
    /// Configuration must load first: InitGame and everything it calls read Helpers.Settings, which
    /// LoadConfiguration opens.
    /// </summary>
    private void Start() {
        UnityEngine.Debug.Log("Start - CGameSys");
        LoadConfiguration(m_DefaultIni);
        InitGame("ProutoZor");
    }
    /// <summary>
    /// Chooses the profile, opens its settings file, adds missing defaults, attaches GameSys.ini as
    /// fallback, sets the text language and records the quality level.
    /// </summary>
    public void LoadConfiguration(string iniName = "MyGame.ini") {
        // Helpers.hld is started only when cyx() returns false, and stopped at the end only in
        // that case, so a run started elsewhere is left alone.
        bool startTimer = !Helpers.hld.cyx();
        Assert.Check(true, "Int size isn't 4-byte ?!?");
        if (startTimer) {
            Helpers.hld.Start(true);
        }
        MenuSystem.SetCursorMode(MenuSystem.CursorMode.hfo, true);
        UnityEngine.Application.SetStackTraceLogType(UnityEngine.LogType.Error, UnityEngine.StackTraceLogType.None);
        Drawable.dia();
        CustomGui.InitShaders();
        // The default text style; m_DefaultFontParam receives a copy of its settings, so later
        // changes to one do not reach the other.
        m_DefaultFont = new BigText("HugeChars") {
            TextColor = UnityEngine.Color.white, ShadowColor = CustomGui.MakeColor(0f, 0f, 0f, 0.5f), ico = 8f, BaseSize = 12f, LineHeight = 10.4f, icv = CustomGui.TextAlign.zs, icx = TextStyle.TextWrap.ich
        };
        m_DefaultFontParam = new TextStyle();
        m_DefaultFontParam.CopyFrom(m_DefaultFont);
        bool profileStartUp = false;
        string iniPath = iniName;
        m_pIniDft = iniName;
        // A mod configuration value under "Steam->" names the profile when present and not
        // "<None>" (any case), taking priority over Game/Profile.
        string steamProfile = DataFile.LoadModConfiguration("Steam->");
        // The default ini is opened first so the profile name and ProfileStartUp can be read from
        // it.
        Helpers.Settings = OpenIniFile(iniPath);
        // The profile is a path stem: persistent path + "Profiles/" + name, for example
        // ".../Profiles/Team2"; ".ini" is appended to get its settings file.
        m_Profile = DataFile.GetPersistentPath();
        m_Profile += "Profiles";
        DataFile.CreateFolder(m_Profile);
        m_Profile += "/";
        if (steamProfile != null && !steamProfile.Equals("<None>", System.StringComparison.OrdinalIgnoreCase)) {
            m_Profile += steamProfile;
        } else {
            m_Profile += Helpers.Settings.GetString("Game", "Profile", "Default");
        }
        // Read from the default ini before the settings may switch to the profile file, then
        // written into whichever file ends up active.
        profileStartUp = Helpers.Settings.GetBool("Game", "ProfileStartUp", false);
        // An empty name (path ending in "/") falls back to "Default".
        if (DataFile.GetFileName(m_Profile).Length == 0) {
            m_Profile += "Default";
        }
        // Any profile other than "Default" (any case) uses its own ini; when that file is missing
        // the default ini's contents stay loaded but FilePath points at the profile file, so later
        // saves and reloads use the profile path.
        if (!string.Equals(DataFile.GetFileName(m_Profile), "Default", System.StringComparison.InvariantCultureIgnoreCase)) {
            iniPath = m_Profile + ".ini";
            if (DataFile.FileExists(iniPath, true)) {
                Helpers.Settings = new IniFile(iniPath, true);
                UnityEngine.Debug.LogFormat("\tLoading {0}\n", new object[1] {
                    m_Profile
                });
            } else {
                UnityEngine.Debug.LogFormat("\tWarning: {0} doesn't exist\n", new object[1] {
                    iniPath
                });
                Helpers.Settings.FilePath = iniPath;
            }
        }
        // Done after the profile file is chosen so missing default keys are added to the file that
        // will be saved.
        MergeDefaultIniValues();
        Helpers.Settings.SetString("Game", "Profile", DataFile.GetFileName(m_Profile));
        Helpers.Settings.SetBool("Game", "ProfileStartUp", profileStartUp);
        // DevMode is read through a tracked handle so ReloadTrackEntries can rebind it when
        // settings are reloaded.
        m_pDevMode = CreateTrackEntry("3dEngine", "DevMode", 0f);
        // GetOrCreateIniEntry copies a missing entry's value from this parent, so GameSys.ini acts
        // as a second source of defaults.
        Helpers.Settings.Parent = new IniFile("Specifics/Ini/GameSys.ini", true);
        string language = GetLanguage();
        UnityEngine.Debug.LogFormat("\tLanguage = {0}\n", new object[1] {
            language
        });
        // The text variant is read using m_AlternateTextEntry and m_AlternateTextSection,
        // defaulting to 0 when they are not set.
        int textVariant = Helpers.Settings.GetInt(m_AlternateTextEntry, m_AlternateTextSection, 0, true);
        MenuSystem.ShowTextPopup(language, textVariant, "Text");
        // The menu 3D camera gets a disabled CMenuObject3d, kept in m_VisibilityCameraMenu3D.
        if (m_CameraMenu3D != null) {
            m_VisibilityCameraMenu3D = m_CameraMenu3D.gameObject.AddComponent<CMenuObject3d>();
            m_VisibilityCameraMenu3D.enabled = false;
        }
        // With true, Unity's current quality level is written into the ini rather than the ini's
        // level being applied.
        ApplyQualitySettings(true);
        if (startTimer) {
            Helpers.hld.Stop();
        }
    }
    /// <summary>
    /// Runs once: a non-null m_GameName makes later calls return true at once; LoadConfiguration
    /// must already have opened Helpers.Settings.
    /// </summary>
    public bool InitGame(string gameName) {
        if (m_GameName != null) {
            return true;
        }
        m_pCurrent = this;
        // These objects survive scene changes made through LoadSceneCoroutine.
        UnityEngine.Object.DontDestroyOnLoad(this);
        if (m_Background3D != null) {
            for (int i = 0; i < m_Background3D.Length; i++) {
                UnityEngine.Object.DontDestroyOnLoad(m_Background3D[i]);
            }
        }
        UnityEngine.Object.DontDestroyOnLoad(m_CameraBackground);
        UnityEngine.Object.DontDestroyOnLoad(m_CameraMenu3D);
        if (m_MenuLight != null) {
            UnityEngine.Object.DontDestroyOnLoad(m_MenuLight);
        }
        bool menuReady = true;
        m_GameName = gameName;
        m_NbKeys = 0;
        // RAM is logged in whole GB as (MB + 256) / 1024 with integer division: 8000 MB gives 8256
        // / 1024 = 8, 7600 MB gives 7856 / 1024 = 7.
        UnityEngine.Debug.LogFormat("Device Model : {0}\nOS : {6}\nCPU : {7} @{8} x {9} ; RAM: {10}GB\nGPU : {1} - {2} - {4}MB ({3} / Shader Level {5})", new object[11] {
            UnityEngine.SystemInfo.deviceModel, UnityEngine.SystemInfo.graphicsDeviceName, UnityEngine.SystemInfo.graphicsDeviceType, UnityEngine.SystemInfo.graphicsDeviceVersion, UnityEngine.SystemInfo.graphicsMemorySize, UnityEngine.SystemInfo.graphicsShaderLevel, UnityEngine.SystemInfo.operatingSystem, UnityEngine.SystemInfo.processorType, UnityEngine.SystemInfo.processorFrequency, UnityEngine.SystemInfo.processorCount, (UnityEngine.SystemInfo.systemMemorySize + 256) / 1024 }
        );
        // -1 records that this call started Helpers.hld; InitMenu then stops it and measures from
        // 0, otherwise it measures from the time read here.
        double initStartTime;
        if (!Helpers.hld.cyx()) {
            Helpers.hld.Start(true);
            initStartTime = -1;
        } else {
            initStartTime = Helpers.hld.cyw();
        }
        Helpers.m_pCurrent = this;
        // m_Random's state is saved right after seeding; ShowMenuPage saves it again each time a
        // menu opens while the game is not paused.
        m_Random.Initialize((uint)Helpers.RandomFloat(4.2949673E+09f), 613566701u, 858993401u);
        m_Random.SaveState();
        Helpers.Generator.Initialize((uint)Helpers.ClockSeed(), 613566701u, 858993401u);
        Helpers.SpareSeed = (uint)Helpers.RandomFloat(4.2949673E+09f);
        m_FpsEntry = CreateTrackEntry("Intern", "Fps", 0f);
        Helpers.hra = Helpers.Settings.GetBool("3dEngine", "InBrowser", false);
        PrivacyManager.OnPrivacyChanged(Helpers.Settings.GetBool("Game", "Analytics", false));
        // Must run before the version log below, which reads m_UserEmail and m_Trial filled by it.
        CheckTrialStatus(false);
        // A short name that was never set falls back to the name without version.
        if (m_GameNameShort == null) {
            m_GameNameShort = m_GameNameNoVersion;
        }
        m_DataFolder = DataFile.GetPersistentPath();
        Helpers.Settings.SetString("Intern", "GameNameVersion", m_GameName);
        Helpers.Settings.SetString("Intern", "GameNameNoVersion", m_GameNameNoVersion);
        Helpers.Settings.SetString("Intern", "GameNameShort", m_GameNameShort);
        Helpers.Settings.SetString("Intern", "UserFolder", m_Profile);
        Helpers.Settings.SetString("Intern", "DataFolder", m_DataFolder);
        Helpers.Settings.SetDouble("Display", "Width", UnityEngine.Screen.width);
        Helpers.Settings.SetDouble("Display", "Height", UnityEngine.Screen.height);
        Helpers.Settings.SetBool("Display", "Window", !UnityEngine.Screen.fullScreen);
        // 1stTime defaults to true and OnFirstTimeRun writes false, so the hook runs only while
        // that key is missing or true.
        if (Helpers.Settings.GetBool("3dEngine", "1stTime", true)) {
            OnFirstTimeRun();
        }
        UnityEngine.Debug.LogFormat("===> GameSys Init <=== (core version: {0}; for: {1})\n", new object[2] {
            es_GameSysVersion, gameName
        });
        m_MeshLod = Helpers.Settings.GetInt("3dEngine", "MeshLOD", 0, true);
        // A game counts as modded when mod folders are listed or ordered folders exist; the two
        // folder checks below can also set it.
        m_Modded = DataFile.ModFolderList != null && DataFile.ModFolderList.NodeCount > 0 || DataFile.OrderedFolders != null && DataFile.OrderedFolders.Length > 0;
        if (DataFile.FileExists(m_DataFolder + "Menu", true)) {
            UnityEngine.Debug.Log("'Menu' folder exists");
            m_Modded = true;
        } else {
            UnityEngine.Debug.Log("No Extra Menu\n");
        }
        if (DataFile.FileExists(m_DataFolder + "Models", true)) {
            UnityEngine.Debug.Log("'Models' folder exists\n");
            m_Modded = true;
        } else {
            UnityEngine.Debug.Log("No Extra Models\n");
        }
        InputBuffer.ciw(Helpers.Settings);
        SoundEngine.Initialize(16);
        if (m_pMenuManager == null) {
            m_pMenuManager = new MenuSystem();
        }
        if (m_MaxPlayers == 0) {
            m_MaxPlayers = Helpers.Settings.GetInt("Game", "MaxPlayers", 1, true);
        }
        if (m_MaxDayTrial == 0) {
            m_MaxDayTrial = Helpers.Settings.GetInt("Game", "MaxDayTrial", 10, true);
        }
        Helpers.Settings.SetBool("Intern", "PakAllSigned", !m_Modded);
        if (m_Trial) {
            UnityEngine.Debug.Log("\tTrial version\n");
        } else {
            int atIndex = m_UserEmail.IndexOf('@');
            string shownName = atIndex >= 0 ? m_UserEmail.Substring(0, atIndex) : m_UserEmail;
            UnityEngine.Debug.LogFormat("\tFull version ( {0} )\n", new object[1] {
                shownName
            });
        }
        if (m_SteamAppIdNum != 0) {
            m_SteamAppID = new Steamworks.AppId_t(m_SteamAppIdNum);
        }
        // Each of the seven slots is created with its own device number; slot 0's gkz is then set
        // to 0, while ReloadInputBindings sets the dead zone only from gu.fuh upward.
        for (int device = 0; device < m_pAttachedInput.Length; device++) {
            m_pAttachedInput[device] = new je((gu)device, 14);
        }
        m_pAttachedInput[0].gkz = 0f;
        // Players first take the slot with their own index (player 0 gets slot 0);
        // ReloadInputBindings right after remaps them from the Controller section. m_MaxPlayers
        // above 7 would index past the slots.
        m_pInput = new je[m_MaxPlayers];
        for (int player = 0; player < m_pInput.Length; player++) {
            m_pInput[player] = m_pAttachedInput[player];
        }
        // Mouse filter is clamped to 0..2.
        m_SmoothMouse = UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt("Controller", "MouseFilter", 1, true), 0, 2);
        ReloadInputBindings();
        // Without a game-supplied count there are five music ids, matching the five default folder
        // names.
        if (m_NbMusic == 0) {
            m_NbMusic = 5;
        }
        m_pMusicFile = new string[m_NbMusic][];
        if (m_pMusicMask == null) {
            Assert.Check(m_NbMusic == 5, string.Empty);
            m_pMusicMask = g_pDefaultMusicFolder;
        }
        // Needs m_pMusicFile allocated above; its entries are still null, so InitSound builds
        // every track list.
        InitSound();
        m_SmoothFps.Allocate(10);
        m_Fps = new FrequencyMeter(0.5f);
        // Fixed step follows FrameBySecond: 60 gives fixedDeltaTime 1 / 60 = 0.0167 s,
        // m_TimeByFrame 16.67 ms, m_SecondByFrame 0.0167; the render cap MaxFps is a separate
        // setting clamped to 5..2000.
        m_ProcessFps = UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat("Game", "FrameBySecond", 30f), 10f, 2000f);
        UnityEngine.Time.fixedDeltaTime = 1f / m_ProcessFps;
        UnityEngine.Application.targetFrameRate = UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt("3dEngine", "MaxFps", 144, true), 5, 2000);
        m_TimeByFrame = 1000.0f / m_ProcessFps;
        m_SecondByFrame = 1.0f / m_ProcessFps;
        m_MouseSens = Helpers.Settings.GetFloat("Controller", "MouseSensibility", 1f);
        // Zero or negative sensitivity resets to 1 rather than clamping to the 0.001 minimum.
        if (m_MouseSens <= 0.0f) {
            m_MouseSens = 1.0f;
        } else {
            m_MouseSens = UnityEngine.Mathf.Clamp(m_MouseSens, 0.001f, 30f);
        }
        m_TimeScale = UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat("Game", "TimeScale", 1f), 0.001f, 1000f);
        // Stays false until InitMenu opens the main menu.
        m_Active = false;
        // With an empty name-without-version the menus start now; otherwise m_Menu is set to the
        // raw value -1 or -2, and menuReady is true here.
        if (m_GameNameNoVersion.Length == 0) {
            InitMenu(initStartTime, true);
            m_Menu = hb.hhc;
        } else {
            m_Menu = (hb)(menuReady ? - 1 : - 2);
        }
        Helpers.Settings.SetString("Intern", "OsTag", Helpers.PlatformTag());
        Helpers.Settings.SetDouble("Intern", "OsNum", Helpers.PlatformNumber());
        ResetGameClock();
        if (m_Background3D.Length > 0) {
            m_Quad = m_Background3D[0].GetComponent<UnityEngine.MeshFilter>().mesh;
        }
        // Disposed and cleared in OnApplicationQuit.
        m_KeyboardHook = new hs(hs.a.guw);
        return true;
    }
    /// <summary>
    /// Reverse lookup: returns the first action in the section whose bound key equals value (any
    /// case), or null. "Keys0" uses InputBuffer.gog names with defaults from InputBuffer.goh at
    /// index i * 2; other sections use the name/default pairs of m_pKeyIniString.
    /// </summary>
    public static string FindKeyName(string section, string value) {
        if (section == "Keys0") {
            for (int i = 0; i < InputBuffer.gog.Length; i++) {
                string keyValue = Helpers.Settings.GetString(section, InputBuffer.gog[i], InputBuffer.goh[(i * 2)]);
                if (keyValue.Equals(value, System.StringComparison.OrdinalIgnoreCase)) {
                    return InputBuffer.gog[i];
                }
            }
            return null;
        }
        for (int k = 0; k < m_pKeyIniString.Length; k += 2) {
            string iniValue = Helpers.Settings.GetString(section, m_pKeyIniString[k], m_pKeyIniString[(k + 1)]);
            if (iniValue.Equals(value, System.StringComparison.OrdinalIgnoreCase)) {
                return m_pKeyIniString[k];
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first action whose "&lt;name&gt;Type" equals type and "&lt;name&gt;Num" equals
    /// num, and, when value is not null, whose "&lt;name&gt;Value" matches too; null when none
    /// match. A missing Num defaults to -num, so it matches only when num is 0; a missing Type
    /// matches only an empty type.
    /// </summary>
    public static string FindJoyButtonName(string section, string type, int num, string value) {
        for (int i = 0; i < m_pJoyIniString.Length; i += 3) {
            string key = m_pJoyIniString[i];
            key += "Type";
            string iniValue = Helpers.Settings.GetString(section, key, string.Empty);
            if (iniValue.Equals(type, System.StringComparison.OrdinalIgnoreCase)) {
                key = m_pJoyIniString[i];
                key += "Num";
                int iniNum = Helpers.Settings.GetInt(section, key, -num, true);
                if (iniNum == num) {
                    if (value == null) {
                        return m_pJoyIniString[i];
                    }
                    key = m_pJoyIniString[i];
                    key += "Value";
                    iniValue = Helpers.Settings.GetString(section, key, string.Empty);
                    if (iniValue.Equals(value, System.StringComparison.OrdinalIgnoreCase)) {
                        return m_pJoyIniString[i];
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Fills every button of one input slot from the settings. The mouse gets fixed axes; keyboard
    /// slots read the Keys section for their number; the remaining slots are joysticks numbered
    /// from device - 3.
    /// </summary>
    private void BindDevice(je input, gu device) {
        switch (device) {
        case gu.fue:
            // Buttons 0..3 are Mouse Y negative and positive, then Mouse X negative and positive;
            // buttons from 4 on use KeyCode 323 + (button - 4), so button 5 gets 324.
            input.cig(0, new ho("Mouse Y", ho.a.gkm));
            input.cig(1, new ho("Mouse Y", ho.a.gkn));
            input.cig(2, new ho("Mouse X", ho.a.gkm));
            input.cig(3, new ho("Mouse X", ho.a.gkn));
            for (int button = 4; button < m_NbInputButtons; button++) {
                input.cig(button, new ho((UnityEngine.KeyCode)(323 + button - 4)));
            }
            break;
        case gu.fuf:
        case gu.fug:
            // The digit is the device number: (char)(49 + d - 1) is '0' + d, so device value 1
            // reads section "Keys1".
            string keySection = string.Concat("Keys", (char)(49 + (int)device - 1));
            for (int button = 0; button < m_NbInputButtons; button++) {
                UnityEngine.KeyCode keyCode;
                string keyName = Helpers.Settings.GetString(keySection, m_pKeyIniString[(button * 2)], m_pKeyIniString[(button * 2 + 1)]);
                // An unknown key name logs a warning and falls back to the table's default name;
                // if that fails too, keyCode keeps the default value TryGetValue gives it, 0.
                if (!InputBuffer.gos.TryGetValue(keyName, out keyCode)) {
                    UnityEngine.Debug.LogWarningFormat("Warning: '{0}' isn't a key name (for [{1}]->{2})", new object[3] {
                        keyName, keySection, m_pKeyIniString[(button * 2)]
                    });
                    InputBuffer.gos.TryGetValue(m_pKeyIniString[(button * 2 + 1)], out keyCode);
                }
                input.cig(button, new ho(keyCode));
            }
            break;
        case gu.fuh:
        default:
            // Joystick index 0 reads section "Joy1" and its buttons start at KeyCode 350; each
            // later joystick starts 20 codes higher, so index 1 button 2 is 372.
            int joyIndex = (int)device - 3;
            string joySection = string.Concat("Joy", (char)(49 + joyIndex));
            UnityEngine.KeyCode firstButton = (UnityEngine.KeyCode)(350 + joyIndex * 20);
            // Slots marked this way are the only ones ProcessFrameInput updates each frame.
            input.cdd = true;
            for (int button = 0; button < m_NbInputButtons; button++) {
                string buttonName = m_pJoyIniString[(button * 3)];
                // A missing Num entry falls back to the table's third string parsed as an int;
                // int.Parse throws if that string is not a number.
                int num = Helpers.Settings.GetInt(joySection, buttonName + "Num", int.Parse(m_pJoyIniString[(button * 3 + 2)]), true);
                string type = Helpers.Settings.GetString(joySection, buttonName + "Type", m_pJoyIniString[(button * 3 + 1)]);
                if (type == "Button") {
                    input.cig(button, new ho((UnityEngine.KeyCode)((int)firstButton + num)));
                } else {
                    ho.a axisMode;
                    if (type == "AnalogAxeNeg") {
                        axisMode = ho.a.gkm;
                    } else if (type == "AnalogAxePos") {
                        axisMode = ho.a.gkn;
                    } else {
                        UnityEngine.Debug.LogWarningFormat("Warning: '{0}' for '{1}/{2}' is not a Type of device", new object[3] {
                            type, joySection, buttonName
                        });
                        // An unrecognised type logs a warning; the axis binding below is made only
                        // when the mode is not the enum's zero value.
                        axisMode = ho.a.gkj;
                    }
                    if (axisMode != 0) {
                        string axisName = InputBuffer.cjo(joyIndex, num);
                        input.cig(button, new ho(axisName, axisMode));
                    }
                }
            }
            break;
        }
    }
    /// <summary>
    /// Rebinds all seven slots, then reassigns players, dead zone and joystick names; call it after
    /// changing any Keys, Joy or Controller setting.
    /// </summary>
    public virtual void ReloadInputBindings() {
        for (gu device = gu.fue; (int)device < InputDeviceCount; device = (gu)((int)device + 1)) {
            BindDevice(m_pAttachedInput[(int)device], device);
        }
        for (int player = 0; player < m_MaxPlayers; player++) {
            string playerKey = string.Concat("Player", (char)(49 + player));
            // Player n reads Controller/Player(n+1), defaulting to n + 1 and clamped to 0..6:
            // player 0 reads "Player1" and gets slot 1 unless set otherwise.
            int deviceIndex = UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt("Controller", playerKey, player + 1, true), 0, 6);
            m_pInput[player] = m_pAttachedInput[deviceIndex];
        }
        // Dead zone is clamped to 0..0.95 and applied only to the joystick slots, from gu.fuh to
        // the last slot.
        float deadZone = UnityEngine.Mathf.Clamp(Helpers.Settings.GetFloat("Controller", "JoyDeadZone", 0.25f), 0f, 0.95f);
        for (gu joy = gu.fuh; (int)joy < InputDeviceCount; joy = (gu)((int)joy + 1)) {
            m_pAttachedInput[(int)joy].gkz = deadZone;
        }
        string[] joystickNames = UnityEngine.Input.GetJoystickNames();
        // Four names are always written: an index past the connected pads repeats the first name,
        // and no pads at all gives "-1"; with one pad named "Pad", JoyName1..4 are all "Pad".
        for (int n = 0; n < 4; n++) {
            string joyName = joystickNames != null && joystickNames.Length > 0 ? joystickNames[n < joystickNames.Length ? n : 0] : "-1";
            Helpers.Settings.SetString("Intern", "JoyName" + (char)(49 + n), joyName);
        }
        InputBuffer.cix(Helpers.Settings);
    }
    /// <summary>
    /// Points each tracked handle at the entry of the current Helpers.Settings; an entry missing
    /// there is created with 0, not with the default given when the handle was made.
    /// </summary>
    public static void ReloadTrackEntries() {
        CGameSys.SettingHandle entry = m_pTrackEntryStack.First as CGameSys.SettingHandle;
        while (entry != null) {
            entry.Setting = GetOrCreateIniEntry(entry.ItemSection, entry.ItemEntry, 0.0);
            entry = entry.Next as CGameSys.SettingHandle;
        }
    }
    /// <summary>
    /// Reads the sound switch, builds the music lists once, loads volumes, and starts or stops
    /// music only when MusicOn changed since the last call.
    /// </summary>
    public static void InitSound() {
        UnityEngine.Debug.Log("\n=====> Sound init <=====\n");
        m_SoundFx = false;
        m_NbSound = 0;
        m_SoundFx = Helpers.Settings.GetBool("Sound", "SoundOn", true);
        if (m_pMusicFile[0] == null) {
            int music;
            IniFile musicIni = new IniFile("Specifics/Ini/Music.ini", true);
            for (music = 0; music < m_NbMusic; music++) {
                BuildMusicFileList(music, musicIni);
            }
        }
        m_pCurrent.LoadVolumes();
        bool wasMusicOn = m_MusicOn;
        m_MusicOn = Helpers.Settings.GetBool("Sound", "MusicOn", true);
        if (m_MusicOn ^ wasMusicOn) {
            if (m_MusicOn) {
                // Music switched on restarts the last requested music, if any.
                if (m_CurrentMusic != MusicId.bas) {
                    PlayMusic(m_CurrentMusic, m_MusicLoop);
                }
            } else {
                StopMusic();
            }
        }
    }
    public virtual void LoadVolumes() {
        m_FxVolume = UnityEngine.Mathf.Clamp01(Helpers.Settings.GetFloat("Sound", "FxVolume", 1f));
        m_MenuVolume = UnityEngine.Mathf.Clamp01(Helpers.Settings.GetFloat("Sound", "MenuVolume", 1f));
    }
    /// <summary>
    /// With music off this stops music instead of changing volume; otherwise MusicVolume (default
    /// 0.8) is stored and the mixed volume is pushed to the music channel's source.
    /// </summary>
    public static void UpdateMusicVolume() {
        if (!m_MusicOn) {
            SoundEngine.StopMusic();
            return;
        }
        SoundEngine.MusicVolume = Helpers.Settings.GetFloat("Sound", "MusicVolume", 0.8f);
        SoundEngine.Channel channel = SoundEngine.MusicChannel();
        channel.Source.volume = SoundEngine.GetMixVolume();
    }
    /// <summary>
    /// The ini's Window flag is inverted into Unity's fullscreen flag; defaults are 1280x720 at 60
    /// Hz and a window.
    /// </summary>
    public virtual bool ApplyResolution() {
        UnityEngine.Screen.SetResolution(Helpers.Settings.GetInt("Display", "Width", 1280, true), Helpers.Settings.GetInt("Display", "Height", 720, true), !Helpers.Settings.GetBool("Display", "Window", true), Helpers.Settings.GetInt("Display", "RefreshRate", 60, true));
        return true;
    }
    /// <summary>
    /// With storeCurrent the Unity level is written to the ini; otherwise the ini level (default 5)
    /// is applied while shadowDistance is kept, since SetQualityLevel replaces it. Anisotropic
    /// minimum is 1 + level / 2 with integer division: level 5 gives 3, maximum 16.
    /// </summary>
    public virtual bool ApplyQualitySettings(bool storeCurrent = false) {
        if (storeCurrent) {
            Helpers.Settings.SetDouble("3dEngine", "Quality", UnityEngine.QualitySettings.GetQualityLevel());
        } else {
            float shadowDistance = UnityEngine.QualitySettings.shadowDistance;
            UnityEngine.QualitySettings.SetQualityLevel(Helpers.Settings.GetInt("3dEngine", "Quality", 5, true));
            UnityEngine.QualitySettings.shadowDistance = shadowDistance;
        }
        UnityEngine.Texture.SetGlobalAnisotropicFilteringLimits(1 + UnityEngine.QualitySettings.GetQualityLevel() / 2, 16);
        UnityEngine.QualitySettings.vSyncCount = Helpers.Settings.GetBool("Display", "VSync", true) ? 1 : 0;
        return true;
    }
    public virtual void OnGameReady() {}
    /// <summary>
    /// Returns false without doing anything when the scene is already active; otherwise the object
    /// map is emptied before the coroutine starts.
    /// </summary>
    public virtual bool LoadSceneAsync(string sceneName) {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != sceneName) {
            if (m_StringToSceneGameObject == null) {
                m_StringToSceneGameObject = new System.Collections.Generic.Dictionary<string, C3dMenuObject>();
            } else {
                m_StringToSceneGameObject.Clear();
            }
            StartCoroutine(LoadSceneCoroutine(sceneName));
            return true;
        }
        return false;
    }
    public virtual void OnSceneLoadStart(string sceneName) {}
    /// <summary>
    /// The returned SceneLoader waits one frame, then loads the scene with SceneManager.LoadScene
    /// on its second step.
    /// </summary>
    [System.Diagnostics.DebuggerHiddenAttribute]
    public System.Collections.IEnumerator LoadSceneCoroutine(string sceneName) {
        CGameSys.SceneLoader loader = new CGameSys.SceneLoader();
        loader.Name = sceneName;
        return loader;
    }
    /// <summary>
    /// Skipped while menus run unless forced; InputBuffer.cjc runs before the slots update, and
    /// only slots with cdd set are updated.
    /// </summary>
    public static void ProcessFrameInput(bool force = false) {
        if (MenuSystem.IsRunning && !force) {
            return;
        }
        InputBuffer.cjc();
        for (gu device = gu.fue; (int)device < InputDeviceCount; device = (gu)((int)device + 1)) {
            je input = m_pAttachedInput[(int)device];
            if (input.cdd) {
                input.cik();
            }
        }
        // Music that should be playing but has stopped is handed to ReplayMusicIfNeeded, which
        // restarts only music not set to loop.
        if (m_MusicOn && m_CurrentMusic != MusicId.bas && !SoundEngine.IsMusicPlaying()) {
            ReplayMusicIfNeeded(m_CurrentMusic);
        }
    }
    public static IniFile OpenIniFile(string fileName = "MyGame.ini") {
        return new IniFile(fileName, true);
    }
    /// <summary>
    /// Upgrades settings from an older menu version: returns false when Menu/versionKey is already
    /// at or above version, else applies the rules, stores version, and returns whether any value
    /// changed.
    /// </summary>
    public static bool ApplyMenuRules(IniFile source, CGameSys.ConfigRule[] rules, uint version, string versionKey) {
        int currentVersion = Helpers.Settings.GetInt("Menu", versionKey, 0, true);
        if (currentVersion >= version) {
            return false;
        }
        bool changed = false;
        string section = null;
        string entry = null;
        for (int i = 0; i < rules.Length; i++) {
            CGameSys.ConfigRule rule = rules[i];
            // A rule with a Section starts a group; following rules with a null Section reuse the
            // same section and entry.
            if (rule.Section != null) {
                section = rule.Section;
                entry = rule.Entry;
            }
            // A rule applies when the stored version is at or below its Level; it is skipped when
            // the next rule continues the same entry and also applies, so only the last applicable
            // rule of a run is used. With version 2 and levels 1, 3, 5 in one group, only the
            // Level 5 rule is applied.
            if (currentVersion <= rule.Level) {
                if (i < rules.Length - 1 && rules[(i + 1)].Level >= 0 && rules[(i + 1)].Section == null && currentVersion <= rules[(i + 1)].Level) {
                    continue;
                }
                string current = Helpers.Settings.GetString(section, entry, null);
                // Only a missing value, or one still equal to the rule's value (any case), is
                // replaced, by the source ini's value or else the rule's value; any other value is
                // left as it is.
                if (current == null || current.Equals(rule.Value, System.StringComparison.OrdinalIgnoreCase)) {
                    string newValue = source.GetString(section, entry, null);
                    Helpers.Settings.SetString(section, entry, newValue != null ? newValue : rule.Value);
                    changed = true;
                }
            }
        }
        // Stored even when nothing changed, so the rules run once per version.
        Helpers.Settings.SetULong("Menu", versionKey, version);
        return changed;
    }
    /// <summary>
    /// Hook for extra defaults; returning true makes MergeDefaultIniValues save and reload the
    /// settings.
    /// </summary>
    public virtual bool MergeExtraDefaults(IniFile defaults) {
        return false;
    }
    /// <summary>
    /// An empty settings file is filled with Default.ini's text and reloaded; otherwise each key
    /// missing from the settings is added from Default.ini, and the file is saved and reloaded only
    /// if something counted as changed.
    /// </summary>
    public static void MergeDefaultIniValues() {
        if (Helpers.Settings.Sections.NodeCount == 0) {
            DataFile file = DataFile.OpenTextForWrite(DataFile.ResolvePath(Helpers.Settings.FilePath, true), true);
            file.WriteString(DataFile.ReadAllText("Specifics/Ini/Default.ini", false));
            DataFile.Close(ref file);
            Helpers.Settings.Load(Helpers.Settings.FilePath, true, false);
        } else {
            IniFile defaults = new IniFile("Specifics/Ini/Default.ini", true);
            bool changed = false;
            // Sections are walked from the last to the first through Previous; entries inside each
            // go from the first through Next.
            IniFile.IniSection section = defaults.GetLastSection();
            while (section != null) {
                IniFile.IniSection target = Helpers.Settings.GetSection(section.Name, false, true);
                IniFile.IniEntry entry = section.FirstEntry;
                while (entry != null) {
                    IniFile.IniEntry existing = target != null ? target.GetEntry(entry.Key) : null;
                    if (existing == null) {
                        // Entries with no text value are copied as numbers.
                        if (entry.Value != null) {
                            Helpers.Settings.SetString(section.Name, entry.Key, entry.Value);
                        } else {
                            Helpers.Settings.SetDouble(section.Name, entry.Key, entry.NumberValue);
                        }
                        // A key added to a section marked deleted is written but does not count as
                        // a change.
                        if (target == null || !target.IsDeleted) {
                            changed = true;
                        }
                    }
                    entry = entry.Next as IniFile.IniEntry;
                }
                section = section.Previous as IniFile.IniSection;
            }
            changed |= m_pCurrent.MergeExtraDefaults(defaults);
            if (changed) {
                Helpers.Settings.Save(null);
                Helpers.Settings.Load(Helpers.Settings.FilePath, true, false);
            }
        }
    }
    /// <summary>
    /// Builds one music id's track list in two passes over its Music.ini section: pass 0 counts,
    /// pass 1 fills. Entries are comma lists; a leading "+" is not counted and prefixes the rest
    /// with the section name and "/". Section "Win" with entry "+, a.ogg, b.ogg" gives count 2 and
    /// "Win/a.ogg", "Win/b.ogg". A missing section gives an empty array; the return is the track
    /// count.
    /// </summary>
    public static int BuildMusicFileList(int music, IniFile musicIni) {
        IniFile.IniSection section = musicIni.GetSection(m_pMusicMask[music], false, false);
        m_pMusicFile[music] = null;
        for (int pass = 0; pass < 2; pass++) {
            int count = 0;
            if (section != null) {
                IniFile.IniEntry entry = section.FirstEntry;
                while (entry != null) {
                    if (entry.Value != null && entry.Value.Length > 0) {
                        string[] files = Helpers.SplitTrimmed(entry.Value, ',');
                        if (pass == 1) {
                            string prefix = string.Empty;
                            int k = 0;
                            if (files.Length > 0 && files[0] == "+") {
                                k = 1;
                                prefix = m_pMusicMask[music] + '/';
                            }
                            for (; k < files.Length; k++) {
                                m_pMusicFile[music][count++] = prefix + files[k];
                            }
                        } else {
                            count += files.Length;
                            if (files.Length > 0 && files[0] == "+") {
                                count--;
                            }
                        }
                    }
                    entry = entry.Next as IniFile.IniEntry;
                }
            }
            if (pass == 0) {
                m_pMusicFile[music] = new string[count];
            }
        }
        if (m_pMusicFile[music] == null) {
            m_pMusicFile[music] = new string[0];
        }
        return m_pMusicFile[music].Length;
    }
    /// <summary>
    /// False during demo playback; otherwise true when any of the first m_NbPlayer players uses
    /// slot 0.
    /// </summary>
    public virtual bool IsFirstPlayerActive(int player = 0) {
        if (m_DemoMode == DemoMode.Playback) {
            return false;
        }
        for (int i = 0; i < m_NbPlayer; i++) {
            if (m_pInput[i] == m_pAttachedInput[0]) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Opens a named menu, first running InitMenu(0, false) when the state is hb.fvl. If found, the
    /// menu state becomes hb.hhc, m_Random's state is saved unless paused, MenuSystem.LastInputTime
    /// is set 0.5 ahead of the game time, and input is processed and reset. Returns false, changing
    /// nothing else, when the menu is missing.
    /// </summary>
    public static bool ShowMenuPage(string menuName = "InGame") {
        if (m_Menu == hb.fvl) {
            InitMenu(0, false);
        }
        Menu page = MenuSystem.FindMenu(menuName);
        if (page != null) {
            m_Menu = hb.hhc;
            if (!m_Pause) {
                m_Random.SaveState();
            }
            page.gep |= Menu.MenuFlags.hyz;
            MenuSystem.OpenMenu(page, MenuSystem.MenuOpenFlags.hfg);
            MenuSystem.LastInputTime = Helpers.GameTime + 0.5;
            ProcessFrameInput();
            UnityEngine.Input.ResetInputAxes();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Sets MenuSystem.LastInputTime to the current game time.
    /// </summary>
    public static void ResetGameClock() {
        MenuSystem.LastInputTime = Helpers.GameTime;
    }
    /// <summary>
    /// Clears 3dEngine/1stTime; an override that skips the base call makes this run on every
    /// launch.
    /// </summary>
    public virtual void OnFirstTimeRun() {
        m_1stTimeRun = true;
        Helpers.Settings.SetBool("3dEngine", "1stTime", false);
    }
    public virtual void OnCustomInit() {}
    /// <summary>
    /// Default hooks accept and return true; games override them.
    /// </summary>
    public virtual bool IsReadyToStart(string mode = null, bool check = true) {
        return true;
    }
    public virtual bool Stop(string mode = null) {
        return true;
    }
    /// <summary>The ended game is left: back to the title menu.</summary>
    public void CloseGame() {
        MenuSystem.CloseAllMenus();
        MenuSystem.OpenMenu(MenuSystem.FindMenu(MenuSystem.MainMenuName));
    }
    public virtual bool CanQuit() {
        return true;
    }
    /// <summary>
    /// Builds a file path inside the profile, creating folders on the way: profile
    /// ".../Profiles/Default", file "save.dat", subfolder "Replays" gives
    /// ".../Profiles/Default/Replays/save.dat". An empty or null subfolder puts the file in the
    /// profile folder.
    /// </summary>
    public static string BuildProfilePath(string fileName, string subFolder = null) {
        string path = m_Profile;
        DataFile.CreateFolder(path);
        path += "/";
        if (subFolder != null && subFolder.Length > 0) {
            path += subFolder;
            DataFile.CreateFolder(path);
            path += "/";
        }
        path += fileName;
        return path;
    }
    /// <summary>
    /// Edit slots are committed before the manager is unloaded; the field is cleared so InitGame
    /// would create a new manager.
    /// </summary>
    public void ReleaseMenuManager() {
        MenuSystem.CommitEditSlots();
        if (m_pMenuManager != null) {
            m_pMenuManager.Unload();
        }
        m_pMenuManager = null;
    }
    public virtual void OnQuitCleanup() {}
    /// <summary>
    /// Menu/Language wins when set; otherwise the system language is looked up in s_Languages
    /// (German gives "Deutsch"), and any language not listed gives "English".
    /// </summary>
    public static string GetLanguage() {
        string language = Helpers.Settings.GetString("Menu", "Language", null);
        if (language != null) {
            return language;
        }
        UnityEngine.Debug.Log("Application.systemLanguage = " + UnityEngine.Application.systemLanguage + "\n");
        foreach (CGameSys.LanguageEntry entry in s_Languages) {
            if (entry.Language == UnityEngine.Application.systemLanguage) {
                return entry.LocalName;
            }
        }
        return "English";
    }
    /// <summary>
    /// m_GameBuild 3 and m_GameSubBuild 10203 give "3-1.2.3": 10203 / 10000 = 1, 10203 / 100 % 100
    /// = 2, 10203 % 100 = 3.
    /// </summary>
    public static string GetVersionString() {
        return string.Format("{0:D}-{1:D}.{2:D}.{3:D}", new object[4] {
            m_GameBuild, m_GameSubBuild / 10000, m_GameSubBuild / 100 % 100, m_GameSubBuild % 100
        });
    }
    /// <summary>
    /// Writes version and mod info under Intern, sets the big font and loads the menus; then either
    /// opens the main menu with profile and trial pages or only enters the main menu. If the
    /// manager fails to load, only the timing log runs.
    /// </summary>
    public static void InitMenu(double startTime = 0, bool openMainMenu = true) {
        m_Menu = hb.fvl;
        Helpers.Settings.SetString("Intern", "GameVersion", m_GameVersion);
        Helpers.Settings.SetString("Intern", "GameUnityName", m_GameUnityName);
        string build = GetVersionString();
        Helpers.Settings.SetString("Intern", "GameBuild", build);
        Helpers.Settings.SetBool("Intern", "Trial", m_Trial);
        Helpers.Settings.SetString("Intern", "Mod", DataFile.ConfigFile.GetString("Mod", "Name", "-1"));
        UnityEngine.Debug.Log("\n=====> Menu init <=====\n");
        m_pBigFont = new BigText("HugeChars") {
            icx = TextStyle.TextWrap.ich
        };
        CustomGui.SetFont(m_pBigFont);
        // The state stays hb.fvl while menus load; ShowMenuPage checks for that state to trigger
        // this method.
        if (m_pMenuManager.Initialize(m_pCurrent.m_MenuPath, "None")) {
            if (openMainMenu) {
                m_DemoMode = DemoMode.bci;
                m_Menu = hb.hhc;
                MenuSystem.ProcessMenus();
                m_Active = true;
                bool showProfile = Helpers.Settings.GetBool("Game", "ProfileStartUp", false);
                // On a first run with profile inis already present, the profile page opens anyway
                // and Menu/Adv is set to 1.
                if (!showProfile && m_1stTimeRun && DataFile.SearchFiles(m_DataFolder + "Profiles", "*.ini", true, false, null).Length > 0) {
                    showProfile = true;
                    Helpers.Settings.SetDouble("Menu", "Adv", 1);
                }
                if (showProfile) {
                    Menu profileMenu = MenuSystem.FindMenu("Profile");
                    // Without a "Profile" menu, the "Settings" menu opens instead with SettingsTab
                    // set to 5.
                    if (profileMenu == null) {
                        profileMenu = MenuSystem.FindMenu("Settings");
                        Helpers.Settings.SetULong("Menu", "SettingsTab", 5);
                    }
                    if (profileMenu != null) {
                        MenuSystem.OpenMenu(profileMenu, MenuSystem.MenuOpenFlags.hfg);
                    } else {
                        UnityEngine.Debug.LogWarning("Warning: menu 'Profile' not found\n");
                    }
                }
                if (m_Trial && m_MaxDayTrial != -1) {
                    Menu trialMenu = MenuSystem.FindMenu(m_DayLeft >= 0 ? "NagDayLeft" : "TrialOver");
                    if (trialMenu != null) {
                        MenuSystem.OpenMenu(trialMenu, MenuSystem.MenuOpenFlags.hfg);
                    }
                }
            } else {
                Menu mainMenu = MenuSystem.FindMenu(MenuSystem.MainMenuName);
                m_Menu = hb.hha;
                if (mainMenu != null) {
                    mainMenu.OnEnter(false);
                }
            }
        }
        // A negative start time means InitGame started Helpers.hld, so it is stopped here and
        // timing counts from 0.
        if (startTime < 0) {
            Helpers.hld.Stop();
            startTime = 0;
        }
        UnityEngine.Debug.Log("CGameInit = " + (Helpers.hld.cyw() - startTime).ToString("f1") + "ms\n");
    }
    /// <summary>
    /// Keeps the capture in m_CrashScreenshot as JPG bytes instead of writing a file.
    /// </summary>
    public virtual void TakeCrashScreenshot() {
        CaptureScreenshot(null, true);
    }
    public virtual string GetExtraCrashInfo() {
        return string.Empty;
    }
    /// <summary>
    /// From another thread the request is only stored in fields; on the main thread a coroutine
    /// does the capture.
    /// </summary>
    public void CaptureScreenshot(string fileName = null, bool forCrashLog = false) {
        if (m_OnAnotherThread) {
            m_DoScreenShot = true;
            m_ScreenShotFileName = fileName;
            m_ScreenShotForCrashLog = forCrashLog;
        } else {
            StartCoroutine(ScreenshotCoroutine(fileName, forCrashLog));
        }
    }
    /// <summary>
    /// The returned ScreenshotCapture waits for end of frame, reads the screen into a texture, then
    /// on its next step writes JPG bytes to fileName or to m_CrashScreenshot.
    /// </summary>
    [System.Diagnostics.DebuggerHiddenAttribute]
    public System.Collections.IEnumerator ScreenshotCoroutine(string fileName = null, bool forCrashLog = false) {
        CGameSys.ScreenshotCapture capture = new CGameSys.ScreenshotCapture();
        capture.crashLog = forCrashLog;
        capture.fileName = fileName;
        return capture;
    }
    /// <summary>
    /// A non-zero scale is saved before changing it; pausing sets 0, and unpausing restores the
    /// saved scale, or 1 when none was saved and the scale is 0. From 0.5: pause saves 0.5 and sets
    /// 0; unpause finds 0, keeps 0.5 saved and restores it.
    /// </summary>
    public virtual void SetPause(bool pause, int player = 1) {
        m_Pause = pause;
        if (m_TimeScale != 0f) {
            MenuSystem.SavedTimeScale = m_TimeScale;
        }
        if (pause) {
            m_TimeScale = 0f;
        } else if (MenuSystem.SavedTimeScale != 0f) {
            m_TimeScale = MenuSystem.SavedTimeScale;
        } else if (m_TimeScale == 0f) {
            m_TimeScale = 1f;
        }
    }
    /// <summary>
    /// Runs only while active; the Fps entry is updated only when the meter reports a new value,
    /// and input, Helpers.Tick and menus follow in that order.
    /// </summary>
    public virtual void Update() {
        if (!m_Active) {
            return;
        }
        if (m_Fps.Update(UnityEngine.Time.unscaledDeltaTime)) {
            m_FpsEntry.SetString(m_Fps.GetFrequency().ToString("f1"));
        }
        ProcessFrameInput();
        Helpers.Tick(m_Active);
        if (m_Menu == hb.hhc && !MenuSystem.ProcessMenus()) {
            m_Menu = hb.hha;
        }
    }
    public virtual void OnPreRender() {
        CustomGui.OnPreRender();
    }
    /// <summary>
    /// Menus are drawn only in state hb.hhc; a false return from RenderMenus drops the state to
    /// hb.hha.
    /// </summary>
    public void OnGUI() {
        if (m_Menu == hb.hhc && !m_pMenuManager.RenderMenus()) {
            m_Menu = hb.hha;
        }
    }
    /// <summary>
    /// Ignored while the component is disabled. Gaining focus restores any saved time scale and
    /// restarts play-time counting; losing it during active play saves the scale and stats, and
    /// always sets the time scale to 0. m_Active follows focus, so Update stops while unfocused.
    /// </summary>
    public virtual void OnApplicationFocus(bool focused) {
        if (!enabled) {
            return;
        }
        if (focused) {
            MenuSystem.PendingFocus = true;
            if (m_HasFocusTimeScale) {
                UnityEngine.Time.timeScale = m_FocusTimeScale;
            }
            s_PlayTimeStart = UnityEngine.Time.unscaledTime;
            PrivacyManager.OnApplicationFocus();
        } else {
            if (m_Active) {
                m_FocusTimeScale = UnityEngine.Time.timeScale;
                m_HasFocusTimeScale = true;
                SaveSessionStats();
            }
            UnityEngine.Time.timeScale = 0f;
        }
        m_Active = focused;
        if (focused) {
            MenuSystem.SetCursorMode(MenuSystem.hja, true);
        } else {
            // Here focused is false, so the cursor is shown.
            UnityEngine.Cursor.visible = !focused;
        }
    }
    /// <summary>
    /// Ordered shutdown: the keyboard hook is disposed, difficulty and session stats are sent and
    /// stored, each workshop item saves its ini, menus close, input bindings are written into the
    /// settings before they are saved, and ProfileStartUp is copied to the default ini when a
    /// profile ini is active.
    /// </summary>
    public void OnApplicationQuit() {
        if (!enabled) {
            return;
        }
        if (m_KeyboardHook != null) {
            m_KeyboardHook.Dispose();
            m_KeyboardHook = null;
        }
        UnityEngine.Application.runInBackground = true;
        if (m_DifficultyLevel >= 0) {
            SteamAchievements.SetIntStat(j.EAchievementStat.gbr, m_DifficultyLevel, true);
        }
        if (m_Difficulty3dLevel >= 0) {
            SteamAchievements.SetIntStat(j.EAchievementStat.gbs, m_Difficulty3dLevel, true);
        }
        SaveSessionStats();
        SteamAchievements.StoreStats();
        WorkshopItem2 item = DataFile.ModFolderList.First as WorkshopItem2;
        while (item != null) {
            item.SaveIni();
            item = item.Next as WorkshopItem2;
        }
        m_Quitted = true;
        MenuSystem.CloseAllMenus();
        UnityEngine.Debug.Log("\n=====> Exit GameSys <=====\n");
        // Read before the save, since a trial run writes false into it further down.
        bool showPage = Helpers.Settings.GetBool("Intern", "ShowPageOnExit", true);
        InputBuffer.ciy(Helpers.Settings);
        Helpers.Settings.Save(null);
        // Compared by file name only, ignoring case; the default ini is opened, updated and saved
        // on its own.
        if (m_pIniDft != null && !m_pIniDft.Equals(DataFile.GetFileName(Helpers.Settings.FilePath), System.StringComparison.OrdinalIgnoreCase)) {
            IniFile defaultIni = OpenIniFile(m_pIniDft);
            defaultIni.SetDouble("Game", "ProfileStartUp", Helpers.Settings.GetInt("Game", "ProfileStartUp", 0, true));
            defaultIni.Save(null);
        }
        if (m_Trial && showPage) {
            Helpers.Settings.SetBool("Intern", "ShowPageOnExit", false);
            string page = "Doc/" + MenuSystem.GetLocalized("Doc_Order", true, false) + ".html";
            Helpers.OpenAddress(page, true);
        }
        OnQuitCleanup();
    }
    /// <summary>
    /// Covers a destroy without a quit: sends the difficulty stat and session stats that
    /// OnApplicationQuit would have sent.
    /// </summary>
    private void OnDestroy() {
        if (!m_Quitted) {
            SteamAchievements.SetIntStat(j.EAchievementStat.gbr, m_DifficultyLevel, true);
            SaveSessionStats();
        }
    }
    /// <summary>
    /// Forwards to the live instance's virtual handler; needs m_pCurrent set.
    /// </summary>
    public static void SendMenuEvent(int menuEvent) {
        m_pCurrent.OnMenuEvent(menuEvent);
    }
    public virtual void OnMenuEvent(int menuEvent) {}
    /// <summary>
    /// Packs the local time into one int: minute + 60 * (hour + 24 * (day + 32 * (month + 13 *
    /// year))); later times give larger values, and it fits in an int for years below about 3580.
    /// </summary>
    public void SaveSessionStats() {
        System.DateTime now = System.DateTime.Now;
        int stamp = now.Minute + 60 * (now.Hour + 24 * (now.Day + 32 * (now.Month + 13 * now.Year)));
        SteamAchievements.SetIntStat(j.EAchievementStat.gbq, stamp, true);
        UpdatePlayTime();
    }
    /// <summary>
    /// Adds the whole seconds since s_PlayTimeStart, rounded, then moves the start to now so the
    /// same time is never counted twice.
    /// </summary>
    private void UpdatePlayTime() {
        j.EAchievementStat stat = j.EAchievementStat.gbt;
        SteamAchievements.IncrementIntStat(stat, UnityEngine.Mathf.RoundToInt(UnityEngine.Time.unscaledTime - s_PlayTimeStart), true);
        s_PlayTimeStart = UnityEngine.Time.unscaledTime;
    }
    public void RunCleanup(FontDefaults mode = FontDefaults.hqe) {
        Helpers.Quit();
    }
    /// <summary>
    /// From another thread only the sound and duplicate flag are kept and -1 is returned. Values 4
    /// and up use bank "SoundFxAc" shifted down by 4, lower ones the "Menu" bank with menu volume;
    /// the name is "Sound" + two digits of index + 1, so value 5 plays "SoundFxAc"/"Sound02". Pan
    /// is divided by 256: 128 gives 0.5.
    /// </summary>
    public static int PlaySoundEffect(SoundEffect sound, bool allowDuplicate = true, int priority = 0, int pan = 0, int voice = -1, int flags = 0, float volume = 1f) {
        if (m_OnAnotherThread) {
            m_BufferedSound = sound;
            m_BufferSoundAllowDuplicate = allowDuplicate;
            return -1;
        }
        string bank;
        if ((int)sound >= 4) {
            sound = (SoundEffect)((int)sound - 4);
            bank = "SoundFxAc";
        } else {
            bank = "Menu";
            volume *= m_MenuVolume;
        }
        volume *= m_FxVolume;
        return SoundEngine.PlayEffect(bank, "Sound" + ((int)sound + 1).ToString("D2"), null, volume, true, pan / 256.0f, voice, allowDuplicate);
    }
    /// <summary>
    /// The id and loop flag are stored before any check, so a later switch-on can restart them; an
    /// empty track list stops music, another thread gets true without playback, and otherwise one
    /// track is picked at random.
    /// </summary>
    public static bool PlayMusic(MusicId music, bool loop = true) {
        m_CurrentMusic = music;
        m_MusicLoop = loop;
        if (!m_MusicOn) {
            return false;
        }
        if (m_pMusicFile[(int)music].Length == 0) {
            StopMusic();
            return false;
        }
        if (m_OnAnotherThread) {
            return true;
        }
        int track = Helpers.RandomInt(m_pMusicFile[(int)music].Length);
        SoundEngine.PlayMusic(m_pMusicFile[(int)music][track], SoundEngine.MixMode.hnu, loop, false, false);
        return true;
    }
    public static void StopMusic() {
        SoundEngine.StopMusic();
    }
    /// <summary>
    /// Only non-looping music is started again, with a new random track.
    /// </summary>
    public static void ReplayMusicIfNeeded(MusicId music) {
        if (!m_MusicLoop) {
            PlayMusic(music, false);
        }
    }
    public virtual void OnPlayerAction(int player, int action, int value, bool pressed = false, bool released = false, bool repeat = false) {}
    /// <summary>
    /// A missing key is created with the default, then overwritten by the parent ini's value when
    /// the parent has that key; if it still cannot be found, an error is logged and a detached
    /// entry is returned, so the result is never null.
    /// </summary>
    public static IniFile.IniEntry GetOrCreateIniEntry(string section, string key, double defaultValue = 0) {
        IniFile.IniEntry entry = Helpers.Settings.GetEntry(section, key, false);
        if (entry == null) {
            Helpers.Settings.SetDouble(section, key, defaultValue);
            if (Helpers.Settings.Parent != null) {
                entry = Helpers.Settings.Parent.GetEntry(section, key, false);
                if (entry != null) {
                    if (entry.Value != null) {
                        Helpers.Settings.SetString(section, key, entry.Value);
                    } else {
                        Helpers.Settings.SetDouble(section, key, entry.NumberValue);
                    }
                }
            }
            entry = Helpers.Settings.GetEntry(section, key, false);
            Assert.Check(entry != null, string.Empty);
            if (entry == null) {
                UnityEngine.Debug.LogError(string.Format("Error : can't create new entry '{0}/{1}' in {2} !?!?!\n", new object[3] {
                    section, key, Helpers.Settings.FilePath
                }));
                entry = new IniFile.IniEntry();
            }
        }
        return entry;
    }
    /// <summary>
    /// Registers the handle in m_pTrackEntryStack so ReloadTrackEntries can rebind it later.
    /// </summary>
    public static CGameSys.SettingHandle CreateTrackEntry(string section, string key, float defaultValue = 0f) {
        CGameSys.SettingHandle handle = new CGameSys.SettingHandle() {
            Setting = GetOrCreateIniEntry(section, key, defaultValue), ItemSection = section, ItemEntry = key
        };
        m_pTrackEntryStack.Add(handle);
        return handle;
    }
    /// <summary>
    /// Menu/ForceT counter: without increment it is only raised from 0 to 1. With increment it
    /// climbs to 7; the step from 6 forces trial mode, resets the counter to 3 and, outside stores,
    /// writes user name, email and code to the key file that CheckTrialStatus reads. At 7 or above
    /// a non-store copy becomes a trial.
    /// </summary>
    public static void UpdateTrialCounter(bool increment = false) {
        string keyFile = "Ke";
        int count = Helpers.Settings.GetInt("Menu", "ForceT", 0, true);
        if (!increment) {
            if (count == 0) {
                Helpers.Settings.SetULong("Menu", "ForceT", 1);
            }
            return;
        }
        if (count < 7) {
            Helpers.Settings.SetDouble("Menu", "ForceT", count + 1);
            if (count == 6) {
                m_ForcedTrial = true;
                Helpers.Settings.SetULong("Menu", "ForceT", 3);
                if (!m_Store) {
                    Helpers.Settings.SetBool("Menu", "CheckNewVersion", true);
                    Helpers.Settings.SetBool("Intern", "Trial", true);
                    m_Trial = true;
                    keyFile += "y.txt";
                    TextFileHandle file = DataFile.OpenTextForWrite(keyFile, true);
                    string newLine = "\r\n";
                    file.WriteString(m_UserName + newLine);
                    file.WriteString(m_UserEmail + newLine);
                    file.WriteString(m_UserCode + newLine);
                    file.Close();
                }
            }
        } else if (!m_Store) {
            m_Trial = true;
        }
    }
    /// <summary>
    /// Wrapping ulong hash, hash * 3 + character for each character, continuing from the given
    /// start: "ab" from 0 gives 97, then 97 * 3 + 98 = 389.
    /// </summary>
    private static ulong HashString(string text, ulong hash = 0) {
        for (int i = 0; i < text.Length; i++) {
            hash *= 3;
            hash += text[i];
        }
        return hash;
    }
    /// <summary>
    /// Sums the first length characters as sum * 3 + (c - '0') masked to 28 bits, then reads digits
    /// characters as base-62 digits, lowest first ('0'-'9' are 0-9, 'A' is 10, 'a' is 36). True
    /// when (sum XOR seed) modulo 62^digits equals that number; for 4 digits the modulus is
    /// 14776336, and "A1" as two digits is 10 + 1 * 62 = 72.
    /// </summary>
    private static bool CheckCodeChecksum(string code, int length, int seed, int digits) {
        int sum = 0;
        for (int i = 0; i < length; i++) {
            sum = sum * 3 + code[i] - '0' & 0xfffffff;
        }
        int modulus = 1;
        int checksum = 0;
        for (int k = 0; k < digits; k++) {
            int digit = code[length + k];
            if (digit >= 'a') {
                digit += -61;
            } else if (digit >= 'A') {
                digit += -55;
            } else {
                digit -= '0';
            }
            checksum += digit * modulus;
            modulus *= 62;
        }
        return (sum ^ seed) % modulus == checksum;
    }
    /// <summary>
    /// Reads the store file, else the key file, as name, email and code lines; starts from trial
    /// and clears it only through SetTrialState. Finally detects store users from the email, sets
    /// up the Steam objects for the Steam one, and records InvalidKey. Cached after the first call
    /// unless forced.
    /// </summary>
    public static bool CheckTrialStatus(bool force = false) {
        if (s_TrialChecked && !force) {
            return m_Trial;
        }
        s_TrialChecked = true;
        string keyFile = "Ke";
        m_KeyCrypt = 0;
        keyFile += "y.txt";
        string storeFile = "KeyStore.txt";
        string content = DataFile.ReadAllText(storeFile, false);
        if (content == null) {
            content = DataFile.ReadAllText(keyFile, false);
        }
        m_Trial = true;
        if (content != null && content.Length > 0) {
            string[] lines = Helpers.SplitTrimmed(content.Replace("\r", string.Empty), '\n');
            m_UserName = lines[0];
            m_UserEmail = lines.Length > 1 ? lines[1] : string.Empty;
            m_UserCode = lines.Length > 2 ? lines[2] : string.Empty;
            // A code under 16 characters marks the key invalid and returns at once, skipping store
            // detection and the InvalidKey setting.
            if (m_UserCode.Length < 16) {
                m_InvalidKey = true;
                return true;
            }
            {
                ulong keyValue;
                // Codes of 35 characters or more are read twice, the second pass starting 30
                // characters later.
                int passes = m_UserCode.Length >= 35 ? 2 : 1;
                for (int pass = 0; pass < passes; pass++) {
                    keyValue = 0;
                    for (int n = 0; n < 16; n++) {
                        // Each of 16 characters, minus 65 + (n * 77 & 7), fills 4 bits at position
                        // n * 4 of the key value.
                        keyValue += (ulong)(Helpers.CharAt(m_UserCode, n + pass * 30) - (65 + (n * 77 & 7))) << n * 4;
                    }
                    if (m_UserName.Length == 0 || m_UserEmail.Length == 0) {
                        m_KeyCrypt = 0;
                    } else {
                        if (m_pKeyForbidList != null) {
                            for (int k = 0; k < m_pKeyForbidList.Length; k += 3) {
                                string forbidden = string.Empty;
                                // A group with a null middle entry uses only its first string;
                                // other groups join the three strings from last to first with '@'
                                // after the first part and '.' after the second. A match clears
                                // the email, which changes the hash below.
                                for (int part = m_pKeyForbidList[(k + 1)] == null ? 2 : 0; part < 3; part++) {
                                    forbidden += Helpers.cyf(m_pKeyForbidList[(k + 2 - part)]);
                                    if (part == 0) {
                                        forbidden += '@';
                                    } else if (part == 1) {
                                        forbidden += '.';
                                    }
                                }
                                if (m_pKeyForbidList[(k + 1)] == null) {
                                    if (forbidden.Equals(m_UserCode, System.StringComparison.OrdinalIgnoreCase)) {
                                        m_UserEmail = string.Empty;
                                        break;
                                    }
                                } else if (forbidden.Equals(m_UserEmail, System.StringComparison.OrdinalIgnoreCase)) {
                                    m_UserEmail = string.Empty;
                                    break;
                                }
                            }
                        }
                        // The email hash is continued with the name, then XORed with a fixed
                        // constant and the key value.
                        m_KeyCrypt = HashString(m_UserEmail);
                        m_KeyCrypt = HashString(m_UserName, m_KeyCrypt);
                        m_KeyCrypt ^= 13174339019598960248;
                        m_KeyCrypt ^= keyValue;
                    }
                    // Without a check file, trial state comes from the checksum: 26 characters
                    // with seed 49, then 4 check characters at positions 26..29.
                    if (m_TrialCheckFile == null) {
                        SetTrialState(!CheckCodeChecksum(m_UserCode, 26, 49, 4));
                    }
                }
            }
            // With a check file, the game is a full version only when that file can be read.
            if (m_TrialCheckFile != null) {
                m_Trial = false;
                SetTrialState(DataFile.ReadTextFile(m_TrialCheckFile, true) == null);
            }
        }
        m_Steam = m_UserEmail == "store.steampowered.com";
        // Any of four fixed store addresses as the email marks a store copy; the Steam one also
        // replaces the code and creates the Steam manager object.
        m_Store = m_Steam || m_UserEmail == "itunesconnect.apple.com" || m_UserEmail == "www.microsoft.com/store/apps" || m_UserEmail == "www.humblebundle.com/store";
        if (m_Steam) {
            m_UserCode = "0steam";
            System.Environment.SetEnvironmentVariable("SteamAppId", m_SteamAppIdNum.ToString());
            UnityEngine.GameObject steamObject = new UnityEngine.GameObject("SteamManager");
            steamObject.AddComponent<SteamManager>();
            steamObject.AddComponent<CSteam>();
        }
        Helpers.Settings.SetBool("Intern", "InvalidKey", m_InvalidKey);
        return m_Trial;
    }
    /// <summary>
    /// Full version: when ForceT is set, the "ObligeS" preference is deleted and the counter reset
    /// if an email exists, otherwise incremented; RegInfo receives name, a space and email. Trial:
    /// the key is marked invalid.
    /// </summary>
    private static void SetTrialState(bool trial) {
        m_Trial = trial;
        if (!trial) {
            if (Helpers.Settings.GetBool("Menu", "ForceT", false)) {
                UnityEngine.PlayerPrefs.DeleteKey("ObligeS");
                if (m_UserEmail.Length > 0) {
                    Helpers.Settings.SetDouble("Menu", "ForceT", 0);
                } else {
                    UpdateTrialCounter(true);
                }
            }
            Helpers.Settings.SetString("Intern", "RegInfo", m_UserName + ' ' + m_UserEmail);
        } else {
            m_InvalidKey = true;
        }
    }
    /// <summary>
    /// Loads from Resources at folder + "Models/" + name: location 1 with "Ball" loads
    /// "Menu/Models/Ball". A missing model logs a warning and falls back to "Models/Cube".
    /// </summary>
    public static UnityEngine.GameObject LoadModel(string modelName, CGameSys.ModelLocation location = CGameSys.ModelLocation.Default) {
        UnityEngine.GameObject model = UnityEngine.Resources.Load(s_ModelFolders[(int)location] + "Models/" + modelName, typeof(UnityEngine.GameObject)) as UnityEngine.GameObject;
        if (model == null) {
            UnityEngine.Debug.LogWarningFormat("Can't find 3D model '{0}'", new object[1] {
                modelName
            });
            model = UnityEngine.Resources.Load("Models/Cube", typeof(UnityEngine.GameObject)) as UnityEngine.GameObject;
        }
        return model;
    }
    /// <summary>
    /// The copy survives scene loads, so whoever asked for it has to destroy it.
    /// </summary>
    public static UnityEngine.GameObject InstantiateModel(string modelName, CGameSys.ModelLocation location = CGameSys.ModelLocation.Default) {
        UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(LoadModel(modelName, location));
        UnityEngine.Object.DontDestroyOnLoad(instance);
        return instance;
    }
    /// <summary>
    /// Starting values before any instance runs: trial on until CheckTrialStatus says otherwise,
    /// one player, seven empty input slots, and the default input tables.
    /// </summary>
    static CGameSys() {
        m_ProcessFps = 1f;
        m_Random = new TausRandom();
        m_NbPlayer = 1;
        m_NbFrame = 0;
        m_pAttachedInput = new je[7];
        m_DemoMode = DemoMode.bci;
        m_Trial = true;
        m_ForcedTrial = false;
        m_LoadingScreen43 = true;
        m_pTrackEntryStack = new ModList();
        m_pDemoFile = null;
        m_DemoRename = -1;
        // "Up" is the negative side of axis 1, "Right" the positive side of axis 0, and the
        // buttons use joystick buttons 0..3.
        DftJoyIniString = new string[] {
            "Up", "AnalogAxeNeg", "1",
            "Down", "AnalogAxePos", "1",
            "Left", "AnalogAxeNeg", "0",
            "Right", "AnalogAxePos", "0",
            "Button1", "Button", "0",
            "Button2", "Button", "1",
            "Button3", "Button", "2",
            "Menu", "Button", "3"
        };
        DftKeyIniString = new string[] {
            "Up", "UpArrow",
            "Down", "DownArrow",
            "Left", "LeftArrow",
            "Right", "RightArrow",
            "Button1", "LeftAlt",
            "Button2", "LeftControl",
            "Button3", "LeftWindows",
            "Menu", "Return"
        };
        m_pJoyIniString = DftJoyIniString;
        m_pKeyIniString = DftKeyIniString;
        m_TrialOverMenu = "TrialOver.menu";
        m_SteamAppIdNum = 10;
        m_UserName = null;
        m_UserEmail = null;
        m_UserCode = null;
        m_DayLeft = 0;
        m_Steam = false;
        m_pScreenshot = null;
        m_NbInputButtons = 8;
        g_pDefaultMusicFolder = new string[] {
            "Game",
            "Win",
            "Lost",
            "Menu",
            "Menu_Ingame"
        };
        m_pKeyForbidList = null;
        m_TrialCheckFile = null;
        m_GameVersion = "0";
        m_AlternateTextEntry = null;
        m_AlternateTextSection = null;
        m_GameName = null;
        m_GameNameNoVersion = string.Empty;
        m_GameNameShort = string.Empty;
        m_GameUnityName = string.Empty;
        m_pTrialAccount = null;
        m_pInstallFolderFileCheck = null;
        m_GameBuild = 0;
        m_GameSubBuild = 0;
        m_TrialCheckCode = "//";
        // Only used by GetLanguage when Menu/Language is not set.
        s_Languages = new CGameSys.LanguageEntry[11] {
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.English, LocalName = "English"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.French, LocalName = "Français"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.German, LocalName = "Deutsch"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Polish, LocalName = "Polski"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.SerboCroatian, LocalName = "Croatian"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Spanish, LocalName = "Español"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Italian, LocalName = "Italiano"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Hungarian, LocalName = "Magyar"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Portuguese, LocalName = "Português"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Slovak, LocalName = "Slovak"
            },
            new CGameSys.LanguageEntry() {
                Language = UnityEngine.SystemLanguage.Russian, LocalName = "Русский"
            }
        };
        m_Quitted = false;
        m_DifficultyLevel = -1;
        m_Difficulty3dLevel = -1;
        s_PlayTimeStart = 0;
        m_BufferedSound = SoundEffect.bas;
        m_BufferedMenu = null;
        m_KeyCrypt = 0;
        s_ModelFolders = new string[] {
            string.Empty,
            "Menu/",
            "Courts/"
        };
    }
    // Where LoadModel looks for a model: an index into s_ModelFolders ("", "Menu/", "Courts/").
    public enum ModelLocation {
        Default,
        fvu
    }
    /// <summary>
    /// One row for ApplyMenuRules: Level is the highest stored version the row applies to, and a
    /// null Section continues the previous row's section and entry.
    /// </summary>
    public class ConfigRule {
        public int Level;
        public string Section;
        public string Entry;
        public string Value;
        public ConfigRule() {}
    }
    /// <summary>
    /// A tracked link to one ini entry; with Setting null the getters return 0, false or an empty
    /// string and the setters do nothing.
    /// </summary>
    public class SettingHandle : ChainNode {
        public string ItemSection;
        public string ItemEntry;
        public IniFile.IniEntry Setting;
        public SettingHandle() {
            Setting = null;
        }
        public double GetDouble() {
            if (Setting == null) {
                return 0;
            }
            return Setting.AsDouble(false);
        }
        public float GetFloat() {
            if (Setting == null) {
                return 0;
            }
            return Setting.AsFloat();
        }
        public int GetInt() {
            if (Setting == null) {
                return 0;
            }
            return Setting.AsInt(true);
        }
        public bool GetBool() {
            if (Setting == null) {
                return false;
            }
            return Setting.AsBool();
        }
        public string GetString() {
            if (Setting == null) {
                return string.Empty;
            }
            return Setting.AsString(string.Empty, false);
        }
        public void SetDouble(double value) {
            if (Setting != null) {
                Setting.SetNumber(value);
            }
        }
        public void SetBool(bool value) {
            if (Setting != null) {
                Setting.SetBoolValue(value);
            }
        }
        public void SetString(string value) {
            if (Setting != null) {
                Setting.SetValue(value);
            }
        }
        // The same accessors under the names their callers use.
        public bool IsEnabled() => GetBool();
        public double GetValue() => GetDouble();
        public void SetValue(double value) => SetDouble(value);
        public void Set(double value) => SetDouble(value);
        public void Restart(double value) => SetDouble(value);
    }
    struct LanguageEntry {
        public UnityEngine.SystemLanguage Language;
        public string LocalName;
    }
    /// <summary>
    /// A two-step coroutine: the first step yields null so one frame passes, the second loads the
    /// scene and ends. Dispose ends it early; Reset is not supported.
    /// </summary>
    sealed class SceneLoader : System.Collections.Generic.IEnumerator<object>, System.IDisposable, System.Collections.IEnumerator {
        internal string Name;
        internal object currentValue;
        internal bool isDisposed;
        internal int stepState;
        [System.Diagnostics.DebuggerHiddenAttribute]
        public SceneLoader() {}
        /// <summary>
        /// stepState is set to -1 before the switch, so any call after the last step, or after
        /// Dispose, returns false.
        /// </summary>
        public bool MoveNext() {
            uint step = (uint)stepState;
            stepState = -1;
            switch (step) {
            case 0:
                currentValue = null;
                if (!isDisposed) {
                    stepState = 1;
                }
                return true;
            case 1:
                UnityEngine.SceneManagement.SceneManager.LoadScene(Name);
                stepState = -1;
                break;
            }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current {
            [System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.currentValue;
            }
        }
        object System.Collections.IEnumerator.Current {
            [System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.currentValue;
            }
        }
        [System.Diagnostics.DebuggerHiddenAttribute]
        public void Dispose() {
            isDisposed = true;
            stepState = -1;
        }
        [System.Diagnostics.DebuggerHiddenAttribute]
        public void Reset() {
            throw new System.NotSupportedException();
        }
    }
    /// <summary>
    /// A three-step coroutine holding the capture request and the texture between steps; Dispose
    /// ends it early.
    /// </summary>
    sealed class ScreenshotCapture : System.Collections.Generic.IEnumerator<object>, System.IDisposable, System.Collections.IEnumerator {
        internal UnityEngine.Texture2D screenTexture;
        internal bool crashLog;
        internal string fileName;
        internal object currentValue;
        internal bool isDisposed;
        internal int stepState;
        [System.Diagnostics.DebuggerHiddenAttribute]
        public ScreenshotCapture() {}
        public bool MoveNext() {
            uint step = (uint)stepState;
            stepState = -1;
            switch (step) {
            // WaitForEndOfFrame is yielded first, since ReadPixels copies what has been rendered
            // so far.
            case 0:
                currentValue = new UnityEngine.WaitForEndOfFrame();
                if (!isDisposed) {
                    stepState = 1;
                }
                return true;
            case 1:
                screenTexture = new UnityEngine.Texture2D(UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.TextureFormat.RGB24, false);
                screenTexture.ReadPixels(new UnityEngine.Rect(0f, 0f, (float)UnityEngine.Screen.width, (float)UnityEngine.Screen.height), 0, 0);
                currentValue = null;
                if (!isDisposed) {
                    stepState = 2;
                }
                return true;
            case 2:
                if (!crashLog) {
                    System.IO.File.WriteAllBytes(fileName, screenTexture.EncodeToJPG());
                } else {
                    CGameSys.m_CrashScreenshot = screenTexture.EncodeToJPG();
                }
                // The texture is destroyed right after encoding, so only the file or the byte
                // array remains.
                UnityEngine.Object.Destroy(screenTexture);
                stepState = -1;
                break;
            }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current {
            [System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.currentValue;
            }
        }
        object System.Collections.IEnumerator.Current {
            [System.Diagnostics.DebuggerHiddenAttribute]
            get {
                return this.currentValue;
            }
        }
        [System.Diagnostics.DebuggerHiddenAttribute]
        public void Dispose() {
            isDisposed = true;
            stepState = -1;
        }
        [System.Diagnostics.DebuggerHiddenAttribute]
        public void Reset() {
            throw new System.NotSupportedException();
        }
    }
    /// <summary>
    /// es_MaxPan matches the divisor PlaySoundEffect applies to pan; es_GameSysVersion appears in
    /// InitGame's log.
    /// </summary>
    public const float es_NoMusic = - 1f;
    public const string es_GameSysVersion = "2019.5.25";
    public const int es_MaxPan = 256;
}
