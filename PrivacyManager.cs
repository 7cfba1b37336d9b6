/*
 * Opens the data privacy page through Unity Analytics' DataPrivacy service. RequestPrivacyPage
 * starts an asynchronous fetch of the page's URL, and one of the two callbacks clears the pending
 * flag. When the page opens, OpenUrlPending stays set until the caller forwards an
 * application-focus event, which triggers one refresh of the opt-out status.
 */
using UnityEngine;
using UnityEngine.Analytics;

public static class PrivacyManager
{
	public static bool OpenUrlPending = false;

	public static bool PrivacyRequestPending;

	private static void DidntGetDataPrivacyUrl(string error)
	{
		PrivacyRequestPending = false;
		Debug.LogWarning(string.Format("Failed to get data privacy url: {0}", error));
	}

	private static void GotDataPrivacyUrl(string url)
	{
		PrivacyRequestPending = false;
		OpenUrlPending = true;
		Application.OpenURL(url);
	}

	public static void RequestPrivacyPage()
	{
		PrivacyRequestPending = true;
		DataPrivacy.FetchPrivacyUrl(GotDataPrivacyUrl, DidntGetDataPrivacyUrl);
	}

	/// <summary>
	/// Has an effect only after GotDataPrivacyUrl has opened the page, and clears the flag so that
	/// one opened page causes only one opt-out fetch.
	/// </summary>
	public static void OnApplicationFocus()
	{
		if (OpenUrlPending)
		{
			OpenUrlPending = false;
			DataPrivacy.FetchOptOutStatus(null);
		}
	}

	public static void OnPrivacyChanged(bool consent)
	{
	}
}
