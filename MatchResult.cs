internal partial class MatchResult
{
	internal short Seed;

	internal short Partner;

	internal sbyte LostRound;

	internal int Gain;

	/// <summary>
	/// Points, Pos and Outcomes are 2x2 grids; Save and Load walk them cell by cell, writing or
	/// reading all three values for one cell before moving to the next.
	/// </summary>
	internal short[][] Points = ArrayFactory.bwy<short>(2, 2);

	internal short[][] Pos = ArrayFactory.bwy<short>(2, 2);

	internal sbyte[][] Outcomes = ArrayFactory.bwy<sbyte>(2, 2);

	internal void Set(DrawFlag flag)
	{
		bsc = (DrawFlag)((byte)bsc | (byte)flag);
	}

	/// <summary>
	/// Shifts the flag left by the phase value so that each phase gets its own bits in bsc; for
	/// example, flag value 1 at phase 2 sets the bit worth 4.
	/// </summary>
	internal void Set(DrawFlag flag, DrawPhase phase)
	{
		bsc = (DrawFlag)((byte)bsc | (byte)((byte)flag << (int)phase));
	}

	internal void ClearFlag(DrawFlag flag)
	{
		bsc = (DrawFlag)((byte)bsc & (byte)(~(byte)flag));
	}

	internal void ClearFlagAt(DrawFlag flag, DrawPhase phase)
	{
		bsc = (DrawFlag)((byte)bsc & (byte)(~(byte)((byte)flag << (int)phase)));
	}

	/// <summary>
	/// Returns true if any bit of the given flag is set, so a flag made of several bits counts as
	/// present when only part of it is set.
	/// </summary>
	internal bool HasFlag(DrawFlag flag)
	{
		return !((byte)((byte)bsc & (byte)flag) == 0);
	}

	internal bool HasFlagAt(DrawFlag flag, DrawPhase phase)
	{
		return !((byte)((byte)bsc & (byte)((byte)flag << (int)phase)) == 0);
	}

	/// <summary>
	/// Writes the grid cells first, then Seed, Partner, the flag byte, LostRound and Gain; Load
	/// reads them back in exactly this order. It always returns 0.
	/// </summary>
	internal int Save(DataFile stream)
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				stream.WriteShort(Points[i][j]);
				stream.WriteShort(Pos[i][j]);
				stream.WriteSByte(Outcomes[i][j]);
			}
		}
		stream.WriteShort(Seed);
		stream.WriteShort(Partner);
		stream.WriteByte((byte)bsc);
		stream.WriteSByte(LostRound);
		stream.WriteInt(Gain);
		return 0;
	}

	internal void Load(DataFile stream, int version)
	{
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				Points[i][j] = stream.ReadShort();
				Pos[i][j] = stream.ReadShort();
				Outcomes[i][j] = stream.ReadSByte();
			}
		}
		Seed = stream.ReadShort();
		Partner = stream.ReadShort();
		bsc = (DrawFlag)stream.ReadByte();
		LostRound = stream.ReadSByte();
		Gain = stream.ReadInt();
	}

	/// <summary>
	/// Sets Seed, Partner and LostRound to -1 and zeroes the flags and grids, but leaves Gain
	/// unchanged.
	/// </summary>
	internal void Reset()
	{
		bsc = 0;
		ArrayFactory.ClearJagged<short>(Points);
		ArrayFactory.ClearJagged<short>(Pos);
		ArrayFactory.ClearJagged<sbyte>(Outcomes);
		Seed = -1;
		Partner = -1;
		LostRound = -1;
	}

	/// <summary>
	/// Copies every saved field from other, including the flag byte and Gain.
	/// </summary>
	internal void CopyFrom(MatchResult other)
	{
		ArrayFactory.bxm<short>(Points, other.Points, 0);
		ArrayFactory.bxm<short>(Pos, other.Pos, 0);
		ArrayFactory.bxm<sbyte>(Outcomes, other.Outcomes, 0);
		Seed = other.Seed;
		Partner = other.Partner;
		bsc = other.bsc;
		LostRound = other.LostRound;
		Gain = other.Gain;
	}
}
