// Stand-in for Unity packages the scripts name: UnityEngine.Events, UnityEngine.UI (uGUI), TMPro (TextMeshPro),
// UnityEngine.PostProcessing (v1), UnityEngine.Analytics (DataPrivacy) and UnityEngine.Assertions. They keep
// the values set on them and draw nothing. (DataPrivacyButton is the project's own file.)
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in m_Listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        protected Selectable() { }
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        protected Button() { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public bool enableCulling { get; set; }
    }
}

namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }
    public sealed class AmbientOcclusionModel : PostProcessingModel { }
    public sealed class AntialiasingModel : PostProcessingModel { }

    public sealed class PostProcessingProfile : ScriptableObject
    {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
    }

    public sealed class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Unity Analytics' data-privacy calls. The page address is asked of Unity's opt-out service over HTTP;
    /// without a network the request fails and the failure callback gets the error.
    /// </summary>
    public static class DataPrivacy
    {
        private const string TokenUrl = "https://data-optout-service.uca.cloud.unity3d.com/token";
        private const string OptOutUrl = "https://data-optout-service.uca.cloud.unity3d.com/player/opt_out";

        private static string Request(string url, string method, string json, out string error)
        {
            HttpContent body = json != null ? new StringContent(json, Encoding.UTF8, "application/json") : null;
            byte[] data = WebClient.Fetch(url, method, body, out error, out long code);
            return Encoding.UTF8.GetString(data);
        }

        private static string Identity() => "{\"appid\":\"" + Application.productName + "\",\"userid\":\"" + SystemInfo.deviceUniqueIdentifier + "\",\"deviceid\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}";

        public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
        {
            string reply = Request(TokenUrl, "POST", Identity(), out string error);
            string url = error == null ? JsonField(reply, "url") : null;
            if (url != null) success?.Invoke(url);
            else failure?.Invoke(error ?? "Unexpected reply: " + reply);
        }

        public static void GetDataPrivacyUrl(Action<string> success, Action<string> failure = null) { FetchPrivacyUrl(success, failure); }

        /// <summary>Reads the player's analytics opt-out state; when it can't be fetched nothing changes.</summary>
        public static void FetchOptOutStatus(Action<bool> optOutAction = null)
        {
            string reply = Request(OptOutUrl + "?deviceid=" + SystemInfo.deviceUniqueIdentifier, "GET", null, out string error);
            if (error != null) { Debug.LogWarning("Failed to get opt-out status: " + error); return; }
            optOutAction?.Invoke(JsonField(reply, "analytics") == "true");
        }

        /// <summary>The prompt is the privacy page: it is opened the same way.</summary>
        public static void DataPrivacyPrompt(Action<string> failure)
        {
            FetchPrivacyUrl(Application.OpenURL, failure);
        }

        private static string JsonField(string json, string field)
        {
            string key = "\"" + field + "\"";
            int k = json.IndexOf(key, StringComparison.Ordinal);
            if (k < 0) return null;
            int colon = json.IndexOf(':', k + key.Length);
            if (colon < 0) return null;
            int i = colon + 1;
            while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
            if (i < json.Length && json[i] == '"')
            {
                int end = json.IndexOf('"', i + 1);
                return end > i ? json.Substring(i + 1, end - i - 1).Replace("\\/", "/") : null;
            }
            int stop = i;
            while (stop < json.Length && json[stop] != ',' && json[stop] != '}') stop++;
            return json.Substring(i, stop - i).Trim();
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.LogError("Assertion failed. " + (message ?? string.Empty));
        }
    }
}
