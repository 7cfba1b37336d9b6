internal partial class Draw2
{
	internal partial class Tournament : SaveRecord
	{
		/// <summary>
		/// Year filter for this tournament. A year passes only if it clears the YearModulo test and
		/// then the Ranges test. Either test can be switched off: YearModulo 0 skips the first, and
		/// a null Ranges skips the second.
		/// </summary>
		internal bool IsYearAllowed(int a)
		{
			if (this.YearModulo != 0)
			{
				// A positive YearModulo keeps only years where year + YearOffset is a multiple of
				// it. For example, with YearModulo 4 and YearOffset 1, year 7 gives 8 % 4 = 0 and
				// goes on, while year 8 gives 9 % 4 = 1 and is rejected.
				if (this.YearModulo > 0)
				{
					if ((a + (int)this.YearOffset) % (int)this.YearModulo != 0)
					{
						return false;
					}
				}
				else if ((a + (int)this.YearOffset) % -(int)this.YearModulo == 0)
				{
					// A negative YearModulo inverts the test and uses its absolute value. With -2
					// and YearOffset 0, even years are rejected and odd years go on to the range
					// check.
					return false;
				}
			}
			bool result;
			// With no Ranges array, every year that survived the modulo test is allowed.
			if (this.Ranges == null)
			{
				result = true;
			}
			else
			{
				// Ranges holds RangeCount values, read as (first, last) year pairs. The first pair
				// whose lower bound is at or below the year decides the result alone; later pairs
				// are not checked.
				for (int i = 0; i < (int)this.RangeCount; i += 2)
				{
					// Example: Ranges {20, 25, 10, 15}, RangeCount 4. Year 12 fails 12 >= 20, then
					// 12 >= 10 and 12 <= 15 hold, so it is allowed. Year 17 reaches the second
					// pair and fails 17 <= 15. A later pair whose lower bound is higher than an
					// earlier pair's is never reached, so for every pair to count, pairs must run
					// from highest lower bound down.
					if (a >= (int)this.Ranges[i])
					{
						return a <= (int)this.Ranges[i + 1];
					}
				}
				// No pair had a lower bound at or below the year, so a year before every range is
				// rejected. A non-null Ranges with RangeCount 0 rejects every year.
				result = false;
			}
			return result;
		}
	}

	internal partial class TournamentCategory : SaveRecord
	{
		/// <summary>
		/// Plain holder of three values per qualifying rule; it has no logic of its own.
		/// </summary>
		internal class QualifRule
		{
			internal short Draw;

			internal sbyte Slots;

			internal sbyte NbRound;
		}

		internal string Type;

		internal string Cup;

		internal Schedule Format;

		internal short[][][][] RoundScores;

		internal ushort Capacity;

		internal ushort BestPlayer;

		internal short[] Bonuses;

		internal Draw2.TournamentCategory.QualifRule[] Qualif;

		internal sbyte Group;

		internal sbyte NbSetRound;

		internal sbyte NbSetFinal;

		internal sbyte SetType;

		internal sbyte NbDoubleSet;

		internal sbyte NbDoubleSetFinal;

		internal sbyte NbWildcard;

		internal bool IsFeatured;

		internal bool ForcedRank;

		internal sbyte[] Taxes;

		internal sbyte StressFinal;

		internal sbyte StressDelta;

		internal sbyte ZonePlayer;

		internal int TotalPrize;

		internal int TopTopRanking;

		internal float TopPresence;

		internal float TopTopPresence;

		internal string CustomHud;

		internal long[,,] Weights;

		/// <summary>
		/// Sizes fixed here are the bounds other code indexes by: two Bonuses, two Taxes, two
		/// TieInLastSet entries and a 2×2×2 Weights block. Type, Cup, Format and CustomHud stay
		/// null until assigned elsewhere.
		/// </summary>
		public TournamentCategory()
		{
			this.RoundScores = ArrayFactory.CreateJagged4D<short>(2, 2, 2, 0x9);
			this.Bonuses = new short[2];
			this.Qualif = ArrayFactory.bwx<Draw2.TournamentCategory.QualifRule>(2);
			this.TieInLastSet = new TieBreak[2];
			this.Taxes = new sbyte[2];
			this.Weights = new long[2, 2, 2];
		}

		/// <summary>
		/// A category whose Type is still null prints a placeholder instead of an empty string or
		/// null.
		/// </summary>
		public override string ToString()
		{
			return this.Type ?? "--unknown--";
		}
	}

	/// <summary>
	/// Four small values with two ways to persist them: Save/Load through a DataFile and Write/Read
	/// through a ByteBuffer. Both pairs use the same field order, and each reader must match its
	/// own writer.
	/// </summary>
	internal class PairRecord
	{
		internal sbyte FirstValue;

		internal sbyte SecondValue;

		internal short FirstCount;

		internal short SecondCount;

		public PairRecord()
		{
		}

		/// <summary>
		/// Field order FirstValue, SecondValue, FirstCount, SecondCount must stay in step with
		/// Load. The return value is always 0.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteSByte(this.FirstValue);
			a.WriteSByte(this.SecondValue);
			a.WriteInt16(this.FirstCount);
			a.WriteInt16(this.SecondCount);
			return 0;
		}

		/// <summary>
		/// The version argument b is not used, because this record has a single layout.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			this.FirstValue = a.ReadSByte();
			this.SecondValue = a.ReadSByte();
			this.FirstCount = a.ReadInt16();
			this.SecondCount = a.ReadInt16();
		}

		/// <summary>
		/// 6 is 1 + 1 + 2 + 2: two sbyte fields and two short fields, in the order Write emits
		/// them.
		/// </summary>
		internal static int GetSize()
		{
			return 6;
		}

		/// <summary>
		/// Every call passes the same extra arguments (0, true), and Read passes the same to its
		/// matching calls.
		/// </summary>
		internal void Write(ByteBuffer a)
		{
			a.WriteSByte((int)this.FirstValue, 0, true);
			a.WriteSByte((int)this.SecondValue, 0, true);
			a.WriteInt16((int)this.FirstCount, 0, true);
			a.WriteInt16((int)this.SecondCount, 0, true);
		}

		internal void Read(ByteBuffer a)
		{
			this.FirstValue = a.ReadSByte(0, true);
			this.SecondValue = a.ReadSByte(0, true);
			this.FirstCount = a.ReadInt16(0, true);
			this.SecondCount = a.ReadInt16(0, true);
		}

		/// <summary>
		/// Copies all four fields; a null source throws NullReferenceException.
		/// </summary>
		internal void CopyFrom(Draw2.PairRecord a)
		{
			this.FirstValue = a.FirstValue;
			this.SecondValue = a.SecondValue;
			this.FirstCount = a.FirstCount;
			this.SecondCount = a.SecondCount;
		}

		/// <summary>
		/// All four fields end at zero. The chained assignments through num and count only carry
		/// the value 0.
		/// </summary>
		internal void Reset()
		{
			int num;
			this.SecondValue = (sbyte)(num = 0);
			this.FirstValue = (sbyte)num;
			int count;
			this.FirstCount = (short)(count = 0);
			this.SecondCount = (short)count;
		}
	}

	internal partial class Match2
	{
		/// <summary>
		/// One entry per side of the match. Bracket.SetPlayer and GetPlayer pick the side with slot
		/// &amp; 1.
		/// </summary>
		internal short[] Player = new short[2];

		internal sbyte Round;

		internal sbyte Winner;

		internal sbyte Bracket;

		internal sbyte[][] Score = ArrayFactory.bwy<sbyte>(5, 3);

		/// <summary>
		/// Host, Retired and Wo are boolean views of single bits in Flags. Setting true ORs the bit
		/// in, setting false clears it, and other bits are left as they are.
		/// </summary>
		internal bool Host
		{
			get
			{
				return this.HasFlag(Draw2.Match2.MatchFlags.Host);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.Match2.MatchFlags.Host);
				}
				else
				{
					this.ClearFlag(Draw2.Match2.MatchFlags.Host);
				}
			}
		}

		internal bool Retired
		{
			get
			{
				return this.HasFlag(Draw2.Match2.MatchFlags.Retired);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.Match2.MatchFlags.Retired);
				}
				else
				{
					this.ClearFlag(Draw2.Match2.MatchFlags.Retired);
				}
			}
		}

		internal bool Wo
		{
			get
			{
				return this.HasFlag(Draw2.Match2.MatchFlags.Walkover);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.Match2.MatchFlags.Walkover);
				}
				else
				{
					this.ClearFlag(Draw2.Match2.MatchFlags.Walkover);
				}
			}
		}

		/// <summary>
		/// True if any bit of the mask is set, so a combined mask answers whether at least one of
		/// its flags is present.
		/// </summary>
		internal bool HasFlag(Draw2.Match2.MatchFlags a)
		{
			return (this.Flags & a) != 0;
		}

		internal void Set(Draw2.Match2.MatchFlags a)
		{
			this.Flags |= a;
		}

		internal void ClearFlag(Draw2.Match2.MatchFlags a)
		{
			this.Flags &= ~a;
		}

		/// <summary>
		/// Full layout: the flag byte, each Player as int16, Round, Winner, Bracket, then every
		/// Score cell row by row. Load must read in exactly this order. Flags is cast to byte, so
		/// only its low 8 bits are stored.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteByte((byte)this.Flags);
			for (int i = 0; i < this.Player.Length; i++)
			{
				a.WriteInt16(this.Player[i]);
			}
			a.WriteSByte(this.Round);
			a.WriteSByte(this.Winner);
			a.WriteSByte(this.Bracket);
			for (int j = 0; j < this.Score.Length; j++)
			{
				for (int k = 0; k < this.Score[j].Length; k++)
				{
					a.WriteSByte(this.Score[j][k]);
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads into the arrays built at construction, so their lengths decide how many values are
		/// consumed. The version argument b is not used.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			this.Flags = (Draw2.Match2.MatchFlags)a.ReadByte();
			for (int i = 0; i < this.Player.Length; i++)
			{
				this.Player[i] = a.ReadInt16();
			}
			this.Round = a.ReadSByte();
			this.Winner = a.ReadSByte();
			this.Bracket = a.ReadSByte();
			for (int j = 0; j < this.Score.Length; j++)
			{
				for (int k = 0; k < this.Score[j].Length; k++)
				{
					this.Score[j][k] = a.ReadSByte();
				}
			}
		}

		internal static int GetSize()
		{
			return 16;
		}

		/// <summary>
		/// Compact form: one packed byte, then b sets of three score values. Player and Round are
		/// not written, so the reader must get them from elsewhere. The byte holds Flags in bits
		/// 0–2, Winner in bits 3–4 and Bracket in bits 5–7. Flags must therefore stay within 0–7,
		/// Winner within 0–3 and Bracket within 0–7, or the fields overwrite each other.
		/// </summary>
		internal void Write(ByteBuffer a, int b)
		{
			// A Winner of -1 shifted left by 3 would set every high bit and corrupt Flags and
			// Bracket in the packed byte.
			Assert.IsTrue(this.Winner != -1, string.Empty);
			// Example: Flags 3, Winner 1, Bracket 2 pack to 3 + 8 + 64 = 75.
			int packed = (int)this.Flags + ((int)this.Winner << 3) + ((int)this.Bracket << 5);
			a.WriteByte((byte)packed, 0, true);
			for (int j = 0; j < b; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					a.WriteSByte((int)this.Score[j][k], 0, true);
				}
			}
		}

		internal void Read(ByteBuffer a, int b)
		{
			// Undoes Write's packing. From 75: 75 & 7 = 3 for Flags, (75 >> 3) & 3 = 1 for Winner,
			// (75 >> 5) & 7 = 2 for Bracket.
			int num = a.ReadByte(0, true);
			this.Flags = (Draw2.Match2.MatchFlags)(num & 7);
			this.Winner = (sbyte)(num >> 3 & 3);
			this.Bracket = (sbyte)(num >> 5 & 7);
			// Every score cell is set to -1 first, so sets past b read as -1 instead of keeping
			// values from before.
			ArrayFactory.FillJagged<sbyte>(this.Score, -1);
			for (int i = 0; i < b; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					this.Score[i][j] = a.ReadSByte(0, true);
				}
			}
			// The two decoded Winner bits give 0–3, so this check holds after the unpacking above.
			Assert.IsTrue(this.Winner != -1, string.Empty);
		}

		/// <summary>
		/// Copies every field. Score rows are copied over this.Score.Length, so the source must
		/// have at least as many rows.
		/// </summary>
		internal void CopyFrom(Draw2.Match2 a)
		{
			this.Flags = a.Flags;
			ArrayFactory.bxm<short>(this.Player, a.Player, 0);
			this.Round = a.Round;
			this.Winner = a.Winner;
			this.Bracket = a.Bracket;
			for (int i = 0; i < this.Score.Length; i++)
			{
				ArrayFactory.bxm<sbyte>(this.Score[i], a.Score[i], 0);
			}
		}

		/// <summary>
		/// Round is not touched here and keeps its previous value.
		/// </summary>
		internal void Reset()
		{
			ArrayFactory.Fill<short>(this.Player, -1, -1);
			this.Winner = -1;
			this.Bracket = -1;
			// Every score cell and the flags are cleared, so a reused match keeps nothing of the
			// previous one (a played match writes only the sets it reached).
			this.Flags = 0;
			ArrayFactory.FillJagged<sbyte>(this.Score, -1);
		}
	}

	internal partial class Bracket
	{
		/// <summary>
		/// 130 matches. Player slots map two per match through SetPlayer and GetPlayer.
		/// </summary>
		internal Draw2.Match2[] Match = ArrayFactory.bwx<Draw2.Match2>(0x82);

		internal short[] Standings = new short[8];

		/// <summary>
		/// Indexed by player slot, using the same slot numbering as GetPlayer; FindPartner reads it
		/// that way.
		/// </summary>
		internal short[] Partner = new short[0x80];

		internal short[] Ground = new short[0x40];

		internal sbyte[] Seed = new sbyte[0x80];

		internal sbyte Phase;

		internal sbyte NbRound;

		internal sbyte Round;

		internal sbyte Group2;

		internal sbyte SetIndex;

		internal short NbMatch;

		internal short BnkNum;

		internal short Index;

		internal short Draw;

		internal short[][] Rank = ArrayFactory.bwy<short>(0x80, 2);

		internal Draw2.PairRecord[] Records;

		internal sbyte Year;

		internal bool Qualif
		{
			get
			{
				return this.HasFlag(Draw2.Bracket.BankFlags.Qualif);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.Bracket.BankFlags.Qualif);
				}
				else
				{
					this.ClearFlag(Draw2.Bracket.BankFlags.Qualif);
				}
			}
		}

		/// <summary>
		/// Exposes the Competition flag as 0 or 1. The setter treats any nonzero value as set, so
		/// assigning 5 sets the flag and the getter then returns 1.
		/// </summary>
		internal int Competition
		{
			get
			{
				return (!this.HasFlag(Draw2.Bracket.BankFlags.Competition)) ? 0 : 1;
			}
			set
			{
				if (value != 0)
				{
					this.Set(Draw2.Bracket.BankFlags.Competition);
				}
				else
				{
					this.ClearFlag(Draw2.Bracket.BankFlags.Competition);
				}
			}
		}

		internal bool HasFlag(Draw2.Bracket.BankFlags a)
		{
			return (this.Flags & a) != 0;
		}

		internal void Set(Draw2.Bracket.BankFlags a)
		{
			this.Flags |= a;
		}

		internal void ClearFlag(Draw2.Bracket.BankFlags a)
		{
			this.Flags &= ~a;
		}

		/// <summary>
		/// Writes all matches through Match2.Save, then the arrays and scalars, and finally Year
		/// and Flags. It returns 1, the version at which Load starts reading Year and Flags.
		/// </summary>
		internal int Save(DataFile a)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Save(a);
			}
			for (int j = 0; j < this.Standings.Length; j++)
			{
				a.WriteInt16(this.Standings[j]);
			}
			for (int k = 0; k < this.Partner.Length; k++)
			{
				a.WriteInt16(this.Partner[k]);
			}
			for (int l = 0; l < this.Ground.Length; l++)
			{
				a.WriteInt16(this.Ground[l]);
			}
			for (int m = 0; m < this.Seed.Length; m++)
			{
				a.WriteSByte(this.Seed[m]);
			}
			a.WriteSByte(this.Phase);
			a.WriteSByte(this.NbRound);
			a.WriteSByte(this.Round);
			a.WriteSByte(this.Group2);
			a.WriteSByte(this.SetIndex);
			a.WriteInt16(this.NbMatch);
			a.WriteInt16(this.BnkNum);
			a.WriteInt16(this.Index);
			a.WriteInt16(this.Draw);
			for (int n = 0; n < this.Rank.Length; n++)
			{
				for (int num = 0; num < this.Rank[n].Length; num++)
				{
					a.WriteInt16(this.Rank[n][num]);
				}
			}
			a.WriteSByte(this.Year);
			a.WriteByte((byte)this.Flags);
			return 1;
		}

		/// <summary>
		/// Mirrors Save's order and forwards the version b to each Match2.Load. For b = 0, Year and
		/// Flags are not in the data and keep whatever values they had.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Load(a, b);
			}
			for (int j = 0; j < this.Standings.Length; j++)
			{
				this.Standings[j] = a.ReadInt16();
			}
			for (int k = 0; k < this.Partner.Length; k++)
			{
				this.Partner[k] = a.ReadInt16();
			}
			for (int l = 0; l < this.Ground.Length; l++)
			{
				this.Ground[l] = a.ReadInt16();
			}
			for (int m = 0; m < this.Seed.Length; m++)
			{
				this.Seed[m] = a.ReadSByte();
			}
			this.Phase = a.ReadSByte();
			this.NbRound = a.ReadSByte();
			this.Round = a.ReadSByte();
			this.Group2 = a.ReadSByte();
			this.SetIndex = a.ReadSByte();
			this.NbMatch = a.ReadInt16();
			this.BnkNum = a.ReadInt16();
			this.Index = a.ReadInt16();
			this.Draw = a.ReadInt16();
			for (int n = 0; n < this.Rank.Length; n++)
			{
				for (int num = 0; num < this.Rank[n].Length; num++)
				{
					this.Rank[n][num] = a.ReadInt16();
				}
			}
			if (b >= 1)
			{
				this.Year = a.ReadSByte();
				this.Flags = (Draw2.Bracket.BankFlags)a.ReadByte();
			}
		}

		/// <summary>
		/// Slot a lives in match a &gt;&gt; 1 on side a &amp; 1; slot 5 goes to Match[2].Player[1].
		/// The player number is truncated to short.
		/// </summary>
		internal void SetPlayer(int a, int b)
		{
			this.Match[a >> 1].Player[a & 1] = (short)b;
		}

		internal int GetPlayer(int a)
		{
			return (int)this.Match[a >> 1].Player[a & 1];
		}

		/// <summary>
		/// Scans slots 0 through Standings[1] * 2 - 1 and returns the Partner entry of the first
		/// slot holding player a. With Standings[1] = 16, 32 slots are checked. If a player appears
		/// twice, the first slot wins; if the player is not found, the result is -1.
		/// </summary>
		internal int FindPartner(int a)
		{
			for (int i = 0; i < (int)(this.Standings[1] * 2); i++)
			{
				if ((int)this.Match[i >> 1].Player[i & 1] == a)
				{
					return (int)this.Partner[i];
				}
			}
			return -1;
		}

		/// <summary>
		/// BnkNum indexes WorldTour.Banks, whose Category then indexes Categories. Reset leaves
		/// BnkNum at -1, so a bank must be assigned before this is called.
		/// </summary>
		internal Draw2.TournamentCategory GetTournament()
		{
			return CGame.WorldTour.Categories[(int)CGame.WorldTour.Banks[(int)this.BnkNum].Category];
		}

		/// <summary>
		/// Clears BnkNum, SetIndex, every match and the seeds. Standings, Partner, Ground, Rank,
		/// Phase and the round counters keep their values.
		/// </summary>
		internal void Reset()
		{
			this.BnkNum = -1;
			this.SetIndex = -1;
			int num = this.Match.Length;
			for (int i = 0; i < num; i++)
			{
				this.Match[i].Reset();
			}
			ArrayFactory.Fill<sbyte>(this.Seed, -1, -1);
		}
	}

	internal class RankEntry
	{
		internal byte Tier;

		internal short Pos;

		internal short PrevPos;

		internal short PrevRank;

		internal ushort TotalPoint;

		internal ushort BestPoint;

		public RankEntry()
		{
		}

		/// <summary>
		/// Field order Tier, Pos, PrevPos, PrevRank, TotalPoint, BestPoint must match Load. The
		/// version argument b is not used by Load.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteByte(this.Tier);
			a.WriteInt16(this.Pos);
			a.WriteInt16(this.PrevPos);
			a.WriteInt16(this.PrevRank);
			a.WriteUInt16(this.TotalPoint);
			a.WriteUInt16(this.BestPoint);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Tier = a.ReadByte();
			this.Pos = a.ReadInt16();
			this.PrevPos = a.ReadInt16();
			this.PrevRank = a.ReadInt16();
			this.TotalPoint = a.ReadUInt16();
			this.BestPoint = a.ReadUInt16();
		}
	}

	internal class PerformanceLog
	{
		internal int Gain;

		internal short[] Wins = new short[10];

		internal short[] Losses = new short[10];

		internal byte[] Streaks = new byte[10];

		public PerformanceLog()
		{
		}

		internal void Clear()
		{
			this.Gain = 0;
			ArrayFactory.bxh<short>(this.Wins);
			ArrayFactory.bxh<short>(this.Losses);
			ArrayFactory.bxh<byte>(this.Streaks);
		}

		/// <summary>
		/// For each of the ten indexes, one win, one loss and one streak are written together
		/// rather than array by array. Load reads them back the same way, and the fixed loop bound
		/// of 10 matches the array sizes.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt32(this.Gain);
			for (int i = 0; i < 10; i++)
			{
				a.WriteInt16(this.Wins[i]);
				a.WriteInt16(this.Losses[i]);
				a.WriteByte(this.Streaks[i]);
			}
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Gain = a.ReadInt32();
			for (int i = 0; i < 10; i++)
			{
				this.Wins[i] = a.ReadInt16();
				this.Losses[i] = a.ReadInt16();
				this.Streaks[i] = a.ReadByte();
			}
		}
	}

	internal partial class CompetSlot
	{
		internal Draw2.RankEntry[][] Rank = ArrayFactory.bwy<Draw2.RankEntry>(2, 2);

		internal Draw2.PerformanceLog[][] RoundStats = ArrayFactory.bwy<Draw2.PerformanceLog>(2, 2);

		/// <summary>
		/// Indexed like Rank and RoundStats. Save writes the three values for each (i, j) cell next
		/// to each other.
		/// </summary>
		internal sbyte[,] Outcomes = new sbyte[2, 2];

		internal sbyte Form;

		internal sbyte LostRound;

		internal sbyte Seed;

		internal float Reputation;

		internal short BestRank;

		internal byte Tenure;

		internal sbyte Seniority;

		/// <summary>
		/// Qualified through DisplayFlag are boolean views of Outcome bits in Flags, using the same
		/// set-or-clear pattern as Match2.
		/// </summary>
		internal bool Qualified
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.Qualified);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.Qualified);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.Qualified);
				}
			}
		}

		internal bool Wildcard
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.Wildcard);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.Wildcard);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.Wildcard);
				}
			}
		}

		internal bool RealWin
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.RealWin);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.RealWin);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.RealWin);
				}
			}
		}

		internal bool Playing
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.Playing);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.Playing);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.Playing);
				}
			}
		}

		internal bool EnteredTournament
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.EnteredTournament);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.EnteredTournament);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.EnteredTournament);
				}
			}
		}

		internal bool CareerArchived
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.CareerArchived);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.CareerArchived);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.CareerArchived);
				}
			}
		}

		internal bool DisplayFlag
		{
			get
			{
				return this.HasFlag(Draw2.CompetSlot.Outcome.DisplayFlag);
			}
			set
			{
				if (value)
				{
					this.Set(Draw2.CompetSlot.Outcome.DisplayFlag);
				}
				else
				{
					this.ClearFlag(Draw2.CompetSlot.Outcome.DisplayFlag);
				}
			}
		}

		internal bool HasFlag(Draw2.CompetSlot.Outcome a)
		{
			return (this.Flags & a) != 0;
		}

		internal void Set(Draw2.CompetSlot.Outcome a)
		{
			this.Flags |= a;
		}

		internal void ClearFlag(Draw2.CompetSlot.Outcome a)
		{
			this.Flags &= ~a;
		}

		/// <summary>
		/// Writes three sbytes, then for each of the 2×2 cells a RankEntry, a PerformanceLog and an
		/// outcome byte, then the scalars and Flags. It returns 1 as the format version.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteSByte(this.Form);
			a.WriteSByte(this.LostRound);
			a.WriteSByte(this.Seed);
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					this.Rank[i][j].Save(a);
					this.RoundStats[i][j].Save(a);
					a.WriteSByte(this.Outcomes[i, j]);
				}
			}
			a.WriteFloat(this.Reputation);
			a.WriteInt16(this.BestRank);
			a.WriteByte(this.Tenure);
			a.WriteSByte(this.Seniority);
			a.WriteByte((byte)this.Flags);
			return 1;
		}

		/// <summary>
		/// Walks Rank's own lengths, which lines up with Save's fixed 2×2 loop only while Rank
		/// stays 2×2. Flags is read only for b &gt;= 1; older data leaves Flags as it was.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			this.Form = a.ReadSByte();
			this.LostRound = a.ReadSByte();
			this.Seed = a.ReadSByte();
			for (int i = 0; i < this.Rank.Length; i++)
			{
				for (int j = 0; j < this.Rank[i].Length; j++)
				{
					this.Rank[i][j].Load(a, b);
					this.RoundStats[i][j].Load(a, b);
					this.Outcomes[i, j] = a.ReadSByte();
				}
			}
			this.Reputation = a.ReadFloat();
			this.BestRank = a.ReadInt16();
			this.Tenure = a.ReadByte();
			this.Seniority = a.ReadSByte();
			if (b >= 1)
			{
				this.Flags = (Draw2.CompetSlot.Outcome)a.ReadByte();
			}
		}
	}

	internal partial class Stage
	{
		/// <summary>
		/// Up to four players plus country, ground, seed and bye. It is persisted only as part of
		/// Stage.
		/// </summary>
		internal class TeamEntry
		{
			internal short[] Player = new short[4];

			internal short Country;

			internal short Ground;

			internal sbyte Seed;

			internal bool HasBye;

			internal int Save(DataFile a)
			{
				for (int i = 0; i < this.Player.Length; i++)
				{
					a.WriteInt16(this.Player[i]);
				}
				a.WriteInt16(this.Country);
				a.WriteInt16(this.Ground);
				a.WriteSByte(this.Seed);
				a.WriteBool(this.HasBye);
				return 0;
			}

			internal void Load(DataFile a, int b)
			{
				for (int i = 0; i < this.Player.Length; i++)
				{
					this.Player[i] = a.ReadInt16();
				}
				this.Country = a.ReadInt16();
				this.Ground = a.ReadInt16();
				this.Seed = a.ReadSByte();
				this.HasBye = a.ReadBool();
			}

			/// <summary>
			/// Marks the team as empty with -1 values. Ground and HasBye keep their previous
			/// values.
			/// </summary>
			internal void Reset()
			{
				this.Country = -1;
				this.Seed = -1;
				ArrayFactory.Fill<short>(this.Player, -1, -1);
			}
		}

		internal Draw2.Match2[] Match;

		internal short[] TopSeeds;

		internal short[] Placings;

		internal Draw2.Stage.TeamEntry[] Team;

		internal int Round;

		internal int NbRound;

		internal int SetCount;

		internal short[][] TeamScores;

		internal Draw2.Match2[][] TeamMatches;

		internal short[][] TeamPoints;

		/// <summary>
		/// TeamMatches and TeamPoints get MaxYear2 - 1 rows. The saved layout therefore depends on
		/// MaxYear2: changing it changes how many records Save writes and Load expects.
		/// </summary>
		public Stage()
		{
			this.Match = ArrayFactory.bwx<Draw2.Match2>(0x80);
			this.TopSeeds = new short[8];
			this.Placings = new short[7];
			this.Team = ArrayFactory.bwx<Draw2.Stage.TeamEntry>(0x80);
			this.Roles = new Draw2.Stage.TeamRole[2];
			this.TeamScores = ArrayFactory.bwy<short>(2, 0x80);
			this.TeamMatches = ArrayFactory.bwy<Draw2.Match2>(Draw2.MaxYear2 - 1, 0x80);
			this.TeamPoints = ArrayFactory.bwy<short>(Draw2.MaxYear2 - 1, 0x80);
		}

		/// <summary>
		/// Order: matches, TopSeeds, Placings, teams, Round/NbRound/SetCount as int32, Roles as
		/// sbyte, TeamScores, TeamMatches, TeamPoints. Load must follow exactly this order.
		/// </summary>
		internal int Save(DataFile a)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Save(a);
			}
			for (int j = 0; j < this.TopSeeds.Length; j++)
			{
				a.WriteInt16(this.TopSeeds[j]);
			}
			for (int k = 0; k < this.Placings.Length; k++)
			{
				a.WriteInt16(this.Placings[k]);
			}
			for (int l = 0; l < this.Team.Length; l++)
			{
				this.Team[l].Save(a);
			}
			a.WriteInt32(this.Round);
			a.WriteInt32(this.NbRound);
			a.WriteInt32(this.SetCount);
			// Each role is cast to sbyte, so TeamRole values must fit in -128 to 127 to survive a
			// round trip.
			for (int m = 0; m < this.Roles.Length; m++)
			{
				a.WriteSByte((sbyte)this.Roles[m]);
			}
			for (int n = 0; n < this.TeamScores.Length; n++)
			{
				for (int num = 0; num < this.TeamScores[n].Length; num++)
				{
					a.WriteInt16(this.TeamScores[n][num]);
				}
			}
			for (int num2 = 0; num2 < this.TeamMatches.Length; num2++)
			{
				for (int num3 = 0; num3 < this.TeamMatches[num2].Length; num3++)
				{
					this.TeamMatches[num2][num3].Save(a);
				}
			}
			for (int num4 = 0; num4 < this.TeamPoints.Length; num4++)
			{
				for (int num5 = 0; num5 < this.TeamPoints[num4].Length; num5++)
				{
					a.WriteInt16(this.TeamPoints[num4][num5]);
				}
			}
			return 0;
		}

		/// <summary>
		/// Forwards the version b to every Match2 and TeamEntry load.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			for (int i = 0; i < this.Match.Length; i++)
			{
				this.Match[i].Load(a, b);
			}
			for (int j = 0; j < this.TopSeeds.Length; j++)
			{
				this.TopSeeds[j] = a.ReadInt16();
			}
			for (int k = 0; k < this.Placings.Length; k++)
			{
				this.Placings[k] = a.ReadInt16();
			}
			for (int l = 0; l < this.Team.Length; l++)
			{
				this.Team[l].Load(a, b);
			}
			this.Round = a.ReadInt32();
			this.NbRound = a.ReadInt32();
			this.SetCount = a.ReadInt32();
			for (int m = 0; m < this.Roles.Length; m++)
			{
				this.Roles[m] = (Draw2.Stage.TeamRole)a.ReadSByte();
			}
			for (int n = 0; n < this.TeamScores.Length; n++)
			{
				for (int num = 0; num < this.TeamScores[n].Length; num++)
				{
					this.TeamScores[n][num] = a.ReadInt16();
				}
			}
			for (int num2 = 0; num2 < this.TeamMatches.Length; num2++)
			{
				for (int num3 = 0; num3 < this.TeamMatches[num2].Length; num3++)
				{
					this.TeamMatches[num2][num3].Load(a, b);
				}
			}
			for (int num4 = 0; num4 < this.TeamPoints.Length; num4++)
			{
				for (int num5 = 0; num5 < this.TeamPoints[num4].Length; num5++)
				{
					this.TeamPoints[num4][num5] = a.ReadInt16();
				}
			}
		}
	}

	internal class Record
	{
		internal byte Win;

		internal byte Loss;

		internal sbyte Streak;

		public Record()
		{
		}

		/// <summary>
		/// Win, Loss and Streak all end at zero. The temporaries num and b only carry that zero.
		/// </summary>
		internal void Reset()
		{
			int num;
			byte b;
			this.Loss = (byte)(num = 0);
			this.Win = b = (byte)num;
			this.Streak = 0;
		}
	}

	internal class Pairing
	{
		internal sbyte Tier;

		internal short BestPos;

		internal short BestPoints;

		internal short Pos;

		internal short PrevPos;

		internal ushort TotalPoint;

		internal ushort PeakPoint;

		public Pairing()
		{
		}

		internal int Save(DataFile a)
		{
			a.WriteSByte(this.Tier);
			a.WriteInt16(this.BestPos);
			a.WriteInt16(this.BestPoints);
			a.WriteInt16(this.Pos);
			a.WriteInt16(this.PrevPos);
			a.WriteUInt16(this.TotalPoint);
			a.WriteUInt16(this.PeakPoint);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Tier = a.ReadSByte();
			this.BestPos = a.ReadInt16();
			this.BestPoints = a.ReadInt16();
			this.Pos = a.ReadInt16();
			this.PrevPos = a.ReadInt16();
			this.TotalPoint = a.ReadUInt16();
			this.PeakPoint = a.ReadUInt16();
		}

		/// <summary>
		/// Only BestPos and BestPoints are set to -1. Tier, positions and point totals keep their
		/// values.
		/// </summary>
		internal void Reset()
		{
			int num;
			this.BestPoints = (short)(num = -1);
			this.BestPos = (short)num;
		}

		/// <summary>
		/// Copies all seven fields; a null source throws NullReferenceException.
		/// </summary>
		internal void CopyFrom(Draw2.Pairing a)
		{
			this.Tier = a.Tier;
			this.BestPos = a.BestPos;
			this.BestPoints = a.BestPoints;
			this.Pos = a.Pos;
			this.PrevPos = a.PrevPos;
			this.TotalPoint = a.TotalPoint;
			this.PeakPoint = a.PeakPoint;
		}
	}

	internal class ProgressCounters
	{
		internal int SeasonCount;

		internal int TrnNum;

		internal int TotalCount;

		internal bool HumanPlayed;

		public ProgressCounters()
		{
		}

		/// <summary>
		/// Field order SeasonCount, TrnNum, TotalCount, HumanPlayed must match Load.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt32(this.SeasonCount);
			a.WriteInt32(this.TrnNum);
			a.WriteInt32(this.TotalCount);
			a.WriteBool(this.HumanPlayed);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.SeasonCount = a.ReadInt32();
			this.TrnNum = a.ReadInt32();
			this.TotalCount = a.ReadInt32();
			this.HumanPlayed = a.ReadBool();
		}
	}

	internal class Calendar2
	{
		internal int Week;

		internal int DayOfWeek;

		internal int WeekOffset;

		internal int StartYear;

		internal int Difficulty;

		internal int StartWeek;

		internal int StartMonth;

		internal int EndYear;

		internal int EndDay;

		internal bool IsLeap;

		internal bool IsPaused;

		internal uint TickCount;

		internal ushort LastWeek;

		internal ushort ReportWeek;

		internal byte Phase;

		public Calendar2()
		{
		}

		/// <summary>
		/// Fifteen fields in a fixed order; Load reads them back in the same sequence and ignores
		/// b.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt32(this.Week);
			a.WriteInt32(this.DayOfWeek);
			a.WriteInt32(this.WeekOffset);
			a.WriteInt32(this.StartYear);
			a.WriteInt32(this.Difficulty);
			a.WriteInt32(this.StartWeek);
			a.WriteInt32(this.StartMonth);
			a.WriteInt32(this.EndYear);
			a.WriteInt32(this.EndDay);
			a.WriteBool(this.IsLeap);
			a.WriteBool(this.IsPaused);
			a.WriteUInt32(this.TickCount);
			a.WriteUInt16(this.LastWeek);
			a.WriteUInt16(this.ReportWeek);
			a.WriteByte(this.Phase);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Week = a.ReadInt32();
			this.DayOfWeek = a.ReadInt32();
			this.WeekOffset = a.ReadInt32();
			this.StartYear = a.ReadInt32();
			this.Difficulty = a.ReadInt32();
			this.StartWeek = a.ReadInt32();
			this.StartMonth = a.ReadInt32();
			this.EndYear = a.ReadInt32();
			this.EndDay = a.ReadInt32();
			this.IsLeap = a.ReadBool();
			this.IsPaused = a.ReadBool();
			this.TickCount = a.ReadUInt32();
			this.LastWeek = a.ReadUInt16();
			this.ReportWeek = a.ReadUInt16();
			this.Phase = a.ReadByte();
		}

		/// <summary>
		/// The year is StartYear + WeekOffset, plus one once Week has reached 52, but only while
		/// WeekOffset is below MaxYear2. With StartYear 10 and WeekOffset 2: Week 51 gives 12, and
		/// Week 52 gives 13 when MaxYear2 is above 2.
		/// </summary>
		internal int GetYear()
		{
			int num = this.WeekOffset + this.StartYear;
			if (this.Week >= 52 && this.WeekOffset < Draw2.MaxYear2)
			{
				num++;
			}
			return num;
		}

		/// <summary>The week counted from the career start (52 a year): the stamp coach records keep.</summary>
		internal int btp
		{
			get
			{
				return this.WeekOffset * 52 + this.Week;
			}
		}

		/// <summary>The career's tick count, as the 8 hex digits that name its match log.</summary>
		internal uint btt
		{
			get
			{
				return this.TickCount;
			}
		}

		/// <summary>
		/// Week 0 after the first year counts as week 52 of the year before. WeekOffset 3, Week 0
		/// gives 52; WeekOffset 0, Week 0 gives 0; Week 7 gives 7.
		/// </summary>
		internal void UpdateLastWeek()
		{
			this.LastWeek = (ushort)((this.Week == 0 && this.WeekOffset != 0) ? 52 : this.Week);
		}
	}

	internal class MenuState
	{
		/// <summary>The Mode of a normal game (Draw2 resets Mode to it); other modes only allow a trial save.</summary>
		internal const int Normal = 0;

		internal int Mode;

		internal int Compet;

		internal int Variant;

		internal bool IsActive;

		public MenuState()
		{
		}

		internal void CopyFrom(Draw2.MenuState a)
		{
			this.Mode = a.Mode;
			this.Compet = a.Compet;
			this.Variant = a.Variant;
			this.IsActive = a.IsActive;
		}

		/// <summary>
		/// Unlike the other records, Save returns nothing and Load takes no version.
		/// TournamentHeader saves this in the middle of its own record, so any change here shifts
		/// every later field there.
		/// </summary>
		internal void Save(DataFile a)
		{
			a.WriteInt32(this.Mode);
			a.WriteInt32(this.Compet);
			a.WriteInt32(this.Variant);
			a.WriteBool(this.IsActive);
		}

		internal void Load(DataFile a)
		{
			this.Mode = a.ReadInt32();
			this.Compet = a.ReadInt32();
			this.Variant = a.ReadInt32();
			this.IsActive = a.ReadBool();
		}
	}

	internal partial class TournamentHeader
	{
		internal string Label;

		internal string Name;

		internal string ShortName;

		internal string Subtitle;

		internal bool Qualif;

		internal bool Wta;

		internal sbyte Round;

		internal sbyte Stage;

		internal sbyte Week;

		internal sbyte Day;

		internal sbyte Period;

		internal short TrnBnkNum;

		internal short Seeding;

		internal short Prize;

		internal short Tier;

		internal short Level;

		internal short MinPlayer;

		internal short LastYear;

		internal short NbSets;

		internal short MaxPlayer;

		internal short FirstYear;

		internal short MaxYear;

		internal short YearSpan;

		internal System.DateTime Time;

		internal Draw2.MenuState ModeInfo = new Draw2.MenuState();

		internal uint Seed1;

		internal uint Seed2;

		/// <summary>
		/// Strings become empty, Tier 0 and TrnBnkNum -1; all other fields keep their values.
		/// </summary>
		internal void Clear()
		{
			this.Label = (this.Name = (this.ShortName = (this.Subtitle = string.Empty)));
			this.Tier = 0;
			this.TrnBnkNum = -1;
		}

		internal int GetVersion()
		{
			return 1;
		}

		/// <summary>
		/// A negative b means the current version. Passing b = 0 leaves out YearSpan to write the
		/// older layout. The method returns GetVersion() whatever b was.
		/// </summary>
		internal int Save(DataFile a, int b)
		{
			if (b < 0)
			{
				b = this.GetVersion();
			}
			a.WriteString(this.Label);
			a.WriteString(this.Name);
			a.WriteString(this.ShortName);
			a.WriteString(this.Subtitle);
			a.WriteBool(this.Qualif);
			a.WriteBool(this.Wta);
			a.WriteSByte(this.Round);
			a.WriteSByte(this.Stage);
			a.WriteSByte(this.Week);
			a.WriteSByte(this.Day);
			a.WriteSByte(this.Period);
			a.WriteInt16(this.TrnBnkNum);
			a.WriteInt16(this.Seeding);
			a.WriteInt16(this.Prize);
			a.WriteInt16(this.Tier);
			a.WriteInt16(this.Level);
			a.WriteInt16(this.MinPlayer);
			a.WriteInt16(this.LastYear);
			a.WriteInt16(this.NbSets);
			a.WriteInt16(this.MaxPlayer);
			a.WriteInt16(this.FirstYear);
			a.WriteInt16(this.MaxYear);
			// Only the tick count is stored. Load rebuilds the value with new DateTime(ticks),
			// whose Kind is Unspecified.
			a.WriteLong(this.Time.Ticks);
			this.ModeInfo.Save(a);
			a.WriteSByte((sbyte)this.GameMode);
			a.WriteUInt32(this.Seed1);
			a.WriteUInt32(this.Seed2);
			if (b >= 1)
			{
				a.WriteInt16(this.YearSpan);
			}
			return this.GetVersion();
		}

		/// <summary>
		/// Data at version 0 has no YearSpan, so it is derived; LastYear 30 and FirstYear 25 give
		/// 5.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			this.Label = a.ReadString();
			this.Name = a.ReadString();
			this.ShortName = a.ReadString();
			this.Subtitle = a.ReadString();
			this.Qualif = a.ReadBool();
			this.Wta = a.ReadBool();
			this.Round = a.ReadSByte();
			this.Stage = a.ReadSByte();
			this.Week = a.ReadSByte();
			this.Day = a.ReadSByte();
			this.Period = a.ReadSByte();
			this.TrnBnkNum = a.ReadInt16();
			this.Seeding = a.ReadInt16();
			this.Prize = a.ReadInt16();
			this.Tier = a.ReadInt16();
			this.Level = a.ReadInt16();
			this.MinPlayer = a.ReadInt16();
			this.LastYear = a.ReadInt16();
			this.NbSets = a.ReadInt16();
			this.MaxPlayer = a.ReadInt16();
			this.FirstYear = a.ReadInt16();
			this.MaxYear = a.ReadInt16();
			this.Time = new System.DateTime(a.ReadLong());
			this.ModeInfo.Load(a);
			this.GameMode = (Draw2.GameModeKind)a.ReadSByte();
			this.Seed1 = a.ReadUInt32();
			this.Seed2 = a.ReadUInt32();
			if (b >= 1)
			{
				this.YearSpan = a.ReadInt16();
			}
			else
			{
				this.YearSpan = (short)(this.LastYear - this.FirstYear);
			}
		}
	}

	internal class PlayerSkills
	{
		internal short Phase;

		internal short TourNum;

		/// <summary>
		/// 42 entries, paired index for index with Trend.
		/// </summary>
		internal float[] Skill = new float[0x2a];

		internal float[] Trend = new float[0x2a];

		internal float MinSkill;

		internal float MaxSkill;

		public PlayerSkills()
		{
		}

		/// <summary>
		/// Skill and Trend are interleaved per index; Load reads them back in the same pairs.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt16(this.Phase);
			a.WriteInt16(this.TourNum);
			for (int i = 0; i < 0x2a; i++)
			{
				a.WriteFloat(this.Skill[i]);
				a.WriteFloat(this.Trend[i]);
			}
			a.WriteFloat(this.MinSkill);
			a.WriteFloat(this.MaxSkill);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Phase = a.ReadInt16();
			this.TourNum = a.ReadInt16();
			for (int i = 0; i < 0x2a; i++)
			{
				this.Skill[i] = a.ReadFloat();
				this.Trend[i] = a.ReadFloat();
			}
			this.MinSkill = a.ReadFloat();
			this.MaxSkill = a.ReadFloat();
		}

		/// <summary>
		/// Sets Phase to 0 and TourNum to -1. Skill, Trend and the min/max bounds are not touched.
		/// </summary>
		internal void Reset()
		{
			this.Phase = 0;
			this.TourNum = -1;
		}
	}

	internal class RoundResult
	{
		internal short Pos;

		internal short Points;

		internal short Bonus;

		internal sbyte Penalty;

		public RoundResult()
		{
		}

		/// <summary>
		/// Order Pos, Points, Bonus, Penalty must match Load.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt16(this.Pos);
			a.WriteInt16(this.Points);
			a.WriteInt16(this.Bonus);
			a.WriteSByte(this.Penalty);
			return 0;
		}

		internal void Load(DataFile a, int b)
		{
			this.Pos = a.ReadInt16();
			this.Points = a.ReadInt16();
			this.Bonus = a.ReadInt16();
			this.Penalty = a.ReadSByte();
		}
	}

	internal class ResultsGrid
	{
		internal short Count;

		internal Draw2.RoundResult[][][] Results = ArrayFactory.CreateJagged3D<Draw2.RoundResult>(0x34, 2, 2);

		public ResultsGrid()
		{
		}

		/// <summary>
		/// Count is written first, then every result cell found by walking the array lengths. Count
		/// does not limit how many cells are written.
		/// </summary>
		internal int Save(DataFile a)
		{
			a.WriteInt16(this.Count);
			for (int i = 0; i < this.Results.Length; i++)
			{
				for (int j = 0; j < this.Results[i].Length; j++)
				{
					for (int k = 0; k < this.Results[i][j].Length; k++)
					{
						this.Results[i][j][k].Save(a);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads into result objects that must already exist in every cell.
		/// </summary>
		internal void Load(DataFile a, int b)
		{
			this.Count = a.ReadInt16();
			for (int i = 0; i < this.Results.Length; i++)
			{
				for (int j = 0; j < this.Results[i].Length; j++)
				{
					for (int k = 0; k < this.Results[i][j].Length; k++)
					{
						this.Results[i][j][k].Load(a, b);
					}
				}
			}
		}
	}

	internal class ResultsArchive
	{
		internal Draw2.ResultsGrid[] Grids;
	}

	internal class CountryInfo
	{
		/// <summary>
		/// A struct: Entries[i].Add updates the array element in place, but changes made to a copy
		/// held in a local variable are lost.
		/// </summary>
		internal struct Tally
		{
			internal int Total;

			internal int Passed;

			internal float Rate;

			/// <summary>
			/// Every result raises Total, and a result at or below TopCutoff also raises Passed.
			/// Adding 3, 10 and 11 gives Total 3 and Passed 2.
			/// </summary>
			internal void Add(int a)
			{
				this.Total++;
				if (a <= TopCutoff)
				{
					this.Passed++;
				}
			}

			/// <summary>
			/// With Total 3 and Passed 2, Rate becomes 2 / 3 ≈ 0.667. With Total 0, Rate keeps its
			/// previous value instead of becoming NaN from 0 / 0.
			/// </summary>
			internal void ComputeRate()
			{
				if (this.Total > 0)
				{
					this.Rate = (float)this.Passed / (float)this.Total;
				}
			}
		}

		/// <summary>
		/// Inclusive cutoff used by Tally.Add: a value of exactly 10 counts as passed.
		/// </summary>
		internal const int TopCutoff = 10;

		internal string Title;

		internal string Notes;

		internal string Code;

		internal sbyte Zone;

		internal sbyte Region;

		internal bool IsOpen;

		internal bool Winner;

		internal short Ranking;

		internal short Rounds;

		internal Draw2.CountryInfo.Tally[] Entries = new Draw2.CountryInfo.Tally[2];
	}

	/// <summary>
	/// Data only, with no persistence or logic of its own.
	/// </summary>
	internal class PlayerProfile
	{
		internal class LevelEntry
		{
			internal sbyte Num;

			internal sbyte Level;
		}

		internal byte Num;

		internal byte Weight;

		internal byte IrMin;

		internal byte IrMax;

		internal byte NbWeekMin;

		internal byte NbWeekMax;

		internal float PlayEfficiency;

		internal Draw2.PlayerProfile.LevelEntry[] Levels;
	}
}
