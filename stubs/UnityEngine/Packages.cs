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
    /// Unity Analytics' data-privacy calls. Analytics is an outside service that the stand-in does not
    /// rebuild: there is no service to ask, so each call ends in its failure path, as with no network.
    /// </summary>
    public static class DataPrivacy
    {
        private const string NoService = "no analytics service in the stand-in";

        public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
        {
            failure?.Invoke(NoService);
        }

        public static void GetDataPrivacyUrl(Action<string> success, Action<string> failure = null) { FetchPrivacyUrl(success, failure); }

        /// <summary>Reads the player's analytics opt-out state; when it can't be fetched nothing changes.</summary>
        public static void FetchOptOutStatus(Action<bool> optOutAction = null)
        {
            Debug.LogWarning("Failed to get opt-out status: " + NoService);
        }

        /// <summary>The prompt is the privacy page: it is opened the same way.</summary>
        public static void DataPrivacyPrompt(Action<string> failure)
        {
            FetchPrivacyUrl(Application.OpenURL, failure);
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
