/// <summary>
/// The court's coefficient of restitution as a function of the impact angle (degrees) and the
/// impact speed (m/s): e = tv + tw * angle + tx * speed + ty * angle * speed, fitted through the
/// four "CoR" points of Court.Ini ("restitution angle time").
/// </summary>
internal class CourtCurve
{
	internal class CalibrationPoint
	{
		internal Scalar Restitution;

		internal Scalar Angle;

		internal Scalar Time;
	}

	internal Scalar tv;

	internal Scalar tw;

	internal Scalar tx;

	internal Scalar ty;

	/// <summary>Solves the four coefficients so the curve passes through the four points.</summary>
	internal void Calibrate(CalibrationPoint[] points)
	{
		double[,] m = new double[4, 5];
		for (int i = 0; i < 4; i++)
		{
			double a = points[i].Angle.ToFloat();
			double t = points[i].Time.ToFloat();
			m[i, 0] = 1.0;
			m[i, 1] = a;
			m[i, 2] = t;
			m[i, 3] = a * t;
			m[i, 4] = points[i].Restitution.ToFloat();
		}
		double[] c = new double[4];
		if (Solve(m, c))
		{
			this.tv = Scalar.FromFloat((float)c[0]);
			this.tw = Scalar.FromFloat((float)c[1]);
			this.tx = Scalar.FromFloat((float)c[2]);
			this.ty = Scalar.FromFloat((float)c[3]);
		}
		else
		{
			// Points that do not fix a surface (e.g. two alike) leave a flat curve at their mean.
			float sum = 0f;
			for (int i = 0; i < 4; i++)
			{
				sum += points[i].Restitution.ToFloat();
			}
			this.tv = Scalar.FromFloat(sum / 4f);
			this.tw = this.tx = this.ty = Tuning.Zero;
		}
	}

	/// <summary>Restitution at an impact angle and speed, never below zero.</summary>
	internal Scalar Evaluate(Scalar angle, Scalar time)
	{
		Scalar e = this.tv + this.tw * angle + this.tx * time + this.ty * angle * time;
		return MathUtil.Max(Tuning.Zero, e);
	}

	private static bool Solve(double[,] m, double[] result)
	{
		for (int col = 0; col < 4; col++)
		{
			int pivot = col;
			for (int row = col + 1; row < 4; row++)
			{
				if (System.Math.Abs(m[row, col]) > System.Math.Abs(m[pivot, col]))
				{
					pivot = row;
				}
			}
			if (System.Math.Abs(m[pivot, col]) < 1e-9)
			{
				return false;
			}
			for (int k = 0; k < 5; k++)
			{
				double swap = m[col, k];
				m[col, k] = m[pivot, k];
				m[pivot, k] = swap;
			}
			for (int row = 0; row < 4; row++)
			{
				if (row == col)
				{
					continue;
				}
				double f = m[row, col] / m[col, col];
				for (int k = col; k < 5; k++)
				{
					m[row, k] -= f * m[col, k];
				}
			}
		}
		for (int i = 0; i < 4; i++)
		{
			result[i] = m[i, 4] / m[i, i];
		}
		return true;
	}
}
