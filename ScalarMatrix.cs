/*
 * A 3x3 matrix of Scalar values, stored as three row arrays. Most operations change the receiver
 * in place and return it, so calls can be chained. Rotations come either from integer angles
 * passed to Tuning.Sin and Tuning.Cos, in one of two axis orders picked by the constructor flag,
 * or from an axis with a sine and cosine pair. The * operators then apply a finished matrix to a
 * FixedVector.
 */
using UnityEngine;

/// <summary>
/// Fixed-point counterpart of Matrix3, with Scalar elements and Tuning trig.
/// </summary>
public class ScalarMatrix
{
	/// <summary>
	/// Only the outer array is created here; the rows stay null until the parameterless constructor
	/// allocates them.
	/// </summary>
	public Scalar[][] elements = new Scalar[3][];

	public ScalarMatrix()
	{
		for (int i = 0; i < 3; i++)
		{
			// New rows hold default Scalar entries, not an identity, so call Identity or a setter
			// before using the matrix as a transform.
			elements[i] = new Scalar[3];
		}
	}

	/// <summary>
	/// Chaining to this() allocates the rows before either setter writes into them.
	/// </summary>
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

	public Scalar[] this[int row]
	{
		get
		{
			// Returns the live row array, so m[i][j] = v writes straight into this matrix; the
			// setters and operators depend on that.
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

	public ScalarMatrix ScaleByScalar(Scalar factor)
	{
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				// Has the same loop as ScaleInPlaceScalar: each entry is multiplied by factor and
				// the matrix is returned.
				elements[i][j] *= factor;
			}
		}
		return this;
	}

	/// <summary>
	/// Adds the amount to all nine entries.
	/// </summary>
	public ScalarMatrix AddScalarValue(Scalar amount)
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

	public ScalarMatrix ScaleInPlaceScalar(Scalar factor)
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
				// Sets the diagonal to Tuning.One and every other entry to Tuning.Zero, whatever
				// the matrix held before.
				elements[i][j] = ((i == j) ? Tuning.One : Tuning.Zero);
			}
		}
		return this;
	}

	/// <summary>
	/// Negated angle, matching the float SetAxisAngleIndex.
	/// </summary>
	public void SetScalarAxisAngleIndex(FixedVector axis, int angle)
	{
		SetScalarAxisRotation(axis, Tuning.Sin(-angle), Tuning.Cos(-angle));
	}

	public void SetScalarAxisRotation(FixedVector axis, Scalar sin, Scalar cos)
	{
		// For a unit-length axis this is the axis-angle rotation formula; a longer axis also
		// scales the result. With sin Zero and cos One, t is zero, every t term drops out, and the
		// matrix becomes the identity.
		Scalar t = Tuning.One - cos;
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
	/// Unlike Matrix3.SetEulerIndices these angles are not masked here before being passed to
	/// Tuning.
	/// </summary>
	public ScalarMatrix SetScalarEulerAngles(int angleX, int angleY, int angleZ)
	{
		Scalar sinX = Tuning.Sin(angleX);
		Scalar cosX = Tuning.Cos(angleX);
		Scalar sinY = Tuning.Sin(angleY);
		Scalar cosY = Tuning.Cos(angleY);
		Scalar sinZ = Tuning.Sin(angleZ);
		Scalar cosZ = Tuning.Cos(angleZ);
		// The entries equal the product Rx·Ry·Rz of single-axis rotations, so Y's sine alone fills
		// [0][2].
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
		Scalar sinX = Tuning.Sin(angleX);
		Scalar cosX = Tuning.Cos(angleX);
		Scalar sinY = Tuning.Sin(angleY);
		Scalar cosY = Tuning.Cos(angleY);
		Scalar sinZ = Tuning.Sin(angleZ);
		Scalar cosZ = Tuning.Cos(angleZ);
		// The axis order differs from SetScalarEulerAngles: X's negated sine alone fills [2][1]
		// instead, so the two setters give different matrices for the same angles.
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
	public static FixedVector operator *(FixedVector a, ScalarMatrix b)
	{
		FixedVector result = new FixedVector();
		// Row i of the matrix dotted with the vector gives component i, which treats the vector as
		// a column.
		result.x = a.x * b[0][0] + a.y * b[0][1] + a.Z * b[0][2];
		result.y = a.x * b[1][0] + a.y * b[1][1] + a.Z * b[1][2];
		result.Z = a.x * b[2][0] + a.y * b[2][1] + a.Z * b[2][2];
		return result;
	}

	public static FixedVector operator *(ScalarMatrix a, FixedVector b)
	{
		FixedVector result = new FixedVector();
		result.x = b.x * a[0][0] + b.y * a[0][1] + b.Z * a[0][2];
		result.y = b.x * a[1][0] + b.y * a[1][1] + b.Z * a[1][2];
		result.Z = b.x * a[2][0] + b.y * a[2][1] + b.Z * a[2][2];
		return result;
	}
}
