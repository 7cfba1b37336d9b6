// Stand-in for UnityEngine.SceneManagement (Unity engine API): scenes are not stored, so loading a scene
// (at the end of the frame, as in Unity) clears the current one except DontDestroyOnLoad objects and gives an
// empty scene of that name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_Name;
        public string name => m_Name ?? string.Empty;
    }

    public static class SceneManager
    {
        private static Scene s_Active = new Scene { m_Name = "Main" };
        private static string s_Pending;

        public static Scene GetActiveScene() => s_Active;
        public static void LoadScene(string sceneName) { s_Pending = sceneName; }

        /// <summary>Called by EngineHost at the end of a frame.</summary>
        internal static void ApplyPendingLoad()
        {
            if (s_Pending == null) return;
            EngineHost.UnloadScene();
            s_Active = new Scene { m_Name = s_Pending };
            s_Pending = null;
        }
    }
}
