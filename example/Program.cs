// The start: does what the Unity player does for the game's scene, with the stand-in engine (stubs/),
// then reads commands on standard input, one a line:
//   frames N | key NAME (a KeyCode name) | hold NAME | release NAME | type TEXT | mouse X Y | click X Y | screen | quit
// Input given by key/type/mouse/click is seen during the next frame run. Options: --run DIR (the
// writable run folder, Application.persistentDataPath; default "run" in the current directory).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.PostProcessing;

public static class Program
{
    public static int Main(string[] args)
    {
        string run = "run";
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--run") run = args[i + 1];
        Start(FindRoot(), run);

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
                case "hold":
                case "release":
                    if (!Enum.TryParse(arg, true, out KeyCode held)) Console.WriteLine("unknown key " + arg);
                    else if (w[0] == "hold") EngineHost.HoldKey(held);
                    else EngineHost.ReleaseKey(held);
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

    /// <summary>The Unity player's part before the first frame: the stand-in's data folder (root/data) and run
    /// folder, the screen, and the scene's objects with the game's component; returns that component.</summary>
    public static CGameSys Start(string root, string run)
    {
        EngineHost.SetDataPath(Path.Combine(root, "data"));
        EngineHost.SetPersistentDataPath(run);
        EngineHost.SetScreenSize(1280, 720);

        // The scene: the game object with its components and the objects its inspector fields point at.
        GameObject background = EngineHost.CreateGameObject("Background3D");
        background.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("Quad");
        background.AddComponent<MeshRenderer>();
        GUISkin skin = Resources.Load<GUISkin>("Gui/GameSkin");
        Camera court = Camera3D("Main Camera", "MainCamera"), split = Camera3D("Split Camera", "Untagged");
        court.gameObject.AddComponent<AudioListener>();
        GameObject game = EngineHost.CreateGameObject("Game");
        // CGameTe is internal to the game's assembly: like Unity's scene loader, the start finds it by name.
        CGameSys te = (CGameSys)game.AddComponent(Type.GetType("CGameTe, Game", true));
        te.m_MyGuiSkin = skin;
        te.m_Background3D = new[] { background };
        te.m_CameraBackground = EngineHost.CreateGameObject("CameraBackground").AddComponent<Camera>();
        te.m_CameraMenu3D = EngineHost.CreateGameObject("CameraMenu3D").AddComponent<Camera>();
        Set(te, "m_SplitCam", split);
        Set(te, "m_PostProcessingOutdoor", Resources.Load<PostProcessingProfile>("PostProcessing/Outdoor"));
        Set(te, "m_PostProcessingIndoor", Resources.Load<PostProcessingProfile>("PostProcessing/Indoor"));
        game.AddComponent<CLoopAnim>().enabled = false; // "playanim" turns it on
        CustomGui gui = game.AddComponent<CustomGui>();
        gui.m_MyGuiSkin = skin;
        gui.m_Camera = court;
        gui.m_MainMenu = true;
        return te;
    }

    /// <summary>A court camera with the post-processing the game switches between indoor and outdoor.</summary>
    private static Camera Camera3D(string name, string tag)
    {
        GameObject go = EngineHost.CreateGameObject(name);
        go.tag = tag;
        go.AddComponent<PostProcessingBehaviour>().profile = Resources.Load<PostProcessingProfile>("PostProcessing/Outdoor");
        return go.AddComponent<Camera>();
    }

    private static void Set(object component, string field, object value)
    {
        component.GetType().GetField(field).SetValue(component, value);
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
