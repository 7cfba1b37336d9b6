/*
 * Turns a line-based menu script into a menu: its items, fonts, variables, screen mode and
 * background. At runtime the same object draws, enters and exits those items. LoadMenu resets the
 * shared static font table and local variables, then calls ParseMenuScript. ParseMenuScript
 * handles preprocessor lines and dispatches each global keyword, recursing for include files, the
 * GetFullVersion file and LoopMacro bodies. Items are first chained backwards by CreateItem and
 * are then copied into Items in file order. Fonts, variables, the source path and the 3D
 * background bookkeeping are static and shared by every Menu, so each load overwrites what the
 * previous one left, apart from the persistent '$' variables. Draw, OnEnter, OnExit and
 * ActivateItemsByFlag walk Items in order, keeping the item they are handling in ActiveItems[1].
 */
using System;
using UnityEngine;

public partial class Menu : ChainNode
{
    /// <summary>
    /// Counts items parsed by every menu; the code here only increments it, once per Item keyword.
    /// </summary>
    public static int ItemCount;
    /// <summary>
    /// Scratch buffer reused by ColorFromRgba on each call; it holds the four bytes of the packed
    /// value, lowest byte first.
    /// </summary>
    private static readonly float[] ColorComponents = new float[4];
    /// <summary>
    /// Next free slot in LocalVariables; LoadMenu sets it back to 0 and ParseDefinition refuses to
    /// go past MaxVariables.
    /// </summary>
    public static int VariableCount = 0;
    /// <summary>
    /// Number of used entries in Fonts; LoadMenu sets it to 1 so that slot 0 is always the Default
    /// font.
    /// </summary>
    public static int FontCount = 0;
    /// <summary>
    /// Counts '$' variables added to PersistentVariableMap; LoadMenu does not reset it or the map,
    /// so these variables survive between menu loads.
    /// </summary>
    public static int PersistentVariableCount = 0;
    public const int MaxVariables = 256;
    /// <summary>
    /// Preallocated pool that ParseDefinition hands out in order; LoadMenu resets the values of all
    /// entries instead of reallocating them.
    /// </summary>
    public static NumberVariable[] LocalVariables = ArrayFactory.bwx<NumberVariable>(MaxVariables);
    public const int MaxFonts = 32;
    /// <summary>
    /// Sized by MaxMenuSlots; because that is a const, the size is already 5 here even though the
    /// constant is declared below.
    /// </summary>
    public static EntryVariable[] PersistentVariables = ArrayFactory.bwx<EntryVariable>(MaxMenuSlots);
    public const int MaxMenuSlots = 5;
    /// <summary>
    /// Keys are lowercased names; Dictionary.Add throws on a duplicate key, which
    /// ParseVariableCommand avoids by looking a name up before defining it.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, NumberVariable> LocalVariableMap = new System.Collections.Generic.Dictionary<string, NumberVariable>();
    /// <summary>
    /// Keys are lowercased names that keep their leading '$'.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, EntryVariable> PersistentVariableMap = new System.Collections.Generic.Dictionary<string, EntryVariable>();
    /// <summary>
    /// Compared with each menu's LoadedGeneration so that a reload by name (hyu) runs at most once
    /// per generation, even when sub-menus are reached more than once.
    /// </summary>
    public static int LoadGeneration;
    /// <summary>
    /// Allocated with MaxFonts entries by the first LoadMenu; later loads reset the existing
    /// entries rather than creating new ones.
    /// </summary>
    public static TextSettings[] Fonts = null;
    /// <summary>
    /// Path of the script being parsed; ParseMenuScript saves it on entry and restores it on
    /// return, so an include sees its own path while it runs and the caller gets its own path back
    /// afterwards.
    /// </summary>
    public static string CurrentSourcePath;
    /// <summary>
    /// Set when Update3DBackground shows the 3D quad and cleared when it hides it; Draw draws the
    /// graphic in 2D while this is false.
    /// </summary>
    public static bool ThreeDBackgroundActive;
    /// <summary>
    /// Next Background3D layer that Draw assigns to a 3D-background menu; Draw increments it once
    /// for each such menu it draws.
    /// </summary>
    public static int ThreeDBackgroundIndex;
    /// <summary>
    /// Menu that last configured each Background3D layer; Draw reconfigures a layer only when a
    /// different menu takes it over.
    /// </summary>
    public static Menu[] ThreeDBackgroundOwners;
    /// <summary>
    /// Value returned by a macro-mode ParseMenuScript that reaches the end of the text without
    /// 'loopend'; it is negative so it ends parsing, and it differs from -1 so LoopMacro can report
    /// it.
    /// </summary>
    private const int LoopEndMissing = -2;
    public string Name;
    public string SourcePath;
    /// <summary>
    /// Built by LoadMenu in file order once parsing ends; while the script is being parsed (or
    /// before the first load) it is null, and the items can only be reached through ItemListHead.
    /// </summary>
    public MenuItem[] Items;
    /// <summary>
    /// Indexed by ActivationSlot. Slot 0 is the selected item that Draw highlights, slot 1 is the
    /// item a loop in this class is currently handling, and slot 3 is cleared by LoadMenu and by
    /// the hze flag in Draw.
    /// </summary>
    public MenuItem[] ActiveItems = new MenuItem[5];
    /// <summary>
    /// Most recently created item; each item points back to the one before it through PreviousItem,
    /// so this list runs from the last item to the first.
    /// </summary>
    public MenuItem ItemListHead;
    public MenuItem ReturnItem;
    public MenuItem DefaultItem;
    /// <summary>
    /// Per ActivationSlot, the parent menu that SetActiveItem recorded when it passed a selection
    /// down into this menu.
    /// </summary>
    public Menu[] SubMenus = new Menu[5];
    public Color BackgroundColor;
    public int ItemTotal;
    /// <summary>
    /// ItemNumber of the item in the gwm slot; SetActiveItem keeps the two in step and asserts it.
    /// </summary>
    public int FirstItemIndex;
    public int LoadedGeneration;
    /// <summary>
    /// LoadMenu resets it to 5 and the MenuEnterParam keyword sets it from the leading integer of
    /// its argument.
    /// </summary>
    public int MenuEnterParam;
    // Numbers handed to the menu by the game before OnEnter (InGameAnnounce: the cue and its target).
    public int[] Args = new int[2];
    /// <summary>
    /// Together with SourcePath and SourceTimestamp it is recorded only for the top-level file.
    /// LoadMenu with hyx uses them to tell whether the file changed and whether its length stayed
    /// the same.
    /// </summary>
    public int SourceLength;
    /// <summary>
    /// GetScaleOrDefault returns FallbackScales[0] while this is negative; LoadMenu resets it to 0.
    /// </summary>
    public float OverrideWidth;
    /// <summary>
    /// Horizontal bounds set by ShrinkTo, in the same 1280-wide space as the constructor default;
    /// Draw applies them to CustomGui for the duration of the draw.
    /// </summary>
    public float ShrinkLeft;
    public float ShrinkRight;
    public float SelectSymbolScale;
    public DateTime SourceTimestamp;
    /// <summary>
    /// Only the first entry is read here, by GetScaleOrDefault.
    /// </summary>
    public float[] FallbackScales = new float[5];
    /// <summary>
    /// Copy of the font named "Selected", taken after parsing; Unload releases its renderer.
    /// </summary>
    public TextSettings SelectedFont;
    public Drawable BackgroundImage;
    /// <summary>
    /// Used instead of BackgroundImage while it is set and MenuSystem.CanShowGui is false; only
    /// 'Background #game' with every optional field present sets it.
    /// </summary>
    public Drawable BackgroundImageAlt;
    /// <summary>
    /// Scene given by 'Background #scene'; OnExit starts loading it when called with force.
    /// </summary>
    public string SceneName;
    public bool HideBackground;
    /// <summary>
    /// Draw sets it to the menu's selected state before drawing each item.
    /// </summary>
    public bool ForceRedraw;
    /// <summary>
    /// Background area in the menu's virtual coordinates, either given on the Background line or
    /// defaulted to the whole 960- or 1280-by-720 screen.
    /// </summary>
    public Rect BackgroundRect;
    public MenuFlags gep;
    public MusicId ian = MusicId.ht;   // ForceMusic; ht = none of its own
    public MenuFlags Flags { get { return gep; } set { gep = value; } }

    /// <summary>Menu flags; most are set by the global keywords of the menu script.</summary>
    [Flags]
    public enum MenuFlags
    {
        hyy = 1,            // BlockRant
        hyz = 2,            // root of a menu group (opened with no menu open); in-game menu
        hza = 4,            // AllowPreview
        hzb = 8,            // RantPrevious: takes hyy from the parent once
        hzc = 16,           // CamNoRotation
        hzd = 32,           // no GetFullVersion prompt (NoGetFullVersion, some Background forms)
        hze = 64,           // SubMenuBack: the back item comes from a sub-menu
        hzf = 128,          // rounded background
        hzg = 256,          // background fills the screen
        hzh = 512,          // RunGame
        hzi = 1024,         // OnlyInputFromMouse
        hzj = 2048,         // running OnEnter
        hzk = 4096,         // SilentMode
        hzl = 8192,         // AlwaysEnter
        hzm = 16384,        // WideScreen
        hzn = 32768,        // FitScreen
        hzo = 65536,        // locked script (trial)
        hzp = 131072,       // 3D background
        hzq = 262144,       // background image set
        /// <summary>
        /// Readable aliases with the same bit values as hzl and hze.
        /// </summary>
        AlwaysEnter = hzl,
        SubMenuBack = hze
    }

    /// <summary>LoadMenu options: hyu reload by Name, hyv keep the items in place, hyw reload sub-menus first, hyx only when the file changed.</summary>
    [Flags]
    public enum LoadFlags
    {
        hyu = 1, hyv = 2, hyw = 4, hyx = 8,
        /// <summary>
        /// Combines every option except hyv. This is a changed-file reload by name that refreshes
        /// sub-menus first; LoadMenu adds hyv on its own when the file length did not change.
        /// </summary>
        git = hyu | hyw | hyx
    }
    /// <summary>
    /// ShrinkRight starts at 1280, the full-width value that Draw checks for when it decides
    /// whether an offset shifts the shrink bounds.
    /// </summary>
    public Menu()
    {
        BackgroundImage = (BackgroundImageAlt = null); DefaultItem = null; ShrinkLeft = 0f; ShrinkRight = 1280f; SelectSymbolScale = 1f; LoadedGeneration = 0;
    }
    public override string ToString()
    {
        return (Name != null) ? Name : "--null--";
    }

    /// <summary>
    /// Field names used in ParseRect warnings when the four numbers are corners (isSize false).
    /// </summary>
    private readonly string[] CornerLabels = new string[] { "left x", "up y", "right x", "down y" };
    /// <summary>
    /// Field names used in ParseRect warnings when the numbers are position and size.
    /// </summary>
    private readonly string[] RectLabels = new string[] { "x", "y", "width", "height" };
    public void Release()
    {
        Unload();
    }
    /// <summary>
    /// hzn takes precedence over hzm. The WideScreen, FullScreen and FitScreen keywords leave at
    /// most one of the two set, but LoadMenu may start with hzm already set.
    /// </summary>
    public MenuLayer GetScreenMode()
    {
        return ((gep & MenuFlags.hzn) != 0) ? MenuLayer.hlg : 
        ((gep & MenuFlags.hzm) != 0 ? MenuLayer.hlf : MenuLayer.hle);
    }
    /// <summary>
    /// Handles the part after 'def'. MenuSystem's item handler gets the first chance; otherwise a
    /// name starting with '$' creates or updates a persistent entry together with its value, and
    /// any other name takes the next local slot. For a local variable only the name is set here and
    /// pos is left after it, so ParseVariableCommand reads the value. Example: 'def $Lang en'
    /// stores "en" as the raw value of "$lang", while 'def Speed 3' returns the next free slot
    /// named Speed.
    /// </summary>
    public IVariable ParseDefinition(string source, ref int pos)
    {
        NumberVariable variable = MenuSystem.Instance.GetItemHandler(this, source, ref pos);
        if (variable != null) return variable;
        string name = Helpers.ReadToken(source, ref pos);
        if (name.Length == 0)
        {
            Debug.LogWarningFormat("Warning: no name specified after keyword 'def' in menu '{0}'\n", Name);
            return null;
        }
        if (name[0] == '$')
        {
            EntryVariable entry = FindPersistentVariable(name);
            if (entry == null)
            {
                entry = new EntryVariable { Name = name };
                entry.Entry.Key = entry.Name;
                Menu.PersistentVariableMap.Add(name.ToLowerInvariant(), entry);
                Menu.PersistentVariableCount++;
            }
            // The value is kept as raw text in both Value and Entry.RawValue. An existing entry is
            // reused, so its value is replaced rather than added to.
            entry.Value = (entry.Entry.RawValue = Helpers.ReadToken(source, ref pos));
            return entry;
        }
        if (Menu.VariableCount >= MaxVariables)
        {
            Debug.LogWarningFormat("Warning: too much InitVariables defined in menu '{0}' (Max = {1:D})\n", Name, MaxVariables);
            Assert.Check(false);
            return null;
        }
        // The slot is reused and LoadMenu has already reset its value; this Add would throw on a
        // duplicate name, but callers only get here after a failed lookup.
        variable = LocalVariables[VariableCount++];
        variable.Name = name;
        Menu.LocalVariableMap.Add(name.ToLowerInvariant(), variable);
        return variable;
    }
    /// <summary>
    /// Pass isLowerCase true only when the name is already lowercased; lookups are case-insensitive
    /// because the keys are stored lowercased.
    /// </summary>
    public static EntryVariable FindPersistentVariable(string name, bool isLowerCase = false)
    {
        if (!isLowerCase) name = name.ToLowerInvariant();
        return PersistentVariableMap.TryGetValue(name, out EntryVariable entry) ? entry : null;
    }
    public static NumberVariable FindLocalVariable(string name, bool isLowerCase = false)
    {
        if (!isLowerCase) name = name.ToLowerInvariant();
        return LocalVariableMap.TryGetValue(name, out NumberVariable variable) ? variable : null;
    }
    /// <summary>
    /// Persistent names are checked first; they cannot clash with local names defined through
    /// ParseDefinition, which sends every '$' name to the persistent map.
    /// </summary>
    public static IVariable FindAnyVariable(string name)
    {
        name = name.ToLowerInvariant();
        if (PersistentVariableMap.TryGetValue(name, out EntryVariable entry)) return entry;
        if (LocalVariableMap.TryGetValue(name, out NumberVariable variable)) return variable;
        return null;
    }
    /// <summary>
    /// An empty string gives 0 without calling the evaluator; anything else first goes through
    /// Helpers.RewriteSettingReferences and then through ExpressionEvaluator.
    /// </summary>
    public double EvalNumber(string value)
    {
        return (value.Length == 0) ? 0.0 : ExpressionEvaluator.Evaluate(Helpers.RewriteSettingReferences(value));
    }
    public float EvalFloat(string value)
    {
        return (value.Length == 0) ? 0f : (float)ExpressionEvaluator.Evaluate(Helpers.RewriteSettingReferences(value));
    }
    /// <summary>
    /// Unlike EvalNumber, it evaluates the text without rewriting setting references, then
    /// truncates the result to a packed 32-bit color.
    /// </summary>
    public static Color ParseColorNumber(string value)
    {
        return Menu.ColorFromRgba((uint)ExpressionEvaluator.Evaluate(value));
    }
    /// <summary>
    /// On a parse failure it logs a warning naming the current item and returns opaque white.
    /// </summary>
    public static Color ParseHexColor(string value)
    {
        uint rgba;
        if (Helpers.TryParseHex(value, out rgba))
        {
            return ColorFromRgba(rgba);
        }
        Debug.LogWarningFormat("Warning: {0} isn't a Hex color{1}", value, MenuItem.DescribeCurrentItem());
        return Color.white;
    }
    /// <summary>
    /// Takes the bytes from the lowest upward and builds the color as (byte2, byte1, byte0, byte3),
    /// so the layout is 0xAARRGGBB. Example: 0xFF8040C0 gives r = 0x80/255 ≈ 0.502, g = 0x40/255 ≈
    /// 0.251, b = 0xC0/255 ≈ 0.753 and a = 1.
    /// </summary>
    public static Color ColorFromRgba(uint rgba)
    {
        for (int i = 0; i < 4; i++)
        {
            Menu.ColorComponents[i] = (float)((ulong)rgba & 255u) / 255f;
            rgba >>= 8;
        }
        return new Color(Menu.ColorComponents[2], Menu.ColorComponents[1], Menu.ColorComponents[0], Menu.ColorComponents[3]);
    }
    /// <summary>
    /// Linear, case-insensitive search over the FontCount entries in use; it returns the shared
    /// entry itself, so changes to the result change the font table.
    /// </summary>
    public TextSettings FindFont(string name)
    {
        for (int i = 0; i < Menu.FontCount; i++)
        {
            if (Menu.Fonts[i].Text.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return Menu.Fonts[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Reads up to four numbers, each through EvalFloat, and stops at the first missing one,
    /// leaving the remaining fields as they were. When isSize is false the numbers are corners and
    /// are turned into a size: '100 50 300 250' gives x 100, y 50, width 200 and height 200. pos is
    /// passed by value and the new position is returned.
    /// </summary>
    public int ParseRect(string source, int pos, ref Rect rect, string keyword, string context, bool isSize = true)
    {
        for (int i = 0; i < 4; i++)
        {
            string token = Helpers.ReadToken(source, ref pos);
            if (token.Length == 0)
            {
                Debug.LogWarningFormat("Warning: no '{0}' specified for rectangle after '{1}' in '{2}'\n", isSize ? this.RectLabels[i] : this.CornerLabels[i], keyword, context);
                break;
            }
            float value = EvalFloat(token);
            switch (i)
            {
                case 0:
                rect.x = value;
                break;
                case 1:
                rect.y = value;
                break;
                case 2:
                rect.width = value;
                break;
                case 3:
                rect.height = value;
                break;
                default: break;
            }
        }
        if (!isSize)
        {
            rect.width -= rect.x;
            rect.height -= rect.y;
        }
        return pos;
    }
    /// <summary>
    /// Serves both 'def' (add false) and 'add' (add true). It looks the name up first: an unknown
    /// name under 'def' is defined through ParseDefinition, and otherwise pos moves just past the
    /// name. A persistent variable gets a text value only when it already existed under 'def';
    /// 'add' leaves persistent variables unchanged. A number variable is assigned or increased by
    /// the value parsed from the rest of the line.
    /// </summary>
    public int ParseVariableCommand(string source, int pos = 0, bool add = false)
    {
        int start = pos;
        // Reads ahead on a copy of the position so ParseDefinition can re-read the same name from
        // the original pos.
        string token = Helpers.ReadToken(source, ref start);
        IVariable variable = FindAnyVariable(token);
        if (variable == null && !add)
        {
            variable = ParseDefinition(source, ref pos);
        }
        else
        {
            pos = start;
        }
        if (variable == null)
        {
            if (add)
            {
                if (token.Length == 0)
                {
                    Debug.LogWarningFormat("Warning: no Variable specified after 'Add' {0}\n", MenuItem.DescribeCurrentItem());
                }
                else
                {
                    Debug.LogWarningFormat("Warning: Variable '{0}' is not defined (in 'Add' {1})\n", token, MenuItem.DescribeCurrentItem());
                }
            }
        }
        else if (variable is EntryVariable entryVariable)
        {
            // pos equals start only when the variable was found rather than created, because
            // creating a '$' variable through ParseDefinition already consumed its value.
            if (!add && pos == start)
            {
                token = Helpers.ReadToken(source, ref pos);
                entryVariable.Entry.SetValue(token);
            }
        }
        else
        {
            NumberVariable numberVariable = variable as NumberVariable;
            // start marks the beginning of the value, so an expression can later be taken from
            // here to the end of the line.
            pos = Helpers.SkipBlanks(source, pos);
            start = pos;
            token = Helpers.ReadToken(source, ref pos, false);
            if (token.Length == 0)
            {
                Debug.LogWarningFormat("Warning: no Variable/Value specified after 'Add {0}' {1}\n", variable.Name, MenuItem.DescribeCurrentItem());
            }
            string factor = Helpers.ReadToken(source, ref pos);
            bool isExpression = false;
            // Decides how the line is read. With no second token the value is just the first
            // token. A second token starting with a letter, digit or '-' and ending the line is a
            // multiplier, so 'def Speed 2 3' gives 6. Anything else makes the whole rest of the
            // line one expression, so 'add Speed 1 + 4' adds 5.
            if (factor.Length > 0)
            {
                char first = factor[0];
                if (first >= 'a' && first <= 'z' || first >= 'A' && first <= 'Z' || (first >= '0' && first <= '9' || first == '-'))
                {
                    pos = Helpers.SkipBlanks(source, pos);
                    char next = Helpers.CharAt(source, pos);
                    if (next != '\r' && next != '\n' && next != '\0')
                    {
                        isExpression = true;
                    }
                }
                else
                {
                    isExpression = true;
                }
            }
            double value;
            if (!isExpression)
            {
                value = this.EvalNumber(token);
                if (factor.Length > 0) value *= this.EvalNumber(factor);
            }
            else
            {
                // An expression runs to the end of the line, stopping before a '\r' of a CRLF
                // ending, and pos is left there. The text is evaluated without the
                // setting-reference rewrite that EvalNumber applies.
                pos = source.IndexOf('\n', pos);
                if (pos < 0)
                {
                    pos = source.Length;
                }
                else if (source[pos - 1] == '\r')
                {
                    pos--;
                }
                value = ExpressionEvaluator.Evaluate(source.Substring(start, pos - start));
            }
            if (add)
            {
                numberVariable.Value += value;
            }
            else
            {
                numberVariable.Value = value;
            }
        }
        return pos;
    }
    /// <summary>
    /// Reads padding values until ReadToken returns an empty token, so every token after 'Pad' is
    /// taken as padding and Pad must be the last option on a Font line. Values fill Left, Top,
    /// Right and Bottom in that order, and values past the fourth are read and ignored. A '.' keeps
    /// that side's current value while still counting as a position.
    /// </summary>
    public int ParsePadding(string source, int pos, TextStyle style, string fontName)
    {
        int count = 0;
        while (true)
        {
            int next = pos;
            string token = Helpers.ReadToken(source, ref next);
            if (token.Length == 0)
            {
                break;
            }
            pos = next;
            count++;
            if (!(token == "."))
            {
                float value = EvalFloat(token);
                switch (count)
                {
                    case 1:
                    style.Extra.Left = value;
                    break;
                    case 2:
                    style.Extra.Top = value;
                    break;
                    case 3:
                    style.Extra.Right = value;
                    break;
                    case 4:
                    style.Extra.Bottom = value;
                    break;
                }
            }
        }
        // Missing sides are filled from the given ones: one value v sets all four to v, 'a b'
        // gives Left a, Top b, Right a, Bottom b, and 'a b c' copies Top into Bottom.
        if (count > 0)
        {
            if (count < 2)
            {
                style.Extra.Top = style.Extra.Left;
            }
            if (count < 3)
            {
                style.Extra.Right = style.Extra.Left;
            }
            if (count < 4)
            {
                style.Extra.Bottom = style.Extra.Top;
            }
        }
        else
        {
            Debug.LogWarningFormat("Warning: no padding value specified after 'Pad' for '{0}' in menu '{1}'\n", fontName, Name);
        }
        return pos;
    }
    /// <summary>
    /// Acts only in a trial and while MenuSystem.hit is unset (the NeverGetFullVersion keyword sets
    /// it). It parses GetFullVersion.def from the script's folder as an include one level deeper.
    /// When called with the rest of a GetFullVersion line, it also creates an item whose position
    /// is read from that line and whose display size is zero. It returns the position reached, so
    /// the caller continues from there.
    /// </summary>
    public int CheckFullVersion(LoadFlags flags, string path, int depth = 0, string source = null, int pos = 0)
    {
        if (CGameSys.m_Trial && !MenuSystem.hit)
        {
            if (depth < 10)
            {
                string includePath = DataFile.ReplaceFileName(path, "GetFullVersion.def");
                if (this.ParseMenuScript(includePath, depth + 1, false, 0, 0) == 0)
                {
                    Debug.LogWarningFormat("Warning: can't open include file '{0}' in menu '{1}' ?!?\n", includePath, this.Name);
                }
            }
            else
            {
                Debug.LogWarning("Warning: too much include file depth !! (Max = 10)\n");
            }
            if (source != null)
            {
                // The first token after the keyword only has to be present; the item's position is
                // parsed from the text after it.
                string token = Helpers.ReadToken(source, ref pos);
                if (token.Length != 0)
                {
                    MenuItem item = this.CreateItem(flags);
                    item.ParsePos(source, ref pos, this, false, "GetFullVersion");
                    item.Display.Size = Vector2.zero;
                    item.FinishLayout(true);
                }
            }
        }
        return pos;
    }
    public float GetScaleOrDefault()
    {
        // A negative override means "use the fallback"; zero is returned as it is.
        if (OverrideWidth < 0)
        {
            return FallbackScales[0];
        }
        else
        {
            return OverrideWidth;
        }
    }
    /// <summary>
    /// Without hyv it allocates a new item and pushes it onto the backward list that LoadMenu later
    /// copies into Items. With hyv it reuses and resets Items[ItemTotal] from the previous load,
    /// which relies on Items still existing and on the caller incrementing ItemTotal after each
    /// item.
    /// </summary>
    public MenuItem CreateItem(LoadFlags flags)
    {
        MenuItem item;
        if ((flags & LoadFlags.hyv) == 0)
        {
            item = new MenuItem(this);
            item.PreviousItem = ItemListHead;
            this.ItemListHead = item;
            item.AddActionChain(3);
        }
        else
        {
            item = this.Items[this.ItemTotal];
            item.Reset();
        }
        return item;
    }
    /// <summary>
    /// Evaluates the condition after #if, #ifnot, #elif or #elifnot. With one operand it is true
    /// when the value is non-zero; with two it is true when they are equal; negate flips the
    /// result. Example: '#if Lang 2' with Lang 2 keeps the block, and '#ifnot Debug' with Debug 0
    /// keeps it too. A kept block resumes at nextLine. A skipped block jumps to the next line
    /// beginning with '#' and acts on that directive.
    /// </summary>
    public int SkipIfBlock(string source, ref int pos, int nextLine, bool negate = false)
    {
        string token = Helpers.ReadToken(source, ref pos);
        float left = this.EvalFloat(token);
        token = Helpers.ReadToken(source, ref pos);
        bool skip;
        if (token.Length > 0)
        {
            float right = this.EvalFloat(token);
            skip = (left != right ^ negate);
        }
        else
        {
            skip = (left == 0f ^ negate);
        }
        if (!skip)
        {
            return nextLine;
        }
        // Only a '#' at the very start of a line counts, and the first such line decides what
        // happens. A skipped block therefore cannot hold other directives: a nested #if lands in
        // the unknown-command branch and returns -1, which ends parsing.
        int directivePos = source.IndexOf("\n#", pos);
        if (directivePos < 0)
        {
            // With no directive left, the block is kept as if the condition had held.
            Debug.LogWarningFormat("No #endif found {0}", new object[]
            {
                MenuItem.DescribeCurrentItem()
            });
            return nextLine;
        }
        pos = directivePos + 1;
        token = Helpers.ReadKeyword(source, ref pos);
        if (token == "#endif" || token == "#else")
        {
            // Either directive ends the skipped branch; the lines after #else then run, and
            // reaching #else later in a kept branch is handled by ProcessPreprocessor.
            return Helpers.NextLine(source, directivePos + 1);
        }
        if (token == "#elif")
        {
            // #elif is evaluated in the same way from the directive's position, and its kept
            // branch starts on the line after it.
            return this.SkipIfBlock(source, ref pos, Helpers.NextLine(source, directivePos + 1), false);
        }
        if (token == "#elifnot")
        {
            return this.SkipIfBlock(source, ref pos, Helpers.NextLine(source, directivePos + 1), true);
        }
        Debug.LogWarningFormat("Warning: Unknown preprocessor command{0}", new object[]
        {
            MenuItem.DescribeCurrentItem()
        });
        return -1;
    }
    /// <summary>
    /// Returns null for a line it handled and otherwise hands the line's first keyword back to
    /// ParseMenuScript. #if and #ifnot may move nextLine past a skipped block. A lone #endif needs
    /// nothing.
    /// </summary>
    public string ProcessPreprocessor(string source, ref int pos, ref int nextLine)
    {
        string directive = Helpers.ReadKeyword(source, ref pos);
        if (directive == "#if")
        {
            nextLine = this.SkipIfBlock(source, ref pos, nextLine, false);
        }
        else if (directive == "#ifnot")
        {
            nextLine = this.SkipIfBlock(source, ref pos, nextLine, true);
        }
        else
        {
            if (!(directive == "#else"))
            {
                if (directive == "#endif")
                {
                    return null;
                }
                return directive;
            }
            else
            {
                // #else is only reached when the previous branch was kept, so parsing jumps to the
                // line after the next '#endif'. If none exists, IndexOf's -1 becomes nextLine and
                // ends the parse.
                nextLine = source.IndexOf("\n#endif", pos);
                if (nextLine >= 0)
                {
                    nextLine++;
                }
                else
                {
                    Debug.LogWarningFormat("Warning: no '#endif' after '#else' in menu {0}", Name);
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns 0 when the file cannot be read and 1 after a file is handled, including a locked
    /// file that is not parsed. In macro mode (isMacro) path holds the source text itself and pos
    /// the line to start from. There it returns the line after 'loopend', or LoopEndMissing when
    /// the text runs out. The main loop reads one line at a time and dispatches on its keyword;
    /// handlers may move pos or nextLine to consume more text.
    /// </summary>
    public int ParseMenuScript(string path, int depth = 0, bool isMacro = false, LoadFlags flags = 0, int pos = 0)
    {
        string source = null;
        string previousPath = Menu.CurrentSourcePath;
        if (!isMacro)
        {
            string fullPath = string.Empty;
            // Looks in MenuFolder first and then, if one is set, in ExtraMenuFolder; only the
            // file-name part of path is used, and path becomes the full path that was found.
            for (int i = 0; i < 2; i++)
            {
                if (i != 0 && MenuSystem.ExtraMenuFolder == null)
                {
                    break;
                }
                fullPath = ((i != 0) ? MenuSystem.ExtraMenuFolder : MenuSystem.MenuFolder) + DataFile.GetFileName(path);
                source = DataFile.ReadTextFile(fullPath);
                if (source != null)
                {
                    path = fullPath;
                    break;
                }
            }
            if (source == null) return 0;
            // Only the top-level file is recorded for LoadMenu's change check; includes do not
            // overwrite it.
            if (depth == 0) { SourcePath = DataFile.CurrentPath; SourceTimestamp = DataFile.CurrentFileTime; SourceLength = source.Length; }
            // A file starting with either marker is only flagged as locked (hzo) and reported as
            // opened, without being parsed.
            if (Helpers.MatchesAt(source, "TooDc") || Helpers.MatchesAt(source, "TooDCeX"))
            {
                gep |= MenuFlags.hzo;
                return 1;
            }
            source = Helpers.CleanText(source);
            if (source.Length == 0)
            {
                return 1;
            }
            // These statics give warning messages their menu and item context and give includes
            // their own path for the duration of this call.
            MenuItem.CurrentMenu = this;
            MenuItem.CurrentItem = null;
            Menu.CurrentSourcePath = path;
        }
        else
        {
            source = path;
        }
        // nextLine is computed before each line is handled, so a handler can overwrite it to skip
        // a block (preprocessor), to resume after a multi-line item (Item) or to move past a loop
        // body (LoopMacro).
        int nextLine = pos;
        for (;;)
        {
            pos = nextLine;
            nextLine = Helpers.NextLine(source, pos);
            // A negative position ends the loop; it comes from the end of the text, from a failed
            // directive or from a missing LoopEnd.
            if (pos < 0)
            {
                break;
            }
            string keyword = this.ProcessPreprocessor(source, ref pos, ref nextLine);
            if (keyword == null)
            {
                continue;
            }
            if (keyword == "include")
            {
                // Includes, the GetFullVersion file and loop passes all add one level, and all of
                // them share this limit of 10.
                if (depth >= 10)
                {
                    Debug.LogWarning("Warning: too much include file depth !! (Max = 10)\n");
                    Assert.Check(false);
                    continue;
                }
                keyword = Helpers.ReadToken(source, ref pos);
                if (keyword.Length <= 0)
                {
                    Debug.LogWarningFormat("Warning: no file name specified after Include in menu '{0}' ?!?\n", Name);
                    continue;
                }
                // path is reassigned, so a later include or the final CheckFullVersion in this
                // call starts from the included file's path.
                path = DataFile.ReplaceFileName(path, keyword);
                if (this.ParseMenuScript(path, depth + 1, false, 0, 0) == 0)
                {
                    Debug.LogWarningFormat("Warning: can't open include file '{0}' in menu '{1}' ?!?\n", path, Name);
                    continue;
                }
                continue;
            }
            else
            {
                if (keyword == "break")
                {
                    Debug.LogWarningFormat("Break from '{0}'{1} [For Debugging]\n", keyword, MenuItem.DescribeCurrentItem());
                    continue;
                }
                if (keyword == "def")
                {
                    pos = this.ParseVariableCommand(source, pos, false);
                    continue;
                }
                if (keyword == "add")
                {
                    pos = this.ParseVariableCommand(source, pos, true);
                    continue;
                }
                if (keyword == "rungame")
                {
                    gep |= MenuFlags.hzh;
                    continue;
                }
                if (keyword == "onlyinputfrommouse")
                {
                    gep |= MenuFlags.hzi;
                    continue;
                }
                if (keyword == "defaultfontjustifies")
                {
                    MenuSystem.FlagUnused = true;
                    continue;
                }
                if (keyword == "nevergetfullversion")
                {
                    MenuSystem.hit = true;
                    continue;
                }
                // Releases the previous images and clears the scene and color first, so a second
                // Background line replaces the first rather than mixing with it. The form is:
                // Background [#3d | #scene name] then #previousmenu, #game [image], #none or an
                // image, then optional rect, hex color, 'Rounded' and, for #game only, an
                // alternate image. '.' skips a field.
                if (keyword == "background")
                {
                    if (this.BackgroundImage != null)
                    {
                        this.BackgroundImage.Release();
                        this.BackgroundImage = null;
                    }
                    if (this.BackgroundImageAlt != null)
                    {
                        this.BackgroundImageAlt.Release();
                        this.BackgroundImageAlt = null;
                    }
                    this.SceneName = null;
                    keyword = Helpers.ReadToken(source, ref pos);
                    string lower = keyword.ToLower();
                    this.BackgroundColor = Color.white;
                    if (lower == "#3d")
                    {
                        // hzp makes the image load for 3D use and makes Draw take the Background3D
                        // path.
                        gep |= MenuFlags.hzp;
                        keyword = Helpers.ReadToken(source, ref pos);
                        lower = keyword.ToLower();
                    }
                    else if (lower == "#scene")
                    {
                        SceneName = Helpers.ReadToken(source, ref pos);
                        keyword = Helpers.ReadToken(source, ref pos);
                        lower = keyword.ToLower();
                    }
                    if (keyword.Length <= 0)
                    {
                        Debug.LogWarningFormat("Warning: nothing specified after 'Background' in menu '{0}'\n", Name);
                        continue;
                    }
                    bool hasImage = false;
                    bool isGame = false;
                    if (lower == "#previousmenu")
                    {
                        this.HideBackground = false;
                        gep |= MenuFlags.hzd;
                    }
                    else if (lower == "#game")
                    {
                        this.HideBackground = false;
                        gep |= (MenuFlags.hzg | MenuFlags.hzd);
                        isGame = true;
                        keyword = Helpers.ReadToken(source, ref pos);
                        hasImage = (keyword.Length != 0);
                    }
                    else if (lower == "#none")
                    {
                        this.HideBackground = true;
                    }
                    else
                    {
                        hasImage = true;
                    }
                    // A plain image name, or #game followed by a name, goes on to read the
                    // optional fields.
                    if (hasImage)
                    {
                        string imageName = keyword;
                        // Reads ahead on a copy so that, if a rect follows, ParseRect can read the
                        // same first number from the original pos.
                        int peekPos = pos;
                        keyword = Helpers.ReadToken(source, ref peekPos);
                        if (keyword.Length > 0)
                        {
                            gep |= MenuFlags.hzd;
                            if (keyword != ".")
                            {
                                // The rect is read as x, y, width and height.
                                pos = this.ParseRect(source, pos, ref this.BackgroundRect, "Background", Name, true);
                                this.HideBackground = false;
                            }
                            else
                            {
                                // '.' keeps the current BackgroundRect and only consumes the
                                // placeholder.
                                pos = peekPos;
                            }
                            keyword = Helpers.ReadToken(source, ref pos);
                            if (keyword.Length > 0)
                            {
                                if (keyword != ".")
                                {
                                    this.BackgroundColor = ParseHexColor(keyword);
                                }
                                keyword = Helpers.ReadToken(source, ref pos);
                                if (keyword.Length > 0)
                                {
                                    if (!(keyword == "."))
                                    {
                                        if (keyword.Equals("Rounded", StringComparison.OrdinalIgnoreCase))
                                        {
                                            gep |= MenuFlags.hzf;
                                        }
                                        else
                                        {
                                            Debug.LogWarningFormat("Warning: unknown parameter '{0}' specified after 'Background' in menu '{1}'\n", keyword, Name);
                                        }
                                    }
                                    // The alternate image can only follow the Rounded field, so it
                                    // needs '.' placeholders before it, e.g. 'Background #game
                                    // Main.png . . . Alt.png'.
                                    if (isGame)
                                    {
                                        keyword = Helpers.ReadToken(source, ref pos);
                                        if (keyword.Length > 0)
                                        {
                                            this.BackgroundImageAlt = Drawable.dif(keyword, true, false);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no fields after the image, it fills the whole screen. The width
                            // depends on hzm, so WideScreen must come before Background to get
                            // 1280 instead of 960.
                            this.BackgroundRect = new Rect(0f, 0f, ((this.gep & MenuFlags.hzm) != 0) ? 1280f : 960f, 720f);
                            // hzq marks the full-screen default; with hzg, Draw then stretches the
                            // graphic over the current clip rect.
                            gep |= MenuFlags.hzq;
                            if (!isGame)
                            {
                                this.HideBackground = true;
                            }
                        }
                        // '.' as the image name sets the fields above without loading any image.
                        if (imageName != ".")
                        {
                            this.BackgroundImage = Drawable.dif(imageName, true, (this.gep & MenuFlags.hzp) != 0);
                        }
                        // The same dic() test makes Update3DBackground build its 9-cell mesh.
                        if ((this.BackgroundImage != null && this.BackgroundImage.dic()) || (this.BackgroundImageAlt != null && this.BackgroundImageAlt.dic()))
                        {
                            gep |= MenuFlags.hzf;
                        }
                    }
                    continue;
                }
                else if (keyword == "cursorzone")
                {
                    // CursorZone gives corners (left, top, right, bottom), which ParseRect turns
                    // into a size; the rect is global to MenuSystem, so the last menu to set it
                    // wins.
                    pos = this.ParseRect(source, pos, ref MenuSystem.CursorRect, keyword, this.Name, false);
                    continue;
                }
                else if (keyword == "imageselected")
                {
                    // Only the first ImageSelected across all menus is used; later ones just log a
                    // warning.
                    if (MenuSystem.CursorSprite != null)
                    {
                        Debug.LogWarningFormat("Warning: 'ImageSelected' globally specified more than 1 time (from menu '{0}')\n", Name);
                        continue;
                    }
                    keyword = Helpers.ReadToken(source, ref pos);
                    MenuSystem.CursorSprite = Drawable.dif(keyword, true, false);
                    continue;
                }
                else if (keyword == "item")
                {
                    // Each item starts from the Default font (slot 0) as it stands when the Item
                    // line is reached. ParseItem returns where parsing should resume, which may be
                    // several lines on, so nextLine is set to it.
                    MenuItem item = this.CreateItem(flags);
                    item.ItemNumber = this.ItemTotal;
                    item.Display.Layout.CopyFrom(Menu.Fonts[0]);
                    item.Display.Style = Menu.Fonts[0].Font;
                    item.Display.Background = ((Menu.Fonts[0].RendererName.Length > 0) ? Drawable.dif(Menu.Fonts[0].RendererName, true, false) : null);
                    item.Display.Name = Helpers.ReadToken(source, ref pos);
                    nextLine = (pos = item.ParseItem(source, pos, this));
                    // The first item that has actions becomes the initial selection.
                    if (this.ActiveItems[0] == null && item.ActionCount != 0)
                    {
                        this.ActiveItems[0] = item;
                        this.FirstItemIndex = this.ItemTotal;
                    }
                    Menu.ItemCount++;
                    this.ItemTotal++;
                    MenuSystem.Instance.OnMenuChanged(this);
                    continue;
                }
                else if (keyword == "font")
                {
                    // Form: Font name shader width height color bgcolor [options]. Parsing stops
                    // at the first missing required field and logs which one is missing. The color
                    // sets both TextColor and OutlineColor, and bgcolor sets ShadowColor.
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length <= 0)
                    {
                        Debug.LogWarningFormat("Warning: no name specified after keyword 'Font' in menu '{0}'\n", Name);
                        continue;
                    }
                    // Redefining a font reuses its entry; only Default and Selected are redefined
                    // without an info message.
                    TextSettings font = this.FindFont(keyword);
                    if (font == null)
                    {
                        if (Menu.FontCount >= MaxFonts)
                        {
                            Debug.LogWarningFormat("Warning: too much fonts defined in menu '{0}' (Max = {1:D})\n", this.Name, MaxFonts);
                            continue;
                        }
                        font = Menu.Fonts[Menu.FontCount++];
                    }
                    else if (!keyword.Equals("Default", StringComparison.OrdinalIgnoreCase) && !keyword.Equals("Selected", StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogFormat("Info: font '{0}' defined more than once in menu '{1}'\n", font.Text, this.Name);
                    }
                    if (font == null)
                    {
                        continue;
                    }
                    // Every other font starts as a copy of Default as it stands at that point, so
                    // Default must be set before fonts that should inherit from it. Redefining
                    // Default instead puts back fixed values: the RectangleBlend renderer, custom
                    // wrap, line height 1.15 and MaxSize 3.
                    if (font != Menu.Fonts[0])
                    {
                        font.CopyFrom(Menu.Fonts[0]);
                    }
                    else
                    {
                        font.RendererName = "RectangleBlend";
                        font.icx = TextStyle.TextWrap.Custom;
                        font.LineHeight = 1.15f;
                        font.MaxSize = 3f;
                    }
                    font.Text = keyword;
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length > 0)
                    {
                        font.Font = MenuSystem.GetOrCreateFont(keyword);
                        keyword = Helpers.ReadToken(source, ref pos);
                        if (keyword.Length > 0)
                        {
                            font.ico = this.EvalFloat(keyword);
                            keyword = Helpers.ReadToken(source, ref pos);
                            if (keyword.Length > 0)
                            {
                                font.BaseSize = this.EvalFloat(keyword);
                                keyword = Helpers.ReadToken(source, ref pos);
                                if (keyword.Length > 0)
                                {
                                    font.OutlineColor = (font.TextColor = ParseColorNumber(keyword));
                                    keyword = Helpers.ReadToken(source, ref pos);
                                    if (keyword.Length > 0)
                                    {
                                        // The first Center, Left or Right sets the horizontal
                                        // alignment (icv). After that, Center, Up/Top or
                                        // Down/Bottom set the vertical alignment (icw). A vertical
                                        // word before any horizontal word, or Left/Right after it,
                                        // is taken as a renderer name.
                                        bool alignSet = false;
                                        font.ShadowColor = ParseColorNumber(keyword);
                                        for (;;)
                                        {
                                            keyword = Helpers.ReadToken(source, ref pos);
                                            if (keyword.Length == 0)
                                            {
                                                break;
                                            }
                                            bool isRenderer = false;
                                            // Exact option names are tested before the prefix
                                            // forms below.
                                            if (keyword.Equals("NoSymbolSelected", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.Shadowed = true;
                                            }
                                            else if (keyword.Equals("NoAutoShrink", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.Enabled = false;
                                            }
                                            else if (keyword.Equals("#NoBg", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // #NoBg moves the background color into
                                                // OutlineColor, makes the shadow transparent and
                                                // removes the renderer.
                                                font.OutlineColor = font.ShadowColor;
                                                font.ShadowColor = CustomGui.es_Color_Transparent;
                                                font.RendererName = string.Empty;
                                                font.icx = TextStyle.TextWrap.None;
                                            }
                                            else if (keyword.Equals("Pad", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Pad reads every remaining token on the line as
                                                // padding, so it must come last.
                                                pos = this.ParsePadding(source, pos, font, font.Text);
                                            }
                                            else if (keyword.Equals("ImgColor", StringComparison.OrdinalIgnoreCase))
                                            {
                                                keyword = Helpers.ReadToken(source, ref pos);
                                                font.OutlineColor = ParseColorNumber(keyword);
                                            }
                                            else if (keyword.Equals("PropWidth", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.gep &= ~TextStyle.TextFlags.icm;
                                            }
                                            else if (Helpers.StartsWithIgnoreCase(keyword, "FixedWidth"))
                                            {
                                                font.gep |= TextStyle.TextFlags.icm;
                                                float fixedWidth = this.EvalFloat(keyword.Substring("FixedWidth".Length));
                                                if (fixedWidth != 0f)
                                                {
                                                    font.MaxWidth = fixedWidth;
                                                }
                                            }
                                            else if (Helpers.StartsWithIgnoreCase(keyword, "AS"))
                                            {
                                                font.MaxSize = this.EvalFloat(keyword.Substring(2));
                                            }
                                            else if (Helpers.StartsWithIgnoreCase(keyword, "LH"))
                                            {
                                                font.LineHeight = this.EvalFloat(keyword.Substring(2));
                                            }
                                            else if (Helpers.StartsWithIgnoreCase(keyword, "Shadow"))
                                            {
                                                // 'Shadow' alone gives an offset of 0.085; 'Shadow2'
                                                // multiplies it by 2, giving 0.17.
                                                font.Offset = 0.085f;
                                                if (keyword.Length > 6)
                                                {
                                                    font.Offset *= this.EvalFloat(keyword.Substring(6));
                                                }
                                            }
                                            else if (!alignSet)
                                            {
                                                if (keyword.Equals("Center", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    font.icv = CustomGui.TextAlign.Center;
                                                }
                                                else if (keyword.Equals("Left", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    font.icv = CustomGui.TextAlign.zs;
                                                }
                                                else if (keyword.Equals("Right", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    font.icv = CustomGui.TextAlign.End;
                                                }
                                                else
                                                {
                                                    isRenderer = true;
                                                }
                                                if (!isRenderer)
                                                {
                                                    alignSet = true;
                                                }
                                            }
                                            else if (keyword.Equals("Center", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.icw = CustomGui.TextAlign.Center;
                                            }
                                            else if (keyword.Equals("Up", StringComparison.OrdinalIgnoreCase) || keyword.Equals("Top", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.icw = CustomGui.TextAlign.zs;
                                            }
                                            else if (keyword.Equals("Down", StringComparison.OrdinalIgnoreCase) || keyword.Equals("Bottom", StringComparison.OrdinalIgnoreCase))
                                            {
                                                font.icw = CustomGui.TextAlign.End;
                                            }
                                            else
                                            {
                                                isRenderer = true;
                                            }
                                            // An unrecognized word becomes the renderer and
                                            // switches wrapping to Custom.
                                            if (isRenderer)
                                            {
                                                font.RendererName = keyword;
                                                font.icx = TextStyle.TextWrap.Custom;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogWarningFormat("Warning: no background color specified for 'Font {0}' in menu '{1}'\n", font.Text, Name);
                                    }
                                }
                                else
                                {
                                    Debug.LogWarningFormat("Warning: no color specified for 'Font {0}' in menu '{1}'\n", font.Text, Name);
                                }
                            }
                            else
                            {
                                Debug.LogWarningFormat("Warning: no height specified for 'Font {0}' in menu '{1}'\n", font.Text, Name);
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("Warning: no width specified for 'Font {0}' in menu '{1}'\n", font.Text, Name);
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("Warning: no shader specified for 'Font {0}' in menu '{1}'\n", font.Text, Name);
                    }
                    // A font named Font3D is also copied into MenuSystem.ItemSettingsB and becomes
                    // the active font; the icn bit records that this happened so a second Font3D
                    // is reported.
                    if (!font.Text.Equals("Font3D", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if ((MenuSystem.ItemSettingsB.gep & TextStyle.TextFlags.icn) != 0)
                    {
                        Debug.LogWarningFormat("Warning: '{0}' specified more than once (in {1})\n", font.Text, Name);
                    }
                    MenuSystem.ActiveFont = font.Font;
                    MenuSystem.ItemSettingsB.CopyFrom(font);
                    MenuSystem.ItemSettingsB.gep |= TextStyle.TextFlags.icn;
                    MenuSystem.ItemSettingsB.gkt = TextStyle.TextAlignment.icg;
                    continue;
                }
                else if (keyword == "fontsize")
                {
                    // Form: FontSize name width height, for a font that already exists; a trailing
                    // token is read and ignored.
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length <= 0)
                    {
                        Debug.LogWarningFormat("Warning: no name specified after keyword 'FontSize' in menu '{0}'\n", Name);
                        continue;
                    }
                    TextSettings sizedFont = this.FindFont(keyword);
                    if (sizedFont == null)
                    {
                        Debug.LogWarningFormat("Warning: Font '{0}' specified after 'FontSize' doesn't exist in menu '{1}'\n", keyword, Name);
                        continue;
                    }
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length == 0)
                    {
                        Debug.LogWarningFormat("Warning: no width specified for 'Font {0}' in menu '{1}'\n", sizedFont.Text, Name);
                        continue;
                    }
                    sizedFont.ico = this.EvalFloat(keyword);
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length == 0)
                    {
                        Debug.LogWarningFormat("Warning: no height specified for 'Font {0}' in menu '{1}'\n", sizedFont.Text, Name);
                        continue;
                    }
                    sizedFont.BaseSize = this.EvalFloat(keyword);
                    keyword = Helpers.ReadToken(source, ref pos);
                    continue;
                }
                else if (keyword == "fontcolor")
                {
                    // Form: FontColor name text [bg [outline]], for a font that already exists;
                    // '.' keeps a color.
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length <= 0)
                    {
                        Debug.LogWarningFormat("Warning: no name specified after keyword 'FontColor' in menu '{0}'\n", Name);
                        continue;
                    }
                    TextSettings coloredFont = this.FindFont(keyword);
                    if (coloredFont == null)
                    {
                        Debug.LogWarningFormat("Warning: Font '{0}' specified after 'FontColor' doesn't exist in menu '{1}'\n", keyword, Name);
                        continue;
                    }
                    bool hasOutlineColor = false;
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword != ".")
                    {
                        coloredFont.TextColor = ParseColorNumber(keyword);
                    }
                    keyword = Helpers.ReadToken(source, ref pos);
                    if (keyword.Length > 0)
                    {
                        if (keyword != ".")
                        {
                            coloredFont.ShadowColor = ParseColorNumber(keyword);
                        }
                        keyword = Helpers.ReadToken(source, ref pos);
                        if (keyword.Length > 0)
                        {
                            if (keyword != ".")
                            {
                                coloredFont.OutlineColor = ParseColorNumber(keyword);
                            }
                            hasOutlineColor = true;
                        }
                    }
                    // Without an outline field, OutlineColor follows the text color, as it does on
                    // a Font line.
                    if (!hasOutlineColor)
                    {
                        coloredFont.OutlineColor = coloredFont.TextColor;
                        continue;
                    }
                    continue;
                }
                else if (keyword == "blockrant")
                {
                    gep |= MenuFlags.hyy;
                    continue;
                }
                else if (keyword == "rantprevious")
                {
                    gep |= MenuFlags.hzb;
                    continue;
                }
                else if (keyword == "allowpreview")
                {
                    gep |= MenuFlags.hza;
                    continue;
                }
                else if (keyword == "camnorotation")
                {
                    gep |= MenuFlags.hzc;
                    continue;
                }
                else if (keyword == "getfullversion")
                {
                    // Runs the GetFullVersion check here and sets hzd, so the check at the end of
                    // the top-level parse does not run a second time.
                    pos = this.CheckFullVersion(flags, path, depth, source, pos);
                    gep |= MenuFlags.hzd;
                }
                else
                {
                    if (keyword == "nogetfullversion")
                    {
                        gep |= MenuFlags.hzd;
                        continue;
                    }
                    if (keyword == "selectsymbolscale")
                    {
                        keyword = Helpers.ReadToken(source, ref pos);
                        this.SelectSymbolScale = this.EvalFloat(keyword);
                        continue;
                    }
                    else if (keyword == "silentmode")
                    {
                        gep |= MenuFlags.hzk;
                        continue;
                    }
                    else if (keyword == "shrinkto")
                    {
                        keyword = Helpers.ReadToken(source, ref pos);
                        if (keyword.Length <= 0)
                        {
                            Debug.LogWarningFormat("Warning: no LeftX specified after keyword 'ShrinkTo' in menu '{0}'\n", Name);
                            continue;
                        }
                        this.ShrinkLeft = this.EvalFloat(keyword);
                        keyword = Helpers.ReadToken(source, ref pos);
                        if (keyword.Length <= 0)
                        {
                            Debug.LogWarningFormat("Warning: no RightX specified after keyword 'ShrinkTo' in menu '{0}'\n", Name);
                            continue;
                        }
                        this.ShrinkRight = this.EvalFloat(keyword);
                        keyword = Helpers.ReadToken(source, ref pos);
                        continue;
                    }
                    else if (keyword == "loopmacro")
                    {
                        keyword = Helpers.ReadToken(source, ref pos);
                        // The body is the lines after LoopMacro up to LoopEnd. It is parsed
                        // loopCount times in macro mode from the same start, so passes differ only
                        // through variable state such as an 'add' inside the body. After the last
                        // pass nextLine is the line after LoopEnd, so this loop resumes there.
                        // Example: 'def i 0', then 'LoopMacro 3' with 'add i 1', an Item line and
                        // 'LoopEnd', parses the item three times with i at 1, 2 and 3.
                        int loopCount = (int)this.EvalNumber(keyword);
                        int loopStart = nextLine;
                        for (int iteration = 0; iteration < loopCount; iteration++)
                        {
                            nextLine = this.ParseMenuScript(source, depth + 1, true, 0, loopStart);
                        }
                        // A missing LoopEnd is reported and -1 ends the outer parse.
                        if (nextLine == LoopEndMissing)
                        {
                            Debug.LogWarningFormat("Warning: 'LoopEnd' not found in menu '{0}' after 'LoopMacro'\n", this.Name);
                            nextLine = -1;
                            continue;
                        }
                        continue;
                    }
                    else
                    {
                        if (keyword == "loopend")
                        {
                            // Ends a macro pass and gives LoopMacro the position after this line.
                            return nextLine;
                        }
                        if (keyword == "menuenterparam")
                        {
                            keyword = Helpers.ReadToken(source, ref pos);
                            if (keyword.Length > 0)
                            {
                                this.MenuEnterParam = Helpers.ParseLeadingInt(keyword, 0);
                                continue;
                            }
                            Debug.LogWarningFormat("Warning: no number specified after keyword 'MenuEnterParam' in menu '{0}'\n", Name);
                            continue;
                        }
                        else if (keyword == "widescreen")
                        {
                            // WideScreen, FullScreen and FitScreen leave at most one of hzm and
                            // hzn set; FullScreen clears both.
                            gep |= MenuFlags.hzm;
                            gep &= ~MenuFlags.hzn;
                            continue;
                        }
                        else if (keyword == "fullscreen")
                        {
                            gep &= ~MenuFlags.hzm;
                            gep &= ~MenuFlags.hzn;
                            continue;
                        }
                        else if (keyword == "fitscreen")
                        {
                            gep &= ~MenuFlags.hzm;
                            gep |= MenuFlags.hzn;
                            continue;
                        }
                        else if (keyword == "forcemusic")
                        {
                            keyword = Helpers.ReadToken(source, ref pos);
                            // Only the leading integer of the token is used, cast straight to a
                            // MusicId.
                            this.ian = (MusicId)Helpers.ParseLeadingInt(keyword, 0);
                            continue;
                        }
                        Debug.LogWarningFormat("Warning: Unknown global keyword '{0}' in menu '{1}'\n", keyword, Name);
                        continue;
                    }
                }
            }
        }
        // Only the top-level file runs the GetFullVersion check, and only if no keyword set hzd.
        if (depth == 0 && (gep & MenuFlags.hzd) == 0) this.CheckFullVersion(flags, path);
        // Macro passes never changed CurrentSourcePath, so only file parses restore it.
        if (!isMacro)
        {
            Menu.CurrentSourcePath = previousPath;
            return 1;
        }
        return LoopEndMissing;
    }
    /// <summary>
    /// Copies the item in slot source (filled from Items[0] if empty) into slot, and recurses into
    /// that item's SubMenu with this menu as parent, so every nested menu gets the same selection.
    /// With apply false nothing changes: the result is true only if every level already matches.
    /// With apply true it returns whether any level changed, and for gwm the deepest menu publishes
    /// its item to MenuSystem.
    /// </summary>
    public bool SetActiveItem(ActivationSlot slot, bool apply, ActivationSlot source = ActivationSlot.gwn, Menu parent = null)
    {
        bool changed = false;
        if (this.ActiveItems[(int)source] == null)
        {
            // A menu with no Items yet cannot take a selection.
            if (this.Items == null) return changed;
            this.ActiveItems[(int)source] = this.Items[0];
        }
        if (this.ActiveItems[(int)slot] != this.ActiveItems[(int)source])
        {
            if (!apply)
            {
                return false;
            }
            this.ActiveItems[(int)slot] = this.ActiveItems[(int)source];
            // FirstItemIndex follows the gwm slot, as the assert below checks.
            if (slot == ActivationSlot.gwm)
            {
                this.FirstItemIndex = this.ActiveItems[(int)slot].ItemNumber;
            }
            changed = true;
        }
        Assert.Check(slot != ActivationSlot.gwm || this.FirstItemIndex == this.ActiveItems[(int)slot].ItemNumber);
        if (apply)
        {
            this.SubMenus[(int)slot] = parent;
        }
        if (this.ActiveItems[(int)slot].SubMenu == null)
        {
            if (apply)
            {
                if (slot == ActivationSlot.gwm)
                {
                    MenuSystem.TraversalMenu = this;
                    MenuSystem.CurrentItem = this.ActiveItems[(int)slot];
                    MenuSystem.RefreshHoverCursor();
                }
                return changed;
            }
            return true;
        }
        else
        {
            return changed | this.ActiveItems[(int)slot].SubMenu.SetActiveItem(slot, apply, source, this);
        }
    }
    /// <summary>
    /// Reloads or loads this menu's script. With hyu the name comes from Name and the reload runs
    /// once per LoadGeneration; otherwise Name comes from fileName. It then resets the menu, the
    /// font table and the local variables, parses the script and builds the Items and Actions
    /// arrays from the backward lists created during parsing.
    /// </summary>
    public void LoadMenu(string fileName, LoadFlags flags = 0)
    {
        if ((flags & LoadFlags.hyu) != 0)
        {
            if (this.LoadedGeneration == Menu.LoadGeneration)
            {
                return;
            }
            this.LoadedGeneration = Menu.LoadGeneration;
            fileName = DataFile.EnsureExtension(this.Name, ".menu");
        }
        else
        {
            this.Name = DataFile.EnsureExtension(fileName, string.Empty);
        }
        string menuPath = MenuSystem.MenuFolder + fileName;
        // Sub-menus are reloaded first with the same flags. The call passes no file name, so it
        // relies on hyu to take each sub-menu's own Name.
        if ((flags & LoadFlags.hyw) != 0)
        {
            for (int i = 0; i < this.ItemTotal; i++)
            {
                MenuItem item = this.Items[i];
                if (item.gkt == MenuItem.ItemKind.hbr && item.SubMenu != null && item.SubMenu.LoadedGeneration != Menu.LoadGeneration)
                {
                    item.SubMenu.LoadMenu(null, flags);
                }
            }
        }
        // With hyx it returns unless the recorded file is newer than the recorded time and can be
        // read again. An unchanged length also adds hyv, so items are parsed into the existing
        // objects; editing "28" to "30" keeps the length, for example.
        if ((flags & LoadFlags.hyx) != 0)
        {
            bool changed = false;
            if (this.SourcePath != null && DataFile.GetLastWriteTime(this.SourcePath) > this.SourceTimestamp)
            {
                string text = DataFile.ReadAllText(this.SourcePath, false);
                if (text != null)
                {
                    if (text.Length == SourceLength) flags |= LoadFlags.hyv;
                    changed = true;
                }
            }
            if (!changed)
            {
                return;
            }
        }
        int previousTotal = this.ItemTotal;
        // Flags start again from nothing, except for the initial widescreen state.
        gep = (MenuSystem.InitialFlag ? MenuFlags.hzm : 0);
        MenuEnterParam = 5;
        if ((flags & LoadFlags.hyu) != 0)
        {
            Debug.LogFormat("Reloading menu '{0}'\n", Name);
            Unload();
        }
        else
        {
            // A first load has nothing to unload; it only clears slot 3 and the fallback scales.
            ActiveItems[3] = null;
            ArrayFactory.bxh<float>(FallbackScales);
        }
        // With hyv the previous Items array and selection stay, so CreateItem can reuse them.
        if ((flags & LoadFlags.hyv) == 0)
        {
            this.Items = null;
            this.ItemListHead = null;
            this.ActiveItems[0] = null;
        }
        this.ItemTotal = 0;
        this.SelectedFont = null;
        this.HideBackground = true;
        this.OverrideWidth = 0f;
        this.ReturnItem = null;
        this.ian = MusicId.ht;
        MenuSystem.CurrentMenu = this;
        MenuSystem.SetFocusedMenu(this);
        if (Menu.Fonts != null)
        {
            for (int j = 0; j < Menu.Fonts.Length; j++)
            {
                Menu.Fonts[j].ResetToDefaults();
            }
        }
        else
        {
            Menu.Fonts = ArrayFactory.CreateJoArray(MaxFonts);
        }
        // Default is rebuilt here before parsing, so every Item and Font in the script starts from
        // these values unless the script redefines Default first.
        TextSettings[] fonts = Menu.Fonts;
        fonts[0].Text = "Default";
        fonts[0].ico = 28f;
        fonts[0].BaseSize = 32f;
        // All three colors start white, then the shadow alone becomes transparent.
        fonts[0].TextColor = (fonts[0].OutlineColor = (fonts[0].ShadowColor = Color.white));
        fonts[0].ShadowColor = CustomGui.es_Color_Transparent;
        fonts[0].icv = CustomGui.TextAlign.Center;
        fonts[0].icw = CustomGui.TextAlign.zs;
        fonts[0].Font = CGameSys.m_DefaultFont;
        fonts[0].RendererName = "#white";
        // Local variables start empty for each menu; persistent '$' variables are kept.
        Menu.VariableCount = 0;
        Menu.LocalVariableMap.Clear();
        if (Menu.LocalVariables != null)
        {
            for (int k = 0; k < Menu.LocalVariables.Length; k++)
            {
                Menu.LocalVariables[k].ResetValue();
            }
        }
        else
        {
            Menu.LocalVariables = ArrayFactory.bwx<NumberVariable>(MaxVariables);
        }
        Menu.FontCount = 1;
        Menu.Fonts = fonts;
        if (this.ParseMenuScript(menuPath, 0, false, flags, 0) == 0)
        {
            Debug.LogWarningFormat("Warning: can't open menu file '{0}' ?!?\n", menuPath);
        }
        // Copies the backward lists into arrays in file order, filling the array from its end.
        // Items A, B, C give head C, so Items becomes [A, B, C]. Actions are chained the same way,
        // from LastAction through Next.
        if ((flags & LoadFlags.hyv) == 0)
        {
            this.Items = new MenuItem[this.ItemTotal];
            MenuItem item = this.ItemListHead;
            for (int k = 0; k < this.ItemTotal; k++)
            {
                this.Items[this.ItemTotal - 1 - k] = item;
                item.Actions = new MenuItem.ActionEntry[item.ActionCount];
                MenuItem.ActionEntry action = item.LastAction;
                for (int j = 0; j < item.ActionCount; j++)
                {
                    item.Actions[item.ActionCount - 1 - j] = action;
                    action = action.Next;
                }
                item = item.PreviousItem;
            }
        }
        else
        {
            // The in-place path expects the same item count as before and rebuilds only the
            // Actions arrays.
            Assert.Check(this.ItemTotal == previousTotal);
            for (int k = 0; k < this.ItemTotal; k++)
            {
                MenuItem item = this.Items[k];
                item.Actions = new MenuItem.ActionEntry[item.ActionCount];
                MenuItem.ActionEntry action = item.LastAction;
                for (int j = 0; j < item.ActionCount; j++)
                {
                    item.Actions[item.ActionCount - 1 - j] = action;
                    action = action.Next;
                }
            }
        }
        for (int j = 0; j < Menu.FontCount; j++)
        {
            if (fonts[j].Text.Equals("Selected", StringComparison.OrdinalIgnoreCase))
            {
                // A separate copy, so the reset of Fonts on the next load does not change it.
                this.SelectedFont = new TextSettings(fonts[j]);
                break;
            }
        }
        if ((flags & LoadFlags.hyu) != 0)
        {
            // After a reload, a selection that is missing or past the new item count falls back to
            // the first item.
            if (this.ActiveItems[0] == null || this.ActiveItems[0].ItemNumber >= this.ItemTotal)
            {
                this.ActiveItems[0] = this.Items[0];
            }
        }
    }
    /// <summary>
    /// Clears each item's content and releases both background images and the Selected font's
    /// renderer. It does not touch the Items array or the shared font table.
    /// </summary>
    public void Unload()
    {
        for (int i = 0; i < this.ItemTotal; i++)
        {
            this.Items[i].ClearContent();
        }
        this.ItemTotal = 0;
        if (this.BackgroundImage != null)
        {
            this.BackgroundImage.Release();
            this.BackgroundImage = null;
        }
        if (this.BackgroundImageAlt != null)
        {
            this.BackgroundImageAlt.Release();
            this.BackgroundImageAlt = null;
        }
        if (this.SelectedFont != null)
        {
            this.SelectedFont.ReleaseRenderer();
            this.SelectedFont = null;
        }
    }
    /// <summary>
    /// Shows this menu's background as a camera-facing quad on Background3D[layer]. Calling it for
    /// layer 0 first hides every other layer, forgets their owners when reset is set, and otherwise
    /// refreshes the 3D menu camera's visibility. If the menu has hzp and there is a graphic, the
    /// quad is placed, textured and shown. Otherwise a 3D background that was showing is hidden.
    /// </summary>
    public void Update3DBackground(int layer = 0, bool reset = false)
    {
        GameObject backgroundObject = CGameSys.m_pCurrent.m_Background3D[layer];
        Camera cameraBackground = CGameSys.m_pCurrent.m_CameraBackground;
        if (layer == 0)
        {
            for (int i = 1; i < CGameSys.m_pCurrent.m_Background3D.Length; i++)
            {
                CGameSys.m_pCurrent.m_Background3D[i].SetActive(false);
                if (reset)
                {
                    Menu.ThreeDBackgroundOwners[i] = null;
                }
            }
            if (!reset && CGameSys.m_pCurrent.m_CameraMenu3D != null)
            {
                CGameSys.m_VisibilityCameraMenu3D.Update();
            }
        }
        if ((this.gep & MenuFlags.hzp) != 0 && backgroundObject != null && cameraBackground != null)
        {
            Drawable graphic = this.GetBackgroundGraphic();
            if (graphic != null)
            {
                CustomGui.BeginScreen(GetScreenMode());
                // Converts the rect to screen pixels and then to units of screen height, measured
                // from the screen center. On a 1920x1080 screen a centered rect gets center (0,
                // 0), and a full-width rect gets width 1920/1080 ≈ 1.78.
                Rect rect = CustomGui.ToScreenRect(BackgroundRect);
                float invHeight = 1f / Screen.height;
                Vector2 center = rect.center;
                center.x = (center.x / Screen.width - 0.5f) * Screen.width * invHeight;
                center.y = center.y * invHeight - 0.5f;
                rect.width *= invHeight; rect.height *= invHeight;
                Transform transform = backgroundObject.transform;
                // At this distance, with the field of view converted from degrees to radians, one
                // unit fills the camera's height. Scaling position and size by the same depth
                // keeps the apparent size while layer 1 (9.9) sits in front of layer 0 (10).
                float distance = 0.5f / Mathf.Tan(cameraBackground.fieldOfView * 0.5f * 0.017453292f);
                float depth = 10f - layer * 0.1f;
                transform.position = cameraBackground.transform.position + new Vector3(center.x, -center.y, distance) * depth;
                center = rect.size;
                transform.localScale = new Vector3(center.x, center.y, 1f) * depth * 1.001f;
                MeshRenderer meshRenderer = backgroundObject.GetComponent<MeshRenderer>();
                Material material = meshRenderer.material;
                Material graphicMaterial = graphic.cvq;
                // Uses the graphic's own shader, or the Blend material from Resources when it has
                // none.
                material.shader = ((graphicMaterial != null) ? graphicMaterial.shader : (Resources.Load("Menu/Materials/Blend") as Material).shader);
                graphic.dik(material, this.BackgroundColor);
                Texture2D texture = graphic.dii();
                material.SetTexture(Drawable.hyb[0], texture);
                // Higher layers render later in the queue.
                material.renderQueue = 1000 + layer;
                MeshFilter meshFilter = backgroundObject.GetComponent<MeshFilter>();
                // A graphic that passes dic() gets a 4x4-vertex grid (9 cells) so its border keeps
                // a fixed size while the middle stretches; any other graphic uses the shared plain
                // quad.
                if (graphic.dic())
                {
                    Mesh mesh = meshFilter.mesh;
                    Vector3[] vertices;
                    Vector2[] uvs;
                    // A mesh still named like the starting quad is replaced once by a new grid
                    // named "9-cell-<layer>"; later calls reuse that mesh and only move its
                    // vertices.
                    if (Helpers.MatchesAt(mesh.name, "Quad"))
                    {
                        mesh = new Mesh();
                        vertices = new Vector3[16];
                        uvs = new Vector2[16];
                        int[] indices = new int[54];
                        int index = 0; int vertex = 0; int k;
                        // Each cell starting at vertex v becomes triangles (v, v+1, v+4) and (v+1,
                        // v+5, v+4). After every third cell v skips one more, past the last column
                        // of the row, so the 9 cells use the 16 vertices in 54 indices.
                        for (k = 0; k < 9; k++)
                        {
                            indices[index++] = vertex;
                            indices[index++] = vertex + 1;
                            indices[index++] = vertex + 4;
                            vertex++;
                            indices[index++] = vertex;
                            indices[index++] = vertex + 4;
                            indices[index++] = vertex + 3;
                            if ((k + 1) % 3 == 0)
                            {
                                vertex++;
                            }
                        }
                        index = 0;
                        // Fills an even grid over -0.5..0.5 with UVs 0..1; the loop below then
                        // moves the inner rows and columns.
                        while (index < 4)
                        {
                            float rowY = -0.5f + 1f * index / 3f;
                            float rowV = 0f + 1f * index / 3f;
                            for (k = 0; k < 4; k++)
                            {
                                vertices[index * 4 + k] = new Vector3(-0.5f + 1f * k / 3f, rowY, 0f);
                                uvs[index * 4 + k] = new Vector2(0f + 1f * k / 3f, rowV);
                            }
                            index++;
                        }
                        mesh.vertices = vertices;
                        mesh.uv = uvs;
                        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
                        mesh.name = "9-cell-" + layer;
                        meshFilter.mesh = mesh;
                    }
                    else
                    {
                        vertices = mesh.vertices;
                        uvs = mesh.uv;
                    }
                    Rect cellRect = new Rect();
                    Rect uvRect = new Rect();
                    // The border is hyj texels, scaled by hyk on the mesh and divided by the
                    // texture size for the UVs. With a mesh border of 16 and a rect height of 200,
                    // the rows become 0.08, 0.84 and 0.08 of the quad; with hyj 16 and a 64-texel
                    // texture, the UV rows become 0.25, 0.5 and 0.25.
                    float border = graphic.hyj * graphic.hyk;
                    float uvBorderX = graphic.hyj / texture.width;
                    float uvBorderY = graphic.hyj / texture.height;
                    cellRect.y = -0.5f; uvRect.y = 0f;
                    for (int i = 0; i < 4; i++)
                    {
                        // Each vertex takes the lower-left corner of its cell. The fourth row and
                        // column need no size, since only their position (the far edge at 0.5 or
                        // 1) is used.
                        switch (i)
                        {
                            case 0:
                            cellRect.height = border / this.BackgroundRect.height;
                            uvRect.height = uvBorderY;
                            break;
                            case 1:
                            cellRect.height = 1f - 2f * border / this.BackgroundRect.height;
                            uvRect.height = 1f - 2f * uvBorderY;
                            break;
                            case 2:
                            cellRect.height = border / this.BackgroundRect.height;
                            uvRect.height = uvBorderY;
                            break;
                        }
                        cellRect.x = -0.5f; uvRect.x = 0f;
                        for (int j = 0; j < 4; j++)
                        {
                            switch (j)
                            {
                                case 0:
                                cellRect.width = border / this.BackgroundRect.width;
                                uvRect.width = uvBorderX;
                                break;
                                case 1:
                                cellRect.width = 1f - 2f * border / this.BackgroundRect.width;
                                uvRect.width = 1f - 2f * uvBorderX;
                                break;
                                case 2:
                                cellRect.width = border / this.BackgroundRect.width;
                                uvRect.width = uvBorderX;
                                break;
                            }
                            vertices[i * 4 + j] = cellRect.position;
                            uvs[i * 4 + j] = uvRect.position;
                            cellRect.x += cellRect.width;
                            uvRect.x += uvRect.width;
                        }
                        cellRect.y += cellRect.height;
                        uvRect.y += uvRect.height;
                    }
                    mesh.vertices = vertices;
                    mesh.uv = uvs;
                }
                else
                {
                    meshFilter.mesh = CGameSys.m_Quad;
                }
                backgroundObject.SetActive(true);
                cameraBackground.gameObject.SetActive(true);
                Menu.ThreeDBackgroundActive = true;
                return;
            }
        }
        // Reached when nothing was shown: hide this layer and the camera, but only if a 3D
        // background was active.
        if (Menu.ThreeDBackgroundActive)
        {
            backgroundObject.SetActive(false);
            cameraBackground.gameObject.SetActive(false);
            Menu.ThreeDBackgroundActive = false;
        }
    }
    public Drawable GetBackgroundGraphic()
    {
        if (this.BackgroundImageAlt == null || MenuSystem.CanShowGui)
        {
            return this.BackgroundImage;
        }
        return this.BackgroundImageAlt;
    }
    /// <summary>
    /// Draws the background and then each item in order, stopping at the first item whose Draw
    /// returns false. If every item drew, it also draws the overlays. It returns true only when all
    /// items drew. The shrink bounds in CustomGui are changed only for the duration of the call and
    /// are restored before the overlays.
    /// </summary>
    public bool Draw(Vector2 offset, bool selected = false, bool visible = true, bool skipOverlay = false)
    {
        MenuSystem.SetFocusedMenu(this);
        if (visible) MenuSystem.UpdateMenuLayout(this, false);
        float shrinkLx = CustomGui.m_ShrinkLx;
        float shrinkRx = CustomGui.m_ShrinkRx;
        // The offset shifts custom shrink bounds but leaves the default 0..1280 bounds alone.
        // ShrinkTo 100 600 with offset.x 50 gives 150..650, while the default stays 0..1280.
        float shift = (offset.x != 0f && this.ShrinkLeft == 0f && this.ShrinkRight == 1280f) ? 0f : offset.x;
        CustomGui.m_ShrinkLx = this.ShrinkLeft + shift;
        CustomGui.m_ShrinkRx = this.ShrinkRight + shift;
        if ((this.gep & MenuFlags.hze) != 0)
        {
            this.ActiveItems[3] = null;
        }
        Drawable graphic = this.GetBackgroundGraphic();
        if (graphic != null && visible)
        {
            if ((this.gep & MenuFlags.hzp) == 0 || !Menu.ThreeDBackgroundActive)
            {
                // The full-screen default (hzg with hzq) is stretched over the current clip rect
                // unless the alternate image is showing or the layer is hlg; otherwise
                // BackgroundRect is used.
                if ((this.gep & MenuFlags.hzg) != 0 && (this.gep & MenuFlags.hzq) != 0 && graphic != this.BackgroundImageAlt && MenuSystem.hie != MenuLayer.hlg)
                {
                    graphic.Draw(CustomGui.m_CurrentScreen.ClipRect, this.BackgroundColor, null, false);
                }
                else
                {
                    graphic.Draw(this.BackgroundRect, this.BackgroundColor, null, false);
                }
            }
            else if (Menu.ThreeDBackgroundIndex < CGameSys.m_pCurrent.m_Background3D.Length)
            {
                if (Menu.ThreeDBackgroundIndex > 0 && this != Menu.ThreeDBackgroundOwners[Menu.ThreeDBackgroundIndex])
                {
                    Menu.ThreeDBackgroundOwners[Menu.ThreeDBackgroundIndex] = this;
                    this.Update3DBackground(Menu.ThreeDBackgroundIndex, false);
                }
                else
                {
                    GameObject backgroundObject = CGameSys.m_pCurrent.m_Background3D[Menu.ThreeDBackgroundIndex];
                    if (!backgroundObject.activeSelf)
                    {
                        CGameSys.m_pCurrent.m_Background3D[Menu.ThreeDBackgroundIndex].SetActive(true);
                    }
                    graphic.dik(backgroundObject.GetComponent<MeshRenderer>().material, this.BackgroundColor);
                }
                Menu.ThreeDBackgroundIndex++;
            }
        }
        int i;
        for (i = 0; i < this.ItemTotal; i++)
        {
            this.ActiveItems[1] = this.Items[i];
            this.ForceRedraw = selected;
            // Only the selected item (slot 0) of a selected menu is drawn highlighted.
            if (!this.ActiveItems[1].Draw(this, offset, this.ActiveItems[1] == this.ActiveItems[0] && selected, visible))
            {
                break;
            }
        }
        this.ActiveItems[1] = null;
        CustomGui.m_ShrinkLx = shrinkLx;
        CustomGui.m_ShrinkRx = shrinkRx;
        float screenWidth = MenuSystem.GetScreenWidth();
        // Overlays such as the tooltip, the held-item caption and the FPS item are drawn only when
        // every item drew and no child overlay (Previous) is present.
        if (i == this.ItemTotal && this.Previous == null && visible && !skipOverlay)
        {
            CustomGui.m_ShrinkLx = 0f;
            CustomGui.m_ShrinkRx = screenWidth;
            // The held-item flag is consumed each time: it is cleared here and the two cursor
            // captions are printed with ItemSettingsA, restoring the default font's style
            // afterwards.
            if (MenuSystem.ItemHeld)
            {
                GUIStyle previousStyle = MenuSystem.DefaultFont.Style;
                MenuSystem.ItemHeld = false;
                MenuSystem.DefaultFont.CopyFrom(MenuSystem.ItemSettingsA);
                MenuSystem.DefaultFont.Style = MenuSystem.LabelStyle;
                CustomGui.SetFont(MenuSystem.DefaultFont);
                CustomGui.SetTextPos(MenuSystem.CursorInfoA.Pos);
                CustomGui.Print(MenuSystem.CursorInfoA.fyc, false, false, 0f);
                CustomGui.SetTextPos(MenuSystem.CursorInfoB.Pos);
                CustomGui.Print(MenuSystem.CursorInfoB.fyc, false, false, 0f);
                MenuSystem.DefaultFont.Style = previousStyle;
            }
            // The first frame only promotes the pending item to ActiveEditor; it is drawn from the
            // next frame on, and only while it has text.
            if (MenuSystem.PendingItem != null && !MenuSystem.InputLocked)
            {
                if (MenuSystem.ActiveEditor == MenuSystem.PendingItem)
                {
                    MenuEntry entry = MenuSystem.PendingItem.Display;
                    bool hasText = false;
                    if (entry.Text != null)
                    {
                        if (entry.Text.Length > 0) hasText = true;
                    }
                    else if (entry.TextSource != null && (entry.TextSource.Code != null || (entry.TextSource.Texts[0] != null && entry.TextSource.Texts[0].Length > 0)))
                    {
                        hasText = true;
                    }
                    if (hasText)
                    {
                        // The tooltip starts at the mouse plus half the cursor size and flips left
                        // or up when it would pass the screen width or 720. Example: width 1280,
                        // mouse x 1200, half cursor 16 and size 150 give 1216, which is too far,
                        // so 1216 - 166 = 1050, and no padding is added on x.
                        Vector2 halfCursor = new Vector2(MenuSystem.CursorRect.width * 0.5f, MenuSystem.CursorRect.height * 0.5f);
                        entry.Offset = MenuSystem.VirtualMousePos + halfCursor;
                        entry.Style.CopyFrom(entry.Layout);
                        entry.Style.Renderer = entry.Background;
                        CustomGui.SetFont(entry.Style);
                        CustomGui.m_MaxPixelPerLine = entry.MaxWidth;
                        Vector2 size;
                        CustomGui.PrepareUpperText(out size, (entry.gep & MenuEntry.DisplayFlags.gda) != 0, entry.GetFormattedText());
                        // The size includes the frame padding, or the layout's left and top extra
                        // space, so the overflow check uses the full box.
                        if (entry.PrimaryFrame != null)
                        {
                            entry.PrimaryFrame.Extent = size;
                            size += entry.PrimaryFrame.Padding;
                        }
                        else
                        {
                            size.x += entry.Layout.Extra.Left;
                            size.y += entry.Layout.Extra.Top;
                        }
                        Vector2 frameFactor = new Vector2(1f, 1f);
                        if (entry.Offset.x + size.x > screenWidth)
                        {
                            entry.Offset.x -= size.x + halfCursor.x;
                            frameFactor.x = 0f;
                        }
                        if (entry.Offset.y + size.y > 720f)
                        {
                            entry.Offset.y -= size.y + halfCursor.y;
                            frameFactor.y = 0f;
                        }
                        if (entry.PrimaryFrame != null)
                        {
                            entry.Offset.x += entry.PrimaryFrame.Padding.x * frameFactor.x;
                            entry.Offset.y += entry.PrimaryFrame.Padding.y * frameFactor.y;
                        }
                        else
                        {
                            entry.Offset.x += entry.Layout.Extra.Left * frameFactor.x; entry.Offset.y += entry.Layout.Extra.Top * frameFactor.y;
                        }
                        MenuSystem.PendingItem.Draw(this, Vector2.zero, false, true);
                        CustomGui.m_MaxPixelPerLine = 0f;
                    }
                }
                else if (MenuSystem.ActiveEditor == null)
                {
                    MenuSystem.ActiveEditor = MenuSystem.PendingItem;
                }
            }
            if (MenuSystem.FpsItem != null)
            {
                MenuSystem.FpsItem.Draw(this, Vector2.zero, false, true);
            }
        }
        return i == this.ItemTotal;
    }
    /// <summary>
    /// Runs the enter handling for every item unless it is already running (hzj guards against
    /// re-entry). It first restores ReturnItem as the selection, then calls the MenuSystem hook for
    /// each item, runs the actions of items with hch, resets the action chain of hbr items and
    /// updates visibility. It returns false if any action chain returned false. IsRunning is set
    /// for the loop and restored afterwards.
    /// </summary>
    public bool OnEnter(bool onlyFlagged = false)
    {
        bool result = true;
        if ((this.gep & MenuFlags.hzj) != 0)
        {
            return result;
        }
        this.gep |= MenuFlags.hzj;
        bool wasRunning = MenuSystem.IsRunning;
        MenuSystem.SetFocusedMenu(this);
        if (this.ReturnItem != null)
        {
            this.ActiveItems[1] = this.ReturnItem;
            MenuSystem.TrySelectItem(ActivationSlot.gwm, true, ActivationSlot.gwn);
            Assert.Check(MenuSystem.CurrentItem == this.ReturnItem);
            Assert.Check(this.ActiveItems[0] == this.ReturnItem);
            this.FirstItemIndex = this.ReturnItem.ItemNumber;
        }
        MenuSystem.IsRunning = true;
        for (int i = 0; i < this.ItemTotal; i++)
        {
            this.ActiveItems[1] = this.Items[i];
            // && binds tighter than ||: an item is skipped when (it has hcz, a menu switch is
            // under way and this is the current menu) or (onlyFlagged is set and the item lacks
            // hdd).
            if ((this.ActiveItems[1].gep & MenuItem.ItemFlags.hcz) != 0 && MenuSystem.IsSwitchingMenu && this == MenuSystem.CurrentMenu || onlyFlagged && (this.ActiveItems[1].gep & MenuItem.ItemFlags.hdd) == 0)
            {
                continue;
            }
            MenuSystem.Instance.OnEnter(this, this.ActiveItems[1]);
            if ((this.ActiveItems[1].gep & MenuItem.ItemFlags.hch) != 0)
            {
                result &= MenuSystem.ExecuteItems(this.ActiveItems[1], ActivationSlot.gwl, 0, MenuItem.ItemFlags.hch | MenuItem.ItemFlags.hcy);
            }
            if (this.ActiveItems[1].gkt == MenuItem.ItemKind.hbr)
            {
                this.ActiveItems[1].ActionChain.SetDouble(0.0, 3);
            }
            this.ActiveItems[1].UpdateVisibility();
        }
        this.ActiveItems[1] = null;
        MenuSystem.IsRunning = wasRunning;
        this.gep &= ~MenuFlags.hzj;
        return result;
    }
    /// <summary>
    /// For each item without hdb, or for all items when force is set, it runs hda actions and exits
    /// the sub-menus of hbr items that are not hidden (hci). Focus returns to this menu after each
    /// sub-menu. Items with hco are then marked hci whatever their other flags. A forced exit also
    /// starts loading SceneName.
    /// </summary>
    public void OnExit(bool force = false)
    {
        bool wasRunning = MenuSystem.IsRunning;
        MenuSystem.SetFocusedMenu(this);
        MenuSystem.IsRunning = true;
        for (int i = 0; i < this.ItemTotal; i++)
        {
            this.ActiveItems[1] = this.Items[i];
            if ((this.ActiveItems[1].gep & MenuItem.ItemFlags.hdb) == 0 || force)
            {
                if ((this.ActiveItems[1].gep & MenuItem.ItemFlags.hda) != 0)
                {
                    MenuSystem.ExecuteItems(this.ActiveItems[1], ActivationSlot.gwl, 0, MenuItem.ItemFlags.hcy | MenuItem.ItemFlags.hda);
                }
                if (this.ActiveItems[1].gkt == MenuItem.ItemKind.hbr && this.ActiveItems[1].SubMenu != null && (this.ActiveItems[1].gep & MenuItem.ItemFlags.hci) == 0)
                {
                    this.ActiveItems[1].SubMenu.OnExit(force);
                    MenuSystem.SetFocusedMenu(this);
                }
            }
            if ((this.ActiveItems[1].gep & MenuItem.ItemFlags.hco) != 0)
            {
                this.ActiveItems[1].gep |= MenuItem.ItemFlags.hci;
            }
        }
        this.ActiveItems[1] = null;
        MenuSystem.IsRunning = wasRunning;
        if (this.SceneName != null && force)
        {
            CGameSys.m_pCurrent.OnSceneLoadStart(this.SceneName);
        }
    }
    /// <summary>
    /// Updates each item's visibility and skips hidden items (hci) when updateVisibility is set. It
    /// recurses into the sub-menus of hbr items, refreshing each sub-menu first, and executes other
    /// items that share any bit with flags. It stops at the first execution that returns false. The
    /// result is true if an item in this menu itself, not in a sub-menu, matched.
    /// </summary>
    public bool ActivateItemsByFlag(MenuItem.ItemFlags flags, int param = 0, bool recurse = true, bool updateVisibility = true)
    {
        bool result = false;
        MenuSystem.AxisOverride = -1f;
        for (int i = 0; i < this.ItemTotal; i++)
        {
            MenuItem item = this.Items[i];
            if (updateVisibility)
            {
                item.UpdateVisibility();
                if ((item.gep & MenuItem.ItemFlags.hci) != 0)
                {
                    continue;
                }
            }
            if (item.gkt == MenuItem.ItemKind.hbr)
            {
                if (recurse && item.SubMenu != null)
                {
                    item.UpdateSubMenu(false, this);
                    item.SubMenu.ActivateItemsByFlag(flags, param, recurse, updateVisibility);
                    MenuSystem.SetFocusedMenu(this);
                }
            }
            else if ((item.gep & flags) != 0)
            {
                result = true;
                if (!MenuSystem.ExecuteItems(item, ActivationSlot.gwl, param, 0))
                {
                    break;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Looks in the given menu first. While that menu is still being parsed (Items null), the
    /// backward list is searched, so the most recently created item with the name wins; after
    /// loading, the first in file order wins. It then tries MenuSystem's global lookup. The warning
    /// is logged only when a requester is given.
    /// </summary>
    public static MenuEntry FindGraphItem(string name, Menu menu = null, MenuItem requester = null)
    {
        if (menu != null)
        {
            if (menu.Items == null)
            {
                MenuItem item = menu.ItemListHead;
                while (item != null)
                {
                    if (item.Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Display;
                    }
                    item = item.PreviousItem;
                }
            }
            else
            {
                for (int i = 0; i < menu.ItemTotal; i++)
                {
                    if (menu.Items[i].Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return menu.Items[i].Display;
                    }
                }
            }
        }
        MenuItem found = MenuSystem.FindItemByName(name);
        if (found != null)
        {
            return found.Display;
        }
        if (requester != null)
        {
            Debug.LogWarningFormat("Warning: can't find graphItem '{0}'{1}\n", name, MenuItem.DescribeCurrentItem());
        }
        return null;
    }
    /// <summary>
    /// Searches this menu like FindGraphItem, then repeats the whole search from
    /// MenuSystem.Menus[0], which alone applies searchGlobal and fallbackToFirst. For any other
    /// menu the fallback therefore returns Menus[0]'s first item, not this menu's.
    /// </summary>
    public MenuItem FindItem(string name, bool fallbackToFirst = false, bool searchGlobal = false)
    {
        if (this.Items == null)
        {
            MenuItem item = this.ItemListHead;
            while (item != null)
            {
                if (item.Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
                item = item.PreviousItem;
            }
        }
        else
        {
            for (int i = 0; i < this.ItemTotal; i++)
            {
                MenuItem item = this.Items[i];
                if (item.Display.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
        }
        if (this != MenuSystem.Menus[0])
        {
            return MenuSystem.Menus[0].FindItem(name, fallbackToFirst, searchGlobal);
        }
        if (searchGlobal)
        {
            MenuItem found = MenuSystem.FindItemByName(name);
            if (found != null)
            {
                return found;
            }
        }
        if (fallbackToFirst)
        {
            return this.Items[0];
        }
        return null;
    }
}
