/*
 * A mutable three-component float vector. Named methods such as Add, Scale and Divide change this
 * instance and return it for chaining, while the operators always return a new instance. Equality
 * is an exact, component-by-component float comparison. Vector × vector gives the dot product and
 * ^ gives the cross product.
 */
using System;
using UnityEngine;

public class PositionF
{
	public float x;

	public float y;

	public float Z;

	/// <summary>
	/// One instance shared by all code, so changing its fields through Add, Scale or CopyFrom
	/// changes it for every user.
	/// </summary>
	public static PositionF ZeroVector = new PositionF(0f, 0f, 0f);

	public PositionF()
	{
	}

	public PositionF(PositionF other)
	{
		x = other.x;
		y = other.y;
		Z = other.Z;
	}

	public PositionF(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		Z = z;
	}

	public void Reset()
	{
		x = (y = (Z = 0f));
	}

	/// <summary>
	/// Exact float comparison with no tolerance. Both operands are dereferenced, so a null on
	/// either side throws NullReferenceException.
	/// </summary>
	public static bool operator ==(PositionF a, PositionF b)
	{
		if (a.x == b.x && a.y == b.y)
		{
			return a.Z == b.Z;
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		PositionF other = obj as PositionF;
		// The cast to object uses reference comparison and skips the overloaded ==, which would
		// dereference null.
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

	public static bool operator !=(PositionF a, PositionF b)
	{
		if (a.x == b.x && a.y == b.y)
		{
			return a.Z != b.Z;
		}
		return true;
	}

	public PositionF CopyFrom(PositionF other)
	{
		x = other.x;
		y = other.y;
		Z = other.Z;
		return this;
	}

	public PositionF Add(PositionF other)
	{
		x += other.x;
		y += other.y;
		Z += other.Z;
		return this;
	}

	public PositionF Subtract(PositionF other)
	{
		x -= other.x;
		y -= other.y;
		Z -= other.Z;
		return this;
	}

	public static PositionF operator +(PositionF a, PositionF b)
	{
		return new PositionF(a.x + b.x, a.y + b.y, a.Z + b.Z);
	}

	public static PositionF operator -(PositionF a, PositionF b)
	{
		return new PositionF(a.x - b.x, a.y - b.y, a.Z - b.Z);
	}

	public static PositionF operator -(PositionF a)
	{
		return new PositionF(-a.x, -a.y, -a.Z);
	}

	public PositionF Scale(float factor)
	{
		x *= factor;
		y *= factor;
		Z *= factor;
		return this;
	}

	public PositionF Divide(float factor)
	{
		x /= factor;
		y /= factor;
		Z /= factor;
		return this;
	}

	public static PositionF operator *(PositionF a, float k)
	{
		return new PositionF(a.x * k, a.y * k, a.Z * k);
	}

	public static PositionF operator /(PositionF a, float k)
	{
		return new PositionF(a.x / k, a.y / k, a.Z / k);
	}

	/// <summary>
	/// Dot product: (1,2,3) * (4,5,6) = 4 + 10 + 18 = 32.
	/// </summary>
	public static float operator *(PositionF a, PositionF b)
	{
		return a.x * b.x + a.y * b.y + a.Z * b.Z;
	}

	/// <summary>
	/// Cross product: (1,0,0) ^ (0,1,0) gives (0·0−0·1, 0·0−1·0, 1·1−0·0) = (0,0,1).
	/// </summary>
	public static PositionF operator ^(PositionF a, PositionF b)
	{
		return new PositionF(a.y * b.Z - a.Z * b.y, a.Z * b.x - a.x * b.Z, a.x * b.y - a.y * b.x);
	}

	public float Magnitude()
	{
		return Mathf.Sqrt(x * x + y * y + Z * Z);
	}

	public float SqrMagnitude()
	{
		return x * x + y * y + Z * Z;
	}

	/// <summary>
	/// Returns the length it had before scaling. A zero vector is left as it is and returns 0,
	/// which avoids dividing by zero.
	/// </summary>
	public float Normalize()
	{
		float length = Mathf.Sqrt(x * x + y * y + Z * Z);
		if (length != 0f)
		{
			Scale(1f / length);
		}
		return length;
	}

	/// <summary>
	/// Index 0, 1 or 2 maps to x, y or Z. Any other index throws InvalidOperationException, for
	/// reads and writes alike.
	/// </summary>
	public float this[int index]
	{
		get
		{
			switch (index)
			{
			case 0:
				return x;
			case 1:
				return y;
			case 2:
				return Z;
			default:
				throw new InvalidOperationException("Index " + index + "for CPositionF is out of range");
			}
		}
		set
		{
			switch (index)
			{
			case 0:
				x = value;
				break;
			case 1:
				y = value;
				break;
			case 2:
				Z = value;
				break;
			default:
				throw new InvalidOperationException("Index " + index + "for CPositionF is out of range");
			}
		}
	}

	public override string ToString()
	{
		return x + " ; " + y + " ; " + Z;
	}

	public static int SizeInBytes()
	{
		// Three 4-byte floats, x, y and Z: 3 × 4 = 12.
		return 12;
	}
}
