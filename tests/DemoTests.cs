// A plain match is recorded to Profiles/Demos/LastGame.dmo (CGameTe.StartDemoRecording, a
// frame a step: CourtScene.RecordFrame) and played back from the Extras menu ("StartGame LastGame":
// OpenDemoFile, ReadFrame, ApplyDemoFrame); the same points and score come out.
namespace Game.Tests {
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class

public class DemoTests
{
    public DemoTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // The score as the HUD and MatchEnd show it: games of the set, then the points of the game.
    static string Score(CourtScene court)
    {
        return string.Format("{0}/{1} {2}-{3}", court.GameScores[0][0], court.GameScores[0][1], court.GameScores2[0], court.GameScores2[1]);
    }

    static void Choose(string menu, float y)
    {
        MenuSystem.OpenMenu(MenuSystem.FindMenu(menu));
        EngineHost.RunFrames(5);
        EngineHost.MouseMove(640, y);
        EngineHost.RunFrames(10);
        EngineHost.PressKey(KeyCode.Return);
        EngineHost.RunFrames(20);
    }

    // "Watch the last match" with no demo recorded: OpenDemoFile's own answer, no match starts and no
    // court is drawn before the menus are back.
    [Fact]
    public void WatchingTheLastMatchWithoutADemoStartsNoMatch()
    {
        string demo = Path.Combine(CGameSys.m_DataFolder + CGameTe.DemosFolder, "LastGame.dmo");
        if (File.Exists(demo)) File.Delete(demo);
        var log = EngineHost.Log;
        EngineHost.Log = new StringWriter();
        try { Choose("Extras", 510); }
        finally { string said = EngineHost.Log.ToString(); EngineHost.Log = log; Assert.Contains("can't find Demo file", said); Assert.DoesNotContain("Exception", said); }
        Assert.False(CGameTe.IsMatchRunning);
        Assert.Equal(DemoMode.bci, CGameSys.m_DemoMode);
        Assert.False(File.Exists(demo));               // nothing recorded over it
        Assert.Contains("\"Main menu\"", string.Join("\n", EngineHost.Screen()));   // back to the menus
    }

    // A plain match is recorded while the human's strike button is held (let go for 10 frames every
    // 200, as the README's match), then played back from the Extras menu: the same points, each at the
    // same game clock, give the same score. The game is left at the main menu whatever the outcome.
    [Fact]
    public void AMatchRecordedAsADemoPlaysBackToTheSameScore()
    {
        try { RecordAndPlayBack(); }
        finally
        {
            if (CGameTe.IsMatchRunning || CGameTe.MainGame.kq != MatchPhase.we) CGameSys.m_pCurrent.Stop(null);
            EngineHost.RunFrames(5);
        }
    }

    // Each new score with the game clock of the step that made it, and the players' last moves then
    // (-1 after the point: the demo gives them back as recorded, so the next point goes the same way).
    static void Note(List<string> points, CourtScene court)
    {
        string score = Score(court);
        if (score != "0/0 0-0" && (points.Count == 0 || !points[points.Count - 1].StartsWith(score + " at ")))
            points.Add(score + " at " + CGameTe.GameClock.ToFloat() + " moves " + court.Players[0].LastAction + "," + court.Players[1].LastAction);
    }

    static void RecordAndPlayBack()
    {
        CourtScene court = CGameTe.MainGame;
        Choose("Main", 200);                            // "Play a match": recorded as it is played
        Assert.Equal(DemoMode.bcj, CGameSys.m_DemoMode);
        string demo = CGameSys.m_DemoName;
        var points = new List<string>();
        for (int i = 0; i < 20000 && court.GameScores[0][0] + court.GameScores[0][1] == 0; i++)
        {
            if (i % 200 == 0) EngineHost.HoldKey(KeyCode.LeftShift);        // the human's strike button
            if (i % 200 == 190) EngineHost.ReleaseKey(KeyCode.LeftShift);
            EngineHost.RunFrames(1);
            Note(points, court);
        }
        EngineHost.ReleaseKey(KeyCode.LeftShift);
        EngineHost.RunFrames(30);
        string recorded = Score(court);
        Assert.NotEqual("0/0 0-0", recorded);
        CGameSys.m_pCurrent.Stop(null);                 // StopGame: the demo is closed, back to the menus
        EngineHost.RunFrames(5);
        Assert.Equal(DemoMode.bci, CGameSys.m_DemoMode);
        Assert.True(File.Exists(demo));

        Choose("Extras", 510);                          // "Watch the last match"
        Assert.Equal(DemoMode.Playback, CGameSys.m_DemoMode);
        var played = new List<string>();
        for (int i = 0; i < 20000 && CGameSys.m_DemoMode == DemoMode.Playback; i++)
        {
            EngineHost.RunFrames(1);
            Note(played, court);
        }
        Assert.Equal(DemoMode.Finished, CGameSys.m_DemoMode);
        Assert.Equal(recorded, Score(court));
        Assert.Equal(points, played);
        EngineHost.RunFrames(400);
        Assert.Contains("\"Match over\"", string.Join("\n", EngineHost.Screen()));
        CGameSys.m_pCurrent.Stop(null);                 // Continue
        EngineHost.RunFrames(5);
        Assert.Null(CGameSys.m_pDemoFile);
        Assert.Contains("\"Main menu\"", string.Join("\n", EngineHost.Screen()));
    }
}
}
