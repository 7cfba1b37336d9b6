/// <summary>
/// The game's own item kinds: WorldTourHandler and CommandHandler turn an item into a flag image,
/// drawn lines or the 3D character sheet while its script is read (TryHandleText), and draw it
/// themselves (TryHandleDrag). Params holds the arguments read for that kind.
/// </summary>
public partial class MenuItem {
    public enum ConsoleMode { None, ImageFlag, DrawLines, CharSheet }

    public ConsoleMode Mode;
    // The item's own value chain: its bound setting (a flag's country) and the kind's arguments.
    public EvalContext Params {
        get { return ActionChain; }
    }

    // The names the game's handlers use for the action fields and for ParseActionParams.
    public partial class ActionEntry {
        public MenuItem.ActionKind Id { get { return Kind; } set { Kind = value; } }
        public EvalContext Args { get { return Parameters; } set { Parameters = value; } }
    }

    public int ParseArgs(MenuItem.ActionEntry entry, string command, string script, int pos, Menu menu, MenuItem.ActionKind kind = MenuItem.ActionKind.None, int paramCount = 0, int optionalCount = 0) {
        return ParseActionParams(entry, command, script, pos, menu, kind, paramCount, optionalCount);
    }
}
