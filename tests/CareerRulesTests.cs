// The career's weekly rules on the shipped tour data (data/Ini): computer matches follow the
// players' levels, the injury step, the training step, and the ranks the career screen shows.
namespace Game.Tests {
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class
using static CareerTests; // the menu helpers

public class CareerRulesTests
{
    static CareerRulesTests()
    {
        Assert.NotNull(SystemTests.StartedGame());
    }

    // A week played by the tour worker's step.
    internal static void PlayWeek(Draw2 tour)
    {
        for (int calls = 0; tour.bbh() && calls < Draw2.DaysPerWeek; calls++)
        {
        }
    }

    // After week 52 a new season begins: its rows and week plans start empty, so last season's
    // planned events are not entered again.
    [Fact]
    public void ANewSeasonStartsWithNoPlannedEvents()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        coach.TournamentSlots[2].Tournament = 0; // an event planned for week 2
        tour.Calendar.Week = Draw2.WeekCount - 1; // the season's last week
        PlayWeek(tour);
        Assert.Equal(0, tour.Calendar.Week);
        Assert.Equal(-1, (int)coach.TournamentSlots[2].Tournament);
        Open("Main");
    }

    [Fact]
    public void LevelsDecideComputerMatches()
    {
        Draw2 tour = NewCareerFromTheMenus();
        PlayWeek(tour);
        int strong = 0, weak = 0;
        for (int i = 0; i < tour.EntrantCount2; i++)
        {
            if (tour.GetLevel(i) > tour.GetLevel(strong)) strong = i;
            if (tour.GetLevel(i) < tour.GetLevel(weak)) weak = i;
        }
        Assert.True(tour.GetLevel(strong) > tour.GetLevel(weak) * 1.2f);
        Draw2.Match2 match = tour.Brackets[0][0].Match[0];
        int wins = 0;
        for (int m = 0; m < 100; m++)
        {
            wins += tour.PlayCpuMatch(match, strong, weak, 3) == 0 ? 1 : 0;
        }
        Assert.True(wins >= 80, wins + " wins of 100");
        match.Reset();                                 // reused by the next event: no score of this one is left
        Assert.All(match.Score, set => Assert.Equal(new sbyte[] { -1, -1, -1 }, set));
        for (int s = 0; s < Player.SkillCount; s++) tour.Players[weak].Skill[s] = 100f; // trained up
        Assert.True(tour.GetWinChance(weak, strong) > 0.7f);
        Open("Main");
    }

    [Fact]
    public void TheInjuryStepKeepsAPlayerFromEventsUntilHeHeals()
    {
        Draw2 tour = NewCareerFromTheMenus();
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        int human = coach.TourNum;
        TournamentEntry entry = tour.Entrants[human];
        tour.ProfileCount = 4; // the tour's worst injury only, as likely as the data allows
        Draw2.PlayerProfile profile = tour.Profiles[3];
        for (int i = 0; i < 3; i++) tour.Profiles[i].Weight = 0;
        profile.IrMin = profile.IrMax = 255;
        entry.NbTrainingHour = 6; // he trained this week
        for (int i = 0; i < 200 && !coach.IsInjured(); i++) tour.UpdateInjury(human);
        Assert.Equal(InjurySeverity.Major, coach.InjuryGravity);
        Assert.True(entry.Incapacitated && tour.IsResting(human, false, true));
        Assert.Equal(profile.PlayEfficiency, coach.GetInjuryEfficiency(), 3);
        int weeks = (int)coach.MaxExertion / Draw2.DaysPerWeek;
        Assert.InRange(weeks, profile.NbWeekMin, profile.NbWeekMax);
        for (int w = 0; w < weeks; w++)
        {
            Assert.True(coach.IsInjured());
            tour.UpdateInjury(human);
        }
        Assert.False(coach.IsInjured() || entry.Incapacitated);
        Assert.Equal(1f, coach.GetInjuryEfficiency());
        // A computer player in this week's event: hurt, he rests (no events) until he heals.
        int cpu = human == 0 ? 1 : 0;
        tour.Players[cpu].Results[0][tour.Calendar.Week].Seed = 0;
        for (int i = 0; i < 200 && !tour.Entrants[cpu].Incapacitated; i++) tour.UpdateInjury(cpu);
        Assert.True(tour.IsResting(cpu, false, false));
        for (int i = 0; i < 200 && tour.Entrants[cpu].Incapacitated; i++) tour.UpdateInjury(cpu);
        Assert.False(tour.Entrants[cpu].Incapacitated);
        Open("Main");
    }

    [Fact]
    public void TheFollowedScheduleIsTrainedEachWeek()
    {
        Draw2 tour = NewCareerFromTheMenus();
        tour.ProfileCount = 0; // no injuries: one by chance would keep him from training a week
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        Player player = tour.Players[coach.TourNum];
        TrainingSchedule plan = tour.Coaches[0].Staff[0];
        plan.EntryCount = 1;
        plan.Entries[0].Mode = SkillKind.djx; // 6 hours on skill 0
        plan.Entries[0].Num = 0;
        plan.Entries[0].Amount = 6;
        tour.TrainSchedule(0, 0, false);
        Assert.Equal(6f, coach.WeekLoads[0]);
        float skill = player.Skill[0];
        float level = tour.GetLevel(coach.TourNum);
        PlayWeek(tour);
        float trained = player.Skill[0];
        Assert.True(trained > skill);
        PlayWeek(tour);
        Assert.True(player.Skill[0] > trained);
        Assert.True(tour.GetLevel(coach.TourNum) > level);
        tour.Entrants[coach.TourNum].Incapacitated = true; // kept from events: no training either
        trained = player.Skill[0];
        tour.UpdateEntrant(0, false);
        Assert.Equal(trained, player.Skill[0]);
        Open("Main");
    }

    // A career from the menus, 20 weeks: each week's main draws are full (the tour's events take
    // the players by their presence and the entry step tops them up), and the five best players
    // play regularly: about half of the weeks that hold events (they rest, travel and turn some
    // entries down, by chance), never under a third.
    [Fact]
    public void EachWeeksDrawsFillAndTheBestPlayersPlayRegularly()
    {
        Draw2 tour = CareerTests.NewCareerFromTheMenus();
        int[] best = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Range(0, tour.EntrantCount2), i => tour.GetLevel(i)), 5));
        int weeks = 0, played = 0;
        for (int w = 0; w < 20; w++)
        {
            PlayWeek(tour);
            int draws = 0;
            foreach (Draw2.Bracket[] slot in tour.Brackets)
            {
                if (slot[0].BnkNum < 0 || slot[0].Qualif) continue;
                draws++;
                for (int m = 0; m < slot[0].Draw; m++) Assert.True(slot[0].GetPlayer(m) >= 0, tour.Banks[slot[0].BnkNum].Name + " is short");
            }
            weeks += draws > 0 ? best.Length : 0;
            foreach (int i in best) played += draws > 0 && tour.Players[i].Results[0][tour.Calendar.Week - 1].Seed >= 0 ? 1 : 0;
        }
        Assert.True(weeks > 0 && played * 3 > weeks, played + " of " + weeks);
        Open("Main");
    }

    // Points and prize go by the round a player went out in (rounds left: 0 the winner), the
    // first round too whatever the draw's size: half of each draw gets the first round's entry.
    [Fact]
    public void AFirstRoundLossEarnsThatRoundsPointsAndPrize()
    {
        Draw2 tour = CareerTests.NewCareerFromTheMenus();
        PlayWeek(tour);
        PlayWeek(tour);
        int events = 0;
        foreach (Draw2.Tournament t in tour.Banks)
        {
            MatchResult[] lost = System.Array.FindAll(System.Array.ConvertAll(tour.Players, p => p.Results[0][tour.Calendar.Week - 1]), r => r.Seed >= 0 && tour.Banks[r.Seed] == t && !r.HasFlag(MatchResult.DrawFlag.Qualif) && r.LostRound == t.NbRound[0]);
            if (lost.Length == 0) continue;
            Draw2.TournamentCategory category = tour.Categories[t.Category];
            events += t.NbRound[0] < 7 ? 1 : 0;
            Assert.Equal(t.Draw[0] / 2, lost.Length);
            Assert.All(lost, r => Assert.Equal(category.RoundScores[(int)category.Tour][0][0][t.NbRound[0]], r.Points[(int)category.Tour][0]));
            Assert.All(lost, r => Assert.Equal(category.TotalPrize >> (t.NbRound[0] + 1), r.Gain));
        }
        Assert.True(events > 0);
        Open("Main");
    }

    // From the main menu, as a user: a new career with a typed name and no sponsor wage, then the
    // career screen's rank (positions count from 0, ranks from 1) is the contract player's, also
    // once a better player is recruited; the week and the money.
    [Fact]
    public void ANewCareerShowsTheTypedNameTheContractPlayersRankTheWeekAndTheMoney()
    {
        CGame.WorldTour.Coaches[0].Tournaments[0].SponsorWage = 777; // an earlier career's sponsor
        Assert.True(MenuSystem.OpenMenuByName("Main"));
        Frames();
        Click(640, 260); // Career
        Click(640, 370); // New career
        Assert.Equal("CareerNew", MenuSystem.CurrentMenu.Name);
        EngineHost.MouseMove(900, 170); // on the name
        Frames(2);
        EngineHost.PressKey(KeyCode.Return); // the name box
        Frames(40);
        EngineHost.TypeText("Zed Rules");
        Frames(2);
        EngineHost.PressKey(KeyCode.Return);
        Frames(40);
        EngineHost.PressKey(KeyCode.DownArrow); // the country box
        Frames(5);
        EngineHost.PressKey(KeyCode.Return);
        Frames(40);
        EngineHost.TypeText("FRA");
        Frames(2);
        EngineHost.PressKey(KeyCode.Return);
        Frames(40);
        Assert.Equal("CareerNew", MenuSystem.CurrentMenu.Name);
        Assert.Contains("\"Zed Rules\"", Shot()); // kept when a box closes (the menu is entered again)
        Click(640, 440); // Start the career
        Assert.Equal("Career", MenuSystem.CurrentMenu.Name);
        Draw2 tour = CGame.WorldTour;
        CoachRoster.CoachTournament coach = tour.Coaches[0].Tournaments[0];
        Assert.Equal("Zed Rules", tour.Players[coach.TourNum].Name);
        Assert.Equal("FRA", tour.Countries[tour.Players[coach.TourNum].Country].Title);
        Assert.Contains("\"FRA\"", Shot());
        Assert.Equal(0, coach.SponsorWage); // nothing left from an earlier career's sponsor
        int rank = tour.Entrants[coach.TourNum].Compet[0].Rank[0][0].Pos + 1;
        Assert.Contains("\"" + rank + "\"", Shot());
        Assert.Contains("\"" + (tour.Calendar.Week + 1) + "\"", Shot()); // the week
        Assert.Contains("\"" + coach.Cash + "\"", Shot()); // the money
        tour.Coaches[0].Tournaments[0].Cash = 100000;
        tour.Coaches[0].EnterTournament(tour.Orderings[0][0].Ranks[0][0][0]); // the best ranked player joins him
        Assert.True(MenuSystem.OpenMenuByName("Career"));
        Frames();
        Assert.Equal(coach.TourNum, Helpers.Settings.GetInt("WT_Rank", "Num", -1, false));
        Assert.Contains("\"" + rank + "\"", Shot());
        Open("Main");
    }
}
}
