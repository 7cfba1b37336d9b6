partial class PendingTransition
{
	/// <summary>
	/// Holds one queued animator switch. Each TryStartPending call adds b to Delay, and once Delay
	/// is non-negative it plays Action, unless it is already current, and clears it.
	/// </summary>
	internal float Delay;

	internal float Speed;

	internal bool Crossfade;

	internal Scalar Offset;

	internal ActionId Action;

	internal void CopyFrom(PendingTransition a)
	{
		this.Speed = a.Speed;
		this.Action = a.Action;
		this.Delay = a.Delay;
		this.Crossfade = a.Crossfade;
		this.Offset = a.Offset;
	}

	internal void ResetState()
	{
		// Delay, Crossfade and Offset keep their values.
		this.Action = ActionId.None;
		this.Speed = 1f;
	}

	internal bool TryStartPending(AnimatorPlayer a, float b)
	{
		if (this.Action != ActionId.None)
		{
			if (this.Delay >= 0f)
			{
				if (this.Action != a.ctp)
				{
					a.Play(this.Action, this.Delay, this.Crossfade, 0);
				}
				this.Action = ActionId.None;
				return true;
			}
			this.Delay += b;
		}
		return false;
	}
}
