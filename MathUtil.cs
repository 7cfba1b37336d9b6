using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Maths over Scalar, plus the few float, int and text helpers the menus and sound use. Angles
/// given to or returned by Acos/Sin/Cos are in steps of 4096 per full turn;
/// Atan2 returns radians.
/// </summary>
public static class MathUtil
{
	public static float SquareFloat(float a)
	{
		return a * a;
	}

	public static int SquareInt(int a)
	{
		return a * a;
	}

	/// <summary>
	/// True for a value that is zero, up to float noise.
	/// </summary>
	public static bool IsNearZero(float a)
	{
		return Math.Abs(a) < 1E-06f;
	}

	public static bool TryParseDouble(string text, out double value)
	{
		return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public static bool TryParseFloat(string text, out float value)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// Text that is not a number gives 0.
	/// </summary>
	public static float ParseFloat(string text)
	{
		float value;
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
	}

	/// <summary>
	/// A value that came from a float is written as that float, so 0.1f gives "0.1".
	/// </summary>
	public static string FormatNumber(double value)
	{
		return ((double)(float)value == value) ? ((float)value).ToString(CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Wraps a into 0..count-1, so -1 gives count - 1.
	/// </summary>
	public static int WrapIndex(int a, int count)
	{
		return (a % count + count) % count;
	}

	public static float Repeat(float a, float period)
	{
		return a - Mathf.Floor(a / period) * period;
	}

	/// <summary>
	/// Rotation about x (pitch), in degrees.
	/// </summary>
	public static Matrix4x4 RotationX(float degrees)
	{
		return Matrix4x4.Rotate(Quaternion.Euler(degrees, 0f, 0f));
	}

	/// <summary>
	/// Rotation about y (yaw), in degrees.
	/// </summary>
	public static Matrix4x4 RotationY(float degrees)
	{
		return Matrix4x4.Rotate(Quaternion.Euler(0f, degrees, 0f));
	}

	public static Scalar Abs(Scalar a)
	{
		return (a < 0) ? (-a) : a;
	}

	public static Scalar Min(Scalar a, Scalar b)
	{
		return (a < b) ? a : b;
	}

	public static Scalar Max(Scalar a, Scalar b)
	{
		return (a > b) ? a : b;
	}

	public static Scalar Clamp(Scalar a, Scalar min, Scalar max)
	{
		return (a < min) ? min : ((a > max) ? max : a);
	}

	/// <summary>
	/// Same sign, zero counted as positive.
	/// </summary>
	public static bool SameSign(Scalar a, Scalar b)
	{
		return (a.ty ^ b.ty) >= 0L;
	}

	public static bool OppositeSign(Scalar a, Scalar b)
	{
		return (a.ty ^ b.ty) < 0L;
	}

	public static Scalar Square(Scalar a)
	{
		return a * a;
	}

	public static Scalar Log(Scalar a)
	{
		return Scalar.FromDouble(Math.Log(a.ToDouble()));
	}

	public static Scalar Pow(Scalar a, Scalar power)
	{
		return Scalar.FromDouble(Math.Pow(a.ToDouble(), power.ToDouble()));
	}

	/// <summary>
	/// Zero for a value at or below zero.
	/// </summary>
	public static Scalar Sqrt(Scalar a)
	{
		return (a.ty > 0L) ? new Scalar((long)(Math.Sqrt((double)a.ty) * 65536.0)) : Tuning.Zero;
	}

	public static Scalar Atan2(Scalar y, Scalar x)
	{
		return Scalar.FromDouble(Math.Atan2(y.ToDouble(), x.ToDouble()));
	}

	public static int Floor(Scalar a)
	{
		return a.cly();
	}

	/// <summary>
	/// -1, 0 or 1.
	/// </summary>
	public static Scalar Sign(Scalar a)
	{
		return (Scalar)Math.Sign(a.ty);
	}

	public static Scalar Lerp(Scalar a, Scalar b, Scalar t)
	{
		return a + (b - a) * t;
	}

	/// <summary>
	/// Goes from center toward positive for t in 0..1 and toward negative for t in -1..0; t is
	/// clamped to -1..1.
	/// </summary>
	public static Scalar LerpSigned(Scalar center, Scalar negative, Scalar positive, Scalar t)
	{
		t = Clamp(t, -Tuning.One, Tuning.One);
		return (t >= 0) ? Lerp(center, positive, t) : Lerp(center, negative, -t);
	}

	/// <summary>
	/// Angle (4096 per turn) whose cosine is a; a is clamped to -1..1.
	/// </summary>
	public static Scalar Acos(Scalar a)
	{
		return Scalar.FromDouble(Math.Acos(Math.Clamp(a.ToDouble(), -1.0, 1.0)) * SineTable.HalfCycle / Math.PI);
	}

	public static Scalar Sin(Scalar angle)
	{
		return Scalar.FromDouble(Math.Sin(angle.ToDouble() * Math.PI / SineTable.HalfCycle));
	}

	public static Scalar Cos(Scalar angle)
	{
		return Scalar.FromDouble(Math.Cos(angle.ToDouble() * Math.PI / SineTable.HalfCycle));
	}

	/// <summary>
	/// Smoothstep of a 0..1 value: 3a² - 2a³.
	/// </summary>
	public static Scalar Smooth(Scalar a)
	{
		return a * a * (3 - 2 * a);
	}

	/// <summary>
	/// Growth curve whose slope falls as the count rises: the square root.
	/// </summary>
	public static Scalar Curve(Scalar a)
	{
		return Sqrt(a);
	}

	/// <summary>
	/// Closer than one unit.
	/// </summary>
	public static bool Near(Scalar a, Scalar b)
	{
		return Abs(a - b) < 1;
	}

	public static void MoveTowards(ref Scalar a, Scalar target, Scalar step)
	{
		a = (a < target) ? Min(a + step, target) : Max(a - step, target);
	}
}
