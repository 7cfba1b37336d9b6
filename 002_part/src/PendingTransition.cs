partial class PendingTransition
{
	internal float Delay;

	internal float Speed;

	internal bool Crossfade;

	internal Scalar Offset;

	internal void CopyFrom(PendingTransition a)
	{
		this.Speed = a.Speed;
		this.ctu = a.ctu;
		this.Delay = a.Delay;
		this.Crossfade = a.Crossfade;
		this.Offset = a.Offset;
	}

	internal void ResetState()
	{
		this.ctu = ActionId.tz;
		this.Speed = 1f;
	}

	/// <summary>
	/// A negative Delay counts up by b each call; at zero or above the pending state plays once and
	/// clears. Returns true only on that call.
	/// </summary>
	internal bool TryStartPending(AnimatorPlayer a, float b)
	{
		if (this.ctu != ActionId.tz)
		{
			if (this.Delay >= 0f)
			{
				if (this.ctu != a.ctp)
				{
					a.Play(this.ctu, this.Delay, this.Crossfade, 0);
				}
				this.ctu = ActionId.tz;
				return true;
			}
			this.Delay += b;
		}
		return false;
	}
}
