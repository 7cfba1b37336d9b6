/// <summary>
/// A mutable float vector with X, Y and Z fields. Named methods such as Add, Subtract, Scale,
/// Divide and Assign change this instance and return it for chaining. The operators build a new
/// instance and leave their operands unchanged.
/// </summary>
public class VectorF
{
	public float X;

	public float Y;

	public float Z;

	public VectorF()
	{
	}

	public VectorF(VectorF a)
	{
		X = a.X;
		Y = a.Y;
		Z = a.Z;
	}

	public VectorF(float x, float y, float z)
	{
		X = x;
		Y = y;
		Z = z;
	}

	public VectorF Assign(VectorF a)
	{
		X = a.X;
		Y = a.Y;
		Z = a.Z;
		return this;
	}

	/// <summary>
	/// Compares each component exactly as a float. Both sides are dereferenced, so a null operand
	/// throws NullReferenceException.
	/// </summary>
	public static bool operator ==(VectorF a, VectorF b)
	{
		if (a.X == b.X && a.Y == b.Y)
		{
			return a.Z == b.Z;
		}
		return false;
	}

	public static bool operator !=(VectorF a, VectorF b)
	{
		if (a.X == b.X && a.Y == b.Y)
		{
			return a.Z != b.Z;
		}
		return true;
	}

	public override bool Equals(object obj)
	{
		VectorF other = obj as VectorF;
		// The cast to object compares references, which avoids the overloaded == that would
		// dereference the null.
		if ((object)other == null)
		{
			return false;
		}
		return this == other;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static VectorF operator -(VectorF a)
	{
		return new VectorF(-a.X, -a.Y, -a.Z);
	}

	public static VectorF operator +(VectorF a, VectorF b)
	{
		return new VectorF(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
	}

	public VectorF Add(VectorF a)
	{
		X += a.X;
		Y += a.Y;
		Z += a.Z;
		return this;
	}

	public static VectorF operator -(VectorF a, VectorF b)
	{
		return new VectorF(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
	}

	public VectorF Subtract(VectorF a)
	{
		X -= a.X;
		Y -= a.Y;
		Z -= a.Z;
		return this;
	}

	/// <summary>
	/// Divides each component by b. With b = 0, IEEE float rules give infinities or NaN rather than
	/// an exception.
	/// </summary>
	public static VectorF operator /(VectorF a, float b)
	{
		return new VectorF(a.X / b, a.Y / b, a.Z / b);
	}

	public VectorF Divide(float a)
	{
		X /= a;
		Y /= a;
		Z /= a;
		return this;
	}

	public static VectorF operator *(VectorF a, float b)
	{
		return new VectorF(a.X * b, a.Y * b, a.Z * b);
	}

	/// <summary>
	/// Unlike operator *, this scales the vector in place and returns it, so any other reference to
	/// it sees the change.
	/// </summary>
	public VectorF Scale(float a)
	{
		X *= a;
		Y *= a;
		Z *= a;
		return this;
	}
}
