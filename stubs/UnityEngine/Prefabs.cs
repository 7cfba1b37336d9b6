// Stand-in for UnityEngine (Unity engine API): the prefabs the asset database would hold, read from a
// text file "<path>.prefab" beside the data (Resources.Load of a GameObject finds it). One line a thing,
// "//" comments:
//   Child <name> [<parent>]        a child object under <parent> (by name; default the root)
//   Add <Type> [<object>]          a component on <object> (default the root); the lines after it fill it
//   <field> = <value>              a field or property of that component: text, number, bool (0/1), a
//                                  clip or material (a placeholder of that name), a comma list (texts, clips, or
//                                  an animator controller holding those clips)
//   + <array> <f> = <v> | <f> = <v> an element added to an array field, its fields filled the same way
// Placeholder clips run 30 frames at 30 fps (whole numbers, as Unity's imported clips).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Prefabs
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        internal static GameObject Build(string name, string[] lines)
        {
            GameObject root = new GameObject(name, false);
            Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase) { [name] = root };
            object target = null;
            foreach (string raw in lines)
            {
                int c = raw.IndexOf("//", StringComparison.Ordinal);
                string line = (c >= 0 ? raw.Substring(0, c) : raw).Trim();
                if (line.Length == 0) continue;
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "Child")
                {
                    GameObject child = new GameObject(words[1], false);
                    child.transform.SetParent((words.Length > 2 ? objects[words[2]] : root).transform, false);
                    objects[words[1]] = child;
                }
                else if (words[0] == "Add")
                {
                    GameObject owner = words.Length > 2 ? objects[words[2]] : root;
                    target = owner.AddComponent(FindType(words[1]));
                }
                else if (words[0] == "+")
                {
                    FieldInfo f = target.GetType().GetField(words[1], Any);
                    Type item = f.FieldType.GetElementType();
                    object element = Activator.CreateInstance(item, true);
                    foreach (string pair in line.Substring(line.IndexOf(words[1], 1, StringComparison.Ordinal) + words[1].Length).Split('|'))
                        if (pair.Contains("=")) Set(element, pair.Substring(0, pair.IndexOf('=')).Trim(), pair.Substring(pair.IndexOf('=') + 1).Trim());
                    Array old = (Array)f.GetValue(target) ?? Array.CreateInstance(item, 0);
                    Array grown = Array.CreateInstance(item, old.Length + 1);
                    old.CopyTo(grown, 0);
                    grown.SetValue(element, old.Length);
                    f.SetValue(target, grown);
                }
                else if (line.Contains("="))
                {
                    Set(target, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
                }
            }
            return root;
        }

        private static Type FindType(string name)
        {
            Type t = typeof(Object).Assembly.GetType("UnityEngine." + name);
            if (t != null) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) if ((t = a.GetType(name)) != null) return t;
            throw new ArgumentException("No component type " + name);
        }

        private static void Set(object target, string member, string value)
        {
            FieldInfo f = target.GetType().GetField(member, Any);
            PropertyInfo p = f == null ? target.GetType().GetProperty(member, Any) : null;
            Type type = f != null ? f.FieldType : p.PropertyType;
            object v = Convert(type, value);
            if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
        }

        private static object Convert(Type type, string value)
        {
            if (type == typeof(string)) return value;
            if (type == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(int)) return int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = value };
            if (type == typeof(AnimationClip)) return value.Length == 0 ? null : new AnimationClip { name = value, frameRate = 30f, length = 1f };
            string[] list = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < list.Length; i++) list[i] = list[i].Trim();
            if (type == typeof(string[])) return list;
            AnimationClip[] clips = Array.ConvertAll(list, n => (AnimationClip)Convert(typeof(AnimationClip), n));
            if (type == typeof(AnimationClip[])) return clips;
            if (type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController { animationClips = clips };
            throw new ArgumentException("No stand-in form for a " + type.Name);
        }
    }
}
