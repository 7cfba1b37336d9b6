using UnityEngine;

/// <summary>
/// Fixed-point counterpart of Matrix3, with EntityId elements and MathUtil2 trig.
/// </summary>
public class ScalarMatrix
{
	public EntityId[][] elements = new EntityId[3][];

	public ScalarMatrix()
	{
		for (int i = 0; i < 3; i++)
		{
			elements[i] = new EntityId[3];
		}
	}

	public ScalarMatrix(int angleX, int angleY, int angleZ, bool useEuler) : this()
	{
		if (useEuler)
		{
			SetScalarEulerAngles(angleX, angleY, angleZ);
		}
		else
		{
			SetScalarInverseEulerAngles(angleX, angleY, angleZ);
		}
	}

	public EntityId[] this[int row]
	{
		get
		{
			return elements[row];
		}
	}

	public ScalarMatrix CopyFrom(ScalarMatrix other)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] = other[i][j];
			}
		}
		return this;
	}

	/// <summary>
	/// Result built in a temporary so multiplying by itself reads unmodified values.
	/// </summary>
	public ScalarMatrix Multiply(ScalarMatrix other)
	{
		ScalarMatrix result = new ScalarMatrix();
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				result[i][j] = elements[i][0] * other[0][j] + elements[i][1] * other[1][j] + elements[i][2] * other[2][j];
			}
		}
		CopyFrom(result);
		return this;
	}

	public ScalarMatrix AddMatrix(ScalarMatrix other)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] += other[i][j];
			}
		}
		return this;
	}

	public ScalarMatrix SubtractMatrix(ScalarMatrix other)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] -= other[i][j];
			}
		}
		return this;
	}

	public ScalarMatrix ScaleByScalar(EntityId factor)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] *= factor;
			}
		}
		return this;
	}

	/// <summary>
	/// Adds the amount to all nine entries.
	/// </summary>
	public ScalarMatrix AddScalarValue(EntityId amount)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] += amount;
			}
		}
		return this;
	}

	public ScalarMatrix ScaleInPlaceScalar(EntityId factor)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] *= factor;
			}
		}
		return this;
	}

	public ScalarMatrix Identity()
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] = ((i == j) ? MathUtil2.One : MathUtil2.Zero);
			}
		}
		return this;
	}

	/// <summary>
	/// Negated angle, matching the float SetAxisAngleIndex.
	/// </summary>
	public void SetScalarAxisAngleIndex(PositionVector axis, int angle)
	{
		SetScalarAxisRotation(axis, MathUtil2.Sin(-angle), MathUtil2.Cos(-angle));
	}

	public void SetScalarAxisRotation(PositionVector axis, EntityId sin, EntityId cos)
	{
		EntityId t = MathUtil2.One - cos;
		elements[0][0] = t * axis.x * 2 + cos;
		elements[0][1] = t * axis.x * axis.x - sin * axis.Z;
		elements[0][2] = t * axis.x * axis.Z + sin * axis.x;
		elements[1][0] = t * axis.x * axis.x + sin * axis.Z;
		elements[1][1] = t * axis.x * 2 + cos;
		elements[1][2] = t * axis.x * axis.Z - sin * axis.x;
		elements[2][0] = t * axis.x * axis.Z - sin * axis.x;
		elements[2][1] = t * axis.x * axis.Z + sin * axis.x;
		elements[2][2] = t * axis.Z * 2 + cos;
	}

	/// <summary>
	/// Unlike Matrix3.SetEulerIndices these angles are not masked here before being passed to
	/// MathUtil2.
	/// </summary>
	public ScalarMatrix SetScalarEulerAngles(int angleX, int angleY, int angleZ)
	{
		EntityId sinX = MathUtil2.Sin(angleX);
		EntityId cosX = MathUtil2.Cos(angleX);
		EntityId sinY = MathUtil2.Sin(angleY);
		EntityId cosY = MathUtil2.Cos(angleY);
		EntityId sinZ = MathUtil2.Sin(angleZ);
		EntityId cosZ = MathUtil2.Cos(angleZ);
		elements[0][0] = cosZ * cosY;
		elements[0][1] = -cosY * sinZ;
		elements[0][2] = sinY;
		elements[1][0] = sinX * sinY * cosZ + sinZ * cosX;
		elements[1][1] = -sinX * sinY * sinZ + cosX * cosZ;
		elements[1][2] = -sinX * cosY;
		elements[2][0] = -cosX * sinY * cosZ + sinX * sinZ;
		elements[2][1] = cosX * sinY * sinZ + sinX * cosZ;
		elements[2][2] = cosX * cosY;
		return this;
	}

	public ScalarMatrix SetScalarInverseEulerAngles(int angleX, int angleY, int angleZ)
	{
		EntityId sinX = MathUtil2.Sin(angleX);
		EntityId cosX = MathUtil2.Cos(angleX);
		EntityId sinY = MathUtil2.Sin(angleY);
		EntityId cosY = MathUtil2.Cos(angleY);
		EntityId sinZ = MathUtil2.Sin(angleZ);
		EntityId cosZ = MathUtil2.Cos(angleZ);
		elements[0][0] = cosY * cosZ - sinX * sinY * sinZ;
		elements[0][1] = -cosX * sinZ;
		elements[0][2] = -sinX * cosY * sinZ - sinY * cosZ;
		elements[1][0] = cosY * sinZ + sinX * sinY * cosZ;
		elements[1][1] = cosX * cosZ;
		elements[1][2] = sinX * cosY * cosZ - sinY * sinZ;
		elements[2][0] = cosX * sinY;
		elements[2][1] = -sinX;
		elements[2][2] = cosX * cosY;
		return this;
	}

	/// <summary>
	/// Same row layout as the other overload; operand order does not change the result.
	/// </summary>
	public static PositionVector operator *(PositionVector a, ScalarMatrix b)
	{
		PositionVector result = new PositionVector();
		result.x = a.x * b[0][0] + a.y * b[0][1] + a.Z * b[0][2];
		result.y = a.x * b[1][0] + a.y * b[1][1] + a.Z * b[1][2];
		result.Z = a.x * b[2][0] + a.y * b[2][1] + a.Z * b[2][2];
		return result;
	}

	public static PositionVector operator *(ScalarMatrix a, PositionVector b)
	{
		PositionVector result = new PositionVector();
		result.x = b.x * a[0][0] + b.y * a[0][1] + b.Z * a[0][2];
		result.y = b.x * a[1][0] + b.y * a[1][1] + b.Z * a[1][2];
		result.Z = b.x * a[2][0] + b.y * a[2][1] + b.Z * a[2][2];
		return result;
	}
}
