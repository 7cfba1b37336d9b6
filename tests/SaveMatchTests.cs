// Pause, quit and save: the in-game menu (Escape opens "InGame") pauses the match; "Quit the
// match" (GiveUp) ends it in the MatchEnd menu, "Save and quit" (StopGame SaveMatch) stores it to
// TrainingClub.match and goes back to the main menu, whose "Resume the saved match" (SetInTcMatch,
// /Intern/TcMatch -2, StartGame TrainingClub) starts it again at the saved score
// (games, points, server and deuces).
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

public class SaveMatchTests
{
    static SaveMatchTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // From the main menu, "Play a match" and the in-game menu over it.
    static void StartAndOpenTheInGameMenu()
    {
        Assert.True(MenuSystem.OpenMenuByName("Main"));
        Frames();
        Click(640, 200);
        Assert.True(CGameTe.IsMatchRunning);
        Frames(100);
        EngineHost.PressKey(KeyCode.Escape);           // Keys0 Menu
        Frames();
        Assert.Contains("\"Pause\"", Shot());
    }

    // The in-game menu stops the match: the clock and the score stay where they were while it is
    // open; Resume goes on from there.
    [Fact]
    public void TheInGameMenuPausesTheMatchAndItsQuitEndsIt()
    {
        StartAndOpenTheInGameMenu();
        CourtScene court = CGameTe.MainGame;
        Scalar clock = CGameTe.GameClock;
        string score = court.GameScores2[0] + "-" + court.GameScores2[1] + " " + Helpers.Settings.GetString("Intern", "Clock", null);
        Frames(3000);
        Assert.Equal(clock, CGameTe.GameClock);
        Assert.Equal(score, court.GameScores2[0] + "-" + court.GameScores2[1] + " " + Helpers.Settings.GetString("Intern", "Clock", null));
        Click(640, 300);                                // Resume
        Frames(100);
        Assert.True(CGameTe.GameClock > clock);
        EngineHost.PressKey(KeyCode.Escape);
        Frames();
        Click(640, 500);                                // Quit the match: GiveUp
        Frames(400);
        Assert.Contains("\"Match over\"", Shot());
        Click(640, 500);                                // Continue: StopGame
        Assert.False(CGameTe.IsMatchRunning);
        Assert.Contains("\"Main menu\"", Shot());
    }

    [Fact]
    public void ASavedMatchIsResumedAtItsScore()
    {
        string file = CGameSys.BuildProfilePath("TrainingClub.match", null);
        CourtScene court = CGameTe.MainGame;
        Draw2.ScreenState tourScreen = CGame.WorldTour.TourScreen;
        CGame.WorldTour.TourScreen = Draw2.ScreenState.None;   // no career under way: a plain match saves to TrainingClub
        try
        {
            StartAndOpenTheInGameMenu();
            EngineHost.PressKey(KeyCode.Escape);           // back to the match
            Frames();
            for (int i = 0; i < 5; i++) court.hk(1, true);  // a game and 15-0 to side 1, as StartPoint scores them
            court.DeuceCount = 2;
            int[] games = (int[])court.GameScores[0].Clone(), points = (int[])court.GameScores2.Clone();
            int server = court.ReceiverSlot;
            EngineHost.PressKey(KeyCode.Escape);
            Frames();
            Click(640, 440);                                // Save and quit: StopGame SaveMatch
            Assert.False(CGameTe.IsMatchRunning);
            Assert.True(File.Exists(file));
            Assert.Contains("\"Main menu\"", Shot());
            Click(640, 620);                                // Resume the saved match
            Assert.True(CGameTe.IsMatchRunning);
            Assert.Equal(games, court.GameScores[0]);
            Assert.Equal(points, court.GameScores2);
            Assert.Equal(server, court.ReceiverSlot);
            Assert.Equal(2, court.DeuceCount);
            Assert.Contains(string.Format("\"{0}/{1}\"", games[0], games[1]), Shot());
            EngineHost.PressKey(KeyCode.Escape);
            Frames();
            Click(640, 440);                                // saved and left again: the main menu
            Assert.False(CGameTe.IsMatchRunning);
            Assert.Contains("\"Main menu\"", Shot());
        }
        finally
        {
            CGame.WorldTour.TourScreen = tourScreen;
            File.Delete(file);                          // no saved match left for the other tests
        }
    }
}
}
