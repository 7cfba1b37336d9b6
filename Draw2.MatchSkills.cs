using System;
using UnityEngine;

// -------- The match's view of the career: skill tables the AI reads, the event's stress and crowd, outfit shortcuts ----------

internal partial class Draw2
{
	/// <summary>
	/// The skills a match itself changes and that go back to the tour player after it
	/// (AiController.SaveSkillsToTour): form and condition (24, 25), worn down by running, and the
	/// five surface skills (37..41) that training on a court raises (AiController.ApplyTraining).
	/// </summary>
	internal static readonly int[] che = { 24, 25, 37, 38, 39, 40, 41 };

	/// <summary>
	/// The playing skills the form of the day, injuries, stress and coaching scale
	/// (AiController.UpdateSkillLevels). Left out: the skills written back (che), which must keep
	/// only the match's own changes, and the state values luck (18), experience (26, 35) and the
	/// career's tiredness (34, see vn).
	/// </summary>
	internal static readonly bool[] chf = BuildActiveSkills();

	private static bool[] BuildActiveSkills()
	{
		bool[] active = new bool[Player.SkillCount];
		for (int i = 0; i < active.Length; i++)
		{
			active[i] = Array.IndexOf(che, i) < 0 && i != 18 && i != 26 && i != 34 && i != 35;
		}
		return active;
	}

	private static int[,] influenceTable;

	private static float[] defaultShots;

	/// <summary>
	/// Weight of each skill (column, 0..41) in a player's score for each playing style (row, the
	/// Player.Style values 0..9), AiController.ScaleStat. The values can only come from data: they
	/// are read from the settings, section "Game", keys "Influence0".."Influence9" (42 numbers
	/// each); a missing number is 10, so a player with every skill at 100 scores about 100.
	/// </summary>
	internal static int[,] InfluenceTable
	{
		get
		{
			if (influenceTable == null)
			{
				influenceTable = new int[AiController.SmallStep, Player.SkillCount];
				for (int style = 0; style < AiController.SmallStep; style++)
				{
					float[] row = ReadSettingFloats("Influence" + style, Player.SkillCount, 10f);
					for (int i = 0; i < Player.SkillCount; i++)
					{
						influenceTable[style, i] = Mathf.RoundToInt(row[i]);
					}
				}
			}
			return influenceTable;
		}
	}

	/// <summary>
	/// The starting value of AiController.RecentShots per playing style (0..9), which damps the
	/// weight of skills 14..17. Data only: settings section "Game", key "RecentShots" (10
	/// numbers); a missing number is 0, no damping.
	/// </summary>
	internal static float[] DefaultShots
	{
		get
		{
			if (defaultShots == null)
			{
				defaultShots = ReadSettingFloats("RecentShots", AiController.SmallStep, 0f);
			}
			return defaultShots;
		}
	}

	private static float[] ReadSettingFloats(string key, int count, float defaultValue)
	{
		float[] values = new float[count];
		string[] parts = Helpers.Settings.GetString("Game", key, string.Empty).Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < count; i++)
		{
			float v;
			values[i] = i < parts.Length && float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
		return values;
	}

	/// <summary>
	/// The career's tiredness of a tour player on the 0..100 skill scale (skill 34 of a tour
	/// match): the entrant's fatigue, where 200 (worn out, IsResting) gives 100.
	/// </summary>
	internal float vn(int tourNum)
	{
		return Mathf.Min(100f, GetEntrant(tourNum).Fatigue / 2f);
	}

	/// <summary>
	/// Score modifiers for a court of the given speed (-1 slowest .. 1 fastest, the court's
	/// Physics SurfaceSpeed): the speed is spread over the five surface skills 37..41 the way
	/// CourtScene picks IsFault, the two nearest sharing a weight of 1; index 42 carries the speed
	/// itself, the skew AiController.ComputeScore weighs by skill 18. Other skills get no modifier.
	/// </summary>
	internal void FillSurfaceWeights(float[] weights, float speed)
	{
		Array.Clear(weights, 0, weights.Length);
		float position = Mathf.Clamp((speed + 1f) / 2f * 4f, 0f, 4f);
		for (int k = 0; k < 5; k++)
		{
			weights[37 + k] = Mathf.Max(0f, 1f - Mathf.Abs(position - k));
		}
		weights[42] = speed;
	}

	/// <summary>The draw of the human match in hand (PlayHumanMatch), null when there is none.</summary>
	private Bracket PendingBracket
	{
		get
		{
			return PendingMatch != null && PendingSlots != null ? Brackets[PendingSlots[0]][PendingSlots[1]] : null;
		}
	}

	/// <summary>
	/// The stress of the tour match in hand: the category's StressFinal in the final, StressDelta
	/// less for each round before it (never below 0). A player whose skill 29 is below it loses
	/// part of his skills (AiController.UpdateFormModifiers).
	/// </summary>
	internal float TourFactor
	{
		get
		{
			Bracket bracket = PendingBracket;
			if (bracket == null)
			{
				return 0f;
			}
			TournamentCategory category = Categories[(int)SelectEvent(bracket.BnkNum).Category];
			return Mathf.Max(0f, category.StressFinal - category.StressDelta * (bracket.Round - 1));
		}
	}

	/// <summary>
	/// The share of seats filled for the tour match in hand (Stadium.Alpha): from 0.3, the least
	/// a plain match draws, in the first round up to a full stadium in the final.
	/// </summary>
	internal float Alpha
	{
		get
		{
			Bracket bracket = PendingBracket;
			if (bracket == null || bracket.NbRound <= 1)
			{
				return bracket == null ? 0.3f : 1f;
			}
			return Mathf.Lerp(0.3f, 1f, (float)(bracket.NbRound - bracket.Round) / (bracket.NbRound - 1));
		}
	}

	/// <summary>
	/// Puts entrant id on court slot of the tour match in hand (PrepareMatch): the slot's player
	/// section of the level (TourName_p1.._p4, which CourtScene.LoadPlayerLevel reads) gets the
	/// player with his skills and tour number, played by the human's controller when he is a
	/// human entrant and by the computer otherwise.
	/// </summary>
	internal void SetCourtPlayer(int slot, int id)
	{
		string section = TourName + "_p" + (char)('1' + slot);
		GetPlayer(id).LoadProfile(section, true);
		Helpers.Settings.SetDouble(section, "Soul", (double)(IsHumanPlayer(id) ? PlayerRole.Human : PlayerRole.Computer));
	}

	/// <summary>
	/// setoutfitcfg: pastes the outfit kept in the shortcut section (written by un) onto the
	/// player and writes it into the player's preferences section, which the caller reads back.
	/// reset clears the slots the shortcut does not name. Nothing is pasted before a copy exists.
	/// </summary>
	internal void um(Player player, string section, IniFile.IniSection shortcut, bool reset)
	{
		if (shortcut == null)
		{
			return;
		}
		player.bhc(shortcut.Name, reset);
		player.Save(section);
	}

	/// <summary>getoutfitcfg: copies the player's outfit into the shortcut section "Outfit_Shortcut".</summary>
	internal void un(Player player)
	{
		player.Save("Outfit_Shortcut");
	}
}
