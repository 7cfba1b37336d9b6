using System.Collections.Generic;
using UnityEngine;

// Keyboard and joystick polling over UnityEngine.Input: key names, modifier state, typed characters
// and the hotkeys of section [Keys0] (one entry per hq, value "KeyName" or "KeyName N"
// where N is the modifier, see cja).
public static class InputBuffer {
    public static System.Array goe;                     // every KeyCode
    public static Dictionary<KeyCode, string> gor;      // key name by KeyCode
    public static Dictionary<string, KeyCode> gos;      // KeyCode by key name
    public static int gou;                              // modifier held (0 none, 1..5 = s_ModifierNames)
    public static int gox;                              // polls left during which hotkeys are not reported
    public static string gpc = string.Empty;            // characters typed this frame
    public static float gpd;                            // joystick dead zone
    private static readonly string[] s_ModifierNames = new string[] { "Shift", "Ctrl", "Alt", "Cmd", "Win" };
    private static readonly KeyCode[] s_ModifierKeys = new KeyCode[] {
        KeyCode.LeftShift, KeyCode.RightShift,
        KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftAlt, KeyCode.RightAlt,
        KeyCode.LeftCommand, KeyCode.RightCommand,
        KeyCode.LeftWindows, KeyCode.RightWindows
    };
    private static readonly KeyCode[] s_SlotKey = new KeyCode[72];
    private static readonly int[] s_SlotModifier = new int[72];
    private static readonly string[] s_SlotText = new string[72];
    private static int s_LastFrame = -1;
    // Hotkey names ([Keys0] entries), one per hq.
    public static readonly string[] gog = new string[72] {
        "Fast", "Slow", "Menu", "Replay", "View", "Units", "MatchStat", "ReplayStart", "ReplayEnd",
        "Speed1", "Speed2", "Speed3", "Speed4", "Speed5", "Speed6", "Speed7", "Speed8", "Speed9", "Spare",
        "Player1Stat", "Player2Stat", "Player3Stat", "Player4Stat", "Lod", "Screenshot", "Stats", "Serve",
        "DemoGame", "DemoPoint", "DemoScore", "DemoSet", "LoopLog", "Court2d", "ChatCancel",
        "Chat01", "Chat02", "Chat03", "Chat04", "Chat05", "Chat06", "Chat07", "Chat08", "Chat09", "Chat10", "Chat11", "Chat12",
        "Chat13", "Chat14", "Chat15", "Chat16", "Chat17", "Chat18", "Chat19", "Chat20", "Chat21", "Chat22", "Chat23", "Chat24",
        "TimeFaster", "TimeSlower", "CamUp", "CamDown", "CamFar", "CamNear", "CamTiltUp", "CamTiltDown", "ZoomIn", "ZoomOut",
        "CamSave", "CamReset", "CamCustom", "ReloadAnims"
    };
    // Default value of each hotkey, then what it does.
    public static readonly string[] goh = new string[144] {
        "RightShift", "camera moves faster (dev)",
        "RightControl", "camera moves slower (dev)",
        "Escape", "menu",
        "R", "instant replay",
        "Space", "view",
        "U", "speed units",
        "Insert", "match statistics",
        "Home", "replay: first frame",
        "End", "replay: last frame",
        "Alpha1", "replay speed 1", "Alpha2", "replay speed 2", "Alpha3", "replay speed 3",
        "Alpha4", "replay speed 4", "Alpha5", "replay speed 5", "Alpha6", "replay speed 6",
        "Alpha7", "replay speed 7", "Alpha8", "replay speed 8", "Alpha9", "replay speed 9",
        "None", "free",
        "F1", "player 1 statistics", "F2", "player 2 statistics", "F3", "player 3 statistics", "F4", "player 4 statistics",
        "L", "level of detail",
        "F12", "screenshot",
        "F5", "statistics",
        "F6", "serve count",
        "F7", "demo: next game", "F8", "demo: next point", "F9", "demo: next score", "F10", "demo: next set",
        "F11", "loop log",
        "Print", "2D court image",
        "Delete", "cancel message",
        "Keypad0", "message 1", "Keypad1", "message 2", "Keypad2", "message 3", "Keypad3", "message 4",
        "Keypad4", "message 5", "Keypad5", "message 6", "Keypad6", "message 7", "Keypad7", "message 8",
        "Keypad8", "message 9", "Keypad9", "message 10", "Keypad0 1", "message 11", "Keypad1 1", "message 12",
        "Keypad2 1", "message 13", "Keypad3 1", "message 14", "Keypad4 1", "message 15", "Keypad5 1", "message 16",
        "Keypad6 1", "message 17", "Keypad7 1", "message 18", "Keypad8 1", "message 19", "Keypad9 1", "message 20",
        "Keypad0 2", "message 21", "Keypad1 2", "message 22", "Keypad2 2", "message 23", "Keypad3 2", "message 24",
        "KeypadPlus", "time faster (dev)",
        "KeypadMinus", "time slower (dev)",
        "PageUp", "camera up (dev)",
        "PageDown", "camera down (dev)",
        "KeypadMultiply", "camera farther (dev)",
        "KeypadDivide", "camera nearer (dev)",
        "UpArrow 2", "camera tilt up (dev)",
        "DownArrow 2", "camera tilt down (dev)",
        "RightArrow 2", "zoom in (dev)",
        "LeftArrow 2", "zoom out (dev)",
        "S 2", "save camera (dev)",
        "R 2", "reset camera (dev)",
        "C 2", "custom camera on/off (dev)",
        "A 2", "reload animations (dev)"
    };
    // Builds the key name tables, then reads the hotkeys.
    public static void ciw(IniFile ini) {
        goe = System.Enum.GetValues(typeof(KeyCode));
        gor = new Dictionary<KeyCode, string>();
        gos = new Dictionary<string, KeyCode>(System.StringComparer.OrdinalIgnoreCase);
        foreach (string name in System.Enum.GetNames(typeof(KeyCode))) {
            KeyCode key = (KeyCode)System.Enum.Parse(typeof(KeyCode), name);
            gos[name] = key;
            if (!gor.ContainsKey(key)) {
                gor[key] = name;
            }
        }
        cix(ini);
    }
    // Reads the hotkeys of [Keys0] and the joystick dead zone.
    public static void cix(IniFile ini) {
        gpd = Mathf.Clamp(ini.GetFloat("Controller", "JoyDeadZone", 0.25f), 0f, 0.95f);
        for (int i = 0; i < gog.Length; i++) {
            string text = ini.GetString("Keys0", gog[i], goh[(i * 2)]);
            string name = text;
            int modifier = 0;
            if (name.Length > 2 && name[name.Length - 2] == ' ' && name[name.Length - 1] >= '0' && name[name.Length - 1] <= '5') {
                modifier = name[name.Length - 1] - '0';
                name = name.Substring(0, name.Length - 2);
            }
            KeyCode key;
            if (!gos.TryGetValue(name, out key)) {
                key = KeyCode.None;
            }
            s_SlotText[i] = text;
            s_SlotKey[i] = key;
            s_SlotModifier[i] = modifier;
        }
    }
    // Writes the hotkeys back to [Keys0].
    public static void ciy(IniFile ini) {
        for (int i = 0; i < gog.Length; i++) {
            if (s_SlotText[i] != null) {
                ini.SetString("Keys0", gog[i], s_SlotText[i]);
            }
        }
    }
    // Puts the default hotkeys in [Keys0].
    public static void ciz(IniFile ini) {
        for (int i = 0; i < gog.Length; i++) {
            ini.SetString("Keys0", gog[i], goh[(i * 2)]);
        }
    }
    // The key name with its modifier in front ("Ctrl+F1"); modifier 0 leaves it as it is.
    public static string cja(string keyName, int modifier) {
        if (modifier < 1 || modifier > s_ModifierNames.Length) {
            return keyName;
        }
        return s_ModifierNames[(modifier - 1)] + "+" + keyName;
    }
    // Is the key a modifier?
    public static bool cjb(KeyCode key) {
        return ModifierOf(key) != 0;
    }
    private static int ModifierOf(KeyCode key) {
        int index = System.Array.IndexOf(s_ModifierKeys, key);
        return index < 0 ? 0 : index / 2 + 1;
    }
    // Once a frame: characters typed, held modifier, hotkey lock countdown.
    public static void cjc() {
        gou = 0;
        for (int i = 0; i < s_ModifierKeys.Length; i++) {
            if (Input.GetKey(s_ModifierKeys[i])) {
                gou = i / 2 + 1;
                break;
            }
        }
        if (s_LastFrame != Time.frameCount) {
            s_LastFrame = Time.frameCount;
            gpc = Input.inputString;
            if (gox > 0) {
                gox--;
            }
        }
    }
    // Hotkey pressed this frame, with its modifier.
    public static bool cjd(hq slot) {
        KeyCode key = s_SlotKey[(int)slot];
        return gox == 0 && key != KeyCode.None && Input.GetKeyDown(key) && ModifierMatches(slot);
    }
    // The held modifier is the slot's, or one that no hotkey of this key takes (a held button, e.g. the
    // strike button LeftShift, does not swallow the plain key).
    private static bool ModifierMatches(hq slot) {
        KeyCode key = s_SlotKey[(int)slot];
        if (gou == s_SlotModifier[(int)slot] || cjb(key)) {
            return true;
        }
        for (int i = 0; i < s_SlotKey.Length; i++) {
            if (s_SlotKey[i] == key && s_SlotModifier[i] == gou) {
                return false;
            }
        }
        return s_SlotModifier[(int)slot] == 0;
    }
    // Hotkey pressed this frame, whatever modifier is held (also during a key capture).
    public static bool cjh(hq slot) {
        KeyCode key = s_SlotKey[(int)slot];
        return key != KeyCode.None && Input.GetKeyDown(key);
    }
    // Hotkey held down, with its modifier.
    public static bool cjj(hq slot) {
        KeyCode key = s_SlotKey[(int)slot];
        return gox == 0 && key != KeyCode.None && Input.GetKey(key) && ModifierMatches(slot);
    }
    public static float cje(string axis) {
        return Input.GetAxis(axis);
    }
    // Input axis name of a joystick axis (0-based joystick and axis).
    public static string cjo(int joystick, int axis) {
        return "Joy" + (joystick + 1) + "Axis" + (axis + 1);
    }
    public static float cjp(int joystick, int axis) {
        return Input.GetAxis(cjo(joystick, axis));
    }
    // Any key pressed this frame?
    public static bool ciq() {
        return Input.anyKeyDown;
    }
    // Any key held?
    public static bool cir() {
        return Input.anyKey;
    }
    public static bool cis(KeyCode key) {
        return Input.GetKeyDown(key);
    }
}
