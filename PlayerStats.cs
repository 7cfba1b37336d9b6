/// <summary>
/// One team's match statistics for a set (or the whole match, or an average): 35 counters,
/// cleared, copied, saved in the .match file and exported to a preferences section.
/// </summary>
internal class PlayerStats
{
	internal const int Count = 35;

	internal Scalar[] Values = new Scalar[Count];

	// The names the match code reads the counters under (AiController, Draw2).
	internal Scalar[] Counters => Values;

	internal void ClearAll()
	{
		for (int i = 0; i < Count; i++)
		{
			Values[i] = (Scalar)0;
		}
	}

	internal void CopyFrom(PlayerStats other)
	{
		System.Array.Copy(other.Values, Values, Count);
	}

	internal int Save(DataFile stream)
	{
		for (int i = 0; i < Count; i++)
		{
			stream.WriteLong((long)Values[i]);
		}
		return 0;
	}

	internal void Load(DataFile stream)
	{
		for (int i = 0; i < Count; i++)
		{
			Values[i] = (Scalar)stream.ReadLong();
		}
	}

	/// <summary>
	/// Writes the counters to a section as Stat_NN, with Stat_NN% the team's share of the count
	/// against the opponent (50 when neither has any).
	/// </summary>
	internal void ExportStats(string section, PlayerStats opponent)
	{
		for (int i = 0; i < Count; i++)
		{
			float mine = Values[i].ToFloat();
			float total = mine + opponent.Values[i].ToFloat();
			string key = "Stat_" + i.ToString("D2");
			Helpers.Settings.SetDouble(section, key, mine);
			Helpers.Settings.SetDouble(section, key + "%", total != 0f ? (double)UnityEngine.Mathf.Round(mine * 100f / total) : 50.0);
		}
	}
}
