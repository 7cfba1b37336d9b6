// The session state of the game, shared by every match: the kind of session (fyf), the peer's
// status (fyg) and the online report and chat. OnlineState extends it. No transport is built in,
// so the session stays in MatchPhase.None (a local game) unless something sets it.
internal class GameMode
{
	/// <summary>
	/// Session kind. None (0) is a local game; every kind from Selection up is networked, and 6
	/// (gd, the online match in play) is the one demos record and cheats are barred in.
	/// </summary>
	internal enum MatchPhase
	{
		None, Custom, Career, o, Selection, gc, gd, ge, Lan, akm, gh, hd,
		Online = gd, Network = gd
	}

	/// <summary>What the peer is doing: Playing (hgr) in the rally, Paused (hhm), and so on.</summary>
	internal enum PeerStatus
	{
		None, Connecting, Playing, Resyncing, Ending, hgs, hhm, hhp, hiv,
		hgr = Playing
	}

	internal enum ReportMode { ddm, ddn }

	/// <summary>One line of the match report: a key (null ends the list) and its value.</summary>
	internal class ReportEntry
	{
		internal string fyb;
		internal int Value;
		internal GameMode.ReportMode Mode;
	}

	/// <summary>The set-up one peer sends (OnlineState.TeamState.Setup).</summary>
	internal class PeerSlot
	{
	}

	internal static GameMode.MatchPhase fyf;
	internal static GameMode.PeerStatus fyg;
	internal static bool fyh;
	internal static bool fyj;
	internal static bool fyk;
	internal static int fyl;
	internal static int fyp;
	internal static int fyr;
	internal static int fys;
	internal static string fyv = string.Empty;
	internal static string og = string.Empty;
	internal static sbyte @or;
	internal static bool IsHost;
	internal static bool IsGuest;
	internal static bool IsTeamPlay;
	internal static bool LocalOnFirstSide;
	internal static int PointCounter;
	internal static int DefaultCrowdNoise;
	internal static int SyncInterval;
	internal static GameMode.ReportEntry[] PendingReport;
	internal static bool ReportActive;
	internal static int ChatMessage = -1;

	/// <summary>Turns the report on or off; a report passed in replaces the pending one.</summary>
	internal static void cbd(bool active, GameMode.ReportEntry[] entries)
	{
		ReportActive = active;
		if (entries != null)
		{
			PendingReport = entries;
		}
	}

	/// <summary>
	/// Chat: a message index (0..23 from the chat keys, 41 and 42 for the statistics and
	/// screenshot notices), or -1 to cancel the one shown. system marks notices sent by the game.
	/// </summary>
	internal static void cbe(int message, bool system)
	{
		ChatMessage = message;
		fyk = message >= 0 && system;
	}

	/// <summary>Holds the local input while paused or waiting: nothing is sent this frame.</summary>
	internal static void cbf()
	{
		fyp++;
	}

	/// <summary>Handles a pending lobby request (fyl) and clears it.</summary>
	internal static void cbc(bool accept, bool notify)
	{
		if (accept && fyl != 0)
		{
			fyg = GameMode.PeerStatus.Connecting;
		}
		fyl = 0;
	}

	internal static void CloseSession()
	{
		fyf = GameMode.MatchPhase.None;
		fyg = GameMode.PeerStatus.None;
		fyl = 0;
		ReportActive = false;
		ChatMessage = -1;
	}

	/// <summary>On quit, records the peer state for the next start, then closes the session.</summary>
	internal static void SaveCourtState(bool closing)
	{
		Helpers.Settings.SetDouble("NW_Intern", "OtherPeerState", (double)fyg);
		if (closing)
		{
			CloseSession();
		}
	}
}
