// The rules a match rests on: CourtScene's scoring (hk, as StartPoint calls it for a point won)
// through deuce, a tie-break and a set, and BallController's flight, bounce point and line call.
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class

public class MatchTests
{
    // The rules run beside the one started game of the process (its settings ini and texts).
    public MatchTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // A match of two sets to win, six games a set, tie-break at six all, team 0's slot 0 serving.
    static CourtScene NewMatch()
    {
        var scene = new CourtScene();
        scene.MatchMode = 1;
        scene.FlagCount = 6;
        scene.NbSet = 2;
        scene.ExtraGameCount = scene.NbSet * 2 - 2;
        scene.ServeTarget = 7;
        scene.LightLevel = 10;
        scene.lm = TieBreak.Normal;
        scene.ReceiverSlot = 0;
        scene.LeftSide = 1;
        scene.GiveUpTeam = -1;
        return scene;
    }

    static void Points(CourtScene scene, int team, int count)
    {
        for (int i = 0; i < count; i++) scene.hk(team, true);
    }

    [Fact]
    public void GameGoesThroughDeuceAndAdvantage()
    {
        var scene = NewMatch();
        for (int i = 0; i < 3; i++) { scene.hk(0, true); scene.hk(1, true); }
        Assert.Equal(3, scene.GameScores2[0]);
        Assert.Equal(3, scene.GameScores2[1]);
        Assert.Equal(1, scene.DeuceCount);
        scene.hk(0, true);                      // advantage team 0
        Assert.Equal(4, scene.GameScores2[0]);
        scene.hk(1, true);                      // back to deuce
        Assert.Equal(3, scene.GameScores2[0]);
        Assert.Equal(3, scene.GameScores2[1]);
        scene.hk(1, true);                      // advantage team 1
        scene.hk(1, true);                      // game team 1
        Assert.Equal(0, scene.GameScores2[0]);
        Assert.Equal(0, scene.GameScores2[1]);
        Assert.Equal(1, scene.GameScores[0][1]);
        Assert.Equal(0, scene.GameScores[0][0]);
        Assert.Equal(1, scene.ReceiverSlot);    // the serve went to the other team
        Assert.Equal(2, scene.LeftSide);
        Assert.Equal(MenuSystem.GetLocalized("Score01", true, false), Helpers.feb.GetString("StatTeam1Set0", "Score", null));
    }

    [Fact]
    public void SetIsWonBySixGamesWithTwoClear()
    {
        var scene = NewMatch();
        scene.GameScores[0][0] = 5;
        scene.GameScores[0][1] = 5;
        Points(scene, 0, 4);                    // 6-5: the set goes on
        Assert.Equal(0, scene.Ladder[0]);
        Assert.Equal(6, scene.GameScores[0][0]);
        Points(scene, 0, 4);                    // 7-5: set team 0
        Assert.Equal(1, scene.Ladder[0]);
        Assert.Equal(1, scene.BallBoyCount);    // the second set begins
        Assert.Equal(0, scene.GameScores[1][0] + scene.GameScores[1][1]);
        Assert.NotEqual(MatchPhase.wd, scene.kq);
    }

    [Fact]
    public void TieBreakAtSixAllDecidesTheSet()
    {
        var scene = NewMatch();
        scene.GameScores[0][0] = 5;
        scene.GameScores[0][1] = 6;
        Points(scene, 0, 4);                    // 6-6: tie-break to 7
        Assert.Equal(3, scene.ActiveServes);
        Assert.Equal(2, scene.MatchMode);
        int firstServer = scene.ReceiverSlot;
        scene.hk(0, true);                      // 1-0: the serve changes after the first point
        Assert.NotEqual(firstServer, scene.ReceiverSlot);
        for (int i = 0; i < 5; i++) { scene.hk(1, true); scene.hk(0, true); }
        scene.hk(1, true);                      // 6-6 in the tie-break: no one two clear
        Assert.Equal(6, scene.GameScores2[0]);
        Assert.Equal(6, scene.GameScores2[1]);
        Assert.Equal(0, scene.Ladder[0] + scene.Ladder[1]);
        Points(scene, 1, 2);                    // 6-8: tie-break and set to team 1
        Assert.Equal(1, scene.Ladder[1]);
        Assert.Equal(6, scene.PointScores[0][0]);
        Assert.Equal(8, scene.PointScores[0][1]);
        Assert.Equal(7, scene.GameScores[0][1]);
        Assert.Equal(0, scene.ActiveServes);
        Assert.Equal(1, scene.MatchMode);
        Assert.Equal(1, scene.BallBoyCount);
    }

    [Fact]
    public void BallFlightClearsTheNetAndBouncesInTheFarCourt()
    {
        var ball = NewMatch().Ball;
        var start = new FixedVector(0, -1100, 100);
        var velocity = new FixedVector(0, 2000, 400);
        var spin = new FixedVector(0, 0, 0);
        var landing = new FixedVector(0, 0, 0);
        ball.SimulateTrajectory(0, ref landing, ref start, ref velocity, ref spin, false, true);
        Assert.True(landing.y > 0 && landing.y < CourtScene.WideCourtDepth);
        Assert.True(landing.x == 0);
        Assert.True(landing.z > 0);             // clearance over the net where it crossed
    }

    [Fact]
    public void LineCallInOnTheLineAndOut()
    {
        var scene = NewMatch();
        var ball = scene.Ball;
        ball.Side.Set(1);
        scene.Players[0].Direction.Set(1);
        scene.no = PlayState.Rally;
        var inside = new FixedVector(100, 500, 0);
        var onLine = new FixedVector(413, 1190, 0);  // the ball's radius still touches the lines
        var wide = new FixedVector(420, 500, 0);
        var longBall = new FixedVector(0, 1195, 0);
        var ownSide = new FixedVector(0, -500, 0);
        Assert.False(ball.CheckBoundaries(ref inside));
        Assert.False(ball.CheckBoundaries(ref onLine));
        Assert.True(ball.CheckBoundaries(ref wide));
        Assert.True(ball.CheckBoundaries(ref longBall));
        Assert.True(ball.CheckBoundaries(ref ownSide));
        scene.Flags2[0] = true;                      // doubles: the alleys are in
        Assert.False(ball.CheckBoundaries(ref wide));
    }
    [Fact]
    public void MatchFileSavesAndResumesTheScore()
    {
        CourtScene court = CGameTe.MainGame;
        court.GameScores[0][0] = 4; court.GameScores[0][1] = 3;
        court.GameScores2[0] = 2; court.GameScores2[1] = 3;
        court.ReceiverSlot = 1; court.NbSet = 1; court.DeuceCount = 2;
        Draw2 tour = CGame.WorldTour ?? new Draw2();   // the started game's tour, else a blank one
        string path = Path.Combine(Path.GetTempPath(), "MatchTests-Round.match");
        DataFile file = DataFile.OpenForWrite(path);
        Assert.True(tour.SaveMatch(file));
        file.Close();
        court.GameScores[0][0] = court.GameScores[0][1] = court.GameScores2[0] = court.GameScores2[1] = court.ReceiverSlot = court.DeuceCount = 0;
        file = DataFile.OpenFile(path, FileAccess.Read, false);
        Assert.True(tour.ReadMatchData(file, path, false));
        file.Close();
        Assert.Equal(new[] { 4, 3 }, court.GameScores[0]);
        Assert.Equal(new[] { 2, 3 }, court.GameScores2);
        Assert.Equal(1, court.ReceiverSlot);
        Assert.Equal(2, court.DeuceCount);
    }

}

public class MatchPlayTests
{
    // PLAN 10 from the start: "Play a match" on the main menu, the human's button pressed over the
    // frames; both players strike, points and games are scored and shown, the last point of the
    // set ends the match and the MatchEnd menu shows the score; Continue leads back to the main menu.
    [Fact]
    public void APlainMatchIsPlayedFromTheMenuToItsEnd()
    {
        Assert.NotNull(SystemTests.StartedGame());
        MenuSystem.OpenMenu(MenuSystem.FindMenu("Main"));
        EngineHost.RunFrames(5);
        EngineHost.MouseMove(640, 200);                 // "Play a match", the first item
        EngineHost.RunFrames(10);
        EngineHost.PressKey(KeyCode.Return);
        EngineHost.RunFrames(20);
        CourtScene court = CGameTe.MainGame;
        Assert.True(CGameTe.IsMatchRunning);
        int[] strikes = new int[2];
        for (int i = 0; i < 400 && (court.GameScores[0][0] + court.GameScores[0][1] == 0 || strikes[0] == 0 || strikes[1] == 0); i++)
        {
            EngineHost.PressKey(KeyCode.LeftAlt);         // the strike button of Keys1
            EngineHost.RunFrames(50);
            for (int p = 0; p < 2; p++) strikes[p] = System.Linq.Enumerable.Sum(court.Players[p].Profile.StatTable, row => row[0]);
        }
        Assert.True(strikes[0] > 0 && strikes[1] > 0);  // the human's and the computer's strokes
        Assert.True(court.GameScores[0][0] + court.GameScores[0][1] > 0);
        Assert.Contains(string.Format("\"{0}/{1}\"", court.GameScores[0][0], court.GameScores[0][1]), string.Join("\n", EngineHost.Screen()));
        while (court.kq != MatchPhase.wd) court.hk(0, true);   // the rest of the set to side 0, as StartPoint scores it
        EngineHost.RunFrames(400);
        string end = string.Join("\n", EngineHost.Screen());
        Assert.Contains("\"Match over\"", end);
        Assert.Contains(string.Format("\"{0}/{1}\"", court.GameScores[0][0], court.GameScores[0][1]), end);
        CGameSys.m_pCurrent.Stop(null);                 // Continue: StopGame
        EngineHost.RunFrames(5);
        Assert.False(CGameTe.IsMatchRunning);
        Assert.Contains("\"Main menu\"", string.Join("\n", EngineHost.Screen()));
    }

    // PLAN 11: a pause keeps the game's random sequence where it was (SetPause saves the state and
    // the resume restores it), so draws made while paused do not change the match.
    [Fact]
    public void APauseKeepsTheMatchRandomSequence()
    {
        CGameSys sys = SystemTests.StartedGame();
        sys.SetPause(false, 1);
        sys.SetPause(true, 1);
        uint next = CGameSys.m_Random.NextUInt();
        CGameSys.m_Random.NextUInt();                   // a draw while paused
        sys.SetPause(false, 1);
        Assert.False(CGameSys.m_Pause);
        Assert.Equal(next, CGameSys.m_Random.NextUInt());
    }
}
}
