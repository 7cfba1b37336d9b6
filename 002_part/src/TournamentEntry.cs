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

	internal Draw2.CompetSlot[] Compet = ArrayFactory.dj(2);

	internal short[] BestRank = new short[2];

	internal short[] Partner = new short[2];

	/// <summary>
	/// Flags share one byte, so each flag value must be a distinct bit that fits in eight bits.
	/// </summary>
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
		// The cast back to byte after negation keeps the mask within the flag byte.
		bsc = (a)((byte)bsc & (byte)(~(byte)flag));
	}

	/// <summary>
	/// Always reports zero; no coach number is kept in this type.
	/// </summary>
	internal int get_CoachNum()
	{
		return 0;
	}

	/// <summary>
	/// Only zero is accepted; any other value trips the assertion and is not stored.
	/// </summary>
	internal void set_CoachNum(int value)
	{
		Assert.bxt(value == 0, string.Empty);
	}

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

	internal bool get_Incapacitated()
	{
		return HasFlag(a.ecl);
	}

	internal void set_Incapacitated(bool value)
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

	internal bool get_YearOff()
	{
		return HasFlag(a.eco);
	}

	internal void set_YearOff(bool value)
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

	internal bool get_WasHuman()
	{
		return HasFlag(a.ecq);
	}

	internal void set_WasHuman(bool value)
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

	/// <summary>
	/// Shown by tour number rather than by name.
	/// </summary>
	public override string ToString()
	{
		return TourNum.ToString();
	}

	/// <summary>
	/// Field order here must match Load exactly; the stream carries no field tags, so any reorder
	/// or insertion shifts every later value.
	/// </summary>
	internal int Save(BinaryStream stream)
	{
		stream.ddz((byte)bsc);
		stream.ddz(Mode);
		// Two competition slots, each followed by its best rank; Load interleaves them the same
		// way.
		for (int i = 0; i < 2; i++)
		{
			Compet[i].Save(stream);
			stream.dds(BestRank[i]);
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			stream.dds(Partner[j]);
		}
		stream.dds(Seed);
		stream.dea(Stage);
		stream.dea(Round);
		stream.ddr(Rating);
		stream.dds(CurrentLocation);
		stream.dds(TourNum);
		stream.dea(NbTrainingHour);
		stream.dea(Coaching);
		stream.ddz(Fatigue);
		stream.ddz(Morale);
		stream.ddr(Form);
		stream.dds(TrainingSurface);
		return 1;
	}

	/// <summary>
	/// The version argument is passed on to each competition slot only; the fields read here use
	/// one fixed layout.
	/// </summary>
	internal void Load(BinaryStream stream, int version)
	{
		bsc = (a)stream.ddj();
		Mode = stream.ddj();
		// Reads Compet.Length slots, but BestRank has two entries, so the slot count must stay at
		// two.
		for (int i = 0; i < Compet.Length; i++)
		{
			Compet[i].Load(stream, version);
			BestRank[i] = stream.ddc();
		}
		for (int j = 0; j < Partner.Length; j++)
		{
			Partner[j] = stream.ddc();
		}
		Seed = stream.ddc();
		Stage = stream.ddk();
		Round = stream.ddk();
		Rating = stream.ddb();
		CurrentLocation = stream.ddc();
		TourNum = stream.ddc();
		NbTrainingHour = stream.ddk();
		Coaching = stream.ddk();
		Fatigue = stream.ddj();
		Morale = stream.ddj();
		Form = stream.ddb();
		TrainingSurface = stream.ddc();
	}

	/// <summary>
	/// Reads the first entry of the rank list for the given tour type in that slot.
	/// </summary>
	internal int GetRank(int index, TourType type)
	{
		return Compet[index].Rank[(int)type][0].bsj;
	}
}
