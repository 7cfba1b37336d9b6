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
}
