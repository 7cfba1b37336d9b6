/// <summary>
/// How a Steam stat of SteamAchievements is kept and sent: an integer, a float, or an average rate
/// (count per session second, computed by Steam). The default (0) is an integer stat.
/// </summary>
public enum StatType
{
	NumberOnly,
	NumberFloat,
	AveFloat,
}
