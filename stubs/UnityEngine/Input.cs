// Stand-in for UnityEngine (Unity engine API): Input and Event, fed by the host (EngineHost.PressKey, TypeText,
// MouseMove, Click). Each queued press is down over one frame and up over the next.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private class Step
        {
            public readonly List<KeyCode> Down = new List<KeyCode>();
            public readonly List<KeyCode> Up = new List<KeyCode>();
            public string Text = string.Empty;
            public Vector2? Move;
        }

        private static readonly List<Step> s_Queue = new List<Step>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_DownThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_UpThisFrame = new HashSet<KeyCode>();
        private static readonly List<Event> s_Events = new List<Event>();
        private static string s_InputString = string.Empty;
        private static bool s_Reset;
        // Host (GUI) coordinates: y down from the top of the screen.
        internal static Vector2 s_Mouse;
        // How far the pointer moved this frame (host coordinates).
        private static Vector2 s_MouseDelta;

        // The press goes into the last queued step if that one only releases keys, else into a new step.
        private static Step StepForPress()
        {
            if (s_Queue.Count > 0)
            {
                Step last = s_Queue[s_Queue.Count - 1];
                if (last.Down.Count == 0 && last.Text.Length == 0) return last;
            }
            Step s = new Step();
            s_Queue.Add(s);
            return s;
        }

        internal static void QueuePress(KeyCode key)
        {
            QueueHold(key);
            QueueRelease(key);
        }

        // A held key goes down with the next step and stays down until it is released.
        internal static void QueueHold(KeyCode key) { StepForPress().Down.Add(key); }

        internal static void QueueRelease(KeyCode key)
        {
            Step up = new Step();
            up.Up.Add(key);
            s_Queue.Add(up);
        }

        internal static void QueueText(string text) { StepForPress().Text += text; }

        internal static void QueueMove(float x, float y)
        {
            if (s_Queue.Count == 0) s_Queue.Add(new Step());
            s_Queue[s_Queue.Count - 1].Move = new Vector2(x, y);
        }

        internal static void QueueClick(float x, float y)
        {
            QueueMove(x, y); // the pointer is over the spot a frame before the button goes down there
            Step s = new Step();
            s_Queue.Add(s);
            s.Move = new Vector2(x, y);
            s.Down.Add(KeyCode.Mouse0);
            Step up = new Step();
            up.Up.Add(KeyCode.Mouse0);
            s_Queue.Add(up);
        }

        /// <summary>Applies the next queued step: key states for Input and the events OnGUI will see.</summary>
        internal static void BeginFrame()
        {
            s_DownThisFrame.Clear();
            s_UpThisFrame.Clear();
            s_Events.Clear();
            s_InputString = string.Empty;
            s_Reset = false;
            s_MouseDelta = Vector2.zero;
            if (s_Queue.Count == 0) return;
            Step step = s_Queue[0];
            s_Queue.RemoveAt(0);
            if (step.Move.HasValue) { s_MouseDelta = step.Move.Value - s_Mouse; s_Mouse = step.Move.Value; }
            foreach (KeyCode k in step.Up)
            {
                if (!s_Held.Remove(k)) continue;
                s_UpThisFrame.Add(k);
                s_Events.Add(MakeEvent(k, k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6 ? EventType.MouseUp : EventType.KeyUp));
            }
            foreach (KeyCode k in step.Down)
            {
                s_Held.Add(k);
                s_DownThisFrame.Add(k);
                s_Events.Add(MakeEvent(k, k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6 ? EventType.MouseDown : EventType.KeyDown));
            }
            foreach (char c in step.Text)
            {
                s_InputString += c;
                Event e = new Event(EventType.KeyDown) { character = c };
                s_Events.Add(e);
            }
        }

        private static Event MakeEvent(KeyCode k, EventType type)
        {
            Event e = new Event(type);
            if (type == EventType.MouseDown || type == EventType.MouseUp) e.button = k - KeyCode.Mouse0;
            else e.keyCode = k;
            return e;
        }

        internal static List<Event> TakeEvents()
        {
            List<Event> list = new List<Event>(s_Events);
            s_Events.Clear();
            return list;
        }

        public static bool GetKey(KeyCode key) => !s_Reset && s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => !s_Reset && s_DownThisFrame.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Reset && s_UpThisFrame.Contains(key);
        public static bool anyKey => !s_Reset && s_Held.Count > 0;
        public static bool anyKeyDown => !s_Reset && s_DownThisFrame.Count > 0;
        public static string inputString => s_Reset ? string.Empty : s_InputString;
        /// <summary>Screen pixels, y up from the bottom, as in Unity.</summary>
        public static Vector3 mousePosition => new Vector3(s_Mouse.x, Screen.height - s_Mouse.y, 0f);
        /// <summary>"Mouse X"/"Mouse Y": the pointer's move this frame at Unity's default sensitivity 0.1 (y up).
        /// The host feeds no wheel and no joystick, so every other axis reads 0.</summary>
        public static float GetAxis(string axisName)
        {
            if (s_Reset) return 0f;
            if (axisName == "Mouse X") return s_MouseDelta.x * 0.1f;
            if (axisName == "Mouse Y") return -s_MouseDelta.y * 0.1f;
            return 0f;
        }
        /// <summary>No joysticks are attached to the stand-in.</summary>
        public static string[] GetJoystickNames() => new string[0];
        /// <summary>Buttons and axes read as released for the rest of this frame.</summary>
        public static void ResetInputAxes() { s_Reset = true; }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7,
        Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12
    }

    public sealed class Event
    {
        private EventType m_Type;
        public Event() { }
        public Event(EventType type) { m_Type = type; m_WasMouseUp = type == EventType.MouseUp; }

        public static Event current { get; set; }
        public EventType type { get { return m_Type; } set { m_Type = value; } }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int button { get; set; }
        public bool shift => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        public bool alt => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        public bool control => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        public bool isKey => m_Type == EventType.KeyDown || m_Type == EventType.KeyUp;
        public bool isMouse => m_Type >= EventType.MouseDown && m_Type <= EventType.MouseDrag;
        /// <summary>In the current GUI space (GUI.matrix and groups undone), y down from the top.</summary>
        public Vector2 mousePosition => GUI.ScreenToGui(Input.s_Mouse);
        /// <summary>Mouse events belong to the control holding GUIUtility.hotControl, if any.</summary>
        public EventType GetTypeForControl(int controlID)
        {
            if (isMouse && GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID && m_Type != EventType.MouseDown) return EventType.Ignore;
            return m_Type;
        }
        public void Use() { m_Type = EventType.Used; }
        internal readonly bool m_WasMouseUp;
    }
}
