// A plain match's career half: a human's draw match in the career is played on the court (the match
// dialog's "Play the match": Draw2.PrepareMatch, StartGame WorldTour, CourtScene.InitMatch) and its
// score goes back into the draw (Draw2.FinishMatch), through the menus of the one started game.
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

public class CareerMatchTests : System.IDisposable
{
    static CareerMatchTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // The career's autosave, which the match start writes, is put back after the test.
    readonly string autosave = CGameSys.BuildProfilePath("WT_Current.Sav", null);
    readonly byte[] gameSave;

    public CareerMatchTests()
    {
        gameSave = File.Exists(autosave) ? File.ReadAllBytes(autosave) : null;
    }

    public void Dispose()
    {
        if (gameSave != null) File.WriteAllBytes(autosave, gameSave);
        else File.Delete(autosave);
    }

    static string Current() { return MenuSystem.CurrentMenu != null ? MenuSystem.CurrentMenu.Name : null; }

    [Fact]
    public void AHumanPlaysHisCareerMatchAndItsResultLandsInTheDraw()
    {
        Helpers.Settings.SetValue("WorldTour", "GamesPerSet", 1.0);  // a short match
        try { PlayTheCareerMatch(); }
        finally { Helpers.Settings.SetValue("WorldTour", "GamesPerSet", 6.0); }
    }

    // A won career match: the statistics opened from its MatchEnd are shown, and the next round's
    // match dialog is offered once Continue has left the end screens.
    [Fact]
    public void AWonCareerMatchShowsItsStatisticsBeforeTheNextRound()
    {
        Helpers.Settings.SetValue("WorldTour", "GamesPerSet", 1.0);
        try
        {
            StartHisFirstMatch(out _, out _, out _);
            CourtScene court = CGameTe.MainGame;
            Draw2.Match2 first = CGame.WorldTour.humanMatch;
            for (int i = 0; i < 40 && court.kq != MatchPhase.wd; i++) court.hk(0, true); // his points win it
            Frames(400);
            Assert.Contains("\"Match over\"", Shot());
            Click(640, 420); // Match statistics
            Frames(100);
            Assert.Equal("MatchStat", Current());
            Assert.Contains("\"Match statistics\"", Shot());
            Click(640, 560); // Back
            Click(640, 480); // Continue
            for (int f = 0; f < 400 && Current() != "WT_WorldTourStart"; f++) Frames(1);
            Assert.Equal("WT_WorldTourStart", Current());
            Assert.NotSame(first, CGame.WorldTour.humanMatch); // his next round
            for (int f = 0; f < 400 && CGame.SaveCheckDone; f++)
            {
                Frames(1);
                if (Current() == "WT_WorldTourStart") Click(640, 375); // his later matches to the computer
            }
            Assert.False(CGame.SaveCheckDone);
        }
        finally { Helpers.Settings.SetValue("WorldTour", "GamesPerSet", 6.0); }
    }

    // A new career in a tour of its own, entered in the first event of next week (its bank and
    // week), up to the human's first match started on the court ("Play the match").
    static void StartHisFirstMatch(out int human, out int bank, out int week)
    {
        Draw2 tour = NewCareerFromTheMenus();
        foreach (var category in tour.Categories)
        {
            category.TieInLastSet[0] = TieBreak.Normal; // a tie-break at one game all
            category.CustomHud = "HudAbove";            // the events' own HUD, shown over the menus' screen
        }
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        human = coach.TourNum;
        Click(640, 555); // Enter an event
        bank = Helpers.Settings.GetInt("WT_Event0", "BnkNum", -1, false);
        Click(640, 230); // the first one of next week
        Assert.Equal("Career", Current());
        Assert.True(bank >= 0);
        week = tour.Banks[bank].Week;
        // Next week until his first match's dialog opens; "Play the match" starts it on the court.
        for (int i = 0; i < 20 && !CGameTe.IsMatchRunning; i++)
        {
            Click(640, 420);
            for (int f = 0; f < 200 && CGame.SaveCheckDone && !CGameTe.IsMatchRunning; f++)
            {
                Frames(1);
                if (Current() == "WT_WorldTourStart")
                {
                    Click(640, 315);
                }
                else if (Current() == "WT_TravelPlan")
                {
                    Click(640, 470); // the travel plan before his event: Continue
                }
            }
        }
        Assert.True(CGameTe.IsMatchRunning);
        Assert.Equal(Draw2.ScreenState.Tour, tour.TourScreen);
    }

    static void PlayTheCareerMatch()
    {
        int human, bank, week;
        StartHisFirstMatch(out human, out bank, out week);
        Draw2 tour = CGame.WorldTour;
        Draw2.Match2 match = tour.humanMatch;
        Assert.NotNull(match);
        CourtScene court = CGameTe.MainGame;
        Assert.Equal(1, court.NbSet); // trial: one set
        Assert.Equal("HudAbove", court.CustomHudScreen.Name);
        Assert.NotSame(court.CustomHudScreen, MenuSystem.CurrentMenu);
        Assert.Equal(human, court.Players[0].Style.TourNum); // the career's players on court
        Assert.Equal(PlayerRole.Human, court.Players[0].Profile.Soul);
        int opponent = match.Player[match.Player[0] == human ? 1 : 0];
        Assert.Equal(opponent, court.Players[1].Style.TourNum);
        Assert.Equal(PlayerRole.Computer, court.Players[1].Profile.Soul);
        Assert.Equal(1, court.FlagCount); // the settings' shorter set
        Assert.True(MatchPlayTests.PlayToTheEnd(court) >= 2); // played with the keys to the end, with rallies
        Frames(400);
        Assert.Contains("\"Match over\"", Shot());
        int won = court.Ladder[0] > court.Ladder[1] ? 0 : 1; // the court side that won
        int[] games = (int[])court.GameScores[0].Clone();
        Assert.True(games[won] > games[won ^ 1]);
        CGameSys.m_pCurrent.Stop(null); // Continue
        // The week goes on: any later match of his is left to the computer.
        for (int f = 0; f < 400 && CGame.SaveCheckDone; f++)
        {
            Frames(1);
            if (Current() == "WT_WorldTourStart") Click(640, 375);
        }
        Assert.False(CGame.SaveCheckDone);
        Assert.Equal(Draw2.ScreenState.Menu, tour.TourScreen);
        // The court's result went into the draw (FinishMatch): the week's results hold his event and
        // the winner's match over the loser.
        Assert.Null(tour.humanMatch);
        Assert.True(won == 0 ? tour.HeadToHead[human, opponent] > 0 : tour.HeadToHead[opponent, human] > 0);
        Assert.Equal(bank, (int)tour.Players[human].Results[0][week - 1].Seed);
        Assert.True(MenuSystem.OpenMenuByName("Main"));
        Frames();
    }
}
}
