using UnityEngine;

/// <summary>
/// One tennis player of the tour (and the profile a match player plays with): skills, talents,
/// outfit, style, country, name, tour number and the 52-week results history per format.
/// A player is read from a settings section (a player file `name.Ini` loaded into the
/// preferences, or a section of the tour data) and saved to one; the career file and the
/// `.match` file carry it as a binary record.
/// </summary>
internal class Player
{
	internal enum PlayerFlag
	{
		Male = 0,
		Female = 1,
		dcg = 2,
		dch = 3
	}

	internal const int SkillCount = 42;

	internal const int TalentCount = 35;

	internal const int OutfitCount = 14;

	internal const int ClothTypeCount = 13;

	internal const int HistoryWeeks = 52;

	/// <summary>Skill names: the 42 skills, then the 10 values the character sheet also shows.</summary>
	internal static readonly string[] SkillNames = new string[52];

	/// <summary>The settings key of each skill in a player section.</summary>
	internal static readonly string[] ehl = new string[SkillCount];

	/// <summary>Skill kind: 0 not budgeted, 1 plain 0..100, 2 scored through ScoreToPercent.</summary>
	internal static readonly int[] ehs = new int[SkillCount];

	/// <summary>ehs under the name CourtScene reads it by.</summary>
	internal static int[] SkillKinds => ehs;

	/// <summary>Names of the match statistic rows (MatchStatistics.StatTable).</summary>
	internal static readonly string[] ehm = new string[] { "Forehand", "Backhand", "Volley", "Smash", "Lob", "Return", "Serve" };

	/// <summary>Skills that feel only half of the form of the day.</summary>
	internal static readonly bool[] ehv = new bool[SkillCount];

	/// <summary>Skills shown on the character sheet without asking (set by Draw2).</summary>
	internal static readonly bool[] DefaultVisible = new bool[SkillCount];

	/// <summary>Skills whose random spread is wider when a player is created.</summary>
	internal static readonly bool[] WideRangeSkills = new bool[SkillCount];

	/// <summary>The cloth types of the outfit: counts of presets and models per sex.</summary>
	internal static readonly ClubProfile[] ClothTypes = ArrayFactory.bwx<ClubProfile>(ClothTypeCount);

	internal static CGameSys.SettingHandle Normalization;

	internal string Name = string.Empty;

	internal string ShortName = string.Empty;

	/// <summary>Name cut to 16 and to 8 characters for score boards.</summary>
	internal string btz = string.Empty;

	internal string bua = string.Empty;

	/// <summary>Index of the first space in Name (0 if none).</summary>
	internal byte eie;

	internal short Country;

	internal bool Female;

	internal bool Junior;

	internal bool IsGraduating;

	internal int JuniorNbDay;

	internal EventFlags Style;

	internal float StyleBias;

	internal int TourNum = -1;

	internal float[] Skill = new float[SkillCount];

	internal float[] Talent = new float[TalentCount];

	internal NamedTint[] Outfit = ArrayFactory.bwx<NamedTint>(OutfitCount);

	/// <summary>Outfit index per outfit slot; 255 means none. The animations index it by their group (fy, 21 groups).</summary>
	internal byte[] CurrentOutfit = new byte[(int)fy.efr + 1];

	internal int AssistLevel;

	internal int ServeStyle;

	internal int[] ServiceStyles = new int[2];

	internal int Grunt;

	internal float Activity = 1f;

	internal float Motivation = 1f;

	internal short BestRank = 9999;

	/// <summary>Current position per tour and format ([tour * 2 + format]); -1 when unranked.</summary>
	internal short[] eib = new short[4];

	/// <summary>Best singles rank reached in each year of the career (9999 when none).</summary>
	internal short[] RankPerYear = new short[Draw2.YearCap];

	/// <summary>Prize money totals: this year, last year, doubles this year, doubles last year, career.</summary>
	internal int[] PriCare = new int[5];

	/// <summary>Week the player last joined a coach (-1 when none).</summary>
	internal int CoachWeek = -1;

	/// <summary>The results of the last 52 weeks, per format (0 singles, 1 doubles).</summary>
	internal MatchResult[][] Results = ArrayFactory.bwy<MatchResult>(2, HistoryWeeks);

	static Player()
	{
		for (int i = 0; i < SkillCount; i++)
		{
			SkillNames[i] = "Skill" + i.ToString("D2");
			ehl[i] = SkillNames[i];
			// Luck (18), form (24), condition (25), experience (26), stat 9, the physical
			// skills 27..34 and the spare ones from 35 are not bought from the training budget.
			ehs[i] = (i == 9 || i == 18 || i >= 24) ? 0 : 1;
			ehv[i] = i >= 27 && i <= 34;
			WideRangeSkills[i] = i >= 19 && i <= 23;
		}
		ehs[6] = 2;
		string[] extra = new string[] { "Height", "Weight", "Hand", "Style", "Age", "Form", "Condition", "Motivation", "Activity", "Rank" };
		for (int i = 0; i < extra.Length; i++)
		{
			SkillNames[SkillCount + i] = extra[i];
		}
		for (int i = 0; i < ClothTypeCount; i++)
		{
			ClothTypes[i].Name = string.Empty;
		}
	}

	internal Player()
	{
		Reset();
	}

	internal void Reset()
	{
		Name = ShortName = btz = bua = string.Empty;
		eie = 0;
		Country = 0;
		Female = Junior = IsGraduating = false;
		JuniorNbDay = 0;
		Style = (EventFlags)0;
		StyleBias = 0f;
		TourNum = -1;
		ArrayFactory.bxh<float>(Skill);
		ArrayFactory.bxh<float>(Talent);
		Talent[33] = 185f;
		Talent[34] = 85f;
		foreach (NamedTint tint in Outfit)
		{
			tint.Reset();
		}
		ArrayFactory.Fill<byte>(CurrentOutfit, (byte)255, -1);
		AssistLevel = ServeStyle = Grunt = 0;
		ArrayFactory.bxh<int>(ServiceStyles);
		Activity = Motivation = 1f;
		BestRank = 9999;
		ArrayFactory.Fill<short>(eib, (short)-1, -1);
		ArrayFactory.Fill<short>(RankPerYear, (short)9999, -1);
		ArrayFactory.bxh<int>(PriCare);
		CoachWeek = -1;
		foreach (MatchResult[] format in Results)
		{
			foreach (MatchResult result in format)
			{
				result.Reset();
			}
		}
	}

	internal int Rank
	{
		get
		{
			return eib[0] < 0 ? 9999 : eib[0];
		}
	}

	internal bool IsJunior()
	{
		return Junior;
	}

	/// <summary>
	/// Height in cm. A junior grows into the adult height kept in Talent[33]: at 1460 junior days
	/// left (four years) he stands 12% shorter.
	/// </summary>
	internal float GetHeight()
	{
		return Talent[33] * (1f - 0.12f * Mathf.Min(1f, JuniorNbDay / 1460f));
	}

	internal float GetWeight()
	{
		return Talent[34] * (1f - 0.2f * Mathf.Min(1f, JuniorNbDay / 1460f));
	}

	/// <summary>
	/// Piecewise score of a skill value: weight 1 up to 60, 2 from 60 to 90, 3 above 90; 100 gives
	/// 150 (the same curve as CourtScene.ComputeAngleScore).
	/// </summary>
	internal static float ScoreToPercent(float value)
	{
		float score = Mathf.Max(0f, value - 90f) * 3f;
		score += Mathf.Clamp(value - 60f, 0f, 30f) * 2f;
		score += Mathf.Min(60f, value);
		return score;
	}

	/// <summary>Index of a skill by its settings key or name, -1 if none.</summary>
	internal static int GetSkillIndex(string name)
	{
		for (int i = 0; i < SkillCount; i++)
		{
			if (string.Equals(ehl[i], name, System.StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>Share of a in b as a percentage, 0 when b is 0; e.g. 30 of 40 gives 75.</summary>
	internal static float bgh(int a, int b)
	{
		return b != 0 ? a * 100f / b : 0f;
	}

	/// <summary>Points of the current 52-week ranking (singles, or doubles when doubles is true).</summary>
	internal int CurPoint(bool doubles)
	{
		int total = 0;
		foreach (MatchResult result in Results[doubles ? 1 : 0])
		{
			if (result.Seed != -1)
			{
				total += result.Points[0][0];
			}
		}
		return total;
	}

	/// <summary>
	/// Best singles rank up to year (a year index of RankPerYear); current also counts today's
	/// rank, allTime looks at every year before it instead of that year only.
	/// </summary>
	internal short GetBestRank(int year, bool current, bool allTime)
	{
		short best = 9999;
		year = Mathf.Clamp(year, 0, RankPerYear.Length - 1);
		for (int y = allTime ? 0 : year; y <= year; y++)
		{
			best = (short)Mathf.Min(best, RankPerYear[y]);
		}
		if (current && eib[0] > 0)
		{
			best = (short)Mathf.Min(best, eib[0]);
		}
		return best;
	}

	/// <summary>
	/// How much the player likes a surface: talents 0..3 hold the liking per ground (-1..1, 0
	/// none), given as it is; ground -2 asks for the best of them.
	/// </summary>
	internal float GetPreference(int ground)
	{
		if (ground >= 0)
		{
			return Talent[Mathf.Min(ground, 3)];
		}
		float best = Talent[0];
		for (int i = 1; i < 4; i++)
		{
			best = Mathf.Max(best, Talent[i]);
		}
		return best;
	}

	internal void bhd(int week)
	{
		CoachWeek = week;
	}

	/// <summary>True when the player's condition (skill 25) is good: he needs a week less of rest.</summary>
	internal bool bhe()
	{
		return Skill[25] >= 50f;
	}

	/// <summary>Sets the name and its board forms (16 and 8 characters) and the space index.</summary>
	internal void SetName(string name)
	{
		Name = name ?? string.Empty;
		btz = Name.Length > 16 ? Name.Substring(0, 16) : Name;
		bua = Name.Length > 8 ? Name.Substring(0, 8) : Name;
		eie = (byte)Mathf.Max(0, Name.IndexOf(' '));
		if (ShortName.Length == 0)
		{
			ShortName = eie > 0 ? Name.Substring(eie + 1) : Name;
		}
	}

	/// <summary>
	/// Loads the player from a preferences section: identity, style, tour number (TourNum, -1
	/// none), skills (keys ehl), talents (Talent_NN), height/weight and the outfit. skills false
	/// keeps the current skills.
	/// </summary>
	internal void Load(string section, bool skills)
	{
		IniFile ini = Helpers.Settings;
		ShortName = ini.GetString(section, "ShortName", ShortName) ?? string.Empty;
		SetName(ini.GetString(section, "Name", Name.Length != 0 ? Name : section));
		Female = ini.GetBool(section, "Female", Female);
		Junior = ini.GetBool(section, "Junior", Junior);
		JuniorNbDay = ini.GetInt(section, "JuniorNbDay", JuniorNbDay, false);
		Style = (EventFlags)Mathf.Clamp(ini.GetInt(section, "Style", (int)Style, false), 0, (int)EventFlags.Quick);
		StyleBias = ini.GetFloat(section, "StyleBias", StyleBias);
		AssistLevel = Mathf.Clamp(ini.GetInt(section, "AssistLevel", AssistLevel, false), 0, 3);
		ServeStyle = ini.GetInt(section, "ServeStyle", ServeStyle, false);
		ServiceStyles[0] = ini.GetInt(section, "ServiceStyle", ServiceStyles[0], false);
		ServiceStyles[1] = ini.GetInt(section, "ServiceStyle2", ServiceStyles[1], false);
		Grunt = ini.GetInt(section, "Grunt", Grunt, false);
		TourNum = ini.GetInt(section, "TourNum", -1, false);
		if (skills)
		{
			for (int i = 0; i < SkillCount; i++)
			{
				Skill[i] = Mathf.Clamp(ini.GetFloat(section, ehl[i], Skill[i]), 0f, 100f);
			}
			for (int i = 0; i < TalentCount; i++)
			{
				Talent[i] = ini.GetFloat(section, "Talent_" + i.ToString("D2"), Talent[i]);
			}
		}
		Talent[33] = Mathf.Clamp(ini.GetFloat(section, "Height", Talent[33]), 25f, 1000f);
		Talent[34] = Mathf.Clamp(ini.GetFloat(section, "Weight", Talent[34]), 10f, 1000f);
		Talent[30] = ini.GetInt(section, "Hand", (int)Talent[30], false);
		bhc(section, false);
	}

	/// <summary>Reads the character sheet section (everything, skills included).</summary>
	internal void bgk(string section)
	{
		Load(section, true);
	}

	/// <summary>
	/// Reads the outfit of a section: Outfit_NN = cloth name, and per slot its Num, Hue (degrees),
	/// Preset, Saturation/Brightness/MinSat (1 = 100%), Model, Invert, and the slot's index in
	/// CurrentOutfit (OutfitUse_NN). reset true clears slots the section does not name.
	/// </summary>
	internal void bhc(string section, bool reset)
	{
		IniFile ini = Helpers.Settings;
		for (int i = 0; i < OutfitCount; i++)
		{
			string key = "Outfit_" + i.ToString("D2");
			NamedTint tint = Outfit[i];
			string name = ini.GetString(section, key, null);
			if (name == null)
			{
				if (reset)
				{
					tint.Reset();
				}
			}
			else
			{
				tint.Name = name;
				tint.Num = (ushort)Mathf.Max(1, ini.GetInt(section, key + "Num", tint.Num != 0 && !tint.IsEmpty() ? tint.Num : 1, false));
				tint.Hue = (ushort)(4096f * ini.GetFloat(section, key + "Hue", tint.Hue * 360f / 4096f) / 360f);
				tint.Preset = (sbyte)ini.GetInt(section, key + "Preset", tint.Preset, false);
				tint.Saturation = (byte)(100f * ini.GetFloat(section, key + "Saturation", tint.Saturation / 100f));
				tint.Brightness = (byte)(100f * ini.GetFloat(section, key + "Brightness", tint.Brightness / 100f));
				tint.MinSat = (byte)(100f * ini.GetFloat(section, key + "MinSat", tint.MinSat / 100f));
				tint.Model = (byte)ini.GetInt(section, key + "Model", tint.Model, false);
				tint.Invert = ini.GetBool(section, key + "Invert", tint.Invert);
			}
			CurrentOutfit[i] = (byte)Mathf.Clamp(ini.GetInt(section, "OutfitUse_" + i.ToString("D2"), reset ? 255 : CurrentOutfit[i], false), 0, 255);
		}
	}

	/// <summary>Writes the outfit to a section (the reverse of bhc).</summary>
	internal void Save(string section)
	{
		IniFile ini = Helpers.Settings;
		for (int i = 0; i < OutfitCount; i++)
		{
			string key = "Outfit_" + i.ToString("D2");
			NamedTint tint = Outfit[i];
			ini.SetDouble(section, "OutfitUse_" + i.ToString("D2"), CurrentOutfit[i]);
			if (tint.IsEmpty())
			{
				continue;
			}
			ini.SetString(section, key, tint.Name);
			ini.SetDouble(section, key + "Num", tint.Num);
			ini.SetDouble(section, key + "Hue", Mathf.Round(tint.Hue * 360f / 4096f)); // whole degrees, as set: 4096ths of 120 give 119.97
			ini.SetDouble(section, key + "Preset", tint.Preset);
			ini.SetDouble(section, key + "Saturation", tint.Saturation / 100f);
			ini.SetDouble(section, key + "Brightness", tint.Brightness / 100f);
			ini.SetDouble(section, key + "MinSat", tint.MinSat / 100f);
			ini.SetDouble(section, key + "Model", tint.Model);
			ini.SetBool(section, key + "Invert", tint.Invert);
		}
	}

	/// <summary>
	/// Writes the player to a section: identity, style, height/weight, the outfit, and with dcg
	/// the skills and talents as well (dch leaves them to the caller).
	/// </summary>
	internal void bgl(string section, PlayerFlag flag)
	{
		IniFile ini = Helpers.Settings;
		ini.SetString(section, "Name", Name);
		ini.SetString(section, "ShortName", ShortName);
		ini.SetBool(section, "Female", Female);
		ini.SetBool(section, "Junior", Junior);
		ini.SetDouble(section, "JuniorNbDay", JuniorNbDay);
		ini.SetDouble(section, "Style", (int)Style);
		ini.SetDouble(section, "StyleBias", StyleBias);
		ini.SetDouble(section, "AssistLevel", AssistLevel);
		ini.SetDouble(section, "ServeStyle", ServeStyle);
		ini.SetDouble(section, "ServiceStyle", ServiceStyles[0]);
		ini.SetDouble(section, "ServiceStyle2", ServiceStyles[1]);
		ini.SetDouble(section, "Grunt", Grunt);
		ini.SetDouble(section, "TourNum", TourNum);
		ini.SetDouble(section, "Height", Talent[33]);
		ini.SetDouble(section, "Weight", Talent[34]);
		ini.SetDouble(section, "Hand", Talent[30]);
		if (flag == PlayerFlag.dcg)
		{
			for (int i = 0; i < SkillCount; i++)
			{
				ini.SetDouble(section, ehl[i], Skill[i]);
			}
			for (int i = 0; i < TalentCount; i++)
			{
				ini.SetDouble(section, "Talent_" + i.ToString("D2"), Talent[i]);
			}
		}
		Save(section);
	}

	/// <summary>
	/// Takes a player made in the editor: the player file `name.Ini` in the profile folder is read
	/// on its own (merged into the preferences it would mark them as a mod's, never saved) and
	/// its section `name` is copied into the preferences' section and read with skills; sex comes
	/// from the caller. keepSkills true keeps the tour player's skills.
	/// </summary>
	internal void LoadEdited(string name, PlayerFlag sex, bool keepSkills)
	{
		string path = CGameSys.BuildProfilePath(DataFile.EnsureExtension(name, ".Ini"), null);
		IniFile.IniSection edited = DataFile.FileExists(path, true) ? new IniFile(path, false).GetSection(name) : null;
		if (edited != null)
		{
			foreach (IniFile.IniEntry e in edited.Entries.Values)
			{
				Helpers.Settings.SetString(name, e.Key, e.AsString());
			}
		}
		int tourNum = TourNum; // a player file names no tour player: he stays the one he is
		Load(name, !keepSkills);
		TourNum = tourNum;
		SetName(Helpers.Settings.GetString(name, "Name", name));
		Female = sex == PlayerFlag.Female;
	}

	/// <summary>
	/// Writes the player into the preferences section `name` (the profile the matches read),
	/// with skills when withSkills is true.
	/// </summary>
	internal void LoadProfile(string name, bool withSkills)
	{
		bgl(name, withSkills ? PlayerFlag.dcg : PlayerFlag.dch);
	}

	/// <summary>Writes the binary record (career file and .match); returns the version, 0.</summary>
	internal int bgc(DataFile stream)
	{
		stream.WriteString(Name);
		stream.WriteString(ShortName);
		stream.WriteShort(Country);
		stream.WriteBool(Female);
		stream.WriteBool(Junior);
		stream.WriteBool(IsGraduating);
		stream.WriteInt(JuniorNbDay);
		stream.WriteByte((byte)Style);
		stream.WriteFloat(StyleBias);
		stream.WriteShort((short)TourNum);
		for (int i = 0; i < SkillCount; i++)
		{
			stream.WriteFloat(Skill[i]);
		}
		for (int i = 0; i < TalentCount; i++)
		{
			stream.WriteFloat(Talent[i]);
		}
		for (int i = 0; i < OutfitCount; i++)
		{
			Outfit[i].Save(stream);
			stream.WriteByte(CurrentOutfit[i]);
		}
		stream.WriteByte((byte)AssistLevel);
		stream.WriteByte((byte)ServeStyle);
		stream.WriteByte((byte)ServiceStyles[0]);
		stream.WriteByte((byte)ServiceStyles[1]);
		stream.WriteByte((byte)Grunt);
		stream.WriteFloat(Activity);
		stream.WriteFloat(Motivation);
		stream.WriteShort(BestRank);
		for (int i = 0; i < eib.Length; i++)
		{
			stream.WriteShort(eib[i]);
		}
		stream.WriteShort((short)RankPerYear.Length);
		for (int i = 0; i < RankPerYear.Length; i++)
		{
			stream.WriteShort(RankPerYear[i]);
		}
		for (int i = 0; i < PriCare.Length; i++)
		{
			stream.WriteInt(PriCare[i]);
		}
		stream.WriteShort((short)CoachWeek);
		for (int f = 0; f < Results.Length; f++)
		{
			for (int w = 0; w < Results[f].Length; w++)
			{
				Results[f][w].Save(stream);
			}
		}
		return 0;
	}

	/// <summary>Reads the record written by bgc.</summary>
	internal void Load(DataFile stream, int version)
	{
		Name = stream.ReadString();
		ShortName = stream.ReadString();
		SetName(Name);
		Country = stream.ReadShort();
		Female = stream.ReadBool();
		Junior = stream.ReadBool();
		IsGraduating = stream.ReadBool();
		JuniorNbDay = stream.ReadInt();
		Style = (EventFlags)stream.ReadByte();
		StyleBias = stream.ReadFloat();
		TourNum = stream.ReadShort();
		for (int i = 0; i < SkillCount; i++)
		{
			Skill[i] = stream.ReadFloat();
		}
		for (int i = 0; i < TalentCount; i++)
		{
			Talent[i] = stream.ReadFloat();
		}
		for (int i = 0; i < OutfitCount; i++)
		{
			Outfit[i].Load(stream, version);
			CurrentOutfit[i] = stream.ReadByte();
		}
		AssistLevel = stream.ReadByte();
		ServeStyle = stream.ReadByte();
		ServiceStyles[0] = stream.ReadByte();
		ServiceStyles[1] = stream.ReadByte();
		Grunt = stream.ReadByte();
		Activity = stream.ReadFloat();
		Motivation = stream.ReadFloat();
		BestRank = stream.ReadShort();
		for (int i = 0; i < eib.Length; i++)
		{
			eib[i] = stream.ReadShort();
		}
		int years = stream.ReadShort();
		for (int i = 0; i < years; i++)
		{
			short rank = stream.ReadShort();
			if (i < RankPerYear.Length)
			{
				RankPerYear[i] = rank;
			}
		}
		for (int i = 0; i < PriCare.Length; i++)
		{
			PriCare[i] = stream.ReadInt();
		}
		CoachWeek = stream.ReadShort();
		for (int f = 0; f < Results.Length; f++)
		{
			for (int w = 0; w < Results[f].Length; w++)
			{
				Results[f][w].Load(stream, version);
			}
		}
	}
}
