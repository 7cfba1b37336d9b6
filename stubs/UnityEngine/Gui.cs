// Stand-in for UnityEngine (Unity engine API): immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin,
// GUIUtility, TextEditor, Font). Nothing is rendered: during a Repaint event each draw call adds an entry
// (kind, text, screen rectangle) to the frame's drawn list, which EngineHost.Screen() hands to the host.
// Buttons, toggles, grids and text fields react to the host's clicks and typed keys.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FocusType { Keyboard = 1, Passive = 2 }

    public class Font : Object
    {
        public Font() { name = "Arial"; }
        public Font(string name) { this.name = name; }
        /// <summary>Default size of the font's glyphs in pixels (used when a style's fontSize is 0).</summary>
        public int fontSize { get; set; } = 14;
        public Material material { get; set; }
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public sealed class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
        public GUIContent() { text = string.Empty; tooltip = string.Empty; }
        public GUIContent(string text) { this.text = text; tooltip = string.Empty; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; text = string.Empty; tooltip = string.Empty; }
        public static GUIContent none => new GUIContent(string.Empty);
    }

    public sealed class GUIStyle
    {
        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy();
            border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        public static GUIStyle none => new GUIStyle();

        /// <summary>A style named by a string is looked up in the current skin, as Unity does.</summary>
        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);

        // ---- text metrics: a fixed-pitch model (glyph width 0.5 em, line height 1.2 em) ----
        internal float EffectiveSize => fontSize != 0 ? fontSize : font != null ? font.fontSize : 14;
        internal float GlyphWidth => EffectiveSize * 0.5f;
        public float lineHeight => (float)Math.Round(EffectiveSize * 1.2f);

        private static string Plain(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('<') < 0) return text ?? string.Empty;
            // Rich-text tags (<b>, <color=...>, <size=...>) take no room.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '<')
                {
                    int close = text.IndexOf('>', i);
                    string tag = close > i ? text.Substring(i + 1, close - i - 1).TrimStart('/') : string.Empty;
                    // Any tag whose name starts with b or i is dropped, so an unknown tag such as
                    // <box> takes no room here, while Unity's rich text shows tags it does not
                    // recognise as literal characters.
                    if (close > i && (tag.StartsWith("b") || tag.StartsWith("i") || tag.StartsWith("color") || tag.StartsWith("size"))) { i = close; continue; }
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        private string[] Lines(string text) => (richText ? Plain(text) : (text ?? string.Empty)).Split('\n');

        private int WrappedLineCount(string line, float width)
        {
            if (!wordWrap || width <= 0f) return 1;
            int perLine = Math.Max(1, (int)(width / GlyphWidth));
            int count = 1, used = 0;
            foreach (string word in line.Split(' '))
            {
                int len = word.Length + (used > 0 ? 1 : 0);
                if (used > 0 && used + len > perLine) { count++; used = word.Length; }
                else used += len;
                while (used > perLine) { count++; used -= perLine; }
            }
            return count;
        }

        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0f;
            string[] lines = Lines(content.text);
            foreach (string l in lines) w = Math.Max(w, l.Length * GlyphWidth);
            float h = lines.Length * lineHeight;
            if (content.image != null) { w += content.image.width; h = Math.Max(h, content.image.height); }
            return new Vector2(fixedWidth > 0f ? fixedWidth : w + padding.horizontal, fixedHeight > 0f ? fixedHeight : h + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f) return fixedHeight;
            int n = 0;
            foreach (string l in Lines(content.text)) n += WrappedLineCount(l, width - padding.horizontal);
            return n * lineHeight + padding.vertical;
        }

        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            maxWidth = CalcSize(content).x;
            float longestWord = 0f;
            foreach (string l in Lines(content.text))
                foreach (string word in l.Split(' ')) longestWord = Math.Max(longestWord, word.Length * GlyphWidth);
            minWidth = wordWrap ? longestWord + padding.horizontal : maxWidth;
        }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
    }

    /// <summary>
    /// A skin. With no skin asset available, a style asked for by a name the skin does not hold is made on
    /// the spot (a copy of the label style using the skin's font) and kept in customStyles.
    /// </summary>
    public sealed class GUISkin : ScriptableObject
    {
        public GUISkin()
        {
            name = "GUISkin";
            font = new Font("Arial");
            box = MakeStyle("box", TextAnchor.UpperCenter, Color.white);
            label = MakeStyle("label", TextAnchor.UpperLeft, Color.white);
            label.wordWrap = true;
            button = MakeStyle("button", TextAnchor.MiddleCenter, Color.white);
            toggle = MakeStyle("toggle", TextAnchor.UpperLeft, Color.white);
            textField = MakeStyle("textfield", TextAnchor.UpperLeft, Color.white);
            textArea = MakeStyle("textarea", TextAnchor.UpperLeft, Color.white);
            textArea.wordWrap = true;
            window = MakeStyle("window", TextAnchor.UpperCenter, Color.white);
        }

        private static GUIStyle MakeStyle(string n, TextAnchor a, Color text)
        {
            GUIStyle s = new GUIStyle { name = n, alignment = a };
            s.normal.textColor = text;
            s.padding = new RectOffset(2, 2, 1, 2);
            return s;
        }

        public Font font { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUISettings settings { get; } = new GUISettings();

        public GUIStyle FindStyle(string styleName)
        {
            switch (styleName.ToLowerInvariant())
            {
                case "box": return box;
                case "label": return label;
                case "button": return button;
                case "toggle": return toggle;
                case "textfield": return textField;
                case "textarea": return textArea;
                case "window": return window;
            }
            foreach (GUIStyle s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle found = FindStyle(styleName);
            if (found != null) return found;
            // Unity instead logs that the style cannot be found and returns the skin's error
            // style; here the new style is kept, so later lookups of that name return the same
            // object.
            GUIStyle made = new GUIStyle(label) { name = styleName, font = font };
            GUIStyle[] list = new GUIStyle[customStyles.Length + 1];
            customStyles.CopyTo(list, 0);
            list[customStyles.Length] = made;
            customStyles = list;
            return made;
        }
    }

    public static class GUI
    {
        private static GUISkin s_DefaultSkin;
        private static GUISkin s_Skin;
        private static readonly List<Vector2> s_Groups = new List<Vector2>();
        private static Vector2 s_Offset;
        private static List<string> s_Drawn = new List<string>();
        private static bool s_Recording;
        private static string s_NextControlName;
        private static string s_PendingFocus;
        private static readonly Dictionary<int, string> s_ControlNames = new Dictionary<int, string>();
        private static string s_FocusedName = string.Empty;

        public static GUISkin skin
        {
            get { return s_Skin ?? (s_DefaultSkin ?? (s_DefaultSkin = new GUISkin())); }
            set { s_Skin = value; }
        }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = string.Empty;

        // ---- driven by EngineHost ----
        internal static void BeginRepaint() { s_Drawn = new List<string>(); s_Recording = true; }
        internal static List<string> EndRepaint() { s_Recording = false; return s_Drawn; }

        /// <summary>Unity resets the GUI state before every OnGUI call.</summary>
        internal static void BeginOnGUI()
        {
            s_Skin = null;
            matrix = Matrix4x4.identity;
            color = contentColor = backgroundColor = Color.white;
            enabled = true;
            changed = false;
            s_Groups.Clear();
            s_Offset = Vector2.zero;
            tooltip = string.Empty;
            s_NextControlName = null;
        }

        internal static void BeginEventIds()
        {
            s_FocusedName = GUIUtility.keyboardControl != 0 && s_ControlNames.TryGetValue(GUIUtility.keyboardControl, out string n) ? n : string.Empty;
            s_ControlNames.Clear();
        }

        // ---- coordinates ----
        internal static Rect ToScreen(Rect r)
        {
            Matrix4x4 m = matrix;
            float x0 = r.x + s_Offset.x, y0 = r.y + s_Offset.y, x1 = x0 + r.width, y1 = y0 + r.height;
            Vector3 a = m.MultiplyPoint3x4(new Vector3(x0, y0, 0f)), b = m.MultiplyPoint3x4(new Vector3(x1, y0, 0f));
            Vector3 c = m.MultiplyPoint3x4(new Vector3(x0, y1, 0f)), d = m.MultiplyPoint3x4(new Vector3(x1, y1, 0f));
            float minX = Mathf.Min(a.x, b.x, c.x, d.x), maxX = Mathf.Max(a.x, b.x, c.x, d.x);
            float minY = Mathf.Min(a.y, b.y, c.y, d.y), maxY = Mathf.Max(a.y, b.y, c.y, d.y);
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        internal static Vector2 ScreenToGui(Vector2 screen)
        {
            Vector3 p = matrix.inverse.MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));
            return new Vector2(p.x - s_Offset.x, p.y - s_Offset.y);
        }

        private static bool MouseIn(Rect r) => ToScreen(r).Contains(Input.s_Mouse);

        private static void Record(string kind, string text, Rect r)
        {
            if (!s_Recording || Event.current == null || Event.current.type != EventType.Repaint) return;
            Rect s = ToScreen(r);
            string t = text == null ? string.Empty : "  \"" + text.Replace("\n", "\\n") + "\"";
            s_Drawn.Add(string.Format(CultureInfo.InvariantCulture, "{0}{1}  ({2:0}, {3:0}, {4:0}, {5:0})", kind, t, s.x, s.y, s.width, s.height));
        }

        private static void NoteTooltip(GUIContent c, Rect r)
        {
            if (!string.IsNullOrEmpty(c.tooltip) && MouseIn(r)) tooltip = c.tooltip;
        }

        private static int NextId()
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            if (s_NextControlName != null) { s_ControlNames[id] = s_NextControlName; s_NextControlName = null; }
            if (s_PendingFocus != null && s_ControlNames.TryGetValue(id, out string n) && n == s_PendingFocus)
            {
                s_PendingFocus = null;
                GUIUtility.keyboardControl = id;
            }
            return id;
        }

        // A press inside the rect makes the control hot; the release over it is the click.
        private static bool Clicked(int id, Rect r)
        {
            Event e = Event.current;
            if (e == null || !enabled) return false;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (MouseIn(r)) { GUIUtility.hotControl = id; e.Use(); }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        return MouseIn(r);
                    }
                    break;
            }
            return false;
        }

        // ---- draw calls ----
        public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            NoteTooltip(content, position);
            if (!string.IsNullOrEmpty(content.text)) Record("Label", content.text, position);
            if (content.image != null) Record("Image", content.image.name, position);
        }

        public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            NoteTooltip(content, position);
            Record("Box", content.text, position);
        }

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = NextId();
            NoteTooltip(content, position);
            Record("Button", content.text, position);
            return Clicked(id, position);
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, new GUIContent(text), skin.toggle);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, new GUIContent(text), style);
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            int id = NextId();
            NoteTooltip(content, position);
            Record(value ? "Toggle[x]" : "Toggle[ ]", content.text, position);
            if (Clicked(id, position)) { changed = true; return !value; }
            return value;
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
        {
            int id = NextId();
            int count = texts.Length, cols = Math.Max(1, xCount), rows = (count + cols - 1) / cols;
            float w = position.width / cols, h = rows > 0 ? position.height / rows : 0f;
            int hit = -1;
            for (int i = 0; i < count; i++)
            {
                Rect cell = new Rect(position.x + (i % cols) * w, position.y + (i / cols) * h, w, h);
                Record(i == selected ? "Grid[x]" : "Grid[ ]", texts[i], cell);
                if (MouseIn(cell)) hit = i;
            }
            if (Clicked(id, position) && hit >= 0) { changed = true; return hit; }
            return selected;
        }

        public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            if (image == null) { Debug.LogError("Texture is null"); return; }
            Record("Texture", image.name, position);
        }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            if (image == null) { Debug.LogError("Texture is null"); return; }
            // texCoords is ignored and the entry matches DrawTexture's, whereas Unity draws only
            // the given part of the texture.
            Record("Texture", image.name, position);
        }

        public static string TextField(Rect position, string text) => EditText(position, text, -1, skin.textField, false);
        public static string TextField(Rect position, string text, int maxLength) => EditText(position, text, maxLength, skin.textField, false);
        public static string TextField(Rect position, string text, GUIStyle style) => EditText(position, text, -1, style, false);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => EditText(position, text, maxLength, style, false);
        public static string TextArea(Rect position, string text, GUIStyle style) => EditText(position, text, -1, style, true);

        // The focused field takes typed characters; Backspace/Delete remove the selection or one character.
        // Gaining focus selects the whole text, as a single-line field does in Unity.
        private static string EditText(Rect position, string text, int maxLength, GUIStyle style, bool multiline)
        {
            text = text ?? string.Empty;
            int id = NextId();
            Event e = Event.current;
            if (e != null && e.type == EventType.MouseDown && MouseIn(position)) { GUIUtility.keyboardControl = id; e.Use(); }
            TextEditor ed = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            if (GUIUtility.keyboardControl == id)
            {
                if (ed.controlID != id || ed.text != text)
                {
                    ed.controlID = id;
                    ed.text = text;
                    ed.SelectAll();
                }
                if (e != null && e.type == EventType.KeyDown && enabled)
                {
                    string t = ed.text;
                    int from = Math.Min(ed.cursorIndex, ed.selectIndex), to = Math.Max(ed.cursorIndex, ed.selectIndex);
                    bool used = true;
                    // Only Backspace, Delete, Home, End and typed characters are handled; arrow
                    // keys, Ctrl shortcuts and copy or paste leave the event unused and the cursor
                    // where it was, while Unity's fields act on them.
                    if (e.keyCode == KeyCode.Backspace || e.keyCode == KeyCode.Delete)
                    {
                        if (to > from) t = t.Remove(from, to - from);
                        else if (e.keyCode == KeyCode.Backspace && from > 0) t = t.Remove(--from, 1);
                        else if (e.keyCode == KeyCode.Delete && from < t.Length) t = t.Remove(from, 1);
                    }
                    else if (e.keyCode == KeyCode.Home) from = 0;
                    else if (e.keyCode == KeyCode.End) from = t.Length;
                    else if (e.character != '\0' && (e.character >= ' ' || (multiline && e.character == '\n')))
                    {
                        t = t.Remove(from, to - from).Insert(from, e.character.ToString());
                        from++;
                        if (maxLength >= 0 && t.Length > maxLength) { t = t.Substring(0, maxLength); from = Math.Min(from, maxLength); }
                    }
                    else used = false;
                    if (used)
                    {
                        ed.text = t;
                        ed.cursorIndex = ed.selectIndex = from;
                        if (t != text) changed = true;
                        text = t;
                        e.Use();
                    }
                }
            }
            Record(multiline ? "TextArea" : "TextField", text, position);
            return text;
        }

        // ---- groups and scroll views ----
        public static void BeginGroup(Rect position)
        {
            // Only the offset moves: nothing is clipped to the group, whereas Unity clips drawing
            // and mouse hits to the group's rectangle.
            s_Groups.Add(s_Offset);
            s_Offset += position.position;
        }
        public static void EndGroup()
        {
            if (s_Groups.Count == 0) { Debug.LogError("EndGroup: BeginGroup must be called first."); return; }
            s_Offset = s_Groups[s_Groups.Count - 1];
            s_Groups.RemoveAt(s_Groups.Count - 1);
        }
        /// <summary>The view is clipped to position and shifted by the scroll offset (kept within the content).</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            // No scrollbars are drawn or dragged and the mouse wheel does nothing here, so the
            // view moves only when the caller passes a new scrollPosition, whereas Unity's scroll
            // view draws scrollbars and scrolls on its own.
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
            s_Groups.Add(s_Offset);
            s_Offset += position.position - scrollPosition - viewRect.position;
            return scrollPosition;
        }
        public static void EndScrollView() { EndGroup(); }

        // ---- focus ----
        public static void SetNextControlName(string name) { s_NextControlName = name; }
        /// <summary>Takes effect when the named control is next drawn.</summary>
        public static void FocusControl(string name) { s_PendingFocus = name; }
        public static string GetNameOfFocusedControl()
        {
            if (GUIUtility.keyboardControl == 0) return string.Empty;
            return s_ControlNames.TryGetValue(GUIUtility.keyboardControl, out string n) ? n : s_FocusedName;
        }
    }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public static class GUIUtility
    {
        private static int s_NextId;
        private static readonly Dictionary<(Type, int), object> s_State = new Dictionary<(Type, int), object>();

        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>Ids count up in call order from the start of each event, so a control keeps its id between events.</summary>
        internal static void BeginEvent()
        {
            s_NextId = 0;
            GUI.BeginEventIds();
        }

        /// <summary>
        /// Both overloads ignore their arguments and only count, so focus type and hint change
        /// nothing here; Unity uses them when it gives ids and keyboard focus.
        /// </summary>
        public static int GetControlID(FocusType focus) => ++s_NextId;
        public static int GetControlID(int hint, FocusType focus) => ++s_NextId;

        public static object GetStateObject(Type t, int controlID)
        {
            if (!s_State.TryGetValue((t, controlID), out object o))
            {
                o = Activator.CreateInstance(t);
                s_State[(t, controlID)] = o;
            }
            return o;
        }

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.identity, new Vector3(scale.x, scale.y, 1f))
                * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public class TextEditor
    {
        internal int controlID;
        public string text { get; set; } = string.Empty;
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }
        public bool hasSelection => cursorIndex != selectIndex;
        public void SelectAll() { selectIndex = 0; cursorIndex = text.Length; }
    }
}
