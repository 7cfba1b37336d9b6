// Stand-in for Steamworks.NET (SteamAPI, SteamClient, SteamUtils, Packsize, DllCheck): a local
// stand-in client living in this process, with no Steam client, network or native library behind it.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Steamworks {
  public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

  public static class SteamAPI {
    internal static bool s_Running;
    internal static AppId_t s_AppId;

    /// <summary>
    /// The stand-in client counts the game as started through it, so no restart is ever needed.
    /// </summary>
    public static bool RestartAppIfNecessary(AppId_t unOwnAppID) {
      return false;
    }

    /// <summary>
    /// Starts the local stand-in client. Like Steam it takes the app id from the environment
    /// variable "SteamAppId" or from steam_appid.txt in the working folder.
    /// </summary>
    public static bool Init() {
      uint appId;
      string text = Environment.GetEnvironmentVariable("SteamAppId");
      if (text == null && System.IO.File.Exists("steam_appid.txt"))
        text = System.IO.File.ReadAllText("steam_appid.txt").Trim();
      uint.TryParse(text, out appId);
      s_AppId = new AppId_t(appId);
      s_Running = true;
      return true;
    }

    /// <summary>
    /// Delivers the callbacks and call results queued since the last call.
    /// </summary>
    public static void RunCallbacks() {
      if (s_Running)
        CallbackQueue.Dispatch();
    }

    public static void Shutdown() {
      s_Running = false;
      CallbackQueue.Clear();
    }
  }

  public static class SteamClient {
    private static SteamAPIWarningMessageHook_t s_WarningHook;

    public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) {
      s_WarningHook = pFunction;
    }

    /// <summary>
    /// Debug text of the stand-in client (severity 1 = warning), handed to the hook when one is set.
    /// </summary>
    internal static void Warn(string text) {
      if (s_WarningHook != null)
        s_WarningHook(1, new StringBuilder(text));
    }
  }

  public static class SteamUtils {
    public static AppId_t GetAppID() {
      return SteamAPI.s_AppId;
    }
  }

  public static class Packsize {
    // Steam structs are packed on 8 bytes: this sentinel is 32 bytes long only with that packing.
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct ValvePackingSentinel_t {
      public uint m_u32;
      public ulong m_u64;
      public ushort m_u16;
      public double m_d;
    }

    public static bool Test() {
      return Marshal.SizeOf(typeof(ValvePackingSentinel_t)) == 32;
    }
  }

  public static class DllCheck {
    /// <summary>
    /// The stand-in is managed code in this assembly: there is no steam_api binary whose version
    /// could differ, so the check always passes.
    /// </summary>
    public static bool Test() {
      return true;
    }
  }

  public struct AppId_t {
    public uint m_AppId;

    public AppId_t(uint value) {
      m_AppId = value;
    }

    public override string ToString() {
      return m_AppId.ToString();
    }
  }

  public enum EResult {
    k_EResultOK = 1,
    k_EResultInvalidParam = 8,
  }
}
