// Stand-in for UnityEngine (Unity engine API): the engine's own work that Unity's player does -- the scene
// registry, MonoBehaviour message dispatch, the frame loop, coroutines and destruction -- driven by a host
// program through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host side of the stand-in engine (what Unity's player does). Typical use:
    /// <code>
    /// EngineHost.SetDataPath("data"); EngineHost.SetPersistentDataPath("run");
    /// var go = EngineHost.CreateGameObject("Game"); go.AddComponent&lt;MyBehaviour&gt;();
    /// EngineHost.RunFrames(60); EngineHost.PressKey(KeyCode.Return); EngineHost.RunFrames(2);
    /// foreach (string line in EngineHost.Screen()) Console.WriteLine(line);
    /// EngineHost.Quit();
    /// </code>
    /// Host coordinates (MouseMove, Click) are screen pixels with y down from the top, as GUI rectangles are.
    /// </summary>
    public static class EngineHost
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly HashSet<GameObject> s_KeepOnLoad = new HashSet<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<string> s_Screen = new List<string>();

        /// <summary>Length of one frame in seconds (Time advances by this much per frame).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Where Debug.Log and friends write (default: standard output).</summary>
        public static TextWriter Log = Console.Out;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested => Application.s_QuitRequested;

        public static void SetDataPath(string dir) { Application.s_DataPath = Path.GetFullPath(dir); }
        public static void SetPersistentDataPath(string dir)
        {
            string full = Path.GetFullPath(dir);
            Directory.CreateDirectory(full);
            Application.s_PersistentDataPath = full;
            PlayerPrefs.Load();
        }
        public static void SetScreenSize(int width, int height) { UnityEngine.Screen.SetSize(width, height); }

        /// <summary>Creates a scene game object, as a scene in the editor would hold it.</summary>
        public static GameObject CreateGameObject(string name) => new GameObject(name);

        /// <summary>Adds a component as Unity does (Awake and OnEnable now, Start before its first frame).</summary>
        public static T AddComponent<T>(GameObject go) where T : Component => go.AddComponent<T>();
        public static Component AddComponent(GameObject go, Type type) => go.AddComponent(type);

        // ---- input fed by the host ----
        public static void PressKey(KeyCode key) { Input.QueuePress(key); }
        public static void HoldKey(KeyCode key) { Input.QueueHold(key); }
        public static void ReleaseKey(KeyCode key) { Input.QueueRelease(key); }
        public static void TypeText(string text) { Input.QueueText(text); }
        public static void MouseMove(float x, float y) { Input.QueueMove(x, y); }
        public static void Click(float x, float y) { Input.QueueClick(x, y); }

        /// <summary>What the last repaint drew, one line per text or box, in drawing order.</summary>
        public static IList<string> Screen() => s_Screen.AsReadOnly();

        /// <summary>Runs n frames of the player loop; none after the frame in which Application.Quit was called.</summary>
        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

        /// <summary>
        /// Ends the run: OnApplicationQuit to every active behaviour, then OnDestroy as the scene is torn down.
        /// If a behaviour called Application.CancelQuit during OnApplicationQuit, nothing is torn down and
        /// false is returned (the host may run more frames and call Quit again).
        /// </summary>
        public static bool Quit()
        {
            Application.s_QuitRequested = true;
            Application.s_QuitCancelled = false;
            foreach (MonoBehaviour mb in Snapshot()) if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnApplicationQuit");
            if (Application.s_QuitCancelled) { Application.s_QuitRequested = false; return false; }
            foreach (GameObject go in s_Objects.ToArray()) if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            return true;
        }

        /// <summary>Sends OnApplicationFocus(focus) to every active behaviour.</summary>
        public static void Focus(bool focus)
        {
            foreach (MonoBehaviour mb in Snapshot()) if (mb.isActiveAndEnabled) Send(mb, "OnApplicationFocus", focus);
        }

        // ---- frame loop ----
        private static void Frame()
        {
            Input.BeginFrame();
            // Time moves on by the fixed FrameTime on every frame, never by measured wall-clock
            // time as in Unity's player, so deltaTime is the same for every frame and a slow frame
            // doesn't lead to extra catch-up fixed steps.
            Time.Advance(FrameTime);
            CallStarts();
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedDeltaTime > 0f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                SendAll("FixedUpdate");
                ResumeCoroutines(Phase.Fixed);
                Time.s_InFixedStep = false;
            }
            CallStarts();
            SendAll("Update");
            ResumeCoroutines(Phase.Update);
            SendAll("LateUpdate");
            RunGui();
            ResumeCoroutines(Phase.EndOfFrame);
            ProcessDestroys();
            SceneManagement.SceneManager.ApplyPendingLoad();
        }

        private static void RunGui()
        {
            List<MonoBehaviour> gui = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in Snapshot()) if (FindMessage(mb.GetType(), "OnGUI", 0) != null) gui.Add(mb);
            foreach (Event e in Input.TakeEvents())
            {
                GuiEvent(gui, new Event(EventType.Layout));
                GuiEvent(gui, e);
            }
            GUI.BeginRepaint();
            GuiEvent(gui, new Event(EventType.Layout));
            GuiEvent(gui, new Event(EventType.Repaint));
            s_Screen = GUI.EndRepaint();
        }

        private static void GuiEvent(List<MonoBehaviour> gui, Event e)
        {
            GUIUtility.BeginEvent();
            foreach (MonoBehaviour mb in gui)
            {
                if (!mb.isActiveAndEnabled || (e.type == EventType.Layout && !mb.useGUILayout)) continue;
                Event.current = e;
                GUI.BeginOnGUI();
                Send(mb, "OnGUI");
            }
            // A press no control took clears the keyboard focus; a release ends any control's hold.
            if (e.type == EventType.MouseDown) GUIUtility.keyboardControl = 0;
            if (e.m_WasMouseUp) GUIUtility.hotControl = 0;
            Event.current = null;
        }

        private static void CallStarts()
        {
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.m_Started || !mb.isActiveAndEnabled || !mb.m_Awoken) continue;
                mb.m_Started = true;
                Send(mb, "Start");
            }
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Snapshot())
                if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, message);
        }

        private static MonoBehaviour[] Snapshot() => s_Behaviours.ToArray();

        // ---- messages ----
        private static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (s_Methods.TryGetValue((type, name + argCount), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            s_Methods[(type, name + argCount)] = m;
            return m;
        }

        /// <summary>Calls the message method if the behaviour's class has one; an exception is logged, as Unity does.</summary>
        internal static void Send(MonoBehaviour mb, string message) { Invoke(mb, FindMessage(mb.GetType(), message, 0), null); }
        internal static void Send(MonoBehaviour mb, string message, object arg) { Invoke(mb, FindMessage(mb.GetType(), message, 1), new[] { arg }); }

        private static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                // Any message method that returns an IEnumerator is run here as a coroutine,
                // whatever the message is; Unity allows this only for some messages such as Start,
                // and rejects an Update written as a coroutine instead of running it.
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        // ---- scene registry ----
        internal static void Register(GameObject go) { s_Objects.Add(go); }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                Sync(mb);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && b.gameObject != null && b.gameObject.m_InScene) Sync(mb);
        }

        internal static void OnActiveChanged(GameObject go)
        {
            if (!go.m_InScene) return;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Sync(mb);
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's state.</summary>
        private static void Sync(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool shouldEnable = active && mb.enabled;
            if (shouldEnable && !mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Send(mb, "OnDisable");
            }
            if (!active) StopAllCoroutines(mb);
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in s_Objects)
                {
                    if (go.m_Destroyed || go.transform.parent != null || go.name != rootName) continue;
                    Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in s_Objects)
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal static T[] AllComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (GameObject go in s_Objects) if (!go.m_Destroyed) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : (target as Component)?.gameObject;
            if (go != null) s_KeepOnLoad.Add(go.transform.root.gameObject);
        }

        /// <summary>Scene load: every root object not kept by DontDestroyOnLoad is destroyed.</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !s_KeepOnLoad.Contains(go)) DestroyNow(go);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
            s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due) if (!p.Key.m_Destroyed) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                for (int i = go.transform.childCount - 1; i >= 0; i--) DestroyNow(go.transform.GetChild(i).gameObject);
                foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform.DetachFromParent();
                go.transform.m_Destroyed = true;
                go.m_Destroyed = true;
                s_Objects.Remove(go);
                s_KeepOnLoad.Remove(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.m_OnEnableSent) { mb.m_OnEnableSent = false; Send(mb, "OnDisable"); }
                    StopAllCoroutines(mb);
                    if (mb.m_Awoken) Send(mb, "OnDestroy");
                    s_Behaviours.Remove(mb);
                }
                comp.m_Destroyed = true;
                comp.gameObject?.m_Components.Remove(comp);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        // ---- instantiation ----
        internal static Object Clone(Object original, Transform parent)
        {
            if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
            {
                GameObject copy = CloneTree(go, parent);
                ActivateTree(copy);
                return copy;
            }
            if (original is Component c)
            {
                GameObject copy = CloneTree(c.gameObject, parent);
                ActivateTree(copy);
                return copy.GetComponent(c.GetType());
            }
            Object asset = original.CloneAsset();
            asset.name = original.name + "(Clone)";
            return asset;
        }

        private static GameObject CloneTree(GameObject src, Transform parent)
        {
            // When a parent is passed in, the root copy keeps the source's name, unlike Unity,
            // which adds "(Clone)" to the name of the instantiated root whether or not a parent is
            // given; only the child copies made by the recursive calls keep their names unchanged
            // in Unity.
            GameObject dst = new GameObject(parent == null ? src.name + "(Clone)" : src.name, true);
            dst.layer = src.layer;
            dst.tag = src.tag;
            if (!src.activeSelf) dst.SetActiveSilently(false);
            Transform st = src.transform, dt = dst.transform;
            if (parent != null) dt.SetParentSilently(parent);
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)c.CloneAsset();
                cc.m_GameObject = dst;
                cc.m_Destroyed = false;
                if (cc is MonoBehaviour mb) { mb.m_Awoken = mb.m_Started = mb.m_OnEnableSent = false; }
                dst.m_Components.Add(cc);
            }
            for (int i = 0; i < st.childCount; i++) CloneTree(st.GetChild(i).gameObject, dt);
            return dst;
        }

        private static void ActivateTree(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                s_Behaviours.Add(mb);
            }
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true)) Sync(mb);
        }

        // ---- coroutines ----
        private enum Phase { Update, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Coroutines.ToArray()) if (c.m_Owner == (object)owner && c.m_Root == routine) StopCoroutine(c);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines.ToArray()) if (ReferenceEquals(c.m_Owner, owner)) StopCoroutine(c);
        }

        private static void Step(Coroutine c)
        {
            c.m_StepFrame = Time.frameCount;
            c.m_Waiting = null;
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    StopCoroutine(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { c.m_Done = true; s_Coroutines.Remove(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.m_ResumeTime = Time.time + w.m_Seconds;
                c.m_Waiting = y;
                return;
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (Object.IsDead(c.m_Owner)) { StopCoroutine(c); continue; }
                object w = c.m_Waiting;
                bool ready;
                if (w is WaitForFixedUpdate) ready = phase == Phase.Fixed;
                else if (w is WaitForEndOfFrame) ready = phase == Phase.EndOfFrame;
                else if (phase != Phase.Update || c.m_StepFrame == Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.m_ResumeTime;
                else if (w is Coroutine other) ready = other.m_Done;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = true;
                if (ready) Step(c);
            }
        }
    }
}
