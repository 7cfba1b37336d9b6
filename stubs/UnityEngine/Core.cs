// Stand-in for UnityEngine (Unity engine API): Time, Application, Debug, PlayerPrefs, Screen, QualitySettings,
// SystemInfo, Cursor and their enums. Time is advanced by EngineHost; PlayerPrefs are kept in a file in the
// persistent data (run) folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime;
        internal static bool s_InFixedStep;
        private static float s_TimeScale = 1f;

        /// <summary>Called by EngineHost at the start of each frame.</summary>
        internal static void Advance(float frameTime)
        {
            frameCount++;
            s_UnscaledDeltaTime = frameTime;
            s_UnscaledTime += frameTime;
            s_DeltaTime = frameTime * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime * s_TimeScale : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        /// <summary>Host-driven (frames x frame time), so runs are repeatable.</summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range."); return; } s_TimeScale = value; }
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public static class Application
    {
        internal static string s_DataPath = Path.GetFullPath("data");
        internal static string s_PersistentDataPath = Path.GetFullPath("run");
        internal static bool s_QuitRequested, s_QuitCancelled;

        public static string dataPath => s_DataPath;
        public static string persistentDataPath => s_PersistentDataPath;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>The log file's path when EngineHost.Log writes to a file, else empty (as Unity when not logging to a file).</summary>
        public static string consoleLogPath => EngineHost.Log is StreamWriter w && w.BaseStream is FileStream f ? f.Name : string.Empty;

        /// <summary>The system language from the current culture (English when unknown).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only the first word of the English name is parsed, so every Chinese culture
                // gives Chinese, where Unity reports ChineseSimplified or ChineseTraditional, and
                // a first word that names no member, such as Serbian, falls back to English.
                string n = CultureInfo.CurrentUICulture.EnglishName;
                int paren = n.IndexOf(' ');
                if (paren > 0) n = n.Substring(0, paren);
                return Enum.TryParse(n, out SystemLanguage l) ? l : SystemLanguage.English;
            }
        }

        /// <summary>
        /// Only writes the address to the log and opens nothing, whereas Unity hands the URL to the
        /// system's browser.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.Log.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// Only sets a flag, whereas Unity's Quit begins closing the player.
        /// </summary>
        public static void Quit() { s_QuitRequested = true; }
        /// <summary>Called from OnApplicationQuit: EngineHost.Quit then keeps the scene running.</summary>
        public static void CancelQuit() { s_QuitCancelled = true; }
        /// <summary>
        /// The choice is only stored: Write never adds a stack trace, whereas Unity appends one to
        /// messages of that type as chosen.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { Debug.s_StackTrace[(int)logType] = stackTraceType; }

        /// <summary>Writes a (blank) PNG of the screen's size times superSize; a relative name lands in the run folder.</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int k = Math.Max(1, superSize);
            Texture2D shot = new Texture2D(Screen.width * k, Screen.height * k, TextureFormat.RGB24, false);
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(s_PersistentDataPath, filename);
            File.WriteAllBytes(path, shot.EncodeToPNG());
        }
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
    }

    public static class Debug
    {
        internal static readonly StackTraceLogType[] s_StackTrace = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };

        private static void Write(LogType type, string text)
        {
            text = (text ?? "Null").TrimEnd('\n', '\r');
            EngineHost.Log.WriteLine(type == LogType.Error ? "Error: " + text : type == LogType.Exception ? "Exception: " + text : text);
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString()); }
        public static void Log(object message, Object context) { Write(LogType.Log, message?.ToString()); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message?.ToString()); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message?.ToString()); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString()); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString()); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
    }

    /// <summary>Key/value store kept in "PlayerPrefs.txt" in the persistent data folder, saved on every change.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        // Each line: kind (i/f/s), tab, key, tab, value with \\, \n and \t escaped.
        internal static void Load()
        {
            s_Values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 3) s_Values[Unescape(parts[1])] = parts[0] + Unescape(parts[2]);
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> p in s_Values)
                sb.Append(p.Value[0]).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(p.Value.Substring(1))).Append('\n');
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c); }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return s_Values.TryGetValue(key, out string v) && v[0] == 'i' && int.TryParse(v.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : defaultValue;
        }
        public static void SetInt(string key, int value) { s_Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture); Save(); }
        public static string GetString(string key, string defaultValue = "")
        {
            return s_Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        }
        public static void SetString(string key, string value) { s_Values[key] = "s" + (value ?? string.Empty); Save(); }
        public static void DeleteKey(string key) { if (s_Values.Remove(key)) Save(); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
    }

    public static class Screen
    {
        private static int s_Width = 1280, s_Height = 720;
        private static readonly Resolution[] s_Resolutions =
        {
            new Resolution { width = 800, height = 600, refreshRate = 60 },
            new Resolution { width = 1024, height = 768, refreshRate = 60 },
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        internal static void SetSize(int w, int h) { s_Width = w; s_Height = h; }
        public static int width => s_Width;
        public static int height => s_Height;
        /// <summary>Kept in the player's own preference between runs, as the Unity player keeps the screen mode.</summary>
        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt("Screen.fullScreen", 0) != 0; }
            set { PlayerPrefs.SetInt("Screen.fullScreen", value ? 1 : 0); }
        }
        public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();
        /// <summary>The desktop's resolution (the largest in the list).</summary>
        public static Resolution currentResolution => s_Resolutions[s_Resolutions.Length - 1];
        public static void SetResolution(int w, int h, bool full) { s_Width = w; s_Height = h; fullScreen = full; }
        /// <summary>
        /// The preferred refresh rate is dropped, whereas Unity asks the display for it.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
    }

    public static class QualitySettings
    {
        private static int s_Level = 5;
        public static readonly string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
        /// <summary>
        /// applyExpensiveChanges is ignored; in Unity false leaves costly changes such as
        /// anti-aliasing unapplied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { SetQualityLevel(index); }
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.VersionString;
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Gives the process architecture's enum name rather than the processor model name that
        /// Unity reports.
        /// </summary>
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>
        /// Fixed at 0 here, instead of the clock speed in MHz that Unity reports.
        /// </summary>
        public static int processorFrequency => 0;
        /// <summary>
        /// TotalAvailableMemoryBytes is the memory the garbage collector may use, which a container
        /// or heap limit can make lower than the installed memory Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static string graphicsDeviceVersion => "NULL 1.0 [stand-in]";
        /// <summary>
        /// Always 0 here, not the video memory in MB that Unity reports for a real device.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
