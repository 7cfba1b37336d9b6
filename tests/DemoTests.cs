// PLAN 13: a plain match is recorded to Profiles/Demos/LastGame.dmo (CGameTe.StartDemoRecording, a
// frame a step: CourtScene.RecordFrame) and played back from the Extras menu ("StartGame LastGame":
// OpenDemoFile, ReadFrame, ApplyDemoFrame); the same points and score come out.
namespace Game.Tests {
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

    // A plain match is recorded while the human's strike button is pressed, then played back from
    // the Extras menu: the same points give the same score. The game is left at the main menu
    // whatever the outcome.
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

    static void RecordAndPlayBack()
    {
        CourtScene court = CGameTe.MainGame;
        Choose("Main", 200);                            // "Play a match": recorded as it is played
        Assert.Equal(DemoMode.bcj, CGameSys.m_DemoMode);
        string demo = CGameSys.m_DemoName;
        for (int i = 0; i < 400 && court.GameScores[0][0] + court.GameScores[0][1] == 0; i++)
        {
            EngineHost.PressKey(KeyCode.LeftShift);       // the human's strike button
            EngineHost.RunFrames(50);
        }
        EngineHost.RunFrames(30);
        string recorded = Score(court);
        Assert.NotEqual("0/0 0-0", recorded);
        CGameSys.m_pCurrent.Stop(null);                 // StopGame: the demo is closed, back to the menus
        EngineHost.RunFrames(5);
        Assert.Equal(DemoMode.bci, CGameSys.m_DemoMode);
        Assert.True(File.Exists(demo));

        Choose("Extras", 510);                          // "Watch the last match"
        Assert.Equal(DemoMode.Playback, CGameSys.m_DemoMode);
        for (int i = 0; i < 400 && CGameSys.m_DemoMode == DemoMode.Playback; i++)
            EngineHost.RunFrames(50);
        Assert.Equal(DemoMode.Finished, CGameSys.m_DemoMode);
        Assert.Equal(recorded, Score(court));
        EngineHost.RunFrames(400);
        Assert.Contains("\"Match over\"", string.Join("\n", EngineHost.Screen()));
        CGameSys.m_pCurrent.Stop(null);                 // Continue
        EngineHost.RunFrames(5);
        Assert.Null(CGameSys.m_pDemoFile);
        Assert.Contains("\"Main menu\"", string.Join("\n", EngineHost.Screen()));
    }
}
}
