using UnityEngine;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// A UI Button that fetches the analytics privacy URL, opens it, and shows the privacy prompt
    /// again when the app regains focus.
    /// </summary>
    public class DataPrivacyButton : UnityEngine.UI.Button
    {
        private bool urlOpened;

        private DataPrivacyButton()
        {
            onClick.AddListener(new UnityEngine.Events.UnityAction(OnPrivacyButtonClick));
        }

        private void OnFailToGetUrl(string message)
        {
            interactable = true;
            Debug.LogWarning(string.Format("Failed to get data privacy url: {0}", message));
        }

        private void OnGetUrl(string url)
        {
            interactable = true;
            urlOpened = true;
            Application.OpenURL(url);
        }

        private void OnPrivacyButtonClick()
        {
            // Stays non-interactable until one of the two callbacks runs, so repeated clicks
            // cannot start parallel requests.
            interactable = false;
            DataPrivacy.GetDataPrivacyUrl(OnGetUrl, OnFailToGetUrl);
        }

        private void OnApplicationFocus(bool focus)
        {
            // The flag makes this fire once per opened URL, not on every focus change.
            if (focus && urlOpened)
            {
                urlOpened = false;
                DataPrivacy.DataPrivacyPrompt(null);
            }
        }
    }
}
