using System;
using System.Globalization;

/// <summary>
/// Fixed-point number: the long ty holds the value times 2^32, so a uint draw of the random
/// generator taken as raw bits lies in [0, 1). (Scalar)int and new Scalar(int) make a value;
/// (Scalar)long, new Scalar(long) and (long)s are the raw bits, as the binary files store them.
/// An int converts to a Scalar value, and a Scalar counts as true when it is not zero.
/// </summary>
public struct Scalar
{
	public const int FractionBits = 32;

	public long ty;

	public Scalar(int value)
	{
		this.ty = (long)value << FractionBits;
	}

	public Scalar(long raw)
	{
		this.ty = raw;
	}

	/// <summary>
	/// Parses "2.5", "-0.05" or "185" with '.' as the decimal point; text that is not a number
	/// gives zero.
	/// </summary>
	public Scalar(string text)
	{
		decimal d;
		this.ty = (text != null && decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) ? (long)Math.Round(d * 4294967296m) : 0L;
	}

	public static Scalar Raw(long raw)
	{
		return new Scalar(raw);
	}

	public static Scalar FromFloat(float value)
	{
		return new Scalar((long)Math.Round((double)value * 4294967296.0));
	}

	public static Scalar FromDouble(double value)
	{
		return new Scalar((long)Math.Round(value * 4294967296.0));
	}

	public float ToFloat()
	{
		return (float)((double)this.ty / 4294967296.0);
	}

	public double ToDouble()
	{
		return (double)this.ty / 4294967296.0;
	}

	/// <summary>
	/// Integer part, rounded down (-1.5 gives -2).
	/// </summary>
	public int cly()
	{
		return (int)(this.ty >> FractionBits);
	}

	public int RoundToInt()
	{
		return (int)(this.ty + (1L << (FractionBits - 1)) >> FractionBits);
	}

	public override string ToString()
	{
		return this.ToDouble().ToString(CultureInfo.InvariantCulture);
	}

	public override bool Equals(object obj)
	{
		return obj is Scalar && ((Scalar)obj).ty == this.ty;
	}

	public override int GetHashCode()
	{
		return this.ty.GetHashCode();
	}

	public static implicit operator Scalar(int value)
	{
		return new Scalar(value);
	}

	public static explicit operator Scalar(long raw)
	{
		return new Scalar(raw);
	}

	public static explicit operator int(Scalar a)
	{
		return a.cly();
	}

	public static explicit operator long(Scalar a)
	{
		return a.ty;
	}

	public static implicit operator bool(Scalar a)
	{
		return a.ty != 0L;
	}

	public static bool operator true(Scalar a)
	{
		return a.ty != 0L;
	}

	public static bool operator false(Scalar a)
	{
		return a.ty == 0L;
	}

	public static bool operator !(Scalar a)
	{
		return a.ty == 0L;
	}

	public static Scalar operator -(Scalar a)
	{
		return new Scalar(-a.ty);
	}

	public static Scalar operator ++(Scalar a)
	{
		return new Scalar(a.ty + (1L << FractionBits));
	}

	public static Scalar operator --(Scalar a)
	{
		return new Scalar(a.ty - (1L << FractionBits));
	}

	public static Scalar operator +(Scalar a, Scalar b)
	{
		return new Scalar(a.ty + b.ty);
	}

	public static Scalar operator +(Scalar a, int b)
	{
		return new Scalar(a.ty + ((long)b << FractionBits));
	}

	public static Scalar operator +(int a, Scalar b)
	{
		return new Scalar(((long)a << FractionBits) + b.ty);
	}

	public static Scalar operator -(Scalar a, Scalar b)
	{
		return new Scalar(a.ty - b.ty);
	}

	public static Scalar operator -(Scalar a, int b)
	{
		return new Scalar(a.ty - ((long)b << FractionBits));
	}

	public static Scalar operator -(int a, Scalar b)
	{
		return new Scalar(((long)a << FractionBits) - b.ty);
	}

	/// <summary>
	/// The 128-bit product keeps every bit before the shift back to 32 fraction bits.
	/// </summary>
	public static Scalar operator *(Scalar a, Scalar b)
	{
		return new Scalar((long)((Int128)a.ty * b.ty >> FractionBits));
	}

	public static Scalar operator *(Scalar a, int b)
	{
		return new Scalar(a.ty * b);
	}

	public static Scalar operator *(int a, Scalar b)
	{
		return new Scalar(a * b.ty);
	}

	public static Scalar operator /(Scalar a, Scalar b)
	{
		// A zero divisor saturates, as fixed-point division does, rather than throwing.
		if (b.ty == 0) return new Scalar(a.ty < 0 ? long.MinValue : long.MaxValue);
		return new Scalar((long)(((Int128)a.ty << FractionBits) / b.ty));
	}

	public static Scalar operator /(Scalar a, int b)
	{
		return new Scalar(a.ty / b);
	}

	public static Scalar operator /(int a, Scalar b)
	{
		return new Scalar((long)(((Int128)a << (2 * FractionBits)) / b.ty));
	}

	public static Scalar operator <<(Scalar a, int shift)
	{
		return new Scalar(a.ty << shift);
	}

	public static Scalar operator >>(Scalar a, int shift)
	{
		return new Scalar(a.ty >> shift);
	}

	public static bool operator ==(Scalar a, Scalar b)
	{
		return a.ty == b.ty;
	}

	public static bool operator !=(Scalar a, Scalar b)
	{
		return a.ty != b.ty;
	}

	public static bool operator <(Scalar a, Scalar b)
	{
		return a.ty < b.ty;
	}

	public static bool operator >(Scalar a, Scalar b)
	{
		return a.ty > b.ty;
	}

	public static bool operator <=(Scalar a, Scalar b)
	{
		return a.ty <= b.ty;
	}

	public static bool operator >=(Scalar a, Scalar b)
	{
		return a.ty >= b.ty;
	}

	public static bool operator ==(Scalar a, int b)
	{
		return a.ty == (long)b << FractionBits;
	}

	public static bool operator !=(Scalar a, int b)
	{
		return a.ty != (long)b << FractionBits;
	}

	public static bool operator <(Scalar a, int b)
	{
		return a.ty < (long)b << FractionBits;
	}

	public static bool operator >(Scalar a, int b)
	{
		return a.ty > (long)b << FractionBits;
	}

	public static bool operator <=(Scalar a, int b)
	{
		return a.ty <= (long)b << FractionBits;
	}

	public static bool operator >=(Scalar a, int b)
	{
		return a.ty >= (long)b << FractionBits;
	}

	public static bool operator ==(int a, Scalar b)
	{
		return b == a;
	}

	public static bool operator !=(int a, Scalar b)
	{
		return b != a;
	}

	public static bool operator <(int a, Scalar b)
	{
		return b > a;
	}

	public static bool operator >(int a, Scalar b)
	{
		return b < a;
	}

	public static bool operator <=(int a, Scalar b)
	{
		return b >= a;
	}

	public static bool operator >=(int a, Scalar b)
	{
		return b <= a;
	}
}
