// The 2D court (Options' "3D stadium" Off: [3dEngine] Stadium3d 0), where SetupCourt places the court
// props and judges: the instant replay of a point and the 2D court image, in the one
// started game; and the quit after a match (settings saved, the process ends), in a process of its own
// (the example, fed its commands as a user types them), since a quit ends the game.
namespace Game.Tests {
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

public class CourtTests
{
    static CourtTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // The 2D court chosen in Options (ToggleCfg, then UpdateVideo's ChangeMode), then "Play a match".
    static CourtScene StartAMatchOnThe2dCourt()
    {
        SystemTests.UsePaths();
        Assert.True(MenuSystem.OpenMenuByName("Options"));
        Frames();
        if (CGameTe.GetStadiumType() != ViewKind.bdk) Click(860, 510);
        Assert.Equal(ViewKind.bdk, CGameTe.GetStadiumType());
        Assert.True(MenuSystem.OpenMenuByName("Main"));
        Frames();
        Click(640, 200);
        Assert.True(CGameTe.IsMatchRunning);
        CourtScene court = CGameTe.MainGame;
        Assert.Equal(ViewKind.bdk, court.BallController.fw);
        Assert.NotNull(court.Placements);                  // SetupCourt ran: props, judges and their animators
        Assert.NotNull(court.LineJudgeAnimators[9]);
        return court;
    }

    static void LeaveTheMatch()
    {
        CGameSys.m_pCurrent.Stop(null);                    // StopGame: back to the main menu
        Frames(5);
        Assert.False(CGameTe.IsMatchRunning);
        Assert.Contains("\"Main menu\"", Shot());
    }

    [Fact]
    public void APointIsReplayedSeekedAndTheMatchGoesOnAtItsScore()
    {
        CourtScene court = StartAMatchOnThe2dCourt();
        for (int i = 0; i < 6; i++)
        {
            EngineHost.PressKey(KeyCode.LeftShift);        // the human's strike button (Keys1)
            Frames(50);
        }
        for (int f = 0; f < 900 && court.kq != MatchPhase.wf; f++) Frames(1);   // the point over
        int[] points = (int[])court.GameScores2.Clone(), games = (int[])court.GameScores[0].Clone();
        EngineHost.PressKey(KeyCode.R);                    // Keys0 Replay
        Frames(30);
        ReplayRecorder replay = CGameTe.ReplayController;
        Assert.True(replay.IsReplaying);
        Assert.Contains("\"Replay position\"", Shot());
        Assert.InRange(CGameTe.LodToggle.GetFloat(), 0.01f, 0.99f); // playing: the position moves on
        EngineHost.PressKey(KeyCode.UpArrow);              // Keys1 Up: a step faster, from 1x to 2x
        Frames(1);
        Assert.Equal(2f, CGameTe.ButtonBinding04.GetFloat());
        Assert.True(CGameTe.LodToggle.GetFloat() < 1f);     // not the replay's end
        EngineHost.PressKey(KeyCode.Home);                 // the first frame
        Frames(1);
        Assert.Equal(0f, CGameTe.LodToggle.GetFloat());
        EngineHost.PressKey(KeyCode.End);                  // the last frame
        Frames(5);
        Assert.Equal(1f, CGameTe.LodToggle.GetFloat());
        EngineHost.MouseMove(0, 0);
        Frames(2);
        EngineHost.Click(640, 700);                        // Back to the match: StopReplay
        for (int f = 0; f < 30 && (replay.IsReplaying || !CGameTe.IsMatchRunning); f++) Frames(1);
        Assert.False(replay.IsReplaying);
        Assert.True(CGameTe.IsMatchRunning);
        Assert.Equal(points, court.GameScores2);
        Assert.Equal(games, court.GameScores[0]);
        LeaveTheMatch();
    }

    [Fact]
    public void TheCourtImageKeyWritesThe2dCourtSizedByTheSettings()
    {
        StartAMatchOnThe2dCourt();
        Helpers.Settings.SetDouble("3dEngine", "RenderTexW", 64);
        Helpers.Settings.SetDouble("3dEngine", "RenderTexH", 32);
        int before = Directory.GetFiles(SystemTests.Run, "*_2dCourt*.png").Length;
        EngineHost.PressKey(KeyCode.Print);                // Keys0 Court2d
        Frames(5);
        string[] images = Directory.GetFiles(SystemTests.Run, "*_2dCourt*.png");
        Assert.Equal(before + 1, images.Length);
        byte[] png = File.ReadAllBytes(images[before]);
        Assert.Equal(64, png[18] << 8 | png[19]);           // the PNG header's width and height
        Assert.Equal(32, png[22] << 8 | png[23]);
        Assert.True(CGameTe.IsMatchRunning);
        LeaveTheMatch();
    }

    [Fact]
    public void QuittingAfterAMatchSavesTheSettingsAndEnds()
    {
        string root = SystemTests.s_Root;
        string run = Path.Combine(Path.GetTempPath(), "CourtTests-" + System.Environment.ProcessId);
        if (Directory.Exists(run)) Directory.Delete(run, true);
        // Options, "3D stadium" Off; "Play a match"; the in-game menu's "Quit the match", Continue;
        // Options, Music Off; quit.
        string keys = "frames 200\nkey DownArrow\nframes 5\nkey DownArrow\nframes 5\nkey Return\nframes 30\n"
            + string.Concat(System.Linq.Enumerable.Repeat("key DownArrow\nframes 5\n", 4)) + "key Return\nframes 30\n"
            + "key Escape\nframes 30\nkey UpArrow\nframes 5\nkey UpArrow\nframes 5\nkey Return\nframes 100\nkey Escape\nframes 10\n"
            + string.Concat(System.Linq.Enumerable.Repeat("key DownArrow\nframes 5\n", 3)) + "key Return\nframes 460\nscreen\n"
            + "mouse 640 500\nframes 5\nkey Return\nframes 30\nmouse 640 320\nframes 5\nkey Return\nframes 30\n"
            + "mouse 860 270\nframes 5\nkey Return\nframes 30\nquit\n";
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Example.dll") + "\" --run \"" + run + "\"") // the start, built beside the tests
        {
            WorkingDirectory = root, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true // the game logs to standard output
        };
        using (Process game = Process.Start(start))
        {
            game.StandardInput.Write(keys);
            game.StandardInput.Close();
            string log = game.StandardOutput.ReadToEnd();
            Assert.True(game.WaitForExit(300000));         // the process ends
            Assert.Contains("\"Match over\"", log);
            Assert.DoesNotContain("Exception", log);        // CourtScene.Clear releases what SetupCourt made
            Assert.Contains("Exit GameSys", log);
        }
        IniFile saved = new IniFile(Path.Combine(run, "Tennis.Ini"));
        Assert.Equal(0, saved.GetInt("3dEngine", "Stadium3d", 1, false));
        Assert.Equal(0, saved.GetInt("Sound", "MusicOn", 1, false));   // changed after the match, saved by the quit
        Directory.Delete(run, true);
    }
}
}
