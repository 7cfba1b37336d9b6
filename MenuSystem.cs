/*
 * Runs a data-driven menu system. Menus loaded from .menu files sit in the static Menus array, and
 * one of them is current. A chain of menus leads to the current one: Next points toward the parent
 * and Previous toward the child. Each frame, ProcessMenus calls UpdateMenus, which turns input
 * into cursor steps through StepCursor or into item activations through ExecuteItems; ExecuteItems
 * hands each action of an item to RunItemAction. RenderMenus draws the chain through DrawMenuTree
 * and hosts the IMGUI text field used while editing. Almost all state is static and shared, so
 * CurrentMenu, FocusedMenu, TraversalMenu and CurrentItem are changed through OpenMenu, GoBack and
 * StepCursor to keep them consistent. Initialize loads the menus and tracked settings the other
 * members read, and ReleaseMenus clears them again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using ItemFlags = MenuItem.ItemFlags;
using ItemKind = MenuItem.ItemKind;
using ActionKind = MenuItem.ActionKind;
using ActionEntry = MenuItem.ActionEntry;
using SlideKind = MenuItem.SlideKind;
using MenuFlags = Menu.MenuFlags;
using LoadFlags = Menu.LoadFlags;
using IniEntry = IniFile.IniEntry;
using IniSection = IniFile.IniSection;
using SettingHandle = CGameSys.SettingHandle;

public partial class MenuSystem
{
    /// <summary>
    /// RunItemAction case 102 puts this text in front of the action's value, and
    /// CheckVersionCoroutine does not send a player name that starts with it.
    /// </summary>
    public const string FakePrefix = "[Fake] ";
    /// <summary>
    /// Size of EditSlots. BuildEditSlots asserts that EditSlotCount stays below it, and the encrypt
    /// and decrypt cases also use it as the 32-bit shift for the key halves.
    /// </summary>
    public const int MaxEditSlots = 32;
    public const string BaseUrl = "https://www.vendor.example/";
    /// <summary>
    /// Base used to split numbers into decimal digits for numbered keys. It also sizes PendingCalls
    /// to 11 entries, weights refresh-rate differences in BuildResolutionList, sets the default
    /// count in case 55 and sets how many joystick axes WaitForAxisCoroutine scans.
    /// </summary>
    private const int Radix = 10;

    /// <summary>
    /// Set by the constructor and again by Initialize. Static members reach the virtual hooks
    /// through it (RunItemAction, ExitMenuBack, SwitchProfile, CanContinue), so an instance must
    /// exist before any menu is processed.
    /// </summary>
    public static MenuSystem Instance;
    /// <summary>
    /// Cleared each time DrawMenuTree draws the current menu.
    /// </summary>
    public static bool ItemHeld;
    /// <summary>
    /// True only while GoBack reopens the parent menu, so code running inside that OpenMenu call
    /// can tell a return from a fresh open.
    /// </summary>
    public static bool IsSwitchingMenu;
    /// <summary>
    /// Set when Tab goes down during UpdateMenus and cleared at the start of every update.
    /// IsInputPressed uses it to cancel an Alt binding that would otherwise fire on release.
    /// </summary>
    public static bool TabPressed;
    /// <summary>
    /// Back request for the current update. It is copied from ActionPressedNext and can also be set
    /// by the glc input, by the menu timeout or by Escape in the edit field; EndEdit treats it as a
    /// cancel.
    /// </summary>
    public static bool ActionPressed;
    /// <summary>
    /// Carries a back request into the next UpdateMenus, which moves it into ActionPressed and
    /// clears it.
    /// </summary>
    public static bool ActionPressedNext;
    public static BigText DefaultFont;
    public static BigText ActiveFont;
    public static GUIStyle LabelStyle;
    public static int PageIndex;
    /// <summary>
    /// Index into Resolutions and ResolutionNames of the selected video mode. BuildResolutionList
    /// sets it to the closest match to the screen, cases 100 and 101 step it, and it is stored
    /// under VideoMode/CurrentMode.
    /// </summary>
    public static int VideoModeIndex;
    /// <summary>
    /// Number of used entries in Menus, counting the global Menus[0]. Every search loop stops at
    /// this count, not at Menus.Length.
    /// </summary>
    public static int MenuCount;
    /// <summary>
    /// Direction given to pointer activations, from -1 to 1. While it is 0, a pointer press only
    /// requests a hover refresh and activates nothing. RenderMenus resets it on a hover refresh and
    /// picks the arrow cursors from it.
    /// </summary>
    public static int HoldStep;
    /// <summary>
    /// Folder passed to Initialize, with a trailing slash added. The MenuList file and the .menu
    /// files are read from it.
    /// </summary>
    public static string MenuFolder;
    public static string ArrowRightGlyph;
    public static string ArrowLeftGlyph;
    public static string ArrowDownGlyph;
    public static string ArrowUpGlyph;
    public static BigText FontList;
    /// <summary>
    /// Last pointer position read from CustomGui. A change makes UpdateMenus refresh the hover, and
    /// RenderMenus draws the software cursor at this position plus CursorRect.
    /// </summary>
    public static Vector2 VirtualMousePos;
    /// <summary>
    /// Analog position that ComputeSliderValue uses in place of stepping on items flagged hcu. -1
    /// means no axis is driving it, and DrawMenuTree, ClearAxisOverride and every non-pointer input
    /// in UpdateMenus reset it to -1.
    /// </summary>
    public static float AxisOverride;
    public static Drawable CursorSprite;
    /// <summary>
    /// Item whose display shows the text for the hovered item. StepCursor and UpdateMenus pass it
    /// the current item's alternate text, and OpenMenu clears its help state and then sets it to
    /// null.
    /// </summary>
    public static MenuItem ActiveEditor;
    /// <summary>
    /// Global item named DrawFps, found by Initialize in Menus[0]; it stays null when Global.Def
    /// has no such item.
    /// </summary>
    public static MenuItem FpsItem;
    /// <summary>
    /// Selected item of the deepest active menu. StepCursor, OpenMenu, ReplaceSubMenu and the
    /// select-by-name cases keep it equal to TraversalMenu.ActiveItems[0].
    /// </summary>
    public static MenuItem CurrentItem;
    public static MenuItem PendingItem;
    public static MenuItem PreviousItem;
    /// <summary>
    /// Initialize assigns these four from the Menus[0] items whose names start with Arrow followed
    /// by Left, Right, Up or Down.
    /// </summary>
    public static MenuItem ArrowLeftItem;
    public static MenuItem ArrowRightItem;
    public static MenuItem ArrowUpItem;
    public static MenuItem ArrowDownItem;
    /// <summary>
    /// Working text of the active edit. CycleFileValue also leaves the name it chose here.
    /// </summary>
    public static string EditedText;
    /// <summary>
    /// Menu whose five FallbackScales are mirrored into the persistent variables. It is set through
    /// SetFocusedMenu so the two stay in step, except in RebuildMenuFonts and UpdateMenus, which
    /// assign it directly.
    /// </summary>
    public static Menu FocusedMenu;
    /// <summary>
    /// Innermost open menu, the one that takes input. Null means no menu is open, and the next
    /// UpdateMenus then opens the main menu.
    /// </summary>
    public static Menu CurrentMenu;
    /// <summary>
    /// Menu remembered by case 49 before it closes all menus, and reopened and cleared by case 50.
    /// </summary>
    public static Menu SavedMenu;
    /// <summary>
    /// Menu whose FirstItemIndex StepCursor moves. It is CurrentMenu or an inline submenu entered
    /// from it, and each entered submenu points back to its parent through SubMenus[0].
    /// </summary>
    public static Menu TraversalMenu;
    /// <summary>
    /// Menu named Crash, which DrawCrashOverlay draws; it is null when no such menu was loaded.
    /// </summary>
    public static Menu CrashMenu;
    /// <summary>
    /// All loaded menus. Index 0 holds the Global.Def definitions and the five persistent
    /// variables, and the menu files follow from index 1.
    /// </summary>
    public static Menu[] Menus;
    /// <summary>
    /// OpenMenu sets it to 2, and UpdateMenus lowers it by one at the start of each update.
    /// Non-pointer inputs are skipped while it is 2 or more, and DrawMenuTree plays the
    /// hover-selection sound only when it is 0.
    /// </summary>
    public static int InputCooldown;
    /// <summary>
    /// Request to recompute the hover state. RenderMenus consumes it and sets HoldStep back to 0 at
    /// the same time.
    /// </summary>
    public static bool ForceHoverRefresh;
    public static bool PendingRefresh;
    /// <summary>
    /// When set, DrawMenuTree clears it after drawing and tries to select the hovered item through
    /// TrySelectItem.
    /// </summary>
    public static bool PendingActivation;
    public static bool ShowHelp;
    /// <summary>
    /// True while a binding coroutine waits for a key or axis. UpdateMenus does not read the
    /// pointer during that time.
    /// </summary>
    public static bool IsWaitingInput;
    /// <summary>
    /// Reentry guard for ProcessMenus. It is also cleared when running the back item reports that
    /// processing should stop, and BeginEdit asserts that it is set.
    /// </summary>
    public static bool IsRunning;
    /// <summary>
    /// True from BeginEdit until EndEdit finds the edit done. RenderMenus draws the text field
    /// while it is set, and UpdateMenus gives the menu no other input.
    /// </summary>
    public static bool IsEditing;
    /// <summary>
    /// While set, UpdateMenus returns after the back handling, and RenderMenus draws no menu
    /// cursor. The binding coroutines hold it for as long as they wait.
    /// </summary>
    public static bool InputLocked;
    /// <summary>
    /// True while DrawMenuTree draws CurrentMenu itself. TrySelectItem refuses to act while any
    /// other menu is being drawn.
    /// </summary>
    public static bool IsCurrentMenu;
    /// <summary>
    /// True during drawing. It guards RenderMenus against reentry, and OpenMenu saves and restores
    /// it around its own layout draw.
    /// </summary>
    public static bool IsRendering;
    /// <summary>
    /// When set, the next UpdateMenus only clears it and returns false without handling input.
    /// </summary>
    public static bool SkipFrame;
    /// <summary>
    /// DrawMenuTree clears it at the start of each draw and case 109 sets it; while it is set,
    /// RenderMenus draws no menu cursor.
    /// </summary>
    public static bool HideCursor;
    /// <summary>
    /// In dev mode, a set flag makes the next UpdateMenus reload the current menu with
    /// LoadFlags.git and end that update.
    /// </summary>
    public static bool PendingFocus;
    public static bool FlagUnused;
    public static bool FlagReserved;
    /// <summary>
    /// While false, DrawMenuTree and UpdateMenuLayout clear the screen even for menus flagged hzg.
    /// </summary>
    public static bool CanShowGui;
    /// <summary>
    /// Set by OpenMenu when the current menu or one of its ancestors along Next carries hyz.
    /// </summary>
    public static bool IsInMenuGroup;
    /// <summary>
    /// Set by the quit action just before cleanup runs.
    /// </summary>
    public static bool ExitRequested;
    /// <summary>
    /// Set when the edit field loses keyboard focus, for example to a click. The following
    /// UpdateMenus handles it like a pointer press on the menu it has gone back to.
    /// </summary>
    public static bool ReopenEditor;
    /// <summary>
    /// Read from Menu/HardwareCursor by Initialize and changed by case 19. When it is true, the OS
    /// cursor is shown and CursorDraw is not drawn.
    /// </summary>
    public static bool UseHardwareCursor;
    /// <summary>
    /// True for the duration of each OpenMenu call, and cleared on each of its return paths.
    /// </summary>
    public static bool IsSwitching;

    // cursor sprites
    public static Drawable CursorDraw;
    public static Drawable CursorLeftDraw;
    public static Drawable CursorRightDraw;
    public static Drawable CursorUpDraw;
    public static Drawable CursorDownDraw;

    /// <summary>
    /// Tracked ini entries created by Initialize. SlideSetting receives each slider's value before
    /// the slider changes it, and the four border settings receive the clip rectangle from
    /// UpdateMenuLayout.
    /// </summary>
    public static SettingHandle HelpSetting;
    public static SettingHandle CaretXSetting;
    public static SettingHandle CaretYSetting;
    public static SettingHandle ItemXSetting;
    public static SettingHandle ItemYSetting;
    public static SettingHandle SlideSetting;
    public static SettingHandle BorderLeftSetting;
    public static SettingHandle BorderRightSetting;
    public static SettingHandle BorderTopSetting;
    public static SettingHandle BorderBottomSetting;

    /// <summary>
    /// Parameters whose value a binding coroutine may put back; CancelPendingEdit writes
    /// PendingEditText into it and then clears it.
    /// </summary>
    public static EvalContext PendingEdit;
    public static string SavedTitle;
    public static string SavedSubtitle;
    public static string PendingEditText;
    /// <summary>
    /// Action that is auto-repeating in IsInputPressed, or -1 after a fresh press. Only a match
    /// selects the short 0.1 s repeat delay.
    /// </summary>
    public static int LastPressedIndex;
    /// <summary>
    /// Nonzero once OpenMenu has run OnCustomInit outside a menu group. On idle updates UpdateMenus
    /// adds the frame time to it; otherwise it is held at 1 until a close or a blocking menu sets
    /// it to 0.
    /// </summary>
    public static int PauseFrames;
    /// <summary>
    /// Game time of the last accepted press. Setting it in the future, as OpenMenu and the binding
    /// coroutines do, delays the next press or repeat by that much.
    /// </summary>
    public static double LastInputTime;
    /// <summary>
    /// Real time that the menu timeout in UpdateMenus counts from. OpenMenu and case 62 reset it.
    /// </summary>
    public static double LastTimeTick;
    /// <summary>
    /// Number of filled entries at the front of EditSlots.
    /// </summary>
    public static int EditSlotCount;
    /// <summary>
    /// Time scale saved by OpenMenu when it freezes time. It is put back when the menus close or a
    /// blocking menu opens.
    /// </summary>
    public static float SavedTimeScale;
    /// <summary>
    /// Cursor rectangle relative to the pointer. Initialize sets it to a square from -16 to 16 on
    /// both axes.
    /// </summary>
    public static Rect CursorRect;
    /// <summary>
    /// 3D object shown for the hovered item. RefreshHoverCursor hides the previous one before it
    /// shows the next, so only this reference is ever shown by it.
    /// </summary>
    public static C3dMenuObject Menu3D;

    private static string[] ResolutionNames;        // list of all resolutions
    /// <summary>
    /// Parallel to ResolutionNames: the same index gives the mode and its display name.
    /// </summary>
    private static Resolution[] Resolutions;
    private static bool EditInMenu;                  // text is edited in a dedicated menu
    private static bool FocusPending;                // text field must get the focus
    private static bool EditDone;                    // edit acknowledged
    /// <summary>
    /// Item whose Display receives the edited text: the Edit item of the edit menu, or the
    /// activated item itself when editing inline.
    /// </summary>
    private static MenuItem EditItem;
    public static MenuEntry EditedItemData;
    /// <summary>
    /// Action whose parameters receive the final text in EndEdit, and whose current entry is
    /// restored on an inline cancel.
    /// </summary>
    private static ActionEntry EditAction;
    private static string EditOriginalValue;         // value restored on cancel
    /// <summary>
    /// Maximum text length, taken from the action's first parameter. RenderMenus cuts longer input.
    /// </summary>
    private static int EditMaxLength;
    /// <summary>
    /// Colour of the edit field's text and caret in RenderMenus.
    /// </summary>
    public static Color TextColor;
    public static Vector2 EditOrigin;                // text paste position
    /// <summary>
    /// Game time when BeginEdit started. In the single-line field, Enter is ignored until 0.5 s
    /// after it.
    /// </summary>
    private static double EditStartTime;

    /// <summary>
    /// Menu that UpdateMenus opens when none is open. Going back from it at the root commits edits
    /// and runs cleanup through ExitMenuBack.
    /// </summary>
    public static string MainMenuName = "Main";
    /// <summary>
    /// Optional second folder that Initialize scans for .menu files after MenuFolder.
    /// </summary>
    public static string ExtraMenuFolder = null;
    /// <summary>
    /// Outcome of the last CheckVersionCoroutine. It stays true until a check completes with a
    /// result other than hfu.
    /// </summary>
    public static bool IsLatestBuild = true;
    public static bool InitialFlag = true;
    public static CursorInfo CursorInfoA = default(CursorInfo);
    public static CursorInfo CursorInfoB = default(CursorInfo);
    public static TextStyle ItemSettingsA = new TextStyle();
    public static TextStyle ItemSettingsB = new TextStyle();
    /// <summary>
    /// Number of consecutive drawn frames with a slider item under the cursor. RenderMenus shows
    /// the directional cursor only from the second such frame onward.
    /// </summary>
    public static int HoverCount = 0;
    /// <summary>
    /// Shared pseudo-item whose text Initialize sets to Apply. Its hcf flag marks unsaved edits,
    /// which also stops input bindings from reloading; case 8 runs it after rebuilding the edit
    /// slots.
    /// </summary>
    public static MenuItem ScratchItem = new MenuItem(null);
    /// <summary>
    /// Cleared at the start of each DrawMenuTree and by closing. DrawMenuTree sets it when the
    /// drawn root hides the background and has no image passing die(Drawable.a.hvn).
    /// </summary>
    public static bool IsMenuActive = true;
    /// <summary>
    /// Area of the last pointer activation. A pointer move outside it requests a hover refresh;
    /// DrawMenuTree copies ClickAreaNext into it after a hover selection.
    /// </summary>
    public static Rect ClickArea = default(Rect);
    public static Rect ClickAreaNext = default(Rect);
    public static Rect HoverArea = default(Rect);
    public static Rect FocusArea = default(Rect);
    public static string[] KnownFolders = new string[] { "Data", "Doc", "Music" };
    /// <summary>
    /// Refers to the same array as KnownFolders, so a change to an element through either name
    /// shows in both.
    /// </summary>
    public static string[] KnownFolderAliases = KnownFolders;
    /// <summary>
    /// Frame number of the last axis-driven slider change, or 0. A nonzero value removes the repeat
    /// delay for the first input and limits the sound to one axis change per frame; UpdateMenus
    /// resets it when the pointer fires nothing.
    /// </summary>
    public static int AxisFrame = 0;
    /// <summary>
    /// Filled from index 0 up to EditSlotCount by BuildEditSlots, and read by CommitEditSlots and
    /// the change check in ExecuteItems.
    /// </summary>
    public static EditSlot[] EditSlots = ArrayFactory.bwx<EditSlot>(MaxEditSlots);
    /// <summary>
    /// One deferred call per CallDepth, from 0 to 10. UpdateMenus resumes them starting from the
    /// deepest active one.
    /// </summary>
    private static PendingCall[] PendingCalls = ArrayFactory.bwx<PendingCall>(Radix + 1);
    /// <summary>
    /// Copy of LastInputTime taken when an Alt binding goes down. The release counts only if
    /// LastInputTime has not moved more than 0.1 s past it in the meantime.
    /// </summary>
    private static double ShiftTime = 0d;
    /// <summary>
    /// Scratch buffer reused by SaveNumberedEntry and emptied before each use.
    /// </summary>
    private static TextBuilder TextBuffer = new TextBuilder();
    /// <summary>
    /// Set by CheckVersionCoroutine before each request and sent as the email parameter in
    /// hexadecimal.
    /// </summary>
    public static uint UserHash = 0u;
    /// <summary>
    /// When not null, CheckVersionCoroutine reads the stored trial code from PlayerPrefs. In trial
    /// builds with mode hfq it also decides whether a new code is requested.
    /// </summary>
    public static string TrialCode = null;
    /// <summary>
    /// Ten rows of five scales, one row per CallDepth. Case 60 saves the caller's scales here
    /// around a call to another item's actions.
    /// </summary>
    private static readonly float[][] SavedVariables = ArrayFactory.bwy<float>(10, 5);
    private static int CallDepth = 0;               // prevents infinite recursive calls
    /// <summary>
    /// Fifteen reusable format arguments for case 96. They are reset before each use and filled
    /// from parameter 1 onward.
    /// </summary>
    public static readonly string[] FormatArgs = new string[15];
    /// <summary>
    /// Started by Initialize and read for the menu load log line.
    /// </summary>
    public static ir LoadTimer = new ir();
    public static MenuLayer hie;                    // screen layer last set by UpdateMenuLayout
    public static CursorMode hja;                   // current cursor mode
    public static bool hit;                         // NeverGetFullVersion seen: no trial prompt

    /// <summary>OpenMenu options; hfg, the default, plays the sound, resets the edit slots and exits the current menu.</summary>
    [Flags]
    public enum MenuOpenFlags
    {
        hfb = 1,            // play the enter sound
        hfc = 2,            // reset the edit slots of the new menu
        hfd = 4,            // run OnExit of the current menu
        hfe = 8,            // silent
        hff = 16,           // the new menu becomes a group root (hyz)
        hfg = hfb | hfc | hfd
    }

    /// <summary>Cursor modes; 0 locks the cursor.</summary>
    public enum CursorMode
    {
        hfm = 1,            // menu cursor (OS cursor only with UseHardwareCursor)
        hfo = 3             // free OS cursor (visible when windowed)
    }

    /// <summary>Result of SwitchProfile.</summary>
    public enum b
    {
        hey,                // profile unchanged
        hez,                // new profile file created
        hfa                 // switched and reloaded
    }

    /// <summary>CheckNewBuild modes: hfp checks at most every 3 days, hfr every 7, hfq always.</summary>
    public enum VersionCheckMode { hfp, hfq, hfr }

    /// <summary>CheckNewBuild status: 0 latest build, 1 a newer build exists.</summary>
    public enum VersionResult
    {
        hfs = -2,           // server refused (modes hfq and hfr)
        hft = -1,           // incomplete reply
        hfu = 0,            // latest build
        hfv = 2             // server refused (mode hfp)
    }

    /// <summary>RequestKey status, in the same numbers as KeyRequestCoroutine's (1 invalid, 3 bad reply, 4 waiting).</summary>
    public enum KeyResult
    {
        hfw = -1,           // no key file
        hfx = 0,            // key accepted, locked menus reloaded
        hfz = 2             // key refused
    }

    /// <summary>
    /// Snapshot of one editable entry taken by BuildEditSlots. Text entries keep PendingText and
    /// Text; numeric entries have a null PendingText and keep Value.
    /// </summary>
    public class EditSlot
    {
        /// <summary>
        /// Null for a numeric entry. Otherwise it is the text that CommitEditSlots writes back.
        /// </summary>
        public string PendingText;
        public IniEntry Entry;
        public string Text;
        public double Value;
    }

    private partial class PendingCall
    {
        /// <summary>
        /// Arguments to resume ExecuteItems with: the slot, the masked filter, the item, the
        /// origin, the direction and the index of the first action still to run.
        /// </summary>
        public ActivationSlot hfj;
        public ItemFlags gep;
        public MenuItem Item;
        public MenuItem Origin;
        public int Direction;
        public int ItemIndex;

        /// <summary>
        /// An entry counts as pending while Item is set; Clear only drops Item and leaves the other
        /// fields as they were.
        /// </summary>
        public bool Active()
        {
            return Item != null;
        }

        public void Clear()
        {
            Item = null;
        }
    }

    public struct CursorInfo
    {
        public Vector2 Pos;
        public string fyc;          // the glyph drawn at Pos
    }

    /// <summary>
    /// Resets the shared static state to an empty, closed state with no menus loaded and makes this
    /// object the Instance. Loading is left to Initialize.
    /// </summary>
    public MenuSystem()
    {
        SavedSubtitle = null;
        SavedTitle = null;
        PageIndex = 0;
        LastInputTime = 0;
        IsRunning = false;
        Menu.PersistentVariableCount = 0;
        MenuCount = 0;
        Menus = null;
        FocusedMenu = null;
        CurrentMenu = null;
        Instance = this;
    }

    /// <summary>
    /// Returns false without acting while a menu other than the current one is being drawn.
    /// Otherwise it returns CurrentMenu.SetActiveItem's result, so CurrentMenu must be set.
    /// </summary>
    public static bool TrySelectItem(ActivationSlot slot, bool wrap = false, ActivationSlot target = ActivationSlot.gwn)
    {
        if (IsRendering && !IsCurrentMenu)
            return false;                                                 // don't act recursively

        return CurrentMenu.SetActiveItem(slot, wrap, target, null);
    }

    /// <summary>
    /// Swaps the 3D object connected to the hovered item: the old object is hidden and dropped
    /// before CurrentItem's object, if any, is fetched and shown.
    /// </summary>
    public static void RefreshHoverCursor()
    {
        if (Menu3D != null)
        {
            Menu3D.Hide();
            Menu3D = null;
        }

        if (CurrentItem != null)
        {
            Menu3D = CurrentItem.GetConnectedObject(ActivationSlot.gwm, true);
            if (Menu3D != null)
                Menu3D.Show();
        }
    }

    /// <summary>
    /// This moves the cursor by step items through the current menu, descending into inline
    /// submenus and climbing back out at their ends. Hidden items are skipped. A step of 0 only
    /// validates the current selection and then continues forward.
    /// </summary>
    public static void StepCursor(int step)
    {
        // Remembers whether this was a real step, because step is rewritten to 1 further down;
        // only real steps play the move sound at the end.
        bool moved = step != 0;
        // The focus before the walk decides at the end whether help text and the move sound are
        // updated.
        Menu previousFocus = FocusedMenu;

        if (CurrentMenu == null) return;

        // With no active item yet, the first item is selected; an empty menu leaves the cursor
        // unchanged.
        if (CurrentMenu.ActiveItems[0] == null)
        {
            if (CurrentMenu.ItemTotal == 0) return;
            CurrentMenu.ActiveItems[0] = CurrentItem = CurrentMenu.Items[0];
            TraversalMenu = CurrentMenu;
            CurrentMenu.FirstItemIndex = 0;
        }

        // Focuses the menu that holds the deepest active item before the walk starts.
        GetChildItem(ActivationSlot.gwm, true);

        // Counts wraps at the top level; the second wrap ends the walk.
        int wraps = 0;
        while (true)
        {
            Menu menu = TraversalMenu;

            // Each pass refocuses the menu being walked, so its scales are the ones published
            // while its items are tested.
            SetFocusedMenu(menu);
            // Example: in a top-level menu of 5 items with index 4, a step of 1 gives 5, which the
            // branch below wraps to 0.
            menu.FirstItemIndex += step;

            // Past the start of a nested submenu, the walk climbs to the parent without wrapping.
            // At the top level it wraps to the last item.
            if (menu.FirstItemIndex < 0)
            {
                if (menu.SubMenus[0] != null)
                {
                    menu.FirstItemIndex = 0;
                    TraversalMenu = menu.SubMenus[0];
                    continue;
                }
                Assert.Check(menu == CurrentMenu, string.Empty);
                menu.FirstItemIndex = menu.ItemTotal - 1;

                // Wrapping twice means no item qualified, so the selection is cleared to avoid an
                // endless loop.
                if (++wraps == 2)
                {
                    menu.ActiveItems[0] = menu.ActiveItems[4] = null;
                    break;              // don't loop forever
                }
            }
            else if (menu.FirstItemIndex >= menu.ItemTotal)
            {
                if (menu.SubMenus[0] != null)
                {
                    menu.FirstItemIndex = menu.ItemTotal - 1;
                    TraversalMenu = menu.SubMenus[0];
                    continue;
                }

                Assert.Check(menu == CurrentMenu, string.Empty);
                menu.FirstItemIndex = 0;

                if (++wraps == 2)
                {
                    menu.ActiveItems[0] = menu.ActiveItems[4] = null;
                    break;              // don't loop forever
                }
            }

            // The raw item at the new index is taken first; the descent loop below may replace it
            // with an item inside a submenu.
            CurrentItem = menu.ActiveItems[0] = menu.Items[menu.FirstItemIndex];

            // An item that is a submenu link and has no hci flag is not selectable itself; the
            // walk enters its submenu, at the last item when going up and the first when going
            // down.
            while (CurrentItem.gkt == ItemKind.hbr && (CurrentItem.gep & ItemFlags.hci) == 0)
            {
                // The submenu is looked up once by the name in the link's first action parameter
                // and then cached on the item.
                if (CurrentItem.SubMenu == null)
                    CurrentItem.SubMenu = FindMenu(CurrentItem.ActionChain.GetString(0));

                // A missing or empty submenu stops the descent, and the link item itself stays
                // selected.
                if (CurrentItem.SubMenu != null && CurrentItem.SubMenu.ItemTotal != 0)
                {
                    CurrentItem.UpdateSubMenu(false, null);

                    TraversalMenu = CurrentItem.SubMenu;
                    // Recording the parent lets a later step climb back out past either end of
                    // this submenu.
                    TraversalMenu.SubMenus[0] = menu;
                    menu = TraversalMenu;

                    SetFocusedMenu(menu);

                    // With a step of 0 the submenu keeps its own FirstItemIndex.
                    if (step < 0)
                        menu.FirstItemIndex = menu.ItemTotal - 1;
                    else if (step > 0)
                        menu.FirstItemIndex = 0;

                    CurrentItem = menu.ActiveItems[0] = menu.Items[menu.FirstItemIndex];
                }
                else break;
            }

            // After the first pass, a zero step becomes 1, so that searching for a selectable item
            // moves forward.
            if (step == 0) step = 1;

            // Reselects after the descent; if a submenu was entered, menu now refers to it.
            CurrentItem = menu.ActiveItems[0] = menu.Items[menu.FirstItemIndex];

            // Items flagged hcf are skipped until ScratchItem itself carries hcf.
            if ((CurrentItem.gep & ItemFlags.hcf) != 0 && (ScratchItem.gep & ItemFlags.hcf) == 0)
                continue;

            // Items are tested only at the top level, or when the parent's active item lacks hci.
            // Otherwise the walk keeps stepping without stopping here.
            if (menu.SubMenus[0] == null || (menu.SubMenus[0].ActiveItems[0].gep & ItemFlags.hci) == 0)
            {
                CurrentItem.UpdateVisibility();

                // Only visible items (hce) stop the walk.
                if ((CurrentItem.gep & ItemFlags.hce) != 0)
                    break;
            }
        }

        // The hover object follows whatever CurrentItem the walk ended on.
        RefreshHoverCursor();

        // Menus flagged hzj suppress help-text updates and the move sound.
        bool inGame = previousFocus != null && (previousFocus.gep & MenuFlags.hzj) != 0;
        if (!inGame && ActiveEditor != null)
        {
            // An item with alternate text hands it to ActiveEditor. Otherwise the editor's text
            // source is cleared and the item is remembered in PreviousItem.
            if (CurrentItem.Display.HasAltText())
            {
                ActiveEditor.ResolveDisplay(CurrentItem.Display, null);
            }
            else
            {
                ActiveEditor.Display.TextSource = null;
                PreviousItem = CurrentItem;
            }
        }

        if (moved && !inGame)
        {
            // hzk on the current menu also mutes the move sound; hzj was already tested through
            // inGame.
            if (CurrentMenu == null || (CurrentMenu.gep & MenuFlags.hzk) == 0)
                CGameSys.PlaySoundEffect(SoundEffect.fuq, false, 0, 0, -1, 0, 1f);
        }
    }

    /// <summary>
    /// Swaps the submenu shown for parent's active item for newItem's submenu. It carries over the
    /// relative cursor position and the parent link, moves TraversalMenu, and moves CurrentItem
    /// when it pointed into the old menu.
    /// </summary>
    public static void ReplaceSubMenu(Menu parent, MenuItem newItem)
    {
        // This only applies when the parent's active item opens a submenu.
        if (parent == null || parent.ActiveItems[0] == null || parent.ActiveItems[0].gkt != ItemKind.hbr) return;

        MenuItem oldItem = parent.ActiveItems[0];

        Menu oldMenu = parent.ActiveItems[0].SubMenu;
        Assert.Check(oldMenu != null, string.Empty);
        // When the old item's visibility changes, or no old submenu exists, nothing is replaced.
        if (oldItem.UpdateVisibility() || oldMenu == null) return;

        Menu newMenu = newItem.SubMenu;
        Assert.Check(newMenu != null, string.Empty);
        // oldItem now holds the old submenu's active item; the end compares it with CurrentItem.
        oldItem = oldMenu.ActiveItems[0];
        // The new submenu keeps the same relative position. For example, index 3 of 6 items maps
        // to 3 * 4 / 6 = 2 of 4 items; the integer division happens before rounding.
        newMenu.FirstItemIndex = Mathf.RoundToInt((float)(oldMenu.FirstItemIndex * newMenu.ItemTotal / oldMenu.ItemTotal));
        // The new menu takes over the old one's parent link, so climbing out still reaches the
        // same menu.
        newMenu.SubMenus[0] = oldMenu.SubMenus[0];

        // TraversalMenu must follow the replacement, or later cursor steps would walk the detached
        // menu.
        if (TraversalMenu == oldMenu) TraversalMenu = newMenu;

        // The parent now selects newItem, and its FirstItemIndex follows that item's number.
        parent.ActiveItems[0] = newItem;
        parent.FirstItemIndex = newItem.ItemNumber;

        newMenu.ActiveItems[0] = newMenu.Items[newMenu.FirstItemIndex];

        if (CurrentItem == oldItem)
        {
            CurrentItem = newMenu.ActiveItems[0];
            RefreshHoverCursor();
        }
    }

    /// <summary>
    /// Linear, case-insensitive search over the first MenuCount menus. It returns the first menu
    /// with that name, or null.
    /// </summary>
    public static Menu FindMenu(string name)
    {
        for (int i = 0; i < MenuCount; i++)
        {
            if (Menus[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                return Menus[i];
        }
        return null;
    }

    /// <summary>
    /// Leaves CurrentMenu. With a parent, it joins the neighbours, unlinks the menu and reopens the
    /// parent, returning true. At the root it defers to ExitMenuBack, whose result callers combine
    /// into keepGoing.
    /// </summary>
    public static bool GoBack(bool commit = false, bool withSound = true)
    {
        if (CurrentMenu == null) return true;
        // Edit slots are committed only when both commit and withSound are set.
        if (commit && withSound)
            CommitEditSlots();

        // The back sound plays unless the menu is flagged hzj or hzk.
        if ((CurrentMenu.gep & MenuFlags.hzj) == 0 && (CurrentMenu.gep & MenuFlags.hzk) == 0)
            CGameSys.PlaySoundEffect(SoundEffect.fur, false, 0, 0, -1, 0, 1f);

        if (CurrentMenu.Next != null)
        {
            IsSwitchingMenu = true;
            // Next is the parent and Previous the child. The two neighbours are joined before the
            // menu is unlinked, so the chain stays whole.
            Menu parent = (Menu)CurrentMenu.Next;
            Menu child = (Menu)CurrentMenu.Previous;
            if (parent != null) parent.Previous = child;
            if (child != null) child.Next = parent;
            CurrentMenu.Unlink();
            // OnExit runs before CurrentMenu moves, so it still sees the menu being left as the
            // current one.
            CurrentMenu.OnExit(true);
            CurrentMenu = parent;
            // Only hfc, or nothing, is passed here. There is no enter sound (hfb) and no second
            // OnExit (hfd), since OnExit has already run.
            OpenMenu(parent, (MenuOpenFlags)(withSound ? 2 : 0));
            IsSwitchingMenu = false;
            return true;
        }
        // At the root, OnExit runs first, and ExitMenuBack then decides between leaving the group,
        // quitting and just closing.
        CurrentMenu.OnExit(true);
        return Instance.ExitMenuBack(withSound);
    }

    /// <summary>
    /// Follows the item active in slot through nested submenus down to the deepest one. Items
    /// flagged hci, or without a submenu, end the descent. The menu holding the result becomes the
    /// focused menu.
    /// </summary>
    public static MenuItem GetChildItem(ActivationSlot slot, bool updateSubMenus = true)
    {
        // gwl returns null at once, so actions run in that slot must be given their item
        // explicitly.
        if (slot == ActivationSlot.gwl)
            return null;

        Menu menu = CurrentMenu;
        if (updateSubMenus && CurrentMenu != FocusedMenu)
            SetFocusedMenu(menu);

        while (true)
        {
            // Every level's ActiveItems is indexed by the same slot, so one slot is followed from
            // menu to submenu.
            MenuItem item = menu.ActiveItems[(int)slot];
            // Only slots gwp and gwm may be empty.
            Assert.Check(item != null || slot == ActivationSlot.gwp || slot == ActivationSlot.gwm, string.Empty);

            if (item == null || (item.gep & ItemFlags.hci) != 0 || item.SubMenu == null)
            {
                if (menu != FocusedMenu)
                    SetFocusedMenu(menu);
                return item;
            }

            // The submenu is refreshed before the descent reads its active items.
            if (updateSubMenus) item.UpdateSubMenu(false, null);
            menu = item.SubMenu;
        }
    }

    /// <summary>
    /// Runs the actions of an item in order, optionally filtered by flag, and returns false when
    /// processing should stop. An action that asks to defer saves the rest of the list in
    /// PendingCalls[CallDepth] so that it resumes on a later frame.
    /// </summary>
    public static bool ExecuteItems(MenuItem item, ActivationSlot slot = ActivationSlot.gwm, int direction = 1, ItemFlags filter = 0, MenuItem origin = null, int startIndex = 0)
    {
        // keepGoing and result are passed by reference to each action; result picks the sound
        // played after the list.
        bool keepGoing = true;
        bool changed = false;
        // With no filter the default result plays the confirm sound; a filtered run stays silent
        // unless an action sets a result.
        int result = filter == 0 ? 1 : 0;
        int index;

        if (item == null)
        {
            // With no explicit item, the item active in slot is used. When that is empty in slot
            // gwo, a hover refresh is requested instead.
            item = GetChildItem(slot, true);
            if (item == null)
            {
                if (slot == ActivationSlot.gwo && CurrentMenu != null)
                    ForceHoverRefresh = true;
                return true;
            }
        }
        else
        {
            // GetChildItem still runs for an explicit item, to refresh submenus and set the focus
            // along the active chain.
            GetChildItem(slot, true);
            // Slot 0 activation refuses hidden items and plays the error sound.
            if (slot == 0)
            {
                item.UpdateVisibility();
                if ((item.gep & ItemFlags.hce) == 0)
                {
                    CGameSys.PlaySoundEffect(SoundEffect.fus, false, 0, 0, -1, 0, 1f);
                    return true;
                }
            }

            // Calls from another item's action pass hcy and keep the caller's focus.
            if ((filter & ItemFlags.hcy) == 0)
            {
                if (item.OwnerMenu != null)
                    SetFocusedMenu(item.OwnerMenu);
                else
                    SetFocusedMenu(CurrentMenu);
            }
        }

        // The mask drops bits not listed here, including hcy, before they are compared with each
        // action's flags.
        filter &= ItemFlags.hce | ItemFlags.hcf | ItemFlags.hcg | ItemFlags.hch | ItemFlags.hci | ItemFlags.hcj | ItemFlags.hck | ItemFlags.hcl | ItemFlags.hcm | ItemFlags.hcn | ItemFlags.hco | ItemFlags.hcp
           | ItemFlags.hcq | ItemFlags.hcr | ItemFlags.hcs | ItemFlags.hct | ItemFlags.hcu | ItemFlags.hcv | ItemFlags.hcz | ItemFlags.hda | ItemFlags.hdb | ItemFlags.hdc | ItemFlags.hdd | ItemFlags.hde
           | ItemFlags.hdf | ItemFlags.hdg | ItemFlags.hdh | ItemFlags.hdi | ItemFlags.hdj | ItemFlags.hdk | ItemFlags.hdl;

        // Actions may be null only when ActionCount is 0.
        Assert.Check(item.Actions != null || item.ActionCount == 0, string.Empty);

        // Focus after the setup above; it is restored after each action.
        Menu focused = FocusedMenu;

        // startIndex lets a deferred call resume in the middle of the list.
        for (index = startIndex; index < item.ActionCount; index++)
        {
            ActionEntry action = item.Actions[index];
            // A nonzero filter runs only actions that share at least one of its bits.
            if (filter != 0 && (action.bsc & filter) == 0) continue;
            // Bit 0x8000000 must match on both the action and the filter, so actions with that bit
            // run only under a filter that has it, and the reverse.
            if ((((int)action.bsc ^ (int)filter) & 0x8000000) != 0) continue;

            // Parameters are evaluated again just before each action, so earlier actions in the
            // list can change what later ones read.
            if (action.Parameters != null) action.Parameters.ResolveVariables();

            // Actions flagged hct always move forward and hcs always move backward, whatever
            // direction was passed.
            if ((action.bsc & ItemFlags.hct) != 0) direction = 1;
            else if ((action.bsc & ItemFlags.hcs) != 0) direction = -1;

            // The running item and action index are published for the duration of the action; the
            // index is set back to -1 after the loop.
            MenuItem.CurrentItem = item;
            MenuItem.CurrentActionType = index;
            // RunItemAction may move index: a jump adds its offset, and -1 ends the list.
            bool deferred = Instance.RunItemAction(item, ref index, direction, ref keepGoing, ref result, origin);
            // Any action carrying hcf that ran counts as an edit for the unsaved-changes check
            // below.
            if ((action.bsc & ItemFlags.hcf) != 0) changed = true;
            // The action may have changed focus; it is restored so later actions resolve variables
            // against the same menu.
            if (FocusedMenu != focused) SetFocusedMenu(focused);

            // An action sets index to -1 to stop the rest of the list.
            if (index == -1) break;
            // Beyond the last PendingCalls entry, the request to defer is ignored and the loop
            // goes on with the next action.
            if (deferred && CallDepth < PendingCalls.Length)
            {
                PendingCall call = PendingCalls[CallDepth];
                call.Item = item;
                call.Origin = origin;
                call.hfj = slot;
                call.Direction = direction;
                // The masked filter is stored, so the resumed run filters in the same way.
                call.gep = filter;
                // Resuming starts after the deferring action.
                call.ItemIndex = index + 1;
                break;
            }
        }

        MenuItem.CurrentActionType = -1;

        // After an edit, hcf on ScratchItem marks unsaved changes. It is set whenever ScratchItem
        // has actions; otherwise it is set only if some edit slot differs from its stored value.
        if (changed)
        {
            if (ScratchItem.ActionCount != 0)
                ScratchItem.gep |= ItemFlags.hcf;
            else
            {
                ScratchItem.gep &= ItemFlags.hce | ItemFlags.hcg | ItemFlags.hch | ItemFlags.hci | ItemFlags.hcj | ItemFlags.hck | ItemFlags.hcl | ItemFlags.hcm | ItemFlags.hcn | ItemFlags.hco | ItemFlags.hcp
                   | ItemFlags.hcq | ItemFlags.hcr | ItemFlags.hcs | ItemFlags.hct | ItemFlags.hcu | ItemFlags.hcv | ItemFlags.hcy | ItemFlags.hcz | ItemFlags.hda | ItemFlags.hdb | ItemFlags.hdc | ItemFlags.hdd
                   | ItemFlags.hde | ItemFlags.hdf | ItemFlags.hdg | ItemFlags.hdh | ItemFlags.hdi | ItemFlags.hdj | ItemFlags.hdk | ItemFlags.hdl;

                for (int i = 0; i < EditSlotCount; i++)
                {
                    // Text slots are compared with their stored text ignoring case; numeric slots
                    // are compared exactly with the entry's number.
                    if (EditSlots[i].PendingText != null && !EditSlots[i].Entry.AsString(string.Empty, false).Equals(EditSlots[i].Text, StringComparison.OrdinalIgnoreCase) ||
                        EditSlots[i].PendingText == null && EditSlots[i].Value != EditSlots[i].Entry.AsDouble(false))
                    {
                        ScratchItem.gep |= ItemFlags.hcf;
                        break;
                    }
                }
            }
        }

        // The error sound is played for result -1 and the confirm sound for other nonzero results,
        // unless hch or an hzk menu mutes them.
        if ((filter & ItemFlags.hch) == 0)
        {
            if (CurrentMenu == null || (CurrentMenu.gep & MenuFlags.hzk) == 0)
            {
                if (result == -1)
                    CGameSys.PlaySoundEffect(SoundEffect.fus, false, 0, 0, -1, 0, 1f);
                else if (result != 0 && (filter & ItemFlags.hch) == 0)
                    CGameSys.PlaySoundEffect(SoundEffect.fuq, false, 0, 0, -1, 0, 1f);
            }
        }
        // keepGoing is false once some action has asked to stop menu processing.
        return keepGoing;
    }

    /// <summary>
    /// Exits every menu from the innermost to the root, then passes null to OpenMenu, which clears
    /// CurrentMenu and puts the saved time scale back.
    /// </summary>
    public static void CloseAllMenus()
    {
        IsMenuActive = false;
        if (CurrentMenu == null) return;
        // 6 is hfc | hfd, so closing never plays the enter sound.
        MenuOpenFlags flags = (MenuOpenFlags)6;

        // Walks back to the root menu, exiting each child; hzk anywhere on the chain keeps the
        // close silent through hfe.
        while (CurrentMenu.Next != null)
        {
            if ((CurrentMenu.gep & MenuFlags.hzk) != 0)
                flags |= MenuOpenFlags.hfe;
            CurrentMenu.OnExit(true);
            // Next is the parent; the child just left is unlinked after moving up to it.
            CurrentMenu = CurrentMenu.Next as Menu;
            CurrentMenu.Previous.Unlink();
        }
        CurrentMenu.OnExit(true);
        CurrentMenu.Unlink();
        OpenMenu(null, flags);
    }

    /// <summary>
    /// Returns true once per press, then repeats while held. The first repeat waits 0.4 s and later
    /// repeats 0.1 s; a new press resets LastPressedIndex so the long delay applies again.
    /// </summary>
    public static bool IsInputPressed(je input, InputAction action)
    {
        // An action with no binding on this input never fires.
        if (input.bis[(int)action] == null) return false;

        float delay = LastPressedIndex == (int)action ? 0.1f : 0.4f;
        ho.b state = input.cij((int)action);
        bool pressed = false;
        // held is nonzero while the binding stays down, and it drives the repeats below.
        int held = input.cih((int)action);

        // An Alt binding on input type hys fires on release, and only within 0.1 s of the press,
        // so Alt+Tab does not trigger it; Tab during the press cancels it.
        if (input.gkt == je.a.hys &&
            (input.bis[(int)action].gku == KeyCode.LeftAlt || input.bis[(int)action].gku == KeyCode.RightAlt))
        {
            if (state == ho.b.gkp)
            {
                if (!TabPressed)
                    pressed = LastInputTime <= ShiftTime + 0.1;
                else
                    TabPressed = false;
            }
            else if (state == ho.b.gkr)
            {
                LastInputTime = Helpers.GameTime + 0.5;
                ShiftTime = LastInputTime;
            }
            else if (held != 0 && TabPressed) return false;
        }
        else
            pressed = state == ho.b.gkr;

        // While an axis drives the first input, repeats have no delay.
        if (AxisFrame != 0 && input == CGameSys.m_pAttachedInput[0] && AxisOverride != -1f)
            delay = 0f;

        // A fresh press sets LastPressedIndex to -1, so the next repeat waits the long delay. A
        // repeat records the action, so later repeats use the short delay.
        if (pressed || (held != 0 && (Helpers.GameTime - LastInputTime) >= delay))
        {
            if (!pressed) LastPressedIndex = (int)action;
            else LastPressedIndex = -1;
            LastInputTime = Helpers.GameTime;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills the list once, in two passes: the first counts distinct width/height/refresh entries
    /// and the second fills the arrays. The closest match to the current screen is chosen, and
    /// refresh-rate differences weigh ten times more than pixel differences.
    /// </summary>
    private static void BuildResolutionList()
    {
        if (ResolutionNames == null)
        {
            int best = 0, bestScore = -1;
            // Screen.resolutions is read once, so both passes walk the same list.
            Resolution[] resolutions = Screen.resolutions;
            for (int pass = 0; pass < 2; pass++)
            {
                int count = 0;
                for (int n = 0; n < resolutions.Length; n++)
                {
                    // Only a duplicate of the previous entry is skipped, so duplicates that are
                    // not adjacent stay in the list.
                    bool insert = n == 0 ||
                                resolutions[n].width != resolutions[n - 1].width ||
                                resolutions[n].height != resolutions[n - 1].height ||
                                resolutions[n].refreshRate != resolutions[n - 1].refreshRate;
                    if (!insert) continue;
                    if (pass == 1)
                    {
                        ResolutionNames[count] = resolutions[n].ToString();
                        Resolutions[count] = resolutions[n];
                        // Example: a 1920x1080 mode at 60 Hz against a 1920x1080 screen at 75 Hz
                        // scores 0 + 0 + 225 * 10 = 2250.
                        int score = MathUtil.SquareInt(resolutions[n].width - Screen.width) + MathUtil.SquareInt(resolutions[n].height - Screen.height) + MathUtil.SquareInt(resolutions[n].refreshRate - Screen.currentResolution.refreshRate) * Radix;

                        // Only a strictly lower score replaces the best, so ties keep the earlier
                        // entry.
                        if (bestScore < 0 || score < bestScore)
                        {
                            best = count;
                            bestScore = score;
                        }
                    }
                    count++;
                }
                if (pass == 0)
                {
                    // The arrays are sized from the first pass's count, so the second pass fills
                    // them exactly.
                    ResolutionNames = new string[count];
                    Resolutions = new Resolution[count];
                }
            }
            // best is an index into the filtered list, not into Screen.resolutions.
            VideoModeIndex = best;
        }
    }

    /// <summary>
    /// Stores scale as the menu's first fallback scale before opening it. If the menu is already
    /// current, only OnEnter runs again. Returns false when no menu has that name.
    /// </summary>
    public static bool OpenMenuByName(string name, float scale = 0f, MenuOpenFlags flags = MenuOpenFlags.hfg)
    {
        Menu menu = FindMenu(name);
        if (menu == null) return false;

        bool opened = true;
        menu.FallbackScales[0] = scale;

        if (menu != CurrentMenu)
        {
            bool wasClosed = CurrentMenu == null;
            opened = OpenMenu(menu, flags);
            // A menu opened with nothing else open gets hyz.
            if (wasClosed) menu.gep |= MenuFlags.hyz;
        }
        else
            menu.OnEnter(false);
        return opened;
    }

    /// <summary>
    /// Makes menu current, linking it after the previous one unless already linked. It also
    /// switches music, saves or restores the time scale and selects the first item. Passing null
    /// closes the menus. Returns false once no menu is open.
    /// </summary>
    public static bool OpenMenu(Menu menu, MenuOpenFlags flags = MenuOpenFlags.hfg)
    {
        // IsSwitching is cleared again on every return path below.
        IsSwitching = true;

        // Every open starts in the menu cursor mode without forcing it.
        SetCursorMode(CursorMode.hfm, false);

        if (ActiveEditor != null)
        {
            ActiveEditor.ClearHelpState();
            ActiveEditor = null;
        }

        if (menu != null && menu != CurrentMenu)
        {
            Assert.Check(menu != CurrentMenu, string.Empty);

            // The menu is detached from any earlier position in the chain before it is linked
            // after CurrentMenu.
            menu.Unlink();
            if (CurrentMenu != null)
            {
                if (menu.Previous == null)
                {
                    Assert.Check(menu.Next == null, string.Empty);
                    menu.InsertBefore(CurrentMenu);
                }

                // hzb is consumed once: the new menu inherits the hyy bit from its parent.
                if ((menu.gep & MenuFlags.hzb) != 0)
                {
                    menu.gep &= ~MenuFlags.hzb;
                    menu.gep |= CurrentMenu.gep & MenuFlags.hyy;
                }
            }
            else if ((menu.gep & MenuFlags.hyz) == 0)
            {
                Assert.Check(menu.Previous == null, string.Empty);
                Assert.Check(menu.Next == null, string.Empty);
            }
        }

        if (menu != null)
        {
            MusicId music = MusicId.bas;
            bool fromMenu = false;

            // Music chooses between menu music, the default track and the in-game track; a group
            // root without its own track uses fvj.
            if ((menu.gep & MenuFlags.hyz) != 0)
            {
                // ht means the menu has no track of its own, so a group root without one falls
                // back to fvj.
                if (menu.ian == MusicId.ht)
                {
                    music = MusicId.fvj;
                }
                else
                {
                    music = menu.ian;
                    fromMenu = true;
                }
            }
            else if (CurrentMenu != null && (CurrentMenu.gep & MenuFlags.hyz) != 0 && CurrentMenu.ian != MusicId.ht && menu.ian == MusicId.ht)
                music = MusicId.fvj;
            else if (menu.ian != MusicId.ht)
                music = menu.ian;
            else
                music = (CGameSys.m_CurrentMusic != MusicId.fvj || CurrentMenu == null || menu == CurrentMenu) ? MusicId.Menu : MusicId.fvj;

            // Entering a menu with no track from a group root that has its own track also switches
            // to fvj. The track changes only if it differs from the one playing.
            if (CGameSys.m_CurrentMusic != music)
                CGameSys.PlayMusic(music, fromMenu);
        }

        // With hfd, OnExit runs on the menu being left, before CurrentMenu changes.
        if (CurrentMenu != null && (flags & MenuOpenFlags.hfd) != 0)
            CurrentMenu.OnExit(false);

        // When opening from no menu, the key scan is delayed by 0.5 s so the key that opened the
        // menu is not read again.
        if (CurrentMenu == null)
        {
            // InGame is true when the menus close, or when a group root opens with no menu open.
            Helpers.Settings.SetBool("Menu", "InGame", menu == null || (menu.gep & MenuFlags.hyz) != 0);
            SkipFrame = false;

            CGameSys.m_Menu = hb.hhc;

            LastInputTime = Helpers.GameTime + 0.5;                    // delay key scan

            CGameSys.ProcessFrameInput(false);
        }

        // Time is frozen on leaving the game or in a blocking menu. The saved scale is restored
        // below only when closing or in a blocking menu, which keeps a prior pause.
        if (CurrentMenu == null || IsBlocked())
        {
            if (CGameSys.m_TimeScale != 0f)
            {
                SavedTimeScale = CGameSys.m_TimeScale;
                CGameSys.m_TimeScale = 0f;
            }
        }

        // The enter sound is skipped when the menu being left was flagged hzj or hzk, or when hfe
        // is set.
        bool wasPaused = CurrentMenu != null &&
            (CurrentMenu.gep & (MenuFlags.hzj | MenuFlags.hzk)) != 0 || (flags & MenuOpenFlags.hfe) != 0;

        // From here on CurrentMenu is the new menu, so IsBlocked below refers to it.
        CurrentMenu = menu;
        SetFocusedMenu(CurrentMenu);

        LastPressedIndex = -1;
        // The cooldown starts at 2. UpdateMenus lowers it at the start of each update and skips
        // non-pointer inputs while it is 2 or more.
        HoldStep = 0; InputCooldown = 2;

        // The mask leaves out hcf, so this clears the unsaved-edits mark on ScratchItem and keeps
        // the other listed bits.
        ScratchItem.gep &= ItemFlags.hce | ItemFlags.hcg | ItemFlags.hch | ItemFlags.hci | ItemFlags.hcj | ItemFlags.hck | ItemFlags.hcl | ItemFlags.hcm | ItemFlags.hcn | ItemFlags.hco | ItemFlags.hcp |
                   ItemFlags.hcq | ItemFlags.hcr | ItemFlags.hcs | ItemFlags.hct | ItemFlags.hcu | ItemFlags.hcv | ItemFlags.hcy | ItemFlags.hcz | ItemFlags.hda | ItemFlags.hdb | ItemFlags.hdc |
                   ItemFlags.hdd | ItemFlags.hde | ItemFlags.hdf | ItemFlags.hdg | ItemFlags.hdh | ItemFlags.hdi | ItemFlags.hdj | ItemFlags.hdk | ItemFlags.hdl;

        if ((flags & MenuOpenFlags.hfb) != 0 && !wasPaused)
            CGameSys.PlaySoundEffect(SoundEffect.fup, false, 0, 0, -1, 0, 1f);                                    // enter new submenu

        // Time is restored only when closing or in a blocking menu, and m_Pause keeps it at 0 even
        // then.
        if (CurrentMenu == null || IsBlocked())
        {
            PauseFrames = 0;

            CGameSys.m_TimeScale = CGameSys.m_Pause ? 0f : SavedTimeScale;
        }

        if (CurrentMenu == null)
        {
            IsSwitching = false;
            return false;
        }

        CustomGui.SetCursorLock(false);

        if ((flags & MenuOpenFlags.hff) != 0) CurrentMenu.gep |= MenuFlags.hyz;

        // Walks toward the root until a menu flagged hyz is found or the root is reached.
        Menu root = CurrentMenu;
        while (root.Next != null && (root.gep & MenuFlags.hyz) == 0)
            root = (Menu)root.Next;
        IsInMenuGroup = (root.gep & MenuFlags.hyz) != 0;

        // OnCustomInit runs once outside a menu group. PauseFrames 1 marks it as done until a
        // close or a blocking menu sets PauseFrames back to 0.
        if (!IsInMenuGroup && PauseFrames == 0)
        {
            CGameSys.m_pCurrent.OnCustomInit();
            PauseFrames = 1;
        }

        LastPressedIndex = -1;
        LastInputTime = Helpers.GameTime;
        LastTimeTick = Helpers.RealTime;
        TraversalMenu = CurrentMenu;                        // select the first item
        // The current menu has no parent link; it is the top of the walk.
        CurrentMenu.SubMenus[0] = null;
        // Descends through the chain of active submenus to find the selected item, linking each
        // back to its parent in SubMenus[0].
        for (; ; )
        {
            MenuItem first = TraversalMenu.ActiveItems[0];
            if (first == null || first.SubMenu == null)
            {
                CurrentItem = first;
                RefreshHoverCursor();
                break;
            }
            first.SubMenu.SubMenus[0] = TraversalMenu;
            TraversalMenu = first.SubMenu;
            // The descent clears each SubMenu link as it follows it. StepCursor and BuildEditSlots
            // look the links up again by name.
            first.SubMenu = null;
        }

        CurrentMenu.ActiveItems[4] = null;            // prevent cyclic menu lists
        // Clearing SubMenus[1] makes the current menu the top of BuildEditSlots' ancestor walk
        // before the slots are rebuilt.
        if ((flags & MenuOpenFlags.hfc) != 0)
        {
            CurrentMenu.SubMenus[1] = null;
            CurrentMenu.ActiveItems[1] = null;
            BuildEditSlots(CurrentMenu, true);
        }
        CurrentMenu.OnEnter(false);
        // OnEnter or Draw may open another menu; in that case this call stops and reports whether
        // any menu is open.
        if (CurrentMenu != menu)
        {
            IsSwitching = false;
            return CurrentMenu != null;
        }

        bool wasRendering = IsRendering;
        IsRendering = true;

        // One layout draw of the new menu, with IsRendering set during it and put back to its
        // earlier value afterwards.
        CurrentMenu.Draw(Vector2.zero, true, false, false);
        IsRendering = wasRendering;

        if (CurrentMenu != menu)
        {
            IsSwitching = false;
            return CurrentMenu != null;
        }

        // StepCursor(0) checks the selection and moves forward off a hidden item.
        StepCursor(0);

        CurrentMenu.Update3DBackground(0, false);
        // A menu with a scene name starts loading that scene asynchronously.
        if (CurrentMenu.SceneName != null)
            CGameSys.m_pCurrent.LoadSceneAsync(CurrentMenu.SceneName);

        IsSwitching = false;

        return true;
    }

    /// <summary>
    /// Only keys with no section and two characters whose second is '1' to '5' map onto the five
    /// focused-menu scales.
    /// </summary>
    public static void SetMenuValue(IniEntry entry, string text, float value = 0f)
    {
        if (entry.Section == null && FocusedMenu != null && entry.Key.Length == 2)
        {
            // Example: a key such as "$3" gives '3' - '1' = slot 2.
            int slot = entry.Key[1] - '1';
            if (slot >= 0 && slot < 5)
            {
                if (text != null) MathUtil.TryParseFloat(text, out value);
                FocusedMenu.FallbackScales[slot] = value;
            }
        }
    }

    /// <summary>
    /// Copies the five scales of the new focused menu into the persistent variables, or zeros when
    /// menu is null.
    /// </summary>
    public static bool SetFocusedMenu(Menu menu)
    {
        FocusedMenu = menu;
        // The copy needs all five persistent variables created by Initialize. Before that, only
        // FocusedMenu changes.
        if (Menu.PersistentVariableCount >= 5)
        {
            for (int i = 0; i < 5; i++)
            {
                float value = menu != null ? menu.FallbackScales[i] : 0f;
                Menu.PersistentVariables[i].Entry.SetNumber(value);
            }
        }
        // Always returns true.
        return true;
    }

    /// <summary>
    /// Records the values editable in menu and its submenus so they can be compared or committed
    /// later. At most MaxEditSlots may exist. A submenu that leads back to one of its ancestors is
    /// reported as recursion.
    /// </summary>
    public static void BuildEditSlots(Menu menu, bool reset = true)
    {
        // Without reset, new slots are appended after the ones already recorded; the recursion
        // below relies on this.
        if (reset) EditSlotCount = 0;

        for (int i = 0; i < menu.ItemTotal; i++)
        {
            MenuItem item = menu.Items[i];

            // look for values to edit
            for (int n = 0; n < item.ActionCount; n++)
            {
                ActionEntry action = item.Actions[n];
                // Only actions with both hcf and hck are recorded.
                if ((action.bsc & ItemFlags.hcf) != 0 && (action.bsc & ItemFlags.hck) != 0)
                {
                    Assert.Check(EditSlotCount < MaxEditSlots, string.Empty);

                    // A slot keeps the entry itself, so a later commit writes to the same entry
                    // even if the action is rebound.
                    EditSlots[EditSlotCount].Entry = action.Parameters.Current;
                    EditSlots[EditSlotCount].PendingText = action.Parameters.Current.Value;

                    // A null text value marks a numeric entry, which is recorded as a double
                    // instead.
                    if (EditSlots[EditSlotCount].PendingText != null)
                        EditSlots[EditSlotCount].Text = action.Parameters.Current.Value;
                    else
                        EditSlots[EditSlotCount].Value = action.Parameters.GetDouble(-1);
                    EditSlotCount++;
                }
            }

            // Submenu links are looked up again by name on every build.
            if (item.gkt == ItemKind.hbr)
                item.SubMenu = FindMenu(item.ActionChain.GetString(0));

            if (item.SubMenu != null)
            {
                // SubMenus[1] is the parent link that the cycle check walks up.
                item.SubMenu.SubMenus[1] = menu;
                // ActiveItems[1] records which item leads to the submenu being walked.
                menu.ActiveItems[1] = item;
                Menu parent = menu;
                // check for menu cycles
                do
                {
                    if (item.SubMenu == parent)
                    {
                        // A cycle is logged and RunCleanup is called with hqf.
                        Debug.LogWarningFormat("Error: recursion detected in Menus !!! (submenu: '{0}', in menu: '{1}')\n", parent.Name, menu.Name);
                        CGameSys.m_pCurrent.RunCleanup(FontDefaults.hqf);
                    }
                    parent = parent.SubMenus[1];
                } while (parent != null);
                // The recursion appends the submenu's slots without resetting the count.
                BuildEditSlots(item.SubMenu, false);
            }
        }
    }

    /// <summary>
    /// Writes all recorded edit values back to their entries and clears the slots.
    /// </summary>
    public static void CommitEditSlots()
    {
        for (int i = 0; i < EditSlotCount; i++)
        {
            if (EditSlots[i].PendingText != null)
            {
                // After PendingText is written, the entry is checked against the recorded Text
                // with MatchesAt; a mismatch asserts and writes Text instead.
                EditSlots[i].Entry.Value = EditSlots[i].PendingText;
                if (!Helpers.MatchesAt(EditSlots[i].Entry.Value, EditSlots[i].Text, 0))
                {
                    Assert.Check(false, string.Empty);                                    // restore old value
                    EditSlots[i].Entry.Value = EditSlots[i].Text;
                }
            }
            else
                EditSlots[i].Entry.SetNumber(EditSlots[i].Value);
        }
        // Committing empties the slots, so a second call writes nothing.
        EditSlotCount = 0;
    }

    /// <summary>
    /// Stores a key name in entry. In a numbered section, a binding already using newName is moved
    /// over. The section digit cycles 0 to 2, searching up to three sections.
    /// </summary>
    public static void CycleEntryName(IniEntry entry, string newName, bool reload)
    {
        string section = entry.Section.Name;
        int length = section.Length;
        // Only a section name ending in a digit, such as Keys1, takes part in the search for a
        // conflicting binding.
        bool numbered = length > 0 && section[length - 1] >= '0' && section[length - 1] <= '9';

        if (numbered)
            for (int attempt = 0; attempt < 3; attempt++)
            {
                string found = CGameSys.FindKeyName(section, newName);
                if (found != null)
                {
                    // The other binding receives entry's old value, which swaps the two. In the
                    // first section searched, a match on entry's own key is left alone.
                    if (attempt > 0 || !found.Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
                        Helpers.Settings.SetString(section, found, entry.AsString(string.Empty, false));
                    break;
                }

                // Digits cycle through '0', '1' and '2' only; for example, "Keys2" is followed by
                // "Keys0".
                char next = (char)(section[length - 1] + 1);
                if (next > '2')
                    next = '0';
                section = section.Substring(0, length - 1) + next;
            }

        entry.SetValue(newName);

        // Bindings reload only when asked, and only if ScratchItem has no unsaved edits.
        if ((ScratchItem.gep & ItemFlags.hcf) == 0 && reload)
        {
            CGameSys.m_pCurrent.ReloadInputBindings();
            CGameSys.ProcessFrameInput(false);
        }
    }

    /// <summary>
    /// Writes a binding as three keys, Type, Num and Value, derived from entry's key without its
    /// last four characters. An existing binding to the same input receives the old values, which
    /// swaps the two.
    /// </summary>
    public static void SaveInputBinding(IniEntry entry, string type, int number, string value, bool reload)
    {
        int length;
        string key;

        string section = entry.Section.Name;
        IniEntry typeEntry = null;
        IniEntry numberEntry = null;
        IniEntry valueEntry = null;

        // entries already bound to the same input are swapped
        string previous = CGameSys.FindJoyButtonName(section, type, number, value);
        // A match on entry's own key is not treated as a conflict.
        if (previous != null && !previous.Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
        {
            key = previous + "Type";
            typeEntry = CGameSys.GetOrCreateIniEntry(section, Identity(key), 0d);
            key = previous + "Num";
            numberEntry = CGameSys.GetOrCreateIniEntry(section, Identity(key), 0d);
            key = previous + "Value";
            valueEntry = CGameSys.GetOrCreateIniEntry(section, Identity(key), 0d);
        }

        key = entry.Key;
        length = key.Length;
        // Example: key "FireType" becomes "Fire", then "FireNum" and, after the same cut on the
        // original length, "FireValue".
        if (length >= 4)
            key = key.Substring(0, length - 4);
        if (typeEntry != null)
            typeEntry.SetValue(entry.AsString(string.Empty, false));
        // entry is the Type entry itself; its old text goes to the conflicting binding before it
        // is overwritten.
        entry.SetValue(type);

        key += "Num";
        entry = CGameSys.GetOrCreateIniEntry(section, Identity(key), 0d);
        if (numberEntry != null)
            numberEntry.SetNumber(entry.AsDouble(false));
        entry.SetNumber(number);

        if (length >= 4)
            key = key.Substring(0, length - 4);
        key += "Value";
        // A null value is stored as None.
        if (value == null) value = "None";
        entry = CGameSys.GetOrCreateIniEntry(section, Identity(key), 0d);
        if (valueEntry != null)
            valueEntry.SetValue(entry.AsString(string.Empty, false));
        entry.SetValue(value);

        if ((ScratchItem.gep & ItemFlags.hcf) == 0 && reload)
        {
            CGameSys.m_pCurrent.ReloadInputBindings();
            CGameSys.ProcessFrameInput(false);
        }
    }

    /// <summary>
    /// Stores VideoModeIndex under VideoMode/CurrentMode, where SaveResolution reads it back.
    /// </summary>
    public static void SaveVideoMode(ActionEntry action = null)
    {
        Helpers.Settings.SetDouble("VideoMode", "CurrentMode", VideoModeIndex);
    }

    /// <summary>
    /// Starts text editing, either in the named edit menu or inline with "#None". "EditResult" is 0
    /// while waiting. If the edit menu or its 'Edit' item is missing, editing is not started but
    /// true is returned.
    /// </summary>
    public static bool BeginEdit(MenuItem item, ActionEntry action, string editMenuName = "TextCfg")
    {
        Menu editMenu = null;
        EditOriginalValue = null;
        EditItem = item;
        EditInMenu = false;
        EditAction = action;

        Helpers.Settings.SetDouble("Intern", "EditResult", 0d);                  // waiting result flag

        // Parameter 0 is the maximum length that RenderMenus enforces.
        EditMaxLength = action.Parameters.GetInt(0);

        // Kind gyf starts from the current value; the other edit kinds start from empty text.
        if (action.Kind == ActionKind.gyf) EditedText = action.Parameters.GetString(-1);
        else EditedText = string.Empty;

        Assert.Check(IsRunning, string.Empty);
        // The original value is used for the unchanged check in EndEdit and to restore an inline
        // edit on cancel.
        EditOriginalValue = action.Parameters.Current.Value;

        if (!editMenuName.Equals("#None", StringComparison.OrdinalIgnoreCase))
        {
            EditInMenu = true;
            editMenu = FindMenu(editMenuName);
            if (editMenu == null)
            {
                Debug.LogWarningFormat("Warning: needed Menu '{0}' doesn't exist (in {1}/{2:D})\n",
                    editMenuName, FocusedMenu.Name, FocusedMenu.FirstItemIndex + 1);
                return true;
            }

            // Flags 5 are hfb | hfd: the enter sound and OnExit, without resetting the edit slots.
            if (editMenu.ItemTotal != 0 && OpenMenu(editMenu, (MenuOpenFlags)5))
            {
                EditItem = editMenu.FindItem("Edit", false, false);
                if (EditItem == null)
                {
                    Debug.LogWarningFormat("Warning: needed item 'Edit' doesn't exist (in Menu {0}/{1:D})\n",
                        FocusedMenu.Name, FocusedMenu.FirstItemIndex + 1);
                    return true;
                }
                // The menu's ActiveItems[1] and its selection are pointed at the Edit item, where
                // the field is then drawn.
                editMenu.ActiveItems[1] = EditItem;
                TrySelectItem(ActivationSlot.gwm, true, ActivationSlot.gwn);
                Assert.Check(CurrentItem == EditItem, string.Empty);
                Assert.Check(editMenu.ActiveItems[0] == EditItem, string.Empty);

                EditItem.Display.Text = EditedText;
                EditItem.Display.TextSource = null;
            }
            else
            {
                return true;
            }
        }
        else
        {
            // Inline editing writes the starting text straight into the action's value.
            action.Parameters.SetString(EditedText, -1, false);
        }

        IsEditing = true;
        FocusPending = true;
        EditDone = false;
        // EditedItemData exposes the display being edited.
        EditedItemData = EditItem.Display;

        // Axes are reset so the input that started the edit is not read again as text input.
        UnityEngine.Input.ResetInputAxes();
        EditStartTime = Helpers.GameTime;

        return true;
    }

    /// <summary>
    /// Finishes editing once it is done or cancelled. EditResult becomes -1 when cancelled, 2 when
    /// empty, 1 when changed and 0 when unchanged.
    /// </summary>
    public static bool EndEdit()
    {
        bool keepGoing = true;
        bool cancelled = false;

        // Back, or the ftz input on the first attached input, cancels the edit.
        if (ActionPressed || IsInputPressed(CGameSys.m_pAttachedInput[0], InputAction.ftz))
        {
            cancelled = true;
            EditDone = true;
        }

        // Until the field reports done or back is pressed, editing goes on and true is returned.
        if (!EditDone) return keepGoing;

        if (cancelled)
        {
            // always restore value
            Helpers.Settings.SetDouble("Intern", "EditResult", -1d);
            if (!EditInMenu)
            {
                EditAction.Parameters.Current.SetValue(EditOriginalValue);
            }
        }
        else if (EditedText.Length == 0)
            Helpers.Settings.SetDouble("Intern", "EditResult", 2d);
        else if (EditOriginalValue == null || EditedText != EditOriginalValue)
        {
            Helpers.Settings.SetDouble("Intern", "EditResult", 1d);
            // Only a nonempty text that differs from the original is written to the action.
            EditAction.Parameters.SetString(Identity(EditedText), -1, false);
        }
        else
            Helpers.Settings.SetDouble("Intern", "EditResult", 0d);

        InputLocked = false;
        IsWaitingInput = false;
        IsEditing = false;
        EditItem = null;
        EditedItemData = null;
        // An edit run in its own menu goes back silently to the menu it came from, without
        // committing edit slots.
        if (EditInMenu)
            keepGoing &= GoBack(false, false);
        return keepGoing;
    }

    /// <summary>
    /// Returns the next or previous file name after current, in case-insensitive order, among files
    /// matching pattern. A direction of 0 checks that current exists and returns the first name if
    /// not. With a none value, the ends go through it; without one, they wrap around.
    /// </summary>
    public static string CycleFileValue(string pattern, string current, int direction, string noneValue, bool inProfile = false)
    {
        string minimum = string.Empty;
        string maximum = string.Empty;
        string found = string.Empty;

        // Profile-relative patterns are prefixed with the profile path.
        if (inProfile)
            pattern = CGameSys.m_Profile + pattern;

        string folder = DataFile.ReplaceFileName(pattern, string.Empty);
        pattern = DataFile.GetFileName(pattern);
        string[] files = DataFile.GetFilesInFolder(folder, pattern, true, false, true);

        foreach (string file in files)
        {
            // Names are compared without their extension.
            string name = DataFile.EnsureExtension(file, string.Empty);

            // minimum and maximum end as the first and last names in case-insensitive order.
            if (minimum.Length == 0)
            {
                minimum = name;
                maximum = name;
            }
            else if (string.Compare(name, minimum, StringComparison.OrdinalIgnoreCase) < 0)
                minimum = name;
            else if (string.Compare(name, maximum, StringComparison.OrdinalIgnoreCase) > 0)
                maximum = name;

            // found ends as the nearest name below current for -1, or the nearest above it for any
            // other nonzero direction.
            if (direction == 0)
            {
                if (name.Equals(current, StringComparison.OrdinalIgnoreCase))
                    found = name;
            }
            else if (direction == -1)
            {
                if (string.Compare(name, current, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (found.Length == 0 || string.Compare(name, found, StringComparison.OrdinalIgnoreCase) > 0)
                        found = name;
                }
            }
            else
            {
                if (string.Compare(name, current, StringComparison.OrdinalIgnoreCase) > 0)
                {
                    if (found.Length == 0 || string.Compare(name, found, StringComparison.OrdinalIgnoreCase) < 0)
                        found = name;
                }
            }
        }

        // With no matching files, current is kept.
        if (minimum.Length == 0)
            return current;

        // If current is not among the files, direction 0 returns the first name.
        if (direction == 0 && found.Length == 0)
        {
            EditedText = minimum;
            return EditedText;
        }

        if (noneValue != null && current.Equals(noneValue, StringComparison.OrdinalIgnoreCase))
        {
            if (direction == -1) EditedText = maximum;
            else EditedText = minimum;
            return EditedText;
        }

        // Example: with files a, b and c, stepping forward from c returns the none value if one is
        // given, otherwise a.
        if ((current.Equals(minimum, StringComparison.OrdinalIgnoreCase) && direction == -1) ||
           (current.Equals(maximum, StringComparison.OrdinalIgnoreCase) && direction == 1))
        {
            if (noneValue != null)
            {
                return noneValue;
            }
            if (direction == -1) EditedText = maximum;
            else EditedText = minimum;
            return EditedText;
        }

        EditedText = found;
        return EditedText;
    }

    // Runs the back item of the current menu, or quits from the main menu
    public static bool TryContinueMenu(bool quitFromMain = false)
    {
        // gwp is looked up in the deepest active submenu without refreshing submenus. A back item
        // flagged hci does nothing; with no back item at all, and only if quitFromMain is set, the
        // main menu goes back with commit, and a false result from either path stops processing.
        MenuItem backItem = GetChildItem(ActivationSlot.gwp, false);
        if (backItem != null)
        {
            if ((backItem.gep & ItemFlags.hci) == 0)
            {
                if (!ExecuteItems(null, ActivationSlot.gwp, 1, 0, null, 0))
                {
                    IsRunning = false;
                    return false;
                }
            }
        }
        else if (quitFromMain && CurrentMenu.Name.Equals(MainMenuName, StringComparison.OrdinalIgnoreCase) && !GoBack(true, true))
        {
            IsRunning = false;
            return false;
        }
        return true;
    }

    public static void SetCursorMode(CursorMode mode, bool force = false)
    {
        // The cursor state is changed only on a mode change or when forced.
        if (hja != mode || force)
        {
            hja = mode;
            // Mode hfo shows the OS cursor only in a window, and hfm only with UseHardwareCursor;
            // any other mode hides it.
            Cursor.visible = (mode == CursorMode.hfo && !Screen.fullScreen) || (mode == CursorMode.hfm && UseHardwareCursor);
            // Only mode 0 locks the cursor.
            Cursor.lockState = mode == 0 ? CursorLockMode.Locked : CursorLockMode.None;
        }
    }

    /// <summary>
    /// Switches to the profile named under Game/Profile. The current profile is saved first, unless
    /// keepCurrent is set. Returns hey when the profile is unchanged, hfa when switched and
    /// reloaded, and hez when a new profile file was created.
    /// </summary>
    public virtual b SwitchProfile(bool keepCurrent = false)
    {
        string profile = Helpers.Settings.GetString("Game", "Profile", "Default");
        string currentName = DataFile.GetFileName(CGameSys.m_Profile);

        // The localized DefaultProfile name is treated as Default.
        if (profile.Equals(GetLocalized("DefaultProfile", true, false), StringComparison.OrdinalIgnoreCase))
        {
            if (currentName.Equals("Default")) Helpers.Settings.SetString("Game", "Profile", "Default");
            profile = "Default";
        }

        if (!currentName.Equals("Default")) Helpers.Settings.SetString("Game", "Profile", currentName);

        // A profile that is already loaded is left as it is.
        if (profile.Equals(DataFile.GetFileName(CGameSys.m_Profile), StringComparison.OrdinalIgnoreCase))
        {
            return b.hey;                                  // profile is valid
        }

        IniFile previous = Helpers.Settings;
        if (!keepCurrent) Helpers.Settings.Save(null);                                   // save last profile

        // ForceT is read from the old settings so its value can be carried over after a successful
        // switch.
        int forceT = Helpers.Settings.GetInt("Menu", "ForceT", 0, true);

        CGameSys.m_Profile = CGameSys.m_DataFolder + "Profiles/" + profile;

        // The Default profile uses the defaults file directly.
        if (profile.Equals("Default", StringComparison.OrdinalIgnoreCase))
        {
            Helpers.Settings = new IniFile(CGameSys.m_pIniDft, true);
        }
        else
        {
            IniFile defaults = new IniFile(CGameSys.m_pIniDft, true);
            // The defaults file records the name of the profile being switched to.
            defaults.SetString("Game", "Profile", DataFile.GetFileName(CGameSys.m_Profile));
            defaults.Save(null);

            defaults = null;

            string path = CGameSys.m_Profile + ".ini";
            if (DataFile.FileExists(path, true))
            {
                Helpers.Settings = new IniFile(path, true);
            }
            else
            {
                // A missing profile file starts as a copy of the current settings, saved under the
                // new path.
                Helpers.Settings.FilePath = path;
                Helpers.Settings.Save(null);
                // previous becomes null, so ApplyIniSettings carries nothing over and the method
                // returns hez.
                previous = null;
            }
        }
        ApplyIniSettings(Helpers.Settings, previous, true);

        // Volumes, music and bindings are refreshed only after an existing file was loaded.
        if (previous != null)
        {
            CGameSys.m_pCurrent.LoadVolumes();
            CGameSys.UpdateMusicVolume();
            CGameSys.m_pCurrent.ReloadInputBindings();
            CGameSys.ProcessFrameInput(false);
            Helpers.Settings.SetDouble("Menu", "ForceT", forceT);

            return b.hfa;
        }
        return b.hez;
    }

    /// <summary>
    /// Installs newIni. With an old file, sections marked deleted in the old file are copied
    /// across, and expression contexts are rebound to entries of the new file.
    /// </summary>
    public static void ApplyIniSettings(IniFile newIni, IniFile oldIni, bool global)
    {
        Helpers.Settings = newIni;
        if (oldIni != null)
        {
            if (global)
                CGameSys.MergeDefaultIniValues();
            // The new file takes over the old file's parent.
            Helpers.Settings.Parent = oldIni.Parent;
        }

        if (global)
        {
            Helpers.Settings.SetString("Game", "Profile", DataFile.GetFileName(CGameSys.m_Profile));
            Helpers.Settings.SetString("Hiscore", "Last", DataFile.GetFileName(CGameSys.m_Profile));
        }

        if (oldIni != null)
        {
            // ProfileStartUp is carried over from the old file.
            Helpers.Settings.SetDouble("Game", "ProfileStartUp", oldIni.GetInt("Game", "ProfileStartUp", 0, true));

            // copy only altered sections
            IniSection section = oldIni.GetFirstSection();

            while (section != null)
            {
                // Sections marked IsDeleted are the ones carried over. Each is copied entry by
                // entry and marked the same way in the new file.
                if (section.IsDeleted)
                {
                    IniEntry entry = section.FirstEntry;
                    while (entry != null)
                    {
                        // Unparsed entries are copied as text and parsed ones as numbers.
                        if (!entry.IsParsed())
                            Helpers.Settings.SetString(Identity(section.Name), Identity(entry.Key), Identity(entry.Value));
                        else
                            Helpers.Settings.SetDouble(Identity(section.Name), Identity(entry.Key), entry.NumberValue);
                        entry = (IniEntry)entry.Next;
                    }
                    IniSection target = Helpers.Settings.GetSection(section.Name, true, true);
                    Assert.Check(target != null || section.FirstEntry == null, string.Empty);
                    if (target != null)
                        target.IsDeleted = true;
                }
                section = section.Next as IniSection;
            }

            for (ActionContext context = MenuItem.ItemContext; context != null; context = context.Next)
            {
                EvalContext eval = context.Value as EvalContext;

                // Each context bound to an ini entry is rebound to the entry with the same section
                // and key in the new file; a missing entry is created with the context's current
                // value.
                if (eval.Current != null && eval.Current.Section != null)
                    eval.Current = CGameSys.GetOrCreateIniEntry(eval.Current.Section.Name, eval.Current.Key, eval.GetDouble(-1));
            }

            // Fallback expression nodes refresh their data against the new settings.
            for (ActionContext context = MenuItem.FallbackContext; context != null; context = context.Next)
            {
                ExprNode node = context.Value as ExprNode;
                if (node.Data != null)
                    node.Data.Refresh();
            }

            CGameSys.ReloadTrackEntries();
            SaveVideoMode(null);                         // video may have changed
        }
    }

    /// <summary>
    /// Writes the mode stored under VideoMode/CurrentMode into section, so Resolutions must be
    /// built and the stored index must lie within it. Bits is always written as 32.
    /// </summary>
    public static void SaveResolution(string section)
    {
        int mode = Helpers.Settings.GetInt("VideoMode", "CurrentMode", 0, true);

        Helpers.Settings.SetDouble(section, "Width", Resolutions[mode].width);
        Helpers.Settings.SetDouble(section, "Height", Resolutions[mode].height);
        Helpers.Settings.SetULong(section, "Bits", 32ul);
        Helpers.Settings.SetDouble(section, "RefreshRate", Resolutions[mode].refreshRate);
    }

    /// <summary>
    /// Parameter 0 names the section that receives the graphics device name.
    /// </summary>
    public static void SaveDeviceName(ActionEntry action)
    {
        string section = action.Parameters.GetString(0);

        Helpers.Settings.SetString(section, "Device", SystemInfo.graphicsDeviceName);
    }

    /// <summary>
    /// Looks up a numbered text for the active entry and falls back to the formatted number when
    /// there is no active entry or no text.
    /// </summary>
    public static string GetLocalizedText(float value)
    {
        if (MenuEntry.ActiveEntry != null)
        {
            // Values start at 1 and use two digits: value 4 gives name + "05".
            int number = (int)value + 1;
            // Only two digits are kept: a number of 123 gives "23".
            string key = MenuEntry.ActiveEntry.Name + (char)('0' + (number / Radix) % Radix) + (char)('0' + number % Radix);
            string text = GetLocalized(key, false, false);
            if (text != null) return text;
        }
        return Helpers.FormatNumber(value);
    }

    /// <summary>
    /// Returns the first item, in load order across all menus, whose display name matches ignoring
    /// case, or null.
    /// </summary>
    public static MenuItem FindItemByName(string name)
    {
        for (int i = 0; i < MenuCount; i++)                    // search in all menus
        {
            Menu menu = Menus[i];

            // Menus whose Items array is not built yet are searched through their item list,
            // following PreviousItem from the head.
            if (menu.Items == null)
            {
                for (MenuItem item = menu.ItemListHead; item != null; item = item.PreviousItem)
                {
                    if (item.Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return item;
                }
            }
            else
            {
                for (int n = 0; n < menu.ItemTotal; n++)
                {
                    if (menu.Items[n].Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return menu.Items[n];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Steps or sets a slider value between parameters 0 and 1. With hcv it moves in fixed steps
    /// (parameter 2); otherwise parameter 2 is a count of divisions. hcm wraps at the ends;
    /// otherwise the value is clamped. Returns the stored value.
    /// </summary>
    public static float ComputeSliderValue(MenuItem item, ref int index, int direction, ref bool keepGoing, ref int result)
    {
        float value;

        ActionEntry action = item.Actions[index];
        float step = (float)action.Parameters.GetDouble(2);

        // SlideSetting receives the value from before the change.
        SlideSetting.SetDouble(action.Parameters.GetDouble(-1));

        if ((action.bsc & ItemFlags.hcv) != 0)
        {
            float delta = step;

            // range takes the sign of the step: for a negative step it is limited to 0 or below.
            float range = (delta >= 0f) ? Mathf.Max((float)(action.Parameters.GetDouble(1) - action.Parameters.GetDouble(0)), 0f) : Mathf.Min((float)(action.Parameters.GetDouble(1) - action.Parameters.GetDouble(0)), 0f);
            // The range is reduced to a whole number of steps: 0 to 10 in steps of 3 gives a range
            // of 9, unless hdf keeps the full range.
            float remainder = (delta != 0f) ? range % delta : 0f;
            if ((action.bsc & ItemFlags.hdf) != 0)
                remainder = 0f;

            range -= remainder;

            if (AxisOverride != -1f && (item.gep & ItemFlags.hcu) != 0)
            {
                // Axis input maps 0 to 1 onto the range, snapped down to a step; 0.999 keeps the
                // top value reachable.
                value = AxisOverride * (range + delta * 0.999f);
                value -= (delta != 0f) ? (value % delta) : 0f;

                // Only one axis change per frame plays a sound.
                if (AxisFrame != 0 && AxisFrame != CGameSys.m_NbFrame)
                    result = 0;
                else
                    AxisFrame = CGameSys.m_NbFrame;
            }
            else
            {
                // From here value is an offset from the minimum; the minimum is added back at the
                // end.
                value = (float)(action.Parameters.GetDouble(-1) - action.Parameters.GetDouble(0));
                // Example: with range 9, step 3 and hcm, a forward step from 9 wraps to 0. With
                // hdf, a step past the end first lands on the end itself and then wraps to 0.
                if (direction > 0 && (value + delta * direction) > range && (item.gep & ItemFlags.hcm) != 0)
                {
                    if ((action.bsc & ItemFlags.hdf) != 0)
                        value = (value == range) ? 0f : range; // wrap at endpoint or at 0
                    else
                        value = 0f; // wrap back to start
                }
                else
                {
                    value += delta * direction;
                    // While wrapping, a negative result that is not a multiple of the step is
                    // reset to 0.
                    if (value < 0f && (item.gep & ItemFlags.hcm) != 0 && delta != 0f && (value % delta) != 0f)
                        value = 0f;
                }
            }

            // With hcm, values below 0 go to the top of the range and values above it go to 0.
            // Without hcm they are clamped.
            if ((item.gep & ItemFlags.hcm) != 0)
            {
                if (delta > 0f)
                {
                    if (value < 0f)
                        value = range;
                    else if (value > range)
                        value = 0f;
                }
                else if (delta < 0f)
                {
                    if (value > 0f)
                        value = range;
                    else if (value < range)
                        value = 0f;
                }
                else
                    value = Mathf.Clamp(value, 0f, range);
            }
            else if (delta >= 0f)
                value = Mathf.Clamp(value, 0f, range);
            else
                value = Mathf.Clamp(value, range, 0f);
        }
        else
        {                               // divisions
            // A division count of 0 means one division per unit of the span: 0 to 10 gives 10
            // divisions.
            if (step == 0f)
                step = Mathf.Abs((float)(action.Parameters.GetDouble(1) - action.Parameters.GetDouble(0)));

            if (AxisOverride != -1f && (item.gep & ItemFlags.hcu) != 0)
            {
                value = AxisOverride;
                // Direction 0 makes the axis position count directly, without a step.
                direction = 0;

                if (AxisFrame != 0 && AxisFrame != CGameSys.m_NbFrame)
                    result = 0;
                else
                    AxisFrame = CGameSys.m_NbFrame;
            }
            else
            {
                value = (float)(action.Parameters.GetDouble(-1) - action.Parameters.GetDouble(0));
                float span = (float)(action.Parameters.GetDouble(1) - action.Parameters.GetDouble(0));
                // value becomes a fraction of the span, from 0 to 1; an empty span leaves it as an
                // offset.
                if (span != 0f) value /= span;
            }

            int divisions = (int)step;
            // Division mode: a value of 0.5 with 4 divisions gives position 2, then the direction
            // is added.
            int position = (int)(divisions * value + 0.5f) + direction;

            if ((item.gep & ItemFlags.hcm) != 0)
                position = MathUtil.WrapIndex(position, divisions + 1);
            else
            {
                // Stepping beyond the ends without wrap sets result -1 for the error sound.
                if (position > divisions || position < 0) result = -1;
                position = Mathf.Clamp(position, 0, divisions);
            }

            // Example: position 3 of 4 divisions over 0 to 10 gives 7.5.
            value = position * (float)(action.Parameters.GetDouble(1) - action.Parameters.GetDouble(0));
            if (divisions != 0) value /= divisions;
        }

        value += (float)action.Parameters.GetDouble(0);
        // The result is stored as the action's value and returned.
        action.Parameters.SetDouble(value, -1);

        return value;
    }

    /// <summary>
    /// Copies one ini section (or all whose names start with sectionName) between the settings and
    /// a file. A bare file name resolves inside the profile folder, and saving rewrites the file
    /// from scratch. Returns false if nothing was copied.
    /// </summary>
    public static bool CopyIniSection(string sectionName, string fileName, bool load, string targetName, bool allMatching = false, bool warn = true, bool forceIni = false, bool profileRoot = false)
    {
        string name = fileName;
        bool success = true;
        string path;

        // profileRoot puts the file directly in the data folder.
        if (profileRoot)
            path = CGameSys.m_DataFolder;
        else if (fileName.IndexOf('/') < 0)
        {
            // path relative to the profile directory
            DataFile.CreateFolder(CGameSys.m_Profile);
            path = CGameSys.m_Profile + '/';
        }
        else
            path = string.Empty;

        int folderLength = path.Length;
        path += name;
        // A name without an extension, or any name when forceIni is set, gets .ini.
        if (forceIni || DataFile.GetExtension(path).Length == 0)
            path = DataFile.EnsureExtension(path, ".ini");

        IniFile file = new IniFile(load ? path : null, load);
        file.FilePath = path;

        IniFile source, target;
        // With allMatching, section names must start with prefix: targetName when loading with
        // one, otherwise sectionName.
        string prefix = (load && targetName != null) ? targetName : sectionName;
        if (load) { source = file; target = Helpers.Settings; }
        else { source = Helpers.Settings; target = file; }

        int copied = 0;

        // Without allMatching the loop runs once, using the looked-up section instead of the
        // iterated one.
        for (IniSection section = source.GetFirstSection(); section != null; section = section.Next as IniSection)
        {
            if (!allMatching)
            {
                if (load)
                {
                    // Loading with targetName reads that section from the file. Without one it
                    // reads sectionName, falling back to a section named Section.
                    if (targetName != null) section = source.GetSection(targetName, false, false);
                    else
                    {
                        section = source.GetSection(sectionName, false, false);
                        if (section == null)
                            section = source.GetSection("Section", false, false);
                    }

                    // Loading always writes under sectionName.
                    name = Identity(sectionName);
                }
                else
                {
                    section = source.GetSection(sectionName, false, false);
                    // Saving writes under targetName when one is given.
                    name = Identity(targetName ?? sectionName);
                }

                if (section == null)
                {
                    if (warn)
                        Debug.LogWarningFormat("Warning: can't find section '{0}' in '{1}'\n", sectionName, source.FilePath);
                    success = false;
                    break;
                }
            }
            else
            {
                if (!Helpers.StartsWithIgnoreCase(section.Name, prefix)) continue;

                if (targetName != null)
                {
                    // Example: with sectionName Slot and targetName Save, saving copies Slot2 to
                    // Save2, and loading copies Save2 back to Slot2.
                    path = load ? sectionName : targetName;
                    path += section.Name.Substring(prefix.Length);
                    name = Identity(path);
                }
                else
                {
                    name = load ? Identity(section.Name) : section.Name;
                }
            }

            IniEntry entry = section.FirstEntry;
            while (entry != null)
            {
                // Saving keeps numeric entries numeric; loading copies every entry as text.
                if (!load)
                {
                    if (!entry.IsParsed())
                        target.SetString(name, entry.Key, entry.Value);
                    else
                        target.SetDouble(name, entry.Key, entry.NumberValue);
                }
                else
                {
                    target.SetString(name, Identity(entry.Key), Identity(entry.AsString(string.Empty, false)));
                }
                entry = (IniEntry)entry.Next;
            }
            copied++;

            if (!allMatching) break;                               // only one section
        }

        if (copied == 0)
            success = false;

        // The file is written only when a save copied at least one section.
        if (success && !load)
            file.Save(null);

        return success;
    }

    /// <summary>
    /// Writes value under entry's key, with number added into the key's trailing digits, in the
    /// same section.
    /// </summary>
    public static void SaveNumberedEntry(string value, IniEntry entry, int number)
    {
        Assert.Check(entry.Section != null, string.Empty);
        // TextBuffer is shared, so it is emptied first.
        TextBuffer.Length = 0;

        TextBuffer += entry.Key;
        // Adds number digit by digit onto the last characters of the key: "Key00" with 12 gives
        // "Key12". Digits that already exceed 0 carry no overflow.
        for (int i = TextBuffer.Length - 1; number > 0 && i >= 0; number /= Radix, i--)
            TextBuffer.Builder[i] = (char)(TextBuffer.Builder[i] + number % Radix);
        Helpers.Settings.SetString(entry.Section.Name, Identity(TextBuffer.ToString()), Identity(value));
    }

    /// <summary>
    /// Recursively sets parameter 3 of each submenu link's action chain to 0, except for links
    /// flagged hdc. Nested submenus are reset before their link.
    /// </summary>
    public static void ResetItemStates(Menu menu)
    {
        for (int i = 0; i < menu.ItemTotal; i++)
        {
            if (menu.Items[i].gkt == ItemKind.hbr)
            {
                if (menu.Items[i].SubMenu != null)
                    ResetItemStates(menu.Items[i].SubMenu);
                if ((menu.Items[i].gep & ItemFlags.hdc) == 0)
                    menu.Items[i].ActionChain.SetDouble(0d, 3);
            }
        }
    }

    /// <summary>
    /// Writes value under count numbered keys in one section. Example: "Slot00" with count 3 writes
    /// Slot00, Slot01 and Slot02; "Slot" gets the digits appended and gives the same keys.
    /// </summary>
    public static void SaveEntryRange(string sectionName, string keyName, string value, bool send, int count)
    {
        IniSection section = Helpers.Settings.GetSection(sectionName, false, true);
        string key = keyName;
        int length = key.Length;
        // A key ending in "00" is used as a prefix; each index then gets two digits appended to
        // that prefix.
        if (key[length - 1] == '0' && key[length - 2] == '0')           // ends with 00: numbered keys
            key = key.Substring(0, length - 2);

        for (int i = 0; i < count; i++)
        {
            string entryKey = key + (char)('0' + i / Radix) + (char)('0' + i % Radix);
            section.SetString(Identity(entryKey), value, Helpers.Settings);
        }
    }

    // Checks for a newer build over the web
    public static IEnumerator CheckVersionCoroutine(string url, VersionCheckMode mode, string playerName, EvalContext status, string itemName)
    {
        // The menu open at the start decides at the end whether the status item still runs.
        Menu startMenu = CurrentMenu;

        Debug.Log(url);

        // Only URLs starting with BaseUrl are requested.
        if (!Helpers.MatchesAt(url, BaseUrl, 0))
            yield break;

        bool requestCode = false;
        // This counts days since the last check using the day of the year. With no stored value
        // the default of -7 always passes the minimum wait; crossing a year boundary is fixed by
        // adding 365, e.g. day 2 minus day 360 gives -358 + 365 = 7.
        int days = DateTime.Now.DayOfYear - Helpers.Settings.GetInt("Menu", "LastVersionCheck", -7, true);
        if (days < 0) days += 365;

        // Mode 0 checks at most every 3 days and mode hfr at most every 7; other modes always
        // check.
        if (days < 3 && mode == 0 || days < 7 && mode == VersionCheckMode.hfr)
            yield break;

        // With m_Steam set, an auth session starts instead of the request; with m_Store set,
        // nothing is requested.
        if (CGameSys.m_Steam)
        {
            CSteam.BeginAuthSessionWithTicket();
            yield break;
        }

        if (CGameSys.m_Store)
            yield break;

        VersionResult result = VersionResult.hfu;
        bool missingUser = false;
        // The stored trial code is read only when TrialCode is set.
        string trialCode = TrialCode != null ? PlayerPrefs.GetString("OnTrAc") : string.Empty;

        // UserHash starts at a fixed value, and non-trial builds replace it below.
        UserHash = 2271560481u;

        if (!CGameSys.m_Trial)
        {
            if (!CGameSys.m_Store)
            {
                // A rotate-left-by-one hash limited to 31 bits: bit 30 moves to bit 0 before each
                // character code is added. For "ab": 97, then 194 + 98 = 292.
                int hash = 0;
                for (int i = 0; i < CGameSys.m_UserEmail.Length; i++)
                {
                    // The carry is taken before the shift, and bit 30 is cleared after it, so the
                    // value never reaches the sign bit through the rotation alone.
                    int carry = (hash & 0x40000000) >> 30;
                    hash <<= 1;
                    hash &= ~0x40000000;
                    hash |= carry;
                    hash += CGameSys.m_UserEmail[i];
                }
                UserHash = (uint)hash;
            }
            else
                UserHash = 1126270821u;

            // Without a user name or email, the trial counter is updated and no code or email is
            // added. Otherwise the hash is sent as eight uppercase hexadecimal digits.
            if (CGameSys.m_UserName.Length == 0 || CGameSys.m_UserEmail.Length == 0)
            {
                CGameSys.UpdateTrialCounter(false);
                missingUser = true;
            }
            else
                url += string.Format("?code={0}&email={1:X8}", CGameSys.m_UserCode, UserHash);

            if (trialCode.Length > 0)
                url += "&tc=" + trialCode;
        }
        else if (TrialCode != null && mode == VersionCheckMode.hfq)
        {
            // In trial builds, only mode hfq with TrialCode set sends a stored code or asks for a
            // new one.
            UserHash = 2271560481u;

            if (trialCode.Length > 0)
            {
                url += string.Format("?code={0}&email={1:X}", trialCode, 2271560481u);
                CGameSys.m_UserCode = trialCode;
            }
            else
            {
                url += string.Format("?code={0}&email={1:X}", "87654321", 2271560481u);
                requestCode = true;
            }
        }
        else
            url += string.Format("?code={0}&email={1:X}", "12345678", 2271560481u);

        // The name is sent only if it is not Player 1, compared ignoring case, and does not start
        // with FakePrefix.
        if (playerName != null && string.Compare(playerName, "Player 1", true) != 0 && !Helpers.MatchesAt(playerName, FakePrefix, 0))
            url += "&n=" + WWW.EscapeURL(playerName);

        url += "&Os=" + Helpers.PlatformTag() + "&Unity=1";

        UnityWebRequest request = UnityWebRequest.Get(url);
        // The status parameter is set to 2 while the request runs.
        status.SetDouble(2d, -1);

        yield return request.Send();

        // The status value was set to 2 before the request; if anything changed it while waiting,
        // this result is discarded.
        if (status.GetInt(-1) != 2)
            yield break;

        bool hasError = true;
        string response = string.Empty;

        // A network error is logged, and hasError stays true, so the result becomes hft.
        if (request.isError)
        {
            Debug.LogWarningFormat("Warning: couldn't get URL content ('{0}')", request.error);
        }
        else
        {
            response = request.downloadHandler.text;

            // The reply must end with a "\nMG-on" marker followed by its line count. A reply
            // without the marker, with a wrong count, or containing "Warning" or "Error" is
            // treated as incomplete.
            int marker = response.IndexOf("\nMG-on");
            if (marker >= 0)
            {
                int lineCount = 0;
                // Example: "5\nx\nMG-on2" contains two newlines and declares 2, so it passes.
                int.TryParse(response.Substring(marker + 6), out lineCount);
                hasError = response.Contains("Warning") || response.Contains("Error") || lineCount != Helpers.CountChar(response, '\n');
            }
        }

        if (!hasError)
        {
            int pos = 0;
            // The reply is read by position: the first line gives the build and sub-build, then
            // the following lines are read in a fixed order. Reordering these reads breaks the
            // parse.
            int lineStart = Helpers.NextLine(response, pos);
            int build = Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false));

            // A negative build means refused; the status depends on the mode, and non-trial builds
            // also update the trial counter.
            if (build < 0)
            {
                if (!CGameSys.m_Trial)
                {
                    CGameSys.UpdateTrialCounter(false);
                }
                if (mode == VersionCheckMode.hfq || mode == VersionCheckMode.hfr)
                    result = VersionResult.hfs;
                else
                    result = VersionResult.hfv;
            }
            else
            {
                // A successful non-trial check with user data clears Menu/ForceT.
                if (!CGameSys.m_Trial && !missingUser && Helpers.Settings.GetInt("Menu", "ForceT", 0, true) != 0)
                    Helpers.Settings.SetDouble("Menu", "ForceT", 0d);
                // The result is 1 only when the server build is newer; the sub-build is compared
                // only when the builds are equal and a sub-build is set.
                result = (VersionResult)(build > CGameSys.m_GameBuild ? 1 : 0);
                // The sub-build is the second token of the first line.
                int subBuild = Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false));
                if (result == 0 && CGameSys.m_GameSubBuild != 0 && mode != VersionCheckMode.hfq)
                    result = (VersionResult)(subBuild > CGameSys.m_GameSubBuild ? 1 : 0);
            }

            // Mode hfq does not record the check day, so it does not delay later checks.
            if (mode != VersionCheckMode.hfq)
                Helpers.Settings.SetDouble("Menu", "LastVersionCheck", DateTime.Now.DayOfYear);

            // pos goes back to lineStart to read the connection value.
            pos = lineStart;
            int connection = Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false));
            // A value of -3 sets NW_Intern/ConnectionTest to -1.
            if (connection == -3)
                Helpers.Settings.SetDouble("NW_Intern", "ConnectionTest", -1d);

            pos = Helpers.NextLine(response, pos);
            string text = Helpers.ReadToken(response, ref pos, true, false);
            // An empty change log, or one starting with 0, is stored as -1.
            Helpers.Settings.SetString("NW_Intern", "ChangeLog", (text.Length == 0 || text[0] == '0') ? "-1" : text);

            pos = Helpers.NextLine(response, pos);
            int sessionId = Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false));
            Helpers.Settings.SetDouble("NW_Intern", "SessionId", sessionId);

            // This token is read and dropped, which keeps the positions of the fields after it.
            Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false));

            Helpers.Settings.SetDouble("NW_Intern", "MyReputation", Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false)));

            pos = Helpers.NextLine(response, pos);
            string detectedIp = Helpers.ReadToken(response, ref pos, true, false);
            Helpers.Settings.SetString("NW_Intern", "DetectedIp", detectedIp);

            pos = Helpers.NextLine(response, pos);
            Helpers.Settings.SetDouble("NW_Intern", "NameUsed", Helpers.ParseLeadingInt(Helpers.ReadToken(response, ref pos, true, false)));

            // Only a request that was sent with the placeholder trial code expects an extra line
            // carrying the new code, which is then kept in PlayerPrefs.
            if (requestCode)
            {
                pos = Helpers.NextLine(response, pos);
                CGameSys.m_UserCode = Helpers.ReadToken(response, ref pos, true, false);
                PlayerPrefs.SetString("OnTrAc", CGameSys.m_UserCode);
            }

            // ban status
            pos = Helpers.NextLine(response, pos);
            text = Helpers.ReadToken(response, ref pos, true, false);
            if (text.Length == 0 || text[0] == '0')
                Helpers.Settings.SetDouble("NW_Intern", "BanInfo", -1d);
            else
                Helpers.Settings.SetString("NW_Intern", "BanInfo", text);
        }
        else          // downloaded text isn't complete
            result = VersionResult.hft;

        // Only the hfu result counts as the latest build; errors and newer builds both clear the
        // flag.
        IsLatestBuild = result == VersionResult.hfu;
        status.SetDouble((int)result, -1);

        // The status item runs only if the same menu is still open, unless the mode is not hfp.
        if (CurrentMenu == startMenu || mode != VersionCheckMode.hfp)
        {
            MenuItem statusItem = FindItemByName(itemName);
            if (statusItem != null)
                ExecuteItems(statusItem, ActivationSlot.gwl, 0, 0, null, 0);
            else
                Debug.LogWarningFormat("Warning: didn't find item '{0} for CheckNewBuild", itemName);
        }

        // With OnlineRanking/Elo set, that section is saved to the file named here, relative to
        // the data folder.
        if (Helpers.Settings.GetBool("OnlineRanking", "Elo", false))
            CopyIniSection("OnlineRanking", "Profiles/Mana.dat", false, null, false, true, false, true);
    }

    // Requests a licence key over the web
    public static IEnumerator KeyRequestCoroutine(string keyId, EvalContext status, string itemName)
    {
        // The status parameter is set to 4 while the request runs.
        status.SetDouble(4d, -1);

        // The request carries the short game name, the key id and the platform tag.
        string requestUrl = string.Format("https://www.vendor.example/paypal/KeyRequest.php?g={0}&Id={1}&Os={2}", CGameSys.m_GameNameShort, keyId, Helpers.PlatformTag());
        UnityWebRequest request = UnityWebRequest.Get(requestUrl);
        yield return request.Send();

        // The status value was set to 4 before the request; a changed value means this request was
        // abandoned.
        if (status.GetInt(-1) != 4)
            yield break;

        // An error is only logged; the reply text is still checked below.
        if (request.isError)
            Debug.LogWarningFormat("Warning: couldn't get URL content ('{0}')", request.error);

        // A reply without the "MG-Sign" marker gives status 3, and one beginning with "Invalid"
        // gives 1. Any other reply is saved as the key file with the marker removed and CRLF line
        // endings.
        if (Helpers.EndsWithExact(request.downloadHandler.text, "MG-Sign"))
        {
            if (Helpers.MatchesAt(request.downloadHandler.text, "Invalid", 0))
            {
                status.SetDouble(1d, -1);
            }
            else
            {
                TextFileHandle file = DataFile.OpenTextForWrite("Key.txt", true);
                file.WriteString(request.downloadHandler.text.Replace("MG-Sign", string.Empty).Replace("\n", "\r\n"));
                file.Close();
                file = null;
                // RequestKey(true) skips the file-exists check, and its KeyResult number becomes
                // the status.
                status.SetDouble((int)RequestKey(true), -1);
            }
        }
        else
            status.SetDouble(3d, -1);

        // The status item runs whenever a menu is open.
        if (CurrentMenu != null)
        {
            MenuItem statusItem = FindItemByName(itemName);
            if (statusItem != null)
                ExecuteItems(statusItem, ActivationSlot.gwl, 0, 0, null, 0);
            else
                Debug.LogWarningFormat("Warning: didn't find item '{0} for CheckNewBuild", itemName);
        }
    }

    /// <summary>
    /// Unless forced, a missing Key.txt returns hfw, and a refused check returns hfz. Otherwise the
    /// user details are stored, every menu flagged hzo reloads, and hfx is returned.
    /// </summary>
    public static KeyResult RequestKey(bool force = false)
    {
        if (!force && !DataFile.FileExists(CGameSys.m_DataFolder + "Key.txt", true))
            return KeyResult.hfw;

        if (CGameSys.CheckTrialStatus(true))
            return KeyResult.hfz;

        Helpers.Settings.SetString("Intern", "UserName", CGameSys.m_UserName);
        Helpers.Settings.SetString("Intern", "UserEmail", CGameSys.m_UserEmail);

        Menu current = CurrentMenu;
        // The load generation advances before reloading, and CurrentMenu is put back if a reload
        // replaced it.
        Menu.LoadGeneration++;
        for (int i = 0; i < MenuCount; i++)
        {
            Menu menu = Menus[i];
            if ((menu.gep & MenuFlags.hzo) != 0)
                menu.LoadMenu(menu.Name + ".menu", LoadFlags.hyu);
        }
        if (CurrentMenu != current)
        {
            CurrentMenu = current;
            SetFocusedMenu(current);
        }
        return KeyResult.hfx;
    }

    /// <summary>
    /// Clamps parameter 0 to the range 0.002 to 100: 0 becomes 0.002.
    /// </summary>
    public static void SetMouseSensitivity(ActionEntry action)
    {
        CGameSys.m_MouseSens = Mathf.Clamp((float)action.Parameters.GetDouble(0), 0.002f, 100f);
    }

    /// <summary>
    /// Called at the root of the chain. A group root (hyz) goes to OpenMenu with its Next, which is
    /// null when reached from GoBack, then unpauses and plays fvf. The main menu commits edits and
    /// runs cleanup when Helpers.hra is false. Any other menu only clears CurrentMenu and returns
    /// true.
    /// </summary>
    public virtual bool ExitMenuBack(bool withSound)
    {
        IsMenuActive = false;
        if ((CurrentMenu.gep & MenuFlags.hyz) != 0)
        {
            CGameSys.ProcessFrameInput(false);
            OpenMenu((Menu)CurrentMenu.Next, (MenuOpenFlags)(withSound ? 2 : 0));
            CGameSys.m_pCurrent.SetPause(false, 1);
            CGameSys.PlayMusic(MusicId.fvf, true);
        }
        else if (CurrentMenu.Name.Equals(MainMenuName, StringComparison.OrdinalIgnoreCase) && !Helpers.hra)
        {
            Debug.Log("=== Exit from MenuBack() ===\n");
            CommitEditSlots();
            CGameSys.m_pCurrent.RunCleanup(FontDefaults.hqe);
        }
        else
        {
            // Only here is CurrentMenu cleared directly, without OpenMenu's time, music or cursor
            // handling.
            CurrentMenu = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Performs one action of item and returns true when the rest of the item's actions must wait
    /// for a later frame. index, keepGoing and result belong to ExecuteItems' loop; origin defaults
    /// to item and receives display changes.
    /// </summary>
    public virtual bool RunItemAction(MenuItem item, ref int index, int direction, ref bool keepGoing, ref int result, MenuItem origin = null)
    {
        if (origin == null) origin = item;

        ActionEntry action = item.Actions[index];

        // Action kinds are numbered from 1, so case n handles kind n + 1.
        switch ((int)action.Kind - 1)
        {
            case 0:                 // open a submenu
                {
                    Menu menu = FindMenu(action.Parameters.GetString(0));
                    if (menu != null)
                    {
                        result = 0;
                        ArrayFactory.bxh<float>(menu.FallbackScales);

                        // Missing extra parameters leave the cleared scales at zero.
                        for (int i = 0; i < 5; i++)
                            if (action.Parameters.NodeCount > i + 1)
                                menu.FallbackScales[i] = (float)action.Parameters.GetDouble(i + 1);
                        // CallDepth goes up around the open, so deferred calls made during OnEnter
                        // are recorded one level deeper.
                        CallDepth++;
                        if (menu != CurrentMenu)
                            keepGoing = OpenMenu(menu, MenuOpenFlags.hfg);
                        else
                            menu.OnEnter(false);
                        CallDepth--;
                    }
                    else
                        Debug.LogWarningFormat("Warning: Menu '{0}' {1} doesn't exist\n", action.Parameters.GetString(0), item.DescribeItem());
                    break;
                }

            case 1:                 // start game
                // Settings are saved before the game starts.
                Helpers.Settings.Save(null);

                if (CurrentMenu == null || (CurrentMenu.gep & MenuFlags.hzk) == 0)
                    CGameSys.PlaySoundEffect(SoundEffect.fup, false, 0, 0, -1, 0, 1f);

                result = 0;

                LoopTracker.Enter(@in.hqk);
                // A crash while starting the game is logged instead of propagating, and the loop
                // tracker is re-entered.
                try
                {
                    CloseAllMenus();
                    CGameSys.m_pCurrent.IsReadyToStart(action.Parameters.GetString(0), true);
                    LoopTracker.Exit(@in.hqk);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("Crashed in EAction.e_StartGame : {0} ({1})", ex, action.Parameters.GetString(0));
                    LoopTracker.TryEnter(@in.hqk);
                }

                CGameSys.m_pCurrent.SetPause(false, 1);
                // Processing goes on only if some menu is still open afterwards.
                keepGoing = CurrentMenu != null;
                break;

            case 2:                 // end game
                // Ending from demo mode bcj reinitializes and switches the mode to bci.
                if (CGameSys.m_DemoMode == DemoMode.bcj)
                {
                    CGameSys.m_pCurrent.OnCustomInit();
                    CGameSys.m_DemoMode = DemoMode.bci;
                }
                CloseAllMenus();

                Helpers.Settings.Save(null);
                CGameSys.PlaySoundEffect(SoundEffect.fup, false, 0, 0, -1, 0, 1f);

                result = 0;

                CGameSys.m_pCurrent.CanQuit();
                CGameSys.m_pCurrent.SetPause(false, 1);
                // keepGoing false stops the rest of the list and is reported back to UpdateMenus.
                keepGoing = false;
                break;

            case 3:                 // stop sample
                CGameSys.m_pCurrent.Stop(action.Parameters.GetString(0));
                break;

            case 4:                 // quit game
                Debug.Log("=== Exit from Menu Action ===\n");

                // Edits are committed before cleanup runs.
                CommitEditSlots();

                ExitRequested = true;

                CGameSys.m_pCurrent.RunCleanup(FontDefaults.hqe);
                break;

            case 5:
                break;

            case 6:                 // leave submenu
                // CallDepth goes up around GoBack, as for opening a menu.
                CallDepth++;
                keepGoing &= GoBack(false, true);
                CallDepth--;
                result = 0;
                break;

            case 7:                 // leave all submenus
                // Leaves menus until GoBack reports the menus are closed or no menu is left.
                do
                {
                    keepGoing &= GoBack(false, true);
                } while (keepGoing && CurrentMenu != null);
                break;

            case 8:
                StepCursor(-1);

                // Clears hcf on ScratchItem, rebuilds the slots, then runs ScratchItem with no
                // actions, which only plays ExecuteItems' confirm sound.
                ScratchItem.gep &= ItemFlags.hce | ItemFlags.hcg | ItemFlags.hch | ItemFlags.hci | ItemFlags.hcj | ItemFlags.hck | ItemFlags.hcl | ItemFlags.hcm | ItemFlags.hcn | ItemFlags.hco | ItemFlags.hcp | ItemFlags.hcq |
                             ItemFlags.hcr | ItemFlags.hcs | ItemFlags.hct | ItemFlags.hcu | ItemFlags.hcv | ItemFlags.hcy | ItemFlags.hcz | ItemFlags.hda | ItemFlags.hdb | ItemFlags.hdc | ItemFlags.hdd | ItemFlags.hde
                             | ItemFlags.hdf | ItemFlags.hdg | ItemFlags.hdh | ItemFlags.hdi | ItemFlags.hdj | ItemFlags.hdk | ItemFlags.hdl;

                BuildEditSlots(CurrentMenu, true);

                ScratchItem.ActionCount = 0;
                ExecuteItems(ScratchItem, ActivationSlot.gwm, 1, 0, null, 0);
                break;

            case 9:
                BuildEditSlots(CurrentMenu, true);
                break;

            case 10:
                CommitEditSlots();
                break;

            case 11:
                CGameSys.InitSound();
                break;

            case 12:
                CGameSys.m_pCurrent.LoadVolumes();
                break;

            case 13:
                CGameSys.UpdateMusicVolume();
                break;

            case 14:
                CGameSys.m_pCurrent.ApplyResolution();
                break;

            case 15:
                CGameSys.m_pCurrent.ApplyQualitySettings(false);
                break;

            case 16:
                break;

            case 17:
                CGameSys.m_pCurrent.ReloadInputBindings();
                CGameSys.ProcessFrameInput(false);
                break;

            case 18:
                SetMouseSensitivity(action);
                break;

            case 19:
                // The cursor mode is forced so that visibility is worked out again with the new
                // setting.
                UseHardwareCursor = action.Parameters.GetBool(0);
                SetCursorMode(hja, true);
                break;

            case 20:
                Instance.SwitchProfile(false);
                break;

            case 21:
                SaveVideoMode(action);
                break;

            case 23:                // conditional jump
                {
                    bool jump;
                    int offsetIndex;
                    // With more than two parameters, the test is a range check. Otherwise the
                    // value is compared with parameter 0, as numbers if either side is nonempty
                    // and as text ignoring case if both are empty.
                    if (action.Parameters.NodeCount > 2)
                    {
                        float value = action.Parameters.GetFloat(-1);
                        // Example: value 5 with bounds 1 and 4 jumps by parameter 2.
                        jump = value < action.Parameters.GetDouble(0) || value > action.Parameters.GetDouble(1);
                        offsetIndex = 2;
                    }
                    else
                    {
                        if (!action.Parameters.IsEmpty(-1) || !action.Parameters.IsEmpty(0))
                            jump = action.Parameters.GetDouble(-1) != action.Parameters.GetDouble(0);
                        else
                            jump = !action.Parameters.GetString(-1).Equals(action.Parameters.GetString(0), StringComparison.OrdinalIgnoreCase);
                        offsetIndex = 1;
                    }
                    // hcg inverts the test.
                    if ((action.bsc & ItemFlags.hcg) != 0)
                        jump = !jump;
                    // A jump adds the offset to index; the loop increment then moves past the
                    // target, so an offset of 0 just continues.
                    if (jump)
                        index += action.Parameters.GetInt(offsetIndex);
                    break;
                }

            case 24:
                break;

            case 25:                // assign
                {
                    ExprNode node = action.Parameters.GetNode(0);
                    // Entries without a section are menu variables, which SetMenuValue also
                    // mirrors into FocusedMenu's scales.
                    if (action.Parameters.Current.Section == null)
                    {
                        // node.IsTrue() decides whether the value is stored as text or as a
                        // number.
                        if (node.IsTrue())
                        {
                            string text = node.GetString(null);
                            action.Parameters.Current.SetValue(text);
                            SetMenuValue(action.Parameters.Current, text, 0f);
                        }
                        else
                        {
                            double number = node.GetDouble();
                            action.Parameters.Current.SetNumber(number);
                            SetMenuValue(action.Parameters.Current, null, (float)number);
                        }
                    }
                    else if (node.IsTrue())
                        action.Parameters.SetString(node.GetString(null), -1, false);
                    else
                        action.Parameters.SetDouble(node.GetDouble(), -1);
                    break;
                }

            case 26:                // string concatenation
                {
                    // The action's value followed by parameter 0.
                    string text = string.Concat(action.Parameters.GetString(-1), action.Parameters.GetString(0));
                    if (action.Parameters.Current.Section == null)
                    {
                        action.Parameters.Current.SetValue(text);
                        SetMenuValue(action.Parameters.Current, text, 0f);
                    }
                    else
                        action.Parameters.SetString(Identity(text), -1, false);
                    break;
                }

            case 27:                // swap between two values
                {
                    float value = (float)action.Parameters.GetDouble(-1);
                    // Example: with parameters 1 and 2, a value of 2 becomes 1, and any other
                    // value becomes 2.
                    value = (float)(value == (float)action.Parameters.GetDouble(1) ? action.Parameters.GetDouble(0) : action.Parameters.GetDouble(1));
                    action.Parameters.SetDouble(value, -1);
                    break;
                }

            case 28:
                ComputeSliderValue(item, ref index, direction, ref keepGoing, ref result);
                break;

            case 29:                // clamp
                action.Parameters.SetDouble(Mathf.Clamp((float)action.Parameters.GetDouble(-1), (float)action.Parameters.GetDouble(0), (float)action.Parameters.GetDouble(1)), -1);
                break;

            case 30:                // cycle through listed values
                {
                    float value = (float)action.Parameters.GetDouble(-1);
                    int count = action.Parameters.NodeCount;
                    int n;
                    // Values within 0.00001 of a listed value count as equal.
                    for (n = 0; n < count; n++)
                    {
                        if (Mathf.Abs((float)action.Parameters.GetDouble(n) - value) < 0.00001f)
                            break;
                    }

                    // A value not in the list gives n = count, which then wraps or clamps.
                    if ((item.gep & ItemFlags.hcm) != 0) n = MathUtil.WrapIndex(n + direction, count);
                    else
                    {
                        int before = n;
                        // Without hcm, a step that cannot move sets result -1.
                        n = Mathf.Clamp(n + direction, 0, count - 1);
                        if (before == n)
                            result = -1;
                    }

                    action.Parameters.SetDouble((float)action.Parameters.GetDouble(n), -1);
                    break;
                }

            case 31:                // cycle through localized texts
                {
                    string prefix = item.Display.Name + '1' + '_';
                    string currentValue = action.Parameters.GetString(-1);
                    int count = action.Parameters.GetInt(0);
                    int n;
                    // A null value starts from index 0; a value that matches no key leaves n at
                    // count before the step.
                    if (currentValue != null)
                    {
                        for (n = 0; n < count; n++)
                        {
                            // Keys are name + "1_" + two digits counting from 01.
                            string key = prefix + (char)('0' + (n + 1) / Radix) + (char)('0' + (n + 1) % Radix);
                            string text = GetLocalized(key, true, false);
                            if (text.Equals(currentValue, StringComparison.OrdinalIgnoreCase))
                                break;
                        }
                    }
                    else
                        n = 0;

                    n += direction;
                    if ((item.gep & ItemFlags.hcm) != 0) n = MathUtil.WrapIndex(n, count);
                    else
                    {
                        int before = n;
                        n = Mathf.Clamp(n, 0, count - 1);
                        // Without hcm, stepping past either end sets result -1.
                        if (before != n)
                            result = -1;
                    }

                    // Parameter 1 receives the zero-based index, while the text comes from the
                    // one-based key.
                    action.Parameters.SetDouble(n, 1);
                    n++;

                    // Example: index 2 reads the key name + "1_03".
                    string nextKey = prefix + (char)('0' + n / Radix) + (char)('0' + n % Radix);
                    action.Parameters.SetString(GetLocalized(nextKey, true, false), -1, false);
                    break;
                }

            case 32:
            case 33:
            case 34:                // edit text
                // Parameter 1, when given, names the edit menu; TextCfg is the default.
                if (action.Parameters.NodeCount > 1)
                    keepGoing &= BeginEdit(item, action, action.Parameters.GetString(1));
                else
                    keepGoing &= BeginEdit(item, action, "TextCfg");
                // Editing defers the rest of the item's actions until the edit ends.
                return true;

            case 36:                // cycle profiles
                {
                    string profile = action.Parameters.GetString(-1);
                    // Profiles cycle with Default as the none value, between the last file and the
                    // first.
                    string next = CycleFileValue("Profiles/*.ini", profile, direction, "Default", false);
                    action.Parameters.SetString(next, -1, true);
                    break;
                }

            case 37:
            case 38:
                // Both kinds start a coroutine that ends once a key is bound or refused.
                Helpers.StartCoroutine(WaitForInputCoroutine(action));
                break;

            case 39:
                // hcl asks CycleEntryName to reload the bindings.
                CycleEntryName(action.Parameters.Current, action.Parameters.GetString(0), (action.bsc & ItemFlags.hcl) != 0);
                break;

            case 40:
                Helpers.StartCoroutine(WaitForAxisCoroutine(action));
                break;

            case 41:                // set input binding
                {
                    // Parameter 0 spells the binding: Axe< or Axe> followed by an axis number, or
                    // Button followed by a button number. For example "Axe>2" gives AnalogAxePos,
                    // axis 2.
                    string text = action.Parameters.GetString(0);
                    string type;
                    int start;
                    if (Helpers.StartsWithIgnoreCase(text, "Axe<"))
                    {
                        type = "AnalogAxeNeg";
                        start = "Axe<".Length;
                    }
                    else if (Helpers.StartsWithIgnoreCase(text, "Axe>"))
                    {
                        type = "AnalogAxePos";
                        start = "Axe>".Length;
                    }
                    else if (Helpers.StartsWithIgnoreCase(text, "Button"))
                    {
                        type = "Button";
                        start = "Button".Length;
                    }
                    else
                    {
                        Assert.Check(false, string.Empty);
                        type = "Button";
                        start = "Button".Length;
                    }

                    int number;
                    // A failed parse leaves number at 0.
                    if (start < text.Length)
                        int.TryParse(text.Substring(start), out number);
                    else
                        number = 0;

                    SaveInputBinding(action.Parameters.Current, type, number, null, (action.bsc & ItemFlags.hcl) != 0);
                    break;
                }

            case 42:                // multiply and add
                {
                    float value = (float)action.Parameters.GetDouble(-1);
                    float factor = (float)action.Parameters.GetDouble(0);
                    float addend = (float)action.Parameters.GetDouble(1);
                    float scale = (float)action.Parameters.GetDouble(2);
                    // Fewer than three parameters make the scale default to 1.
                    if (action.Parameters.NodeCount < 3) scale = 1f;

                    // Example: value 4, factor 2, addend 3 and scale 1 give 11.
                    value = value * factor + addend * scale;

                    // hcv truncates toward zero and hdk floors, so -2.5 becomes -2 or -3.
                    if ((action.bsc & ItemFlags.hcv) != 0) value = (int)value;
                    else if ((action.bsc & ItemFlags.hdk) != 0) value = Mathf.Floor(value);

                    action.Parameters.SetDouble(value, -1);
                    break;
                }

            case 43:                // divide
                {
                    float value = (float)action.Parameters.GetDouble(-1);
                    float divisor = (float)action.Parameters.GetDouble(0);

                    // Division by zero keeps the value and logs a warning.
                    if (divisor != 0f) value = value / divisor;
                    else
                        Debug.LogWarningFormat("Warning: DivCfg divides by 0{0}\n", item.DescribeItem());

                    if ((action.bsc & ItemFlags.hcv) != 0) value = (int)value;
                    else if ((action.bsc & ItemFlags.hdk) != 0) value = Mathf.Floor(value);

                    action.Parameters.SetDouble(value, -1);
                    break;
                }

            case 44:
                StepCursor(1);
                break;

            case 45:
            case 46:                // select item by name
                {
                    string name = action.Parameters.GetString(0);
                    bool hidden = false;
                    int i;
                    // Only FocusedMenu is searched.
                    for (i = 0; i < FocusedMenu.ItemTotal; i++)
                    {
                        MenuItem candidate = FocusedMenu.Items[i];
                        if (candidate.Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            candidate.UpdateVisibility();

                            // Kind gyr selects an item even when it carries hci, then checks it
                            // with StepCursor(0).
                            if ((candidate.gep & ItemFlags.hci) == 0 || action.Kind == ActionKind.gyr)
                            {
                                TrySelectItem(ActivationSlot.gwm, true, ActivationSlot.gwn);
                                FocusedMenu.FirstItemIndex = i;

                                FocusedMenu.ActiveItems[0] = candidate;
                                CurrentItem = candidate;

                                // The focused menu takes the traversal menu's parent link and
                                // becomes the traversal menu.
                                FocusedMenu.SubMenus[0] = TraversalMenu.SubMenus[0];

                                TraversalMenu = FocusedMenu;

                                RefreshHoverCursor();

                                if (action.Kind == ActionKind.gyr)
                                {
                                    StepCursor(0);
                                }
                                break;
                            }
                            hidden = true;
                        }
                    }
                    // The loop reaches ItemTotal only when nothing was selected; hidden picks
                    // which message is logged.
                    if (i == FocusedMenu.ItemTotal)
                        Debug.LogWarningFormat("Warning: can't {0} '{1}'{2}\n", hidden ? "select item (because it's hidden)" : "find item", name, item.DescribeItem());
                    break;
                }

            case 47:
                Helpers.Settings.Save(null);
                break;

            case 48:
                {
                    // Reloads the settings file from disk and installs it, carrying over from the
                    // current settings.
                    IniFile copy = new IniFile(Helpers.Settings.FilePath, true);
                    ApplyIniSettings(copy, Helpers.Settings, false);
                    break;
                }

            case 49:
                // Case 49 stores the current menu and closes all menus; case 50 reopens it.
                SavedMenu = CurrentMenu;
                OpenMenu(null, MenuOpenFlags.hfg);
                break;

            case 50:
                if (SavedMenu != null)
                {
                    Menu restored = CurrentMenu;
                    // A menu open at this point is opened on top of the saved one, and the walk to
                    // its root sets Menu/InGame from hyz. Without one, the saved menu itself is
                    // opened.
                    CurrentMenu = SavedMenu;
                    if (restored != null)
                    {
                        OpenMenu(restored, MenuOpenFlags.hfg);
                        while (restored.Next != null)
                            restored = (Menu)restored.Next;
                        if ((restored.gep & MenuFlags.hyz) != 0)
                            Helpers.Settings.SetDouble("Menu", "InGame", 1d);
                        else
                            Helpers.Settings.SetDouble("Menu", "InGame", 0d);
                    }
                    else
                        OpenMenu(CurrentMenu, MenuOpenFlags.hfg);

                    SavedMenu = null;
                }
                break;

            case 51:
            case 52:
                {
                    string targetName;

                    if (action.Parameters.NodeCount > 2) targetName = action.Parameters.GetString(2);
                    else targetName = null;

                    // Kind gyy loads and any other kind saves, copying a single section.
                    if (!CopyIniSection(action.Parameters.GetString(0), action.Parameters.GetString(1), action.Kind == ActionKind.gyy, targetName, false, true, false, false))
                        Debug.LogWarningFormat("Warning: can't find section in Load/SaveIniSection{0}\n", item.DescribeItem());
                    break;
                }

            case 53:
            case 54:
                {
                    string targetName;

                    if (action.Parameters.NodeCount > 2) targetName = action.Parameters.GetString(2);
                    else targetName = null;

                    // The same with allMatching, so every section with the prefix is copied; kind
                    // gyz loads.
                    if (!CopyIniSection(action.Parameters.GetString(0), action.Parameters.GetString(1), action.Kind == ActionKind.gyz, targetName, true, true, false, false))
                        Debug.LogWarningFormat("Warning: can't find section in Load/SaveIniSection{0}\n", item.DescribeItem());
                    break;
                }

            case 55:                // read an entry from every profile file
                {
                    string prefix = action.Parameters.GetString(0);
                    string path = action.Parameters.GetString(1);
                    string section = action.Parameters.GetString(2);
                    int count;
                    // The count defaults to Radix, 10.
                    if (action.Parameters.NodeCount >= 4) count = action.Parameters.GetInt(3);
                    else count = Radix;

                    string folder = CGameSys.m_Profile;
                    DataFile.CreateFolder(folder);
                    folder = folder + '/';
                    string pattern = prefix + '*' + ".ini";

                    for (int i = 0; i < count; i++)
                    {
                        string key = prefix;
                        // Indices above 9 use letters: 10 gives 'A'.
                        if (i < Radix) key += (char)('0' + i);
                        else key += (char)('A' + i - Radix);
                        // Every result key starts at -1, so profiles without the entry leave it
                        // there.
                        Helpers.Settings.SetDouble(section, Identity(key), -1d);
                    }

                    // Path has the form "/Section/Entry"; the leading slash is optional.
                    int start = path[0] == '/' ? 1 : 0;
                    int slash = path.IndexOf('/', start);

                    if (slash >= 0)
                    {
                        string entryName = path.Substring(slash + 1);
                        // Example: "/Game/Profile" gives section Game and entry Profile.
                        string sectionName = path.Substring(start);
                        sectionName = sectionName.Substring(0, slash - start);

                        string[] files = DataFile.SearchFiles(folder, pattern, true, false, null);

                        foreach (string file in files)
                        {
                            IniFile ini = new IniFile(file, true);

                            string fileName = DataFile.EnsureExtension(file, string.Empty);
                            string key = prefix;
                            // Each file's result goes under prefix plus the last character of its
                            // name.
                            key += fileName[fileName.Length - 1];

                            string value = ini.GetString(sectionName, entryName, null);

                            if (value != null) Helpers.Settings.SetString(section, Identity(key), Identity(value));
                            else Helpers.Settings.SetDouble(section, Identity(key), -1d);
                        }
                    }
                    else
                        Debug.LogWarningFormat("Warning: bad format '{0}' for /Section/Entry in e_GetIniInfo{1}\n", path, item.DescribeItem());
                    break;
                }

            case 56:
                SaveResolution(action.Parameters.GetString(0));
                break;

            case 57:
                SaveDeviceName(action);
                break;

            case 58:
                if (ActiveEditor != null) ActiveEditor.ClearHelpState();
                break;

            case 59:
                ResetItemStates(CurrentMenu);
                break;

            case 60:                // call the actions of another item
                {
                    // An item already cached in the node skips the search by name.
                    ExpressionEvaluator.ObjectNode cache = action.Parameters.GetNode(0).Data as ExpressionEvaluator.ObjectNode;
                    MenuItem target = cache != null ? cache.Payload as MenuItem : null;
                    if (target == null)
                    {
                        string targetName = action.Parameters.GetString(1);
                        // The target found is cached in the node so later calls skip the search.
                        target = FocusedMenu != null ? FocusedMenu.FindItem(targetName, false, true) : FindItemByName(targetName);
                        cache.Payload = target;
                    }

                    if (target != null)
                    {
                        if (action.Parameters.NodeCount > 2)
                        {
                            // The five scales are saved for each call depth and restored after the
                            // call, so nested calls don't lose their arguments.
                            if (CallDepth < SavedVariables.Length)
                            {
                                for (int i = 0; i < 5; i++)
                                    SavedVariables[CallDepth][i] = FocusedMenu.FallbackScales[i];
                            }
                            else
                                Debug.LogErrorFormat("Too much Function recursive calls ! (Max = {0}", SavedVariables.Length);

                            // Parameters from 2 onward become the callee's scales, and
                            // SetFocusedMenu publishes them as the persistent variables.
                            for (int i = 2; i < action.Parameters.NodeCount; i++)
                                FocusedMenu.FallbackScales[i - 2] = (float)action.Parameters.GetDouble(i);

                            SetFocusedMenu(FocusedMenu);
                        }

                        CallDepth++;
                        // hcy keeps the caller's focus inside ExecuteItems; slot gwl requires the
                        // explicit target.
                        keepGoing &= ExecuteItems(target, ActivationSlot.gwl, 0, ItemFlags.hcy, origin, 0);
                        CallDepth--;

                        if (action.Parameters.NodeCount > 2)
                        {
                            if (CallDepth < SavedVariables.Length)
                            {
                                for (int i = 0; i < 5; i++)
                                    FocusedMenu.FallbackScales[i] = SavedVariables[CallDepth][i];
                            }
                            SetFocusedMenu(FocusedMenu);
                        }
                        // A deeper call that deferred also defers this one.
                        if (CallDepth + 1 < PendingCalls.Length && PendingCalls[CallDepth + 1].Active())
                            return true;
                    }
                    else
                        Debug.LogWarningFormat("Warning: Function item '{0}' not found {1}\n", action.Parameters.GetString(1), item.DescribeItem());
                    break;
                }

            case 61:                // remove section
                {
                    string section = action.Parameters.GetString(0);
                    // With a second parameter, the section is flagged only if it exists.
                    if (action.Parameters.NodeCount <= 1 || Helpers.Settings.GetSection(section, false, false) != null)
                        Helpers.Settings.SetSectionFlag(Identity(section), true, true);
                    break;
                }

            case 62:
                // Restarts the menu timeout.
                LastTimeTick = Helpers.RealTime;
                break;

            case 63:
                {
                    string target = action.Parameters.GetString(0);
                    // hcv treats parameter 0 as a localization code when it resolves to text.
                    if ((action.bsc & ItemFlags.hcv) != 0)
                    {
                        string localized = GetLocalized(target, false, false);
                        if (localized != null)
                            target = localized;
                    }

                    Helpers.OpenAddress(DataFile.NormalizeSlashes(target), true);
                    break;
                }

            case 64:                // delete profile
                {
                    string profileName = action.Parameters.GetString(0);
                    // An empty name deletes nothing.
                    if (profileName.Length != 0)
                    {
                        string profilePath = CGameSys.m_DataFolder + "Profiles/" + profileName;
                        DataFile.DeleteDirectory(profilePath, true);
                        DataFile.DeleteFile(DataFile.EnsureExtension(profilePath, ".ini"));

                        Helpers.Settings.SetString("Game", "Profile", "Default");

                        // keepCurrent is set, so the deleted profile's settings are not saved
                        // before switching.
                        Instance.SwitchProfile(true);
                    }
                    break;
                }

            case 65:
            case 66:
            case 67:
                break;

            case 68:
                // Returning true defers the remaining actions to the next frame.
                return true;

            case 69:
            case 70:
            case 71:
            case 72:
            case 73:
            case 74:
            case 75:
                break;

            case 76:                // check for new build
                {
                    string url = action.Parameters.GetString(1);
                    // Parameters: 0 is the status item name, 1 the URL, 2 the mode and 3 an
                    // optional player name. The action's parameters receive the status.
                    int mode = action.Parameters.GetInt(2);
                    string playerName;
                    if (action.Parameters.NodeCount > 2) playerName = action.Parameters.GetString(3);
                    else playerName = null;
                    Helpers.StartCoroutine(CheckVersionCoroutine(url, (VersionCheckMode)mode, playerName, action.Parameters, action.Parameters.GetString(0)));
                    break;
                }

            case 77:
                // Parameter 1 is the key id and parameter 0 the status item.
                Helpers.StartCoroutine(KeyRequestCoroutine(action.Parameters.GetString(1), action.Parameters, action.Parameters.GetString(0)));
                break;

            case 78:
                // The KeyResult number becomes the action's value.
                action.Parameters.SetDouble((int)RequestKey(false), -1);
                break;

            case 79:
            case 80:
            case 81:
            case 82:
            case 83:
            case 84:
                break;

            case 85:
                // index -1 makes ExecuteItems stop the list.
                index = -1;
                break;

            case 86:
                {
                    string section = action.Parameters.GetString(0);
                    string key = action.Parameters.GetString(1);
                    string value = action.Parameters.GetString(3);
                    bool send = action.Parameters.GetInt(4) != 0;
                    int count = action.Parameters.GetInt(2);
                    SaveEntryRange(section, key, value, send, count);
                    break;
                }

            case 87:
            case 88:
                break;

            case 89:
                CGameSys.m_pCurrent.SetPause(!CGameSys.m_Pause, 1);
                break;

            case 90:                // text colors
                // Colours apply to origin, so an item called from another one restyles its caller.
                origin.Display.Layout.TextColor = (action.Parameters.GetNode(0).Data as ExpressionEvaluator.ColorNode).Value;
                if (action.Parameters.NodeCount > 1)
                {
                    origin.Display.Layout.ShadowColor = (action.Parameters.GetNode(1).Data as ExpressionEvaluator.ColorNode).Value;
                    if (action.Parameters.NodeCount > 2)
                        origin.Display.Layout.OutlineColor = (action.Parameters.GetNode(2).Data as ExpressionEvaluator.ColorNode).Value;
                }
                break;

            case 91:
                origin.Display.Layout.ShadowColor = (action.Parameters.GetNode(0).Data as ExpressionEvaluator.ColorNode).Value;
                break;

            case 92:
                origin.Display.Layout.OutlineColor = (action.Parameters.GetNode(0).Data as ExpressionEvaluator.ColorNode).Value;
                break;

            case 93:                // change picture
                {
                    Drawable picture = (action.Parameters.GetNode(0).Data as ExpressionEvaluator.ObjectNode).Payload as Drawable;
                    // The old picture is released before the new one is retained.
                    origin.Display.Image.Release();
                    origin.Display.Image = picture;
                    picture.Retain();

                    // gcp follows the new picture's dic() result.
                    if (picture.dic())
                        origin.Display.gep |= MenuEntry.DisplayFlags.gcp;
                    else
                        origin.Display.gep &= ~MenuEntry.DisplayFlags.gcp;
                    break;
                }

            case 94:                // localized text by number
                {
                    string key;
                    if (action.Parameters.NodeCount <= 2)
                        key = item.Display.Name;
                    else
                        key = action.Parameters.GetString(2);

                    // Numbers start at 1 after the offset; from 100, three digits are used.
                    int number = action.Parameters.GetInt(0) + 1;
                    int offset;
                    if (action.Parameters.NodeCount > 1)
                        offset = action.Parameters.GetInt(1);
                    else offset = 0;
                    // Example: value 41 with offset 0 gives number 42 and the key name + "42";
                    // value 141 gives "142".
                    number -= offset;

                    if (number >= 100)
                        key += (char)('0' + number / 100);
                    key += (char)('0' + (number / Radix) % Radix);
                    key += (char)('0' + number % Radix);
                    string text = GetLocalized(key, false, false);
                    // A missing text stores -1.
                    action.Parameters.SetString(text != null ? text : "-1", -1, false);
                    break;
                }

            case 95:                // formatted text
                {
                    string[] values = new string[action.Parameters.NodeCount - 1];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = action.Parameters.GetString(i + 1);
                    // Parameter 0 is the format string and the others are its arguments.
                    string text = string.Format(action.Parameters.GetString(0), (object[])values);
                    action.Parameters.SetString(text, -1, false);
                    break;
                }

            case 96:
                {
                    // Argument i of the format string is parameter i + 1, taken from the shared
                    // FormatArgs array.
                    ArrayFactory.bxh<string>(FormatArgs);
                    for (int i = 1; i < action.Parameters.NodeCount; i++)
                        FormatArgs[i - 1] = action.Parameters.GetString(i);
                    string text = string.Format(action.Parameters.GetString(0), (object[])FormatArgs);
                    action.Parameters.SetString(text, -1, false);
                    break;
                }

            case 98:
                // Result -1 plays the error sound after the action list.
                result = -1;
                break;

            case 99:                // play sound effect
                {
                    // Sound numbers start at 1, and effect ids are offset by 4.
                    int effect = action.Parameters.GetInt(0) - 1 + 4;
                    int variant = -1;
                    if (action.Parameters.NodeCount > 1)
                    {
                        variant = action.Parameters.GetInt(1);

                        int soundNumber = effect - 4 + 1;
                        SoundEngine.ClipSet clips = SoundEngine.GetClipSet("SoundFxAc", "Sound" + soundNumber.ToString("D2"), null);
                        // Example: variant 5 with 3 clips plays clip 2.
                        if (clips.Clips.Length > 0)
                            variant = variant % clips.Clips.Length;
                    }
                    CGameSys.PlaySoundEffect((SoundEffect)effect, true, 0, 0, variant, 0, 1f);

                    // Result 0 suppresses the confirm sound.
                    result = 0;
                    break;
                }

            case 100:               // next refresh rate of the current resolution
                {
                    int mode = VideoModeIndex;
                    // Steps to the next mode with the same width and height, wrapping around; it
                    // stops at the current mode when no other exists.
                    do
                    {
                        mode = mode + direction;
                        if (mode >= Resolutions.Length) mode = 0;
                        else if (mode < 0) mode = Resolutions.Length - 1;
                    } while (Resolutions[mode].width != Resolutions[VideoModeIndex].width || Resolutions[mode].height != Resolutions[VideoModeIndex].height);

                    // Only a different mode is stored, and its refresh rate becomes the action
                    // value.
                    if (VideoModeIndex != mode)
                    {
                        VideoModeIndex = mode;
                        Helpers.Settings.SetDouble("VideoMode", "CurrentMode", VideoModeIndex);
                        action.Parameters.SetDouble(Resolutions[mode].refreshRate, -1);
                    }
                    break;
                }

            case 101:               // next video mode
                {
                    int mode = VideoModeIndex;
                    // Steps one mode in the given direction with wraparound, so the last mode
                    // steps forward to 0.
                    mode = mode + direction;
                    if (mode >= Resolutions.Length) mode = 0;
                    else if (mode < 0) mode = Resolutions.Length - 1;

                    if (VideoModeIndex != mode)
                    {
                        VideoModeIndex = mode;
                        Helpers.Settings.SetDouble("VideoMode", "CurrentMode", VideoModeIndex);
                    }
                    break;
                }

            case 102:
                action.Parameters.SetString(Identity(FakePrefix + action.Parameters.GetString(-1)), -1, false);
                break;

            case 103:
                // Only while a repeat is running, or when the action has any parameter.
                if (LastPressedIndex != -1 || action.Parameters.NodeCount > 0)
                {
                    // Backdating the last input allows an immediate repeat.
                    LastInputTime = Helpers.GameTime - 10d;
                    result = 0;
                }
                break;

            case 104:
                {
                    string text = action.Parameters.GetString(0);
                    int number = action.Parameters.GetInt(1);

                    // Parameter 0 is the language and parameter 1 the index passed to
                    // ShowTextPopup.
                    ShowTextPopup(text, number, "Text");
                    break;
                }

            case 105:
                break;

            case 106:
                Menus[Menus.Length + 1] = null;
                break;

            case 107:
                Debug.LogFormat("Log -> {0}\n", action.Parameters.GetString(0));
                break;

            case 108:
                break;

            case 109:
                HideCursor = true;
                break;

            case 112:
            case 113:               // encrypt / decrypt
                {
                    // The 64-bit key is stored as two 32-bit halves; the shift reuses
                    // MaxEditSlots, which equals 32, so changing that constant would corrupt the
                    // stored key.
                    ulong key = (uint)PlayerPrefs.GetInt("CryptingKeyLow");
                    key += (ulong)(uint)PlayerPrefs.GetInt("CryptingKeyHigh") << MaxEditSlots;

                    // A zero key means no key has been stored yet: decrypting then yields an empty
                    // string, while encrypting first creates and stores a new random key.
                    if (key == 0)
                    {
                        if (action.Kind == ActionKind.hbf)
                        {
                            action.Parameters.SetString(string.Empty, -1, false);
                            break;
                        }
                        key = Helpers.Generator.NextUInt();
                        key += (ulong)Helpers.Generator.NextUInt() << MaxEditSlots;
                        PlayerPrefs.SetInt("CryptingKeyLow", (int)key);
                        PlayerPrefs.SetInt("CryptingKeyHigh", (int)(key >> MaxEditSlots));
                    }

                    string source = action.Parameters.GetString(-1);
                    string output = string.Empty;
                    for (int i = 0; i < source.Length; i++)
                    {
                        char ch = source[i];
                        int code;
                        // Only characters from '!' up to 255 are shifted, inside a ring of 223
                        // codes, so the result stays in the same range; spaces, control characters
                        // and wider characters pass through unchanged.
                        if (ch >= '!' && ch < 256)
                        {
                            // Example: with key % 223 = 10, 'A' (code 32 from '!') encrypts to
                            // code 42, which is 'K'.
                            code = ch - '!';
                            if (action.Kind == ActionKind.hbf)
                            {
                                // Decrypting subtracts the same per-character offset that
                                // encrypting added, wrapping below zero, so both directions must
                                // rotate the key the same way.
                                code -= (int)(key % 223);
                                if (code < 0) code += 223;
                            }
                            else
                            {
                                code += (int)(key % 223);
                                if (code >= 223) code -= 223;
                            }
                            ch = (char)(code + '!');
                        }
                        output += ch;
                        // The key rotates right by 5 bits within its low 32 bits after each
                        // character, so the offset changes from one character to the next; the
                        // high half is dropped after the first step.
                        ulong low = key & 0x1f;
                        key >>= 5;
                        key |= low << 27;
                    }
                    action.Parameters.SetString(output, -1, false);
                    break;
                }

            case 114:               // key name
                {
                    // Parameter 0 is a key number, and parameter 1 receives a mode: 2 for glc, 1
                    // for keys 0 and 1, otherwise 0.
                    hq key = (hq)action.Parameters.GetInt(0);
                    // Slots outside 0 to 71 give a placeholder name.
                    action.Parameters.SetString((int)key >= 0 && (int)key < 72 ? InputBuffer.gog[(int)key] : "<WrongKeyNum>", -1, false);

                    int mode;
                    if (key == hq.glc)
                        mode = 2;
                    else if ((int)key <= 1)
                        mode = 1;
                    else mode = 0;

                    ExprNode node = action.Parameters.GetNode(1);
                    node.SetFloat(mode);
                    break;
                }

            case 115:
                {
                    string code = action.Parameters.GetString(0);
                    action.Parameters.SetString(Localization.GetText(code, true, 0), -1, false);
                    break;
                }

            case 116:
                InputBuffer.ciz(Helpers.Settings);
                InputBuffer.cix(Helpers.Settings);
                break;

            case 117:
                PrivacyManager.RequestPrivacyPage();
                break;

            case 118:
                PrivacyManager.OnPrivacyChanged(action.Parameters.GetBool(0));
                break;

            case 22:
            case 35:
            case 97:
            case 110:
            case 111:
            default:
                // Unknown kinds are logged and treated as done.
                Debug.LogErrorFormat("Warning: unknown action '{0}' {1} doesn't exist\n", action.Kind, item.DescribeItem());
                break;
        }

        return false;
    }

    // Waits for a key or button to bind
    public static IEnumerator WaitForInputCoroutine(ActionEntry action)
    {
        // The current value is saved so that cancelling restores it.
        SetPendingEdit(action.Parameters);

        // Parameter 1 is shown while waiting.
        string defaultText = action.Parameters.GetString(1);
        action.Parameters.SetString(defaultText, -1, false);

        InputLocked = IsWaitingInput = true;

        // Parameter 0, when present, selects the wait mode; hgb is the default.
        WaitMode mode = WaitMode.hgb;
        if (action.Parameters.NodeCount >= 1) mode = (WaitMode)action.Parameters.GetInt(0);

        // Intern/WaitingInput stays true for as long as the coroutine waits.
        Helpers.Settings.SetBool("Intern", "WaitingInput", true);

        while (true)
        {
            // This is set again every frame while waiting.
            InputBuffer.gox = 2;
            yield return null;

            // Outside hgb, the shown text follows InputBuffer.gou on each frame.
            if (mode != WaitMode.hgb)
                action.Parameters.SetString(InputBuffer.gou != 0 ? InputBuffer.cja(string.Empty, InputBuffer.gou) : defaultText, -1, false);

            // Each frame, every key code is scanned for the first one pressed.
            if (InputBuffer.ciq())
            {
                for (int i = 0; i < InputBuffer.goe.Length; i++)
                {
                    KeyCode key = (KeyCode)InputBuffer.goe.GetValue(i);

                    // Generic joystick buttons are ignored for kind gyk.
                    if (action.Kind == ActionKind.gyk && key >= KeyCode.JoystickButton0 && key <= KeyCode.JoystickButton19)
                        continue;

                    if (InputBuffer.cis(key))
                    {
                        // A key already held as a modifier is not taken as the binding.
                        if (mode != WaitMode.hgb && InputBuffer.cjb(key))
                            continue;

                        bool accepted = false;
                        CancelPendingEdit();

                        // Accepted keys: for gyk, any key except the first three mouse buttons.
                        // Otherwise, keys that are neither mouse buttons 0 to 6 nor joystick
                        // buttons.
                        if (action.Kind == ActionKind.gyk && (key < KeyCode.Mouse0 || key > KeyCode.Mouse2) || (key < KeyCode.Mouse0 || key > KeyCode.Mouse6) && (key < KeyCode.JoystickButton0 || key > KeyCode.Joystick8Button19))
                        {
                            // Unless the mode is glc, the binding is refused while glc is held.
                            if (mode == WaitMode.glc || !InputBuffer.cjh(hq.glc))
                            {
                                string name;
                                // Only keys with a name in gor are bound; other keys play the
                                // error sound.
                                if (InputBuffer.gor.TryGetValue(key, out name))
                                {
                                    if (mode != WaitMode.hgb && InputBuffer.gou != 0)
                                        name += " " + InputBuffer.gou;
                                    CycleEntryName(action.Parameters.Current, name, true);
                                    CGameSys.PlaySoundEffect(SoundEffect.fuq, false, 0, 0, -1, 0, 1f);
                                    accepted = true;
                                }
                            }
                        }

                        if (!accepted) CGameSys.PlaySoundEffect(SoundEffect.fus, false, 0, 0, -1, 0, 1f);
                        CGameSys.ProcessFrameInput(false);
                        InputLocked = IsWaitingInput = false;
                        LastPressedIndex = -1;
                        // The key scan is delayed by 0.5 s so the captured key is not read as menu
                        // input.
                        LastInputTime = Helpers.GameTime + 0.5;
                        Helpers.Settings.SetBool("Intern", "WaitingInput", false);

                        yield break;
                    }
                }
            }
        }
    }

    // Waits for a joystick button or axis to bind
    private static IEnumerator WaitForAxisCoroutine(ActionEntry action)
    {
        SetPendingEdit(action.Parameters);
        action.Parameters.SetString(action.Parameters.GetString(0), -1, false);

        InputLocked = IsWaitingInput = true;

        Helpers.Settings.SetBool("Intern", "WaitingInput", true);

        bool captured = false;

        // The section of the entry being bound picks the joystick.
        string group = action.Parameters.Current.Section.Name;
        float[] axisStart = new float[Radix];

        // The joystick number comes from the last digit of the section name: "Joy2" gives index 1.
        int joystick = group.Length > 0 ? group[group.Length - 1] - '1' : 0;
        InputLocked = IsWaitingInput = true;

        // The axis positions at the start are the baseline that movement is measured from.
        for (int i = 0; i < axisStart.Length; i++)
            axisStart[i] = InputBuffer.cjp(joystick, i);

        // Each joystick owns 20 consecutive button codes; joystick index 1 starts at
        // Joystick2Button0.
        KeyCode firstButton = KeyCode.Joystick1Button0 + joystick * 20;
        KeyCode lastButton = KeyCode.Joystick1Button0 + (joystick + 1) * 20 - 1;

        InputBuffer.gox = 80;

        // An axis must move past this threshold from its starting value, so resting offsets are
        // ignored.
        float threshold = Mathf.Min(InputBuffer.gpd, Mathf.Max(0f, 1f - (InputBuffer.gpd + 0.15f)));

        while (true)
        {
            yield return null;

            int scan;
            bool found = false;

            if (InputBuffer.ciq())
            {
                for (scan = 0; scan < InputBuffer.goe.Length; scan++)
                {
                    KeyCode key = (KeyCode)InputBuffer.goe.GetValue(scan);

                    // Generic joystick codes are skipped; only numbered joystick buttons can bind.
                    if (key >= KeyCode.JoystickButton0 && key <= KeyCode.JoystickButton19)
                        continue;

                    if (UnityEngine.Input.GetKeyDown(key))
                    {
                        if (key >= firstButton && key <= lastButton)
                        {
                            CancelPendingEdit();
                            // Button numbers are counted from this joystick's first button.
                            SaveInputBinding(action.Parameters.Current, "Button", (int)key - (int)firstButton, null, true);
                            captured = true;
                            break;
                        }
                        // A key that is not a joystick button cancels the capture.
                        if (key < KeyCode.JoystickButton0 || key > KeyCode.Joystick8Button19)
                        {
                            CancelPendingEdit();
                            break;
                        }
                    }
                }
                // A key that ended the loop counts as found, and the axes are not scanned.
                if (scan != InputBuffer.goe.Length)
                    found = true;
            }

            if (!found)
            {
                for (scan = 0; scan < Radix; scan++)
                {
                    float axis = InputBuffer.cjp(joystick, scan);

                    if (axis != 0f && Mathf.Abs(axis - axisStart[scan]) > threshold)
                    {
                        CancelPendingEdit();
                        // The sign of the axis decides the binding type.
                        SaveInputBinding(action.Parameters.Current, axis < 0f ? "AnalogAxeNeg" : "AnalogAxePos", scan, null, true);
                        captured = true;
                        break;
                    }
                }
                // Nothing moved; keep waiting.
                if (scan == Radix)
                    continue;
            }

            // Reached after a button binding, a cancel or an axis binding.
            CGameSys.ProcessFrameInput(false);
            InputLocked = IsWaitingInput = false;
            LastPressedIndex = -1;
            LastInputTime = Helpers.GameTime;
            Helpers.Settings.SetBool("Intern", "WaitingInput", false);
            CGameSys.PlaySoundEffect(captured ? SoundEffect.fuq : SoundEffect.fus, false, 0, 0, -1, 0, 1f);
            InputBuffer.gox = 80;

            yield break;
        }
    }

    /// <summary>
    /// Remembers context and its current value, so that CancelPendingEdit can restore it.
    /// </summary>
    public static void SetPendingEdit(EvalContext context)
    {
        PendingEdit = context;
        PendingEditText = context.GetString(-1);                // backup value
    }

    /// <summary>
    /// Restores the saved value once; later calls do nothing until SetPendingEdit runs again.
    /// </summary>
    public static void CancelPendingEdit()
    {
        if (PendingEdit != null)
        {
            PendingEdit.SetString(PendingEditText, -1, false);
            PendingEdit = null;
        }
    }

    /// <summary>
    /// UpdateMenus checks this hook on idle updates; returning false closes the menus and starts
    /// the game.
    /// </summary>
    public virtual bool CanContinue()
    {
        return true;                                  // continue to process menus
    }

    public virtual void OnMenuChanged(Menu menu)
    {
    }

    public virtual void OnEnter(Menu menu, MenuItem item)
    {
    }

    /// <summary>
    /// Maps a #type name, ignoring case, to a slide kind. Unknown names return false and leave kind
    /// as it was; #ImageGI and #ImageGiSize share one kind.
    /// </summary>
    public virtual bool ParseItemType(ref SlideKind kind, string type)
    {
        if (type.Equals("#Num", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hbv;
        }
        else if (type.Equals("#%", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hbw;
        }
        else if (type.Equals("#Text", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hbx;
        }
        else if (type.Equals("#Image", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hbz;
        }
        else if (type.Equals("#ImageGI", StringComparison.OrdinalIgnoreCase) ||
                 type.Equals("#ImageGiSize", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hca;
        }
        else if (type.Equals("#Entry", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hcb;
        }
        else if (type.Equals("#None", StringComparison.OrdinalIgnoreCase))
        {
            kind = SlideKind.hcc;
        }
        else return false;
        return true;
    }

    /// <summary>
    /// The default hooks here report that nothing was handled.
    /// </summary>
    public virtual NumberVariable GetItemHandler(Menu menu, string name, ref int color)
    {
        return null;
    }

    public virtual bool TryHandleText(MenuItem item, ref string text, string value, ref int arrows, Menu menu, ref int color, ref int width, ref bool handled)
    {
        return false;
    }

    public virtual bool TryHandleEvent(MenuItem item, ActionEntry action, string name, string value, ref int speed, Menu menu)
    {
        return false;
    }

    public virtual bool TryHandleDrag(MenuItem item, Vector2 point, ref MenuEntry.DisplayFlags flags, bool pressed, Menu menu)
    {
        return false;
    }

    public static MenuLayer UpdateMenuLayout(Menu menu = null, bool clear = false)
    {
        if (menu == null) menu = CurrentMenu;
        // hie caches the last layer; ResetLayoutCache forces the next call to reconfigure the
        // screen.
        MenuLayer layer = menu.GetScreenMode();

        // The screen is reconfigured only when the layer changes, and the border settings are
        // updated with it.
        if (layer != hie)
        {
            hie = layer;
            // Clearing is skipped while a 3D background is active.
            if (clear && !Menu.ThreeDBackgroundActive)
            {
                if ((menu.gep & MenuFlags.hzg) == 0 || !CanShowGui)
                    CustomGui.ClearScreen(false, 1f);
            }
            CustomGui.ScreenConfig screen = CustomGui.BeginScreen(layer);

            BorderLeftSetting.SetDouble(screen.ClipRect.x);
            BorderRightSetting.SetDouble(screen.ClipRect.xMax);
            BorderTopSetting.SetDouble(screen.ClipRect.y);
            BorderBottomSetting.SetDouble(screen.ClipRect.yMax);
        }
        return hie;
    }

    /// <summary>
    /// Rebuilds the text layout of every item without value lists after a font change. Current and
    /// focused menus are restored afterwards.
    /// </summary>
    public static void RebuildMenuFonts()
    {
        BigText savedFont = CustomGui.m_Font;

        Menu savedCurrent = CurrentMenu;
        Menu savedFocus = FocusedMenu;

        // With no menu open, Menus[0] stands in as the current menu during the rebuild, and focus
        // goes back to Menus[0] when none was set.
        if (CurrentMenu == null) CurrentMenu = Menus[0];
        if (savedFocus == null) savedFocus = Menus[0];

        for (int i = 0; i < MenuCount; i++)
        {
            Menu menu = Menus[i];
            for (int n = 0; n < menu.ItemTotal; n++)
            {
                MenuEntry entry = menu.Items[n].Display;
                if (entry.Values == null)
                {
                    // Each style is reset from its layout before the font and the layout are
                    // applied again.
                    entry.Style.CopyFrom(entry.Layout);
                    CustomGui.SetFont(entry.Style);
                    entry.ApplyLayout(null, true);
                }
            }
        }

        // Focus is restored by assignment, without republishing the scales.
        CurrentMenu = savedCurrent;
        FocusedMenu = savedFocus;

        CustomGui.SetFont(savedFont);
    }

    public virtual void RefreshCurrentMenu(LoadFlags flags = LoadFlags.git)
    {
        RefreshMenu(CurrentMenu, flags);
    }

    /// <summary>
    /// Reloads menu with flags; CurrentMenu is put back if the reload changed it.
    /// </summary>
    public static void RefreshMenu(Menu menu, LoadFlags flags = LoadFlags.git)
    {
        if (menu != null)
        {
            Menu.LoadGeneration++;
            Menu current = CurrentMenu;
            menu.LoadMenu(null, flags);
            if (CurrentMenu != current)
            {
                CurrentMenu = current;
                SetFocusedMenu(current);
            }
        }
    }

    public virtual void Unload()
    {
        ReleaseMenus();
    }

    internal static void LogMessage(string message)
    {
        Debug.Log(message);
    }

    /// <summary>
    /// Loads Global.Def into Menus[0], then every menu file listed or found in the folders. Also
    /// creates the five persistent variables and the tracked settings. Returns true if at least one
    /// menu besides the global one was loaded.
    /// </summary>
    public virtual bool Initialize(string folder, string config)
    {
        int i;
        int loaded = 0;
        // Menus must be null, so a second call needs ReleaseMenus first.
        Assert.Check(Menus == null, string.Empty);
        Instance = this;
        LoadTimer.Start(true);
        BuildResolutionList();
        // One owner slot per 3D background.
        Menu.ThreeDBackgroundOwners = new Menu[CGameSys.m_pCurrent.m_Background3D.Length];
        HelpSetting = CGameSys.CreateTrackEntry("Game", "Help", 1f);
        CaretXSetting = CGameSys.CreateTrackEntry("Intern", "CarretX", 0f);
        CaretYSetting = CGameSys.CreateTrackEntry("Intern", "CarretY", 0f);
        ItemXSetting = CGameSys.CreateTrackEntry("Intern", "ItemXr", 0f);
        ItemYSetting = CGameSys.CreateTrackEntry("Intern", "ItemYd", 0f);
        SlideSetting = CGameSys.CreateTrackEntry("Intern", "Slided", 0f);
        BorderLeftSetting = CGameSys.CreateTrackEntry("Intern", "ScreenBorderLeft", 0f);
        BorderRightSetting = CGameSys.CreateTrackEntry("Intern", "ScreenBorderRight", 0f);
        BorderTopSetting = CGameSys.CreateTrackEntry("Intern", "ScreenBorderTop", 0f);
        BorderBottomSetting = CGameSys.CreateTrackEntry("Intern", "ScreenBorderBottom", 0f);
        UseHardwareCursor = Helpers.Settings.GetBool("Menu", "HardwareCursor", false);
        MenuItem.ItemContext = null;
        MenuItem.FallbackContext = null;
        CursorDraw = Drawable.dif("Menu/Cursor", true, false);
        CursorLeftDraw = Drawable.dif("Menu/CursorLeft", true, false);
        CursorRightDraw = Drawable.dif("Menu/CursorRight", true, false);
        CursorUpDraw = Drawable.dif("Menu/CursorUp", true, false);
        CursorDownDraw = Drawable.dif("Menu/CursorDown", true, false);
        VirtualMousePos.x = 640f;
        VirtualMousePos.y = 720f - CursorRect.height;
        // The cursor rectangle spans -16 to 16 on both axes around the pointer.
        CursorRect.x = -16f;
        CursorRect.xMax = 16f;
        CursorRect.y = -16f;
        CursorRect.yMax = 16f;
        ArrowRightGlyph = "▶";
        ArrowLeftGlyph = "◀";
        ArrowDownGlyph = "▼";
        ArrowUpGlyph = "▲";
        Helpers.Settings.SetULong("VideoMode", "NbDevice", 0ul);
        MenuItem.DefaultActionChain.AddNode();
        MenuFolder = folder + '/';

        string[][] menuFiles = new string[2][];
        for (i = 0; i < menuFiles.Length; i++)
        {
            if (i == 0)
            {
                // The lines of MenuList are passed to SearchFiles together with the *.menu mask.
                menuFiles[i] = Helpers.SplitTrimmed(DataFile.ReadAllText(MenuFolder + "MenuList", true), new char[] { '\n' });
                menuFiles[i] = DataFile.SearchFiles(MenuFolder, "*.menu", true, false, menuFiles[i]);
            }
            else if (ExtraMenuFolder != null)
                menuFiles[i] = DataFile.SearchFiles(ExtraMenuFolder, "*.menu", true, false, null);

            if (menuFiles[i] != null)
                MenuCount += menuFiles[i].Length;
        }

        if (MenuCount != 0)
        {
            // The extra slot is Menus[0], which holds the global definitions.
            MenuCount++;
            Menus = ArrayFactory.CreateJfArray(MenuCount);
            for (i = 0; i < 5; i++)
            {
                // Example: i = 0 defines "$1 0" and i = 4 defines "$5 0".
                string definition = string.Format("${0} 0", (char)('1' + i));
                int position = 0;
                Menu.PersistentVariables[i] = Menus[0].ParseDefinition(definition, ref position) as EntryVariable;
            }
            Assert.Check(Menu.PersistentVariableCount == 5, string.Empty);
            // Global.Def loads into Menus[0] after the five variables have been defined on it.
            Menus[0].LoadMenu("Global.Def", 0);
            FpsItem = null;
            // The global items are scanned for the DrawFps item and the four arrow items.
            for (i = 0; i < Menus[0].ItemTotal; i++)
            {
                MenuItem globalItem = Menus[0].Items[i];
                string name = globalItem.Display.Name;
                if (name.Equals("DrawFps", StringComparison.OrdinalIgnoreCase))
                    FpsItem = globalItem;
                else if (Helpers.MatchesAt(name, "Arrow", 0))
                {
                    // The text after Arrow picks the direction.
                    name = name.Substring(5);
                    if (name.Equals("Left", StringComparison.OrdinalIgnoreCase))
                        ArrowLeftItem = globalItem;
                    else if (name.Equals("Right", StringComparison.OrdinalIgnoreCase))
                        ArrowRightItem = globalItem;
                    else if (name.Equals("Up", StringComparison.OrdinalIgnoreCase))
                        ArrowUpItem = globalItem;
                    else if (name.Equals("Down", StringComparison.OrdinalIgnoreCase))
                        ArrowDownItem = globalItem;
                }
            }

            // Menu files fill the slots from index 1, after the global menu.
            loaded = 1;
            for (i = 0; i < menuFiles.Length; i++)
            {
                if (menuFiles[i] != null)
                {
                    foreach (string file in menuFiles[i])
                        Menus[loaded++].LoadMenu(file, 0);
                }
            }
        }

        Assert.Check(loaded == MenuCount, string.Empty);
        ScratchItem.Display.Text = "Apply";
        ScratchItem.Display.TextSource = null;
        ScratchItem.Actions = null;
        EditSlotCount = 0;
        Debug.LogFormat("\t{0:D} Menus loaded in {1:g} ms; {2:D} Items; {3:D} Actions; {4:D} VarRT\n", MenuCount, LoadTimer.cyw(), Menu.ItemCount, MenuItem.TotalActionCount, Menu.PersistentVariableCount);
        FocusedMenu = null;
        CurrentMenu = null;
        IsWaitingInput = false;
        Helpers.Settings.SetULong("VideoMode", "DeviceNum", 0ul);
        CrashMenu = FindMenu("Crash");
        MenuItem.CurrentMenu = null;
        MenuItem.CurrentItem = null;
        Menu.Fonts = null;
        Menu.LocalVariables = null;
        Menu.CurrentSourcePath = string.Empty;
        // True when at least one menu besides Global.Def was loaded.
        return MenuCount > 1;
    }

    /// <summary>
    /// Commits pending edits while settings exist, then releases the cursor sprites, unlinks the
    /// font list and drops the menus and expression contexts.
    /// </summary>
    public virtual void ReleaseMenus()
    {
        BigText font = FontList;

        if (Helpers.Settings != null)
        {
            // The pending binding value is restored before the edits are committed.
            CancelPendingEdit();
            CommitEditSlots();                               // record variables
        }

        FocusedMenu = null;
        CurrentMenu = null;

        if (CursorDraw != null)
        {
            CursorDraw.Release();
            CursorDraw = null;
        }
        if (CursorLeftDraw != null)
        {
            CursorLeftDraw.Release();
            CursorLeftDraw = null;
        }
        if (CursorRightDraw != null)
        {
            CursorRightDraw.Release();
            CursorRightDraw = null;
        }
        if (CursorUpDraw != null)
        {
            CursorUpDraw.Release();
            CursorUpDraw = null;
        }
        if (CursorDownDraw != null)
        {
            CursorDownDraw.Release();
            CursorDownDraw = null;
        }
        if (CursorSprite != null)
        {
            CursorSprite.Release();
            CursorSprite = null;
        }

        // Each font's Next link is cleared while the list is walked.
        while (font != null)
        {
            BigText next = font.Next as BigText;
            font.Next = null;

            font = next;
        }

        FontList = null;
        PageIndex = 0;

        MenuCount = 0;
        Menus = null;
        SavedTitle = null;
        SavedSubtitle = null;

        if (MenuItem.ItemContext != null)
        {
            MenuItem.ItemContext.ReleaseAll();
            MenuItem.ItemContext = null;
        }
        if (MenuItem.FallbackContext != null)
        {
            MenuItem.FallbackContext.ReleaseAll();
            MenuItem.FallbackContext = null;
        }
    }

    /// <summary>
    /// Loads a language from file; the menu fonts are rebuilt except on the first load.
    /// </summary>
    public static void ShowTextPopup(string language, int index = 0, string file = "Text")
    {
        bool firstLoad = Localization.Codes == null;

        Localization.LoadLanguage(file, language, index);

        if (!firstLoad) RebuildMenuFonts();
    }

    /// <summary>
    /// Guards against reentry and logs exceptions instead of throwing, keeping the menu open after
    /// a crash.
    /// </summary>
    public static bool ProcessMenus()
    {
        // A call while already running returns true without doing any work.
        if (IsRunning)
            return true;

        bool result = false;
        IsRunning = true;
        LoopTracker.Enter(@in.hqj);
        try
        {
            result = UpdateMenus();
            LoopTracker.Exit(@in.hqj);
        }
        catch (Exception ex)
        {
            LoopTracker.LogException("Crashing in Menu Process", ex, MenuItem.DescribeCurrentState() + CGameSys.m_pCurrent.GetExtraCrashInfo());
            // After a crash, the result reports whether a menu is open, and IsRendering is
            // cleared.
            result = CurrentMenu != null;
            IsRendering = false;
            LoopTracker.TryEnter(@in.hqj);
        }
        IsRunning = false;
        return result;
    }

    /// <summary>
    /// Per-frame menu update: finishes text editing, resumes deferred actions, opens the main menu
    /// when none is open, then handles the timeout, back and navigation input. Returns false when
    /// the menus close or the game starts.
    /// </summary>
    public static bool UpdateMenus()
    {
        int inputIndex;
        bool movedMouse = false;

        if (SkipFrame)
        {
            SkipFrame = false;
            return false;
        }

        // In dev mode, PendingFocus reloads the current menu and ends the update.
        if (CGameSys.m_pDevMode.GetBool() && CurrentMenu != null)
        {
            LoadFlags flags = 0;

            if (PendingFocus) { flags = LoadFlags.git; PendingFocus = false; }

            if (flags != 0)
            {
                Instance.RefreshCurrentMenu(flags);
                return true;
            }
        }

        // While waiting for a binding, the pointer is not read.
        if (!IsWaitingInput)
        {
            CustomGui.BeginScreen(CurrentMenu != null ? CurrentMenu.GetScreenMode() : MenuLayer.hlf);
            CustomGui.UpdateMousePos();
            // A pending refresh request is handled like a pointer move.
            if (CustomGui.m_VirtualMousePos != VirtualMousePos || ForceHoverRefresh)
            {
                VirtualMousePos = CustomGui.m_VirtualMousePos;
                ForceHoverRefresh = true;
                movedMouse = true;
            }
            else
                ForceHoverRefresh = false;
        }

        bool keepGoing = true;

        if (IsEditing)
        {
            // EndEdit runs every update while editing, and the menu gets no input until the edit
            // finishes.
            keepGoing &= EndEdit();
            if (IsEditing)
                return true;
            // A click that closed the editor acts on the menu gone back to once its hover is drawn.
            if (ReopenEditor)
            {
                ForceHoverRefresh = true;
                return keepGoing;
            }
        }

        if (InputCooldown > 0) InputCooldown--;

        TabPressed = false;
        // A request deferred in the last update becomes this update's request.
        ActionPressed = ActionPressedNext;
        ActionPressedNext = false;

        if (InputBuffer.ciq())
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Tab))
                TabPressed = true;
            if (InputBuffer.cjh(hq.glc))
                ActionPressed = true;
        }

        // Deferred calls resume deepest first; if one defers again, this frame stops there.
        if (PendingCalls[0].Active())
        {
            // Finds the deepest active entry, then resumes from there upward.
            int depth = 0;
            for (; depth < PendingCalls.Length - 1 && PendingCalls[depth + 1].Active(); depth++)
                ;             // go to the deepest call

            for (; depth >= 0; depth--)
            {
                PendingCall call = PendingCalls[depth];

                MenuItem callItem = call.Item;
                // The entry is cleared before resuming, so the resumed run can defer into it
                // again.
                call.Clear();

                keepGoing &= ExecuteItems(callItem, call.hfj, call.Direction, call.gep, call.Origin, call.ItemIndex);
                if (call.Active())
                    return keepGoing;
            }
            if (!keepGoing) return false;
        }

        int savedPause = PauseFrames;
        // PauseFrames is held at 1 or 0 until the idle check at the end.
        PauseFrames = PauseFrames != 0 ? 1 : 0;

        // Intern/Time receives the game time on every update.
        Helpers.Settings.SetDouble("Intern", "Time", Helpers.GameTime);

        if (CurrentMenu == null)
        {           // open title menu
            // Flags 6 open the main menu without the enter sound.
            OpenMenu(FindMenu(MainMenuName), (MenuOpenFlags)6);

            if (CurrentMenu == null)
            {
                Debug.LogWarningFormat("Warning: no '{0}' found\n", MainMenuName + ".menu");
                if (Menus != null)
                {
                    Assert.Check(MenuCount >= 1, string.Empty);
                    // Without a main menu, the last loaded menu is opened.
                    OpenMenu(Menus[MenuCount - 1], MenuOpenFlags.hfg);
                }
            }

            if (CurrentMenu == null)
                return false;
        }

        // A menu whose OverrideWidth is -2 ignores back presses.
        if (CurrentMenu.OverrideWidth == -2f && ActionPressed)
            ActionPressed = false;

        // A nonzero menu scale acts as a timeout in seconds, after which the back action fires.
        float timeout = (int)CurrentMenu.GetScaleOrDefault();

        // Example: a scale of 5 gives a 5 s timeout, and TimeBack counts down the remaining whole
        // seconds.
        if (timeout != 0f)
        {
            Helpers.Settings.SetDouble("Intern", "TimeBack", Mathf.Max(0f, Mathf.Round(timeout - (float)(Helpers.RealTime - LastTimeTick))));

            if (LastTimeTick + timeout <= Helpers.RealTime)
                ActionPressed = true;
        }

        if (ActionPressed)
        {
            Menu startMenu = CurrentMenu;
            // Axes are reset when the back step makes a menu blocking or switches menus.
            bool wasBlocked = IsBlocked();

            if (!TryContinueMenu(true))
            {
                if (CurrentMenu == null || IsBlocked())
                    UnityEngine.Input.ResetInputAxes();
                return false;
            }

            if (CurrentMenu == null) return true;

            if (!wasBlocked && IsBlocked() || CurrentMenu != startMenu)
                UnityEngine.Input.ResetInputAxes();
        }

        // While input is locked, only back is handled.
        if (InputLocked) return true;

        if (CurrentItem == null)
            return true;

        Assert.Check(CurrentMenu != null, string.Empty);

        // A negative wheel value activates items flagged hdi with direction 1, and a positive one
        // activates hdj with direction -1.
        float wheel = InputBuffer.cje("Mouse ScrollWheel");
        if (wheel < 0f)
            CurrentMenu.ActivateItemsByFlag(ItemFlags.hdi, 1, true, true);
        else if (wheel > 0f)
            CurrentMenu.ActivateItemsByFlag(ItemFlags.hdj, -1, true, true);

        if (CurrentMenu == null)
            return false;

        Assert.Check(CurrentMenu != null, string.Empty);

        // Menus flagged hzi skip the navigation branch for non-pointer inputs and let them fire
        // only action 7.
        bool exclusive = (CurrentMenu.gep & MenuFlags.hzi) != 0;

        for (inputIndex = 0; inputIndex < CGameSys.m_pAttachedInput.Length; inputIndex++)
        {
            je input = CGameSys.m_pAttachedInput[inputIndex];

            if (!input.cdd)
                continue;

            // Input 0 is treated as the pointer.
            bool isMouse = inputIndex == 0;
            bool unhandled = false;
            if (!isMouse)
            {
                // For two frames after a menu opens, non-mouse inputs are ignored.
                if (InputCooldown >= 2)
                    break;
                AxisOverride = -1f;
            }

            if (!exclusive || isMouse)
            {
                // The pointer's fty activates the item under the cursor with HoldStep, and a
                // pending ReopenEditor counts as such a press. For other inputs, ftu steps back
                // and ftv forward, fua or ftz runs the back item, and ftw or ftx change an hcg
                // item's value or otherwise step the cursor.
                if (isMouse && (IsInputPressed(input, InputAction.fty) || ReopenEditor))
                {
                    ReopenEditor = false;
                    if (HoldStep == 0 || (movedMouse && !ClickArea.Contains(VirtualMousePos)))
                        ForceHoverRefresh = true;

                    if (HoldStep != 0)
                    {
                        if (!ExecuteItems(null, ActivationSlot.gwo, HoldStep, 0, null, 0))
                            return false;
                        ForceHoverRefresh = true;
                    }
                }
                else if (!isMouse && IsInputPressed(input, InputAction.ftu))
                    StepCursor(-1);
                else if (!isMouse && IsInputPressed(input, InputAction.ftv))
                    StepCursor(1);
                else if (IsInputPressed(input, InputAction.fua) || IsInputPressed(input, InputAction.ftz))
                {
                    if (!TryContinueMenu(false))
                        return false;
                }
                else if (!isMouse && IsInputPressed(input, InputAction.ftw))
                {
                    if ((CurrentItem.gep & ItemFlags.hcg) != 0)
                    {
                        if (!ExecuteItems(CurrentItem, ActivationSlot.gwm, -1, 0, null, 0))
                            return false;
                    }
                    else
                        StepCursor(-1);
                }
                else if (!isMouse && IsInputPressed(input, InputAction.ftx))
                {
                    if ((CurrentItem.gep & ItemFlags.hcg) != 0)
                    {
                        if (!ExecuteItems(CurrentItem, ActivationSlot.gwm, 1, 0, null, 0))
                            return false;
                    }
                    else
                        StepCursor(1);
                }
                else
                    unhandled = true;
            }
            else
                unhandled = true;

            if (unhandled)
            {
                // Exclusive menus read only action 7; others read from action 4 onward.
                InputAction last = (InputAction)(exclusive ? 8 : input.bis.Length);
                InputAction pressedAction = (InputAction)(exclusive ? 7 : 4);

                for (; pressedAction < last; pressedAction++)
                {
                    if (IsInputPressed(input, pressedAction))
                    {
                        if (isMouse)
                        {
                            if (HoldStep == 0)
                                ForceHoverRefresh = true;

                            if (HoldStep == 0)
                                continue;
                        }
                        // The pointer activates the item under the cursor in slot gwo; other
                        // inputs activate CurrentItem.
                        bool ok = isMouse ? ExecuteItems(null, ActivationSlot.gwo, HoldStep, 0, null, 0) : ExecuteItems(CurrentItem, ActivationSlot.gwm, 1, 0, null, 0);

                        if (!ok)
                            return false;

                        break;
                    }
                }

                // No action fired on this input, so the next input is checked, and AxisFrame is
                // reset for the pointer.
                if (pressedAction == last)
                {
                    if (isMouse)
                        AxisFrame = 0;
                    continue;
                }
            }

            // An input that acted ends the scan, so at most one input is handled per update.
            break;
        }

        // An inputIndex below the input count means some input acted.
        if (inputIndex < CGameSys.m_pAttachedInput.Length || movedMouse)
            Helpers.Settings.SetDouble("Intern", "LastInputTime", Helpers.GameTime);

        // Pointer input clears the help state and requests a hover refresh.
        if (inputIndex == 0)
        {
            if (ActiveEditor != null)
                ActiveEditor.ClearHelpState();
            ForceHoverRefresh = true;
        }
        else if (inputIndex < CGameSys.m_pAttachedInput.Length && CurrentItem != null &&
                 CurrentItem.Display.HasAltText() && ActiveEditor != null)
        {
            // Keyboard or pad input shows the current item's alternate text.
            FocusedMenu = TraversalMenu;
            ActiveEditor.ResolveDisplay(CurrentItem.Display, CurrentItem);
        }

        SkipFrame = false;

        // Idle frames accumulate in PauseFrames; when CanContinue refuses, the menus close and the
        // game starts.
        if (inputIndex == CGameSys.m_pAttachedInput.Length && savedPause != 0 && !movedMouse)
        {
            // Idle time adds m_TimeByFrame to the saved count.
            PauseFrames = (int)(savedPause + CGameSys.m_TimeByFrame);
            if (!Instance.CanContinue())
            {
                CloseAllMenus();
                Helpers.Settings.Save(null);
                CGameSys.m_pCurrent.IsReadyToStart(null, true);

                CGameSys.m_pCurrent.SetPause(false, 1);

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reference width for layout: the screen's own width for hzn menus, 960 for menus without hzm,
    /// and 1280 otherwise or when no menu is focused.
    /// </summary>
    public static float GetScreenWidth()
    {
        if (FocusedMenu != null)
        {
            if ((FocusedMenu.gep & MenuFlags.hzn) != 0)
                return CustomGui.m_CurrentScreen.ReferenceWidth;
            if ((FocusedMenu.gep & MenuFlags.hzm) == 0)
                return 960f;
        }
        return 1280f;
    }

    /// <summary>
    /// Draws the menus on repaint and handles the IMGUI text field while editing. Always runs the
    /// edit handling, because keyboard events arrive outside repaint.
    /// </summary>
    public bool RenderMenus()
    {
        bool ok = true;

        if (UnityEngine.Event.current.type == EventType.Repaint)
        {
            // A repaint while already rendering, or with no menu open, skips drawing.
            if (IsRendering || CurrentMenu == null) return CurrentMenu != null;

            IsRendering = true;
            LoopTracker.Enter(@in.hqi);

            try
            {
                ok = DrawMenuTree();

                LoopTracker.Exit(@in.hqi);
            }
            catch (Exception ex)
            {
                LoopTracker.LogException("Crashing in Menu Render", ex, MenuItem.DescribeCurrentState() + CGameSys.m_pCurrent.GetExtraCrashInfo());
                LoopTracker.TryEnter(@in.hqi);
            }

            IsRendering = false;
        }

        if (IsEditing)
        {  // edit line
            bool scaled = false;

            // The field uses the edited item's font and width.
            BigText style = EditItem.Display.Style;

            style.CopyFrom(EditItem.Display.Layout);
            CustomGui.SetFont(style);

            // A nonzero MaxWidth switches to a multi-line TextArea; the width is reset to 0 after
            // the field.
            CustomGui.m_MaxPixelPerLine = EditItem.Display.MaxWidth;
            Vector2 size;
            CustomGui.LayoutText(out size, EditedText);

            Rect rect = new Rect(EditOrigin, size);

            if (CustomGui.m_MaxPixelPerLine > 0f)
            {
                if (style.icv != 0)
                    CustomGui.m_Label.alignment = (style.icv == CustomGui.TextAlign.Center) ? TextAnchor.UpperCenter : TextAnchor.UpperRight;
            }
            else if (EditItem.Display.ContentWidth != 0f && size.x > EditItem.Display.ContentWidth)
            {
                // Single-line text wider than ContentWidth is squeezed horizontally around its
                // aligned start, and the matrix is restored after the field.
                CustomGui.m_TextMatBak = GUI.matrix;
                Vector2 pivot = CustomGui.ScalePointToScreen(new Vector2(rect.x + MenuEntry.ScaleForAlign(size.x, style.icv), rect.y));
                GUIUtility.ScaleAroundPivot(new Vector2(EditItem.Display.ContentWidth / size.x, 1f), pivot);
                scaled = true;
            }

            // Padding of 5% of the base size in width and 25% in height.
            rect.width += style.BaseSize * 0.05f;
            rect.height += style.BaseSize * 0.25f;

            // The control name lets focus be set and tested below.
            GUI.SetNextControlName("MyTextField");

            TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
            if (editor != null && editor.hasSelection)
            {
                // With a selection, the text pulses between 66% and 100% brightness.
                float blink = Mathf.Lerp(0.66f, 1f, (Mathf.Sin((float)(Helpers.RealTime % 10000d) * 8f) + 1f) * 0.5f);
                Color color = TextColor;
                GUI.contentColor = new Color(color.r * blink, color.g * blink, color.b * blink, color.a);
            }
            else
            {
                GUI.contentColor = TextColor;
            }

            GUI.skin.settings.cursorColor = TextColor;
            GUI.color = GUI.backgroundColor = Color.white;

            string typed = CustomGui.m_MaxPixelPerLine > 0f ? GUI.TextArea(CustomGui.ToScreenRectIfNeeded(rect), EditedText, CustomGui.m_Label) : CustomGui.DrawTextField(rect, EditedText, CustomGui.m_Label, 0);

            GUI.contentColor = Color.white;
            if (scaled)
                GUI.matrix = CustomGui.m_TextMatBak;

            // The first pass focuses the field. The edit ends when focus leaves the field, or on
            // Enter in the single-line field after 0.5 s; Escape requests back, which EndEdit
            // treats as a cancel.
            if (FocusPending)
            {
                GUI.FocusControl("MyTextField");
                FocusPending = false;
            }
            else if (GUI.GetNameOfFocusedControl() != "MyTextField" || CustomGui.m_MaxPixelPerLine == 0f && Helpers.GameTime > EditStartTime + 0.5 && UnityEngine.Event.current != null && UnityEngine.Event.current.isKey && (UnityEngine.Event.current.keyCode == KeyCode.Return || UnityEngine.Event.current.keyCode == KeyCode.KeypadEnter))
            {
                EditDone = true;
                UnityEngine.Input.ResetInputAxes();
                // Focus lost to something else, such as a click, sets ReopenEditor.
                if (GUI.GetNameOfFocusedControl() != "MyTextField")
                    ReopenEditor = true;
            }
            else if (UnityEngine.Event.current != null && UnityEngine.Event.current.isKey && UnityEngine.Event.current.keyCode == KeyCode.Escape)
                ActionPressed = true;

            if (CustomGui.m_MaxPixelPerLine > 0f)
            {
                CustomGui.m_Label.alignment = TextAnchor.UpperLeft;
                CustomGui.m_MaxPixelPerLine = 0f;
            }

            if (typed != EditedText)
            {
                // Growing text plays fup and shrinking text plays fur.
                if (typed.Length > EditedText.Length)
                {
                    // Input longer than EditMaxLength is cut and the error sound plays.
                    if (typed.Length > EditMaxLength)
                    {
                        typed = typed.Substring(0, EditMaxLength);
                        CGameSys.PlaySoundEffect(SoundEffect.fus, false, 0, 0, -1, 0, 1f);
                    }
                    else
                        CGameSys.PlaySoundEffect(SoundEffect.fup, false, 0, 0, -1, 0, 1f);
                }
                else
                    CGameSys.PlaySoundEffect(SoundEffect.fur, false, 0, 0, -1, 0, 1f);
                EditedText = typed;

                // The new text is shown in the edit menu's item, or written straight to the entry
                // when editing inline.
                if (EditInMenu)
                {
                    EditItem.Display.Text = EditedText;
                }
                else
                {
                    EditAction.Parameters.Current.SetValue(EditedText);
                }
            }
        }

        if (UnityEngine.Event.current.type == EventType.Repaint)
        {
            DrawCrashOverlay();
            CustomGui.m_ShrinkLx = 0f;
            CustomGui.m_ShrinkRx = 1280f;

            bool drawn = false;            // draw one cursor only

            // No menu cursor is drawn while input is locked, in mode hfo, or in hzk menus.
            if (!(InputLocked || hja == CursorMode.hfo || (CurrentMenu != null && (CurrentMenu.gep & MenuFlags.hzk) != 0)))
            {
                if (ForceHoverRefresh)
                {
                    HoldStep = 0;
                    ForceHoverRefresh = false;
                }

                Drawable cursor = CursorDraw;

                // On hcg items not driven by an axis, the cursor shows the hold direction.
                if (CurrentItem != null && (CurrentItem.gep & ItemFlags.hcg) != 0 &&
                    (AxisOverride == -1f || (CurrentItem.gep & ItemFlags.hcu) == 0))
                {
                    if (HoverCount != 0)
                    {
                        // gcz items use the vertical arrows; the others use left and right.
                        if ((CurrentItem.Display.gep & MenuEntry.DisplayFlags.gcz) != 0)
                        {
                            if (HoldStep == -1) cursor = CursorUpDraw;
                            else if (HoldStep == 1) cursor = CursorDownDraw;
                        }
                        else
                        {
                            if (HoldStep == -1) cursor = CursorLeftDraw;
                            else if (HoldStep == 1) cursor = CursorRightDraw;
                        }
                    }
                    HoverCount++;
                }
                else
                    HoverCount = 0;

                if (!HideCursor)
                {
                    // With a hardware cursor the sprite is not drawn, but drawn still counts.
                    if (!UseHardwareCursor)
                    {
                        Rect rect = CursorRect;
                        rect.position += VirtualMousePos;
                        cursor.Draw(rect, false);
                    }
                    drawn = true;
                }
            }

            // Mode 1 when a cursor was due and 2 otherwise; SetCursorMode hides the OS cursor for
            // mode 2.
            if (UseHardwareCursor)
                SetCursorMode((CursorMode)(drawn ? 1 : 2), false);
        }

        return ok;
    }

    private void DrawCrashOverlay()
    {
        // The crash overlay shows only within 180 s of the last loop time, and only when no loop
        // phase is active.
        if (LoopTracker.LastLoopTime < Helpers.RealTime - 180d || LoopTracker.currentPhase != 0)
            return;

        if (CrashMenu != null)
        {
            // noHelp records whether the editor showed no help before the crash menu draws; help
            // set by that draw is then cleared.
            bool noHelp = ActiveEditor == null || ActiveEditor.Display.Text == null && ActiveEditor.Display.TextSource == null;
            CrashMenu.Draw(Vector2.zero, false, true, false);

            if (noHelp && ActiveEditor != null)
                ActiveEditor.ClearHelpState();
        }
    }

    /// <summary>
    /// Sets hie to yx so the next UpdateMenuLayout reconfigures the screen for any other layer.
    /// </summary>
    public static void ResetLayoutCache()
    {
        hie = MenuLayer.yx;
    }

    /// <summary>
    /// Draws from the first visible ancestor toward CurrentMenu through Previous, stopping at the
    /// first Draw that returns false. It then applies a pending hover selection.
    /// </summary>
    public bool DrawMenuTree()
    {
        Menu menu = CurrentMenu;

        // Per-frame flags are reset before the menus draw and may set them again.
        IsMenuActive = false;
        AxisOverride = -1f;
        MenuEntry.ClickConsumed = false;
        HideCursor = false;

        // Drawing starts at the nearest ancestor that hides the background or is flagged hzg, so
        // that menus behind it are not drawn.
        while (!menu.HideBackground && menu.Next != null && (menu.gep & MenuFlags.hzg) == 0)
            menu = (Menu)menu.Next;

        if (menu.HideBackground)
        {
            if (menu.BackgroundImage == null || !menu.BackgroundImage.die(Drawable.a.hvn))
                IsMenuActive = true;
        }

        // Clearing hie makes the first UpdateMenuLayout of this frame reconfigure the screen.
        ResetLayoutCache();

        if (menu.SceneName == null && !Menu.ThreeDBackgroundActive)
        {
            if (((menu.gep & MenuFlags.hzg) == 0 && menu.HideBackground) || !CanShowGui)
                CustomGui.ClearScreen(false, 1f);
        }

        bool ok = true;
        Menu.ThreeDBackgroundIndex = 0;

        while (menu != null)
        {
            // Only the current menu clears ItemHeld and counts as current for TrySelectItem.
            IsCurrentMenu = menu == CurrentMenu;
            if (IsCurrentMenu)
                ItemHeld = false;

            if (!(ok = menu.Draw(Vector2.zero, IsCurrentMenu, true, false)))
                break;

            menu = (Menu)menu.Previous;
        }

        // PendingRefresh clears itself and the hover refresh once a full draw has run.
        if (PendingRefresh)
            PendingRefresh = ForceHoverRefresh = false;

        if (PendingActivation)
        {
            PendingActivation = false;

            // A successful selection in target slot gwq records ClickAreaNext and plays the move
            // sound unless input is cooling down.
            if (TrySelectItem(ActivationSlot.gwm, true, ActivationSlot.gwq))
            {
                AxisFrame = 0;
                ClickArea = ClickAreaNext;
                HoverCount = 0;
                if (InputCooldown == 0)
                    CGameSys.PlaySoundEffect(SoundEffect.fuq, false, 0, 0, -1, 0, 1f);
            }
        }

        return ok;
    }

    public static LanguageEntry GetTextLayout(string code, bool allowFallback = true)
    {
        return Localization.FindCode(code, allowFallback);
    }

    public static string GetLocalized(string code, bool allowFallback = true, bool alternate = false)
    {
        return Localization.GetTextAlt(code, allowFallback, alternate);
    }

    /// <summary>
    /// Returns its argument unchanged; keys and values pass through it at many call sites.
    /// </summary>
    public static string Identity(string text)
    {
        return text;
    }

    /// <summary>
    /// Finds a font by style name, ignoring case, or creates one with white text and a
    /// half-transparent black outline.
    /// </summary>
    public static BigText GetOrCreateFont(string name)
    {
        BigText font = FontList;
        while (font != null)
        {
            if (font.Style.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                return font;
            font = (BigText)font.Next;
        }

        // New fonts are pushed at the front of the list.
        font = new BigText(name) { TextColor = Color.white, OutlineColor = new Color(0f, 0f, 0f, 0.5f), Next = FontList };
        FontList = font;

        return font;
    }

    /// <summary>
    /// True when the current menu is flagged hzh; OpenMenu freezes time for such menus.
    /// </summary>
    public static bool IsBlocked()
    {
        return CurrentMenu != null && (CurrentMenu.gep & MenuFlags.hzh) != 0;
    }

    public static void ClearAxisOverride()
    {
        AxisOverride = -1f;
    }
}
