// The career rules: a career saved and loaded back, a week played (draws filled, results and
// rankings updated), the weekly wages, on the shipped tour data (data/Ini).
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class

public class CareerTests : System.IDisposable
{
    // The career runs inside the one started game of the test process (SystemTests' start): its
    // settings, profile folder and data (data/Ini) are the game's own.
    static CareerTests()
    {
        object started = typeof(SystemTests).GetField("Started", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.NotNull(((System.Lazy<CGameSys>)started).Value);
    }

    static readonly object Gate = new object();

    // Each test works on its own career; the game's own one is put back after it.
    readonly Draw2 gameTour = CGame.WorldTour;

    public void Dispose()
    {
        CGame.WorldTour = gameTour;
    }

    // A new career on the men's data, its first player coached by the human.
    static Draw2 NewCareer()
    {
        Draw2 tour = new Draw2();
        CGame.WorldTour = tour;
        tour.SetDataForNewGame(Draw2.MenuScreen.CharSheet);
        tour.StartNewTour(Draw2.MenuScreen.CharSheet);
        return tour;
    }

    [Fact]
    public void CareerSaveLoadRoundTrip()
    {
        lock (Gate)
        {
            Draw2 tour = NewCareer();
            Assert.True(tour.CareerBegun);
            Assert.Equal(1, tour.Coaches[0].ActiveTourCount);
            CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
            coach.Cash = 12345;
            tour.Calendar.Week = 9;
            int human = coach.TourNum;
            Assert.True(tour.Entrants[human].Human);
            Assert.True(tour.Save("TourTest.sav", Draw2.SaveSlot.Current));

            Draw2 back = new Draw2();
            CGame.WorldTour = back;
            back.StartYear();
            Assert.True(back.Load("TourTest.sav", false));
            Assert.Equal(9, back.Calendar.Week);
            Assert.Equal(1, back.Coaches[0].ActiveTourCount);
            Assert.Equal(12345, back.Coaches[0].Tournaments[0].Cash);
            Assert.Equal(human, back.Coaches[0].Tournaments[0].TourNum);
            Assert.True(back.Entrants[human].Human);
            Assert.Equal(tour.Players[human].Name, back.Players[human].Name);
            Assert.False(back.Load("Missing.sav", true));
        }
    }

    [Fact]
    public void WeeksFillDrawsAndMoveRankings()
    {
        lock (Gate)
        {
            Draw2 tour = NewCareer();
            int startWeek = tour.Calendar.Week;
            // Five weeks of the calendar: each week's days are played by the worker step (bbh)
            // until it hands back to the menus.
            for (int week = 0; week < 5; week++)
            {
                int calls = 0;
                while (tour.bbh() && calls++ < Draw2.DaysPerWeek)
                {
                }
                Assert.True(calls < Draw2.DaysPerWeek);
            }
            Assert.Equal((startWeek + 5) % Draw2.WeekCount, tour.Calendar.Week);
            // The data's first events (weeks 1..4) were drawn and played: players hold results
            // with ranking points, and the rankings are ordered by points.
            int results = 0;
            for (int i = 0; i < tour.EntrantCount2; i++)
            {
                for (int w = 1; w < Draw2.WeekCount; w++) // week 0 holds the starting points
                {
                    if (tour.Players[i].Results[0][w].Seed >= 0)
                    {
                        results++;
                    }
                }
            }
            Assert.True(results > 0);
            // Prize money went into the players' totals, and the points moved the rankings away
            // from the data's order (by starting points).
            Assert.Contains(tour.Players, p => p.PriCare[4] > 0);
            Assert.Contains(tour.Entrants, e => e.Compet[0].Rank[0][0].Pos != e.TourNum);
            int first = tour.Orderings[0][0].Ranks[0][0][0];
            int second = tour.Orderings[0][1].Ranks[0][0][0];
            Assert.True(tour.Entrants[first].Compet[0].Rank[0][0].TotalPoint >= tour.Entrants[second].Compet[0].Rank[0][0].TotalPoint);
        }
    }

    [Fact]
    public void WagesArePaidFromThePlayersCash()
    {
        lock (Gate)
        {
            Draw2 tour = NewCareer();
            CoachRoster roster = tour.Coaches[0];
            CoachRoster.CoachTournament coach = roster.Tournaments[0];
            coach.Cash = 10000;
            roster.Members[0].Num = 0;
            roster.Members[0].PayFor = 1;
            roster.Members[0].TravelWith = 1;
            int wage = tour.Competitors[0].WeeklyWage;
            Assert.True(wage > 0);
            roster.SettleAllWages();
            Assert.Equal(10000 - wage, coach.Cash);
            // A player with no cash left stops paying: the last week is shared and the member goes.
            coach.Cash = 0;
            roster.SettleAllWages();
            Assert.Equal(-1, (int)roster.Members[0].Num);
        }
    }
}
}
