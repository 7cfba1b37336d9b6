/*
 * Scene object that keeps a current and a target pose (position, rotation and scale) and moves its
 * Anchor between them. The capture methods copy the Anchor into either pose, SnapToTarget copies
 * the target into the current pose, and TweenStep writes an interpolated pose to the Anchor.
 * TweenStep never updates the current pose, so a is a fraction of the whole captured span, and
 * callers pass an increasing a.
 */
using UnityEngine;

class TweenObject : SceneObject
{
	internal Vector3 CurrentPos;

	internal Vector3 TargetPos = Vector3.zero;

	internal Quaternion CurrentRot;

	internal Vector3 CurrentScale = Vector3.one;

	internal Vector3 TargetScale = Vector3.one;

	internal Quaternion TargetRot = Quaternion.identity;

	internal TweenObject()
	{
		this.TargetPos = Vector3.zero;
		this.CurrentScale = Vector3.one;
		this.TargetScale = Vector3.one;
		this.TargetRot = Quaternion.identity;
	}

	internal TweenObject(string a, SceneObject.MaterialMode b = SceneObject.MaterialMode.hs)
	{
		this.TargetPos = Vector3.zero;
		this.CurrentScale = Vector3.one;
		this.TargetScale = Vector3.one;
		this.TargetRot = Quaternion.identity;
		this.Create(a, b, false);
	}

	internal void CaptureCurrent()
	{
		// Before Create has run, the stored values stay unchanged.
		if (this.Anchor != null)
		{
			this.CurrentPos = this.Anchor.localPosition;
			this.CurrentRot = this.Anchor.localRotation;
			this.CurrentScale = this.Anchor.localScale;
		}
	}

	internal void CaptureTarget()
	{
		if (this.Anchor != null)
		{
			this.TargetPos = this.Anchor.localPosition;
			this.TargetRot = this.Anchor.localRotation;
			this.TargetScale = this.Anchor.localScale;
		}
	}

	internal void SetCurrent(Vector3 a, Quaternion b)
	{
		this.CurrentPos = a;
		this.CurrentRot = b;
	}

	internal void SnapToTarget()
	{
		this.CurrentPos = this.TargetPos;
		this.CurrentRot = this.TargetRot;
		this.CurrentScale = this.TargetScale;
	}

	internal void SetTarget(Vector3 a, Quaternion b)
	{
		this.TargetPos = a;
		this.TargetRot = b;
	}

	internal void SnapAndCapture()
	{
		this.SnapToTarget();
		this.CaptureTarget();
	}

	/// <summary>
	/// Snaps to the target and returns false when a reaches 1 or the squared remaining distance is
	/// at least SquareFloat(b). Otherwise it eases in by a and returns true.
	/// </summary>
	internal bool TweenStep(float a, float b = 1f)
	{
		Vector3 vector = this.TargetPos - this.CurrentPos;
		// Compares squared lengths, so with b = 1 a gap of (0.6, 0.8, 0), which has length 1,
		// already snaps.
		if (Vector3.Dot(vector, vector) >= MathUtil.SquareFloat(b) || a >= 1f)
		{
			this.Anchor.localPosition = this.TargetPos;
			this.Anchor.localRotation = this.TargetRot;
			this.Anchor.localScale = this.TargetScale;
			return false;
		}
		// This equals a linear move from current to target: with current 0, target 4 and a = 0.25,
		// the result is 4 - 4 × 0.75 = 1.
		this.Anchor.localPosition = this.TargetPos - vector * (1f - a);
		this.Anchor.localRotation = Quaternion.Lerp(this.CurrentRot, this.TargetRot, a);
		this.Anchor.localScale = Vector3.Lerp(this.CurrentScale, this.TargetScale, a);
		return true;
	}
}
