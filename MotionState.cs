/*
 * Tracks an action's progress as a fixed-point Scalar and advances it each step by speed times the
 * fixed step until it reaches the action's Reach. BeginTransition switches Action, keeps the
 * previous one in ctx, and records the switch in Transition for PendingTransition to play on the
 * animator later. A queued action in cty, with QueuedBlend, starts when the current one finishes.
 * SaveTime copies the action and progress into ctz and SavedTime.
 */
using UnityEngine;
using System;

internal partial class MotionState
{
	internal bool QueuedBlend;

	internal Scalar Progress;

	internal Scalar BaseOffset;

	internal float SavedTime;

	internal FloatRect Events = new FloatRect();

	internal PendingTransition Transition = new PendingTransition();

	public MotionState()
	{
		this.Initialize();
	}

	internal static int ToSlot(ActionId a)
	{
		// Actions before am clamp to slot 0.
		return Mathf.Max(0, (int)(a - ActionId.am));
	}

	internal void CopyFrom(MotionState a)
	{
		this.Action = a.Action;
		this.ctx = a.ctx;
		this.cty = a.cty;
		this.ctz = a.ctz;
		this.QueuedBlend = a.QueuedBlend;
		this.Progress = a.Progress;
		this.BaseOffset = a.BaseOffset;
		this.Events.CopyFrom(a.Events);
		this.SavedTime = a.SavedTime;
		this.Transition.CopyFrom(a.Transition);
	}

	internal void Initialize()
	{
		this.ctx = ActionId.yc;
		this.Events.Clear();
		this.cty = ActionId.tz;
		this.QueuedBlend = false;
		this.Action = ActionId.tz;
		this.BaseOffset = (Scalar)0;
		this.Progress = (Scalar)0;
		this.Transition.ResetState();
	}

	internal void Reset()
	{
		this.cty = ActionId.tz;
		// Sets both fields to -1, unlike Initialize, which uses yc and tz.
		this.ctx = (this.Action = (ActionId)(-1));
		this.Progress = (Scalar)0;
	}

	/// <summary>
	/// Advances progress by scaled speed times the fixed step. At Reach plus BaseOffset, a queued
	/// move starts from its beginning (the finished one held just short of its end, keeping the
	/// speed's sign) and ctt is returned; with none queued cts is returned.
	/// </summary>
	internal ActionResult Step(AnimationInfo[] a)
	{
		return this.StepWith(a, Tuning.One, ActionId.xf);
	}

	internal ActionResult StepWith(AnimationInfo[] a, Scalar b, ActionId c = ActionId.xf)
	{
		// The AnimationInfo table is indexed from c, so with the default xf, entry 0 belongs to
		// xf.
		AnimationInfo info = a[(int)(this.Action - c)];
		b *= info.Speed;
		// Transition gets the speed before it is scaled by the time step.
		this.Transition.Speed = b.ToFloat();
		b *= CGameTe.FallbackTimeStep;
		this.Progress += b;
		// Uses the absolute value so that negative speeds also finish.
		if (MathUtil.Abs(this.Progress) >= info.Reach + this.BaseOffset)
		{
			this.ctx = this.Action;
			if (this.cty != ActionId.tz)
			{
				if (info.Speed >= 0)
				{
					this.Progress = info.Reach - Tuning.Epsilon;
				}
				else
				{
					this.Progress = -(info.Reach - Tuning.Epsilon);
				}
				this.BeginTransition(this.cty, this.QueuedBlend, default(Scalar));
				this.cty = ActionId.tz;
				this.QueuedBlend = false;
				return ActionResult.ctt;
			}
			return ActionResult.cts;
		}
		return ActionResult.ctr;
	}

	internal void BeginTransition(ActionId a, bool b = true, Scalar c = default(Scalar))
	{
		this.ctx = this.Action;
		this.Action = a;
		// A positive c starts the action delayed: c = 0.2 gives Progress -0.2 and Delay -0.2,
		// which TryStartPending counts up to 0.
		this.Progress = -c;
		this.Transition.Action = this.Action;
		this.Transition.Delay = -c.ToFloat();
		this.Transition.Crossfade = b;
		this.Transition.Offset = CGameTe.GameClock;
	}

	internal void SaveTime()
	{
		this.ctz = this.Action;
		this.SavedTime = this.Progress.ToFloat();
	}
}
