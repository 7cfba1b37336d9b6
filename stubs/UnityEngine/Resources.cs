// Stand-in for UnityEngine (Unity engine API): Resources and TextAsset. Assets come from the data folder
// (Application.dataPath, set by EngineHost.SetDataPath): text assets and textures from files; prefabs, models,
// materials, clips and other art come back as blank placeholder objects named after their path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes => (byte[])m_Bytes.Clone();
        /// <summary>The bytes as text: UTF-8 (a byte order mark is dropped), or UTF-16 when it has a BOM.</summary>
        public string text
        {
            get
            {
                using (StreamReader r = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return r.ReadToEnd();
            }
        }
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly string[] s_TextExt = { ".txt", ".bytes", ".ini", ".def", ".Txt", ".TXT", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".PNG", ".JPG" };
        private static readonly string[] s_PrefabExt = { ".prefab" };
        private static readonly string[] s_AudioExt = { ".ogg", ".wav", ".mp3" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        /// <summary>Finds data/relPath+ext, matching each path part without regard to case (Unity's asset names ignore case).</summary>
        internal static string FindFile(string relPath, string[] exts)
        {
            string root = Application.dataPath;
            if (!Directory.Exists(root)) return null;
            string[] parts = relPath.Replace('\\', '/').Trim('/').Split('/');
            string dir = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = Match(dir, parts[i], true);
                if (dir == null) return null;
            }
            string last = parts[parts.Length - 1];
            string found = Match(dir, last, false);
            if (found != null) return found;
            foreach (string ext in exts)
            {
                found = Match(dir, last + ext, false);
                if (found != null) return found;
            }
            return null;
        }

        private static string Match(string dir, string name, bool wantDir)
        {
            string exact = Path.Combine(dir, name);
            if (wantDir ? Directory.Exists(exact) : File.Exists(exact)) return exact;
            IEnumerable<string> entries = wantDir ? Directory.EnumerateDirectories(dir) : Directory.EnumerateFiles(dir);
            foreach (string e in entries) if (string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase)) return e;
            return null;
        }

        private static string AssetName(string path) { int s = path.LastIndexOf('/'); return s >= 0 ? path.Substring(s + 1) : path; }
        /// <summary>The asset's own spelling of its name, taken from the file found for it.</summary>
        private static string FileAssetName(string file, string name) { string f = Path.GetFileName(file); return f.Substring(0, Math.Min(f.Length, name.Length)); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>
        /// A TextAsset is read from its file, or null when there is none. A texture is read from a png/jpg
        /// file, else it is a blank placeholder. Other types are blank placeholders of that type. An untyped
        /// load takes the type from a file found at the path, else from its folder name (the stand-in's
        /// guess for the asset database): Materials -> Material, Sounds/Music -> AudioClip,
        /// Models/Prefabs -> GameObject, anything else -> Texture2D.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/');
            Type type = systemTypeInstance;
            if (type == typeof(Object)) type = GuessType(path);
            string key = type.FullName + "|" + path.ToLowerInvariant();
            if (s_Cache.TryGetValue(key, out Object cached) && !Object.IsDead(cached)) return cached;
            Object asset = Make(path, type);
            if (asset != null) s_Cache[key] = asset;
            return asset;
        }

        private static Type GuessType(string path)
        {
            if (FindFile(path, s_ImageExt) is string img && IsExt(img, s_ImageExt)) return typeof(Texture2D);
            if (FindFile(path, s_AudioExt) is string snd && IsExt(snd, s_AudioExt)) return typeof(AudioClip);
            if (FindFile(path, s_TextExt) != null) return typeof(TextAsset);
            string p = "/" + path.ToLowerInvariant();
            if (p.Contains("/materials/")) return typeof(Material);
            if (p.Contains("/sounds/") || p.Contains("/music")) return typeof(AudioClip);
            if (p.Contains("/models/") || p.Contains("/prefabs/")) return typeof(GameObject);
            return typeof(Texture2D);
        }

        private static bool IsExt(string file, string[] exts)
        {
            foreach (string e in exts) if (file.EndsWith(e, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        private static Object Make(string path, Type type)
        {
            string name = AssetName(path);
            if (type == typeof(TextAsset))
            {
                string file = FindFile(path, s_TextExt);
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = FileAssetName(file, name) };
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D tex = new Texture2D(4, 4) { name = name };
                string file = FindFile(path, s_ImageExt);
                if (file != null && IsExt(file, s_ImageExt)) { tex.LoadImage(File.ReadAllBytes(file)); tex.name = FileAssetName(file, name); }
                return tex;
            }
            if (type == typeof(AudioClip))
            {
                string file = FindFile(path, s_AudioExt);
                return AudioClip.FromFile(name, file != null && IsExt(file, s_AudioExt) ? file : null);
            }
            if (type == typeof(GameObject))
            {
                // A prefab described by a "<path>.prefab" text file is built from it (Prefabs.cs).
                string desc = FindFile(path, s_PrefabExt);
                if (desc != null && IsExt(desc, s_PrefabExt)) return Prefabs.Build(name, File.ReadAllLines(desc));
                // A prefab named after an engine component (e.g. "AudioSource") is that component's prefab.
                GameObject prefab = new GameObject(name, false);
                Type single = typeof(Component).Assembly.GetType("UnityEngine." + name);
                if (single != null && typeof(Component).IsAssignableFrom(single) && !single.IsAbstract && single != typeof(Transform)) prefab.AddComponent(single);
                return prefab;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = new GameObject(name, false);
                return type == typeof(Transform) ? prefab.transform : prefab.AddComponent(type);
            }
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Shader)) return Shader.Find(path);
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(Mesh)) return new Mesh { name = name };
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        /// <summary>Every image file under data/path (subfolders too), as textures named after their files.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            string dir = path.Trim('/').Length == 0 ? Application.dataPath : FindDir(path);
            if (dir == null) return list.ToArray();
            List<string> files = new List<string>(Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string f in files)
            {
                string rel = Path.GetRelativePath(Application.dataPath, f).Replace('\\', '/');
                string noExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                bool isImage = IsExt(f, s_ImageExt), isText = IsExt(f, s_TextExt), isAudio = IsExt(f, s_AudioExt);
                Type t = systemTypeInstance;
                if (t == typeof(Texture2D) || t == typeof(Texture)) { if (!isImage) continue; t = typeof(Texture2D); }
                else if (t == typeof(TextAsset)) { if (!isText) continue; }
                else if (t == typeof(AudioClip)) { if (!isAudio) continue; }
                else if (t == typeof(Object)) t = isImage ? typeof(Texture2D) : isAudio ? typeof(AudioClip) : isText ? typeof(TextAsset) : null;
                else continue;
                if (t == null) continue;
                Object o = Load(noExt, t);
                if (o != null) list.Add(o);
            }
            return list.ToArray();
        }

        private static string FindDir(string path)
        {
            string dir = Application.dataPath;
            if (!Directory.Exists(dir)) return null;
            foreach (string part in path.Replace('\\', '/').Trim('/').Split('/'))
            {
                dir = Match(dir, part, true);
                if (dir == null) return null;
            }
            return dir;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
