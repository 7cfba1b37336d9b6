// The career screens of a player's record and of team and training (data/Menu/CareerRecord.menu and
// CareerTraining.menu), opened from the Career menu of the started game a few weeks into a career, and
// the rules they rest on: the year figures and the CSV exports, the training bonus.
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

public class CareerRecordTests
{
    static CareerRecordTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    static void Press(KeyCode key, float x, float y) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.MouseMove(x, y); Frames(10); EngineHost.PressKey(key); Frames(40); }
    static void Type(string text) { EngineHost.TypeText(text); Frames(text.Length + 2); EngineHost.PressKey(KeyCode.Return); Frames(); }
    static string Cfg(string section, string key) { return Helpers.Settings.GetString(section, key, null); }

    // A career begun from the menus, and weeks played by the tour worker's step.
    static Draw2 CareerWeeksIn(int weeks)
    {
        Draw2 tour = NewCareerFromTheMenus();
        for (int w = 0; w < weeks; w++)
        {
            CareerRulesTests.PlayWeek(tour);
        }
        Frames();
        return tour;
    }

    // The year's events (qualifyings left out) and points of a player, as his results hold them.
    static int[] Year(Draw2 tour, int id)
    {
        int[] year = new int[2];
        foreach (MatchResult r in tour.Players[id].Results[0])
        {
            year[0] += r.Seed >= 0 && !r.HasFlag(MatchResult.DrawFlag.Qualif) ? 1 : 0;
            year[1] += r.Seed >= 0 ? r.Points[0][0] : 0;
        }
        return year;
    }

    [Fact]
    public void APlayersRecordIsShownFromTheCareerMenuAndExported()
    {
        Draw2 tour = CareerWeeksIn(3);
        int top = System.Array.FindIndex(tour.Players, p => p.Results[0][tour.Calendar.Week - 1].Seed >= 0); // played last week
        Click(1100, 515); // Player's record: the coached player's first
        Assert.Equal("CareerRecord", MenuSystem.CurrentMenu.Name);
        Assert.Contains("\"" + tour.Players[tour.Coaches[0].Tournaments[0].TourNum].Name + "\"", Shot());
        Press(KeyCode.Return, 592, 130); // the player number
        Type(top.ToString());
        Assert.Contains("\"" + tour.Players[top].Name + "\"", Shot());
        Assert.Contains("Texture  \"" + tour.Countries[tour.Players[top].Country].Title + "\"  (610, 160, ", Shot()); // his flag
        int[] year = Year(tour, top);
        Assert.True(year[0] > 0);
        Assert.Equal(year[0].ToString(), Cfg("WT_Year", "NbTournament"));
        Assert.Equal(year[1].ToString(), Cfg("WT_Year", "Points"));
        int played = tour.Calendar.Week - 1;
        MatchResult last = tour.Players[top].Results[0][played];
        Assert.Equal(tour.Banks[last.Seed].Name, Cfg("WT_WeekStat", "TrnName")); // the week just played
        CareerRulesTests.PlayWeek(tour);
        Frames();
        int[] after = Year(tour, top); // a week later the figures follow his results
        Assert.Equal(after[1].ToString(), Cfg("WT_Year", "Points"));

        string sheet = CGameSys.BuildProfilePath(tour.Players[top].Name + ".csv", "Export");
        string stats = CGameSys.BuildProfilePath("YearlyStat.csv", "Export");
        File.Delete(sheet);
        File.Delete(stats);
        Click(340, 670); // export the character sheet
        Click(940, 670); // and the yearly stats
        string[] lines = File.ReadAllLines(sheet);
        Assert.Equal("Skill;Value;Talent", lines[0]);
        Assert.Equal(Player.SkillCount + 1, lines.Length);
        Assert.StartsWith(Player.ehl[0] + ";" + tour.Players[top].Skill[0].ToString("0.##") + ";", lines[1]);
        lines = File.ReadAllLines(stats);
        Assert.Equal("Week;Event;Round;Points;Gain", lines[0]);
        Assert.Equal(System.Array.FindAll(tour.Players[top].Results[0], r => r.Seed >= 0).Length + 1, lines.Length);
        Assert.Contains(lines, l => l.StartsWith(played + 1 + ";" + tour.Banks[last.Seed].Name + ";"));

        // A player number out of range: the code's answer, no player and nothing exported.
        File.Delete(stats);
        Press(KeyCode.Return, 592, 130);
        Assert.True(99 >= tour.EntrantCount2);
        Type("99");
        Assert.Contains("\"No such player\"", Shot());
        Assert.DoesNotContain("\"" + tour.Players[top].Name + "\"", Shot());
        Click(940, 670);
        Assert.False(File.Exists(stats));
        Open("Main");
    }

    [Fact]
    public void TeamAndTrainingFromTheCareerMenu()
    {
        Draw2 tour = CareerWeeksIn(2);
        CoachRoster roster = tour.Coaches[0];
        int human = roster.Tournaments[0].TourNum;
        int other = (human + 1) % tour.EntrantCount2;
        roster.EnterTournament(other); // a second player under contract
        Competitor trainer = tour.Competitors[0];
        Assert.NotEqual(trainer.dkk, trainer.dkl);
        float coached = tour.GetStatValue(tour.Players[human], trainer.dkk, Draw2.ValueKind.bka), second = tour.GetStatValue(tour.Players[human], trainer.dkl, Draw2.ValueKind.bka); // his coach's own
        roster.Members[0].Num = 0; // a trainer paid by the first and travelling with him
        roster.Members[0].PayFor = roster.Members[0].TravelWith = 1;
        Assert.Equal(second + trainer.Measurements[1], tour.GetStatValue(tour.Players[human], trainer.dkl, Draw2.ValueKind.bka)); // his second stat
        Assert.Equal(0f, tour.GetStatValue(tour.Players[(other + 1) % tour.EntrantCount2], trainer.dkk, Draw2.ValueKind.bka)); // a player he does not coach
        Helpers.Settings.SetDouble("WT_Training", "Stat", (double)trainer.dkk);
        Click(1100, 565); // Team and training
        Assert.Equal("CareerTraining", MenuSystem.CurrentMenu.Name);
        Assert.Contains("\"" + trainer.Name + "\"", Shot());
        Assert.Equal("2", Cfg("WT_Training", "NbContract"));
        Assert.Equal((Mathf.Round((coached + trainer.Measurements[0]) * 10f) / 10f).ToString("g"), Cfg("WT_Training", "Bonus"));
        Click(585, 450); // no longer paid by him: no bonus
        Assert.Equal(0, roster.Members[0].PayFor);
        Assert.Equal((Mathf.Round(coached * 10f) / 10f).ToString("g"), Cfg("WT_Training", "Bonus"));

        float skill = tour.Players[human].Skill[0];
        Click(1100, 210); // practice with the partner shown
        Assert.True(tour.Players[human].Skill[0] > skill);
        Assert.Equal(tour.FindTrainPartner(human, false).ToString(), Cfg("WT_Training", "Partner"));
        Press(KeyCode.RightArrow, 1180, 330); // the coach's technique, one step up
        Assert.Equal(0.8f, roster.TechniqueWeight, 3);
        Press(KeyCode.Return, 700, 450); // rename the stored schedule
        Type("Hard week");
        Assert.Equal("Hard week", roster.Staff[0].Label);
        Assert.Contains("\"Hard week\"", Shot());
        Click(580, 250); // the first player moves down the order
        Assert.Equal(other, roster.Tournaments[0].TourNum);
        Assert.Equal(1, (int)tour.Entrants[human].Mode);
        Open("Main");
    }

    // The record's small values: a skill's name (not its text key), no title name past his titles,
    // no event name for a week he played none (not the week shown before).
    [Fact]
    public void TheRecordShowsSkillNamesAndNothingForNoTitleOrNoEvent()
    {
        Draw2 tour = CareerWeeksIn(2);
        int top = System.Array.FindIndex(tour.Players, p => p.Results[0][0].Seed >= 0 || p.Results[0][1].Seed >= 0);
        int played = tour.Players[top].Results[0][0].Seed >= 0 ? 0 : 1;
        int idle = System.Array.FindIndex(tour.Players[top].Results[0], r => r.Seed < 0);
        Click(1100, 515); // Player's record
        Helpers.Settings.SetDouble("WT_Record", "Player", top);
        Helpers.Settings.SetDouble("WT_Record", "Skill", 5);
        Helpers.Settings.SetDouble("WT_Record", "Title", 19);
        Helpers.Settings.SetDouble("WT_Record", "Week", played + 1);
        Frames();
        string name = tour.Banks[tour.Players[top].Results[0][played].Seed].Name;
        Assert.Contains("\"" + name + "\"", Shot());
        Assert.Contains("\"Skill 6\"", Shot());
        Assert.DoesNotContain("\"Skill05\"", Shot());
        Assert.DoesNotContain(EngineHost.Screen(), l => l.Contains(", 536, ") && l.Contains("Label") && float.Parse(l.Substring(l.IndexOf('(') + 1).Split(',')[0]) < 640f); // no 20th title
        Helpers.Settings.SetDouble("WT_Record", "Week", idle + 1);
        Frames();
        Assert.DoesNotContain("\"" + name + "\"", Shot());
        Assert.DoesNotContain(EngineHost.Screen(), l => l.Contains(", 612, ") && l.Contains("Label") && float.Parse(l.Substring(l.IndexOf('(') + 1).Split(',')[0]) < 640f);
        CareerTests.Open("Main");
    }
}
}
