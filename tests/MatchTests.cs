// The rules a match rests on: CourtScene's scoring (hk, as StartPoint calls it for a point won)
// through deuce, a tie-break and a set, and BallController's flight, bounce point and line call.
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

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
        Assert.Equal(MenuSystem.GetLocalized("Score01", true, false), Helpers.Settings.GetString("StatTeam1Set0", "Score", null));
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

    // A human receiver's depth for the next serve (SetTargetPosition, at the serve) blends where he
    // stood towards the return depth (840): it stays between the two, never inside the service box.
    [Fact]
    public void AHumanReceiversDepthBlendsTowardsTheReturnDepth()
    {
        var scene = NewMatch();
        AiController receiver = scene.Players[scene.ActiveIndex];
        receiver.Profile.Soul = PlayerRole.Human;
        receiver.PosY = (Scalar)1439;
        scene.SetTargetPosition(false);
        Assert.InRange(receiver.Speeds[scene.ReplayFrame], 841, 1438);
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

    // A struck ball lands where the shot aims: the solve allows for the spin's sideways curve.
    [Fact]
    public void ASpunShotLandsOnItsTarget()
    {
        var scene = NewMatch();
        CourtScene game = AiController.Game;
        AiController.Game = scene;
        Scalar x = 200, y = 900, power = 30, spin = 1;     // spin 1: the lift axis, a curving ball
        FixedVector velocity;
        try { scene.Players[0].SolveContact(new FixedVector(0, -1100, 100), out velocity, ref x, ref y, 100, ref power, ref spin, SurfaceKind.Hard, 1, ContactKind.Normal, false, true); }
        finally { AiController.Game = game; }
        Assert.True(MathUtil.Abs(x - 200) < 20 && MathUtil.Abs(y - 900) < 20);
    }

    // A spin-only launch (ComputeLaunchState) turns its spin axis towards the high shot's as the ball
    // rises to the upper of the two stored heights: just below it, the axis is the one at it.
    [Fact]
    public void ASpinOnlyLaunchsAxisReachesTheHighShotsSmoothly()
    {
        var ball = NewMatch().Ball;
        if (BallController.CourtStore.Height == null) ball.BuildCourtHeights();
        Scalar top = BallController.CourtStore.Height[BallController.CourtStore.HeightIndex];
        float SideSpin(Scalar z)
        {
            var position = new FixedVector(0, -1100, z);
            var velocity = new FixedVector(0, 2000, 0);
            var spin = new FixedVector(0, 0, 0);
            ball.ComputeLaunchState(0, -10, true, ShotType.tm, ref position, ref velocity, ref spin);
            return spin.z.ToFloat();
        }
        Assert.True(SideSpin(top - new Scalar("0.1")) * SideSpin(top) > 0);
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
}

public class MatchPlayTests
{
    // Plays the running match with the keys as a player does: the human's strike button (LeftShift,
    // Keys1) every few frames and the arrows towards the strike point of the coming ball (the human's
    // ArcTarget) until it is within his reach, to the match's end. Returns the longest rally (the
    // ball's touches after the serve).
    internal static int PlayToTheEnd(CourtScene court)
    {
        int longest = 0;
        for (int f = 0; f < 60000 && court.kq != MatchPhase.wd && court.kq != MatchPhase.we; f++)
        {
            AiController human = court.Players[0];
            Scalar dx = human.ArcTarget.x - human.PosX;
            // One key a frame: each press is down over one frame and up over the next.
            if (f % 3 == 0) EngineHost.PressKey(KeyCode.LeftShift);
            else if (court.Ball.Side * human.Direction > 0 && human.AimTimer != AiController.NoTarget && MathUtil.Abs(dx) > 60)
                EngineHost.PressKey(dx * human.Direction > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow);
            EngineHost.RunFrames(1);
            longest = System.Math.Max(longest, court.Ball.TouchCount);
        }
        return longest;
    }

    // From the start: "Play a match" on the main menu with two games a set, played with the
    // keys against the computer to its end: rallies of several strokes, the MatchEnd menu with the
    // score, the statistics counted where the points are decided and shown by the statistics menus;
    // Continue leads back to the main menu.
    [Fact]
    public void APlainMatchIsPlayedFromTheMenuToItsEnd()
    {
        Assert.NotNull(SystemTests.StartedGame());
        Helpers.Settings.SetValue("TrainingClub", "GamesPerSet", 2.0);
        try
        {
            MenuSystem.OpenMenu(MenuSystem.FindMenu("Main"));
            EngineHost.RunFrames(5);
            EngineHost.MouseMove(640, 200);                 // "Play a match", the first item
            EngineHost.RunFrames(10);
            EngineHost.PressKey(KeyCode.Return);
            EngineHost.RunFrames(20);
        }
        finally { Helpers.Settings.SetValue("TrainingClub", "GamesPerSet", 6.0); }
        CourtScene court = CGameTe.MainGame;
        Assert.True(CGameTe.IsMatchRunning);
        Assert.Equal(2, court.FlagCount);
        Assert.True(PlayToTheEnd(court) >= 3);             // serve, return and on
        AiController[] players = { court.Players[0], court.Players[1] };
        foreach (AiController p in players)
            Assert.True(System.Linq.Enumerable.Sum(p.Profile.StatTable, row => row[0]) > 0);   // each side's strokes
        BoneChain.BoneNode body = players[0].Nodes[1];   // his build scales his bones, the body by its girth
        Assert.Equal(body.UniformScale, body.Bone.localScale.y, 3);
        Assert.NotSame(court.CourtSlotTable[0][0], court.CourtSlotTable[1][0]);   // the AI's history: one sample a game
        EngineHost.RunFrames(400);
        Assert.Contains("\"Match over\"", Shot());
        int[] games = court.GameScores[0];
        Assert.Contains(string.Format("\"{0}/{1}", games[0], games[1]), Shot());
        Assert.True(System.Math.Max(games[0], games[1]) >= 2);
        // Every point went to one side (FinishMatch's Counters[19]); a side won the games it took.
        int[] won = { court.CourtSlotGrid[5][0].Counters[19].cly(), court.CourtSlotGrid[5][1].Counters[19].cly() };
        Assert.True(won[0] >= 4 * games[0] && won[1] >= 4 * games[1]);
        int aces = players[0].Profile.Ace[0] + players[1].Profile.Ace[0];
        int winners = System.Linq.Enumerable.Sum(players, p => System.Linq.Enumerable.Sum(p.Profile.StatTable, row => row[4]));
        Assert.True(winners >= aces && winners > 0);
        MenuSystem.OpenMenuByName("MatchStat");
        EngineHost.RunFrames(20);
        string stat = Shot();
        Assert.Contains("\"Points won\"", stat);
        Assert.Contains(string.Format("\"{0}\"", won[0]), stat);
        MenuSystem.OpenMenuByName("PlayerStat");
        EngineHost.RunFrames(20);
        stat = Shot();
        Assert.Contains("\"Aces\"", stat);
        Assert.Contains(string.Format("\"{0}\"", players[1].Profile.Ace[0]), stat);
        Assert.DoesNotMatch("\"[0-9]+[.][0-9]+\"", stat);   // the boost bonus as a whole number
        CGameSys.m_pCurrent.Stop(null);                 // Continue: StopGame
        EngineHost.RunFrames(5);
        Assert.False(CGameTe.IsMatchRunning);
        Assert.Contains("\"Main menu\"", Shot());
    }

    // One key, one action: the settings' keys (Keys1 the code's own list, Keys2, and the hotkeys of Keys0
    // without a modifier) are each another key; in a match Escape opens the in-game menu while the strike
    // button (Keys1 Button1, a modifier key) is held.
    [Fact]
    public void EachDefaultKeyIsOneActionAndAHeldStrikeButtonLetsEscapeThrough()
    {
        Assert.NotNull(SystemTests.StartedGame());
        var keys = new System.Collections.Generic.List<string>();
        for (int k = 0; k < CGameTe.DefaultKeyboardMappings.Length; k += 2)
        {
            Assert.Equal(CGameTe.DefaultKeyboardMappings[k + 1], Helpers.Settings.GetString("Keys1", CGameTe.DefaultKeyboardMappings[k], null));
            keys.Add(CGameTe.DefaultKeyboardMappings[k + 1]);
            keys.Add(Helpers.Settings.GetString("Keys2", CGameTe.DefaultKeyboardMappings[k], null));
        }
        for (int i = 0; i < InputBuffer.gog.Length; i++)
        {
            string key = Helpers.Settings.GetString("Keys0", InputBuffer.gog[i], InputBuffer.goh[i * 2]);
            if (key != "None" && key.IndexOf(' ') < 0) keys.Add(key);
        }
        Assert.Equal(System.Linq.Enumerable.Distinct(keys), keys);
        MenuSystem.OpenMenu(MenuSystem.FindMenu("Main"));
        EngineHost.MouseMove(0, 0);
        EngineHost.RunFrames(5);
        EngineHost.Click(640, 200);                     // Play a match
        EngineHost.RunFrames(300);
        KeyCode strike = CGameSys.m_pInput[0].bis[4].gku;   // Keys1 Button1, as the match reads it
        Assert.Equal(KeyCode.LeftShift, strike);
        EngineHost.HoldKey(strike);
        EngineHost.RunFrames(5);
        EngineHost.PressKey(KeyCode.Escape);            // Keys0 Menu
        EngineHost.RunFrames(5);
        EngineHost.ReleaseKey(strike);
        Assert.Contains("\"Pause\"", Shot());
        CGameSys.m_pCurrent.Stop(null);
        EngineHost.RunFrames(5);
        Assert.Contains("\"Main menu\"", Shot());
    }

    // A plain match's end writes its players to TrainingClub_p1/_p2 (WritePlayerStats; only the
    // local side, remapped to p1, in an online match): the human is saved as himself, so the next
    // plain match's human keeps his name.
    [Fact]
    public void APlainMatchSavesItsHumanAsHimself()
    {
        Assert.NotNull(SystemTests.StartedGame());
        MenuSystem.OpenMenu(MenuSystem.FindMenu("Main"));
        EngineHost.MouseMove(0, 0);
        EngineHost.RunFrames(5);
        EngineHost.Click(640, 200);                     // Play a match
        EngineHost.RunFrames(100);
        CourtScene court = CGameTe.MainGame;
        string human = court.Players[0].Style.Name, computer = court.Players[1].Style.Name;
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.RunFrames(5);
        EngineHost.Click(640, 480);                     // Quit the match: it ends (EndMatch)
        EngineHost.RunFrames(400);
        Assert.Contains("\"Match over\"", Shot());
        Assert.NotEqual(computer, Helpers.Settings.GetString("TrainingClub_p1", "Name", null));
        Assert.Equal(human, Helpers.Settings.GetString("TrainingClub_p1", "Name", null));
        CGameSys.m_pCurrent.Stop(null);                 // Continue
        EngineHost.RunFrames(5);
        EngineHost.Click(640, 200);                     // the next plain match
        EngineHost.RunFrames(100);
        Assert.Equal(human, court.Players[0].Style.Name);
        CGameSys.m_pCurrent.Stop(null);
        EngineHost.RunFrames(5);
        Assert.Contains("\"Main menu\"", Shot());
    }
}
}
