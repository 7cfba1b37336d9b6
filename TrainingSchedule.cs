internal partial class TrainingSchedule
{
	/// <summary>
	/// Writes the label, then the entry count, then each of the first EntryCount entries in order.
	/// Load reads this same sequence back, so the order of fields must match between the two
	/// methods.
	/// </summary>
	internal int Save(DataFile stream)
	{
		stream.WriteString(this.Label);
		stream.WriteInt(this.EntryCount);
		for (int i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].Save(stream);
		}
		return 0;
	}

	/// <summary>
	/// Reads back exactly what Save writes. EntryCount comes from the stream and indexes Entries
	/// directly, so the stored count must not exceed SlotCount (42), which is the length of
	/// Entries.
	/// </summary>
	internal void Load(DataFile stream, int version)
	{
		this.Label = stream.ReadString();
		this.EntryCount = (int)stream.ReadInt();
		for (int i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].Load(stream, version);
		}
	}

	/// <summary>
	/// Copies only the first EntryCount entries. Any slots beyond that count keep the values they
	/// already held.
	/// </summary>
	internal void CopyFrom(TrainingSchedule other)
	{
		this.Label = other.Label;
		this.EntryCount = other.EntryCount;
		for (int i = 0; i < this.EntryCount; i++)
		{
			this.Entries[i].CopyFrom(other.Entries[i]);
		}
	}

	/// <summary>
	/// The first pass adds each Amount to totalHours, and adds it to experienceHours only for
	/// entries in mode djz. For example, amounts 3 (djz) and 5 (djy) give a total of 8 and an
	/// experience figure of 3.
	/// </summary>
	internal string BuildSummary(out int totalHours, out int experienceHours)
	{
		totalHours = (experienceHours = 0);
		for (int i = 0; i < this.EntryCount; i++)
		{
			TrainingSchedule.ScheduleEntry entry = this.Entries[i];
			totalHours += (int)entry.Amount;
			if (entry.Mode == SkillKind.djz)
			{
				experienceHours += (int)entry.Amount;
			}
		}
		// ScheduleSummary is a static field shared by every instance; this assignment resets it
		// before the following lines append to it.
		TrainingSchedule.ScheduleSummary = string.Format(Localization.GetText("SchedTotalHour", true, 0), totalHours);
		if (experienceHours > 0)
		{
			TrainingSchedule.ScheduleSummary += "\n";
			TrainingSchedule.ScheduleSummary += string.Format(Localization.GetText("SchedTotalXP", true, 0), experienceHours);
		}
		string format = Localization.GetText("SchedDetail", true, 0);
		for (int j = 0; j < this.EntryCount; j++)
		{
			TrainingSchedule.ScheduleEntry entry = this.Entries[j];
			string arg;
			// Each mode gets its label a different way. For djx and djz the key is "SkillName"
			// plus Num as two digits, so Num 7 gives "SkillName07". For djy and bkb, Num indexes
			// the static name tables. For dka the key is fixed.
			switch (entry.Mode)
			{
			case SkillKind.djx:
			case SkillKind.djz:
				arg = Localization.GetText("SkillName" + entry.Num.ToString("D2"), true, 0);
				break;
			case SkillKind.djy:
				arg = Localization.GetText(TrainingSchedule.TrainingNames[(int)entry.Num], true, 0);
				break;
			case SkillKind.bkb:
				arg = Localization.GetText(TrainingSchedule.SkillNames[(int)entry.Num], true, 0);
				break;
			case SkillKind.dka:
				arg = Localization.GetText("JuniorTrain08", true, 0);
				break;
			default:
				arg = "Error";
				break;
			}
			TrainingSchedule.ScheduleSummary += "\n";
			TrainingSchedule.ScheduleSummary += string.Format(format, arg, entry.Amount);
			// The length check runs after each line is appended, so the summary can end up longer
			// than 1000 characters before the ellipsis line is added and the loop stops.
			if (TrainingSchedule.ScheduleSummary.Length > 1000)
			{
				TrainingSchedule.ScheduleSummary += "\n...";
				break;
			}
		}
		return TrainingSchedule.ScheduleSummary;
	}

	/// <summary>
	/// Fixed capacity of Entries; EntryCount has to stay within it.
	/// </summary>
	internal const int SlotCount = 42;

	internal int EntryCount;

	internal TrainingSchedule.ScheduleEntry[] Entries = ArrayFactory.bwx<TrainingSchedule.ScheduleEntry>(42);

	internal const int TrainingKindCount = 7;

	internal static string[] TrainingNames = new string[]
	{
		"TB_Footing",
		"TB_Building",
		"TB_Bicycle",
		"TB_Swimming",
		"TB_Sprint",
		"TB_Yoga",
		"TB_Rest"
	};

	internal const int SkillKindCount = 4;

	internal static string[] SkillNames = new string[]
	{
		"RallySkill",
		"ServiceSkill",
		"SpecialSkill",
		"VolleySkill"
	};

	internal static string ScheduleSummary;

	internal string Label = string.Empty;

	internal partial class ScheduleEntry
	{
		internal int Save(DataFile stream)
		{
			// The mode is written as a single byte, so only SkillKind values that fit in a byte
			// survive a save and load.
			stream.WriteByte((byte)this.Mode);
			stream.WriteByte(this.Amount);
			stream.WriteShort(this.Num);
			return 0;
		}

		internal void Load(DataFile stream, int version)
		{
			this.Mode = (SkillKind)stream.ReadByte();
			this.Amount = stream.ReadByte();
			this.Num = stream.ReadShort();
		}

		internal void CopyFrom(TrainingSchedule.ScheduleEntry other)
		{
			this.Mode = other.Mode;
			this.Amount = other.Amount;
			this.Num = other.Num;
		}

		internal byte Amount;

		internal short Num;
	}
}
