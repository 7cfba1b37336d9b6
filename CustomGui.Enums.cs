using UnityEngine;

/// <summary>
/// CustomGui's enums, delegate and skin/tooltip state (the drawing code is in CustomGui.cs).
/// </summary>
public partial class CustomGui
{
	/// <summary>
	/// Text anchor along one axis. default is Start. The order Start, End, Center follows the
	/// game's loading screen, whose ini values Menu/LoadJustH and LoadJustV (default 2, centred)
	/// are cast to this enum.
	/// </summary>
	public enum TextAlign
	{
		zs,		// Start: left or top
		End,	// right or bottom
		Center,
	}

	/// <summary>Which skin Start picks from ini Gui/AltSkin.</summary>
	public enum SkinKind
	{
		Primary,	// m_MyGuiSkin
		Alternate,	// m_AltGuiSkin
		Swapped,	// main skin, with UseAltSkin/UseMainSkin switching GUI.skin
	}

	/// <summary>Indexes m_Style and m_UnityFont (SmallFont, NormalFont, BigFont).</summary>
	public enum FontSizeClass
	{
		Small,
		Medium,
		Large,
		Auto,	// picked from the size in SetFontSize
	}

	/// <summary>Indexes m_CursorFile and m_CursorCentered.</summary>
	public enum CursorKind
	{
		Arrow,	// "Default"
	}

	/// <summary>Button state, indexes m_ButtonStateExt ("", "_H", "_A", "_D").</summary>
	public enum IconState
	{
		Normal,
	}

	/// <summary>Indexes m_HudFile and m_Hud (92 icons).</summary>
	public enum HudIcon
	{
		Cell,
	}

	public enum TooltipPlacement
	{
		Default,		// next to the cursor only when m_ToolTipAlwaysNextToCursor
		Fixed,
		NextToCursor,
	}

	public enum TransformMode
	{
		Normal,
		Scaled,		// relative to the current transform, pushed on the stack
		Restore,	// EndTransform: back to a saved transform, no customizing
	}

	/// <summary>Draws extra tooltip content for the objects given to SetSubTooltip.</summary>
	public delegate void SubTooltipHandler(object obj, object obj2);

	public static SkinKind m_AltSkin = SkinKind.Primary;

	public static FontSizeClass m_ToolTipFont = FontSizeClass.Medium;
}
