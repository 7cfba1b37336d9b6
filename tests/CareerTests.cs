// The career rules, from the menus: a new career, weeks played (draws filled, results and rankings
// updated), the weekly wages, an event entered, the career files, the team, on the shipped tour data (data/Ini).
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class

public class CareerTests
{
    // The career runs inside the one started game of the test process (SystemTests' start): its
    // settings, profile folder and data (data/Ini) are the game's own.
    static CareerTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    [Fact]
    public void WagesArePaidFromThePlayersCash()
    {
        Draw2 tour = NewCareerFromTheMenus();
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
        Assert.Equal("WT_SetTimer", CGameSys.m_BufferedMenu.Name); // the release notice, left unopened:
        CGameSys.m_BufferedMenu = null; // called off the tour worker, nothing waits for it
        Open("Main");
    }

    // The career's jobs through the career menus (data/Menu/Career*.menu) of the started game, as a user:
    // point and click; each test leaves the game at the main menu. The other test classes drive the
    // menus through these helpers too.
    internal static void Frames(int n = 20) { EngineHost.RunFrames(n); }
    internal static string Shot() { return string.Join("\n", EngineHost.Screen()); }
    internal static void Click(float x, float y) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.Click(x, y); Frames(); }
    internal static void Open(string menu) { Assert.True(MenuSystem.OpenMenuByName(menu)); Frames(); }

    // Runs frames till the tour worker thread is parked (its week handed back to the menus).
    internal static void Settle()
    {
        for (int f = 0; f < 3000 && (CGame.SaveCheckDone || CGame.WorldTour.IsMenuBusy || CGameSys.m_OnAnotherThread); f++)
        {
            Frames(1);
        }
    }

    // From the main menu: Career, New career, Start the career; back on the career screen.
    internal static Draw2 NewCareerFromTheMenus()
    {
        Settle();
        Open("Main");
        Click(640, 260);
        Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
        Click(640, 370);
        Assert.Equal("CareerNew", MenuSystem.CurrentMenu.Name);
        Click(640, 440);
        Settle();
        Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
        return CGame.WorldTour;
    }

    [Fact]
    public void NextWeekAdvancesTheCareerFromTheMenus()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster roster = tour.Coaches[0];
        CoachRoster.CoachTournament coach = roster.Tournaments[0];
        roster.Members[0].Num = 0; // a staff member on the payroll
        roster.Members[0].PayFor = roster.Members[0].TravelWith = 1;
        int cash = coach.Cash;
        int week = tour.Calendar.Week;
        for (int i = 0; i < 3; i++)
        {
            Click(640, 420); // Next week: the tour worker plays the week's days, one a frame
            for (int f = 0; f < 100 && (CGame.SaveCheckDone || tour.IsMenuBusy); f++) // till the worker thread parks
            {
                Frames(1);
            }
            Assert.False(CGame.SaveCheckDone);
            Frames();
        }
        Assert.Equal(week + 3, tour.Calendar.Week);
        Assert.Contains("\"" + (week + 4) + "\"", Shot());
        Assert.Contains(tour.Players, p => System.Array.Exists(p.Results[0], r => r.Seed >= 0)); // the week's draws were played
        Assert.Contains(tour.Entrants, e => e.Compet[0].Rank[0][0].Pos != e.TourNum); // the rankings moved
        int first = tour.Orderings[0][0].Ranks[0][0][0], second = tour.Orderings[0][1].Ranks[0][0][0];
        Assert.True(tour.Entrants[first].Compet[0].Rank[0][0].TotalPoint >= tour.Entrants[second].Compet[0].Rank[0][0].TotalPoint); // ordered by points
        Assert.Contains(tour.Players, p => p.PriCare[4] > 0); // prize money in the players' totals
        Assert.True(coach.Cash < cash); // wages paid
        Open("Main");
    }

    // He enters the coming week's event two weeks running (the second while the first is the week
    // shown): each event's matches are offered in its week and land in his record.
    [Fact]
    public void AHumanEntersAnEventAndTheComputerDecidesHisMatches()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        Player player = tour.Players[coach.TourNum];
        int[] banks = new int[2];
        int dialogs = 0, weeks = 0, travels = 0;
        for (int i = 0; i < 20 && (weeks < 2 || tour.Calendar.Week < tour.Banks[banks[1]].Week); i++)
        {
            if (weeks < 2)
            {
                Click(640, 555); // Enter an event: next week's events
                Assert.Equal("CareerEnter", MenuSystem.CurrentMenu.Name);
                banks[weeks] = Helpers.Settings.GetInt("WT_Event0", "BnkNum", -1, false);
                Assert.Equal(tour.Calendar.Week + 2, tour.Banks[banks[weeks]].Week);
                Click(640, 230); // the first one
                Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
                Assert.Equal(banks[weeks], (int)coach.TournamentSlots[tour.Banks[banks[weeks]].Week].Tournament); // planned in its week
                weeks++;
            }
            Click(640, 420); // Next week; each of his matches opens the match dialog
            for (int f = 0; f < 200 && CGame.SaveCheckDone; f++)
            {
                Frames(1);
                if (MenuSystem.CurrentMenu != null && MenuSystem.CurrentMenu.Name == "WT_WorldTourStart")
                {
                    int week = tour.Calendar.Week + 1; // the week the career shows
                    Assert.Contains(banks, b => tour.Banks[b].Week == week); // in the week the career shows for the event
                    dialogs |= tour.Banks[banks[0]].Week == week ? 1 : 2;
                    Click(640, 375); // Let the computer play it
                }
                else if (MenuSystem.CurrentMenu != null && MenuSystem.CurrentMenu.Name == "WT_TravelPlan")
                {
                    travels++;
                    Click(640, 470); // the travel plan before his event: Continue
                }
            }
            Assert.False(CGame.SaveCheckDone);
        }
        Assert.Equal(3, dialogs); // both events' matches
        Assert.Equal(2, travels); // and travel plans
        Assert.NotEqual(banks[0], (int)coach.TournamentSlots[tour.Banks[banks[0]].Week - 1].Tournament); // the week before his event is not planned with it
        Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
        foreach (int bank in banks)
        {
            MatchResult result = player.Results[0][tour.Banks[bank].Week - 1]; // the week shown while it was played (results row Calendar.Week)
            Assert.Equal(bank, (int)result.Seed); // he played the event
            Assert.True(result.Gain > 0); // its prize money
        }
        Assert.True(player.PriCare[4] > 0 && coach.RoundScores[0, Draw2.BookPrize] > 0); // booked to his account
        Open("Main");
    }

    // An entry into a full draw with no qualifying draw (week 4's major, its direct places taken)
    // is refused, and a dialog says so.
    [Fact]
    public void AnEntryIntoAFullDrawIsRefused()
    {
        Draw2 tour = NewCareerFromTheMenus();
        for (int i = 0; i < 2; i++)
        {
            Click(640, 420); // Next week
            Settle();
        }
        Click(640, 555); // Enter an event
        Draw2.Tournament major = tour.Banks[Helpers.Settings.GetInt("WT_Event0", "BnkNum", -1, false)];
        Assert.Equal(0, (int)tour.Categories[major.Category].Qualif[0].Draw);
        short direct = major.DirectCount[0];
        major.DirectCount[0] = 0; // taken before his turn (the players ranked above him enter at random)
        try
        {
            Click(640, 230);
            Click(640, 420); // Next week: the entry lists of week 4 are made
            for (int f = 0; f < 200 && MenuSystem.CurrentMenu.Name != "WT_OtherQualification"; f++) Frames(1);
            Assert.Contains("\"Entry refused: the draw is full and has no qualifying draw\"", Shot());
            Assert.Contains("\"" + major.Name + "\"", Shot());
            Click(640, 320); // Continue
            Settle();
        }
        finally { major.DirectCount[0] = direct; }
        Assert.Equal(-1, (int)tour.Entrants[tour.Coaches[0].Tournaments[0].TourNum].Seed); // booked nowhere
        Open("Main");
    }

    [Fact]
    public void CareerFilesAreSavedLoadedDeletedExportedAndImported()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        string slot = CGameSys.BuildProfilePath("Tour03.sav", null);
        string export = CGameSys.BuildProfilePath("WorldTour.sav", "Export");
        File.Delete(slot);
        coach.Cash = 4321;
        tour.Calendar.Week = 7;
        short rank = tour.Entrants[coach.TourNum].Compet[0].Rank[0][0].Pos;
        Helpers.Settings.SetDouble("WT_Intern", "Slot", 3);
        Click(640, 470); // Career files
        Assert.Equal("CareerFiles", MenuSystem.CurrentMenu.Name);
        Assert.Contains("\"Empty\"", Shot());
        Click(640, 290); // Save
        Assert.True(File.Exists(slot));
        Frames();
        Assert.Contains("\"8\"", Shot()); // the slot's week
        Click(640, 440); // Export
        Assert.True(File.Exists(export));
        coach.Cash = 1;
        tour.Calendar.Week = 2;
        Click(640, 340); // Load
        Assert.Equal(7, tour.Calendar.Week);
        Assert.Equal(4321, tour.Coaches[0].Tournaments[0].Cash);
        Assert.Equal(rank, tour.Entrants[coach.TourNum].Compet[0].Rank[0][0].Pos); // the same ranking
        Assert.True(tour.Entrants[coach.TourNum].Human);
        Assert.Equal(1, tour.Coaches[0].ActiveTourCount);
        tour.Calendar.Week = 2;
        Click(640, 490); // Import
        Assert.Equal(7, tour.Calendar.Week);
        Click(640, 390); // Delete
        Assert.False(File.Exists(slot));
        TextWriter log = EngineHost.Log;
        EngineHost.Log = new StringWriter();
        Click(640, 340); // Load a missing slot
        using (BinaryWriter damaged = new BinaryWriter(File.Create(slot)))
        {
            damaged.Write("Not a career");
        }
        Click(640, 340); // and a damaged one
        string said = EngineHost.Log.ToString();
        EngineHost.Log = log;
        File.Delete(slot);
        Assert.True(said.Contains("can't find tour file"), said);
        Assert.Contains("Header doesn't match", said);
        Assert.Equal(7, tour.Calendar.Week); // the career in hand is kept
        Open("Main");
    }

    [Fact]
    public void StaffPlayersTrainingEquipmentAndSponsorFromTheMenus()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster roster = tour.Coaches[0];
        roster.Tournaments[0].Cash = 100000;
        GameObject coachCenter = new GameObject("CoachCenter"); // the coach centre's scene component: its places have no objects
        CCoachCenter center = coachCenter.AddComponent<CCoachCenter>();
        center.enabled = false; // its Start needs the scene's camera
        center.m_Equipment = new CCoachCenter.CEquipement[21];
        for (int i = 0; i < 21; i++) center.m_Equipment[i] = new CCoachCenter.CEquipement { m_Type = (EquipmentType)i };
        CGame.CoachCenter = center;
        Click(640, 520); // Management
        CGame.CoachCenter = null;
        Object.Destroy(coachCenter);
        Assert.NotNull(Helpers.Settings.GetEntry("WT_Coach", "Equipment1_Req")); // its state written all the same
        Assert.Equal("CareerTeam", MenuSystem.CurrentMenu.Name);
        int staff = Helpers.Settings.GetInt("WT_Staff", "Num", -1, false);
        Assert.Contains("\"Off\"", Shot()); // the staff member shown: Off until hired
        Click(1060, 120); // hire him
        Assert.Contains("\"On\"", Shot());
        Click(640, 180); // recruit a player
        Click(640, 290); // record a training schedule and follow it
        Click(640, 350); // buy equipment 1
        Click(640, 410); // sign the sponsor
        Frames();
        Assert.NotEqual(-1, roster.FindMemberIndex(staff));
        Assert.Equal(2, roster.ActiveTourCount);
        Assert.Equal(3, roster.Staff[0].EntryCount);
        Assert.True(roster.HasFlag((EquipmentType)1));
        Assert.True(roster.Tournaments[0].SponsorWage > 0);
        string screen = Shot();
        Assert.Contains("\"2\"", screen); // players
        Assert.Contains("\"3\"", screen); // schedule steps
        Assert.Contains("\"-5000\"", screen); // equipment spent
        Assert.Contains("\"" + roster.Tournaments[0].SponsorWage + "\"", screen);
        Assert.True(tour.Save("TeamTest.sav", Draw2.SaveSlot.Current));
        tour.StartNewTour(Draw2.MenuScreen.CharSheet);
        Assert.Equal(0, tour.Coaches[0].Staff[0].EntryCount); // a new career records no schedule of the last
        Assert.True(tour.Load("TeamTest.sav", false));
        roster = tour.Coaches[0];
        Assert.NotEqual(-1, roster.FindMemberIndex(staff));
        Assert.Equal(2, roster.ActiveTourCount);
        Assert.Equal(3, roster.Staff[0].EntryCount);
        Assert.True(roster.HasFlag((EquipmentType)1));
        Assert.True(roster.Tournaments[0].SponsorWage > 0);
        Open("Main");
    }
}
}
