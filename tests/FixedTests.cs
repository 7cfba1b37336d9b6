/*
 * Tests the Scalar number type mixed with ints in both operand orders, along with its rounding,
 * text parsing and shifts, then FixedVector length, normalisation, dot and cross products and a
 * ScalarMatrix rotation. Expected values are compared exactly, except where a ToFloat result is
 * checked to a few decimal places.
 */
namespace Game.Tests
{
	using Xunit;

	public class FixedArithmeticTests
	{
		[Fact]
		public void MixedIntAndScalarRoundingParsingAndShifts()
		{
			Scalar a = new Scalar("2.5");
			Assert.Equal((Scalar)5, a * 2);
			Assert.Equal((Scalar)5, 2 * a);
			Assert.Equal(new Scalar("3.5"), 1 + a);
			Assert.Equal(new Scalar("-0.5"), 2 - a);
			Assert.Equal(new Scalar("1.25"), a / 2);
			// 10 / 2.5 comes out as exactly 4, which checks division with the int on the left.
			Assert.Equal((Scalar)4, 10 / a);
			Assert.Equal(new Scalar("6.25"), a * a);
			Assert.True(a > 2 && a < 3 && 2 < a && a != 2);
			// Percent(250) equals 2.5, meaning 100 percent maps to one.
			Assert.Equal(Tuning.Percent(250), a);
			// Rounding
			Assert.Equal(2, new Scalar("2.5").cly());
			Assert.Equal(3, new Scalar("2.5").RoundToInt());
			Assert.Equal(-2, new Scalar("-1.5").cly());
			Assert.Equal(3, (int)new Scalar("3.75"));
			// Text
			Assert.Equal(0.77f, new Scalar("0.77").ToFloat(), 5);
			Assert.Equal(-2.5f, new Scalar("-2.5").ToFloat());
			Assert.Equal((Scalar)185, new Scalar("185"));
			// Text that does not parse gives zero rather than throwing.
			Assert.Equal(Tuning.Zero, new Scalar("abc"));
			// Shifts
			Assert.Equal(new Scalar("2.5"), (Scalar)5 >> 1);
			Assert.Equal((Scalar)12, (Scalar)3 << 2);
			// -4 >> 1 is -2, so the shift keeps the sign.
			Assert.Equal((Scalar)(-2), (Scalar)(-4) >> 1);
		}
	}

	public class FixedVectorTests
	{
		[Fact]
		public void LengthAndNormalize()
		{
			FixedVector v = new FixedVector(3, 4, 12);
			// sqrt(9 + 16 + 144) = 13, while ccy's 5 matches sqrt(3² + 4²), the length of the x
			// and y parts alone.
			Assert.Equal((Scalar)13, v.Length());
			Assert.Equal((Scalar)5, v.ccy());
			FixedVector flat = new FixedVector(3, 4, 0);
			// Normalize returns the length it had, 5, and scales the vector to (0.6, 0.8, 0).
			Assert.Equal((Scalar)5, flat.Normalize());
			Assert.Equal(0.6f, flat.x.ToFloat(), 5);
			Assert.Equal(0.8f, flat.y.ToFloat(), 5);
			FixedVector zero = new FixedVector();
			// A zero vector returns zero and stays a zero vector.
			Assert.Equal(Tuning.Zero, zero.Normalize());
		}

		[Fact]
		public void DotAndCross()
		{
			// * is the dot product, 4 + 10 + 18 = 32, and ^ is the cross product.
			Assert.Equal((Scalar)32, new FixedVector(1, 2, 3) * new FixedVector(4, 5, 6));
			FixedVector c = new FixedVector(1, 0, 0) ^ new FixedVector(0, 1, 0);
			Assert.Equal(new FixedVector(0, 0, 1), c);
			// (2·6 − 3·5, 3·4 − 1·6, 1·5 − 2·4) = (−3, 6, −3).
			Assert.Equal(new FixedVector(-3, 6, -3), new FixedVector(1, 2, 3) ^ new FixedVector(4, 5, 6));
		}

		[Fact]
		public void MatrixRotatesVector()
		{
			// SetScalarAxisAngleIndex turns by minus the angle: a quarter turn (1024) about the
			// height axis takes x to -y.
			ScalarMatrix m = new ScalarMatrix();
			m.SetScalarAxisAngleIndex(new FixedVector(0, 0, 1), 1024);
			FixedVector r = m * new FixedVector(100, 0, 0);
			Assert.Equal(0f, r.x.ToFloat(), 3);
			Assert.Equal(-100f, r.y.ToFloat(), 3);
			Assert.Equal(0f, r.z.ToFloat(), 3);
			// If 1024 is a quarter turn, then 2048 is a half turn about x, so y and z both flip
			// sign.
			m.SetScalarAxisAngleIndex(new FixedVector(1, 0, 0), 2048);
			r = m * new FixedVector(0, 50, 20);
			Assert.Equal(-50f, r.y.ToFloat(), 3);
			Assert.Equal(-20f, r.z.ToFloat(), 3);
		}
	}
}
