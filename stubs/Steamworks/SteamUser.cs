// Stand-in for Steamworks.NET (SteamUser, CSteamID, HAuthTicket, auth callbacks): the local user of
// the stand-in client. Its licence server stand-in always refuses: no app is licensed and no auth
// session is ever validated.
using System;
using System.Collections.Generic;

namespace Steamworks {
  public struct CSteamID {
    public ulong m_SteamID;

    public CSteamID(ulong id) {
      m_SteamID = id;
    }

    public override string ToString() {
      return m_SteamID.ToString();
    }
  }

  public struct HAuthTicket {
    public uint m_HAuthTicket;

    public HAuthTicket(uint value) {
      m_HAuthTicket = value;
    }
  }

  public enum EUserHasLicenseForAppResult {
    k_EUserHasLicenseResultHasLicense = 0,
    k_EUserHasLicenseResultDoesNotHaveLicense = 1,
  }

  public enum EBeginAuthSessionResult {
    k_EBeginAuthSessionResultOK = 0,
    k_EBeginAuthSessionResultInvalidTicket = 1,
    k_EBeginAuthSessionResultDuplicateRequest = 2,
  }

  public enum EAuthSessionResponse {
    k_EAuthSessionResponseOK = 0,
    k_EAuthSessionResponseNoLicenseOrExpired = 2,
  }

  public struct GameOverlayActivated_t {
    public byte m_bActive;
  }

  public struct ValidateAuthTicketResponse_t {
    public EAuthSessionResponse m_eAuthSessionResponse;
  }

  public static class SteamUser {
    // A ticket is 16 bytes: owner steam id, ticket handle, app id.
    private const int TicketSize = 16;
    private static uint s_LastTicket;
    private static readonly HashSet<uint> s_Tickets = new HashSet<uint>();
    private static readonly HashSet<ulong> s_Sessions = new HashSet<ulong>();

    /// <summary>
    /// The local user: an individual account in the public universe (steam id 76561197960265728 +
    /// account number), its account number made from the system user name.
    /// </summary>
    public static CSteamID GetSteamID() {
      uint account = 2166136261;
      foreach (char c in Environment.UserName)
        account = (account ^ c) * 16777619;
      return new CSteamID(76561197960265728UL + (account & 0x7FFFFFFF));
    }

    public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID) {
      // The licence server stand-in always refuses.
      return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
    }

    public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket) {
      pcbTicket = 0;
      if (cbMaxTicket < TicketSize)
        return new HAuthTicket(0);
      uint ticket = ++s_LastTicket;
      s_Tickets.Add(ticket);
      BitConverter.GetBytes(GetSteamID().m_SteamID).CopyTo(pTicket, 0);
      BitConverter.GetBytes(ticket).CopyTo(pTicket, 8);
      BitConverter.GetBytes(SteamAPI.s_AppId.m_AppId).CopyTo(pTicket, 12);
      pcbTicket = TicketSize;
      return new HAuthTicket(ticket);
    }

    /// <summary>
    /// Starts a session for a ticket this client issued to steamID; its validation result, always a
    /// refusal, comes as a ValidateAuthTicketResponse_t callback.
    /// </summary>
    public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID) {
      if (cbAuthTicket < TicketSize || BitConverter.ToUInt64(pAuthTicket, 0) != steamID.m_SteamID
        || !s_Tickets.Contains(BitConverter.ToUInt32(pAuthTicket, 8)))
        return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
      if (!s_Sessions.Add(steamID.m_SteamID))
        return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
      CallbackQueue.Post(new ValidateAuthTicketResponse_t {
        m_eAuthSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseNoLicenseOrExpired
      });
      return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
    }

    public static void CancelAuthTicket(HAuthTicket hAuthTicket) {
      s_Tickets.Remove(hAuthTicket.m_HAuthTicket);
    }

    public static void EndAuthSession(CSteamID steamID) {
      s_Sessions.Remove(steamID.m_SteamID);
    }
  }
}
