// Stand-in for Steamworks.NET (SteamUserStats, CGameID, stats callbacks): the stand-in client keeps
// the local user's stats and achievements in memory for the run; requests and stores are answered by
// their callbacks on the next SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks {
  public struct CGameID {
    public ulong m_GameID;

    /// <summary>
    /// The game id of an app: type "app" (0) and the app id in the low 24 bits.
    /// </summary>
    public CGameID(AppId_t nAppID) {
      m_GameID = nAppID.m_AppId & 0xFFFFFFUL;
    }

    public static explicit operator ulong(CGameID that) {
      return that.m_GameID;
    }
  }

  public struct UserStatsReceived_t {
    public ulong m_nGameID;
    public EResult m_eResult;
  }

  public struct UserStatsStored_t {
    public ulong m_nGameID;
    public EResult m_eResult;
  }

  public struct UserAchievementStored_t {
    public ulong m_nGameID;
    public string m_rgchAchievementName;
    public uint m_nCurProgress;
    public uint m_nMaxProgress;
  }

  public static class SteamUserStats {
    // Stats and achievements become known to the client when first set.
    private static readonly Dictionary<string, int> s_IntStats = new Dictionary<string, int>();
    private static readonly Dictionary<string, float> s_FloatStats = new Dictionary<string, float>();
    // Average-rate stats: total count and total session seconds.
    private static readonly Dictionary<string, double[]> s_AvgRates = new Dictionary<string, double[]>();
    private static readonly Dictionary<string, bool> s_Achievements = new Dictionary<string, bool>();
    // Achievements unlocked since the last store, reported by it.
    private static readonly List<string> s_Unlocked = new List<string>();

    private static ulong GameID() {
      return (ulong)new CGameID(SteamAPI.s_AppId);
    }

    public static bool RequestCurrentStats() {
      if (!SteamAPI.s_Running)
        return false;
      CallbackQueue.Post(new UserStatsReceived_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
      return true;
    }

    public static bool StoreStats() {
      if (!SteamAPI.s_Running)
        return false;
      CallbackQueue.Post(new UserStatsStored_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
      foreach (string name in s_Unlocked)
        CallbackQueue.Post(new UserAchievementStored_t { m_nGameID = GameID(), m_rgchAchievementName = name });
      s_Unlocked.Clear();
      return true;
    }

    public static bool SetAchievement(string pchName) {
      bool achieved;
      if (!s_Achievements.TryGetValue(pchName, out achieved) || !achieved)
        s_Unlocked.Add(pchName);
      s_Achievements[pchName] = true;
      return true;
    }

    public static bool ClearAchievement(string pchName) {
      s_Achievements[pchName] = false;
      s_Unlocked.Remove(pchName);
      return true;
    }

    public static bool GetAchievement(string pchName, out bool pbAchieved) {
      return s_Achievements.TryGetValue(pchName, out pbAchieved);
    }

    /// <summary>
    /// The client has no achievement schema, so every display attribute is empty.
    /// </summary>
    public static string GetAchievementDisplayAttribute(string pchName, string pchKey) {
      return string.Empty;
    }

    public static bool SetStat(string pchName, int nData) {
      s_IntStats[pchName] = nData;
      return true;
    }

    public static bool SetStat(string pchName, float fData) {
      s_FloatStats[pchName] = fData;
      return true;
    }

    public static bool GetStat(string pchName, out int pData) {
      return s_IntStats.TryGetValue(pchName, out pData);
    }

    public static bool GetStat(string pchName, out float pData) {
      return s_FloatStats.TryGetValue(pchName, out pData);
    }

    /// <summary>
    /// Adds a session to an average-rate stat, whose value is then the total count per second.
    /// </summary>
    public static bool UpdateAvgRateStat(string pchName, float flCountThisSession, double dSessionLength) {
      double[] total;
      if (!s_AvgRates.TryGetValue(pchName, out total))
        s_AvgRates[pchName] = total = new double[2];
      total[0] += flCountThisSession;
      total[1] += dSessionLength;
      s_FloatStats[pchName] = total[1] > 0 ? (float)(total[0] / total[1]) : 0f;
      return true;
    }
  }
}
