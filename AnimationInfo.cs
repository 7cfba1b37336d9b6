/*
 * Loads timing data for one action's animation, either from a clip entry found through
 * AiController.FindAnim or from a keyed text file at path a+b. Load resets the state, tries
 * TryLoadInfo first, and reads the file only when that returns false. The file's lines can
 * redirect to a custom clip, set Speed, Info and Author, and, for xn and ye, write hand and
 * sweet-spot vectors into the AiController. The infoDivided flag makes sure InfoValues end up
 * divided by Speed once, whichever path filled them. Reach, which MotionState compares progress
 * against, comes from ApplyClip.
 */
using UnityEngine;
using System;

internal partial class AnimationInfo
{
	/// <summary>
	/// Matches the literal 4 that ParseInfo and Load use as the InfoValues size.
	/// </summary>
	internal const int MaxInfoCount = 4;

	/// <summary>
	/// Load starts this at 1 and replaces a final zero with 1, so the division of InfoValues by it
	/// never divides by zero.
	/// </summary>
	internal Scalar Speed;

	/// <summary>
	/// Each entry is an Info token divided by 30 and then by Speed; for example, token 15 at Speed
	/// 2 gives 15/30 = 0.5, then 0.25.
	/// </summary>
	internal Scalar[] InfoValues = new Scalar[4];

	internal Scalar Reach;

	internal string Author;

	internal string FileName = string.Empty;

	internal float Length;

	internal ActionId Action;

	internal bool IsReady;

	/// <summary>
	/// True once InfoValues already hold values divided by Speed, so the end of Load does not
	/// divide them a second time.
	/// </summary>
	private bool infoDivided;

	internal void ResetSpeed()
	{
		this.Speed = (Scalar)0;
	}

	/// <summary>
	/// Rounds the frame rate and frame count, and asserts that each is within 0.01 of a whole
	/// number. For example, a 1.5 s clip at 30 fps gives 45 frames and Reach = cmn(45)/30.
	/// </summary>
	internal void ApplyClip(AnimationClip a)
	{
		int num = Mathf.RoundToInt(a.frameRate);
		int num2 = Mathf.RoundToInt(a.length * a.frameRate);
		Assert.Check(Mathf.Abs(a.frameRate - (float)num) < 0.01f, string.Empty);
		Assert.Check(Mathf.Abs(a.length * a.frameRate - (float)num2) < 0.01f, string.Empty);
		this.Reach = Tuning.cmn(num2) / num;
		this.Length = a.length;
	}

	/// <summary>
	/// The clip, or null on a miss, is written into both override controllers under the action's
	/// name plus "01", so a miss also clears an earlier override. Returns true only when the entry
	/// has speed text and b is neither xn nor ye. With no speed text, a is renamed to the entry's
	/// name or clip name for the file lookup.
	/// </summary>
	internal bool TryLoadInfo(ref string a, ActionId b, out string c, AiController d, string e, bool f, string g = null)
	{
		CAnimList.CAnimInfo cAnimInfo = AiController.FindAnim(b, a, out c, g, e, f);
		AnimationClip animationClip = (cAnimInfo == null) ? null : cAnimInfo.m_Strike;
		string key = AiController.AnimNames[(int)b] + "01";
		d.AnimOverride[key] = animationClip;
		d.Audio.OverrideController[key] = animationClip;
		if (cAnimInfo != null)
		{
			if (animationClip != null)
			{
				this.ApplyClip(cAnimInfo.m_Strike);
			}
			if (cAnimInfo.m_Speed.Length > 0)
			{
				ArrayFactory.bxh<Scalar>(this.InfoValues);
				this.Speed = new Scalar(cAnimInfo.m_Speed);
				int i = 0;
				this.ParseInfo(cAnimInfo.m_Info, ref i, a);
				for (int j = 0; j < this.InfoValues.Length; j++)
				{
					this.InfoValues[j] /= this.Speed;
				}
				this.infoDivided = true;
				if (cAnimInfo.m_Author.Length > 0)
				{
					this.Author = cAnimInfo.m_Author;
				}
				// xn and ye return false so that Load still reads the hand and sweet-spot lines
				// its asserts require.
				return b != ActionId.xn && b != ActionId.ye;
			}
			// Load builds the file path from this renamed value.
			a = ((cAnimInfo.m_Name.Length > 0) ? cAnimInfo.m_Name : cAnimInfo.m_Strike.name);
		}
		return false;
	}

	/// <summary>
	/// Reads tokens from a, starting at b, until an empty token or until four values are stored; a
	/// fifth token logs a warning and stops. b advances past every token read, so the caller
	/// continues after them. c appears only in the warning.
	/// </summary>
	internal void ParseInfo(string a, ref int b, string c)
	{
		int num = 0;
		for (;;)
		{
			string text = Helpers.ReadToken(a, ref b, true, false);
			if (text.Length == 0)
			{
				break;
			}
			if (num >= 4)
			{
				Debug.LogWarningFormat("Warning: too much Info specified for Anim '{0}' (Max = {1:D})\n", new object[]
				{
					c,
					4
				});
				break;
			}
			this.InfoValues[num] = new Scalar(text) / 30;
			num++;
		}
	}

	/// <summary>
	/// Returns the value FindAnim gave through TryLoadInfo, or the token after Acceleration: if the
	/// file has one. With d null, the clip lookup and the z = -1 settings are skipped and only the
	/// file is read.
	/// </summary>
	internal string Load(string a, string b, ActionId c, AiController d, string e = null, bool f = false)
	{
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		this.Author = null;
		this.infoDivided = false;
		this.Speed = (Scalar)1;
		this.Action = c;
		this.FileName = b;
		string result = null;
		if (d != null)
		{
			if (c == ActionId.xn)
			{
				// These z values stay -1 unless the file's SweetSpot: and HandThrow: lines
				// overwrite them.
				d.CustomSweetSpot.z = (Scalar)(-1);
				d.ThrowHandPos.z = (Scalar)(-1);
			}
			else if (c == ActionId.ye)
			{
				d.BounceHandPos.z = (Scalar)(-1);
			}
			if (this.TryLoadInfo(ref b, c, out result, d, e, f, null))
			{
				return result;
			}
		}
		string text = a + b;
		string text2 = DataFile.ReadAllText(text, false);
		// When the file is missing, the warning is logged only for actions below awq.
		if (text2 == null)
		{
			ArrayFactory.bxh<Scalar>(this.InfoValues);
			if (c < ActionId.awq)
			{
				Debug.LogWarningFormat("Info file for animation '{0}' not found", new object[]
				{
					a + b
				});
			}
			return result;
		}
		text2 = Helpers.CleanText(text2, true, true, true, false);
		int num = 0;
		for (;;)
		{
			// num already holds the start of the next line, so the loop moves by lines however
			// many tokens a line holds; a negative i from SkipBlanks ends the loop.
			int i = num;
			num = Helpers.NextLine(text2, i);
			i = Helpers.SkipBlanks(text2, i);
			if (i < 0)
			{
				break;
			}
			char c2 = text2[i];
			// Skips lines that start with // and empty lines.
			if ((c2 != '/' || Helpers.CharAt(text2, i + 1) != '/') && c2 != '\n' && c2 != '\r')
			{
				string text3 = Helpers.ReadToken(text2, ref i, true, false);
				string text4;
				if (text3.Equals("Anim:", StringComparison.InvariantCultureIgnoreCase))
				{
					text4 = DataFile.EnsureExtension(Helpers.ReadToken(text2, ref i, true, false), string.Empty);
					// A custom clip is loaded only when the named clip differs from the base
					// action's own clip; the file path goes in as g.
					if (!text4.Equals(AiController.AnimNames[(int)AiController.GetBaseAction(c)], StringComparison.InvariantCultureIgnoreCase))
					{
						Debug.LogFormat("Going to load custom animation '{0}' (from '{1}')", new object[]
						{
							text4,
							text
						});
						this.TryLoadInfo(ref text4, c, out result, d, e, f, text);
					}
				}
				else if (text3.Equals("Acceleration:", StringComparison.InvariantCultureIgnoreCase))
				{
					result = Helpers.ReadToken(text2, ref i, true, false);
				}
				else if (text3.Equals("Info:", StringComparison.InvariantCultureIgnoreCase))
				{
					this.ParseInfo(text2, ref i, text);
					// Clearing the flag makes the final loop divide by the file's last Speed, even
					// when Speed: comes after Info:.
					this.infoDivided = false;
				}
				else if (text3.Equals("Speed:", StringComparison.InvariantCultureIgnoreCase))
				{
					text4 = Helpers.ReadToken(text2, ref i, true, false);
					this.Speed = new Scalar(text4);
				}
				else if (text3.Equals("Author:", StringComparison.InvariantCultureIgnoreCase))
				{
					this.Author = Helpers.ReadUntil(text2, ref i, true, '\uffff');
				}
				else if (text3.Equals("SweetSpot:", StringComparison.InvariantCultureIgnoreCase))
				{
					// Six values: the first three fill CustomSweetSpot, the next three CustomSweetDir. Outside xn the
					// flag is still set, but nothing is consumed.
					if (d != null && c == ActionId.xn)
					{
						for (int j = 0; j < 3; j++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.CustomSweetSpot[j] = new Scalar(text4);
						}
						for (int k = 0; k < 3; k++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.CustomSweetDir[k] = new Scalar(text4);
						}
					}
					flag2 = true;
				}
				else if (text3.Equals("HandThrow:", StringComparison.InvariantCultureIgnoreCase))
				{
					if (d != null && c == ActionId.xn)
					{
						for (int l = 0; l < 3; l++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.ThrowHandPos[l] = new Scalar(text4);
						}
						for (int m = 0; m < 3; m++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.ThrowHandDir[m] = new Scalar(text4);
						}
						// Unlike the sweet-spot and bounce flags, this one is set only when the
						// six values were actually read.
						flag = true;
					}
				}
				else if (text3.Equals("HandBounce:", StringComparison.InvariantCultureIgnoreCase))
				{
					if (d != null && c == ActionId.ye)
					{
						for (int n = 0; n < 3; n++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.BounceHandPos[n] = new Scalar(text4);
						}
						for (int num2 = 0; num2 < 3; num2++)
						{
							text4 = Helpers.ReadToken(text2, ref i, true, false);
							d.BounceHandDir[num2] = new Scalar(text4);
						}
					}
					flag3 = true;
				}
			}
		}
		// A zero or missing Speed becomes 1.
		if (!(bool)this.Speed)
		{
			this.Speed = (Scalar)1;
		}
		if (!this.infoDivided)
		{
			for (int num3 = 0; num3 < 4; num3++)
			{
				this.InfoValues[num3] /= this.Speed;
			}
		}
		// xn needs both HandThrow: and SweetSpot: lines; ye needs HandBounce:.
		if (c == ActionId.xn)
		{
			Assert.Check(flag && flag2, string.Empty);
		}
		else if (c == ActionId.ye)
		{
			Assert.Check(flag3, string.Empty);
		}
		return result;
	}

	internal bool HasSpeed()
	{
		// Tests the raw ty value, so any nonzero speed, negative included, counts.
		return this.Speed.ty != 0L;
	}
}
