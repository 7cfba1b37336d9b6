using System;
using UnityEngine;

/// <summary>
/// Fixed-point constants and conversions. Angles are in steps of 4096 per full turn, as in
/// SineTable.
/// </summary>
public static class Tuning
{
	public static readonly Scalar Zero = new Scalar(0);

	public static readonly Scalar One = new Scalar(1);

	/// <summary>
	/// 0.01: turns a 0..100 stat into a 0..1 factor.
	/// </summary>
	public static readonly Scalar Hundredth = Percent(1);

	/// <summary>
	/// 0.25, the low blend of the shot type whose high blend is 1.75.
	/// </summary>
	public static readonly Scalar gwf = Percent(25);

	/// <summary>
	/// 0.5, also added before rounding down to round to nearest.
	/// </summary>
	public static readonly Scalar gwg = Percent(50);

	public static readonly Scalar gwh = Scalar.FromDouble(Math.PI);

	/// <summary>
	/// The smallest step above zero.
	/// </summary>
	public static readonly Scalar Epsilon = new Scalar(1L);

	/// <summary>
	/// A threshold no score reaches.
	/// </summary>
	public static readonly Scalar Unreachable = new Scalar(long.MaxValue);

	/// <summary>
	/// Ratio used when its divisor is zero: the middle.
	/// </summary>
	public static readonly Scalar DefaultRatio = Percent(50);

	public static readonly Scalar MinScale = Percent(50);

	/// <summary>
	/// Shot power is a 0..1 factor once its stats are scaled.
	/// </summary>
	public static readonly Scalar PowerCap = One;

	/// <summary>
	/// Normal playing speed of an animation.
	/// </summary>
	public static readonly Scalar DefaultSpeed = One;

	public static readonly Scalar Gain = Hundredth;

	public static readonly Scalar SpinFactor = Hundredth;

	public static readonly Scalar LevelSpeedStep = Hundredth;

	public static Scalar cmn(int value)
	{
		return new Scalar(value);
	}

	/// <summary>
	/// n/100, so Percent(250) is 2.5.
	/// </summary>
	public static Scalar Percent(int n)
	{
		return new Scalar(n) / 100;
	}

	public static Scalar Percent(Scalar n)
	{
		return n / 100;
	}

	/// <summary>
	/// n/1000.
	/// </summary>
	public static Scalar cmr(int n)
	{
		return new Scalar(n) / 1000;
	}

	/// <summary>
	/// Any angle is taken modulo a full turn.
	/// </summary>
	public static Scalar Sin(int angle)
	{
		return Scalar.FromDouble(Math.Sin((angle & (SineTable.FullCycle - 1)) * Math.PI / SineTable.HalfCycle));
	}

	public static Scalar Cos(int angle)
	{
		return Scalar.FromDouble(Math.Cos((angle & (SineTable.FullCycle - 1)) * Math.PI / SineTable.HalfCycle));
	}

	public static Vector3 cmw(ref FixedVector a)
	{
		return new Vector3(a.x.ToFloat(), a.y.ToFloat(), a.z.ToFloat());
	}

	public static FixedVector FromVector3(ref Vector3 a)
	{
		return new FixedVector(Scalar.FromFloat(a.x), Scalar.FromFloat(a.y), Scalar.FromFloat(a.z));
	}

	public static float cmz(Scalar a)
	{
		return a.ToFloat();
	}
}
