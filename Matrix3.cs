/*
 * A 3×3 float matrix stored as three row arrays, whose methods change the matrix in place and
 * return this so calls can be chained. Rotations can be built from Euler angles in radians, or
 * from integer angle indices looked up in SineTable's 4096-step table, where a full turn is 4096.
 * SineTable.FillTable must have run before any index-based method is used, because the table holds
 * zeros until then. Multiplying a PositionF by a Matrix3 in either operand order applies the
 * matrix to the vector as a column.
 */
using UnityEngine;

public class Matrix3
{
	/// <summary>
	/// Row-major: elements[row][column]. The parameterless constructor allocates all three rows.
	/// </summary>
	public float[][] elements = new float[3][];

	public Matrix3()
	{
		for (int i = 0; i < 3; i++)
		{
			elements[i] = new float[3];
		}
	}

	/// <summary>
	/// Chains to this() so the rows exist before either index-based setter writes into them.
	/// </summary>
	public Matrix3(int angleX, int angleY, int angleZ, bool useEuler) : this()
	{
		if (useEuler)
		{
			SetEulerIndices(angleX, angleY, angleZ);
		}
		else
		{
			SetInverseEulerIndices(angleX, angleY, angleZ);
		}
	}

	/// <summary>
	/// Returns the row array itself, so m[i][j] = v writes straight into this matrix.
	/// </summary>
	public float[] this[int row]
	{
		get
		{
			return elements[row];
		}
	}

	public Matrix3 CopyFrom(Matrix3 other)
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
	/// Sets this to this × other. Each product is built in a temporary matrix and copied back only
	/// at the end, so the inputs are never read after being overwritten, and a.Multiply(a) still
	/// squares correctly.
	/// </summary>
	public Matrix3 Multiply(Matrix3 other)
	{
		Matrix3 result = new Matrix3();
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

	public Matrix3 AddMatrix(Matrix3 other)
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

	public Matrix3 SubtractMatrix(Matrix3 other)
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

	public Matrix3 ScaleBy(float factor)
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

	public Matrix3 AddScalar(float amount)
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

	public Matrix3 ScaleInPlace(float factor)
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

	public Matrix3 Identity()
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				elements[i][j] = ((i == j) ? 1 : 0);
			}
		}
		return this;
	}

	public float SinAt(int angle)
	{
		// The mask wraps any int into 0..4095, negatives included: -1 & 0xFFF is 4095, the last
		// step before a full turn.
		return SineTable.SineValues[angle & 0xFFF];
	}

	public float CosAt(int angle)
	{
		// Cosine is the sine a quarter turn ahead. For angle 0 the index is 1024, and
		// SineValues[1024] = sin(π/2) = 1.
		return SineTable.SineValues[(angle + 1024) & 0xFFF];
	}

	public void SetAxisAngleIndex(PositionF axis, int angle)
	{
		// Negating the angle builds the rotation in the opposite direction: sin(-a) = -sin(a) and
		// cos(-a) = cos(a).
		SetAxisRotation(axis, SinAt(-angle), CosAt(-angle));
	}

	/// <summary>
	/// Fills the axis–angle (Rodrigues) rotation matrix. The result is a pure rotation only if axis
	/// has unit length. With axis (0,0,1), the top-left 2×2 block becomes [cos, -sin; sin, cos].
	/// </summary>
	public void SetAxisRotation(PositionF axis, float sin, float cos)
	{
		float t = 1f - cos;
		elements[0][0] = t * axis.x * axis.x + cos;
		elements[0][1] = t * axis.x * axis.y - sin * axis.Z;
		elements[0][2] = t * axis.x * axis.Z + sin * axis.y;
		elements[1][0] = t * axis.x * axis.y + sin * axis.Z;
		elements[1][1] = t * axis.y * axis.y + cos;
		elements[1][2] = t * axis.y * axis.Z - sin * axis.x;
		elements[2][0] = t * axis.x * axis.Z - sin * axis.y;
		elements[2][1] = t * axis.y * axis.Z + sin * axis.x;
		elements[2][2] = t * axis.Z * axis.Z + cos;
	}

	/// <summary>
	/// Angles are in radians. The result equals Rx·Ry·Rz, the three standard axis rotations
	/// multiplied in that order.
	/// </summary>
	public Matrix3 SetEulerAngles(float angleX, float angleY, float angleZ)
	{
		float sinX = Mathf.Sin(angleX);
		float cosX = Mathf.Cos(angleX);
		float sinY = Mathf.Sin(angleY);
		float cosY = Mathf.Cos(angleY);
		float sinZ = Mathf.Sin(angleZ);
		float cosZ = Mathf.Cos(angleZ);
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

	/// <summary>
	/// Same layout as SetEulerAngles, but each angle is an index into the sine table (4096 per
	/// turn), wrapped into range first.
	/// </summary>
	public Matrix3 SetEulerIndices(int angleX, int angleY, int angleZ)
	{
		angleX &= 0xFFF;
		angleY &= 0xFFF;
		angleZ &= 0xFFF;
		float sinX = SinAt(angleX);
		float cosX = CosAt(angleX);
		float sinY = SinAt(angleY);
		float cosY = CosAt(angleY);
		float sinZ = SinAt(angleZ);
		float cosZ = CosAt(angleZ);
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

	/// <summary>
	/// Uses the same sine and cosine values as SetEulerIndices but a different arrangement of
	/// terms; for example, element [2][1] is simply -sinX.
	/// </summary>
	public Matrix3 SetInverseEulerIndices(int angleX, int angleY, int angleZ)
	{
		angleX &= 0xFFF;
		angleY &= 0xFFF;
		angleZ &= 0xFFF;
		float sinX = SinAt(angleX);
		float cosX = CosAt(angleX);
		float sinY = SinAt(angleY);
		float cosY = CosAt(angleY);
		float sinZ = SinAt(angleZ);
		float cosZ = CosAt(angleZ);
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
	/// Radian version of SetInverseEulerIndices, filling the identical term layout.
	/// </summary>
	public Matrix3 SetInverseEulerAngles(float angleX, float angleY, float angleZ)
	{
		float sinX = Mathf.Sin(angleX);
		float cosX = Mathf.Cos(angleX);
		float sinY = Mathf.Sin(angleY);
		float cosY = Mathf.Cos(angleY);
		float sinZ = Mathf.Sin(angleZ);
		float cosZ = Mathf.Cos(angleZ);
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
	/// Each result component is a matrix row dotted with the vector, which is the same M·v computed
	/// by the other operand order below.
	/// </summary>
	public static PositionF operator *(PositionF a, Matrix3 b)
	{
		PositionF result = new PositionF();
		result.x = a.x * b[0][0] + a.y * b[0][1] + a.Z * b[0][2];
		result.y = a.x * b[1][0] + a.y * b[1][1] + a.Z * b[1][2];
		result.Z = a.x * b[2][0] + a.y * b[2][1] + a.Z * b[2][2];
		return result;
	}

	public static PositionF operator *(Matrix3 a, PositionF b)
	{
		PositionF result = new PositionF();
		result.x = b.x * a[0][0] + b.y * a[0][1] + b.Z * a[0][2];
		result.y = b.x * a[1][0] + b.y * a[1][1] + b.Z * a[1][2];
		result.Z = b.x * a[2][0] + b.y * a[2][1] + b.Z * a[2][2];
		return result;
	}
}
