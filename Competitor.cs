using UnityEngine;
internal class Competitor
{
	internal string Name;
	internal string AltName;
	internal string Remarks;
	internal ushort WeeklyWage;
	internal byte Plane;
	internal byte Hotel;
	internal int FromYear;
	/// <summary>
	/// Starts with three zeroed entries; each instance allocates its own array.
	/// </summary>
	internal float[] Measurements = new float[3];
	/// <summary>The name cut to 16 and to 8 characters, for narrow lists.</summary>
	internal string btz;
	internal string bua;
	/// <summary>The staff member's specialty, and the stat his measurements apply to.</summary>
	internal StatKind dkk;
	internal StatKind dkl;
}
