/*
 * Precomputed sine values for 4096 steps per full turn, shared through a static array. FillTable
 * must be called on some instance before any lookup, because until then every entry reads 0.
 */
using UnityEngine;

public class SineTable
{
	public const int HalfCycle = 2048;

	public const int FullCycle = 4096;

	public const int QuarterCycle = 1024;

	public static float[] SineValues = new float[4096];

	public void FillTable()
	{
		for (int i = 0; i < 4096; i++)
		{
			// Entry i = sin(2π·i/4096); for example, i = 1024 gives sin(π/2) = 1.
			SineValues[i] = Mathf.Sin(Mathf.PI * (float)i / 2048f);
		}
	}
}
