// The career screens reached from the Career menu (data/Menu/CareerRankings.menu, CareerDraw.menu,
// CareerH2H.menu) in a career a few weeks in, and the rules they rest on: the ranking filter and
// sort, the head-to-head count, the rankings CSV.
namespace Game.Tests {
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static CareerTests; // the menu helpers

public class CareerScreensTests
{
    static CareerScreensTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    static void Slide(float x, float y, KeyCode key) { EngineHost.MouseMove(x, y); Frames(5); EngineHost.PressKey(key); Frames(); }
    static int Value(string section, string key) { return Helpers.Settings.GetInt(section, key, -99, false); }
    static string Text(string section, string key) { return Helpers.Settings.GetString(section, key, string.Empty); }

    // Next week; the worker thread parked again and the week published to the menus.
    static void NextWeek()
    {
        Click(640, 420);
        Draw2 tour = CGame.WorldTour;
        for (int f = 0; f < 2000 && (CGame.SaveCheckDone || tour.IsMenuBusy || Value("WT_Intern", "Week") != tour.Calendar.Week + 1); f++)
        {
            Frames(1);
        }
        Frames();
    }

    // A career begun from the menus, three weeks played.
    static Draw2 CareerWeeksIn()
    {
        Draw2 tour = NewCareerFromTheMenus();
        for (int i = 0; i < 3; i++)
        {
            NextWeek();
        }
        return tour;
    }

    static int RankedAt(Draw2 tour, int position) { return tour.Orderings[0][position].Ranks[0][0][0]; }

    [Fact]
    public void TheRankingsArePagedFilteredByCountryAndExported()
    {
        Draw2 tour = CareerWeeksIn();
        Click(1100, 370); // Rankings
        Assert.Equal("CareerRankings", MenuSystem.CurrentMenu.Name);
        string screen = Shot();
        Assert.Contains("\"" + tour.Players[RankedAt(tour, 0)].Name + "\"", screen);
        Assert.Contains("\"" + tour.Entrants[RankedAt(tour, 0)].Compet[0].Rank[0][0].TotalPoint + "\"", screen);
        Assert.Contains("\"" + tour.EntrantCount2 + "\"", screen); // players in the filter: all
        Slide(540, 450, KeyCode.RightArrow); // the next page
        Assert.Equal(5, Value("WT_Rankings", "Pos"));
        Assert.Contains("\"" + tour.Players[RankedAt(tour, 5)].Name + "\"", Shot());
        for (int i = 0; i < 20; i++)
        {
            Slide(540, 450, KeyCode.RightArrow); // past the end: the last page
        }
        Assert.Equal((tour.EntrantCount2 - 1) / 5 * 5, Value("WT_Rankings", "Pos"));
        Slide(540, 450, KeyCode.LeftArrow);
        Click(540, 120); // by country: the first country by name
        int country = Value("WT_Rankings", "Country");
        Assert.Equal(tour.Countries.Take(tour.EntryCount).Min(c => c.Notes), tour.Countries[country].Notes);
        Slide(800, 120, KeyCode.RightArrow); // the next country by name
        country = Value("WT_Rankings", "Country");
        int[] ofCountry = Enumerable.Range(0, tour.EntrantCount2).Select(i => RankedAt(tour, i)).Where(id => tour.Players[id].Country == country).ToArray();
        Assert.Equal(0, Value("WT_Rankings", "Pos")); // the page follows the filter
        Assert.Equal(ofCountry.Length, Value("WT_Rankings", "Count"));
        Assert.Equal(ofCountry.Length, Value("WT_Rankings", "FromCountry"));
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(i < ofCountry.Length ? ofCountry[i] : -1, Value("WT_Rank" + i, "Num"));
        }
        screen = Shot();
        Assert.Contains("\"" + tour.Players[ofCountry[0]].Name + "\"", screen);
        Assert.Contains("\"" + tour.Countries[country].Notes + "\"", screen);
        string csv = CGameSys.BuildProfilePath("Rankings.csv", "Export");
        File.Delete(csv);
        Click(640, 600); // Export the rankings
        string[] lines = File.ReadAllLines(csv);
        Assert.Equal("Rank;Name;Country;Points", lines[0]);
        Assert.Equal(tour.EntrantCount2 + 1, lines.Length);
        int first = RankedAt(tour, 0);
        Assert.Equal("1;" + tour.Players[first].Name + ";" + tour.Countries[tour.Players[first].Country].Title + ";" + tour.Entrants[first].Compet[0].Rank[0][0].TotalPoint, lines[1]);
        Click(640, 660); // Back
        Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
        MenuSystem.OpenMenuByName("Main");
        Frames();
    }

    [Fact]
    public void AnEventsDrawFollowsTheWeeks()
    {
        Draw2 tour = CareerWeeksIn();
        Click(1100, 420); // Draws and matches
        Assert.Equal("CareerDraw", MenuSystem.CurrentMenu.Name);
        int bank = Value("WT_Draws", "Bank");
        Assert.True(bank >= 0);
        Assert.Equal(tour.Calendar.Week + 1, tour.Banks[bank].Week); // the coming week's event
        Draw2.Bracket bracket = tour.State.BnkAcce;
        Assert.Equal(bank, (int)bracket.BnkNum);
        string screen = Shot();
        Assert.Contains("\"" + tour.Banks[bank].Name + "\"", screen);
        for (int m = 0; m < 8; m++)
        {
            Assert.Contains("\"" + tour.Players[bracket.GetPlayer(m)].Name + "\"", screen);
        }
        Assert.Equal(-1, Value("WT_Draws", "Mine")); // the human has entered none
        Click(1050, 580); // Back
        tour.bbh(); // its first days are played (the worker is parked)
        tour.bbh();
        Click(1100, 420);
        Assert.Equal(bank, Value("WT_Draws", "Bank")); // the week's event: its first matches' scores
        Assert.Equal(1, Value("WT_Slot0", "Won") + Value("WT_Slot1", "Won"));
        Assert.Contains("\"" + Text("WT_Slot0", "Score") + "\"", Shot());
        Assert.Equal(0, Value("WT_Draws", "Champions"));
        Click(1050, 580);
        NextWeek(); // the rest of the week: it has a champion, its draw is over
        Click(1100, 420);
        Slide(540, 100, KeyCode.LeftArrow); // back to its week
        Assert.Equal(bank, Value("WT_Draws", "Bank"));
        Assert.Equal(1, Value("WT_Draws", "Champions"));
        Assert.True(Value("WT_Slot0", "Num") >= 0); // its played draw, kept till the next week's draws are made
        MenuSystem.OpenMenuByName("Main");
        Frames();
    }

    [Fact]
    public void TheMatchViewShowsEachDaysScores()
    {
        Draw2 tour = CareerWeeksIn();
        NextWeek();
        int week = tour.Calendar.Week;
        try
        {
            Click(1100, 420);
            int bank = Value("WT_Draws", "Bank"); // the week's event
            Click(440, 630); // All matches
            Click(1050, 580);
            NextWeek(); // one day: the menus come back with its scores
            Assert.Equal(week, tour.Calendar.Week);
            Assert.Equal(1, tour.Calendar.DayOfWeek);
            Click(1100, 420);
            Assert.Equal(bank, Value("WT_Draws", "Bank"));
            Assert.Equal(1, Value("WT_Slot0", "Won") + Value("WT_Slot1", "Won"));
            Assert.Contains("\"" + Text("WT_Slot0", "Score") + "\"", Shot());
            Click(640, 680); // Toggle the matches: none
            Click(1050, 580);
            NextWeek(); // the rest of the week
            Assert.Equal(week + 1, tour.Calendar.Week);
        }
        finally
        {
            Helpers.Settings.SetDouble("CpuMatch", "ListKind", 0d);
            MenuSystem.OpenMenuByName("Main");
            Frames();
        }
    }

    [Fact]
    public void TwoPlayersAreComparedHeadToHead()
    {
        Draw2 tour = CareerWeeksIn();
        int a = -1, b = -1;
        for (int i = 0; i < tour.EntrantCount2 && a == -1; i++)
        {
            for (int j = 0; j < tour.EntrantCount2 && a == -1; j++)
            {
                if (tour.HeadToHead[i, j] > 0)
                {
                    a = i;
                    b = j;
                }
            }
        }
        Assert.True(a >= 0);
        int position = 0;
        while (RankedAt(tour, position) != b)
        {
            position++;
        }
        Helpers.Settings.SetDouble("WT_H2H", "PosB", position);
        Click(1100, 470); // Head to head: the human against the player shown
        Assert.Equal("CareerH2H", MenuSystem.CurrentMenu.Name);
        Assert.Equal(tour.Coaches[0].Tournaments[0].TourNum, Value("WT_A", "Num"));
        position = 0;
        while (RankedAt(tour, position) != a)
        {
            position++;
        }
        for (int i = Value("WT_H2H", "PosA"); i != position; i += i < position ? 1 : -1)
        {
            Slide(340, 130, i < position ? KeyCode.RightArrow : KeyCode.LeftArrow);
        }
        Assert.Equal(a, Value("WT_A", "Num"));
        Assert.Equal(b, Value("WT_B", "Num"));
        Assert.Equal(tour.HeadToHead[a, b], Value("WT_H2H", "Won"));
        Assert.Equal(tour.HeadToHead[b, a], Value("WT_H2H", "Lost"));
        int won = 0, lost = 0;
        for (int j = 0; j < tour.EntrantCount2; j++)
        {
            won += tour.HeadToHead[a, j];
            lost += tour.HeadToHead[j, a];
        }
        Assert.Equal(won, Value("WT_H2HAll", "Won"));
        Assert.Equal(lost, Value("WT_H2HAll", "Lost"));
        // The events of the year both played (not week 0's starting points), and the first.
        int[] shared = Enumerable.Range(0, Draw2.WeekCount).Where(w => tour.Players[a].Results[0][w].Seed >= 0 && tour.Players[a].Results[0][w].Seed == tour.Players[b].Results[0][w].Seed && tour.Banks[tour.Players[a].Results[0][w].Seed].Week == w + 1).ToArray(); // row w: week w + 1
        Assert.Equal(shared.Length, Value("WT_H2H", "NbEvent"));
        Assert.Equal(shared.Length > 0 ? shared[0] + 1 : -1, Value("WT_H2H0", "Week"));
        Assert.Equal(-1, Value("WT_H2H2", "Week")); // past the shared events
        MenuSystem.OpenMenuByName("Main");
        Frames();
    }

    // The rankings' count of doubles teams is of the teams the rankings hold, not of every record of
    // the table; the last page shows only the players left; a junior among the singles shows his
    // singles rank and points.
    [Fact]
    public void TheRankingsCountTheTeamsEndOnTheLastPlayersAndRankJuniorsAmongTheSingles()
    {
        Draw2 tour = CareerWeeksIn();
        int teams = tour.Players.Select((p, id) => p.Results[1].Where(r => r.Partner > id).Select(r => r.Partner).Distinct().Count()).Sum();
        Click(1100, 370); // Rankings
        Assert.InRange(Value("WT_Rankings", "Teams"), 0, teams); // at most the teams that played
        int last = (tour.EntrantCount2 - 1) / 5 * 5;
        Assert.NotEqual(4, tour.EntrantCount2 - 1 - last); // the last page is short
        Helpers.Settings.SetDouble("WT_Rankings", "Pos", last - 5); // the page before, then the last
        Frames();
        Helpers.Settings.SetDouble("WT_Rankings", "Pos", last);
        Frames();
        string screen = Shot();
        Assert.Contains("\"" + tour.Players[RankedAt(tour, tour.EntrantCount2 - 1)].Name + "\"", screen);
        Assert.DoesNotContain("\"" + tour.Players[RankedAt(tour, last - 1)].Name + "\"", screen); // no row of the page before
        int position = Enumerable.Range(0, tour.EntrantCount2).First(i => tour.Players[RankedAt(tour, i)].Junior);
        Helpers.Settings.SetDouble("WT_Rankings", "Pos", position);
        Frames();
        Draw2.RankEntry singles = tour.Entrants[RankedAt(tour, position)].Compet[0].Rank[0][0];
        Assert.Equal(singles.Pos + 1, Value("WT_Rank0", "Rank"));
        Assert.Equal(singles.TotalPoint, Value("WT_Rank0", "Points"));
        Helpers.Settings.SetDouble("WT_Rankings", "Pos", 0);
        MenuSystem.OpenMenuByName("Main");
        Frames();
    }

    // The draw screen: the bracket lines drawn in their box (700, 230; 300 by 320) beside the 8
    // places shown, no seed for the unseeded; head to head of a player with himself: no shared event.
    [Fact]
    public void TheDrawsLinesAndSeedsAndHeadToHeadWithHimself()
    {
        Draw2 tour = CareerWeeksIn();
        Click(1100, 420); // Draws and matches
        Assert.Equal("CareerDraw", MenuSystem.CurrentMenu.Name);
        string[] lines = EngineHost.Screen().Where(l => l.StartsWith("Texture  \"\"")).ToArray();
        Assert.Equal(4 * (4 + 2), lines.Length); // 3 rounds: 4 then 2 joins of 4 lines each
        foreach (string line in lines)
        {
            float[] r = line.Substring(line.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(float.Parse).ToArray();
            Assert.InRange(r[0], 700f, 1000f);
            Assert.InRange(r[1], 230f, 550f);
        }
        Assert.Equal("-1", Text("WT_Slot0", "Seed")); // unseeded
        Assert.DoesNotContain("\"-1\"", Shot());
        Click(1050, 580); // Back
        int most = Enumerable.Range(0, tour.EntrantCount2).OrderByDescending(i => tour.Players[RankedAt(tour, i)].Results[0].Count(r => r.Seed >= 0)).First(); // who played the most events
        Helpers.Settings.SetDouble("WT_H2H", "PosB", most);
        Click(1100, 470); // Head to head
        Helpers.Settings.SetDouble("WT_H2H", "PosA", most);
        Frames();
        Assert.Equal(Value("WT_A", "Num"), Value("WT_B", "Num"));
        Assert.Equal(0, Value("WT_H2H", "NbEvent"));
        Assert.Equal(-1, Value("WT_H2H0", "Week"));
        MenuSystem.OpenMenuByName("Main");
        Frames();
    }
}
}
