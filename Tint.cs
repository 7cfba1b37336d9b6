/*
 * Holds a set of colour settings with an empty marker: a Num of ushort.MaxValue (65535) means no
 * tint. The constructor sets that marker through ResetNum. The equality operators compare all
 * eight fields by value, and Equals relies on them.
 */
using UnityEngine;

internal class Tint
{
	internal ushort Num;

	internal ushort Hue;

	internal sbyte Preset;

	internal byte Saturation;

	internal byte Brightness;

	internal byte MinSat;

	internal byte Model;

	internal bool Invert;

	public Tint()
	{
		ResetNum();
	}

	internal void ResetNum()
	{
		Num = ushort.MaxValue;
	}

	internal bool IsEmpty()
	{
		return Num == ushort.MaxValue;
	}

	internal void CopyFrom(Tint other)
	{
		Num = other.Num;
		Hue = other.Hue;
		Preset = other.Preset;
		Saturation = other.Saturation;
		Brightness = other.Brightness;
		MinSat = other.MinSat;
		Model = other.Model;
		Invert = other.Invert;
	}

	/// <summary>
	/// Two tints differ if any field differs; Invert is compared with XOR, which is true when
	/// exactly one side is set.
	/// </summary>
	public static bool operator !=(Tint a, Tint b)
	{
		return a.Num != b.Num || a.Hue != b.Hue || a.Preset != b.Preset || a.Saturation != b.Saturation || a.Brightness != b.Brightness || a.MinSat != b.MinSat || a.Model != b.Model || a.Invert ^ b.Invert;
	}

	public static bool operator ==(Tint a, Tint b)
	{
		return !(a != b);
	}

	public override bool Equals(object obj)
	{
		// Any object that is null or is not a Tint gives false; otherwise the field-by-field
		// operator decides.
		Tint tint = obj as Tint;
		if (ReferenceEquals(tint, null))
		{
			return false;
		}
		return this == tint;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
