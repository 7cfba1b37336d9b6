/*
 * Adds the world tour commands to the menu scripting system. TryHandleEvent turns a script keyword
 * into a WorldTourAction id and parses its arguments into the entry. RunItemAction later switches
 * on that id, and most cases pass the whole command to CGame.WorldTour, which reads and writes its
 * arguments. TryHandleText and TryHandleDrag add two display modes, a country flag picture and
 * line drawing. The flag mode keeps static state shared by every handler (a per-Drawable texture
 * map and a lazily built texture cache) plus an instance field naming the display that last took a
 * flag; any keyword, mode or action not known here falls through to the MenuSystem base.
 */
using UnityEngine;

internal partial class WorldTourHandler : MenuSystem {
    /// <summary>
    /// Only ever reset to null here, in the constructor and in ReleaseResources.
    /// </summary>
    internal Drawable LastPanel;
    /// <summary>
    /// The display whose Bounds were last resized to fit a flag; TryHandleDrag uses it to shrink
    /// that display back when another display takes the flag over.
    /// </summary>
    internal MenuEntry LastTextureOwner;
    /// <summary>
    /// Built on the first flag load in TryHandleDrag and dropped by ReleaseResources, so it is null
    /// before any flag is shown and after a release.
    /// </summary>
    private static TextureCache flagCache;

    /// <summary>
    /// The flag drawn through an item's picture (Drawable.dij), or null when the picture shows its
    /// own texture.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Drawable, Texture2D> flagTextures = new System.Collections.Generic.Dictionary<Drawable, Texture2D>();
    /// <summary>
    /// Returns null both for a Drawable never given a flag and for one whose flag was cleared with
    /// SetFlagTexture(image, null), so callers cannot tell the two apart.
    /// </summary>
    private static Texture2D FlagTexture(Drawable image) {
        Texture2D texture;
        flagTextures.TryGetValue(image, out texture);
        return texture;
    }
    /// <summary>
    /// Records the texture in the map and applies it to the picture in one step, so the map and
    /// what the picture shows stay in step; passing null keeps the key with a null value.
    /// </summary>
    private static void SetFlagTexture(Drawable image, Texture2D texture) {
        flagTextures[image] = texture;
        image.dij(texture);
    }
    internal WorldTourHandler() {
        LastPanel = null;
        LastTextureOwner = null;
    }
    /// <summary>
    /// Maps one script keyword to its action id and parses its arguments by one of two paths:
    /// keywords that call ParseArgs or ParseCfgTarget parse on the spot, while those that only set
    /// paramCount leave parsing to the shared loop after the chain. Returns true for every keyword
    /// known here even when arguments are missing; only the logged warning tells of the shortfall.
    /// </summary>
    public override bool TryHandleEvent(MenuItem context, MenuItem.ActionEntry entry, string keyword, string line, ref int pos, Menu parser) {
        int paramCount = 0;    // Number of parameters to read from the script, to check that these are well present.
        int optionalCount = 0;    // Number of parameters to allow failure on.
        bool handled = true;
        // Reset first so that a failure left over from an earlier line cannot trigger the
        // missing-parameter warning for this one.
        EvalContext.ParseOk = true;
        if (keyword == "updatecharsheet") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.UpdateCharSheet;
            // ParseArgs is called with both counts zero, so this keyword is parsed without a fixed
            // number of values.
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 0, 0);
        }
        else if (keyword == "startnewworldtour") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.StartNewWorldTour;
        }
        else if (keyword == "loadplayered") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.LoadPlayerEd;
            paramCount = 3;
        }
        else if (keyword == "getnbplayerfromcountry") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbPlayerFromCountry;
            entry.Args = MenuItem.CreateActionChain(0);
            // Parsed in three parts, a config target and then two values appended with the same -2
            // slot the shared loop uses; RunItemAction reads a string from argument 0 and a player
            // index from argument 1.
            pos = context.ParseCfgTarget(entry.Args, line, pos, parser);
            pos = entry.Args.ParseInto(line, pos, context, parser, -2, false);
            pos = entry.Args.ParseInto(line, pos, context, parser, -2, false);
        }
        else if (keyword == "exportworldtour" || keyword == "importworldtour") {
            // Export and import take no arguments; only the action id differs.
            if (keyword == "exportworldtour") {
                entry.Id = (MenuItem.ActionKind)WorldTourAction.ExportWorldTour;
            }
            else {
                entry.Id = (MenuItem.ActionKind)WorldTourAction.ImportWorldTour;
            }
        }
        else if (keyword == "getplayerrankinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPlayerRankInfo;
            // Ten arguments of which the last five may be left out, so at least five must parse.
            paramCount = 10;
            optionalCount = 5;
        }
        else if (keyword == "get1sthumanrankpage") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetFirstHumanRankPage;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 5, 0);
        }
        else if (keyword == "getplayeractivity") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPlayerActivity;
            paramCount = 7;
        }
        else if (keyword == "getplayerreview") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPlayerReview;
            paramCount = 6;
        }
        else if (keyword == "playnextmatch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.PlayNextMatch;
        }
        else if (keyword == "sliderankedplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SlideRankedPlayer;
            // Slider actions pass ActionKind.SlideCfg instead of None to ParseArgs.
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.SlideCfg, 4, 0);
        }
        else if (keyword == "getnbteamracepage") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbTeamRacePage;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 3, 0);
        }
        else if (keyword == "getnbtournament") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbTournament;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 4, 0);
        }
        else if (keyword == "getdrawindex") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetDrawIndex;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 5, 0);
        }
        else if (keyword == "getnbretiredplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbRetiredPlayer;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 0, 0);
        }
        else if (keyword == "getdrawinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetDrawInfo;
            paramCount = 11;
        }
        else if (keyword == "getdrawslotinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetDrawSlotInfo;
            paramCount = 2;
        }
        else if (keyword == "getrallyforce") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetRallyForce;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 9, 0);
        }
        else if (keyword == "getheadtohead") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetHeadToHead;
            paramCount = 6;
        }
        else if (keyword == "setdrawofplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetDrawOfPlayer;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 7, 0);
        }
        else if (keyword == "slidecountry") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SlideCountry;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.SlideCfg, 0, 0);
        }
        else if (keyword == "gettournamentforweek") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTournamentForWeek;
            // The only on-the-spot ParseArgs call here with a nonzero last count; RunItemAction
            // reads argument 5 only when more than five nodes were parsed.
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 7, 3);
        }
        else if (keyword == "getweektournamentinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetWeekTournamentInfo;
            paramCount = 3;
        }
        else if (keyword == "getweektournamentinfobyslot") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetWeekTournamentInfoBySlot;
            paramCount = 8;
            // Six required, two optional; in RunItemAction the limit at argument 6 falls back to
            // -1 when absent.
            optionalCount = 2;
        }
        else if (keyword == "getdoublepartner") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetDoublePartner;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 4, 0);
        }
        else if (keyword == "canentersingle") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.CanEnterSingle;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 2, 0);
        }
        else if (keyword == "gettoursavinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTourSavInfo;
            paramCount = 3;
        }
        else if (keyword == "loadtour") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.LoadTour;
            paramCount = 1;
        }
        else if (keyword == "savetour") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SaveTour;
            paramCount = 1;
        }
        else if (keyword == "deletetour") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.DeleteTour;
            paramCount = 2;
        }
        else if (keyword == "getskillname") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetSkillName;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "getcoachingvaluename") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetCoachingValueName;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "trainskill") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainSkill;
            paramCount = 3;
        }
        else if (keyword == "trainbody") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainBody;
            paramCount = 3;
        }
        else if (keyword == "trainmental") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainMental;
            paramCount = 3;
        }
        else if (keyword == "trainpractice") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainPractice;
            paramCount = 3;
        }
        else if (keyword == "trainbundle") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainBundle;
            paramCount = 3;
        }
        else if (keyword == "gettrainpartner") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTrainPartner;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 4, 0);
        }
        else if (keyword == "getpotential") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPotential;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 4, 0);
        }
        else if (keyword == "toggleplanning") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TogglePlanning;
            paramCount = 8;
        }
        else if (keyword == "getsponsorinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetSponsorInfo;
            paramCount = 2;
        }
        else if (keyword == "signsponsor") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SignSponsor;
            paramCount = 1;
        }
        else if (keyword == "getaccountinginfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetAccountingInfo;
            paramCount = 5;
        }
        else if (keyword == "gopro") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GoPro;
            paramCount = 1;
        }
        else if (keyword == "getnbtrainer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbTrainer;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "gettrainerinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTrainerInfo;
            paramCount = 4;
            optionalCount = 1;
        }
        else if (keyword == "hirefire") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.HireFire;
            paramCount = 2;
        }
        else if (keyword == "toogleteamwagetravel") {
            // The keyword is matched with this exact spelling, so scripts must write it the same
            // way.
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ToggleTeamWageTravel;
            paramCount = 3;
        }
        else if (keyword == "gettrainingbonus") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTrainingBonus;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 2, 0);
        }
        else if (keyword == "getvolleystyletrainingbonus") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetVolleyStyleTrainingBonus;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "getteamcost") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTeamCost;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "gettacticmalus") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTacticMalus;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 2, 0);
        }
        else if (keyword == "getenergymode") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetEnergyMode;
            paramCount = 3;
        }
        else if (keyword == "gethumantournum") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetHumanTourNum;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "traineravailable") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainerAvailable;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 3, 0);
        }
        else if (keyword == "getcoachinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetCoachInfo;
            paramCount = 1;
        }
        else if (keyword == "getnbplayerlookingforcoach") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbPlayerLookingForCoach;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 2, 0);
        }
        else if (keyword == "recruitplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.RecruitPlayer;
            paramCount = 2;
        }
        else if (keyword == "releaseplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ReleasePlayer;
            paramCount = 2;
        }
        else if (keyword == "buyequipment") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.BuyEquipment;
            paramCount = 2;
        }
        else if (keyword == "getendofgamerankings") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetEndOfGameRankings;
            paramCount = 3;
        }
        else if (keyword == "getendofgameentry") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetEndOfGameEntry;
            paramCount = 4;
        }
        else if (keyword == "getstreakstats") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetStreakStats;
            paramCount = 5;
        }
        else if (keyword == "getplayertalent") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPlayerTalent;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 3, 0);
        }
        else if (keyword == "setcoachquality") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetCoachQuality;
            paramCount = 2;
        }
        else if (keyword == "setdatafornewgame") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetDataForNewGame;
            // Zero skips the shared loop entirely, just as for the keywords that set no count.
            paramCount = 0;
        }
        else if (keyword == "setplayertalent") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetPlayerTalent;
            paramCount = 3;
        }
        else if (keyword == "setplayerstartage") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetPlayerStartAge;
            paramCount = 2;
        }
        else if (keyword == "setplayercountry") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetPlayerCountry;
            paramCount = 2;
        }
        else if (keyword == "setplayername") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetPlayerName;
            paramCount = 2;
        }
        else if (keyword == "getmaxdayinmonth") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetMaxDayInMonth;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "exportranktocsv") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ExportRankToCsv;
            paramCount = 5;
            optionalCount = 1;
        }
        else if (keyword == "exportcharsheettocsv") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ExportCharSheetToCsv;
            paramCount = 1;
        }
        else if (keyword == "exportyearlystattocsv") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ExportYearlyStatToCsv;
            paramCount = 3;
        }
        else if (keyword == "getweeklystat") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetWeeklyStat;
            paramCount = 5;
        }
        else if (keyword == "getplayeryearstat") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPlayerYearStat;
            paramCount = 5;
        }
        else if (keyword == "getpalmares") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetPalmares;
            paramCount = 3;
        }
        else if (keyword == "viewallmatch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ViewAllMatch;
        }
        else if (keyword == "viewnomatch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ViewNoMatch;
        }
        else if (keyword == "viewtogglematch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ViewToggleMatch;
        }
        else if (keyword == "toggleviewmatch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.ToggleViewMatch;
            paramCount = 2;
        }
        else if (keyword == "entermatchscore") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.EnterMatchScore;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 0, 0);
        }
        else if (keyword == "getcacheheadtohead") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetCacheHeadToHead;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 3, 0);
        }
        else if (keyword == "getnbfilteredplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbFilteredPlayer;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 7, 0);
        }
        else if (keyword == "geth2hdetail") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetH2HDetail;
            paramCount = 4;
        }
        else if (keyword == "geth2hmatch") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetH2HMatch;
            paramCount = 3;
        }
        else if (keyword == "getcareeryears") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetCareerYears;
            paramCount = 3;
        }
        else if (keyword == "getnboverallcontract") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbOverallContract;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 0, 0);
        }
        else if (keyword == "getcontractinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetContractInfo;
            paramCount = 2;
        }
        else if (keyword == "swapplayerorder") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SwapPlayerOrder;
            paramCount = 2;
        }
        else if (keyword == "getotherqualies") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetOtherQualies;
            paramCount = 3;
        }
        else if (keyword == "selecttournament") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SelectTournament;
            paramCount = 3;
        }
        else if (keyword == "getnbpastchampions") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetNbPastChampions;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 3, 0);
        }
        else if (keyword == "setactivepickplayer") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.SetActivePickPlayer;
            paramCount = 1;
        }
        else if (keyword == "getrankperyear") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetRankPerYear;
            paramCount = 6;
        }
        else if (keyword == "getseasonendinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetSeasonEndInfo;
            paramCount = 4;
        }
        else if (keyword == "unlock") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.Unlock;
        }
        else if (keyword == "gettour1styear") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTour1stYear;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else if (keyword == "getsortedcountry") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetSortedCountry;
            paramCount = 2;
        }
        else if (keyword == "startschedulerecording") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.StartScheduleRecording;
            // Both one, so the single argument may be missing; RunItemAction empties the edited
            // schedule only when it is.
            paramCount = optionalCount = 1;
        }
        else if (keyword == "gettrainingscheduleinfo") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetTrainingScheduleInfo;
            paramCount = 2;
        }
        else if (keyword == "stopschedulerecording") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.StopScheduleRecording;
            paramCount = 2;
            // The label at argument 1 is optional and defaults to "---" in RunItemAction.
            optionalCount = 1;
        }
        else if (keyword == "renameschedulerecording") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.RenameScheduleRecording;
            paramCount = 2;
        }
        else if (keyword == "trainschedule") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.TrainSchedule;
            paramCount = 3;
            // The third argument may be missing; RunItemAction only tests whether it was given.
            optionalCount = 1;
        }
        else if (keyword == "getequipment3dobjectname") {
            entry.Id = (MenuItem.ActionKind)WorldTourAction.GetEquipment3DObjectName;
            pos = context.ParseArgs(entry, keyword, line, pos, parser, MenuItem.ActionKind.None, 1, 0);
        }
        else {
            // Leaves paramCount at zero so nothing is parsed here, and ParseOk stays true, so no
            // warning is logged before the base handler gets the keyword.
            handled = false;
        }
        // Shared parse for keywords that only set paramCount: a fresh chain is built and values
        // are appended until one fails, so j ends as the count of values that parsed. The line
        // passes if j reaches the required part, paramCount - optionalCount. Example:
        // getplayerrankinfo (10, 5) with six values breaks at j = 6, and 6 >= 5 resets ParseOk;
        // with four values j = 4 stays below 5 and the warning follows.
        if (paramCount != 0) {
            entry.Args = MenuItem.CreateActionChain(0);
            int j;
            for (j = 0; j < paramCount; j++) {
                pos = entry.Args.ParseInto(line, pos, context, parser, -2, false);
                if (!EvalContext.ParseOk) break;
            }
            if (j >= paramCount - optionalCount) EvalContext.ParseOk = true;
        }
        // The item number in the warning is shown one-based, as ItemTotal + 1.
        if (!EvalContext.ParseOk) Debug.LogFormat("warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", keyword, parser.Name, parser.ItemTotal + 1, context.Display.Name);
        // Unknown keywords reach the base only after the warning check, which cannot fire for them
        // because ParseOk was reset and nothing was parsed.
        if (!handled) return base.TryHandleEvent(context, entry, keyword, line, ref pos, parser);
        return true;
    }
    /// <summary>
    /// Adds two text keywords; any other keyword is handed to the base unchanged.
    /// </summary>
    public override bool TryHandleText(MenuItem context, ref string keyword, string line, ref int pos, Menu parser, ref int first, ref int second, ref bool flag) {
        bool handled = true;
        if (keyword == "imageflag") {
            context.Mode = MenuItem.ConsoleMode.ImageFlag;
            // Rewrites the ref keyword and reports not handled, so the base parses the rest of the
            // line as an ordinary image while the item keeps the ImageFlag mode that TryHandleDrag
            // acts on.
            keyword = "image";
            handled = false;
        }
        else if (keyword == "drawlines") {
            context.Mode = MenuItem.ConsoleMode.DrawLines;
            // drawlines always takes exactly three parameters, parsed into Params' slots 0 to 2.
            context.Params.EnsureNodes(2);
            for (int slot = 0; slot < 3; slot++) pos = context.Params.ParseInto(line, pos, context, parser, slot, false);
        }
        else {
            handled = false;
        }
        if (!handled) return base.TryHandleText(context, ref keyword, line, ref pos, parser, ref first, ref second, ref flag);
        return true;
    }
    /// <summary>
    /// Draws items in the two modes set by TryHandleText and passes any other mode to the base. For
    /// ImageFlag it picks a country from the item's parameter, publishes its notes through
    /// CGame.CountryRef, and swaps the flag texture on the item's picture when the country or the
    /// owning display changes, resizing Bounds to the new texture. ImageFlag returns true when the
    /// display's Bounds width is zero and false otherwise.
    /// </summary>
    public override bool TryHandleDrag(MenuItem context, Vector2 origin, ref MenuEntry.DisplayFlags flags, bool refresh, Menu parser) {
        switch (context.Mode) {
        case MenuItem.ConsoleMode.ImageFlag:
            context.Params.ResolveVariables();
            // Clamped into the country table so an out-of-range number shows the first or last
            // country; with 40 entries, 55 becomes 39 and -3 becomes 0.
            int countryIndex = Mathf.Clamp(context.Params.Current.AsInt(false), 0, CGame.WorldTour.EntryCount - 1);
            // When the clamped index is 0, the value is read again as text and, unless it is null
            // or "0", looked up as a country code, so a parameter can name its country by index or
            // by code.
            if (countryIndex == 0) {
                string code = context.Params.Current.AsString(string.Empty, false);
                if (code != null && code != "0") {
                    countryIndex = CGame.WorldTour.FindCountry(code, Draw2.SortOrder.ByCode);
                }
            }
            Draw2.CountryInfo country = CGame.WorldTour.Countries[countryIndex];
            // Set before any texture work, so it is updated even when the item has no picture or
            // returns early below.
            CGame.CountryRef.SetString(country.Notes);

            // Display the flag if available.
            if (context.Display.Image != null) {
                // Holds the width of a texture being dropped, used below as the divisor that turns
                // a display's pixel width back into a factor; it stays 1 when there is nothing to
                // undo.
                float scale = 1f;
                Drawable slot = context.Display.Image;
                // The current flag is kept only when its texture name ends with the country title
                // (ignoring case) and this display still owns the flag; otherwise the old width
                // goes into scale and the texture is cleared so a new one loads below.
                if (FlagTexture(slot) != null) {
                    // Unload textures if we're switching to another flag so that the GC can collect them.
                    if (!FlagTexture(slot).name.EndsWith(country.Title, System.StringComparison.OrdinalIgnoreCase) || (LastTextureOwner != null && LastTextureOwner != context.Display))
                    {
                        // The 0.001 floor keeps the later divisions by scale from dividing by zero
                        // when a texture reports zero width.
                        scale = Mathf.Max(FlagTexture(slot).width, 0.001f);
                        if (FlagTexture(slot) != null) {
                            SetFlagTexture(slot, null);
                        }
                    }
                }
                // A zero Bounds width marks a display that is never resized, so the owner
                // bookkeeping below is skipped for it.
                if (context.Display.Bounds.width != 0f) {
                    // When the flag moves to another display, the previous owner is shrunk back
                    // first, then this display's texture is cleared so it reloads and resizes from
                    // a scale of 1.
                    if (LastTextureOwner != context.Display) {
                        if (LastTextureOwner != null) {
                            // Restore the size.
                            scale = LastTextureOwner.Bounds.width/scale;
                            LastTextureOwner.Bounds.width = scale;
                            LastTextureOwner.Bounds.height = scale;
                        }
                        // Reset so the resize below treats this display's Bounds width as a plain
                        // factor rather than a size scaled for an old texture.
                        scale = 1f;
                        if (FlagTexture(slot) != null) {
                            SetFlagTexture(slot, null);
                        }
                    }
                    LastTextureOwner = context.Display;
                }
                // Loads on first use or after any of the clears above; a texture that already
                // matches country and owner is left alone and no resize happens.
                if (FlagTexture(slot) == null) {
                    if (flagCache == null) {
                        // Static and built lazily, so every handler shares one cache until
                        // ReleaseResources drops it.
                        flagCache = new TextureCache(6);
                    }
                    // The asset path joins "Menu/Art/", the picture's own name and the country
                    // title, so the picture name serves as a prefix for every country's flag.
                    SetFlagTexture(slot, flagCache.Load("Menu/Art/" + slot.Name + country.Title, true));
                    // When no asset exists, the white texture stands in so the picture still has a
                    // texture of known size to resize against.
                    if (FlagTexture(slot) == null) {
                        SetFlagTexture(slot, Texture2D.whiteTexture);
                    }
                    // Displays with zero Bounds width keep whatever size the picture already has.
                    if (context.Display.Bounds.width == 0f) return true;
                    // The item's place is its Offset (Pos) and stays; Bounds holds the picture's
                    // own rectangle inside it.
                    context.Display.Bounds.size -= context.Display.Bounds.position;
                    // Example, with the width taken after the subtraction above: a display 128
                    // wide that last showed a 64-wide flag gives scale 128 / 64 = 2, and a new 64
                    // x 48 flag makes Bounds 128 x 96, keeping the on-screen scale; on a first
                    // load scale is 1, so a Bounds width of 2 doubles the texture's size.
                    scale = context.Display.Bounds.width/scale;
                    context.Display.Bounds.width = FlagTexture(slot).width*scale;
                    context.Display.Bounds.height = FlagTexture(slot).height*scale;
                    // Only the path that resized Bounds adds this flag.
                    flags |= MenuEntry.DisplayFlags.gck;
                }
            }
            if (context.Display.Bounds.width == 0f) return true;
            return false;
        case MenuItem.ConsoleMode.DrawLines:
            // Line drawing is handed whole to CGame.WorldTour together with the item, whose three
            // parameters TryHandleText parsed.
            CGame.WorldTour.DrawLines(context, origin, parser);
            return true;
        default:
            return base.TryHandleDrag(context, origin, ref flags, refresh, parser);
        }
    }
    /// <summary>
    /// Saves the running tour to WT_Current.Sav, switches profile through the base, and reloads
    /// that file only when the switch returns hfa. Both file steps are skipped when
    /// AppConstants.IsEnabled is false and CGameSys.m_Trial is set; skipSave skips only the save,
    /// and the switch result is returned either way.
    /// </summary>
    internal MenuSystem.b SyncCurrentTour(bool skipSave = false) {
        if (!skipSave) {
            if (AppConstants.IsEnabled || !CGameSys.m_Trial) {
                CGame.WorldTour.Save("WT_Current.Sav", Draw2.SaveSlot.Current);
            }
        }
        MenuSystem.b result = base.SwitchProfile(false);
        if (result == MenuSystem.b.hfa) {
            if (AppConstants.IsEnabled || !CGameSys.m_Trial) {
                CGame.WorldTour.Load("WT_Current.Sav", false);
            }
        }
        return result;
    }
    internal void Shutdown() {
        // This handler's resources are released before the base unloads.
        ReleaseResources();
        base.Unload();
    }
    /// <summary>
    /// Clears the shared flag cache so the next flag draw builds a new one, then lets the base
    /// release its menus.
    /// </summary>
    internal void ReleaseResources() {
        LastPanel = null;
        if (flagCache != null) {
            flagCache.Clear();
            flagCache = null;
        }
        base.ReleaseMenus();
    }
    // Executes a specific command defined in this scriptset.
    public override bool RunItemAction(MenuItem context, ref int index, int current, ref bool blocked, ref int wait, MenuItem caller = null) {
        // Each case reads its inputs from command.Args by position, in the order TryHandleEvent
        // parsed them, and many write a result back with a -1 target. Handled actions end by
        // returning false; unknown ids go to the base, whose result is passed on.
        MenuItem.ActionEntry command = context.Actions[index];
        int n;
        switch ((WorldTourAction)command.Id) {
        case WorldTourAction.StartNewWorldTour:
            CGame.WorldTour.StartNewTour(Draw2.MenuScreen.CharSheet);
            break;
        case WorldTourAction.LoadPlayerEd:
            // Argument 0 indexes both the player and its tournament entry; argument 1 is the
            // profile name and argument 2 the sex, which maps to the Female flag only for
            // PlayerSex.Female and to Male for any other value.
            n = command.Args.GetInt(0);
            Player player = CGame.WorldTour.GetPlayer(n);
            TournamentEntry playerEntry = CGame.WorldTour.GetEntrant(n);
            string playerName = command.Args.GetString(1);
            Draw2.PlayerSex sex = (Draw2.PlayerSex)command.Args.GetInt(2);
            // Passed through MenuSystem.Identity first, so LoadEdited, LoadProfile and the
            // settings key all use the same name.
            playerName = MenuSystem.Identity(playerName);
            player.LoadEdited(playerName, sex == Draw2.PlayerSex.Female ? Player.PlayerFlag.Female : Player.PlayerFlag.Male, false);
            player.LoadProfile(playerName, true);
            // Written after loading, so the profile's "Human" setting follows the tour entry.
            Helpers.Settings.SetBool(playerName, "Human", playerEntry.Human);
            break;
        case WorldTourAction.GetNbPlayerFromCountry:
            // Counts the country's players and adds one when the player at argument 1 comes from
            // elsewhere; with 4 players from the country, a player from another gives 5, while a
            // player already from it gives 4.
            int countryId = CGame.WorldTour.FindCountry(command.Args.GetString(0), Draw2.SortOrder.ByCode);
            int playerCount = CGame.WorldTour.CountCountryPlayers(countryId, true, false);
            n = command.Args.GetInt(1);
            if (CGame.WorldTour.GetPlayer(n).Country != countryId) {
                playerCount++;
            }
            command.Args.SetDouble((double)playerCount, -1);
            break;
        case WorldTourAction.ExportWorldTour:
            CGame.WorldTour.ExportTour(false, "WorldTour");
            break;
        case WorldTourAction.ImportWorldTour:
            CGame.WorldTour.ImportTour("WorldTour", true, -1);
            break;
        case WorldTourAction.GetPlayerRankInfo:
            CGame.WorldTour.GetPlayerRankInfo(command);
            break;
        case WorldTourAction.GetFirstHumanRankPage:
            CGame.WorldTour.GetFirstHumanRankPage(command);
            break;
        case WorldTourAction.GetPlayerActivity:
            CGame.WorldTour.GetPlayerActivity(command);
            break;
        case WorldTourAction.GetPlayerReview:
            CGame.WorldTour.GetPlayerReview(command);
            break;
        case WorldTourAction.PlayNextMatch:
            // This action only sets CGame.SaveCheckDone.
            CGame.SaveCheckDone = true;
            break;
        case WorldTourAction.SlideRankedPlayer:
            // index, blocked and wait are passed by ref, so the slide can change the running
            // item's action flow.
            CGame.WorldTour.SlideRankedPlayer(context, ref index, current, ref blocked, ref wait);
            break;
        case WorldTourAction.GetNbTeamRacePage:
            bool displayedOnly = command.Args.GetDouble(1) != 0d;
            // Argument 2 is clamped to 0 or 1 before indexing Pairings.
            TourType raceType = (TourType)Mathf.Clamp(command.Args.GetInt(2), 0, 1);
            int pageCount = 0;
            int pairingCount = CGame.WorldTour.Pairings[(int)raceType].Length;
            for (n = 0; n < pairingCount; n++) {
                int pairedEntrant = CGame.WorldTour.Pairings[(int)raceType][n].BestPos;
                // Unpaired slots (entrant -1) and records no team has filled (no points: the
                // rankings reset a team without points) are never counted. When the second argument
                // is nonzero, entrants whose first competition is not displayed are also skipped.
                if (pairedEntrant == -1 || CGame.WorldTour.Pairings[(int)raceType][n].TotalPoint == 0) {
                    continue;
                }
                if (displayedOnly && !CGame.WorldTour.GetEntrant(pairedEntrant).Compet[0].DisplayFlag) {
                    continue;
                }
                pageCount++;
            }
            command.Args.SetDouble((double)pageCount, -1);
            break;
        case WorldTourAction.GetNbTournament:
            CGame.WorldTour.GetTournamentCount(command);
            break;
        case WorldTourAction.GetDrawIndex:
            CGame.WorldTour.GetDrawIndex(command);
            break;
        case WorldTourAction.GetNbRetiredPlayer:
            command.Args.SetDouble((double)CGame.WorldTour.GetRetiredPlayerCount(), -1);
            break;
        case WorldTourAction.GetDrawInfo:
            CGame.WorldTour.LoadView(command);
            break;
        case WorldTourAction.GetDrawSlotInfo:
            CGame.WorldTour.GetDrawSlotInfo(command);
            break;
        case WorldTourAction.GetRallyForce:
            CGame.WorldTour.GetRallyForce(command);
            break;
        case WorldTourAction.GetHeadToHead:
            string h2hName = command.Args.GetString(0);
            int h2hFirst = command.Args.GetInt(1);
            int h2hSecond = command.Args.GetInt(2);
            // Here the type may also be -1, unlike the 0..1 of the race page count.
            TourType h2hType = (TourType)Mathf.Clamp(command.Args.GetInt(3), -1, 1);
            Draw2.ScheduleKind h2hKind = Draw2.ScheduleKind.Default;
            // A second player of -2 is a special value: it selects ScheduleKind.All and is passed
            // on as -1.
            if (h2hSecond == -2) {
                h2hKind = Draw2.ScheduleKind.All;
                h2hSecond = -1;
            }
            CGame.WorldTour.GetHeadToHead(h2hName, h2hFirst, h2hSecond, h2hType, h2hKind, command);
            break;
        case WorldTourAction.SetDrawOfPlayer:
            CGame.WorldTour.SetDrawOfPlayer(command);
            break;
        case WorldTourAction.SlideCountry:
            CGame.WorldTour.SelectByName(context, ref index, current, ref blocked, ref wait);
            break;
        case WorldTourAction.GetTournamentForWeek:
            // Arguments: 0 week, 1 qualified-only flag, 2 entrant (clamped to -1..EntrantCount -
            // 1), 3 type (clamped to -1..1), 4 start, 5 limit, 6 filter; the limit is -1 unless
            // more than five nodes were parsed.
            int week = command.Args.GetInt(0);
            bool qualifiedOnly = command.Args.GetBool(1);
            int weekEntrant = Mathf.Clamp(command.Args.GetInt(2), -1, CGame.WorldTour.EntrantCount - 1);
            int weekStart = command.Args.GetInt(4);
            int weekLimit = command.Args.NodeCount > 5 ? command.Args.GetInt(5) : -1;
            int weekFilter = command.Args.GetInt(6);
            TourType weekType = (TourType)Mathf.Clamp(command.Args.GetInt(3), -1, 1);
            int qualifiedCount = CGame.WorldTour.BuildQualifiedList(week, qualifiedOnly, weekEntrant, weekType, weekStart, weekLimit, weekFilter);
            // The qualified count is the result, and the week is then also written back into
            // argument 0's node as a float.
            command.Args.SetDouble((double)qualifiedCount, -1);
            ExprNode weekBinding = command.Args.GetNode(0);
            weekBinding.SetFloat((float)week);
            break;
        case WorldTourAction.GetWeekTournamentInfo:
            CGame.WorldTour.ApplyBankSlot(command);
            break;
        case WorldTourAction.GetWeekTournamentInfoBySlot:
            int slotTour = command.Args.GetInt(0);
            int slotWeek = command.Args.GetInt(1);
            int slotIndex = command.Args.GetInt(2);
            int slotLimit = command.Args.NodeCount > 6 ? command.Args.GetInt(6) : -1;
            int slotFilter = command.Args.GetInt(7);
            string slotSection = command.Args.GetString(3);
            bool byCountry = command.Args.GetDouble(4) != 0d;
            TourType slotType = (TourType)Mathf.Clamp(command.Args.GetInt(5), -1, 1);
            // slotWeek is passed by ref, so FindWeekTournament may move it, and the moved week is
            // what goes into CurrentWeek. The returned index picks the entry of SelectedIds2 to
            // store, so it must be a valid index there; FirstOfWeek is true only when it is 0.
            int firstSlot = CGame.WorldTour.FindWeekTournament(slotTour, ref slotWeek, slotIndex, true, slotType, slotLimit, slotFilter);
            Helpers.Settings.SetBool(slotSection, "FirstOfWeek", firstSlot == 0);
            // Assign the week as well.
            Helpers.Settings.SetNumber(slotSection, "CurrentWeek", (double)slotWeek);
            CGame.WorldTour.StoreWeekInfo(CGame.WorldTour.SelectedIds2[firstSlot], slotTour, slotSection, byCountry);
            break;
        case WorldTourAction.GetDoublePartner:
            CGame.WorldTour.GetDoublePartner(command, 0);
            break;
        case WorldTourAction.GetTrainPartner:
            CGame.WorldTour.GetTrainPartner(command, false);
            break;
        case WorldTourAction.CanEnterSingle:
            int singlePlayer = command.Args.GetInt(0);
            int bank = command.Args.GetInt(1);
            bool entered;
            // Only in a started season, and for a bank whose week is the calendar week, can a
            // winning placement count; in every other case the result is true.
            if (CGame.WorldTour.SeasonStarted && CGame.WorldTour.Banks[bank].Week == CGame.WorldTour.Calendar.Week) {
                entered = CGame.WorldTour.HasWinningPlacement(bank, CGame.WorldTour.GetTournamentNumber(singlePlayer, -1), 0);
            }
            else {
                entered = false;
            }
            // The negation is stored, so the result is true unless the player's tournament already
            // has a winning placement in this bank.
            command.Args.SetBool(!entered, -1);
            break;
        case WorldTourAction.GetTourSavInfo:
            CGame.WorldTour.GetTourSaveInfo(command);
            break;
        case WorldTourAction.LoadTour:
        case WorldTourAction.SaveTour:
            int tourSlot = command.Args.GetInt(0);
            // Slot -1 means the current tour file; other slots are padded to two digits, so 3
            // gives "Tour03.sav" and 12 gives "Tour12.sav". Load and save build the same name, so
            // a saved slot can be loaded back.
            string tourFile = tourSlot == -1 ? "WT_Current.Sav" : "Tour" + tourSlot.ToString("D2") + ".sav";
            if ((WorldTourAction)command.Id == WorldTourAction.LoadTour) {
                CGame.WorldTour.Load(tourFile, false);
            } else {
                CGame.WorldTour.Save(tourFile, Draw2.SaveSlot.Current);
            }
            break;
        case WorldTourAction.DeleteTour:
            bool womensTour = command.Args.GetDouble(1) != 0d;
            int deleteSlot = command.Args.GetInt(0);
            // The name is built with ".match" and its extension then swapped, so one slot loses
            // its .match, .sav and .ini files in turn; slot -1 starts from WT_Current.Sav instead.
            // A nonzero argument 1 passes "WTA" to BuildProfilePath.
            string deleteFile = deleteSlot == -1 ? "WT_Current.Sav" : "Tour" + deleteSlot.ToString("D2") + ".match";
            string deletePath = CGameSys.BuildProfilePath(deleteFile, womensTour ? "WTA" : null);
            DataFile.Delete(deletePath);
            deletePath = DataFile.ChangeExtension(deletePath, ".sav");
            DataFile.Delete(deletePath);
            deletePath = DataFile.ChangeExtension(deletePath, ".ini");
            DataFile.Delete(deletePath);
            // Set after every delete, whatever the three Delete calls did.
            Helpers.Settings.SetNumber("WT_Intern", "SavEnoughSpace", 1.0);
            break;
        case WorldTourAction.GetSkillName:
            // The double is truncated to int and then clamped to 0..51 before indexing SkillNames;
            // 2.9 gives 2 and 60 gives 51.
            n = Mathf.Clamp((int)command.Args.GetDouble(0), 0, 51);
            if (command.Args.Current.Section == null) {
                // It means that we are not on a screen, so store the text ourselves.
                string skillName = Localization.GetText(Player.SkillNames[n], true, 0);
                command.Args.Current.SetValue(skillName);
                // Both the node's value and the menu value are set here, since no section will
                // pick the text up.
                MenuSystem.SetMenuValue(command.Args.Current, command.Args.Current.Value, 0f);
            } else {
                command.Args.SetString(Localization.GetText(Player.SkillNames[n], true, 0), -1, false);
            }
            break;
        case WorldTourAction.GetCoachingValueName:
            break;
        case WorldTourAction.TrainSkill:
        case WorldTourAction.TrainBody:
        case WorldTourAction.TrainMental:
        case WorldTourAction.TrainPractice:
        case WorldTourAction.TrainBundle:
            // Arguments: 0 the value trained, 1 the player, 2 the amount; the value is cast to a
            // different type for each action.
            int trainValue = command.Args.GetInt(0);
            int trainPlayer = command.Args.GetInt(1);
            int trainAmount = command.Args.GetInt(2);
            // The SkillKind is the action's offset from TrainSkill, so these five actions must
            // stay consecutive in this order for the recorded kind to line up, e.g. TrainMental
            // maps to 2. Training is recorded before it is applied.
            CGame.WorldTour.RecordTraining((SkillKind)((int)command.Id - (int)WorldTourAction.TrainSkill), trainValue, trainAmount);
            if ((WorldTourAction)command.Id == WorldTourAction.TrainSkill) {
                CGame.WorldTour.TrainSkill(trainPlayer, (AnimationClip2)trainValue, trainAmount, 1f, Draw2.TrainingFocus.None);
            } else if ((WorldTourAction)command.Id == WorldTourAction.TrainBody) {
                CGame.WorldTour.TrainBody(trainPlayer, (Draw2.EventKind)trainValue, trainAmount);
            } else if ((WorldTourAction)command.Id == WorldTourAction.TrainMental) {
                CGame.WorldTour.TrainMental(trainPlayer, (AnimationClip2)trainValue, trainAmount);
            } else if ((WorldTourAction)command.Id == WorldTourAction.TrainPractice) {
                CGame.WorldTour.TrainPractice(trainPlayer, trainValue, trainAmount);
            } else if ((WorldTourAction)command.Id == WorldTourAction.TrainBundle) {
                CGame.WorldTour.TrainBundle(trainPlayer, (Draw2.EventKind)trainValue, trainAmount);
            }
            break;
        case WorldTourAction.GetPotential:
            CGame.WorldTour.GetPotential(command);
            break;
        case WorldTourAction.TogglePlanning:
            CGame.WorldTour.TogglePlanning(command);
            break;
        case WorldTourAction.GetSponsorInfo:
            CGame.WorldTour.GetSponsorInfo(command);
            break;
        case WorldTourAction.SignSponsor:
            // Argument 0 is a player index, turned into a tournament number before signing.
            CGame.WorldTour.SignSponsor(CGame.WorldTour.GetTournamentNumber(command.Args.GetInt(0), -1));
            break;
        case WorldTourAction.GetAccountingInfo:
            CGame.WorldTour.GetAccountingInfo(command);
            break;
        case WorldTourAction.GoPro:
            CGame.WorldTour.GoPro(command);
            break;
        case WorldTourAction.GetNbTrainer:
            CGame.WorldTour.GetTrainerCount(command);
            break;
        case WorldTourAction.GetTrainerInfo:
            CGame.WorldTour.GetTrainerInfo(command);
            break;
        case WorldTourAction.HireFire:
            CGame.WorldTour.HireFire(command);
            break;
        case WorldTourAction.ToggleTeamWageTravel:
            CGame.WorldTour.ToggleTeamWageTravel(command);
            break;
        case WorldTourAction.GetTrainingBonus:
            int bonusIndex = command.Args.GetInt(0);
            StatKind bonusStat = (StatKind)command.Args.GetInt(1);
            // Player and entrant are both looked up from argument 0 with -1; the stat's displayed
            // value becomes the result, formatted with "g".
            Player bonusPlayer = CGame.WorldTour.GetPlayerAt(bonusIndex, -1);
            float bonus = CGame.WorldTour.GetStatValue(bonusPlayer, bonusStat, Draw2.ValueKind.Displayed);
            command.Args.SetString(bonus.ToString("g"), -1, false);
            // We also want to trace the aging year.
            if (bonusStat == StatKind.Aging) {
                TournamentEntry bonusEntry = CGame.WorldTour.GetEntrantAt(bonusIndex, -1);
                CoachRoster.CoachTournament coachSlot = CGame.WorldTour.GetCoachSlot(bonusEntry);
                // CounterAgingCoeff is the coach slot's Momentum plus 0.3 times the player's
                // Talent[13], rounded, e.g. 10 + 0.3 × 20 = 16; NbCounterAgingYear is Pressure
                // with at most one decimal, so 2 gives "2" and 1.5 gives "1.5".
                Helpers.Settings.SetNumber("WT_Intern", "CounterAgingCoeff", (double)Mathf.Round(coachSlot.Momentum + bonusPlayer.Talent[13] * 0.3f));
                Helpers.Settings.SetString("WT_Intern", "NbCounterAgingYear", coachSlot.Pressure.ToString("0.#"));
            }
            break;
        case WorldTourAction.GetVolleyStyleTrainingBonus:
            // Clamped to 0..9 before indexing; the bonus becomes a rounded percentage, e.g. 0.153
            // gives 15.
            int volleyStyle = Mathf.Clamp(command.Args.GetInt(0), 0, 9);
            command.Args.SetDouble((double)Mathf.Round(Draw2.VolleyStyleBonus[volleyStyle] * 100f), -1);
            break;
        case WorldTourAction.GetTeamCost:
            command.Args.SetDouble(0d, -1);
            break;
        case WorldTourAction.GetTacticMalus:
            int tactic = command.Args.GetInt(0);
            int opponentTactic = command.Args.GetInt(1);
            Assert.Check(false, string.Empty);
            command.Args.SetDouble((double)(100f - Draw2.TacticMalus[tactic, opponentTactic] * 100f), -1);
            break;
        case WorldTourAction.GetEnergyMode:
            // Mode 0 puts both sliders at their ends; mode k reads column k - 1 of
            // EnergyModeRatio, row 1 for the first slider and row 0 for the second.
            int energyMode = command.Args.GetInt(0);
            ExprNode firstBinding = command.Args.GetNode(1);
            ExprNode secondBinding = command.Args.GetNode(2);
            ExpressionEvaluator.TableNode slider = firstBinding.Data as ExpressionEvaluator.TableNode;
            if (slider != null) {
                float firstRatio = energyMode != 0 ? Draw2.EnergyModeRatio[1, energyMode - 1] : 1f;
                // Floor(x + 0.5) rounds half up: a ratio of 0.8 gives 80, and mode 0 gives 100. A
                // binding whose data is not a TableNode is left unset.
                slider.Lookup.SetDouble((double)Mathf.Floor(firstRatio * 100f + 0.5f), -1);
            }
            slider = secondBinding.Data as ExpressionEvaluator.TableNode;
            if (slider != null) {
                float secondRatio = energyMode != 0 ? Draw2.EnergyModeRatio[0, energyMode - 1] : 1f;
                // The second slider stores the complement, so a ratio of 0.8 gives (1 - 0.8) × 100
                // = 20, and mode 0 gives 0.
                slider.Lookup.SetDouble((double)Mathf.Floor((1f - secondRatio) * 100f + 0.5f), -1);
            }
            break;
        case WorldTourAction.GetHumanTourNum:
            int humanIndex = command.Args.GetInt(0);
            command.Args.SetDouble((double)CGame.WorldTour.GetTournamentNumber(humanIndex, -1), -1);
            break;
        case WorldTourAction.TrainerAvailable:
            // Argument order is trainer, skill, week, with the skill at 1 read after the week at
            // 2.
            int trainer = command.Args.GetInt(0);
            int trainerWeek = command.Args.GetInt(2);
            SkillKind trainerSkill = (SkillKind)command.Args.GetInt(1);
            command.Args.SetBool(CGame.WorldTour.IsTrainerAvailable(trainer, trainerSkill, trainerWeek), -1);
            break;
        case WorldTourAction.GetCoachInfo:
            CGame.WorldTour.GetCoachInfo(command);
            break;
        case WorldTourAction.GetNbPlayerLookingForCoach:
            CGame.WorldTour.GetPlayersLookingForCoach(command);
            break;
        case WorldTourAction.RecruitPlayer:
            CGame.WorldTour.RecruitPlayer(command);
            break;
        case WorldTourAction.ReleasePlayer:
            CGame.WorldTour.ReleasePlayer(command);
            break;
        case WorldTourAction.BuyEquipment:
            CGame.WorldTour.BuyEquipment(command);
            break;
        case WorldTourAction.GetEndOfGameRankings:
            CGame.WorldTour.GetEndOfGameRankings(command);
            break;
        case WorldTourAction.GetEndOfGameEntry:
            CGame.WorldTour.GetEndOfGameEntry(command);
            break;
        case WorldTourAction.GetStreakStats:
            CGame.WorldTour.GetStreakStats(command);
            break;
        case WorldTourAction.GetPlayerTalent:
            CGame.WorldTour.GetPlayerTalent(command);
            break;
        case WorldTourAction.SetCoachQuality:
            CGame.WorldTour.SetCoachQuality(command);
            break;
        case WorldTourAction.SetDataForNewGame:
            CGame.WorldTour.SetDataForNewGame(Draw2.MenuScreen.CharSheet);
            break;
        case WorldTourAction.SetPlayerTalent:
            CGame.WorldTour.SetPlayerTalent(command);
            break;
        case WorldTourAction.SetPlayerStartAge:
            CGame.WorldTour.SetPlayerStartAge(command);
            break;
        case WorldTourAction.SetPlayerCountry:
            CGame.WorldTour.SetPlayerCountry(command);
            break;
        case WorldTourAction.SetPlayerName:
            CGame.WorldTour.SetPlayerName(command);
            break;
        case WorldTourAction.GetMaxDayInMonth:
            CGame.WorldTour.GetMaxDayInMonth(command);
            break;
        case WorldTourAction.ExportRankToCsv:
            CGame.WorldTour.ExportRankToCsv(command);
            break;
        case WorldTourAction.ExportCharSheetToCsv:
            CGame.WorldTour.ExportCharSheetToCsv(command);
            break;
        case WorldTourAction.ExportYearlyStatToCsv:
            CGame.WorldTour.ExportYearlyStatToCsv(command);
            break;
        case WorldTourAction.GetWeeklyStat:
            CGame.WorldTour.GetWeeklyStat(command);
            break;
        case WorldTourAction.GetPlayerYearStat:
            CGame.WorldTour.GetPlayerYearStat(command);
            break;
        case WorldTourAction.GetPalmares:
            CGame.WorldTour.GetPalmares(command);
            break;
        case WorldTourAction.ViewAllMatch:
            CGame.WorldTour.SetMatchView(Draw2.ListKind.All, null);
            break;
        case WorldTourAction.ViewNoMatch:
            CGame.WorldTour.SetMatchView(Draw2.ListKind.None, null);
            break;
        case WorldTourAction.ViewToggleMatch:
            CGame.WorldTour.SetMatchView(Draw2.ListKind.Toggle, null);
            break;
        case WorldTourAction.ToggleViewMatch:
            CGame.WorldTour.ToggleViewMatch(command);
            break;
        case WorldTourAction.EnterMatchScore:
            CGame.WorldTour.EnterMatchScore(command);
            break;
        case WorldTourAction.GetCacheHeadToHead:
            CGame.WorldTour.GetCachedHeadToHead(command);
            break;
        case WorldTourAction.GetH2HDetail:
            CGame.WorldTour.GetH2HDetail(command);
            break;
        case WorldTourAction.GetH2HMatch:
            CGame.WorldTour.GetH2HMatch(command);
            break;
        case WorldTourAction.GetCareerYears:
            CGame.WorldTour.GetCareerYears(command);
            break;
        case WorldTourAction.GetNbOverallContract:
            CGame.WorldTour.GetOverallContractCount(command);
            break;
        case WorldTourAction.GetContractInfo:
            CGame.WorldTour.GetContractInfo(command);
            break;
        case WorldTourAction.SwapPlayerOrder:
            CGame.WorldTour.SwapPlayerOrder(command);
            break;
        case WorldTourAction.GetOtherQualies:
            CGame.WorldTour.ApplyPlannedSlot(command);
            break;
        case WorldTourAction.SelectTournament:
            CGame.WorldTour.ApplyPlannedRace(command);
            break;
        case WorldTourAction.GetNbPastChampions:
            CGame.WorldTour.GetPastChampionCount(command);
            break;
        case WorldTourAction.SetActivePickPlayer:
            int pickTimeout = command.Args.GetInt(0);
            // Zero means the default of 60; any other value, negative included, is passed on as
            // seconds.
            if (pickTimeout == 0) {
                pickTimeout = 60;
            }
            CGame.WorldTour.SetPickTimeout(Draw2.TimeUnit.Seconds, pickTimeout);
            break;
        case WorldTourAction.GetRankPerYear:
            CGame.WorldTour.GetRankPerYear(command);
            break;
        case WorldTourAction.GetSeasonEndInfo:
            CGame.WorldTour.GetSeasonEndInfo(command);
            break;
        case WorldTourAction.Unlock:
            // Unlock does nothing unless MenuSystem allows it.
            if (MenuSystem.IsLatestBuild) {
                CGame.WorldTour.Unlock(false);
            }
            break;
        case WorldTourAction.GetTour1stYear:
            // Clamped to 0 or 1; when that tour's players are not loaded yet, the tours are reset,
            // loaded from ini files and applied before FirstYears is read.
            int tourIndex = Mathf.Clamp(command.Args.GetInt(0), 0, 1);
            if (CGame.WorldTour.TourPlayers[tourIndex] == null) {
                CGame.WorldTour.ResetTours();
                CGame.WorldTour.LoadIni(Helpers.IsWomensTour(tourIndex), true, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini");
                CGame.WorldTour.ApplyTour(!Helpers.IsWomensTour(tourIndex), false, true);
            }
            command.Args.SetDouble((double)CGame.WorldTour.FirstYears[tourIndex], -1);
            break;
        case WorldTourAction.GetSortedCountry:
            CGame.WorldTour.GetSortedCountry(command);
            break;
        case WorldTourAction.GetNbFilteredPlayer:
            CGame.WorldTour.GetFilteredPlayerCount(command);
            break;
        case WorldTourAction.StartScheduleRecording:
            CGame.WorldTour.Panel = Draw2.PanelMode.Recording;
            // With no argument the edited schedule is emptied before recording; with one it keeps
            // its entries, so recording goes on from them.
            if (command.Args.NodeCount == 0) {
                CGame.WorldTour.EditedSchedule.EntryCount = 0;
            }
            break;
        case WorldTourAction.GetTrainingScheduleInfo:
            IniFile.IniSection infoSection = Helpers.Settings.GetSection(command.Args.GetString(0), true, true);
            // Capped at 19 from above only; a negative index selects the edited schedule rather
            // than a staff slot, and 25 becomes 19.
            int infoIndex = Mathf.Min(19, command.Args.GetInt(1));
            int totalHour;
            int totalXp;
            Draw2 infoData = CGame.WorldTour;
            TrainingSchedule infoSchedule = infoIndex < 0 ? infoData.EditedSchedule : infoData.Coaches[0].Staff[infoIndex];
            infoSection.SetString("Name", infoSchedule.Label, Helpers.Settings);
            infoSection.SetNumber("NbStep", (double)infoSchedule.EntryCount, Helpers.Settings);
            // BuildSummary fills totalHour and totalXp through out parameters, so the two totals
            // can only be written after it.
            infoSection.SetString("HelpText", infoSchedule.BuildSummary(out totalHour, out totalXp), Helpers.Settings);
            infoSection.SetNumber("TotalHour", (double)totalHour, Helpers.Settings);
            infoSection.SetNumber("TotalXP", (double)totalXp, Helpers.Settings);
            break;
        case WorldTourAction.StopScheduleRecording:
            Draw2 stopData = CGame.WorldTour;
            int stopIndex = Mathf.Min(19, command.Args.GetInt(0));
            // The label defaults to "---" when the optional second argument is missing. A negative
            // index stores nothing: the panel just returns to idle and the edited schedule stays
            // as it is.
            string stopLabel = command.Args.NodeCount > 1 ? command.Args.GetString(1) : "---";
            if (stopIndex >= 0) {
                TrainingSchedule stopSchedule = stopData.Coaches[0].Staff[stopIndex];
                // Copied before the label is set, so the label given here is the one kept,
                // whatever CopyFrom brings over.
                stopSchedule.CopyFrom(stopData.EditedSchedule);
                stopSchedule.Label = stopLabel;
            }
            CGame.WorldTour.Panel = Draw2.PanelMode.Idle;
            break;
        case WorldTourAction.RenameScheduleRecording:
            Draw2 renameData = CGame.WorldTour;
            int renameIndex = Mathf.Min(19, command.Args.GetInt(0));
            // Same index rule as the info action: a negative index renames the schedule being
            // edited.
            TrainingSchedule renameSchedule = renameIndex < 0 ? renameData.EditedSchedule : renameData.Coaches[0].Staff[renameIndex];
            renameSchedule.Label = command.Args.GetString(1);
            break;
        case WorldTourAction.TrainSchedule:
            int scheduleIndex = Mathf.Min(19, command.Args.GetInt(0));
            int schedulePlayer = command.Args.GetInt(1);
            // The third argument's value is never read; only whether it was given is passed on.
            CGame.WorldTour.TrainSchedule(schedulePlayer, scheduleIndex, (command.Args.NodeCount > 2));
            break;
        case WorldTourAction.GetEquipment3DObjectName:
            // Clamped to 0..20; "<null>" is stored when there is no coach center or the slot has
            // no m_On object.
            int equipmentIndex = Mathf.Clamp(command.Args.GetInt(0), 0, 20);
            CCoachCenter coachCenter = CGame.CoachCenter;
            command.Args.SetString((coachCenter != null && coachCenter.m_Equipment[equipmentIndex].m_On != null) ? coachCenter.m_Equipment[equipmentIndex].m_On.name : "<null>", -1, false);
            break;
        default:
            return base.RunItemAction(context, ref index, current, ref blocked, ref wait, caller);
        }
        return false;
    }
}
