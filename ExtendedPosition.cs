/*
 * Extends a PositionF with a second position used as an offset and two scale values, and can reset
 * or copy all of them together.
 */
using UnityEngine;

public class ExtendedPosition : PositionF
{
	public PositionF Offset = new PositionF();

	public float PrimaryScale;

	public float SecondaryScale;

	public void ResetAll()
	{
		Reset();
		Offset.Reset();
		PrimaryScale = (SecondaryScale = 0f);
	}

	/// <summary>
	/// Hides the base CopyFrom so that the offset and both scales are copied too, and returns this
	/// for chaining.
	/// </summary>
	public ExtendedPosition CopyFrom(ExtendedPosition other)
	{
		base.CopyFrom(other);
		Offset.CopyFrom(other.Offset);
		PrimaryScale = other.PrimaryScale;
		SecondaryScale = other.SecondaryScale;
		return this;
	}
}
