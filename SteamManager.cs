using UnityEngine;
using System;
using System.Text;
using Steamworks;

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour {
  private static SteamManager s_instance;
  private static bool s_EverInitialized;
  private static bool s_Initialized;
  private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

  private static SteamManager Instance {
    get {
      // Creates the component on first access when none exists; its Awake sets s_instance.
      return s_instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
    }
  } //Instance

  public static bool Initialized {
    get {
      return s_Initialized;
    }
  } //Initialized

  private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
    Debug.LogWarning(pchDebugText);
  } //SteamAPIDebugTextHook

  private void Awake() {
    // Only one manager may exist; extra copies destroy themselves before touching the API.
    if (s_instance != null) {
      Destroy(gameObject);
      return;
    }
    s_instance = this;

    // The API cannot be initialized again in one process, even after Shutdown.
    if (s_EverInitialized) {
      throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
    }
    DontDestroyOnLoad(gameObject);

    if (!Packsize.Test()) {
      Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
    } //if

    if (!DllCheck.Test()) {
      Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
    } //if

    try {
      // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
      // Steam client and also launches this game again if the User owns it.
      if (SteamAPI.RestartAppIfNecessary(CGameSys.m_SteamAppID)) {
        Helpers.Quit();
        return;
      } //if
    } catch (DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
      Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

      Helpers.Quit();
      return;
    } //catch

    // Init can fail even after the checks; every other member then does nothing.
    s_Initialized = SteamAPI.Init();
    if (!s_Initialized) {
      Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
      return;
    } //if

    s_EverInitialized = true;
  } //Awake

  private void OnEnable() {
    if (s_instance == null) {
      s_instance = this;
    } //if

    if (!s_Initialized) {
      return;
    } //if

    // The delegate is kept in a field so it isn't garbage-collected while native code holds it.
    if (m_SteamAPIWarningMessageHook == null) {
      m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
      SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
    } //if
  } //OnEnable

  void OnDestroy() {
    // Only the instance that ran Init shuts the API down; destroyed duplicates do nothing.
    if (s_instance != this) {
      return;
    }

    s_instance = null;

    if (!s_Initialized) {
      return;
    }

    SteamAPI.Shutdown();
  } //OnDestroy

  void Update() {
    // Run Steam client callbacks
    if (!s_Initialized) {
      return;
    }

    // Must run every frame so pending callbacks and call results are delivered.
    SteamAPI.RunCallbacks();
  } //Update
} //SteamManager
