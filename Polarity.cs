/*
 * Holds a sign of -1, 0 or 1 in an sbyte. Every multiplication operator negates the other operand
 * only when Sign is negative, so a zero sign acts like +1 in products. Unary minus, the int
 * conversion and the comparisons use the raw sign.
 */
using UnityEngine;
internal class Polarity
{
	internal sbyte Sign;

	public override string ToString()
	{
		return Sign.ToString();
	}

	internal Polarity Set(int a)
	{
		this.Sign = (sbyte)a;
		// The assert accepts only -1, 0 and 1.
		global::Assert.Check(global::UnityEngine.Mathf.Abs(a) == 1 || a == 0, string.Empty);
		return this;
	}

	public static int operator -(Polarity a)
	{
		return -(int)a.Sign;
	}

	public static implicit operator int(Polarity a)
	{
		return (int)a.Sign;
	}

	internal void Negate()
	{
		// A zero sign stays zero.
		this.Sign = (sbyte)(-(sbyte)this.Sign);
	}

	public static int operator *(int a, Polarity b)
	{
		return (b.Sign >= 0) ? a : (-a);
	}

	public static int operator *(Polarity a, int b)
	{
		return (a.Sign >= 0) ? b : (-b);
	}

	public static Scalar operator *(Scalar a, Polarity b)
	{
		return (b.Sign >= 0) ? a : (-a);
	}

	public static Scalar operator *(Polarity a, Scalar b)
	{
		return (a.Sign >= 0) ? b : (-b);
	}

	public static sbyte operator *(Polarity a, sbyte b)
	{
		// Negating -128 is cast back to sbyte, so in an unchecked context it stays -128.
		return (a.Sign >= 0) ? b : (sbyte)(-b);
	}

	public static sbyte operator *(sbyte a, Polarity b)
	{
		return (b.Sign >= 0) ? a : (sbyte)(-a);
	}

	public static short operator *(Polarity a, short b)
	{
		return (a.Sign >= 0) ? b : (short)(-b);
	}

	public static short operator *(short a, Polarity b)
	{
		return (b.Sign >= 0) ? a : (short)(-a);
	}

	public static int operator *(Polarity a, Polarity b)
	{
		// Gives b's sign, negated only when a is negative; for example, a = 0 and b = -1 give -1.
		return (a.Sign >= 0) ? ((int)b.Sign) : (-(int)b.Sign);
	}

	public static bool operator >(Polarity a, int b)
	{
		return (int)a.Sign > b;
	}

	public static bool operator <(Polarity a, int b)
	{
		return (int)a.Sign < b;
	}

	public static bool operator ==(Polarity a, Polarity b)
	{
		return a.Sign == b.Sign;
	}

	public override bool Equals(object a)
	{
		return (a is Polarity) && this == (Polarity)a;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator !=(Polarity a, Polarity b)
	{
		return a.Sign != b.Sign;
	}
}
