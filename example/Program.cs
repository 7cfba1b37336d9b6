// The start: does what the Unity player does for the game's scene, with the stand-in engine (stubs/),
// then reads commands on standard input, one a line:
//   frames N | key NAME (a KeyCode name) | type TEXT | mouse X Y | click X Y | screen | quit
// Input given by key/type/mouse/click is seen during the next frame run. Options: --run DIR (the
// writable run folder, Application.persistentDataPath; default "run" in the current directory).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string run = "run";
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--run") run = args[i + 1];
        EngineHost.SetDataPath(Path.Combine(FindRoot(), "data"));
        EngineHost.SetPersistentDataPath(run);
        EngineHost.SetScreenSize(1280, 720);

        // The scene: the game object with its component and the objects its inspector fields point at.
        GameObject background = EngineHost.CreateGameObject("Background3D");
        background.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("Quad");
        background.AddComponent<MeshRenderer>();
        Camera backgroundCamera = EngineHost.CreateGameObject("CameraBackground").AddComponent<Camera>();
        GameObject game = EngineHost.CreateGameObject("Game");
        CGameSys sys = game.AddComponent<CGameSys>();
        sys.m_MyGuiSkin = Resources.Load<GUISkin>("Gui/GameSkin");
        sys.m_Background3D = new[] { background };
        sys.m_CameraBackground = backgroundCamera;

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            string arg = w.Length > 1 ? w[1] : string.Empty;
            switch (w[0])
            {
                case "frames": EngineHost.RunFrames(int.Parse(arg)); break;
                case "key":
                    if (Enum.TryParse(arg, true, out KeyCode key)) EngineHost.PressKey(key);
                    else Console.WriteLine("unknown key " + arg);
                    break;
                case "type": EngineHost.TypeText(arg); break;
                case "mouse": { float[] p = Point(arg); EngineHost.MouseMove(p[0], p[1]); break; }
                case "click": { float[] p = Point(arg); EngineHost.Click(p[0], p[1]); break; }
                case "screen": foreach (string s in EngineHost.Screen()) Console.WriteLine(s); break;
                case "quit": return Quit();
                default: Console.WriteLine("unknown command " + w[0]); break;
            }
        }
        return Quit();
    }

    private static int Quit()
    {
        EngineHost.Quit();
        return 0;
    }

    private static float[] Point(string text)
    {
        string[] p = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return new[] { float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture) };
    }

    /// <summary>The folder holding Game.csproj, searched upward from the current folder, then from the program's.</summary>
    private static string FindRoot()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
        return Directory.GetCurrentDirectory();
    }
}
