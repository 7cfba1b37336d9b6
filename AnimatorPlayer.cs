/*
 * Wraps the Animator of a target GameObject and remembers the last requested action in ctp. Each
 * play call records the action even while the target is inactive, but touches the Animator only
 * when the target is active. A repeat request for the current action gets the shorter fade.
 */
using UnityEngine;

partial class AnimatorPlayer
{
	internal Animator Animator;

	internal GameObject Target;

	internal ActionId ctp;

	internal void Set(GameObject a)
	{
		this.Target = a;
		this.Animator = a.GetComponent<Animator>();
		// All hash tables used here index layer 0, which must be named Base.
		Assert.Check(this.Animator != null && this.Animator.GetLayerName(0) == "Base", string.Empty);
	}

	internal AnimatorPlayer(GameObject a)
	{
		this.ctp = ActionId.tz;
		this.Set(a);
	}

	internal void PlayInFixedTime(ActionId a, float b = 0f, int c = 0)
	{
		this.ctp = a;
		if (this.Target.activeSelf)
		{
			this.Animator.PlayInFixedTime(AiController.AnimHashes[(int)a], c, b);
		}
	}

	internal void PlayImmediate(ActionId a, float b = 0f, int c = 0)
	{
		this.ctp = a;
		if (this.Target.activeSelf)
		{
			this.Animator.Play(AiController.AnimHashes[(int)a], c, b);
		}
	}

	internal void Play(ActionId a, float b = 0f, bool c = true, int d = 0)
	{
		if (!c)
		{
			this.PlayInFixedTime(a, b, d);
			return;
		}
		bool flag;
		if (a != this.ctp)
		{
			this.ctp = a;
			flag = true;
		}
		else
		{
			// A new action, or a restart of the same one from about time 0, fades over 0.15 s;
			// otherwise the fade is 0.075 s.
			flag = (b <= 0.001f);
		}
		if (this.Target.activeSelf)
		{
			this.Animator.CrossFadeInFixedTime(AiController.AnimHashes[(int)a], flag ? 0.15f : 0.075f, d, b);
		}
	}

	internal void CrossFadeWithInfo(AnimationInfo[] a, ActionId b, float c = 0f, ActionId d = ActionId.xf, bool e = true, int f = 0)
	{
		// The table is indexed from d, so with the default xf, entry 0 belongs to xf; num is the
		// clip length in seconds.
		float num = a[(int)b - (int)d].Length;
		if (!e)
		{
			this.PlayImmediate(b, c, f);
			return;
		}
		bool flag;
		if (b != this.ctp)
		{
			this.ctp = b;
			flag = true;
		}
		else
		{
			// c is normalized time here, so c times num is the offset in seconds.
			flag = (c * num <= 0.001f);
		}
		if (this.Target.activeSelf)
		{
			// CrossFade takes a normalized duration, so dividing by the length keeps the fade at
			// 0.15 or 0.075 s; for a 2 s clip, 0.075 s becomes 0.0375.
			this.Animator.CrossFade(AiController.AnimHashes[(int)b], (flag ? 0.15f : 0.075f) / num, f, c);
		}
	}

	/// <summary>
	/// Looks for ctp in the current state, then in the next one. Returns 0 when inactive and -1
	/// when neither matches; otherwise returns normalized time when a is true, else normalizedTime
	/// times length in seconds.
	/// </summary>
	internal float GetStateTime(bool a = false)
	{
		if (!this.Target.activeSelf)
		{
			return 0f;
		}
		AnimatorStateInfo animatorStateInfo = this.Animator.GetCurrentAnimatorStateInfo(0);
		if (animatorStateInfo.fullPathHash != AiController.LayerHashes[0][(int)this.ctp])
		{
			animatorStateInfo = this.Animator.GetNextAnimatorStateInfo(0);
		}
		if (animatorStateInfo.fullPathHash == AiController.LayerHashes[0][(int)this.ctp])
		{
			if (a)
			{
				return animatorStateInfo.normalizedTime;
			}
			return animatorStateInfo.normalizedTime * animatorStateInfo.length;
		}
		else
		{
			return -1f;
		}
	}

	internal void SetSpeedParameter(float a, ActionId b = ActionId.tz)
	{
		if (this.Target.activeSelf)
		{
			// tz selects the shared speed parameter instead of a per-action one.
			this.Animator.SetFloat((b == ActionId.tz) ? AiController.SpeedHash : AiController.SpeedHashes[(int)b], a);
		}
	}
}
