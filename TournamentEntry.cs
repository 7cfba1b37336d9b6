/*
 * Holds one entry's per-tournament state and saves it in a fixed binary order. Six boolean
 * properties are packed as flags into bsc through HasFlag, Set and ClearFlag. Save and Load must
 * list the fields in the same order: the flag byte, Mode, two competition slots each followed by a
 * best rank, the partners, then the scalars. GetRank reads a position from a competition slot's
 * ranking table.
 */
using UnityEngine;

internal partial class TournamentEntry
{
	internal byte Mode;

	internal short Seed;

	internal sbyte Stage;

	internal sbyte Round;

	internal float Rating;

	internal short CurrentLocation;

	internal short TourNum;

	internal sbyte NbTrainingHour;

	internal sbyte Coaching;

	internal byte Fatigue;

	internal byte Morale;

	internal float Form;

	internal short TrainingSurface;

	/// <summary>
	/// Save loops a fixed two times, while Load loops over Compet.Length, so the two agree only
	/// while this array and BestRank hold two entries.
	/// </summary>
	internal Draw2.CompetSlot[] Compet = ArrayFactory.bwx<Draw2.CompetSlot>(2);

	internal short[] BestRank = new short[2];

	internal short[] Partner = new short[2];

	internal bool HasFlag(a flag)
	{
		return !((byte)((byte)bsc & (byte)flag) == 0);
	}

	internal void Set(a flag)
	{
		bsc = (a)((byte)bsc | (byte)flag);
	}

	internal void ClearFlag(a flag)
	{
		// Clears the flag's bits by ANDing with their complement, so other flags are left as they
		// were.
		bsc = (a)((byte)bsc & (byte)(~(byte)flag));
	}

	/// <summary>
	/// Always reports zero; no coach number is kept in this type.
	/// Only zero is accepted; any other value trips the assertion and is not stored.
	/// </summary>
	internal int CoachNum
	{
		get
		{
			return 0;
		}
		set
		{
			Assert.Check(value == 0, string.Empty);
		}
	}

	/// <summary>
	/// The getter tests the flag with HasFlag; setting true calls Set and setting false calls
	/// ClearFlag. The properties below follow the same pattern, each with its own flag.
	/// </summary>
	internal bool Human
	{
		get
		{
			return HasFlag(a.djv);
		}
		set
		{
			if (value)
			{
				Set(a.djv);
			}
			else
			{
				ClearFlag(a.djv);
			}
		}
	}

	internal bool Incapacitated
	{
		get
		{
			return HasFlag(a.ecl);
		}
		set
		{
			if (value)
			{
				Set(TournamentEntry.a.ecl);
			}
			else
			{
				ClearFlag(TournamentEntry.a.ecl);
			}
		}
	}

	internal bool InCoachCenter
	{
		get
		{
			return HasFlag(a.ecm);
		}
		set
		{
			if (value)
			{
				Set(a.ecm);
			}
			else
			{
				ClearFlag(a.ecm);
			}
		}
	}

	internal bool Active
	{
		get
		{
			return HasFlag(a.ecn);
		}
		set
		{
			if (value)
			{
				Set(a.ecn);
			}
			else
			{
				ClearFlag(a.ecn);
			}
		}
	}

	internal bool YearOff
	{
		get
		{
			return HasFlag(a.eco);
		}
		set
		{
			if (value)
			{
				Set(TournamentEntry.a.eco);
			}
			else
			{
				ClearFlag(TournamentEntry.a.eco);
			}
		}
	}

	internal bool LastYear
	{
		get
		{
			return HasFlag(a.ecp);
		}
		set
		{
			if (value)
			{
				Set(a.ecp);
			}
			else
			{
				ClearFlag(a.ecp);
			}
		}
	}

	internal bool WasHuman
	{
		get
		{
			return HasFlag(a.ecq);
		}
		set
		{
			if (value)
			{
				Set(TournamentEntry.a.ecq);
			}
			else
			{
				ClearFlag(TournamentEntry.a.ecq);
			}
		}
	}

	public override string ToString()
	{
		return TourNum.ToString();
	}

	/// <summary>
	/// Returns 1, whereas the Save methods of MatchResult and NamedTint return 0.
	/// </summary>
	internal int Save(DataFile stream)
	{
		stream.WriteByte((byte)bsc);
		stream.WriteByte(Mode);
		for (int i = 0; i < 2; i++)
		{
			Compet[i].Save(stream);
			stream.WriteShort(BestRank[i]);
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			stream.WriteShort(Partner[j]);
		}
		stream.WriteShort(Seed);
		stream.WriteSByte(Stage);
		stream.WriteSByte(Round);
		stream.WriteFloat(Rating);
		stream.WriteShort(CurrentLocation);
		stream.WriteShort(TourNum);
		stream.WriteSByte(NbTrainingHour);
		stream.WriteSByte(Coaching);
		stream.WriteByte(Fatigue);
		stream.WriteByte(Morale);
		stream.WriteFloat(Form);
		stream.WriteShort(TrainingSurface);
		return 1;
	}

	/// <summary>
	/// Must mirror Save field for field; version is only passed on to each competition slot's Load.
	/// </summary>
	internal void Load(DataFile stream, int version)
	{
		bsc = (a)stream.ReadByte();
		Mode = stream.ReadByte();
		for (int i = 0; i < Compet.Length; i++)
		{
			Compet[i].Load(stream, version);
			BestRank[i] = stream.ReadShort();
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			Partner[j] = stream.ReadShort();
		}
		Seed = stream.ReadShort();
		Stage = stream.ReadSByte();
		Round = stream.ReadSByte();
		Rating = stream.ReadFloat();
		CurrentLocation = stream.ReadShort();
		TourNum = stream.ReadShort();
		NbTrainingHour = stream.ReadSByte();
		Coaching = stream.ReadSByte();
		Fatigue = stream.ReadByte();
		Morale = stream.ReadByte();
		Form = stream.ReadFloat();
		TrainingSurface = stream.ReadShort();
	}

	/// <summary>
	/// Reads Pos from the first rank entry for the given type, for example GetRank(1, type) returns
	/// Compet[1].Rank[(int)type][0].Pos; index must be 0 or 1.
	/// </summary>
	internal int GetRank(int index, TourType type)
	{
		return Compet[index].Rank[(int)type][0].Pos;
	}
}
