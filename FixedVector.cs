/// <summary>
/// Fixed-point position or direction: x across the court, y along it (toward the far baseline)
/// and z the height above the ground.
/// </summary>
public struct FixedVector
{
	public Scalar x;

	public Scalar y;

	public Scalar z;

	public FixedVector(Scalar x, Scalar y, Scalar z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public FixedVector(int x, int y, int z) : this((Scalar)x, (Scalar)y, (Scalar)z)
	{
	}

	public FixedVector(Scalar x, Scalar y, int z) : this(x, y, (Scalar)z)
	{
	}

	public FixedVector(Scalar x, int y, Scalar z) : this(x, (Scalar)y, z)
	{
	}

	public FixedVector(int x, Scalar y, Scalar z) : this((Scalar)x, y, z)
	{
	}

	public FixedVector(Scalar x, int y, int z) : this(x, (Scalar)y, (Scalar)z)
	{
	}

	public FixedVector(int x, Scalar y, int z) : this((Scalar)x, y, (Scalar)z)
	{
	}

	public FixedVector(int x, int y, Scalar z) : this((Scalar)x, (Scalar)y, z)
	{
	}

	public Scalar X
	{
		get { return this.x; }
		set { this.x = value; }
	}

	public Scalar Y
	{
		get { return this.y; }
		set { this.y = value; }
	}

	public Scalar Z
	{
		get { return this.z; }
		set { this.z = value; }
	}

	/// <summary>Component by index: 0 is x, 1 is y, 2 is z.</summary>
	public Scalar this[int index]
	{
		get { return index == 0 ? this.x : (index == 1 ? this.y : this.z); }
		set
		{
			if (index == 0) this.x = value;
			else if (index == 1) this.y = value;
			else this.z = value;
		}
	}

	/// <summary>
	/// Size in bytes of a vector in the replay stream: three 16-bit tenths.
	/// </summary>
	public static int ccq()
	{
		return 6;
	}

	/// <summary>
	/// Writes x, y and z as raw 64-bit values; Load reads them back in the same order.
	/// </summary>
	public void ccr(DataFile stream)
	{
		stream.WriteLong(this.x.ty);
		stream.WriteLong(this.y.ty);
		stream.WriteLong(this.z.ty);
	}

	public void Load(DataFile stream)
	{
		this.x = (Scalar)stream.ReadLong();
		this.y = (Scalar)stream.ReadLong();
		this.z = (Scalar)stream.ReadLong();
	}

	public Scalar Length()
	{
		return MathUtil.Sqrt(this * this);
	}

	/// <summary>
	/// Length on the ground, the height left out.
	/// </summary>
	public Scalar ccy()
	{
		return MathUtil.Sqrt(this.x * this.x + this.y * this.y);
	}

	/// <summary>
	/// Scales to length 1 and returns the length it had; a zero vector stays zero.
	/// </summary>
	public Scalar Normalize()
	{
		Scalar length = this.Length();
		if ((bool)length)
		{
			this.x /= length;
			this.y /= length;
			this.z /= length;
		}
		return length;
	}

	public override string ToString()
	{
		return "(" + this.x + ", " + this.y + ", " + this.z + ")";
	}

	public static FixedVector operator +(FixedVector a, FixedVector b)
	{
		return new FixedVector(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static FixedVector operator -(FixedVector a, FixedVector b)
	{
		return new FixedVector(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static FixedVector operator -(FixedVector a)
	{
		return new FixedVector(-a.x, -a.y, -a.z);
	}

	public static FixedVector operator *(FixedVector a, Scalar b)
	{
		return new FixedVector(a.x * b, a.y * b, a.z * b);
	}

	public static FixedVector operator *(Scalar a, FixedVector b)
	{
		return new FixedVector(a * b.x, a * b.y, a * b.z);
	}

	public static FixedVector operator *(FixedVector a, int b)
	{
		return new FixedVector(a.x * b, a.y * b, a.z * b);
	}

	public static FixedVector operator *(int a, FixedVector b)
	{
		return new FixedVector(a * b.x, a * b.y, a * b.z);
	}

	public static FixedVector operator /(FixedVector a, Scalar b)
	{
		return new FixedVector(a.x / b, a.y / b, a.z / b);
	}

	public static FixedVector operator /(FixedVector a, int b)
	{
		return new FixedVector(a.x / b, a.y / b, a.z / b);
	}

	/// <summary>
	/// Dot product.
	/// </summary>
	public static Scalar operator *(FixedVector a, FixedVector b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	/// <summary>
	/// Cross product.
	/// </summary>
	public static FixedVector operator ^(FixedVector a, FixedVector b)
	{
		return new FixedVector(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}
}
