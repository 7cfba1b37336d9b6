/// <summary>
/// Holds fixed application values (a target count, a -1 sentinel index, version and label text, two
/// menu script paths), a mutable error counter and enable flag, and a lookup table of strings with
/// null gaps, all shared as statics.
/// </summary>
internal static class AppConstants
{
	internal const int TargetCount = 35;

	internal const int NoneIndex = -1;

	internal const string VersionText = "1.0";

	internal const string DisplayLabel = "Tennis Elbow Manager 2";

	internal const string ShortLabel = "TEM2";

	internal const string MenuBasePath = "Menu/Scripts/MenuBase2.Def";

	internal const string PerformanceDefPath = "Menu/Scripts/WT_Performance.def";

	internal static uint ErrorCount = 0u;

	internal static bool IsEnabled = true;

	internal static string[] LookupStrings = new string[]
	{
		"YuTN20VBh8Wvvl7tMSEUDIOPRBGPGJHOLI",
		null,
		null,
		"PK6411AVqVJMSXVgOSEPMLTFQHFTKNUMUN",
		null,
		null,
		"moc",
		"oohay",
		"1002resu_elpmas",
		"moc",
		"liamg",
		"2002resuelpmas",
		"moc",
		"liamtoh",
		"3002resu_elpmas",
		"moc",
		"liamtoh",
		"4002resu",
		"rf",
		"liamtoh",
		"5002-resu"
	};
}
