internal partial class OnlineState : GameMode
{
	internal class PlayerProfile
	{
		internal byte PlayerCfg;

		internal byte Court;

		internal byte NbSet;

		internal byte StrengthBias;

		internal byte TieInLastSet;

		internal byte SkillMode;

		internal byte ShotMode;

		internal byte ShotAccuracy;

		internal byte Preview;

		internal byte Tiredness;

		internal ushort NbGame;

		internal ushort Elo;
	}

	/// <summary>
	/// Each team slot holds a flags byte, a peer setup and six packed pad inputs.
	/// </summary>
	internal class TeamState
	{
		internal byte Flags;

		internal GameMode.PeerSlot Setup = new GameMode.PeerSlot();

		internal OnlineState.PadInput[] Inputs = new OnlineState.PadInput[6];
	}

	internal class RankingTable
	{
		internal int[] Counts = new int[4];

		internal Scalar[] Ratings = new Scalar[19];
	}

	/// <summary>
	/// These are signed fields, unlike the unsigned NbGame and Elo in PlayerProfile, so their range
	/// is -32768..32767 for the shorts and -128..127 for the sbytes.
	/// </summary>
	internal class PlayerRecord
	{
		internal short NbGame;

		internal short Elo;

		internal sbyte Level;

		internal sbyte Reputation;
	}

	internal class OutfitSlot
	{
		internal string Name;

		internal byte[] Codes = new byte[21];

		internal Tint[] Outfit = ArrayFactory.bwx<Tint>(14);
	}

	/// <summary>
	/// Packs four 2-bit fields into one byte. AxisX uses bits 0–1, AxisY bits 2–3, Button bits 4–5
	/// and Score bits 6–7.
	/// </summary>
	internal struct PadInput
	{
		internal byte Data;

		internal int AxisX
		{
			get
			{
				// Shifting left by 30 puts bit 1 at the int's sign bit, and the arithmetic shift
				// back sign-extends it, giving -2..1. For example, bits 11 read as -1 and bits 01
				// read as 1. The setter keeps only value & 3, so -1 is stored as 3 and reads back
				// as -1.
				return (int)(this.Data << 30) >> 30;
			}
			set
			{
				this.Data &= 252;
				this.Data |= (byte)(value << 0 & 3);
			}
		}

		internal int AxisY
		{
			get
			{
				// Same sign extension for bits 2–3: shifting left by 28 moves bit 3 into the sign
				// bit.
				return (int)(this.Data << 28) >> 30;
			}
			set
			{
				this.Data &= 243;
				this.Data |= (byte)(value << 2 & 12);
			}
		}

		internal int Button
		{
			get
			{
				// Reads back as unsigned, 0..3.
				return (int)(this.Data & 48) >> 4;
			}
			set
			{
				this.Data &= 207;
				// The setter shifts without masking, so only values 0..3 fit. Larger values would
				// reach the Score bits.
				this.Data |= (byte)(value << 4);
			}
		}

		internal int Score
		{
			get
			{
				// Reads back as unsigned, 0..3. The byte cast in the setter drops any bits shifted
				// beyond bit 7.
				return (int)(this.Data & 192) >> 6;
			}
			set
			{
				this.Data &= 63;
				this.Data |= (byte)(value << 6);
			}
		}

		/// <summary>
		/// Gives the raw packed byte, with all four fields together.
		/// </summary>
		public static implicit operator byte(OnlineState.PadInput input)
		{
			return input.Data;
		}
	}

	internal static GameMode.PeerStatus PeerState;

	internal static OnlineState.PlayerProfile DefaultProfile;

	internal static OnlineState.TeamState[] TeamStates;

	internal static OnlineState.TeamState[] SavedTeamStates;

	internal static int ScoreA;

	internal static int ElapsedTicks;

	internal static int FrameCounter;

	internal static int RetryCount;

	internal static int LastSyncA;

	internal static int LastSyncB;

	internal static int LastState;

	internal static int CurrentSetIndex;

	internal static int ServerTimeA;

	internal static int SampleCounter;

	internal static int LastElapsed;

	internal static int LastServerTime;

	internal static bool IsOnline;

	internal static bool IsRanked;

	internal static bool IsTrainingMode;

	internal static bool IsReady;

	internal static bool IsPending;

	internal static double TimeScaleA;

	internal static double TimeScaleB;

	internal static double TimeScaleC;

	internal static double TimeScaleD;

	internal static OnlineState.RankingTable[] RankingTables;

	internal static float Progress;

	internal static string RankingText;

	internal static string ServerNote;

	internal static TrainingStage[] bjs;

	private static readonly string[] LevelKeys;

	private static readonly int[] LevelThresholds;

	internal static void ClearState()
	{
	}

	internal static void SetSetIndex(int setIndex)
	{
		// Stores the index plus one.
		OnlineState.CurrentSetIndex = setIndex + 1;
	}

	internal static int ProbeStatus(object sender, uint code, object data)
	{
		return 0;
	}

	internal static void SetReadyFlag(bool ready)
	{
	}

	/// <summary>
	/// Returns 5 for players with fewer than Network/NbNewPlayerGame games (default 10). Otherwise
	/// it counts the thresholds the Elo is below, stopping at the first one it reaches, which gives
	/// 0..4. With the default thresholds, 4000 gives 0, 2000 gives 1 and 500 gives 4.
	/// </summary>
	internal static int GetSkillLevel(int elo, int gameCount)
	{
		int result;
		if (gameCount < Helpers.Settings.GetInt("Network", "NbNewPlayerGame", 10, true))
		{
			result = 5;
		}
		else
		{
			int level = 0;
			// Each threshold is read from NW_Intern under the matching LevelKeys name, falling
			// back to LevelThresholds at the same index.
			while (level < OnlineState.LevelKeys.Length && elo < Helpers.Settings.GetInt("NW_Intern", OnlineState.LevelKeys[level], OnlineState.LevelThresholds[level], true))
			{
				level++;
			}
			result = level;
		}
		return result;
	}

	internal static void ResetMatchState()
	{
	}

	internal static float ComputeSpeedRatio()
	{
		// Returns the server time advanced per elapsed tick since the last call, or 1 when no
		// ticks have passed. For example, +120 server time over +100 ticks gives 1.2. Both current
		// values then become the baseline for the next call.
		float ratio = (OnlineState.ElapsedTicks - OnlineState.LastElapsed > 0) ? ((float)(OnlineState.ServerTimeA - OnlineState.LastServerTime) / (OnlineState.ElapsedTicks - OnlineState.LastElapsed)) : 1f;
		OnlineState.LastServerTime = OnlineState.ServerTimeA;
		OnlineState.LastElapsed = OnlineState.ElapsedTicks;
		return ratio;
	}

	internal static int GetStatus()
	{
		return 0;
	}

	internal static void SetPending(int index = -1)
	{
	}

	internal static void SetActive(int state, bool active = true)
	{
	}

	internal static void SaveOtherPeerState(GameMode.PeerStatus state)
	{
		// The enum is stored as its numeric value.
		Helpers.Settings.SetDouble("NW_Intern", "OtherPeerState", (double)state);
	}

	internal static void SetRunning(bool running = true)
	{
	}

	internal static void StopAll()
	{
	}

	internal static bool CanPlay(int index)
	{
		return true;
	}

	internal static bool IsBusyState(GameMode.PeerStatus state)
	{
		return state == GameMode.PeerStatus.Connecting || state == GameMode.PeerStatus.Playing || state == GameMode.PeerStatus.Resyncing || state == GameMode.PeerStatus.Ending;
	}

	static OnlineState()
	{
		OnlineState.DefaultProfile = new OnlineState.PlayerProfile();
		// The team-state arrays and the ranking tables each hold 64 entries.
		OnlineState.TeamStates = ArrayFactory.bwx<OnlineState.TeamState>(64);
		OnlineState.SavedTeamStates = ArrayFactory.bwx<OnlineState.TeamState>(64);
		OnlineState.ScoreA = 0;
		OnlineState.ElapsedTicks = 0;
		OnlineState.FrameCounter = 0;
		OnlineState.RetryCount = 0;
		OnlineState.LastSyncA = 0;
		OnlineState.LastSyncB = 0;
		OnlineState.LastState = 0;
		OnlineState.CurrentSetIndex = 0;
		OnlineState.ServerTimeA = 0;
		OnlineState.SampleCounter = 0;
		OnlineState.LastElapsed = 0;
		OnlineState.LastServerTime = 0;
		OnlineState.IsOnline = false;
		OnlineState.IsRanked = false;
		OnlineState.IsTrainingMode = false;
		OnlineState.IsReady = false;
		OnlineState.IsPending = false;
		OnlineState.TimeScaleA = 0.0;
		OnlineState.TimeScaleB = 0.0;
		OnlineState.TimeScaleC = 0.0;
		OnlineState.TimeScaleD = 0.0;
		OnlineState.RankingTables = ArrayFactory.bwx<OnlineState.RankingTable>(64);
		OnlineState.Progress = 0f;
		OnlineState.ServerNote = string.Empty;
		OnlineState.bjs = new TrainingStage[]
		{
			TrainingStage.Master,
			TrainingStage.Pro,
			TrainingStage.Junior,
			TrainingStage.Club,
			TrainingStage.Novice
		};
		// LevelKeys and LevelThresholds are paired by index, and GetSkillLevel walks them in this
		// descending order.
		OnlineState.LevelKeys = new string[]
		{
			"MasterLevel",
			"ProLevel",
			"JuniorLevel",
			"ClubLevel"
		};
		OnlineState.LevelThresholds = new int[]
		{
			3500,
			1800,
			1300,
			800
		};
	}
}
