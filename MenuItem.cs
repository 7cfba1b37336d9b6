/*
 * Parses one item block of a menu script into a MenuItem, then draws that item each frame and
 * turns pointer hits into selection requests. ParseItem reads the block line by line and hands
 * each keyword to a helper such as ParseOnAction, ParseText, ParseImage, ParsePos or
 * ParseCondition. Afterwards it settles flags, copies one action's cfg into the item and calls
 * FinishLayout. Actions form a singly linked list headed by LastAction, newest first. ActionChain
 * is a chain of EvalContexts: index 0 holds the item's own value, and later entries are ShowIf and
 * SelectableIf tests that UpdateVisibility reads. ActionChain starts null and is built by Reset,
 * so ParseItem, UpdateSubMenu and Draw rely on Reset having run, while the static CurrentMenu and
 * CurrentItem feed the warning suffix built by DescribeCurrentItem.
 */
using System;
using UnityEngine;

public partial class MenuItem {
    public partial class ActionEntry {
        /// <summary>
        /// Links to the entry added just before this one. AddAction pushes at the head, so
        /// following Next walks from the newest action to the oldest and ends at null.
        /// </summary>
        public MenuItem.ActionEntry Next = null;
        /// <summary>
        /// Argument chain of the action. It stays null for commands that take no arguments;
        /// ParseAction or ParseActionParams create it when a value, a cfg target or parameters must
        /// be stored.
        /// </summary>
        public EvalContext Parameters = null;
        /// <summary>
        /// Chosen from the command word in ParseAction; None marks a command that was not
        /// recognized.
        /// </summary>
        public MenuItem.ActionKind Kind;
        /// <summary>
        /// Per-action flags reuse the ItemFlags bits. Examples are HasCfg for actions with a cfg
        /// target, OnEnter and OnExit copied from the item, and OnRender for actions inside an
        /// OnRender block.
        /// </summary>
        public MenuItem.ItemFlags Flags;
        /// <summary>
        /// Alias property that reads and writes Flags with no other logic.
        /// </summary>
        public MenuItem.ItemFlags bsc { get { return Flags; } set { Flags = value; } }
    }

    /// <summary>
    /// Action numbers are fixed by MenuSystem.RunItemAction, where case n runs kind n + 1. Kinds
    /// without a case there (23, 36, 98, 111) only log an unknown action; 112 is unused.
    /// </summary>
    public enum ActionKind {
        /// <summary>
        /// Values count up from None = 0 with no gaps until Decrypt. Inserting a member here would
        /// shift every later number that the summary above ties to case numbers.
        /// </summary>
        None, Menu, StartGame, RestartGame, StopGame, Exit, ConfirmBox, MenuBack, MenuExit,
        RestoreCfg, SaveCfg, Apply, RestartSound, UpdateFxVolume, UpdateMusicVolume, UpdateVideo,
        UpdateDisplay, UpdateRenderState, UpdateControllers, UpdateMouse, UpdateCursor, UpdateProfile,
        FindBestModeCfg, UpdateLastHiscore, OnActionIf, RestartLevel, UpdateCfg, CatCfg, ToggleCfg,
        SlideCfg, BoundCfg, NumberCfg, StringCfg, TextCfg, EditCfg, FilenameCfg, SetLangCfg,
        CycleProfile, AnyKeyCfg, KeyCfg, SetKeyCfg, JoyCfg, SetJoyCfg, MulAddMulCfg, DivCfg,
        SelectNext, SelectNextVisible, Select, SaveIni, RestoreIni, MenuSave, MenuRestore,
        SaveIniSection, LoadIniSection, LoadAllIniSectionFromRoot, SaveAllIniSectionFromRoot,
        GetIniInfo, EmitVideoMode, EmitVideoDevice, ResetHelpText, ResetSubMenus, Function,
        DoNotSaveSection, ResetTime, SysOpen, DeleteProfile, Render, CloseSession,
        GetNbNetworkProvider, HostSession, GetSessionStatus, GetNbHostedGame, GetPings, GetServerList,
        PingServerList, ConnectionTest, GiveReputation, CheckNewBuild, Register, CheckTrial,
        SetNetworkPort, SetNetworkLag, JoinSession, GetHostInfo, GetServerInfo, BanClient, StopAction,
        ClearCfg, SetMaxChatLine, AddChatMessage, Pause, SetColor, SetColorBg, SetColorImg, SetImage,
        GetStringLang, SetStringFormat, Print, SetCdkeyCfg, BuzzSound, PlaySound, SlideVideoHertz,
        SlideVideoSize, NamedUsedCfg, InstantRepeat, SetAltLanguage, Break, Crash, Log, GiveUp,
        HideMouseThisFrame, ReselectToCenter,
        /// <summary>
        /// The explicit value restarts the count, so Encrypt through UpdateAnalytics each follow
        /// Decrypt by one.
        /// </summary>
        Decrypt = 113, Encrypt, GetShortcutInfo, SetLangCfgRt, SetDefaultShortcuts, OpenDataPrivacyUrl,
        UpdateAnalytics,
        // The reference action of "ActivatedByPreviousItem" runs like Function: node 0 holds the
        // item whose actions are called.
        ItemReferenceData = Function,
        /// <summary>
        /// Each alias reuses the value of the member it names, so code may switch on either
        /// spelling and reach the same case.
        /// </summary>
        gyf = EditCfg, gyk = KeyCfg, gyr = SelectNextVisible, gyy = LoadIniSection,
        gyz = LoadAllIniSectionFromRoot, hbf = Decrypt
    }

    /// <summary>
    /// Flags of an item and of its actions. Bit 27 (OnRender) must match between an action and
    /// the filter of MenuSystem.ExecuteItems.
    /// </summary>
    [Flags]
    public enum ItemFlags : uint {
        /// <summary>
        /// Some actions reuse bits with their own meaning. ParseAction sets AbsDelta on SysOpenLang
        /// and for the !Integer option of MulAddMulCfg and DivCfg, and ParseItem sets Slide on the
        /// entry of OnActionIfNot.
        /// </summary>
        Selectable = 1u << 0, Apply = 1u << 1, Slide = 1u << 2, OnEnter = 1u << 3, Invisible = 1u << 4,
        Unselectable = 1u << 5, HasCfg = 1u << 6, Update = 1u << 7, Cycle = 1u << 8, Help = 1u << 9,
        Life = 1u << 10, HelpBox = 1u << 11, DefaultHelpMessage = 1u << 12, NoFontCopy = 1u << 13,
        Negative = 1u << 14, Positive = 1u << 15, AbsoluteValue = 1u << 16, AbsDelta = 1u << 17,
        Execute = 1u << 18, RealEnter = 1u << 19, OnExit = 1u << 20, RealExit = 1u << 21,
        NoSubMenuReset = 1u << 22, AlwaysEnter = 1u << 23, ActivatedByItem = 1u << 24, NoMod = 1u << 25,
        SelectedFromPrevious = 1u << 26, OnRender = 1u << 27, ScrollDown = 1u << 28, ScrollUp = 1u << 29,
        Floor = 1u << 30, HasButtonArea = 1u << 31,
        /// <summary>
        /// Each alias shares the bit of the member it names, so setting or testing it behaves
        /// exactly like that flag.
        /// </summary>
        hce = Selectable, hcf = Apply, hcg = Slide, hch = OnEnter, hci = Invisible, hcj = Unselectable,
        hck = HasCfg, hcl = Update, hcm = Cycle, hcn = Help, hco = Life, hcp = HelpBox,
        hcq = DefaultHelpMessage, hcr = NoFontCopy, hcs = Negative, hct = Positive, hcu = AbsoluteValue,
        hcv = AbsDelta, hcy = Execute, hcz = RealEnter, hda = OnExit, hdb = RealExit, hdc = NoSubMenuReset,
        hdd = AlwaysEnter, hde = ActivatedByItem, hdf = NoMod, hdg = SelectedFromPrevious, hdh = OnRender,
        hdi = ScrollDown, hdj = ScrollUp, hdk = Floor, hdl = HasButtonArea
    }

    /// <summary>
    /// Stays None until a type keyword sets it. ParseItem warns when a button type keyword finds
    /// Kind already set, but the later keyword still wins. hbr is an alias of SubMenu.
    /// </summary>
    public enum ItemKind { None, Button, CheckButton, SlideButton, PressButton, SubMenu, hbr = SubMenu }

    /// <summary>How a slide, cycle or press button shows its value (MenuSystem.ParseItemType).</summary>
    public enum SlideKind {
        /// <summary>
        /// FinishLayout turns Text into FormattedText for a slide button whose text contains "{0}",
        /// and Draw chooses how to build the shown value from this kind. The second row holds
        /// aliases of the first.
        /// </summary>
        None, Percent, Text, FormattedText, Raw, ImageGi, Table, NoValue,
        hbv = None, hbw = Percent, hbx = Text, hbz = Raw, hca = ImageGi, hcb = Table, hcc = NoValue
    }

    /// <summary>Order matters: kind >= Text reads a text code, and 4096 << kind marks literal text.</summary>
    public enum TextKind { Arguments, Text, HelpText }

    /// <summary>
    /// Draw switches on this value to decide which entry it draws and how it derives the shown
    /// value.
    /// </summary>
    public MenuItem.ItemKind Kind;
    /// <summary>
    /// Cleared to None by Reset.
    /// </summary>
    public MenuItem.ItemKind BaseKind;
    /// <summary>
    /// Item state bits. Selectable, Unselectable and Invisible are recomputed by FinishLayout after
    /// parsing and by UpdateVisibility on every draw.
    /// </summary>
    public MenuItem.ItemFlags Flags;
    public MenuItem.SlideKind SlideType;
    /// <summary>
    /// Alias properties over Kind and Flags with no extra logic.
    /// </summary>
    public MenuItem.ItemKind gkt { get { return Kind; } set { Kind = value; } }
    public MenuItem.ItemFlags gep { get { return Flags; } set { Flags = value; } }

    /// <summary>
    /// Incremented by AddAction for every action added to any item, across all instances.
    /// </summary>
    public static int TotalActionCount;
    /// <summary>
    /// Head of the EvalContext chain. At index 0, a submenu keeps its menu name in node 0, an
    /// entered marker in node 3 and entry parameters from node 4 on. For other items Draw reads
    /// nodes 0, 1 and 2 of index 0 as minimum, maximum and step. Entries from index 1 on are ShowIf
    /// and SelectableIf tests.
    /// </summary>
    public EvalContext ActionChain;
    /// <summary>
    /// Resolved lazily by UpdateSubMenu or Draw from the name in ActionChain node 0, and cleared by
    /// Reset.
    /// </summary>
    public Menu SubMenu;
    /// <summary>
    /// Number of entries reachable from LastAction. AddAction raises it; ClearContent and Reset set
    /// it to 0.
    /// </summary>
    public int ActionCount;
    /// <summary>
    /// Printed by DescribeCurrentState.
    /// </summary>
    public int ItemNumber;
    /// <summary>
    /// Lifetime from the Life keyword in milliseconds; Life 1.5 stores 1500.
    /// </summary>
    public int LifeMilliseconds;
    /// <summary>
    /// Number of EvalContexts linked from ActionChain; GetChainItem refuses indexes at or beyond
    /// it.
    /// </summary>
    public int ChainLength;
    /// <summary>
    /// Position, counted from the oldest action, of the action whose cfg ParseItem copied into
    /// ActionChain, or -1 when no copy took place. HasAbsDeltaFlag and Draw use it to index
    /// Actions.
    /// </summary>
    public int CopiedActionIndex;
    /// <summary>
    /// Actions looked up by index. Draw reads element 0 for items flagged SelectedFromPrevious or
    /// ActivatedByItem, and element CopiedActionIndex to build the shown value.
    /// </summary>
    public MenuItem.ActionEntry[] Actions;
    /// <summary>
    /// Newest action, the head of the list that AddAction builds.
    /// </summary>
    public MenuItem.ActionEntry LastAction;
    /// <summary>
    /// Default target of ActivatedByPreviousItem and SelectedFromPreviousItem when no item name
    /// follows the keyword.
    /// </summary>
    public MenuItem PreviousItem;
    /// <summary>
    /// Menu passed to the constructor.
    /// </summary>
    public Menu OwnerMenu;
    /// <summary>
    /// Compiled expression whose text is the name of a scene GameObject; GetConnectedObject
    /// resolves it on demand.
    /// </summary>
    public ExpressionEvaluator.ExpressionNode ConnectedObject;
    /// <summary>
    /// Static context for the warning suffix. ParseItem sets both fields and Draw sets CurrentItem,
    /// so afterwards they refer to the last item handled.
    /// </summary>
    public static Menu CurrentMenu;
    public static MenuItem CurrentItem;
    /// <summary>
    /// Printed by DescribeCurrentState as the current action.
    /// </summary>
    public static int CurrentActionType;
    /// <summary>
    /// Bounds of an ImageGi target, saved by Draw while the target borrows this item's bounds and
    /// restored at the end of the same Draw.
    /// </summary>
    private static Rect SavedBounds;
    /// <summary>
    /// The item's own displayed entry; name, text, values, images, layout and display flags all
    /// live here.
    /// </summary>
    public MenuEntry Display = new MenuEntry();
    /// <summary>
    /// Two alternate entries. For check buttons element 0 is drawn when the value equals node 1,
    /// and element 1 otherwise. For slide and press buttons element 0 is the bar and element 1 the
    /// knob. Both stay null unless ParseCheckButton fills them.
    /// </summary>
    public MenuEntry[] ButtonStates = new MenuEntry[2];

    /// <summary>
    /// Only records the owner; ActionChain and the rest of the state are set up by Reset.
    /// </summary>
    public MenuItem(Menu owner) {
        this.OwnerMenu = owner;
    }

    /// <summary>
    /// Falls back to a marker string when the display name is null, so debug output never shows a
    /// null.
    /// </summary>
    public override string ToString() {
        return this.Display.Name ?? "--null--";
    }

    /// <summary>
    /// Builds the " in Item 'menu/number/item (path)'" suffix added to parse warnings. The number
    /// is ItemTotal + 1, so an item parsed while ItemTotal is 0 reads as 1. With no menu it prints
    /// -1 and placeholder names.
    /// </summary>
    public static string DescribeCurrentItem() {
        return string.Format(" in Item '{0}/{1:D}/{2} ({3})'", new object[] {
             (CurrentMenu == null ? "[Not In Menu]" : CurrentMenu.Name), (CurrentMenu == null ? -1 : CurrentMenu.ItemTotal + 1), (CurrentItem == null ? "[Not In Item]" : CurrentItem.Display.Name), Menu.CurrentSourcePath });
    }

    /// <summary>
    /// Suffix for runtime warnings. It shows MenuSystem's top and focused menus, the current item's
    /// number (-1 when there is none) and CurrentActionType.
    /// </summary>
    public static string DescribeCurrentState() {
        return string.Format(" TopMenu = {0} ; CurrentMenu = {1} ; CurrentItem = {2}-{3} ; CurrentAction = {4}", new object[] {
             MenuSystem.CurrentMenu, MenuSystem.FocusedMenu, (CurrentItem != null ? CurrentItem.ItemNumber : -1), CurrentItem, CurrentActionType });
    }

    /// <summary>
    /// Uses MenuSystem.FocusedMenu rather than OwnerMenu and prints FirstItemIndex + 1, so a
    /// focused menu must exist when this is called.
    /// </summary>
    public string DescribeItem() {
        return string.Format(" in Item '{0}/{1:D}/{2}'", new object[] {
             MenuSystem.FocusedMenu.Name, MenuSystem.FocusedMenu.FirstItemIndex + 1, this.Display.Name });
    }

    /// <summary>
    /// Creates an argument chain with nodeCount nodes. EnsureNodes receives the highest index
    /// wanted: 0 gives an empty chain, 1 gives node 0 only and 3 gives nodes 0 to 2. The assertion
    /// in ParseSubMenu shows the rule, since EnsureNodes(3) there leads to NodeCount 4.
    /// </summary>
    public static EvalContext CreateActionChain(int nodeCount = 0) {
        EvalContext context = new EvalContext();
        // The ActionContext is built from the shared static ItemContext, passed by reference, and
        // the new chain; the instance itself is not stored.
        new ActionContext(ref MenuItem.ItemContext, context);
        context.EnsureNodes(nodeCount - 1);
        // Every new chain starts with the same shared DefaultFormat entry as its Current. It keeps
        // it until something replaces it, such as a CheckButton section binding or a copied
        // action.
        context.Current = MenuItem.DefaultFormat;
        return context;
    }

    /// <summary>
    /// Appends a chain of nodeCount nodes. The first call makes it the head of ActionChain and
    /// later calls attach it behind the existing ones, so Reset's call always yields index 0 and
    /// each ShowIf or SelectableIf adds the next index.
    /// </summary>
    public EvalContext AddActionChain(int nodeCount = 0) {
        EvalContext context = MenuItem.CreateActionChain(nodeCount);
        if (this.ActionChain == null) {
            this.ActionChain = context;
        } else {
            context.AttachToTail(this.ActionChain);
        }

        this.ChainLength++;
        return context;
    }

    /// <summary>
    /// Walks Next links from the head. The unsigned cast rejects negative and too-large indexes in
    /// one comparison: -1 becomes 4294967295, which is never below ChainLength. Such calls assert
    /// and return the head, and a chain shorter than ChainLength stops at its last element.
    /// </summary>
    public EvalContext GetChainItem(int index) {
        if ((uint)index >= this.ChainLength) {
            Assert.IsTrue(false, string.Empty);
            return this.ActionChain;
        } else {
            EvalContext context = this.ActionChain;
            for (; index != 0; --index) {
                if (context.Next == null) {
                    break;
                }

                context = context.Next as EvalContext;
                Assert.IsTrue(context != null, string.Empty);
            }

            return context;
        }
    }

    /// <summary>
    /// Reads "&lt;graph item&gt; &lt;padX&gt; [&lt;padY&gt;]" after Bg or Bgs. A missing padY
    /// copies padX, so "Frame 6" gives padding (6, 6). When the graph item cannot be found it
    /// returns null and leaves the padding tokens unread.
    /// </summary>
    public MenuEntry.Frame ParseBackground(string script, ref int pos, Menu menu) {
        string token = Helpers.ReadToken(script, ref pos, true, false);
        MenuEntry host = Menu.FindGraphItem(token, menu, this);
        if (host != null) {
            MenuEntry.Frame frame = new MenuEntry.Frame {
                 Host = host
            };
            token = Helpers.ReadToken(script, ref pos, true, false);
            frame.Padding.x = menu.EvalFloat(token);
            token = Helpers.ReadToken(script, ref pos, true, false);
            frame.Padding.y = (token.Length > 0 ? menu.EvalFloat(token) : frame.Padding.x);
            return frame;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Reads "&lt;x&gt; &lt;y&gt; [&lt;horizontal&gt; [&lt;vertical&gt;]]" into Display.Offset and
    /// the two alignment fields. It returns hasAlign, which turns true as soon as a horizontal
    /// token is present, even an unrecognized one. ParseItem keeps that result so later Font and
    /// Image keywords preserve the chosen alignment.
    /// </summary>
    public bool ParsePos(string script, ref int pos, Menu menu, bool hasAlign, string keyword = "Pos") {
        string xText = Helpers.ReadToken(script, ref pos, true, false);
        string yText = null;
        if (xText.Length == 0) {
            Debug.LogWarningFormat("Warning: no Variable/Value specified after 'Pos' {0}\n", new object[] {
                 DescribeCurrentItem() });
        } else {
            xText = Helpers.StripQuotes(xText);
            this.Display.Offset.x = menu.EvalFloat(xText);
            yText = Helpers.ReadToken(script, ref pos, true, false);
            if (yText.Length == 0) {
                Debug.LogWarningFormat("Warning: no Variable/Value specified after 'Pos x' {0}\n", new object[] {
                     DescribeCurrentItem() });
            } else {
                yText = Helpers.StripQuotes(yText);
                this.Display.Offset.y = menu.EvalFloat(yText);
                string alignText = Helpers.ReadToken(script, ref pos, true, false);
                if (alignText.Length > 0) {
                    if (alignText.Equals("Center", StringComparison.OrdinalIgnoreCase)) {
                        this.Display.Layout.icv = CustomGui.TextAlign.Center;
                    } else if (alignText.Equals("Left", StringComparison.OrdinalIgnoreCase)) {
                        this.Display.Layout.icv = CustomGui.TextAlign.zs;
                    } else if (alignText.Equals("Right", StringComparison.OrdinalIgnoreCase)) {
                        this.Display.Layout.icv = CustomGui.TextAlign.End;
                    } else {
                        Debug.LogWarningFormat("Warning: '{0}' is not a keyword for Pos in Item {1}\n", new object[] {
                             alignText,
                             DescribeCurrentItem() });
                    }

                    alignText = Helpers.ReadToken(script, ref pos, true, false);
                    if (alignText.Length > 0) {
                        if (alignText.Equals("Center", StringComparison.OrdinalIgnoreCase)) {
                            this.Display.Layout.icw = CustomGui.TextAlign.Center;
                        } else if (alignText.Equals("Up", StringComparison.OrdinalIgnoreCase) || alignText.Equals("Top", StringComparison.OrdinalIgnoreCase)) {
                            this.Display.Layout.icw = CustomGui.TextAlign.zs;
                        } else if (alignText.Equals("Down", StringComparison.OrdinalIgnoreCase) || alignText.Equals("Bottom", StringComparison.OrdinalIgnoreCase)) {
                            this.Display.Layout.icw = CustomGui.TextAlign.End;
                        } else {
                            Debug.LogWarningFormat("Warning: '{0}' is not a keyword for Pos in Item {1}\n", new object[] {
                                 alignText,
                                 DescribeCurrentItem() });
                        }
                    } else if (!hasAlign && MenuSystem.FlagUnused) {
                        TextSettings defaultFont = menu.FindFont("Default");
                        if (defaultFont != null) {
                            this.Display.Layout.icw = defaultFont.icw;
                        }
                    }

                    // Set even when the alignment words were not recognized.
                    hasAlign = true;
                }
            }
        }

        // Values starting with '/', '$' or '{' are kept as expressions in MinBounds so they can be
        // evaluated again, and the offset gets their current results now. yText is non-null once x
        // was read, even when the y token came back empty.
        if (yText != null && (Helpers.CharAt(xText, 0) == '/' || Helpers.CharAt(xText, 0) == '$' || Helpers.CharAt(xText, 0) == '{' || Helpers.CharAt(yText, 0) == '/' || Helpers.CharAt(yText, 0) == '$' || Helpers.CharAt(yText, 0) == '{')) {
            this.Display.MinBounds = new ExprNode[] {
                 ExprNode.Create(null),
                 ExprNode.Create(null)
            };
            this.Display.MinBounds[0].Evaluate(xText, this, menu);
            this.Display.MinBounds[1].Evaluate(yText, this, menu);
            this.Display.Offset.x = (float)this.Display.MinBounds[0].GetDouble();
            this.Display.Offset.y = (float)this.Display.MinBounds[1].GetDouble();
            // LastSize starts equal to the evaluated offset.
            this.Display.LastSize = this.Display.Offset;
        }

        return hasAlign;
    }

    /// <summary>
    /// Parses one action, "&lt;command&gt; [arguments] [!OnEnter]", into a new entry pushed on the
    /// action list, and returns the position after it. The entry is added before the command is
    /// known, so an unrecognized command still leaves an entry with Kind None. Each branch either
    /// parses its arguments itself or only sets paramCount and optionalCount for the shared loop at
    /// the end.
    /// </summary>
    public int ParseAction(string script, int pos, Menu menu) {
        MenuItem.ActionEntry entry = this.AddAction();
        int paramCount = 0;
        int optionalCount = 0;
        bool colorParams = false;
        entry.Flags = 0;
        entry.Parameters = null;
        // The command is compared in lower case, so "MenuBack" and "menuback" reach the same
        // branch.
        string command = Helpers.ReadToken(script, ref pos, true, false);
        command = command.ToLowerInvariant();
        // A MenuSystem handler gets the first chance. When it accepts the command no branch below
        // runs, but the shared parameter loop and the trailing !OnEnter check still apply.
        if (MenuSystem.Instance.TryHandleEvent(this, entry, command, script, ref pos, menu)) {
        } else if (command == "menu") {
            // "menu <name> [args...]": the name goes into the first node, then arguments are read
            // while EvalContext.ParseOk reports that the last parse succeeded.
            command = Helpers.ReadToken(script, ref pos, true, false);
            entry.Parameters = MenuItem.CreateActionChain(0);
            if (command.Length > 0) {
                entry.Kind = MenuItem.ActionKind.Menu;
                entry.Parameters.EvaluateWith(command, this, menu, -2);
                while (EvalContext.ParseOk) {
                    pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
                }
            } else {
                Debug.LogWarningFormat("Warning: no menu name specified after Action command 'menu' {0}\n", new object[] {
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (command == "confirmbox") {
            // "confirmbox <text code> <action>": after the text code is stored, the rest of the
            // line is parsed recursively as a second action. That entry is pushed after this one,
            // so it sits just ahead of the ConfirmBox entry in the newest-first list.
            entry.Parameters = MenuItem.CreateActionChain(0);
            entry.Kind = MenuItem.ActionKind.ConfirmBox;
            command = Helpers.ReadToken(script, ref pos, true, false);
            if (command.Length > 0) {
                entry.Parameters.EvaluateWith(command, this, menu, -2);
                pos = this.ParseAction(script, pos, menu);
            } else {
                Debug.LogWarningFormat("Warning: no TextCode specified for 'ConfirmBox' command {0}\n", new object[] {
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (command == "exit") {
            entry.Kind = MenuItem.ActionKind.Exit;
            // Exit accepts one parameter, which may be left out.
            paramCount = (optionalCount = 1);
        } else if (command == "startgame") {
            entry.Kind = MenuItem.ActionKind.StartGame;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
        } else if (command == "stopgame") {
            entry.Kind = MenuItem.ActionKind.StopGame;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
        } else if (command == "restartgame") {
            entry.Kind = MenuItem.ActionKind.RestartGame;
        } else if (command == "menuback") {
            entry.Kind = MenuItem.ActionKind.MenuBack;
            // MenuBack also stores this item in menu.ActiveItems[3], the slot DefaultBack claims.
            // It does so only if no other item holds the slot and this item is neither invisible
            // nor unselectable at this point of parsing.
            if (menu.ActiveItems[3] == null && (this.Flags & (MenuItem.ItemFlags.Invisible | MenuItem.ItemFlags.Unselectable)) == 0) {
                menu.ActiveItems[3] = this;
            }
        } else if (command == "menuexit") {
            entry.Kind = MenuItem.ActionKind.MenuExit;
        } else if (command == "setcfg" || command == "togglecfg" || command == "slidecfg" || command == "numbercfg" || command == "stringcfg" || command == "boundcfg" || command == "keycfg" || command == "setkeycfg" || command == "joycfg" || command == "setjoycfg" || command == "textcfg" || command == "filenamecfg" || command == "editcfg" || command == "cycleprofile" || command == "cycledemo" || command == "catcfg" || command == "muladdmulcfg" || command == "divcfg" || command == "getnbnetworkprovider" || command == "hostsession" || command == "getsessionstatus" || command == "getnbhostedgame" || command == "getpings" || command == "checknewbuild" || command == "getserverlist" || command == "pingserverlist" || command == "connectiontest" || command == "getstringlang" || command == "setstringformat" || command == "print" || command == "setlangcfg" || command == "namedusedcfg" || command == "givereputation" || command == "setcdkey" || command == "register" || command == "checktrial" || command == "encrypt" || command == "decrypt" || command == "getshortcutinfo" || command == "setlangcfgrt" || command == "anykeycfg") {
            string commandName = command;
            if (command == "setjoycfg") {
                entry.Kind = MenuItem.ActionKind.SetJoyCfg;
            } else if (command == "joycfg") {
                entry.Kind = MenuItem.ActionKind.JoyCfg;
            } else if (command == "setkeycfg") {
                entry.Kind = MenuItem.ActionKind.SetKeyCfg;
            } else if (command == "keycfg") {
                entry.Kind = MenuItem.ActionKind.KeyCfg;
            } else if (command == "anykeycfg") {
                entry.Kind = MenuItem.ActionKind.AnyKeyCfg;
            } else if (command == "stringcfg") {
                entry.Kind = MenuItem.ActionKind.StringCfg;
            } else if (command == "textcfg") {
                entry.Kind = MenuItem.ActionKind.TextCfg;
            } else if (command == "filenamecfg") {
                entry.Kind = MenuItem.ActionKind.FilenameCfg;
            } else if (command == "editcfg") {
                entry.Kind = MenuItem.ActionKind.EditCfg;
            } else if (command == "numbercfg") {
                entry.Kind = MenuItem.ActionKind.NumberCfg;
            } else if (command == "slidecfg") {
                entry.Kind = MenuItem.ActionKind.SlideCfg;
            } else if (command == "boundcfg") {
                entry.Kind = MenuItem.ActionKind.BoundCfg;
            } else if (command == "togglecfg") {
                entry.Kind = MenuItem.ActionKind.ToggleCfg;
            } else if (command == "cycleprofile") {
                entry.Kind = MenuItem.ActionKind.CycleProfile;
            } else if (command == "catcfg") {
                entry.Kind = MenuItem.ActionKind.CatCfg;
            } else if (command == "muladdmulcfg") {
                entry.Kind = MenuItem.ActionKind.MulAddMulCfg;
            } else if (command == "divcfg") {
                entry.Kind = MenuItem.ActionKind.DivCfg;
            } else if (command == "getnbnetworkprovider") {
                entry.Kind = MenuItem.ActionKind.GetNbNetworkProvider;
            } else if (command == "hostsession") {
                entry.Kind = MenuItem.ActionKind.HostSession;
            } else if (command == "getsessionstatus") {
                entry.Kind = MenuItem.ActionKind.GetSessionStatus;
            } else if (command == "getnbhostedgame") {
                entry.Kind = MenuItem.ActionKind.GetNbHostedGame;
            } else if (command == "getserverlist") {
                entry.Kind = MenuItem.ActionKind.GetServerList;
            } else if (command == "getpings") {
                entry.Kind = MenuItem.ActionKind.GetPings;
            } else if (command == "checknewbuild") {
                entry.Kind = MenuItem.ActionKind.CheckNewBuild;
            } else if (command == "register") {
                entry.Kind = MenuItem.ActionKind.Register;
            } else if (command == "checktrial") {
                entry.Kind = MenuItem.ActionKind.CheckTrial;
            } else if (command == "pingserverlist") {
                entry.Kind = MenuItem.ActionKind.PingServerList;
            } else if (command == "connectiontest") {
                entry.Kind = MenuItem.ActionKind.ConnectionTest;
            } else if (command == "getstringlang") {
                entry.Kind = MenuItem.ActionKind.GetStringLang;
            } else if (command == "setstringformat") {
                entry.Kind = MenuItem.ActionKind.SetStringFormat;
            } else if (command == "print") {
                entry.Kind = MenuItem.ActionKind.Print;
            } else if (command == "setlangcfg") {
                entry.Kind = MenuItem.ActionKind.SetLangCfg;
            } else if (command == "namedusedcfg") {
                entry.Kind = MenuItem.ActionKind.NamedUsedCfg;
            } else if (command == "givereputation") {
                entry.Kind = MenuItem.ActionKind.GiveReputation;
            } else if (command == "setcdkey") {
                entry.Kind = MenuItem.ActionKind.SetCdkeyCfg;
            } else if (command == "encrypt") {
                entry.Kind = MenuItem.ActionKind.Encrypt;
            } else if (command == "decrypt") {
                entry.Kind = MenuItem.ActionKind.Decrypt;
            } else if (command == "getshortcutinfo") {
                entry.Kind = MenuItem.ActionKind.GetShortcutInfo;
            } else if (command == "setlangcfgrt") {
                entry.Kind = MenuItem.ActionKind.SetLangCfgRt;
            } else {
                entry.Kind = MenuItem.ActionKind.UpdateCfg;
            }

            // Passing ActionKind.None makes ParseActionParams use entry.Kind, which it may change:
            // SetLangCfg becomes UpdateCfg.
            pos = this.ParseActionParams(entry, commandName, script, pos, menu, MenuItem.ActionKind.None, 0, 0);
        } else if (command == "slidevideohertz") {
            entry.Kind = MenuItem.ActionKind.SlideVideoHertz;
            // HasCfg lets ParseItem pick this action as the one whose cfg the item copies.
            entry.Flags |= MenuItem.ItemFlags.HasCfg;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = this.ParseCfgTarget(entry.Parameters, script, pos, menu);
        } else if (command == "slidevideosize") {
            entry.Kind = MenuItem.ActionKind.SlideVideoSize;
            entry.Flags |= MenuItem.ItemFlags.HasCfg;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = this.ParseCfgTarget(entry.Parameters, script, pos, menu);
        } else if (command == "restorecfg") {
            entry.Kind = MenuItem.ActionKind.RestoreCfg;
        } else if (command == "savecfg") {
            entry.Kind = MenuItem.ActionKind.SaveCfg;
        } else if (command == "apply") {
            entry.Kind = MenuItem.ActionKind.Apply;
            // Apply also flags the item, and UpdateVisibility then hides the item whenever
            // MenuSystem.ScratchItem lacks the Apply flag.
            this.Flags |= MenuItem.ItemFlags.Apply;
        } else if (command == "restartsound") {
            entry.Kind = MenuItem.ActionKind.RestartSound;
        } else if (command == "updatefxvolume") {
            entry.Kind = MenuItem.ActionKind.UpdateFxVolume;
        } else if (command == "updatemusicvolume") {
            entry.Kind = MenuItem.ActionKind.UpdateMusicVolume;
        } else if (command == "updatevideo") {
            entry.Kind = MenuItem.ActionKind.UpdateVideo;
        } else if (command == "updatedisplay") {
            entry.Kind = MenuItem.ActionKind.UpdateDisplay;
        } else if (command == "updaterenderstate") {
            entry.Kind = MenuItem.ActionKind.UpdateRenderState;
        } else if (command == "updatecontrollers") {
            entry.Kind = MenuItem.ActionKind.UpdateControllers;
        } else if (command == "updatemouse") {
            entry.Kind = MenuItem.ActionKind.UpdateMouse;
            paramCount = 2;
        } else if (command == "updatecursor") {
            entry.Kind = MenuItem.ActionKind.UpdateCursor;
            paramCount = 1;
        } else if (command == "updateprofile") {
            entry.Kind = MenuItem.ActionKind.UpdateProfile;
        } else if (command == "updatelasthiscore") {
            entry.Kind = MenuItem.ActionKind.UpdateLastHiscore;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
            // The entry is kept even when no menu argument was found.
            if (!EvalContext.ParseOk) {
                Debug.LogWarningFormat("Warning: no menu specified after 'UpdateLastHiscore' {0}\n", new object[] {
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (command == "restart") {
            entry.Kind = MenuItem.ActionKind.RestartLevel;
        } else if (command == "findbestmode") {
            entry.Kind = MenuItem.ActionKind.FindBestModeCfg;
            // FindBestMode takes one parameter that may be left out.
            paramCount = 1;
            optionalCount = 1;
        } else if (command == "selectnext") {
            entry.Kind = MenuItem.ActionKind.SelectNext;
        } else if (command == "giveup") {
            entry.Kind = MenuItem.ActionKind.GiveUp;
        } else if (command == "select" || command == "selectnextvisible") {
            // Both commands share the parsing and differ only in kind.
            entry.Kind = ((command != "selectnextvisible") ? MenuItem.ActionKind.Select : MenuItem.ActionKind.SelectNextVisible);
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
            if (!EvalContext.ParseOk) {
                Debug.LogWarningFormat("Warning: no Item specified after '{0}' {1}\n", new object[] {
                     command,
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (command == "saveini") {
            entry.Kind = MenuItem.ActionKind.SaveIni;
        } else if (command == "restoreini") {
            entry.Kind = MenuItem.ActionKind.RestoreIni;
        } else if (command == "menusave") {
            entry.Kind = MenuItem.ActionKind.MenuSave;
        } else if (command == "menurestore") {
            entry.Kind = MenuItem.ActionKind.MenuRestore;
        } else if (command == "saveinisection") {
            entry.Kind = MenuItem.ActionKind.SaveIniSection;
            // The ini section commands take up to three parameters, of which only the first is
            // required (3 minus 2 optional).
            paramCount = 3;
            optionalCount = 2;
        } else if (command == "loadinisection") {
            entry.Kind = MenuItem.ActionKind.LoadIniSection;
            paramCount = 3;
            optionalCount = 2;
        } else if (command == "saveallinisectionfromroot") {
            entry.Kind = MenuItem.ActionKind.SaveAllIniSectionFromRoot;
            paramCount = 3;
            optionalCount = 2;
        } else if (command == "loadallinisectionfromroot") {
            entry.Kind = MenuItem.ActionKind.LoadAllIniSectionFromRoot;
            paramCount = 3;
            optionalCount = 2;
        } else if (command == "getiniinfo") {
            entry.Kind = MenuItem.ActionKind.GetIniInfo;
            entry.Parameters = MenuItem.CreateActionChain(0);
            // Names of the four GetIniInfo arguments, used only to say which one is missing;
            // parsing stops at the first gap.
            string[] paramNames = new string[] {
                 "IniFileMask",
                 "Ini",
                 "DstSection",
                 "NbSlot"
            };
            for (int i = 0; i < 4; ++i) {
                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
                if (!EvalContext.ParseOk) {
                    Debug.LogWarningFormat("Warning: no '{0}' specified after 'GetIniInfo' {1}\n", new object[] {
                         paramNames[i],
                         MenuItem.DescribeCurrentItem() });
                    break;
                }
            }
        } else if (command == "emitvideomode") {
            entry.Kind = MenuItem.ActionKind.EmitVideoMode;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
        } else if (command == "emitvideodevice") {
            entry.Kind = MenuItem.ActionKind.EmitVideoDevice;
            entry.Parameters = MenuItem.CreateActionChain(0);
            pos = this.ParseCfgTarget(entry.Parameters, script, pos, menu);
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
        } else if (command == "resethelptext") {
            entry.Kind = MenuItem.ActionKind.ResetHelpText;
        } else if (command == "resetsubmenus") {
            entry.Kind = MenuItem.ActionKind.ResetSubMenus;
        } else if (command == "function") {
            entry.Kind = MenuItem.ActionKind.Function;
            // Function reserves node 0 for an object reference, left null here;
            // ActivatedByPreviousItem fills the same slot with an item through the
            // ItemReferenceData alias. Up to six arguments follow from node 1 on.
            entry.Parameters = MenuItem.CreateActionChain(0);
            ExprNode node = entry.Parameters.AddNode();
            node.Data = new ExpressionEvaluator.ObjectNode(null);
            for (int j = 0; j <= 5; ++j) {
                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
            }
        } else if (command == "donotsavesection") {
            entry.Kind = MenuItem.ActionKind.DoNotSaveSection;
            paramCount = 2;
            optionalCount = 1;
        } else if (command == "resettime") {
            entry.Kind = MenuItem.ActionKind.ResetTime;
        } else if (command == "sysopen" || command == "sysopenlang") {
            entry.Kind = MenuItem.ActionKind.SysOpen;
            entry.Parameters = MenuItem.CreateActionChain(0);
            // SysOpenLang is SysOpen with the AbsDelta bit set on the entry as a marker.
            if (command == "sysopenlang") {
                entry.Flags |= MenuItem.ItemFlags.AbsDelta;
            }

            // Reads arguments until a parse fails; at least one is expected.
            do {
                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
            }
            while (EvalContext.ParseOk);
            if (entry.Parameters.NodeCount == 0) {
                Debug.LogWarningFormat("Warning: no parameter specified after 'SysOpen' {0}\n", new object[] {
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (command == "deleteprofile") {
            entry.Kind = MenuItem.ActionKind.DeleteProfile;
            paramCount = 1;
        } else if (command == "render") {
            entry.Kind = MenuItem.ActionKind.Render;
        } else if (command == "closesession") {
            entry.Kind = MenuItem.ActionKind.CloseSession;
        } else if (command == "setnetworkport") {
            entry.Kind = MenuItem.ActionKind.SetNetworkPort;
            paramCount = 1;
        } else if (command == "setnetworklag") {
            entry.Kind = MenuItem.ActionKind.SetNetworkLag;
            paramCount = 1;
        } else if (command == "joinsession") {
            entry.Kind = MenuItem.ActionKind.JoinSession;
            paramCount = 2;
            optionalCount = 1;
        } else if (command == "gethostinfo") {
            entry.Kind = MenuItem.ActionKind.GetHostInfo;
            paramCount = 2;
        } else if (command == "getserverinfo") {
            entry.Kind = MenuItem.ActionKind.GetServerInfo;
            paramCount = 3;
        } else if (command == "banclient") {
            entry.Kind = MenuItem.ActionKind.BanClient;
        } else if (command == "stopaction" || command == "breakaction") {
            // BreakAction is another spelling of StopAction.
            entry.Kind = MenuItem.ActionKind.StopAction;
        } else if (command == "clearcfg") {
            entry.Kind = MenuItem.ActionKind.ClearCfg;
            paramCount = 5;
        } else if (command == "setmaxchatline") {
            entry.Kind = MenuItem.ActionKind.SetMaxChatLine;
            paramCount = 1;
        } else if (command == "addchatmessage") {
            entry.Kind = MenuItem.ActionKind.AddChatMessage;
        } else if (command == "pause") {
            entry.Kind = MenuItem.ActionKind.Pause;
        } else if (command == "setcolor") {
            entry.Kind = MenuItem.ActionKind.SetColor;
            paramCount = 3;
            optionalCount = 2;
            // Color arguments are not expressions: each token is turned into a color by
            // Menu.ParseColorNumber and stored in a ColorNode.
            colorParams = true;
        } else if (command == "setcolorbg") {
            entry.Kind = MenuItem.ActionKind.SetColorBg;
            paramCount = 1;
            colorParams = true;
        } else if (command == "setcolorimg") {
            entry.Kind = MenuItem.ActionKind.SetColorImg;
            paramCount = 1;
            colorParams = true;
        } else if (command == "setimage") {
            entry.Kind = MenuItem.ActionKind.SetImage;
            command = Helpers.ReadToken(script, ref pos, true, false);
            entry.Parameters = MenuItem.CreateActionChain(0);
            ExprNode imageNode = entry.Parameters.AddNode();
            // The image is loaded while parsing and held by an ObjectNode in node 0; ClearContent
            // releases it.
            imageNode.Data = new ExpressionEvaluator.ObjectNode(Drawable.dif(command, true, false));
        } else if (command == "buzzsound") {
            entry.Kind = MenuItem.ActionKind.BuzzSound;
        } else if (command == "playsound") {
            entry.Kind = MenuItem.ActionKind.PlaySound;
            paramCount = 2;
            optionalCount = 1;
        } else if (command == "instantrepeat") {
            entry.Kind = MenuItem.ActionKind.InstantRepeat;
            paramCount = (optionalCount = 1);
        } else if (command == "setaltlanguage") {
            entry.Kind = MenuItem.ActionKind.SetAltLanguage;
            paramCount = 2;
        } else if (command == "break") {
            entry.Kind = MenuItem.ActionKind.Break;
            // Logs as soon as it is parsed, besides storing the Break kind.
            Debug.LogWarningFormat("Break in Action from '{0}' {1} [For Debugging]\n", new object[] {
                 command,
                 MenuItem.DescribeCurrentItem() });
        } else if (command == "crash") {
            entry.Kind = MenuItem.ActionKind.Crash;
        } else if (command == "log") {
            entry.Kind = MenuItem.ActionKind.Log;
            paramCount = 1;
        } else if (command == "setdefaultshortcuts") {
            entry.Kind = MenuItem.ActionKind.SetDefaultShortcuts;
        } else if (command == "opendataprivacyurl") {
            entry.Kind = MenuItem.ActionKind.OpenDataPrivacyUrl;
        } else if (command == "updateanalytics") {
            entry.Kind = MenuItem.ActionKind.UpdateAnalytics;
            paramCount = 1;
        } else if (command == "hidemousethisframe") {
            entry.Kind = MenuItem.ActionKind.HideMouseThisFrame;
        } else {
            Debug.LogWarningFormat("Warning: '{0}' is not a recognized Action command {1}\n", new object[] {
                 command,
                 MenuItem.DescribeCurrentItem() });
            // Kind None keeps the entry, but no command is tied to it.
            entry.Kind = MenuItem.ActionKind.None;
        }

        // Shared parameter loop. PlaySound has paramCount 2 and optionalCount 1. With one argument
        // the loop stops at parsedCount 1 and logs nothing, because 1 is not below 2 - 1; with no
        // argument it warns.
        if (paramCount != 0) {
            if (entry.Parameters == null) {
                entry.Parameters = MenuItem.CreateActionChain(0);
            }

            int parsedCount = 0;
            for (; parsedCount < paramCount; parsedCount++) {
                if (colorParams) {
                    // The color token is read on a copy of the position and committed only when it
                    // is a color. An option such as "!OnEnter" therefore stays in the script for
                    // the check below.
                    int colorPos = pos;
                    string colorText = Helpers.ReadToken(script, ref colorPos, true, false);
                    if (colorText.Length > 0 && colorText[0] != '!') {
                        ExprNode colorNode = entry.Parameters.AddNode();
                        colorNode.Data = new ExpressionEvaluator.ColorNode(Menu.ParseColorNumber(colorText));
                        pos = colorPos;
                    }
                } else {
                    pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
                }

                if (!EvalContext.ParseOk) {
                    break;
                }
            }

            if (!EvalContext.ParseOk && parsedCount < paramCount - optionalCount) {
                Debug.LogWarningFormat("Warning: not enough Param specified after '{0}' {1} (needs {2:D})\n", new object[] {
                     command,
                     MenuItem.DescribeCurrentItem(),
                     paramCount });
            }
        }

        // DoNotSaveSection flags the named section as not saved. With a second node the flag is
        // set only when the section already exists in Helpers.Settings; with the name alone it is
        // set unconditionally.
        if (entry.Kind == MenuItem.ActionKind.DoNotSaveSection) {
            string sectionName = entry.Parameters.GetString(0);
            if (entry.Parameters.NodeCount <= 1 || Helpers.Settings.GetSection(sectionName, false, false) != null) {
                Helpers.Settings.SetSectionFlag(MenuSystem.Identity(sectionName), true, true);
            }
        }

        // A trailing !OnEnter marks both this entry and the item.
        command = Helpers.ReadToken(script, ref pos, true, false);
        if (command.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase)) {
            entry.Flags |= MenuItem.ItemFlags.OnEnter;
            this.Flags |= MenuItem.ItemFlags.OnEnter;
        }

        return pos;
    }

    /// <summary>
    /// Parses an OnAction block. The opening brace must appear at or after the next line, then
    /// every following line is parsed as one action until a line starting with '}'. It returns the
    /// position just after that closing line, or a negative position when the script ends first.
    /// </summary>
    public int ParseOnAction(string script, int pos, Menu menu) {
        int next = Helpers.FindOpeningBracket(script, Helpers.NextLine(script, pos));
        if (next < 0) {
            Debug.LogWarningFormat("Warning: no opening bracket for OnAction {0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
            return pos;
        }

        next = Helpers.NextLine(script, next);
        while (true) {
            pos = next;
            next = Helpers.NextLine(script, pos);
            // NextLine yields a negative position at the end of the script, so reaching it means
            // the closing brace is missing.
            if (pos < 0) {
                Debug.LogWarningFormat("Warning: End of file before end of OnAction in Item {0}\n", new object[] {
                     MenuItem.DescribeCurrentItem() });
                break;
            }

            char current = script[pos];
            // Only the character at pos is tested, so the brace must be the first character of the
            // line as NextLine positions it.
            if (current == '}') {
                pos = next;
                break;
            }

            pos = this.ParseAction(script, pos, menu);
        }

        return pos;
    }

    /// <summary>
    /// Fills ButtonStates from "[&lt;on graphic&gt; [&lt;off graphic&gt;]]". Missing names fall
    /// back to the onName and offName defaults looked up for this item, then to Display itself.
    /// Unless keepSelf is set, any fallback to Display clears both states, so a slide button
    /// without both graphics is drawn as a plain item.
    /// </summary>
    public int ParseCheckButton(string script, int pos, string onName, string offName, Menu menu, bool keepSelf = false) {
        // The off state is resolved first so it already holds its default when the line gives no
        // names.
        this.ButtonStates[1] = ((offName == null) ? null : Menu.FindGraphItem(offName, menu, this));
        string token = Helpers.ReadToken(script, ref pos, true, false);
        if (Helpers.CharAt(token, 0) != '!') {
            // ItemTotal is raised by one around the two lookups and lowered again afterwards, so
            // the menu's count is unchanged on return.
            menu.ItemTotal++;
            this.ButtonStates[0] = Menu.FindGraphItem(token, menu, null);
            if (this.ButtonStates[0] == null) {
                this.ButtonStates[0] = Menu.FindGraphItem(onName, menu, this);
            }

            token = Helpers.ReadToken(script, ref pos, true, false);
            if (Helpers.CharAt(token, 0) != '!') {
                this.ButtonStates[1] = Menu.FindGraphItem(token, menu, null);
                if (this.ButtonStates[1] == null) {
                    this.ButtonStates[1] = Menu.FindGraphItem(offName, menu, this);
                }
            } else {
                Debug.LogWarningFormat("Warning: no '{0}' specified after 'CheckButton' {1}\n", new object[] {
                     offName,
                     MenuItem.DescribeCurrentItem() });
            }

            menu.ItemTotal--;
        } else {
            // A leading '!' means no names were given. The on state uses onName looked up without
            // a menu, the off state keeps its default from above, and the '!' token has already
            // been read.
            this.ButtonStates[0] = Menu.FindGraphItem(onName, null, null);
        }

        if (this.ButtonStates[0] == null) {
            this.ButtonStates[0] = this.Display;
        }

        if (this.ButtonStates[1] == null) {
            this.ButtonStates[1] = this.Display;
        }

        if (!keepSelf && (this.ButtonStates[0] == this.Display || this.ButtonStates[1] == this.Display)) {
            this.ButtonStates[0] = null;
            this.ButtonStates[1] = null;
        }

        return pos;
    }

    /// <summary>
    /// Reads the cfg reference of an action into context. "/Video/Width" is split after the leading
    /// slash into ["Video", "Width"], a token starting with '{' is split by IniFile.SplitKey, and
    /// anything else, such as "$Volume", stays one part. One or two parts are accepted; anything
    /// else only logs.
    /// </summary>
    public int ParseCfgTarget(EvalContext context, string script, int pos, Menu menu) {
        // Both variable references are cleared first, so a rejected or missing token leaves none
        // from an earlier parse.
        context.LeftVar = (context.RightVar = null);
        string token = Helpers.ReadToken(script, ref pos, true, false);
        if (token.Length > 0) {
            char first = token[0];
            string[] parts = (first == '/') ? Helpers.SplitTrimmed(token.Substring(1), '/') : ((first == '{') ? IniFile.SplitKey(token) : new string[] {
                     token
                 });
            if (parts == null || parts.Length < 1 || parts.Length > 2) {
                Debug.LogWarningFormat("Warning: '{0}' is not a Cfg format {1} (it should be '$<VarName>' or '/<Section>/<Entry>'\n", new object[] {
                     token,
                     MenuItem.DescribeCurrentItem() });
            } else {
                context.Parse(parts, null);
            }
        } else {
            Debug.LogWarningFormat("Warning: no Cfg specified after Action {0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
        }

        return pos;
    }

    /// <summary>
    /// Parses "SubMenu &lt;menu name&gt; [values...]" into the value context at index 0 and makes
    /// the item an unselectable container. Node 0 gets the name, which also becomes the display
    /// name when none is set. The context then grows to four nodes, so later values land from node
    /// 4 on, where UpdateSubMenu reads them as entry parameters. Node 3 is the entered marker that
    /// Draw maintains.
    /// </summary>
    public int ParseSubMenu(string script, int pos, string keyword, Menu menu) {
        this.Kind = MenuItem.ItemKind.SubMenu;
        this.Flags |= MenuItem.ItemFlags.Unselectable;
        pos = this.ActionChain.ParseInto(script, pos, this, menu, 0, false);
        ExprNode node = this.ActionChain.GetNode(0);
        if (node.Data != null && node.Data.GetText().Length > 0) {
            if (this.Display.Name.Length == 0) {
                this.Display.Name = this.ActionChain.GetString(0);
            }

            this.ActionChain.EnsureNodes(3);
            Assert.IsTrue(this.ActionChain.NodeCount == 4, string.Empty);
            for (int i = 0; i < 5; ++i) {
                // ParseOk is checked before each read, so at most five values are taken and the
                // loop stops after the first missing one.
                if (!EvalContext.ParseOk) {
                    break;
                }

                pos = this.ActionChain.ParseInto(script, pos, this, menu, -2, false);
            }
        } else {
            Debug.LogWarningFormat("Warning: no menu specified after '{0}' {1}\n", new object[] {
                 keyword,
                 MenuItem.DescribeCurrentItem() });
        }

        return pos;
    }

    /// <summary>
    /// Parses "&lt;cfg&gt; &lt;min&gt; [&lt;max&gt;] [!Or]" into condition. A missing max copies
    /// min, so "ShowIf $Level 3" tests for equality with 3. A third token is consumed only when it
    /// is "!Or"; any other is rewound for the caller. negate adds the Not flag.
    /// </summary>
    public int ParseCondition(string script, int pos, string keyword, Menu menu, EvalContext.ConditionKind kind, EvalContext condition, bool negate = false) {
        pos = this.ParseCfgTarget(condition, script, pos, menu);
        for (int i = 0; i < 3; ++i) {
            int start = pos;
            string token = Helpers.ReadToken(script, ref pos, true, false);
            if (i < 2) {
                // Evaluated before the checks below, so an empty or option token is stored in the
                // node before it is replaced or reported.
                condition.EvaluateWith(token, this, menu, i);
            }

            if (token.Length == 0 || token[0] == '!') {
                if (i < 2) {
                    if (i == 0) {
                        Debug.LogWarningFormat("Warning: not enough numbers for '{0}' {1}\n", new object[] {
                             keyword,
                             MenuItem.DescribeCurrentItem() });
                    } else {
                        // Max copies min. In "ShowIf $x 3 !Or" the "!Or" token is read in max's
                        // place: 3 becomes the max and the Or flag is still set below.
                        condition.GetNode(i).CopyFrom(condition.GetNode(i - 1));
                    }
                }
            }

            // Or makes UpdateVisibility OR this test into the result of the earlier tests of the
            // same kind instead of ANDing it.
            if (token.Equals("!Or", StringComparison.OrdinalIgnoreCase)) {
                condition.Flags |= EvalContext.ConditionFlags.Or;
            } else if (i >= 2) {
                pos = start;
            }
        }

        if (negate) {
            condition.Flags |= EvalContext.ConditionFlags.Not;
        }

        condition.Kind = kind;
        return pos;
    }

    /// <summary>
    /// Adds a new two-node chain for min and max and parses a ShowIf or ShowIfNot test into it.
    /// </summary>
    public int ParseShowIf(string script, int pos, string keyword, Menu menu, bool negate = false) {
        return this.ParseCondition(script, pos, keyword, menu, EvalContext.ConditionKind.ShowIf, this.AddActionChain(2), negate);
    }

    /// <summary>
    /// Same as ParseShowIf, but the test decides selectability.
    /// </summary>
    public int ParseSelectableIf(string script, int pos, string keyword, Menu menu, bool negate = false) {
        return this.ParseCondition(script, pos, keyword, menu, EvalContext.ConditionKind.SelectableIf, this.AddActionChain(2), negate);
    }

    /// <summary>
    /// Parses the arguments of a cfg-bound action in this order: the cfg target, values that depend
    /// on the kind, a shared run of parameters, up to four trailing options, and for key and
    /// joystick bindings a default prompt. It marks the entry HasCfg so ParseItem can copy its cfg
    /// into the item.
    /// </summary>
    public int ParseActionParams(MenuItem.ActionEntry entry, string command, string script, int pos, Menu menu, MenuItem.ActionKind kind = MenuItem.ActionKind.None, int paramCount = 0, int optionalCount = 0) {
        entry.Flags |= MenuItem.ItemFlags.HasCfg;
        if (kind == MenuItem.ActionKind.None) {
            kind = entry.Kind;
        }

        if (entry.Parameters == null) {
            entry.Parameters = MenuItem.CreateActionChain(0);
        }

        pos = this.ParseCfgTarget(entry.Parameters, script, pos, menu);
        // Commands that set one value read from the rest of the line.
        if (kind == MenuItem.ActionKind.UpdateCfg || kind == MenuItem.ActionKind.CatCfg || kind == MenuItem.ActionKind.SetKeyCfg || kind == MenuItem.ActionKind.SetJoyCfg) {
            bool parsed = false;
            if (kind == MenuItem.ActionKind.CatCfg) {
                pos = Helpers.SkipBlanks(script, pos);
                // A CatCfg value that starts with the characters quote, dollar, space, dollar is
                // rebuilt. The token read there loses its first two characters, is wrapped in the
                // expression `" " : (...)`, and that expression is evaluated instead.
                if (Helpers.MatchesAt(script, "\"$ $", pos)) {
                    string expression = "\" \" : (" + Helpers.ReadToken(script, ref pos, true, false).Substring(2) + ")";
                    entry.Parameters.EvaluateWith(expression, this, menu, -2);
                    parsed = true;
                }
            }

            if (!parsed) {
                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, true);
            }

            if (!EvalContext.ParseOk) {
                Debug.LogWarningFormat("Warning: no Value specified after '{0}' {1}\n", new object[] {
                     command,
                     MenuItem.DescribeCurrentItem() });
            }
        } else if (kind == MenuItem.ActionKind.SlideCfg || kind == MenuItem.ActionKind.BoundCfg) {
            // SlideCfg takes Min, Max and NbStep; BoundCfg takes only Min and Max. A missing
            // NbStep becomes 0 and ParseOk is restored, so "SlideCfg $vol 0 100" stores 0, 100 and
            // 0; Draw then uses the whole range as the step.
            int count = (kind == MenuItem.ActionKind.BoundCfg) ? 2 : 3;
            string[] paramNames = new string[] {
                 "Min",
                 "Max",
                 "NbStep"
            };
            if (kind == MenuItem.ActionKind.SlideCfg) {
                this.Flags |= MenuItem.ItemFlags.Slide;
            }

            for (int i = 0; i < count; ++i) {
                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
                if (!EvalContext.ParseOk) {
                    if (i == 2) {
                        entry.Parameters.SetDouble(0.0, -2);
                        EvalContext.ParseOk = true;
                    } else {
                        Debug.LogWarningFormat("Warning: no '{0}' specified after '{1}' {2}\n", new object[] {
                             paramNames[i],
                             command,
                             MenuItem.DescribeCurrentItem() });
                    }

                    break;
                }
            }
        } else if (kind == MenuItem.ActionKind.NumberCfg || kind == MenuItem.ActionKind.ToggleCfg) {
            // Reads value tokens until an empty token or an option starting with '!', which is
            // rewound. ToggleCfg with no values defaults to 0 and 1, and fewer than two values
            // otherwise only warn. A token beyond the maximum (2 for ToggleCfg, 99 for NumberCfg)
            // is consumed and dropped with a warning.
            int count = 0;
            int maxCount = (kind == MenuItem.ActionKind.ToggleCfg) ? 2 : 99;
            while (true) {
                int start = pos;
                string token = Helpers.ReadToken(script, ref pos, true, false);
                if (token.Length == 0 || token[0] == '!') {
                    pos = start;
                    if (count < 2) {
                        if (kind == MenuItem.ActionKind.ToggleCfg && count == 0) {
                            entry.Parameters.SetDouble(0.0, -2);
                            entry.Parameters.SetDouble(1.0, -2);
                        } else {
                            Debug.LogWarningFormat("Warning: less than 2 number after '{0}' {1}\n", new object[] {
                                 command,
                                 MenuItem.DescribeCurrentItem() });
                        }
                    }

                    break;
                }

                if (count < maxCount) {
                    entry.Parameters.EvaluateWith(token, this, menu, -2);
                    count++;
                } else {
                    Debug.LogWarningFormat("Warning: too much numbers after '{0}' {1} (Max = {2:D})!\n", new object[] {
                         command,
                         MenuItem.DescribeCurrentItem(),
                         maxCount });
                    break;
                }
            }
        } else if (kind == MenuItem.ActionKind.StringCfg) {
            // StringCfg reads one parameter, then appends a node holding 0, which Draw reads as
            // the selected index and adds one to.
            pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, false);
            if (!EvalContext.ParseOk) {
                Debug.LogWarningFormat("Warning: no Number specified after '{0}' {1}\n", new object[] {
                     command,
                     MenuItem.DescribeCurrentItem() });
            } else {
                entry.Parameters.EvaluateWith("0", this, menu, -2);
            }
        } else if (kind == MenuItem.ActionKind.TextCfg || kind == MenuItem.ActionKind.EditCfg || kind == MenuItem.ActionKind.FilenameCfg) {
            // These kinds only set counts for the shared loop below: up to paramCount values may
            // follow, of which the last optionalCount may be left out.
            paramCount = 2;
            optionalCount = 1;
        } else if (kind == MenuItem.ActionKind.CheckNewBuild) {
            paramCount = 4;
            optionalCount = 1;
        } else if (kind == MenuItem.ActionKind.GetNbHostedGame) {
            paramCount = 4;
            optionalCount = 1;
        } else if (kind == MenuItem.ActionKind.HostSession) {
            paramCount = 6;
            optionalCount = 1;
        } else if (kind == MenuItem.ActionKind.SetLangCfg) {
            // SetLangCfg stores the next token as localized text and becomes UpdateCfg. paramCount
            // -1 keeps the shared loop from reading anything while still letting it reset ParseOk.
            // Only entry.Kind changes; the local kind stays SetLangCfg for the option checks
            // below.
            string textCode = Helpers.ReadToken(script, ref pos, true, false);
            entry.Parameters.SetLocalizedText(textCode, -2);
            paramCount = -1;
            entry.Kind = MenuItem.ActionKind.UpdateCfg;
        } else if (kind == MenuItem.ActionKind.GetPings || kind == MenuItem.ActionKind.MulAddMulCfg || kind == MenuItem.ActionKind.ConnectionTest) {
            paramCount = 3;
        } else if (kind == MenuItem.ActionKind.PingServerList || kind == MenuItem.ActionKind.Register) {
            paramCount = 2;
        } else if (kind == MenuItem.ActionKind.GetStringLang) {
            paramCount = 3;
            optionalCount = 2;
        } else if (kind == MenuItem.ActionKind.SetStringFormat) {
            paramCount = 10;
            optionalCount = 9;
        } else if (kind == MenuItem.ActionKind.Print) {
            // Print takes a format plus up to one argument per MenuSystem.FormatArgs slot; only
            // the format is required.
            optionalCount = MenuSystem.FormatArgs.Length;
            paramCount = optionalCount + 1;
        } else if (kind == MenuItem.ActionKind.NamedUsedCfg || kind == MenuItem.ActionKind.GiveReputation || kind == MenuItem.ActionKind.SetCdkeyCfg || kind == MenuItem.ActionKind.GetNbNetworkProvider || kind == MenuItem.ActionKind.GetServerList || kind == MenuItem.ActionKind.DivCfg || kind == MenuItem.ActionKind.SetLangCfgRt) {
            paramCount = 1;
        } else if (kind == MenuItem.ActionKind.GetShortcutInfo) {
            paramCount = 2;
        }

        // The loop stops at an option token starting with '!', and the last allowed parameter is
        // parsed with the final flag set. Missing optional parameters are not a failure: ParseOk
        // is set back to true when enough were found.
        if (paramCount != 0) {
            int parsedCount = 0;
            for (; parsedCount < paramCount; ++parsedCount) {
                pos = Helpers.SkipBlanks(script, pos);
                if (Helpers.CharAt(script, pos) == '!') {
                    break;
                }

                pos = entry.Parameters.ParseInto(script, pos, this, menu, -2, parsedCount == paramCount - 1);
            }

            if (!EvalContext.ParseOk) {
                if (parsedCount < paramCount - optionalCount) {
                    Debug.LogWarningFormat("Warning: not enough Param specified after '{0}' {1} (needs {2:D})\n", new object[] {
                         command,
                         MenuItem.DescribeCurrentItem(),
                         paramCount });
                } else {
                    EvalContext.ParseOk = true;
                }
            }
        }

        // Up to four trailing tokens are read. Each known option uses one of the four slots,
        // including those handled with continue.
        for (int k = 0; k < 4; ++k) {
            string keyword = Helpers.ReadToken(script, ref pos, true, false);
            if (keyword.Length == 0) {
                break;
            }

            // !SelectIf makes this item the menu's initial selection when the cfg's current text
            // already equals node 0, ignoring case. FirstItemIndex takes the menu's current
            // ItemTotal.
            if (keyword.Equals("!SelectIf", StringComparison.OrdinalIgnoreCase) && kind == MenuItem.ActionKind.UpdateCfg) {
                if (entry.Parameters.GetString(-1).Equals(entry.Parameters.GetString(0), StringComparison.OrdinalIgnoreCase)) {
                    menu.ActiveItems[0] = this;
                    menu.FirstItemIndex = menu.ItemTotal;
                }
            } else if (keyword.Equals("!Apply", StringComparison.OrdinalIgnoreCase)) {
                entry.Flags |= MenuItem.ItemFlags.Apply;
            } else if (keyword.Equals("!Update", StringComparison.OrdinalIgnoreCase)) {
                entry.Flags |= MenuItem.ItemFlags.Update;
            } else if (keyword.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase)) {
                entry.Flags |= MenuItem.ItemFlags.OnEnter;
                this.Flags |= MenuItem.ItemFlags.OnEnter;
            } else {
                // !Cycle applies to SlideCfg and StringCfg and marks the item, not the entry.
                if (keyword.Equals("!Cycle", StringComparison.OrdinalIgnoreCase) && (kind == MenuItem.ActionKind.SlideCfg || kind == MenuItem.ActionKind.StringCfg)) {
                    this.Flags |= MenuItem.ItemFlags.Cycle;
                    continue;
                }

                if (keyword.Equals("!AbsDelta", StringComparison.OrdinalIgnoreCase) && kind == MenuItem.ActionKind.SlideCfg) {
                    entry.Flags |= MenuItem.ItemFlags.AbsDelta;
                    this.Flags |= MenuItem.ItemFlags.AbsDelta;
                } else if (keyword.Equals("!NoMod", StringComparison.OrdinalIgnoreCase) && kind == MenuItem.ActionKind.SlideCfg) {
                    entry.Flags |= MenuItem.ItemFlags.NoMod;
                } else {
                    // On MulAddMulCfg or DivCfg, !Integer is stored as the AbsDelta bit and !Floor
                    // as the Floor bit.
                    if (keyword.Equals("!Integer", StringComparison.OrdinalIgnoreCase) && (kind == MenuItem.ActionKind.MulAddMulCfg || kind == MenuItem.ActionKind.DivCfg)) {
                        entry.Flags |= MenuItem.ItemFlags.AbsDelta;
                        continue;
                    }

                    if (keyword.Equals("!Floor", StringComparison.OrdinalIgnoreCase) && (kind == MenuItem.ActionKind.MulAddMulCfg || kind == MenuItem.ActionKind.DivCfg)) {
                        entry.Flags |= MenuItem.ItemFlags.Floor;
                        continue;
                    }

                    // !Negative and !Positive clear the item's Slide flag and mark the entry.
                    // ParseItem also clears Slide later when the copied action carries either
                    // flag.
                    if (keyword.Equals("!Negative", StringComparison.OrdinalIgnoreCase) && kind == MenuItem.ActionKind.SlideCfg) {
                        this.Flags &= ~MenuItem.ItemFlags.Slide;
                        entry.Flags |= MenuItem.ItemFlags.Negative;
                    } else if (keyword.Equals("!Positive", StringComparison.OrdinalIgnoreCase) && kind == MenuItem.ActionKind.SlideCfg) {
                        this.Flags &= ~MenuItem.ItemFlags.Slide;
                        entry.Flags |= MenuItem.ItemFlags.Positive;
                    } else if (kind == MenuItem.ActionKind.KeyCfg || kind == MenuItem.ActionKind.AnyKeyCfg) {
                        if (k <= 1) {
                            entry.Parameters.EvaluateWith(keyword, this, menu, -2);
                        } else {
                            entry.Parameters.SetLocalizedText(keyword, -2);
                        }
                    } else if (kind == MenuItem.ActionKind.JoyCfg) {
                        if (k == 1) {
                            entry.Parameters.EvaluateWith(keyword, this, menu, -2);
                        } else {
                            entry.Parameters.SetLocalizedText(keyword, -2);
                        }
                    } else {
                        // These buffer options are accepted and ignored.
                        if (keyword.Equals("!StaticBuffer", StringComparison.OrdinalIgnoreCase) && (kind == MenuItem.ActionKind.TextCfg || kind == MenuItem.ActionKind.EditCfg || kind == MenuItem.ActionKind.FilenameCfg || kind == MenuItem.ActionKind.NamedUsedCfg)) {
                            continue;
                        }

                        if (keyword.Equals("!CreateStaticBuffer", StringComparison.OrdinalIgnoreCase) && (kind == MenuItem.ActionKind.TextCfg || kind == MenuItem.ActionKind.EditCfg || kind == MenuItem.ActionKind.FilenameCfg)) {
                            continue;
                        }

                        Debug.LogWarningFormat("Warning: '{0}' is not a recognized keyword for '{1}' {2}\n", new object[] {
                             keyword,
                             command,
                             MenuItem.DescribeCurrentItem() });
                    }
                }
            }
        }

        // When the prompt node does not exist yet (index 1 for keys, 0 for joystick), a localized
        // "PressKey" or "PressButton" is appended. A key action with no nodes first gets a padding
        // node so the prompt lands at index 1.
        if (kind == MenuItem.ActionKind.KeyCfg || kind == MenuItem.ActionKind.AnyKeyCfg || kind == MenuItem.ActionKind.JoyCfg) {
            int promptIndex = (kind == MenuItem.ActionKind.JoyCfg) ? 0 : 1;
            if (entry.Parameters.NodeCount == promptIndex || entry.Parameters.GetString(promptIndex).Length == 0) {
                string prompt = (kind != MenuItem.ActionKind.JoyCfg) ? "PressKey" : "PressButton";
                if (entry.Parameters.NodeCount < promptIndex) {
                    entry.Parameters.AddNode();
                }

                entry.Parameters.SetLocalizedText(prompt, (entry.Parameters.NodeCount > promptIndex) ? 0 : -2);
            }
        }

        return pos;
    }

    /// <summary>
    /// Text fills Display.TextSource, Text and Values. HelpText fills AltTextSource, AltText and
    /// Display.Value. Arguments only appends to Display.Values, because ParseTextArguments skips
    /// the text code for that kind.
    /// </summary>
    public int ParseText(string script, int pos, Menu menu, MenuItem.TextKind kind = MenuItem.TextKind.Text) {
        if (kind == MenuItem.TextKind.Text) {
            return this.ParseTextTarget(script, pos, ref this.Display.TextSource, ref this.Display.Text, menu, kind);
        } else {
            return this.ParseTextTarget(script, pos, ref this.Display.AltTextSource, ref this.Display.AltText, menu, kind);
        }
    }

    /// <summary>
    /// Picks the argument list: Display.Value for help text, Display.Values for the other kinds.
    /// </summary>
    public int ParseTextTarget(string script, int pos, ref LanguageEntry source, ref string text, Menu menu, MenuItem.TextKind kind) {
        if (kind == MenuItem.TextKind.HelpText) {
            return this.ParseTextArguments(script, pos, ref source, ref text, ref this.Display.Value, menu, kind);
        } else {
            return this.ParseTextArguments(script, pos, ref source, ref text, ref this.Display.Values, menu, kind);
        }
    }

    /// <summary>
    /// Parses "&lt;text code&gt; [args...] [!Uc] [!ShowIfUnselectable]". The first token picks the
    /// text: "#{...}" is literal text, a leading '/', '{' or '$' becomes "{0}" with the token as
    /// first argument, and anything else is looked up as a text layout. Arguments are expressions
    /// or text codes, and the list holds at most two nodes. Any other token starting with '!' or
    /// '#' is rewound and ends parsing.
    /// </summary>
    public int ParseTextArguments(string script, int pos, ref LanguageEntry source, ref string text, ref ExprNode arguments, Menu menu, MenuItem.TextKind kind) {
        string token = string.Empty;
        bool readNext = true;
        int start = pos;
        if (kind >= MenuItem.TextKind.Text) {
            if (source != null) {
                Debug.LogWarningFormat("Warning: '{0}' specified more than once {1}\n", new object[] {
                     ((kind == MenuItem.TextKind.Text) ? "Text" : "HelpText"),
                     MenuItem.DescribeCurrentItem() });
            }

            token = Helpers.ReadToken(script, ref pos, true, false);
            char first = Helpers.CharAt(token, 0);
            if (first == '#' && Helpers.CharAt(token, 1) == '{') {
                // The literal flag is 4096 shifted left by the kind, so Text sets 8192 and
                // HelpText 16384.
                this.Display.Flags |= (MenuEntry.DisplayFlags)(4096 << (int)kind);
                text = MenuSystem.Identity(token.Substring(1));
                source = null;
            } else if (first == '/' || first == '{' || first == '$') {
                text = "{0}";
                source = null;
                // readNext false makes the loop reuse this token as the first argument, so "Text
                // $Score" shows the value of $Score through "{0}".
                readNext = false;
            } else {
                source = MenuSystem.GetTextLayout(token, true);
            }

            // The first token doubles as the display name when none is set yet. Warnings and the
            // name-based key building in Draw then use it.
            if (this.Display.Name.Length == 0) {
                this.Display.Name = token;
            }
        }

        if (readNext) {
            start = pos;
            token = Helpers.ReadToken(script, ref pos, true, false);
        }

        for (; token.Length > 0; token = Helpers.ReadToken(script, ref pos, true, false)) {
            bool isArgument = false;
            LanguageEntry language = null;
            if (token[0] == '/' || token[0] == '$') {
                isArgument = true;
            } else if (kind == MenuItem.TextKind.HelpText && token.Equals("!ShowIfUnselectable", StringComparison.OrdinalIgnoreCase)) {
                this.Display.Flags |= MenuEntry.DisplayFlags.ShowIfUnselectable;
            } else if (token.Equals("!Uc", StringComparison.OrdinalIgnoreCase)) {
                this.Display.Flags |= MenuEntry.DisplayFlags.Uppercase;
            } else {
                if (token[0] == '!' || token[0] == '#') {
                    pos = start;
                    break;
                }

                // A plain word is treated as a text code; when no layout is found, it is evaluated
                // as an expression instead.
                language = MenuSystem.GetTextLayout(token, false);
                isArgument = true;
            }

            if (isArgument) {
                // A third argument is refused with a warning, and the two already stored stay.
                if (arguments != null && arguments.Next != null) {
                    Debug.LogWarningFormat("Warning: too much arguments specified after '{0} <Text>' {1}\n", new object[] {
                         ((kind == MenuItem.TextKind.HelpText) ? "HelpText" : "Text"),
                         MenuItem.DescribeCurrentItem() });
                } else {
                    ExprNode node = ExprNode.Create(null);
                    if (language != null) {
                        node.Data = new ExpressionEvaluator.TextReferenceNode(language.Code);
                    } else {
                        node.Evaluate(token, this, menu);
                    }

                    if (arguments != null) {
                        arguments.Next = node;
                    } else {
                        arguments = node;
                    }
                }
            }

            // Remembers where the next token starts so a stopping token can be pushed back.
            start = pos;
        }

        return pos;
    }

    public int ParseImage(string script, int pos, bool hasAlign, Menu menu, bool localized = false) {
        string imageName = Helpers.ReadToken(script, ref pos, true, false);
        if (imageName.Length == 0) {
            Debug.LogWarningFormat("Warning: no name specified after 'Image'{0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
            return pos;
        }

        if (this.Display.Image != null) {
            Debug.LogWarningFormat("Warning: 'Image' specified more than once{0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
            this.Display.Image.Release();
            this.Display.Image = null;
            if (this.Display.HoverImage != null) {
                this.Display.HoverImage.Release();
                this.Display.HoverImage = null;
            }
        }

        if (localized) {
            // For ImageLang the file name part of the path is replaced by its localized form when
            // one exists.
            string localizedName = MenuSystem.GetLocalized(DataFile.GetFileName(imageName), false, false);
            if (localizedName != null) {
                imageName = DataFile.ReplaceFileName(imageName, localizedName);
            }
        }

        if (this.Display.Name.Length == 0) {
            this.Display.Name = DataFile.GetFileName(imageName);
        }

        // Without an explicit alignment, both icv and icw are set to zs.
        if (!hasAlign) {
            this.Display.Layout.icv = CustomGui.TextAlign.zs;
            this.Display.Layout.icw = CustomGui.TextAlign.zs;
        }

        string token = Helpers.ReadToken(script, ref pos, true, false);
        string widthText = string.Empty;
        string heightText = string.Empty;
        if (token.Length > 0) {
            int offset = 0;
            if (token[0] == '%') {
                this.Display.Flags |= MenuEntry.DisplayFlags.PercentWidth;
                offset = 1;
            }

            this.Display.Bounds.width = menu.EvalFloat(token.Substring(offset));
            widthText = token.Substring(offset);
            token = Helpers.ReadToken(script, ref pos, true, false);
            if (token.Length > 0) {
                offset = 0;
                if (token[0] == '%') {
                    this.Display.Flags |= MenuEntry.DisplayFlags.PercentHeight;
                    offset = 1;
                }

                this.Display.Bounds.height = menu.EvalFloat(token.Substring(offset));
                heightText = token.Substring(offset);
            } else {
                Debug.LogWarningFormat("Warning: no height specified after 'Image {0}'{1}\n", new object[] {
                     imageName,
                     MenuItem.DescribeCurrentItem() });
            }

            while (true) {
                token = Helpers.ReadToken(script, ref pos, true, false);
                if (token.Length == 0) {
                    break;
                }

                if (token.Equals("Rounded", StringComparison.OrdinalIgnoreCase)) {
                    if (this.Display.HoverImage != null) {
                        Debug.LogWarningFormat("Warning: 'Rounded' can't be specified after 's-' in 'Image {0}'{1}\n", new object[] {
                             imageName,
                             MenuItem.DescribeCurrentItem() });
                    }

                    this.Display.Flags |= MenuEntry.DisplayFlags.Rounded;
                } else if (Helpers.StartsWithIgnoreCase(token, "s-")) {
                    // "s-" alone reuses the main image file as hover image; a name after it loads
                    // another file.
                    this.Display.HoverImage = ((token.Length > 2) ? Drawable.dif(token.Substring(2), true, false) : Drawable.dif(imageName, true, false));
                    this.Display.Flags |= MenuEntry.DisplayFlags.NoSymbol;
                } else {
                    Debug.LogWarningFormat("Warning: unknown parameter '{0}' specified after 'Image {1}'{2}\n", new object[] {
                         token,
                         imageName,
                         MenuItem.DescribeCurrentItem() });
                }
            }
        } else {
            Debug.LogWarningFormat("Warning: no width specified after 'Image {0}'{1}\n", new object[] {
                 imageName,
                 MenuItem.DescribeCurrentItem() });
        }

        // Loaded after the options. When dic() reports true on the loaded image, Rounded is set as
        // if the option had been given.
        this.Display.Image = Drawable.dif(imageName, true, false);
        if (this.Display.Image.dic()) {
            this.Display.Flags |= MenuEntry.DisplayFlags.Rounded;
        }

        char widthFirst = Helpers.CharAt(widthText, 0);
        char heightFirst = Helpers.CharAt(heightText, 0);
        if (widthFirst == '/' || widthFirst == '$' || heightFirst == '/' || heightFirst == '$') {
            this.Display.MaxBounds = new ExprNode[] {
                 ExprNode.Create(null),
                 ExprNode.Create(null)
            };
            this.Display.MaxBounds[0].Evaluate(widthText, this, menu);
            this.Display.MaxBounds[1].Evaluate(heightText, this, menu);
            this.Display.Bounds.width = this.Display.MaxBounds[0].GetFloat();
            this.Display.Bounds.height = this.Display.MaxBounds[1].GetFloat();
        }

        float height = this.Display.Bounds.height;
        this.Display.Aspect = ((height != 0f) ? (this.Display.Bounds.width / height) : 1f);
        return pos;
    }

    /// <summary>
    /// Follows the layout of ParseImage for a 3D object. The name becomes a compiled expression in
    /// Display.Binding, width and height follow without percent support or options, and Aspect is
    /// derived the same way.
    /// </summary>
    public int ParseObject3d(string script, int pos, bool hasAlign, Menu menu) {
        string objectName = Helpers.ReadToken(script, ref pos, true, false);
        if (objectName.Length == 0) {
            Debug.LogWarningFormat("Warning: no name specified after 'Image'{0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
            return pos;
        }

        // A repeated Object3d keyword releases any image and hover image before the binding is
        // replaced.
        if (this.Display.Binding != null) {
            Debug.LogWarningFormat("Warning: 'Object3d' specified more than once{0}\n", new object[] {
                 MenuItem.DescribeCurrentItem() });
            if (this.Display.Image != null) {
                this.Display.Image.Release();
                this.Display.Image = null;
            }

            if (this.Display.HoverImage != null) {
                this.Display.HoverImage.Release();
                this.Display.HoverImage = null;
            }
        }

        this.Display.Binding = ExpressionEvaluator.CompileExpression(objectName, null);
        if (this.Display.Name.Length == 0) {
            this.Display.Name = objectName;
        }

        if (!hasAlign) {
            this.Display.Layout.icv = CustomGui.TextAlign.zs;
            this.Display.Layout.icw = CustomGui.TextAlign.zs;
        }

        string token = Helpers.ReadToken(script, ref pos, true, false);
        string widthText = string.Empty;
        string heightText = string.Empty;
        if (token.Length > 0) {
            this.Display.Bounds.width = menu.EvalFloat(token);
            widthText = token;
            token = Helpers.ReadToken(script, ref pos, true, false);
            if (token.Length > 0) {
                this.Display.Bounds.height = menu.EvalFloat(token);
                heightText = token;
            } else {
                Debug.LogWarningFormat("Warning: no height specified after 'Image {0}'{1}\n", new object[] {
                     objectName,
                     MenuItem.DescribeCurrentItem() });
            }
        } else {
            Debug.LogWarningFormat("Warning: no width specified after 'Image {0}'{1}\n", new object[] {
                 objectName,
                 MenuItem.DescribeCurrentItem() });
        }

        char widthFirst = Helpers.CharAt(widthText, 0);
        char heightFirst = Helpers.CharAt(heightText, 0);
        if (widthFirst == '/' || widthFirst == '$' || heightFirst == '/' || heightFirst == '$') {
            this.Display.MaxBounds = new ExprNode[] {
                 ExprNode.Create(null),
                 ExprNode.Create(null)
            };
            this.Display.MaxBounds[0].Evaluate(widthText, this, menu);
            this.Display.MaxBounds[1].Evaluate(heightText, this, menu);
            this.Display.Bounds.width = this.Display.MaxBounds[0].GetFloat();
            this.Display.Bounds.height = this.Display.MaxBounds[1].GetFloat();
        }

        float height = this.Display.Bounds.height;
        this.Display.Aspect = ((height != 0f) ? (this.Display.Bounds.width / height) : 1f);
        return pos;
    }

    /// <summary>
    /// Re-evaluates the ShowIf and SelectableIf tests, updates Invisible and Selectable, and
    /// returns true when the item is visible. The loop starts at 1 because index 0 is the value
    /// context. A test passes when the value at -1 lies in [node 0, node 1] inclusive; Not inverts
    /// it. Results combine left to right: the first sets the state, later Or tests are ORed and
    /// others ANDed. So "ShowIf $a 1" then "ShowIf $b 2 !Or" shows when either holds.
    /// </summary>
    public bool UpdateVisibility() {
        int showState = -1;
        int selectState = -1;
        for (int i = 1; i < this.ChainLength; ++i) {
            EvalContext condition = this.GetChainItem(i);
            if (condition.Kind == EvalContext.ConditionKind.ShowIf) {
                condition.ResolveVariables();
                int result;
                float value = (float)condition.GetDouble(-1);
                if (value >= condition.GetDouble(0) && value <= condition.GetDouble(1)) {
                    result = 1;
                } else {
                    result = 0;
                }

                if ((condition.Flags & EvalContext.ConditionFlags.Not) != 0) {
                    result = (result == 0) ? 1 : 0;
                }

                if (showState == -1) {
                    showState = result;
                } else if ((condition.Flags & EvalContext.ConditionFlags.Or) != 0) {
                    showState |= result;
                } else {
                    showState &= result;
                }
            } else if (condition.Kind == EvalContext.ConditionKind.SelectableIf) {
                condition.ResolveVariables();
                int result;
                float value = (float)condition.GetDouble(-1);
                if (value >= condition.GetDouble(0) && value <= condition.GetDouble(1)) {
                    result = 1;
                } else {
                    result = 0;
                }

                if ((condition.Flags & EvalContext.ConditionFlags.Not) != 0) {
                    result = (result == 0) ? 1 : 0;
                }

                if (selectState == -1) {
                    selectState = result;
                } else if ((condition.Flags & EvalContext.ConditionFlags.Or) != 0) {
                    selectState |= result;
                } else {
                    selectState &= result;
                }
            }
        }

        // Apply items are hidden whenever MenuSystem.ScratchItem lacks Apply, whatever their tests
        // say. When it has Apply and no test ran, they count as shown.
        if ((this.Flags & MenuItem.ItemFlags.Apply) != 0) {
            if ((MenuSystem.ScratchItem.Flags & MenuItem.ItemFlags.Apply) == 0) {
                showState = 0;
            } else if (showState == -1) {
                showState = 1;
            }
        }

        // A state of -1 means no test of that kind ran, and the flags stay as they are. A shown
        // item regains Selectable only if it has actions and is not Unselectable. FinishLayout
        // sets Unselectable on items that ended parsing unselectable, so ShowIf alone cannot make
        // those selectable.
        if (showState != -1) {
            if (showState == 0) {
                this.Flags |= MenuItem.ItemFlags.Invisible;
            } else {
                this.Flags &= ~MenuItem.ItemFlags.Invisible;
                if (this.ActionCount != 0 && (this.Flags & MenuItem.ItemFlags.Unselectable) == 0) {
                    this.Flags |= MenuItem.ItemFlags.Selectable;
                }
            }
        }

        // SelectableIf sets or clears Selectable directly, without looking at Unselectable or the
        // action count.
        if (selectState != -1) {
            if (selectState == 0) {
                this.Flags &= ~MenuItem.ItemFlags.Selectable;
            } else {
                this.Flags |= MenuItem.ItemFlags.Selectable;
            }
        }

        // Invisibility always wins over selectability.
        if ((this.Flags & MenuItem.ItemFlags.Invisible) != 0) {
            this.Flags &= ~MenuItem.ItemFlags.Selectable;
        }

        return (this.Flags & MenuItem.ItemFlags.Invisible) == 0;
    }

    /// <summary>
    /// Makes sure the submenu is found and entered, and returns true when OnEnter was called. It
    /// also returns true when the menu name cannot be resolved. Entry parameters from node 4 on are
    /// copied into the submenu's FallbackScales, one per MenuEnterParam. Any change, or finding the
    /// menu just now, forces a fresh OnEnter.
    /// </summary>
    public bool UpdateSubMenu(bool changed = false, Menu parent = null) {
        bool entered = false;
        if (this.SubMenu == null) {
            this.SubMenu = MenuSystem.FindMenu(this.ActionChain.GetString(0));
            changed = true;
            if (this.SubMenu == null) {
                return changed;
            }
        }

        for (int i = 0; i < this.SubMenu.MenuEnterParam; ++i) {
            float scale = (float)this.ActionChain.GetDouble(4 + i);
            if (scale != this.SubMenu.FallbackScales[i]) {
                this.SubMenu.FallbackScales[i] = scale;
                if (!changed) {
                    changed = true;
                }
            }
        }

        // Node 3 is the entered marker: 0 means enter now, as does a change or a submenu flagged
        // AlwaysEnter. OnEnter's argument is true only for a repeat entry with no change, and when
        // OnEnter returns false the next frame is skipped.
        if (this.ActionChain.GetDouble(3) == 0.0 || changed || (this.SubMenu.Flags & Menu.MenuFlags.AlwaysEnter) != 0) {
            if (!this.SubMenu.OnEnter(this.ActionChain.GetDouble(3) != 0.0 && !changed)) {
                MenuSystem.SkipFrame = true;
            }

            entered = true;
        } else {
            // Already entered and unchanged: only the focus moves to the submenu.
            MenuSystem.SetFocusedMenu(this.SubMenu);
        }

        return entered;
    }

    /// <summary>
    /// When a cfg action was copied, its AbsDelta bit decides; otherwise the item's own bit does.
    /// </summary>
    public bool HasAbsDeltaFlag() {
        if (this.CopiedActionIndex >= 0) {
            return (this.Actions[this.CopiedActionIndex].Flags & MenuItem.ItemFlags.AbsDelta) != 0;
        } else {
            return (this.Flags & MenuItem.ItemFlags.AbsDelta) != 0;
        }
    }

    /// <summary>
    /// Pushes a new entry at the head, so after actions A, B and C the list runs C, B, A. Both the
    /// item's count and the static total rise by one.
    /// </summary>
    public MenuItem.ActionEntry AddAction() {
        this.ActionCount++;
        MenuItem.TotalActionCount++;
        MenuItem.ActionEntry entry = new MenuItem.ActionEntry { Next = this.LastAction };
        this.LastAction = entry;
        return entry;
    }

    /// <summary>
    /// The index counts from the oldest action. With A, B and C added, index 0 walks 3 - 1 - 0 = 2
    /// links from C and returns A. ParseItem keeps the index below ActionCount.
    /// </summary>
    public MenuItem.ActionEntry GetActionFromEnd(int index) {
        index = this.ActionCount - 1 - index;
        MenuItem.ActionEntry entry = this.LastAction;
        for (int i = 0; i < index; ++i) {
            entry = entry.Next;
        }

        return entry;
    }

    /// <summary>
    /// Parses one "{ ... }" item block and returns the position after its closing line, or a
    /// negative position when the script ends inside it. Each line goes through the menu's
    /// preprocessor, then MenuSystem's text hook, then the keyword chain below. After the block it
    /// settles flags and sizes, copies one action's cfg into ActionChain and runs FinishLayout.
    /// </summary>
    public int ParseItem(string script, int pos, Menu menu) {
        int next = Helpers.FindOpeningBracket(script, Helpers.NextLine(script, pos));
        // These locals carry state between keywords. hasAlign records whether alignment was set
        // explicitly. copyActionIndex is -1 or the action to copy, counted from the oldest.
        // renderActionCount counts actions from OnRender blocks. onExit is 0 for none, 1 for
        // OnExit and -1 for OnExit !Real.
        bool hasAlign = false;
        bool applyLayout = true;
        bool onEnter = false;
        bool noShrink = false;
        bool visibilityDefined = false;
        int copyActionIndex = -1;
        int renderActionCount = 0;
        int onExit = 0;
        // Set before any warning can be logged, so every message names this item.
        MenuItem.CurrentMenu = menu;
        MenuItem.CurrentItem = this;
        if (next < 0) {
            Debug.LogWarningFormat("Warning: no opening bracket in item of menu '{0}'\n", new object[] {
                 menu.Name });
            return pos;
        }

        next = Helpers.NextLine(script, next);
        while (true) {
            pos = next;
            next = Helpers.NextLine(script, pos);
            if (pos < 0) {
                Debug.LogWarningFormat("Warning: End of file before end in item '{0}/{1}'\n", new object[] {
                     menu.Name,
                     this.Display.Name });
                return pos;
            }

            char current = script[pos];
            if (current == '}') {
                pos = next;
                break;
            }

            string keyword = menu.ProcessPreprocessor(script, ref pos, ref next);
            // A null keyword means the preprocessor consumed the line.
            if (keyword == null) {
                continue;
            }

            // The text hook may also move next, change copyActionIndex or turn off applyLayout.
            if (MenuSystem.Instance.TryHandleText(this, ref keyword, script, ref pos, menu, ref copyActionIndex, ref next, ref applyLayout)) {
                continue;
            }

            if (keyword == "onaction") {
                // Assigning next makes the line loop resume after the block's closing brace.
                next = this.ParseOnAction(script, pos, menu);
            } else if (keyword == "onactionif" || keyword == "onactionifnot") {
                // A button type keyword may have set copyActionIndex to 0 before any action
                // existed. This OnActionIf entry is about to become action 0, so the copy target
                // moves to 1, the first action inside its block.
                if (copyActionIndex == 0 && this.ActionCount == 0) {
                    copyActionIndex++;
                }

                MenuItem.ActionEntry entry = this.AddAction();
                entry.Flags = 0;
                entry.Parameters = MenuItem.CreateActionChain(0);
                pos = this.ParseCfgTarget(entry.Parameters, script, pos, menu);
                entry.Kind = MenuItem.ActionKind.OnActionIf;
                entry.Flags |= MenuItem.ItemFlags.HasCfg;
                if (keyword == "onactionifnot") {
                    // The NOT form is marked by the Slide bit on the entry.
                    entry.Flags |= MenuItem.ItemFlags.Slide;
                }

                pos = Helpers.SkipBlanks(script, pos);
                char quote = Helpers.CharAt(script, pos);
                // A quoted empty string is accepted as a value: the quote seen before reading
                // makes an empty token valid.
                keyword = Helpers.ReadToken(script, ref pos, false, false);
                if (keyword.Length > 0 || quote == '"') {
                    entry.Parameters.EvaluateWith(keyword, this, menu, -2);
                    string maxText = Helpers.ReadToken(script, ref pos, true, false);
                    if (maxText.Length > 0) {
                        if (maxText.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase)) {
                            entry.Flags |= MenuItem.ItemFlags.OnEnter;
                            this.Flags |= MenuItem.ItemFlags.OnEnter;
                        } else {
                            entry.Parameters.EvaluateWith(maxText, this, menu, -2);
                        }
                    } else if (!entry.Parameters.IsEmpty(0)) {
                        entry.Parameters.EvaluateWith(keyword, this, menu, -2);
                    }
                } else {
                    Debug.LogWarningFormat("Warning: no Value specified for 'OnActionIf' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }

                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase)) {
                    entry.Flags |= MenuItem.ItemFlags.OnEnter;
                    this.Flags |= MenuItem.ItemFlags.OnEnter;
                }

                int countBefore = this.ActionCount;
                next = this.ParseOnAction(script, pos, menu);
                // Stores how many actions the block added as the next node, for example 3 for a
                // block of three actions.
                entry.Parameters.SetDouble(this.ActionCount - countBefore, -2);
            } else if (keyword == "onrender") {
                visibilityDefined = true;
                this.Flags |= MenuItem.ItemFlags.OnRender;
                int countBefore = this.ActionCount;
                MenuItem.ActionEntry lastBefore = this.LastAction;
                next = this.ParseOnAction(script, pos, menu);
                // Walks from the newest action back to the one that was newest before the block,
                // so only the block's own actions get OnRender.
                for (MenuItem.ActionEntry added = this.LastAction; added != lastBefore; added = added.Next) {
                    added.Flags |= MenuItem.ItemFlags.OnRender;
                }

                renderActionCount += this.ActionCount - countBefore;
            } else if (keyword == "text") {
                pos = this.ParseText(script, pos, menu, MenuItem.TextKind.Text);
            } else if (keyword == "helptext") {
                pos = this.ParseText(script, pos, menu, MenuItem.TextKind.HelpText);
            } else if (keyword == "defaulthelpmessage") {
                this.Flags |= MenuItem.ItemFlags.DefaultHelpMessage;
                // When a help box has no text of its own, Draw renders it through this item's
                // display.
                menu.DefaultItem = this;
            } else if (keyword == "helpbox") {
                visibilityDefined = true;
                this.Flags |= MenuItem.ItemFlags.HelpBox;
                if (this.Display.Name.Equals("Tooltip", StringComparison.OrdinalIgnoreCase)) {
                    // A help box named "Tooltip" is also handed to MenuSystem.PendingItem.
                    MenuSystem.PendingItem = this;
                }
            } else if (keyword == "add") {
                pos = menu.ParseVariableCommand(script, pos, true);
            } else if (keyword == "pos") {
                visibilityDefined = true;
                hasAlign = this.ParsePos(script, ref pos, menu, hasAlign, "Pos");
            } else if (keyword == "pad") {
                pos = menu.ParsePadding(script, pos, this.Display.Layout, this.Display.Name);
            } else if (keyword == "font") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    TextSettings font = menu.FindFont(keyword);
                    if (font != null) {
                        CustomGui.TextAlign horizontalAlign = this.Display.Layout.icv;
                        CustomGui.TextAlign verticalAlign = this.Display.Layout.icw;
                        // Copying the font overwrites the alignment, so both fields are saved
                        // first and put back when alignment was set explicitly.
                        this.Display.Layout.CopyFrom(font);
                        this.Display.Style = font.Font;
                        if (hasAlign) {
                            this.Display.Layout.icv = horizontalAlign;
                            this.Display.Layout.icw = verticalAlign;
                        }

                        if (this.Display.Background != null) {
                            this.Display.Background.Release();
                        }

                        // The font's renderer, if one is named, becomes the new background; the
                        // old background was released above.
                        this.Display.Background = ((font.RendererName.Length > 0) ? Drawable.dif(font.RendererName, true, false) : null);
                        keyword = Helpers.ReadToken(script, ref pos, true, false);
                        if (keyword.Length > 0) {
                            if (keyword.Equals("NoChange", StringComparison.OrdinalIgnoreCase)) {
                                this.Display.Flags |= MenuEntry.DisplayFlags.NoChange;
                            } else if (keyword.Equals("NoSizeChange", StringComparison.OrdinalIgnoreCase)) {
                                this.Display.Flags |= MenuEntry.DisplayFlags.NoSizeChange;
                            } else if (keyword.Equals("OnlyBgChange", StringComparison.OrdinalIgnoreCase)) {
                                this.Display.Flags |= MenuEntry.DisplayFlags.OnlyBgChange;
                            } else {
                                Debug.LogWarningFormat("Warning: unknown command '{0}' specified after 'font' {1}\n", new object[] {
                                     keyword,
                                     MenuItem.DescribeCurrentItem() });
                            }
                        }
                    } else {
                        Debug.LogWarningFormat("Warning: unknown font '{0}' specified {1}\n", new object[] {
                             keyword,
                             MenuItem.DescribeCurrentItem() });
                    }
                } else {
                    Debug.LogWarningFormat("Warning: no name specified after 'Font' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }

                // Set even when the font was not found.
                hasAlign = true;
            } else if (keyword == "fontselected") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    TextSettings font = menu.FindFont(keyword);
                    if (font != null) {
                        if (this.Display.ParentHost != null && this.Display.ParentHost.Renderer != null) {
                            this.Display.ParentHost.Renderer.Release();
                        }

                        // A copy of the font becomes the selected style, after the renderer of an
                        // earlier copy is released.
                        this.Display.ParentHost = new TextSettings(font);
                    } else {
                        Debug.LogWarningFormat("Warning: unknown font '{0}' specified {1}\n", new object[] {
                             keyword,
                             MenuItem.DescribeCurrentItem() });
                    }
                } else {
                    Debug.LogWarningFormat("Warning: no name specified after 'FontSelected' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "color") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                TextStyle style = this.Display.Layout;
                // "#Selected" retargets the colors to the style from FontSelected. Without
                // FontSelected it warns and the base layout is changed instead.
                if (keyword.Equals("#selected", StringComparison.OrdinalIgnoreCase)) {
                    if (this.Display.ParentHost != null) {
                        style = this.Display.ParentHost;
                    } else {
                        Debug.LogWarningFormat("Warning: 'Color #Selected' must be specified after 'FontSelected'{0}\n", new object[] {
                             MenuItem.DescribeCurrentItem() });
                    }

                    keyword = Helpers.ReadToken(script, ref pos, true, false);
                }

                // Up to three colors follow: text, shadow and outline, where "." keeps the current
                // value. Without an outline token the outline takes the text color, so "Color c1
                // c2" sets the outline to c1.
                if (keyword.Length > 0) {
                    bool outlineSet = false;
                    if (keyword != ".") {
                        style.TextColor = Menu.ParseColorNumber(keyword);
                    }

                    keyword = Helpers.ReadToken(script, ref pos, true, false);
                    if (keyword.Length > 0) {
                        if (keyword != ".") {
                            style.ShadowColor = Menu.ParseColorNumber(keyword);
                        }

                        keyword = Helpers.ReadToken(script, ref pos, true, false);
                        if (keyword.Length > 0) {
                            if (keyword != ".") {
                                style.OutlineColor = Menu.ParseColorNumber(keyword);
                            }

                            outlineSet = true;
                        }
                    }

                    if (!outlineSet) {
                        style.OutlineColor = style.TextColor;
                    }
                } else {
                    Debug.LogWarningFormat("Warning: no color specified after 'Color'{0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "shadertime") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    // The ShaderTime value is stored in Display.Spacing.
                    this.Display.Spacing = menu.EvalFloat(keyword);
                } else {
                    Debug.LogWarningFormat("Warning: no Time specified after 'ShaderTime' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "rotate") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    this.Display.Rotation = menu.EvalFloat(keyword);
                } else {
                    Debug.LogWarningFormat("Warning: no angle specified after 'Rotate' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "selected") {
                // Marks this item as the initial selection; FirstItemIndex takes the menu's
                // current ItemTotal.
                menu.ActiveItems[0] = this;
                menu.FirstItemIndex = menu.ItemTotal;
            } else if (keyword == "selectedonenter") {
                // Stored as menu.ReturnItem.
                menu.ReturnItem = this;
            } else if (keyword == "image") {
                pos = this.ParseImage(script, pos, hasAlign, menu, false);
            } else if (keyword == "imagelang") {
                pos = this.ParseImage(script, pos, hasAlign, menu, true);
            } else if (keyword == "object3d") {
                pos = this.ParseObject3d(script, pos, hasAlign, menu);
            } else if (keyword == "timealpha") {
                this.Display.Flags |= MenuEntry.DisplayFlags.TimeAlpha;
                // TimeAlpha reads two values into a fresh chain kept in Display.Timer.
                this.Display.Timer = MenuItem.CreateActionChain(0);
                pos = this.Display.Timer.ParseInto(script, pos, this, menu, -2, false);
                pos = this.Display.Timer.ParseInto(script, pos, this, menu, -2, false);
            } else if (keyword == "defaultback") {
                // Claims menu.ActiveItems[3] and reads the menu's OverrideWidth from the next
                // token.
                menu.ActiveItems[3] = this;
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                menu.OverrideWidth = menu.EvalFloat(keyword);
            } else if (keyword == "nodefaultback") {
                // Frees the slot only when this item holds it.
                if (menu.ActiveItems[3] == this) {
                    menu.ActiveItems[3] = null;
                }
            } else if (keyword == "checkbutton") {
                if (this.Kind != MenuItem.ItemKind.None) {
                    Debug.LogWarningFormat("Warning: type defined more than once {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }

                this.Kind = MenuItem.ItemKind.CheckButton;
                // Type keywords make the first action the default copy target.
                copyActionIndex = 0;
                pos = this.ParseCheckButton(script, pos, "On", "Off", menu, true);
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0 && keyword[0] != '!') {
                    // "#ActionN" picks action N, counted from the oldest and starting at 0, so
                    // "#Action1" is the second action; warnings print it one higher. Any other
                    // word names an ini section followed by an entry name. The item's value is
                    // then bound straight to that entry, created with 0 when missing, and no
                    // action is copied.
                    if (Helpers.StartsWithIgnoreCase(keyword, "#Action")) {
                        copyActionIndex = int.Parse(keyword.Substring(7));
                    } else {
                        copyActionIndex = -1;
                        string sectionName = MenuSystem.Identity(keyword);
                        keyword = Helpers.ReadToken(script, ref pos, true, false);
                        if (keyword.Length == 0) {
                            Debug.LogWarningFormat("Warning: no Name specified for section '{0}' after 'CheckButton' {1}\n", new object[] {
                                 sectionName,
                                 MenuItem.DescribeCurrentItem() });
                        } else {
                            this.ActionChain.Current = CGameSys.GetOrCreateIniEntry(sectionName, MenuSystem.Identity(keyword), 0.0);
                        }
                    }

                    keyword = Helpers.ReadToken(script, ref pos, true, false);
                }

                if (keyword.Length > 0 && keyword[0] == '!' && keyword.Equals("!NoFontCopy", StringComparison.OrdinalIgnoreCase)) {
                    this.Flags |= MenuItem.ItemFlags.NoFontCopy;
                }
            } else if (keyword == "slidebutton" || keyword == "cyclebutton" || keyword == "pressbutton") {
                if (this.Kind != MenuItem.ItemKind.None) {
                    Debug.LogWarningFormat("Warning: type defined more than once {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }

                if (keyword == "cyclebutton") {
                    this.Flags |= MenuItem.ItemFlags.Cycle;
                }

                // CycleButton is a SlideButton with the Cycle flag.
                this.Kind = ((keyword == "pressbutton") ? MenuItem.ItemKind.PressButton : MenuItem.ItemKind.SlideButton);
                copyActionIndex = 0;
                int typePos = pos;
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    // When the token is not a value type, parsing restarts at that same token as
                    // bar and knob graphics.
                    if (!MenuSystem.Instance.ParseItemType(ref this.SlideType, keyword)) {
                        pos = this.ParseCheckButton(script, typePos, "SlideBar", "SlideButton", menu, false);
                    }

                    // ImageGi items lend their style to the drawn target, except when the type is
                    // "#ImageGiSize".
                    if (this.SlideType == MenuItem.SlideKind.ImageGi && !keyword.Equals("#ImageGiSize", StringComparison.OrdinalIgnoreCase)) {
                        this.Display.Flags |= MenuEntry.DisplayFlags.CopyStyle;
                    }

                    // Table reads one expression for the lookup table and Text reads its argument
                    // list, each only when no values were set yet.
                    if (this.SlideType == MenuItem.SlideKind.Table && this.Display.Values == null) {
                        keyword = Helpers.ReadToken(script, ref pos, true, false);
                        this.Display.Values = ExprNode.Create(null);
                        this.Display.Values.Evaluate(keyword, this, menu);
                    } else if (this.SlideType == MenuItem.SlideKind.Text && this.Display.Values == null) {
                        pos = this.ParseText(script, pos, menu, MenuItem.TextKind.Arguments);
                    }

                    // Remaining tokens: "#ActionN" sets the copy target, "!AbsoluteValue" sets its
                    // flag, and anything else is skipped silently.
                    while (true) {
                        keyword = Helpers.ReadToken(script, ref pos, true, false);
                        if (keyword.Length == 0) {
                            break;
                        }

                        if (Helpers.StartsWithIgnoreCase(keyword, "#Action")) {
                            copyActionIndex = int.Parse(keyword.Substring(7));
                        } else if (Helpers.StartsWithIgnoreCase(keyword, "!AbsoluteValue")) {
                            this.Flags |= MenuItem.ItemFlags.AbsoluteValue;
                        }
                    }
                }
            } else if (keyword == "vertical") {
                this.Display.Flags |= MenuEntry.DisplayFlags.Vertical;
            } else if (keyword == "arrow") {
                this.Display.Flags |= (MenuEntry.DisplayFlags.NoSymbol | MenuEntry.DisplayFlags.ArrowLeft | MenuEntry.DisplayFlags.ArrowRight);
            } else if (keyword == "arrowleft" || keyword == "arrowup") {
                this.Display.Flags |= (MenuEntry.DisplayFlags.NoSymbol | MenuEntry.DisplayFlags.ArrowLeft);
            } else if (keyword == "arrowright" || keyword == "arrowdown") {
                this.Display.Flags |= (MenuEntry.DisplayFlags.NoSymbol | MenuEntry.DisplayFlags.ArrowRight);
            } else if (keyword == "invisible") {
                this.Flags |= MenuItem.ItemFlags.Invisible;
            } else if (keyword.Equals("submenuif", StringComparison.OrdinalIgnoreCase)) {
                // The condition is parsed before the submenu, so it lands at chain index 1 while
                // the submenu data stays at index 0.
                pos = this.ParseShowIf(script, pos, keyword, menu, false);
                pos = this.ParseSubMenu(script, pos, keyword, menu);
            } else if (keyword == "submenu") {
                pos = this.ParseSubMenu(script, pos, keyword, menu);
            } else if (keyword == "showif" || keyword == "showifnot") {
                visibilityDefined = true;
                pos = this.ParseShowIf(script, pos, keyword, menu, keyword == "showifnot");
            } else if (keyword == "selectableif" || keyword == "selectableifnot") {
                visibilityDefined = true;
                pos = this.ParseSelectableIf(script, pos, keyword, menu, keyword == "selectableifnot");
                this.Display.Flags |= MenuEntry.DisplayFlags.SelectableIf;
            } else if (keyword == "help") {
                this.Flags |= MenuItem.ItemFlags.Help;
            } else if (keyword == "maxtextpixelperline") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                // Width limit times an optional factor: "MaxTextPixelPerLine 200 2" gives 400.
                // Horizontal padding is subtracted after the block.
                this.Display.MaxWidth = menu.EvalFloat(keyword);
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    this.Display.MaxWidth *= menu.EvalFloat(keyword);
                }
            } else if (keyword == "shrinktomaxpixel") {
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                // Same form as the line width; it also turns shrinking off.
                this.Display.ContentWidth = menu.EvalFloat(keyword);
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Length > 0) {
                    this.Display.ContentWidth *= menu.EvalFloat(keyword);
                }

                noShrink = true;
            } else if (keyword == "noshrink") {
                noShrink = true;
            } else if (keyword == "noimageselected") {
                this.Display.Flags |= MenuEntry.DisplayFlags.NoImageSelected;
            } else if (keyword == "nosymbolselected") {
                this.Display.Flags |= MenuEntry.DisplayFlags.NoSymbol;
            } else if (keyword == "symbolselected") {
                this.Display.Flags &= ~MenuEntry.DisplayFlags.NoSymbol;
                // Besides restoring the symbol, the shadow is turned off.
                this.Display.Layout.Shadowed = false;
            } else if (keyword == "unselectable") {
                this.Flags |= MenuItem.ItemFlags.Unselectable;
            } else if (keyword == "life") {
                this.Flags |= MenuItem.ItemFlags.Life;
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                // Seconds become whole milliseconds: 1.5 gives 1500.
                this.LifeMilliseconds = Mathf.FloorToInt(menu.EvalFloat(keyword) * 1000f);
                if (string.IsNullOrEmpty(keyword)) {
                    Debug.LogWarningFormat("Warning: missing time after 'life' {0}\n", new object[] {
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "onenter") {
                onEnter = true;
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                // "!Real" and "!Always" refine OnEnter; "!Always" also flags the whole menu.
                if (keyword.Equals("!Real", StringComparison.OrdinalIgnoreCase)) {
                    this.Flags |= MenuItem.ItemFlags.RealEnter;
                } else if (keyword.Equals("!Always", StringComparison.OrdinalIgnoreCase)) {
                    this.Flags |= MenuItem.ItemFlags.AlwaysEnter;
                    menu.Flags |= Menu.MenuFlags.AlwaysEnter;
                } else if (keyword.Length > 0) {
                    Debug.LogWarningFormat("Warning: unknown param '{0}' specified after 'OnEnter' {1}\n", new object[] {
                         keyword,
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "onexit") {
                onExit = 1;
                keyword = Helpers.ReadToken(script, ref pos, true, false);
                if (keyword.Equals("!Real", StringComparison.OrdinalIgnoreCase)) {
                    onExit = -1;
                } else if (keyword.Length > 0) {
                    Debug.LogWarningFormat("Warning: unknown param '{0}' specified after 'OnExit' {1}\n", new object[] {
                         keyword,
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "nosubmenureset") {
                this.Flags |= MenuItem.ItemFlags.NoSubMenuReset;
            } else if (keyword == "scrolldown") {
                this.Flags |= MenuItem.ItemFlags.ScrollDown;
            } else if (keyword == "scrollup") {
                this.Flags |= MenuItem.ItemFlags.ScrollUp;
            } else if (keyword == "break") {
                Debug.LogWarningFormat("Break from '{0}' {1} [For Debugging]\n", new object[] {
                     keyword,
                     MenuItem.DescribeCurrentItem() });
            } else if (keyword == "bg") {
                this.Display.PrimaryFrame = this.ParseBackground(script, ref pos, menu);
            } else if (keyword == "bgs") {
                this.Display.SecondaryFrame = this.ParseBackground(script, ref pos, menu);
                this.Display.Flags |= MenuEntry.DisplayFlags.NoSymbol;
            } else if (keyword == "norenderposupdate") {
                this.Display.Flags |= MenuEntry.DisplayFlags.NoRenderPosUpdate;
            } else if (keyword == "activatedbypreviousitem") {
                // Allowed only when earlier items exist and this item has no actions yet. The
                // target must have no actions either. It then receives one ItemReferenceData
                // action whose node 0 points back at this item, plus the ActivatedByItem flag that
                // Draw checks.
                if (menu.ItemTotal > 0) {
                    if (this.ActionCount == 0) {
                        string itemName = Helpers.ReadToken(script, ref pos, true, false);
                        MenuItem target;
                        if (itemName.Length == 0) {
                            target = this.PreviousItem;
                        } else {
                            target = menu.FindItem(itemName, false, false);
                        }

                        if (target == null) {
                            Debug.LogWarningFormat("Warning: couldn't find item '{0}' specified after '{1}' in item without any action {2}\n", new object[] {
                                 itemName,
                                 keyword,
                                 MenuItem.DescribeCurrentItem() });
                        } else if (target.ActionCount == 0) {
                            MenuItem.ActionEntry reference = target.AddAction();
                            reference.Kind = MenuItem.ActionKind.ItemReferenceData;
                            reference.Flags = 0;
                            reference.Parameters = MenuItem.CreateActionChain(1);
                            ExprNode node = reference.Parameters.GetNode(0);
                            node.Data = new ExpressionEvaluator.ObjectNode(this);
                            target.Flags |= MenuItem.ItemFlags.ActivatedByItem;
                        } else if (target.ActionCount == 1 && target.LastAction.Kind == MenuItem.ActionKind.ItemReferenceData) {
                            Debug.LogWarningFormat("Warning: the previous item has already been referenced by a '{0}' from another item{1}\n", new object[] {
                                 keyword,
                                 MenuItem.DescribeCurrentItem() });
                        } else {
                            Debug.LogWarningFormat("Warning: '{0}' should be specified for a previous item without any action{1}\n", new object[] {
                                 keyword,
                                 MenuItem.DescribeCurrentItem() });
                        }
                    } else {
                        Debug.LogWarningFormat("Warning: '{0}' should be specified before any OnAction {1} already has some Actions\n", new object[] {
                             keyword,
                             MenuItem.DescribeCurrentItem() });
                    }
                } else {
                    Debug.LogWarningFormat("Warning: '{0}' specified but there's no previous item {1}\n", new object[] {
                         keyword,
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "selectedfrompreviousitem") {
                if (menu.ItemTotal > 0) {
                    // Gives this item a ReselectToCenter action that points at the source and
                    // makes the item unselectable. Draw then shows it selected while the source is
                    // the current item.
                    if (this.ActionCount == 0) {
                        string itemName = Helpers.ReadToken(script, ref pos, true, false);
                        MenuItem source;
                        if (itemName.Length == 0) {
                            source = this.PreviousItem;
                        } else {
                            source = menu.FindItem(itemName, false, false);
                        }

                        if (source == null) {
                            Debug.LogWarningFormat("Warning: couldn't find item '{0}' specified after '{1}' in item without any action {2}\n", new object[] {
                                 itemName,
                                 keyword,
                                 MenuItem.DescribeCurrentItem() });
                        } else {
                            MenuItem.ActionEntry reselect = this.AddAction();
                            reselect.Kind = MenuItem.ActionKind.ReselectToCenter;
                            reselect.Flags = 0;
                            reselect.Parameters = MenuItem.CreateActionChain(1);
                            ExprNode node = reselect.Parameters.GetNode(0);
                            node.Data = new ExpressionEvaluator.ObjectNode(source);
                            this.Flags |= (MenuItem.ItemFlags.Unselectable | MenuItem.ItemFlags.SelectedFromPrevious);
                            this.Display.Flags |= MenuEntry.DisplayFlags.NoSymbol;
                        }
                    } else {
                        Debug.LogWarningFormat("Warning: '{0}' should be specified before any OnAction {1} already has some Actions\n", new object[] {
                             keyword,
                             MenuItem.DescribeCurrentItem() });
                    }
                } else {
                    Debug.LogWarningFormat("Warning: '{0}' specified but there's no previous item {1}\n", new object[] {
                         keyword,
                         MenuItem.DescribeCurrentItem() });
                }
            } else if (keyword == "connectto3dobject") {
                // The rest of the line becomes the name expression for the scene object.
                this.ConnectedObject = ExpressionEvaluator.CompileExpression(Helpers.ReadUntil(script, ref pos, true, char.MaxValue), null);
            } else {
                Debug.LogWarningFormat("Warning: '{0}' is not a recognized keyword {1}\n", new object[] {
                     keyword,
                     MenuItem.DescribeCurrentItem() });
            }
        }

        // Reset here so that a failed copy below leaves no index behind.
        this.CopiedActionIndex = -1;
        if (onEnter) {
            this.Flags |= MenuItem.ItemFlags.OnEnter;
            // OnEnter applies to every action of the item, including those parsed before the
            // keyword.
            for (MenuItem.ActionEntry action = this.LastAction; action != null; action = action.Next) {
                action.Flags |= MenuItem.ItemFlags.OnEnter;
            }

            if (this.Display.Name.Length == 0) {
                this.Display.Name = "OnEnter";
            }
        }

        if (onExit != 0) {
            this.Flags |= MenuItem.ItemFlags.OnExit;
            if (onExit == -1) {
                this.Flags |= MenuItem.ItemFlags.RealExit;
            }

            for (MenuItem.ActionEntry action = this.LastAction; action != null; action = action.Next) {
                action.Flags |= MenuItem.ItemFlags.OnExit;
            }

            if (this.Display.Name.Length == 0) {
                this.Display.Name = "OnExit";
            }
        }

        if (this.Kind == MenuItem.ItemKind.SlideButton) {
            // A slide button slides unless a Negative or Positive action is copied below.
            this.Flags |= MenuItem.ItemFlags.Slide;
        }

        // From the requested action, the search moves to newer ones until one has HasCfg. If none
        // has, it goes back to the requested one, which then fails the check and warns. With
        // actions Apply and SlideCfg and copy target 0, the search settles on 1.
        if (copyActionIndex != -1) {
            if (copyActionIndex < this.ActionCount) {
                int requestedIndex = copyActionIndex;
                MenuItem.ActionEntry source = this.GetActionFromEnd(copyActionIndex);
                while ((source.Flags & MenuItem.ItemFlags.HasCfg) == 0 && copyActionIndex < this.ActionCount) {
                    copyActionIndex++;
                    source = this.GetActionFromEnd(copyActionIndex);
                }

                if (copyActionIndex == this.ActionCount) {
                    copyActionIndex = requestedIndex;
                    source = this.GetActionFromEnd(copyActionIndex);
                }

                if ((source.Flags & MenuItem.ItemFlags.HasCfg) != 0) {
                    EvalContext sourceParams = source.Parameters;
                    if ((source.Flags & (MenuItem.ItemFlags.Negative | MenuItem.ItemFlags.Positive)) != 0) {
                        this.Flags &= ~MenuItem.ItemFlags.Slide;
                    }

                    // Copying the cfg reference makes the item read and write the same setting as
                    // the action.
                    this.ActionChain.Kind = sourceParams.Kind;
                    this.ActionChain.Flags = sourceParams.Flags;
                    this.ActionChain.Current = sourceParams.Current;
                    this.ActionChain.LeftVar = sourceParams.LeftVar;
                    this.ActionChain.RightVar = sourceParams.RightVar;
                    // For NumberCfg the range becomes the smallest and largest listed value: 3, 1,
                    // 5 gives node 0 = 1 and node 1 = 5.
                    if (source.Kind == MenuItem.ActionKind.NumberCfg) {
                        int valueCount = source.Parameters.NodeCount;
                        float value = source.Parameters.GetFloat(0);
                        this.ActionChain.SetDouble(value, 0);
                        this.ActionChain.SetDouble(value, 1);
                        for (int i = 1; i < valueCount; ++i) {
                            value = (float)source.Parameters.GetDouble(i);
                            if (value < this.ActionChain.GetDouble(0)) {
                                this.ActionChain.SetDouble(value, 0);
                            } else if (value > this.ActionChain.GetDouble(1)) {
                                this.ActionChain.SetDouble(value, 1);
                            }
                        }
                    } else {
                        // Other kinds pass up to three nodes, the minimum, maximum and step that
                        // Draw reads.
                        for (int j = 0; j < Mathf.Min(3, sourceParams.NodeCount); ++j) {
                            ExprNode sourceNode = sourceParams.GetNode(j);
                            ExprNode targetNode = this.ActionChain.GetNode(j);
                            targetNode.Data = sourceNode.Data;
                        }
                    }

                    this.CopiedActionIndex = copyActionIndex;
                } else {
                    Debug.LogWarningFormat("Warning: can't copy Action {0:D} coz it doesn't reference a [Section/Name]; {1}\n", new object[] {
                         copyActionIndex + 1,
                         MenuItem.DescribeCurrentItem() });
                }
            } else {
                Debug.LogWarningFormat("Warning: can't copy Action {0:D}; only {1:D} Action(s) {2}\n", new object[] {
                     copyActionIndex + 1,
                     this.ActionCount,
                     MenuItem.DescribeCurrentItem() });
            }
        }

        // LineHeight is multiplied by the layout's BaseSize once, at the end of parsing.
        this.Display.Layout.LineHeight *= this.Display.Layout.BaseSize;
        // An item whose actions all come from OnRender blocks becomes unselectable.
        if (renderActionCount != 0 && renderActionCount == this.ActionCount) {
            this.Flags |= MenuItem.ItemFlags.Unselectable;
        }

        if (this.Display.Layout.Shadowed) {
            this.Display.Flags |= MenuEntry.DisplayFlags.NoSymbol;
        }

        // An item with no type and none of Pos, ShowIf, SelectableIf, OnRender or HelpBox is
        // hidden when it has no actions, or has neither a text source nor an image. An item
        // holding only OnEnter actions and no Text is one example.
        if (!visibilityDefined && this.Kind == MenuItem.ItemKind.None && (this.ActionCount == 0 || (this.Display.TextSource == null && this.Display.Image == null))) {
            this.Flags |= MenuItem.ItemFlags.Invisible;
        }

        // NoShrink turns the layout off and removes horizontal padding from ContentWidth, clamped
        // at 0: 300 with 10 on each side gives 280.
        if (noShrink) {
            this.Display.Layout.Enabled = false;
            if (this.Display.ContentWidth != 0f) {
                this.Display.ContentWidth = Mathf.Max(0f, this.Display.ContentWidth - (this.Display.Layout.Extra.Left + this.Display.Layout.Extra.Right));
            }
        } else if (this.Display.Image != null && this.Display.Layout.Enabled) {
            this.Display.ContentWidth = this.Display.Bounds.xMax - (this.Display.Layout.Extra.Left + this.Display.Layout.Extra.Right);
        }

        if (!hasAlign && MenuSystem.FlagUnused) {
            TextSettings defaultFont = menu.FindFont("Default");
            if (defaultFont != null) {
                this.Display.Layout.icv = defaultFont.icv;
                this.Display.Layout.icw = defaultFont.icw;
            }
        }

        // Items with alt text show it even when unselectable, unless SelectableIf controls that.
        if (this.Display.HasAltText() && (this.Display.Flags & MenuEntry.DisplayFlags.SelectableIf) == 0) {
            this.Display.Flags |= MenuEntry.DisplayFlags.ShowIfUnselectable;
        }

        if (this.Display.MaxWidth != 0f) {
            this.Display.MaxWidth = Mathf.Max(0f, this.Display.MaxWidth - (this.Display.Layout.Extra.Left + this.Display.Layout.Extra.Right));
        }

        this.FinishLayout(applyLayout);
        return pos;
    }

    /// <summary>
    /// Releases the item's drawables, including images owned by SetImage actions, and drops the
    /// frames and the 3D link. The action loop runs before ActionCount is set to 0 because it uses
    /// the count as its bound.
    /// </summary>
    public void ClearContent() {
        if (this.Display.Image != null) {
            this.Display.Image.Release();
            this.Display.Image = null;
        }

        if (this.Display.HoverImage != null) {
            this.Display.HoverImage.Release();
            this.Display.HoverImage = null;
        }

        if (this.Display.Background != null) {
            this.Display.Background.Release();
            this.Display.Background = null;
        }

        for (int i = 0; i < this.ActionCount; ++i) {
            MenuItem.ActionEntry action = this.Actions[i];
            if (action.Kind == MenuItem.ActionKind.SetImage) {
                ExprNode node = action.Parameters.GetNode(0);
                ExpressionEvaluator.ObjectNode objectNode = node.Data as ExpressionEvaluator.ObjectNode;
                if (objectNode != null) {
                    Drawable image = objectNode.Payload as Drawable;
                    image.Release();
                }
            }
        }

        this.Display.PrimaryFrame = null;
        this.Display.SecondaryFrame = null;
        this.ConnectedObject = null;
        this.ActionCount = 0;
    }

    /// <summary>
    /// Returns the item to its parse-ready state and builds a new ActionChain whose index 0 has
    /// three nodes. ChainLength is zeroed first, so AddActionChain creates the head.
    /// </summary>
    public void Reset() {
        this.Kind = MenuItem.ItemKind.None;
        this.BaseKind = MenuItem.ItemKind.None;
        this.Display.TextSource = null;
        this.Display.AltTextSource = null;
        this.Display.Offset.x = (this.Display.Offset.y = 0f);
        this.Display.Bounds.width = (this.Display.Bounds.height = 0f);
        this.Display.Values = (this.Display.Value = null);
        this.Display.Text = (this.Display.AltText = null);
        this.Display.Spacing = 0f;
        this.Display.Rotation = 0f;
        this.Display.ContentWidth = 0f;
        this.Display.MaxWidth = 0f;
        this.Display.Bounds.position = (this.Display.Size = Vector2.zero);
        this.SubMenu = null;
        this.Actions = null;
        this.ActionCount = 0;
        this.Flags = 0;
        this.LifeMilliseconds = 0;
        this.SlideType = MenuItem.SlideKind.None;
        this.Display.PrimaryFrame = null;
        this.Display.SecondaryFrame = null;
        this.ChainLength = 0;
        this.ActionChain = null;
        this.AddActionChain(3);
    }

    /// <summary>
    /// Completes the item after parsing. It settles the slide kind, measures the entry with its own
    /// font, gives bare values a "{0}" text, and derives Selectable, Unselectable and
    /// HasButtonArea.
    /// </summary>
    public void FinishLayout(bool applyLayout) {
        if (this.Kind == MenuItem.ItemKind.SlideButton) {
            if (this.SlideType == MenuItem.SlideKind.Text && this.Display.TextSource != null && this.Display.TextSource.Texts[0].IndexOf("{0}") != -1) {
                this.SlideType = MenuItem.SlideKind.FormattedText;
            }
        }

        this.Display.Layout.gkt = TextStyle.TextAlignment.icd;
        // The global font is switched to the item's style for measuring and restored afterwards.
        BigText previousFont = CustomGui.m_Font;
        this.Display.Style.CopyFrom(this.Display.Layout);
        CustomGui.SetFont(this.Display.Style);
        // A value list with no text gets "{0}" and AutoFormat, so Draw prints the first value each
        // frame. Tables and text slide buttons build their text in Draw instead.
        if (this.Display.Values != null && this.Display.TextSource == null && this.Display.Text == null && this.SlideType != MenuItem.SlideKind.Table && (this.Kind != MenuItem.ItemKind.SlideButton || this.SlideType != MenuItem.SlideKind.Text)) {
            this.Display.Text = "{0}";
            this.Display.Flags |= MenuEntry.DisplayFlags.AutoFormat;
        }

        if (applyLayout) {
            this.Display.ApplyLayout(null, true);
        }

        CustomGui.SetFont(previousFont);
        // After this step, any item that is not selectable carries Unselectable, such as an item
        // without actions.
        if ((this.Flags & (MenuItem.ItemFlags.Invisible | MenuItem.ItemFlags.Unselectable)) != 0) {
            this.Flags &= ~MenuItem.ItemFlags.Selectable;
        } else if (this.ActionCount != 0 && (this.Flags & MenuItem.ItemFlags.Unselectable) == 0) {
            this.Flags |= MenuItem.ItemFlags.Selectable;
        }

        if ((this.Flags & MenuItem.ItemFlags.Selectable) == 0) {
            this.Flags |= MenuItem.ItemFlags.Unselectable;
        }

        // HasButtonArea marks items with button graphics or a percent-sized image.
        if (this.ButtonStates[0] != null || (this.Display.Image != null && (this.Display.Flags & (MenuEntry.DisplayFlags.PercentWidth | MenuEntry.DisplayFlags.PercentHeight)) != 0)) {
            this.Flags |= MenuItem.ItemFlags.HasButtonArea;
        }
    }

    /// <summary>
    /// Passes the entry to Display.Refresh and returns its result.
    /// </summary>
    public string ResolveDisplay(MenuEntry entry, MenuItem item = null) {
        return this.Display.Refresh(entry, item);
    }

    /// <summary>
    /// Finds the scene object named by ConnectedObject and makes sure it has a C3dMenuObject
    /// component. Found objects are cached by name in CGameSys.m_StringToSceneGameObject. A name
    /// that is not found is searched again on each call and yields null, with a warning unless
    /// menus are switching. A slot other than None first calls MenuSystem.GetChildItem.
    /// </summary>
    public C3dMenuObject GetConnectedObject(ActivationSlot slot = ActivationSlot.None, bool create = true) {
        if (this.ConnectedObject == null) {
            return null;
        }

        if (slot != ActivationSlot.None) {
            MenuSystem.GetChildItem(slot, true);
        }

        string objectName = this.ConnectedObject.GetText();
        C3dMenuObject menuObject;
        if (!CGameSys.m_StringToSceneGameObject.TryGetValue(objectName, out menuObject)) {
            GameObject gameObject = GameObject.Find(objectName);
            if (gameObject != null) {
                menuObject = gameObject.GetComponent<C3dMenuObject>();
                if (menuObject == null) {
                    menuObject = gameObject.AddComponent<C3dMenuObject>();
                }

                CGameSys.m_StringToSceneGameObject.Add(objectName, menuObject);
            } else if (!MenuSystem.IsSwitching) {
                Debug.LogWarningFormat("Can't find ConnectTo3dObject '{0}'{1}", new object[] {
                     objectName,
                     this.DescribeItem() });
            }
        }

        return menuObject;
    }

    /// <summary>
    /// Draws the item at position and handles its pointer response. It returns false only when
    /// drawing must stop this frame: a submenu changed the current menu, or an OnRender action
    /// reported false. Per-frame value text is written into the drawn entry, and Display's text is
    /// restored at the end.
    /// </summary>
    public bool Draw(Menu menu, Vector2 position, bool selected = false, bool visible = true) {
        MenuItem.CurrentItem = this;
        // Help items are skipped while the help setting is 0.
        if ((this.Flags & MenuItem.ItemFlags.Help) != 0 && MenuSystem.HelpSetting.GetValue() == 0.0) {
            return true;
        }

        MenuEntry entry;
        MenuEntry.DisplayFlags displayFlags = 0;
        float sliderValue;
        LanguageEntry savedSource = this.Display.TextSource;
        string savedText = this.Display.Text;
        bool restoreStyle = false;
        string valueText = null;
        if ((this.Flags & MenuItem.ItemFlags.HelpBox) != 0) {
            MenuSystem.ActiveEditor = this;
            // A help box with no text of its own draws through the menu's default help item. That
            // entry is saved, overwritten with this display, drawn framed, then restored.
            if (this.Display.TextSource == null && menu.DefaultItem != null && visible) {
                entry = menu.DefaultItem.Display;
                MenuItem.SavedEntry.CopyFrom(entry);
                entry.CopyFrom(this.Display);
                entry.DrawItem(menu, position, MenuEntry.DisplayFlags.DrawFrame);
                entry.CopyFrom(MenuItem.SavedEntry);
                return true;
            }
        }

        // Variables are refreshed before visibility, so the tests see current values.
        this.ActionChain.ResolveVariables();
        this.UpdateVisibility();
        if (this.Kind == MenuItem.ItemKind.SubMenu) {
            if ((this.Flags & MenuItem.ItemFlags.Invisible) == 0) {
                bool justFound = false;
                // The submenu is looked up by name the first time it is drawn, and finding it
                // counts as a change for UpdateSubMenu.
                if (this.SubMenu == null) {
                    this.SubMenu = MenuSystem.FindMenu(this.ActionChain.GetString(0));
                    justFound = true;
                }

                if (this.SubMenu != null) {
                    Menu focusedMenu = MenuSystem.FocusedMenu;
                    Menu currentMenu = MenuSystem.CurrentMenu;
                    this.UpdateSubMenu(justFound, menu);
                    // When drawn hidden while being the menu's selected item, the submenu records
                    // this menu in its SubMenus[0].
                    if (!visible && this == menu.ActiveItems[0]) {
                        this.SubMenu.SubMenus[0] = menu;
                    }

                    // Entering may switch menus; drawing then stops for this frame.
                    if (MenuSystem.CurrentMenu != currentMenu) {
                        return false;
                    }

                    this.SubMenu.DefaultItem = menu.DefaultItem;
                    this.Display.UpdateSize();
                    // A submenu whose screen mode differs from MenuSystem.hie is drawn with its
                    // own layout, and the parent's layout is restored afterwards.
                    bool switchLayout = visible && !(MenuSystem.hie == this.SubMenu.GetScreenMode());
                    if (switchLayout) {
                        MenuSystem.UpdateMenuLayout(this.SubMenu, false);
                    }

                    this.SubMenu.Draw(this.Display.Offset + position, selected, visible, true);
                    if (switchLayout) {
                        MenuSystem.UpdateMenuLayout(menu, false);
                    }

                    // Drawing the submenu moves focus, so the focus and shrink margins go back to
                    // the parent.
                    MenuSystem.SetFocusedMenu(focusedMenu);
                    CustomGui.m_ShrinkLx = focusedMenu.ShrinkLeft;
                    CustomGui.m_ShrinkRx = focusedMenu.ShrinkRight;
                    // The container puts itself in the parent's ActiveItems[3] and flags
                    // SubMenuBack when the parent has no item there and the submenu has a visible
                    // one.
                    if (menu.ActiveItems[3] == null && this.SubMenu.ActiveItems[3] != null && (this.SubMenu.ActiveItems[3].Flags & MenuItem.ItemFlags.Invisible) == 0) {
                        menu.ActiveItems[3] = this;
                        menu.Flags |= Menu.MenuFlags.SubMenuBack;
                    }
                } else if (this.ActionChain.GetDouble(3) == 0.0) {
                    Debug.LogWarningFormat("Warning: can't find SubMenu '{0}'{1}\n", new object[] {
                         this.ActionChain.GetString(0),
                         MenuItem.DescribeCurrentState() });
                }

                // A visible pass sets the entered marker and a hidden one clears it, so a submenu
                // that reappears is entered again.
                this.ActionChain.SetDouble(1.0, 3);
            } else {
                this.ActionChain.SetDouble(0.0, 3);
                // A hidden submenu that holds the selection passes it on through StepCursor(0).
                if (this == menu.ActiveItems[0] && selected) {
                    MenuSystem.CurrentItem = this;
                    MenuSystem.TraversalMenu = menu;
                    MenuSystem.StepCursor(0);
                }
            }

            return true;
        }

        if ((this.Flags & MenuItem.ItemFlags.Invisible) != 0 || !visible) {
            // A hidden item that holds the selection passes it on; focus and shrink margins are
            // restored after the step.
            if (selected) {
                Menu focusedMenu = MenuSystem.FocusedMenu;
                MenuSystem.CurrentItem = this;
                MenuSystem.TraversalMenu = menu;
                MenuSystem.StepCursor(0);
                MenuSystem.SetFocusedMenu(focusedMenu);
                CustomGui.m_ShrinkLx = focusedMenu.ShrinkLeft;
                CustomGui.m_ShrinkRx = focusedMenu.ShrinkRight;
            }

            return true;
        }

        if ((this.Flags & MenuItem.ItemFlags.Life) != 0) {
            // The item expires LifeMilliseconds after MenuSystem.LastTimeTick; with 1500 it hides
            // once RealTime is 1.5 seconds past that tick. While alive it clears
            // MenuSystem.ItemHeld on each draw.
            if (Helpers.RealTime > MenuSystem.LastTimeTick + this.LifeMilliseconds * 0.001f) {
                this.Flags |= MenuItem.ItemFlags.Invisible;
                return true;
            }

            MenuSystem.ItemHeld = false;
        }

        // Runs this item's actions flagged with both Execute and OnRender; a false result stops
        // drawing.
        if ((this.Flags & MenuItem.ItemFlags.OnRender) != 0 && !MenuSystem.ExecuteItems(this, ActivationSlot.None, 0, MenuItem.ItemFlags.Execute | MenuItem.ItemFlags.OnRender, null, 0)) {
            return false;
        }

        if (MenuSystem.Instance.TryHandleDrag(this, position, ref displayFlags, selected, menu)) {
            return true;
        }

        bool followsSource = false;
        // Actions[0] is the ReselectToCenter entry, the only action such an item could get. While
        // its source is current the item is drawn selected, and followsSource keeps it from taking
        // over MenuSystem.CurrentItem.
        if ((this.Flags & MenuItem.ItemFlags.SelectedFromPrevious) != 0) {
            ExpressionEvaluator.ObjectNode sourceNode = this.Actions[0].Parameters.GetNode(0).Data as ExpressionEvaluator.ObjectNode;
            MenuItem sourceItem = sourceNode.Payload as MenuItem;
            if (sourceItem == MenuSystem.CurrentItem) {
                followsSource = !selected;
                selected = true;
            }
        }

        if (selected) {
            if (visible && !followsSource) {
                MenuSystem.CurrentItem = this;
            }

            if ((this.Flags & MenuItem.ItemFlags.Slide) != 0) {
                displayFlags |= MenuEntry.DisplayFlags.SelectedSlide;
            } else {
                displayFlags |= MenuEntry.DisplayFlags.Selected;
            }
        }

        if ((this.Flags & MenuItem.ItemFlags.Selectable) != 0) {
            displayFlags |= MenuEntry.DisplayFlags.Selectable;
        }

        int buttonResult = 0;
        int itemResult = 0;
        this.ActionChain.ResolveVariables();
        bool layoutApplied = false;
        switch (this.Kind) {
        case MenuItem.ItemKind.None:
        case MenuItem.ItemKind.Button:
        default:
            // AutoFormat prints the first value through the display text each frame and adds a
            // frame; the original text is restored at the end.
            if ((this.Display.Flags & MenuEntry.DisplayFlags.AutoFormat) != 0) {
                displayFlags |= MenuEntry.DisplayFlags.DrawFrame;
                this.Display.Text = string.Format(this.Display.GetText(), this.Display.Values.GetDouble());
                this.Display.TextSource = null;
            }

            entry = this.Display;
            break;
        case MenuItem.ItemKind.CheckButton:
            // The on state is drawn when the value equals node 1, and the off state otherwise.
            entry = (this.ActionChain.GetDouble(-1) == this.ActionChain.GetDouble(1)) ? this.ButtonStates[0] : this.ButtonStates[1];
            // When the state entry is Display itself, it is drawn as a plain item below. Otherwise
            // Display's image, if any, is drawn first, and the state graphic follows at Display's
            // offset plus its size.
            if (entry != this.Display) {
                if (this.Display.Image != null) {
                    buttonResult = this.Display.DrawItem(menu, position, displayFlags);
                } else {
                    this.Display.UpdateSize();
                }

                position += this.Display.Offset;
                position += this.Display.Size;
                // Unless NoFontCopy is set, the state graphic takes the item's style and its
                // change flags.
                if ((this.Flags & MenuItem.ItemFlags.NoFontCopy) == 0) {
                    entry.Style = this.Display.Style;
                    entry.Layout.CopyFrom(this.Display.Layout);
                    entry.Flags &= ~(MenuEntry.DisplayFlags.NoChange | MenuEntry.DisplayFlags.NoSizeChange | MenuEntry.DisplayFlags.OnlyBgChange | MenuEntry.DisplayFlags.NoSymbol);
                    entry.Flags |= (this.Display.Flags & (MenuEntry.DisplayFlags.NoChange | MenuEntry.DisplayFlags.NoSizeChange | MenuEntry.DisplayFlags.OnlyBgChange | MenuEntry.DisplayFlags.NoSymbol));
                }

                entry.Style.CopyFrom(entry.Layout);
                CustomGui.SetFont(entry.Style);
                entry.ApplyLayout(null, true);
                layoutApplied = true;
            }

            break;
        case MenuItem.ItemKind.SlideButton:
        case MenuItem.ItemKind.PressButton:
            // The text source's text becomes the start of the value string.
            if (this.Display.TextSource != null) {
                valueText = this.Display.TextSource.GetText(false);
            }

            // Graphic slider: the bar is drawn at Display's offset, then the position steps back
            // by the bar size before the knob is placed.
            if (this.ButtonStates[0] != null) {
                Assert.IsTrue(this.ButtonStates[1] != null, string.Empty);
                this.Display.UpdateSize();
                position += this.Display.Offset;
                entry = this.ButtonStates[0];
                entry.Style = this.Display.Style;
                entry.Layout.CopyFrom(this.Display.Layout);
                entry.Style.CopyFrom(entry.Layout);
                CustomGui.SetFont(entry.Style);
                entry.ApplyLayout(null, true);
                buttonResult = entry.DrawItem(menu, position, displayFlags);
                if ((entry.Flags & MenuEntry.DisplayFlags.Vertical) != 0) {
                    position.y -= entry.Size.y;
                } else {
                    position.x -= entry.Size.x;
                }

                entry = this.ButtonStates[1];
                // The knob keeps its own alignment after taking the item's layout.
                CustomGui.TextAlign horizontalAlign = entry.Layout.icv;
                CustomGui.TextAlign verticalAlign = entry.Layout.icw;
                entry.Style = this.Display.Style;
                entry.Layout.CopyFrom(this.Display.Layout);
                displayFlags = 0;
                entry.Layout.icv = horizontalAlign;
                entry.Layout.icw = verticalAlign;
                entry.Style.CopyFrom(entry.Layout);
                CustomGui.SetFont(entry.Style);
                entry.ApplyLayout(null, true);
                layoutApplied = true;
                sliderValue = (float)this.ActionChain.GetDouble(-1);
                float minValue = (float)this.ActionChain.GetDouble(0);
                // With AbsDelta the range is cut to whole steps: min 0, max 10 and step 3 give 9,
                // so value 6 sits at 6/9 of the bar.
                float range = (float)this.ActionChain.GetDouble(1) - minValue;
                if (this.HasAbsDeltaFlag()) {
                    float step = (float)this.ActionChain.GetDouble(2);
                    if (step != 0f) {
                        range -= range % step;
                    }
                }

                // The fraction is clamped to [0, 1]. The knob center goes at fraction times (bar
                // size minus knob size) plus half a knob: bar 200, knob 20 and fraction 0.5 give
                // 100 from the stepped-back position.
                sliderValue = Mathf.Clamp01((sliderValue - minValue) / range);
                if ((entry.Flags & MenuEntry.DisplayFlags.Vertical) != 0) {
                    range = this.ButtonStates[1].Bounds.height;
                    position.y += sliderValue * (this.ButtonStates[0].Bounds.height - range) + range * 0.5f;
                } else {
                    range = this.ButtonStates[1].Bounds.width;
                    position.x += sliderValue * (this.ButtonStates[0].Bounds.width - range) + range * 0.5f;
                }

                MenuEntry.ScaleFactor = sliderValue;
            } else {
                sliderValue = (float)this.ActionChain.GetDouble(-1);
                entry = this.Display;
                bool setText = true;
                // Text-valued kinds first turn the value into a one-based index, where 0 means no
                // match.
                if (this.SlideType == MenuItem.SlideKind.Text || this.SlideType == MenuItem.SlideKind.FormattedText || this.SlideType == MenuItem.SlideKind.Raw || this.SlideType == MenuItem.SlideKind.ImageGi || this.SlideType == MenuItem.SlideKind.Table) {
                    int index;
                    int actionIndex = this.CopiedActionIndex;
                    // StringCfg: the index node plus one.
                    if (actionIndex != -1 && this.Actions[actionIndex].Kind == MenuItem.ActionKind.StringCfg) {
                        this.Actions[actionIndex].Parameters.ResolveVariables();
                        index = this.Actions[actionIndex].Parameters.GetInt(1) + 1;
                    } else if (actionIndex != -1 && this.Actions[actionIndex].Kind == MenuItem.ActionKind.NumberCfg) {
                        // NumberCfg: with AbsoluteValue, the rounded value. Otherwise, the
                        // one-based position of the value in the list within 1E-05, so 20 in 10,
                        // 20, 30 gives 2 and a value not listed gives 0.
                        if ((this.Flags & MenuItem.ItemFlags.AbsoluteValue) != 0) {
                            index = Mathf.RoundToInt(sliderValue);
                        } else {
                            this.Actions[actionIndex].Parameters.ResolveVariables();
                            int valueCount = this.Actions[actionIndex].Parameters.NodeCount;
                            index = 0;
                            for (; index < valueCount; index++) {
                                if (Mathf.Abs((float)this.Actions[actionIndex].Parameters.GetDouble(index) - sliderValue) < 1E-05f) {
                                    break;
                                }
                            }

                            if (index >= valueCount) {
                                index = 0;
                            } else {
                                index++;
                            }
                        }
                    } else if (actionIndex != -1 && this.Actions[actionIndex].Kind == MenuItem.ActionKind.ToggleCfg) {
                        // ToggleCfg: 1 when the value equals node 0, else 2.
                        index = (sliderValue == this.ActionChain.GetDouble(0)) ? 1 : 2;
                    } else if (actionIndex != -1 && (this.Actions[actionIndex].Kind == MenuItem.ActionKind.UpdateCfg || this.Actions[actionIndex].Kind == MenuItem.ActionKind.CatCfg)) {
                        // UpdateCfg and CatCfg: 1 for zero, 2 otherwise.
                        index = ((sliderValue != 0f) ? 1 : 0) + 1;
                    } else {
                        // Slider values: a zero step becomes the whole range. Without AbsDelta the
                        // index is the step times the fraction, rounded; with AbsDelta it is the
                        // count of whole steps above min. Min 0, max 100, step 4 and value 50 give
                        // 2, so index 3; with step 0 they give 50, so 51. Below 0, or above the
                        // step without AbsDelta, the index becomes 0.
                        float step = this.ActionChain.GetFloat(2);
                        if (step == 0f) {
                            step = Mathf.Abs(this.ActionChain.GetFloat(1) - this.ActionChain.GetFloat(0));
                        }

                        MenuEntry.ScaleFactor = (sliderValue - this.ActionChain.GetFloat(0)) / (this.ActionChain.GetFloat(1) - this.ActionChain.GetFloat(0));
                        if ((this.Flags & MenuItem.ItemFlags.AbsoluteValue) != 0) {
                            index = Mathf.RoundToInt(sliderValue);
                        } else {
                            bool absDelta = this.HasAbsDeltaFlag();
                            if (absDelta) {
                                index = Mathf.FloorToInt((sliderValue - this.ActionChain.GetFloat(0)) / Mathf.Abs(step));
                            } else {
                                index = Mathf.RoundToInt(step * MenuEntry.ScaleFactor);
                            }

                            if (index < 0 || (index > step && !absDelta)) {
                                index = 0;
                            } else {
                                index++;
                            }
                        }
                    }

                    bool handled = false;
                    // Table: the index minus one is added digit by digit, right to left, to the
                    // trailing digits of the lookup key, and the entry of that name is read from
                    // the same section. A key ending "00" with index 13 reads the key ending "12".
                    // A string value is shown as it is, a number is formatted, and a missing entry
                    // shows the value itself.
                    if (this.SlideType == MenuItem.SlideKind.Table && this.Display.Values != null) {
                        ExpressionEvaluator.TableNode table = this.Display.Values.Data as ExpressionEvaluator.TableNode;
                        if (table != null && table.Lookup.Current.Section != null) {
                            EvalContext lookup = table.Lookup;
                            MenuItem.KeyBuilder.Length = 0;
                            MenuItem.KeyBuilder += lookup.Current.Key;
                            int digit = MenuItem.KeyBuilder.Length - 1;
                            index--;
                            for (; index > 0 && digit >= 0; index /= 10, digit--) {
                                MenuItem.KeyBuilder.Builder[digit] = (char)(MenuItem.KeyBuilder.Builder[digit] + (ushort)(index % 10));
                            }

                            IniFile.IniEntry found = Helpers.Settings.GetEntry(lookup.Current.Section.Name, MenuItem.KeyBuilder.ToString(), false);
                            if (found == null) {
                                if (valueText != null) {
                                    valueText += Helpers.FormatNumber(sliderValue);
                                } else {
                                    valueText = Helpers.FormatNumber(sliderValue);
                                }
                            } else if (!found.IsParsed() && found.Value != null) {
                                if (valueText == null || valueText.Length == 0) {
                                    entry.Text = found.Value;
                                    setText = false;
                                } else {
                                    valueText += found.Value;
                                }
                            } else if (valueText != null) {
                                valueText += Helpers.FormatNumber(found.NumberValue);
                            } else {
                                valueText = Helpers.FormatNumber(found.NumberValue);
                            }

                            handled = true;
                        }
                    }

                    if (!handled) {
                        // ImageGi: index minus one picks another item, named like this item with
                        // its last two digits changed, and that item's display is drawn in this
                        // item's place. Below 99 the number is added to the two digits with carry,
                        // so "Icon00" with index 3 gives "Icon02". From 99 on the digits are
                        // replaced and more appended, so index 150 gives "Icon150". Index 1 draws
                        // the item itself.
                        if (this.SlideType == MenuItem.SlideKind.ImageGi) {
                            MenuItem.KeyBuilder.Length = 0;
                            index--;
                            if (index != 0) {
                                MenuItem.KeyBuilder += entry.Name;
                                int length = MenuItem.KeyBuilder.Length;
                                if (index >= 99) {
                                    if (index >= 999) {
                                        index++;
                                        MenuItem.KeyBuilder.Builder[length - 2] = (char)(index / 1000 + 48);
                                        MenuItem.KeyBuilder.Builder[length - 1] = (char)(index / 100 % 10 + 48);
                                        MenuItem.KeyBuilder += (char)(index / 10 % 10 + 48);
                                        MenuItem.KeyBuilder += (char)(index % 10 + 48);
                                    } else {
                                        index++;
                                        MenuItem.KeyBuilder.Builder[length - 2] = (char)(index / 100 + 48);
                                        MenuItem.KeyBuilder.Builder[length - 1] = (char)(index / 10 % 10 + 48);
                                        MenuItem.KeyBuilder += (char)(index % 10 + 48);
                                    }
                                } else {
                                    MenuItem.KeyBuilder.Builder[length - 1] = (char)(MenuItem.KeyBuilder.Builder[length - 1] + (ushort)(index % 10));
                                    if (MenuItem.KeyBuilder.Builder[length - 1] > '9') {
                                        MenuItem.KeyBuilder.Builder[length - 1] = (char)(MenuItem.KeyBuilder.Builder[length - 1] - 10);
                                        MenuItem.KeyBuilder.Builder[length - 2]++;
                                    }

                                    MenuItem.KeyBuilder.Builder[length - 2] = (char)(MenuItem.KeyBuilder.Builder[length - 2] + (ushort)(index / 10));
                                }

                                MenuItem imageItem = menu.FindItem(MenuItem.KeyBuilder.ToString(), false, false);
                                if (imageItem != null) {
                                    this.Display.UpdateSize();
                                    position += this.Display.Offset + this.Display.Size;
                                    entry = imageItem.Display;
                                    if ((this.Display.Flags & MenuEntry.DisplayFlags.SelectableIf) != 0) {
                                        entry.Flags |= MenuEntry.DisplayFlags.SelectableIf;
                                    }

                                    // CopyStyle lends this item's layout and bounds to the target
                                    // for this draw; the saved values are restored near the end.
                                    if ((this.Display.Flags & MenuEntry.DisplayFlags.CopyStyle) != 0) {
                                        MenuItem.SavedStyle.CopyFrom(entry.Layout);
                                        MenuItem.SavedBounds = entry.Bounds;
                                        restoreStyle = true;
                                        entry.Layout.CopyFrom(this.Display.Layout);
                                        entry.Bounds = this.Display.Bounds;
                                    }
                                } else {
                                    Debug.LogWarningFormat("Warning: can't find Item '{0}' for ImageGI in Item '{1}'\n", new object[] {
                                         MenuItem.KeyBuilder.ToString(),
                                         entry.Name
                                     });
                                }
                            } else {
                                MenuItem.KeyBuilder += "00";
                            }
                        } else if (this.SlideType != MenuItem.SlideKind.Raw) {
                            // Text and FormattedText build a text code from the display name. Two
                            // trailing digits, if present, are added to the index and removed,
                            // then two or three digits are appended, so "Mode01" with index 2
                            // looks up "Mode03".
                            MenuItem.KeyBuilder.Length = 0;
                            MenuItem.KeyBuilder += entry.Name;
                            int length = MenuItem.KeyBuilder.Length;
                            if (MenuItem.KeyBuilder.Builder[length - 1] >= '0' && MenuItem.KeyBuilder.Builder[length - 1] <= '9') {
                                index += MenuItem.KeyBuilder.Builder[length - 1] - 48 + (MenuItem.KeyBuilder.Builder[length - 2] - 48) * 10;
                                MenuItem.KeyBuilder.Length -= 2;
                            }

                            if (index >= 100) {
                                MenuItem.KeyBuilder += (char)(48 + index / 100 % 10);
                            }

                            MenuItem.KeyBuilder += (char)(48 + index / 10 % 10);
                            MenuItem.KeyBuilder += (char)(48 + index % 10);
                            string localized = MenuSystem.GetLocalized(MenuItem.KeyBuilder.ToString(), false, false);
                            // FormattedText formats the text source with the localized string, or
                            // with the value when there is none, plus two indexed texts.
                            if (this.SlideType == MenuItem.SlideKind.FormattedText) {
                                if (localized == null) {
                                    if (valueText != null) {
                                        valueText += Helpers.FormatNumber(sliderValue);
                                    } else {
                                        valueText = Helpers.FormatNumber(sliderValue);
                                    }

                                    localized = valueText;
                                }

                                entry.Text = string.Format(savedSource.GetText(false), localized, entry.GetIndexedText(0), entry.GetIndexedText(1));
                                setText = false;
                            } else if (localized == null) {
                                if (valueText != null) {
                                    valueText += Helpers.FormatNumber(sliderValue);
                                } else {
                                    valueText = Helpers.FormatNumber(sliderValue);
                                }
                            } else if (entry.Values != null) {
                                entry.Text = string.Format(localized, entry.GetIndexedText(0), entry.GetIndexedText(1));
                                setText = false;
                            } else if (valueText == null || valueText.Length == 0) {
                                entry.Text = localized;
                                setText = false;
                            } else {
                                valueText += localized;
                            }
                        }
                    }
                } else if (this.SlideType == MenuItem.SlideKind.Percent) {
                    // Percent of the range, rounded half up: min 0, max 200 and value 51 give 25.5
                    // + 0.5, shown as "26%".
                    valueText += string.Format("{0:D}", (int)((sliderValue - this.ActionChain.GetDouble(0)) * 100.0 / (this.ActionChain.GetDouble(1) - this.ActionChain.GetDouble(0)) + 0.5));
                    valueText += "%";
                } else if (this.SlideType != MenuItem.SlideKind.NoValue) {
                    int actionIndex = this.CopiedActionIndex;
                    if (actionIndex != -1 && this.Actions[actionIndex].Kind == MenuItem.ActionKind.JoyCfg) {
                        valueText += MenuEntry.BuildKeyLabel(this.ActionChain.Current);
                    } else if (actionIndex != -1 && (this.Actions[actionIndex].Kind == MenuItem.ActionKind.KeyCfg || this.Actions[actionIndex].Kind == MenuItem.ActionKind.AnyKeyCfg)) {
                        KeyCode keyCode;
                        string keyName = this.ActionChain.GetString(-1);
                        int modifier = 0;
                        // A key name ending in a space and a digit from 0 to 5 carries a modifier:
                        // "Space 2" becomes "Space" with modifier 2.
                        if (keyName.Length > 2 && keyName[keyName.Length - 2] == ' ') {
                            char last = keyName[keyName.Length - 1];
                            if (last >= '0' && last <= '5') {
                                keyName = keyName.Substring(0, keyName.Length - 2);
                                modifier = last - '0';
                            }
                        }

                        // A name that parses to a key code with no display name shows
                        // "<KeyNotFound>". Names that do not parse at all are passed to cja
                        // as they are.
                        if (InputBuffer.gos.TryGetValue(keyName, out keyCode) && !InputBuffer.gor.TryGetValue(keyCode, out keyName)) {
                            keyName = "<KeyNotFound>";
                        } else {
                            keyName = InputBuffer.cja(keyName, modifier);
                        }

                        valueText += keyName;
                    } else {
                        valueText += this.ActionChain.GetString(-1);
                    }
                } else {
                    // NoValue keeps text only when a text source exists; valueText then holds that
                    // source text.
                    setText = (this.Display.TextSource != null);
                }

                if (setText) {
                    entry.Text = valueText;
                }

                entry.Style.CopyFrom(entry.Layout);
                CustomGui.SetFont(entry.Style);
                entry.ApplyLayout(null, true);
                layoutApplied = true;
            }

            break;
        }

        MenuEntry.Frame frame = entry.PickFrame(selected);
        // Help boxes are always framed. Other entries are framed when a frame is picked and no
        // layout was applied in this draw.
        if ((this.Flags & MenuItem.ItemFlags.HelpBox) != 0 || (!layoutApplied && frame != null)) {
            displayFlags |= MenuEntry.DisplayFlags.DrawFrame;
        }

        itemResult = entry.DrawItem(menu, position, displayFlags);
        // A non-zero result from either draw means the pointer is on the item; -2 from either
        // limits the response to the hover attempt.
        if (buttonResult != 0 || itemResult != 0) {
            if ((this.Flags & MenuItem.ItemFlags.Selectable) != 0 || (this.Flags & MenuItem.ItemFlags.ActivatedByItem) != 0) {
                bool activate = true;
                // For an ActivatedByItem item, node 0 of its first action holds the item that
                // referenced it. That item goes into menu.ActiveItems[1] for the selection
                // attempts. The exception: it is already the active item under a forced redraw
                // with help hidden, and the virtual mouse is inside the click area widened by half
                // the cursor size on each side (8 for a 16-wide cursor).
                if ((this.Flags & MenuItem.ItemFlags.ActivatedByItem) != 0) {
                    ExpressionEvaluator.ObjectNode targetNode = this.Actions[0].Parameters.GetNode(0).Data as ExpressionEvaluator.ObjectNode;
                    MenuItem targetItem = targetNode.Payload as MenuItem;
                    if (menu.ForceRedraw && menu.ActiveItems[0] == targetItem && !MenuSystem.ShowHelp) {
                        Rect area = MenuSystem.ClickArea;
                        float halfWidth = MenuSystem.CursorRect.width * 0.5f;
                        float halfHeight = MenuSystem.CursorRect.height * 0.5f;
                        area.x -= halfWidth;
                        area.width += halfWidth * 2f;
                        area.y -= halfHeight;
                        area.height += halfHeight * 2f;
                        if (area.Contains(MenuSystem.VirtualMousePos)) {
                            activate = false;
                        }
                    }

                    if (activate) {
                        menu.ActiveItems[1] = targetItem;
                    }
                }

                if (activate) {
                    bool pressed = false;
                    // A hover attempt always runs, and a press attempt follows when neither result
                    // is -2. A successful press schedules activation, stores the hover rect as the
                    // next click area, and sets ShowHelp only for ActivatedByItem items.
                    MenuSystem.TrySelectItem(ActivationSlot.Hover, true, ActivationSlot.Pointer);
                    if (buttonResult != -2 && itemResult != -2) {
                        pressed = MenuSystem.TrySelectItem(ActivationSlot.Press, true, ActivationSlot.Pointer);
                        MenuSystem.PendingRefresh = true;
                        if (pressed) {
                            MenuSystem.PendingActivation = true;
                            MenuSystem.ClickAreaNext = MenuEntry.HoverRect;
                            MenuSystem.ShowHelp = ((this.Flags & MenuItem.ItemFlags.ActivatedByItem) != 0);
                        }

                        // HoldStep takes the button result when it is non-zero, else the item
                        // result.
                        if (buttonResult != 0) {
                            MenuSystem.HoldStep = buttonResult;
                        } else {
                            MenuSystem.HoldStep = itemResult;
                        }
                    }

                    // Afterwards ActiveItems[1] is set back to this item.
                    if ((this.Flags & MenuItem.ItemFlags.ActivatedByItem) != 0) {
                        menu.ActiveItems[1] = this;
                    }
                }
            }
        }

        // Undoes the per-frame text written by the value code and AutoFormat.
        this.Display.TextSource = savedSource;
        this.Display.Text = savedText;
        // The default help item writes its alt text into the active help box while that box has no
        // text of its own.
        if ((this.Flags & MenuItem.ItemFlags.DefaultHelpMessage) != 0 && this.Display.HasAltText() && MenuSystem.ActiveEditor != null && MenuSystem.ActiveEditor.Display.TextSource == null) {
            MenuSystem.ActiveEditor.ResolveDisplay(this.Display, null);
            MenuEntry.ClickConsumed = true;
        }

        // The help box clears itself when hover refresh is forced and no item supplied text this
        // frame.
        if ((this.Flags & MenuItem.ItemFlags.HelpBox) != 0 && MenuSystem.ForceHoverRefresh && !MenuEntry.ClickConsumed) {
            this.ClearHelpState();
        }

        if (restoreStyle) {
            entry.Layout.CopyFrom(MenuItem.SavedStyle);
            entry.Bounds = MenuItem.SavedBounds;
        }

        // The previously hovered item writes its alt text into the help box when it is selectable,
        // or allowed to show help while unselectable.
        if (this == MenuSystem.PreviousItem && entry.HasAltText() && MenuSystem.ActiveEditor != null && ((displayFlags & MenuEntry.DisplayFlags.Selectable) != 0 || (this.Display.Flags & MenuEntry.DisplayFlags.ShowIfUnselectable) != 0)) {
            MenuSystem.ActiveEditor.ResolveDisplay(entry, null);
            MenuEntry.ClickConsumed = true;
        }

        return true;
    }

    /// <summary>
    /// Same as ClearContent.
    /// </summary>
    public void ClearItem() {
        this.ClearContent();
    }

    /// <summary>
    /// Clears the help text and forgets MenuSystem.PreviousItem, which Draw checks before writing
    /// help text.
    /// </summary>
    public void ClearHelpState() {
        this.Display.Text = null;
        this.Display.TextSource = null;
        MenuSystem.PreviousItem = null;
    }

    /// <summary>
    /// Shared context passed by reference to every ActionContext built by CreateActionChain.
    /// </summary>
    public static ActionContext ItemContext = null;
    public static ActionContext FallbackContext = null;
    /// <summary>
    /// Shared initial Current of every new chain.
    /// </summary>
    public static IniFile.IniEntry DefaultFormat = new IniFile.IniEntry();
    public static EvalContext DefaultActionChain = new EvalContext();
    /// <summary>
    /// Scratch copy of the default help item's display during a help box draw.
    /// </summary>
    private static readonly MenuEntry SavedEntry = new MenuEntry();
    /// <summary>
    /// Scratch buffer shared by all items for the key and text codes built in Draw; each use clears
    /// its Length first.
    /// </summary>
    private static TextBuilder KeyBuilder = new TextBuilder();
    /// <summary>
    /// Saved layout of an ImageGi target while it borrows this item's layout.
    /// </summary>
    private static readonly TextStyle SavedStyle = new TextStyle();
}
