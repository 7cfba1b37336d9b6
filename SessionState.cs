/*
 * Holds static, process-wide session and chat state. The timer logic uses Helpers.CurrentTimeMs to
 * refresh LastUpdateTime at most once every 240,000 ms while SessionStage is non-zero.
 * IsSessionOpen reports open at once when the session is both active and enabled, and otherwise
 * falls through to that timer refresh. The two chat-block setters store their flag both here and
 * in Helpers.Settings.
 */
using System;
using UnityEngine;

public class SessionState
{
	/// <summary>
	/// Wraps a ushort that can be read back through an implicit conversion. Reading from a null
	/// holder throws.
	/// </summary>
	public class UShortHolder
	{
		private UInt16 Value;

		/// <summary>
		/// Copies the value once, when constructed, so later changes to the variable passed by ref
		/// are not seen.
		/// </summary>
		public UShortHolder(ref ushort value)
		{
			Value = value;
		}

		public UShortHolder()
		{
		}

		public static implicit operator UInt16(UShortHolder holder)
		{
			return holder.Value;
		}
	}

	public static bool SessionActive;

	public static bool IsEnabled = true;

	public static bool ChatBlocked;

	public static bool OtherBlockedChat;

	public static int PendingOrder;

	public static int SessionStage;

	public static int ReportCount;

	public static int RetryCount;

	public static int HandshakeSeed = 4321;

	public static int PingInterval;

	public static int MaxRetries;

	public static int SessionCounter;

	public static int ErrorCode;

	public static int LastErrorCode;

	public static uint ChecksumValue;

	public static string DisplayName;

	public static string Tag;

	public static string StatusText;

	public static string UserToken;

	public static string ClientVersion;

	public static string LocaleCode;

	public static double LastUpdateTime;

	public class ConfigEntry
	{
		public string Key;

		public int Value;

		public string Label;
	}

	public static void ApplyDefaults(bool reset = true)
	{
	}

	/// <summary>
	/// Clears the counter as well as the active flag, so a later session starts counting from 0.
	/// </summary>
	public static void CloseSession()
	{
		SessionCounter = 0;
		SessionActive = false;
	}

	/// <summary>
	/// Returns true on every path and differs only in whether LastUpdateTime moves. Example: with
	/// the last update at 1,000,000 ms and the clock at 1,100,000, 1,100,000 &lt; 1,240,000, so the
	/// time is left as it is unless force is true or throttle is false.
	/// </summary>
	public static bool RefreshSessionTimer(bool throttle = true, bool force = false)
	{
		if (SessionStage == 0)
		{
			return true;
		}
		if (throttle && !force && Helpers.CurrentTimeMs < LastUpdateTime + 240000.0)
		{
			return true;
		}
		LastUpdateTime = Helpers.CurrentTimeMs;
		return true;
	}

	public static bool IsSessionOpen(bool force = false, ConfigEntry[] entries = null)
	{
		if (SessionActive && IsEnabled)
		{
			return true;
		}
		// With no session stage, an inactive or disabled session counts as closed and the timer is
		// not touched.
		if (SessionStage == 0)
		{
			return false;
		}
		return RefreshSessionTimer(true, force);
	}

	public static bool HasFeature(int featureId, bool refresh = false)
	{
		return false;
	}

	public static void ClearPending()
	{
	}

	/// <summary>
	/// Updates the static flag and also writes it to Helpers.Settings under the same key name.
	/// </summary>
	public static void BlockChat(bool block)
	{
		ChatBlocked = block;
		Helpers.Settings.SetBool("NW_Intern", "ChatBlocked", ChatBlocked);
	}

	public static void SetOtherChatBlocked(bool blocked)
	{
		OtherBlockedChat = blocked;
		Helpers.Settings.SetBool("NW_Intern", "OtherBlockedChat", OtherBlockedChat);
	}
}
