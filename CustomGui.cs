/*
 * Draws the HUD and menus through Unity's immediate-mode GUI, mapping a virtual layout space onto
 * the real screen. BeginFrame and BeginScreen pick one of three ScreenConfig entries per MenuLayer
 * and lay it out lazily with ApplyScreenLayout. They then load its offsets and scales into the
 * shared static m_AddX, m_AddY, m_ScaleX and m_ScaleY, which every To/From conversion helper
 * reads. When a layout's scale is below 0.78, GUI.matrix does the mapping instead and the IfNeeded
 * helpers pass coordinates through unchanged. BeginTransform and EndTransform nest local origins
 * and scales on top of that and apply per-key user customization, while the text, tooltip,
 * text-field, dropdown and texture helpers draw in the resulting coordinates. Start, InitHud and
 * InitShaders fill the styles, fonts, textures and current screen that the drawing code reads, so
 * they must run before any drawing.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class CustomGui : MonoBehaviour {
	/// <summary>
	/// Per-key user adjustment applied by BeginTransform: Offset is added to the position and
	/// Scale2 multiplies the scale. When IsEnabled is false, BeginTransform returns false so the
	/// element is skipped. LastPosition and IsTouched are written on each use.
	/// </summary>
	public class CustomizeEntry {
		public Vector2 LastPosition;
		public Vector2 Offset;
		public float Scale2;
		public bool IsEnabled;
		public bool IsTouched;

		/// <summary>
		/// Neutral entry with scale 1, enabled and zero offset, so HasCustomization returns false
		/// for it.
		/// </summary>
		public CustomizeEntry()	{
			Scale2 = 1;
			IsEnabled =true;
		}
		public CustomizeEntry(Vector2 _DecalPix, float _Scale = 1, bool _Free = true)	{
			Offset = _DecalPix;
			Scale2 = _Scale;
			IsEnabled =_Free;
		}
		/// <summary>
		/// True when the entry differs from the neutral one: disabled, a scale not approximately 1,
		/// or either offset component not approximately 0. For example Offset (0, 3) gives true.
		/// </summary>
		public bool HasCustomization()	{
			return !IsEnabled 
				|| !Mathf.Approximately(Scale2, 1) 
				|| !Mathf.Approximately(Offset.x, 0) 
				|| !Mathf.Approximately(Offset.y, 0);
		}
	}

	/// <summary>
	/// Cached layout for one MenuLayer, written by ApplyScreenLayout. OnPreRender clears
	/// IsLayoutReady on a resolution change so the next BeginScreen recomputes it. IgnoreScale
	/// selects matrix-based drawing.
	/// </summary>
	public class ScreenConfig {
		public float ScreenAddX;
		public float ScreenAddY;
		public float ScreenScaleX;
		public float ScreenScaleY;
		public float ClipMinX;
		public float ReferenceWidth;
		public Matrix4x4 ScreenMatrix;
		public Matrix4x4 InverseScreenMatrix;
		public bool IsLayoutReady;
		public bool IgnoreScale;
		public Rect ClipRect = default(Rect);
	}

	/// <summary>
	/// Customization entries keyed by the customizeKey passed to BeginTransform; the first time a
	/// key is seen it gets a neutral entry.
	/// </summary>
	public static Dictionary<string, CustomizeEntry> m_Customize = new Dictionary<string, CustomizeEntry>();

	public class ReferenceSizes{
		public const float RefWidth=960.0f;
		public const float RefHeight=720.0f;
		public const float RefSpacing=27.0f;
		public const float RefSize40=40.0f;		
		public const float RefSize60=60.0f;
		public const float RefBorder = 3.0f;

		public const float RefWidth4x3=1280;
		public const float RefOffsetNegative=-160.0f;
		public const float RefBorderAlt=3;
	}

	public static GUISkin m_GuiSkin = null;

	/// <summary>
	/// Skins assigned on the component; Start copies one of them into the static m_GuiSkin.
	/// </summary>
	public GUISkin m_MyGuiSkin = null;

	public GUISkin m_AltGuiSkin = null;

	public Camera m_Camera;
	public bool m_MainMenu;
	/// <summary>
	/// Component instance from the most recent Start, used by the static skin-swap, cursor and
	/// camera helpers.
	/// </summary>
	public static CustomGui m_Active = null;

	public static GUIStyle m_BoxWhite = null;
	public static GUIStyle m_Label = null;
	public static GUIStyle m_ButtonStyle = null;
	public static GUIStyle m_DialogBgStyle = null;
	public static GUIStyle m_TooltipBgStyle = null;
	public static GUIStyle m_ToggleStyle = null;
    
	/// <summary>
	/// Indexed 0 small, 1 normal, 2 big, as filled in Start; SetFontSize indexes both arrays by
	/// FontSizeClass.
	/// </summary>
	public static Font[] m_UnityFont = null;
	public static GUIStyle[] m_Style = null;

	public static bool m_ToolTipForGui;
	public static bool m_ToolTipNextToCursor;
	public static bool m_MouseDownOnGui;

	public static bool m_Show = true;
	public static bool m_ToolTipAlwaysNextToCursor = false;
	public static bool m_Customizing = false;

	public static Color m_Orange;
	public static Color m_Pink;
	public static Color m_LightGrey;

	public static Material m_MatAdd = null;	
	public static Material m_MatMultiplyAlphaCutoff = null;	
	public static Material m_MatAdditiveAlphaCutoff = null;	
	public static Material m_MatTransparentAlphaCutoff = null;	
	public static Material m_MatIcoAbility = null;
	public static Material m_MatIcoAbilityBW = null;
	public static Material m_MatIcoSlot = null;
	public static Material m_MatToonPortrait = null;
	public static Material m_MatToonPortraitClip = null;
	public static Material m_MatMobPortrait = null;

	/// <summary>
	/// Text shown as the tooltip, where null means none; m_NbClearToolTipFrame is reset to 0
	/// whenever a tooltip is set.
	/// </summary>
	public static string m_ToolTip = null;
	public static int m_NbClearToolTipFrame = 0;
	
	/// <summary>
	/// Active mapping from virtual units to GUI pixels: screen = v * scale + add. BeginScreen loads
	/// these from the ScreenConfig, BeginTransform folds a local origin and scale into them, and
	/// BeginClipGroup zeroes the add terms inside a group.
	/// </summary>
	public static float m_ScaleX;
	public static float m_ScaleY;
	public static float m_Ratio;
	public static float m_AddX;
	public static float m_BakAddX;
	public static float m_AddY;
	public static float m_BakAddY;
	/// <summary>
	/// m_LocalScale is the current transform's scale relative to the screen layout. m_InvUserScale
	/// only feeds the automatic size-class choice in SetFontSize.
	/// </summary>
	public static float m_LocalScale;
	public static float m_InvUserScale;

	/// <summary>
	/// Indexed [icon][state], with the file suffix for each state taken from m_ButtonStateExt;
	/// InitHud fills it once.
	/// </summary>
	public static Texture2D[][] m_Hud = null;
	/// <summary>
	/// Silhouette textures keyed by race and sex, holding null for lookups that failed; InitHud
	/// creates it.
	/// </summary>
	private static Dictionary<string, Texture2D> m_SilhouetteCache = null;
	public static Texture2D[] m_CursorList = null;
	
	/// <summary>
	/// Base file names under Gui/BaseUI, indexed by HudIcon value; InitHud asserts that the count
	/// matches its 92 slots.
	/// </summary>
	public static string[] m_HudFile = new string[]{
		"Cell",
		"PadArrowTurnLeft",
		"PadArrowUp",
		"PadArrowTurnRight",
		"PadArrowLeft",
		"PadArrowDown",
		"PadArrowRight",
	"AttackStop",
	"Attack",
		"SelectAll",
		"HealthPotion",
		"ManaPotion",
		"Inventory",
		"TalentTree",
		"ChatLog",
		"Map",
		"Close",
		"MissingIcon",
		"Menu",
		"Crash",
		"CustomizeGUI",
		"InventoryIn",
		"InventoryOut",
		"InventoryDrop",
		"InventorySlot",
		"InventoryDetail",
		"MobFrame",
		"MobFrameBars",
		"MobFrameDetail",
		"MobFrameLevel",
		"ToonPortrait",
		"ToonSelected",
		"ToonAggro",
		"ToonHealth",
		"ToonMana",
		"ToonEmptyBar",
		"CoolDownHand",
		"Stun",
		"Interrupted",
		"TalentPoint",
		"NotFighting",
		"AttackIndicator",
		"AbilityFrame",
		"AbilityHilight",
		"AbilityCD",
		"DotCD",
		"Macro1",
		"Macro2",
		"Void",
		"MapScroll",
		"MapCell",
		"MapCellOnSide",
		"MapParty",
		"MapPitAo",
		"MapPitSw",
		"MapPlate",
		"MapStair",
		"MapWall",	
		"MapDoor",
		"MapBridge",
		"MapNextLevel",
		"MapColumn",
		"CastBar",
		"CastBarDetail",
		"CastBarFill",
		"CastBarDot",
		"CastShackle",
		"Confirm",
		"Cancel",
	"TalentNeedLeft",
	"TalentNeedUp",
		"TalentReroll",
		"TalentTreeBg",
		"ArrowUp",
		"ArrowLeft",
		"ArrowDown",
		"ArrowRight",
		"LoadingBar",
		"LoadingBarDetail",
		"CharacterSheetBg",
		"ChatLogBg",
		"LoadingBg",
		"GameName",
		"White",
		"ChatLogEntry",
		"MenuButton",
		"MenuButtonWide",
		"MenuButtonSmallWide",
		"MainBg",
		"MiscBg",
		"Incompatible",	
		"MainCharacter",
	};

	/// <summary>
	/// Cursor file names indexed by CursorKind. m_CursorCentered runs in parallel and marks which
	/// images are drawn centered on the pointer rather than from their top-left corner.
	/// </summary>
	public static string[] m_CursorFile = new string[]{
		"Default",
		"TargetToon",
		"TargetToonNA",
		"Attack",
		"Forbidden",
	};
	public static bool[] m_CursorCentered = new bool[]{
		false,
		true,
		true,
		false,
		false,
	};

	/// <summary>
	/// File suffix per IconState index; InitHud loads only state 0, the empty suffix, as a required
	/// texture.
	/// </summary>
	public static string[] m_ButtonStateExt = new string[]{
		"",
		"_H",
		"_A",
		"_D",
	};

	public static CursorKind m_Cursor = CursorKind.Arrow;

	/// <summary>
	/// Resolution the layouts were last computed for; OnPreRender compares the current screen size
	/// against it.
	/// </summary>
	public static int m_LastScreenWidth=0;
	public static int m_LastScreenHeight = 0;

	/// <summary>
	/// Rectangle of the last text drawn: in GUI pixels after Text or PrepareText, in virtual units
	/// after Print. IsTextHovered tests against it.
	/// </summary>
	public static Rect m_TextZone;

	/// <summary>
	/// Mouse positions relative to the current transform, clip group or scroll area, in the same
	/// units as the coordinates passed to the drawing helpers.
	/// </summary>
	public static Vector2 m_LocalMouseDownPos = new Vector2();
	public static Vector2 m_LocalMousePos = new Vector2();
	public static SubTooltipHandler m_SubTooltip;
	public static object m_SubTooltipObj;
	public static object m_SubTooltipObj2;

	public static Drawable m_pRectangleShader = null;
	public static Drawable m_pRectBlendShader = null;
	public static Drawable m_pCircleShader = null;


	/// <summary>
	/// When set, Print squeezes text so it fits between m_ShrinkLx and m_ShrinkRx. When
	/// m_MaxPixelPerLine is above zero, the next Print wraps at that width instead.
	/// </summary>
	public static bool m_AutoShrinkText = false;

	public static Color es_Color_Transparent = new Color(0, 0, 0, 0);
	public static float m_ShrinkLx;
	public static float m_ShrinkRx;
	public static float m_MaxPixelPerLine;
	/// <summary>
	/// Horizontal extent, in virtual units, of the most recent Print.
	/// </summary>
	public static float m_LastPrintLx;
	public static float m_LastPrintRx;

	public static BigText m_Font;

	/// <summary>
	/// Virtual-unit position where Print places its next text; Print advances it after drawing.
	/// </summary>
	public static Vector2 m_TextPos;

	public const string es_GoodColorTag = "<color=#60ff60ff>";
	public const string es_BadColorTag = "<color=#ff3030ff>";
	public const string es_ColorTagClose = "</color>";

	public const string es_BoldTag = "<b>";	// Starts displaying text in bold.
	public const string es_BoldTagClose = "</b>";
	
	public const string es_ItalicTag = "<i>";	// Starts displaying text in italics.
	public const string es_ItalicTagClose = "</i>";

	/// <summary>
	/// Font size that UpdateFontSizes pushes into the skin; it is also reused for the dropdown item
	/// style.
	/// </summary>
	private static int m_SkinFontSize = 15;
	private struct SavedTransform
	{
		public Vector2 Pos;
		public float Scale;
	};
	/// <summary>
	/// Holds the base position and scale saved by each Scaled BeginTransform; at most three nested
	/// levels fit.
	/// </summary>
	private static SavedTransform[] m_TransformStack = new SavedTransform[3];
	private static int m_TransformStackCount = 0;
	/// <summary>
	/// User font scale loaded in Start; it multiplies every label size and content offset.
	/// </summary>
	private static float m_FontScale = 1.0f;
	public const float es_DefaultFontSize = 12.0f;

	/// <summary>
	/// One ScreenConfig per MenuLayer value, indexed by the layer cast to int.
	/// </summary>
	public static readonly ScreenConfig[] m_ScreenConfig = ArrayFactory.CreateHArray(3);
	public static ScreenConfig m_CurrentScreen = null;
	public static Matrix4x4 m_TextMatBak;

	public const float es_BoxBorder = 5;

	/// <summary>
	/// m_MousePos is in screen pixels with a top-left origin; the virtual positions are points
	/// mapped through the current screen's inverse matrix.
	/// </summary>
	public static Vector2 m_MousePos;
	public static Vector2 m_VirtualMousePos;
	public static Vector2 m_VirtualMouseDownPos;
	public static Vector2 m_VirtualRightMouseDownPos;
	public static GUIContent m_TextContent = new GUIContent();
	private static GUIContent m_LayoutContent = new GUIContent(string.Empty);

	/// <summary>
	/// Virtual origin of the current transform; Scaled transforms are positioned relative to it.
	/// </summary>
	public static Vector2 m_BasePos;

	/// <summary>
	/// Selects DrawTextField's own caret-and-buffer editor instead of GUI.TextField. m_CaretPos and
	/// m_LastTextFieldValue carry its state between calls and are shared by every custom field.
	/// </summary>
	public static bool m_CustomTextField = false;
	private static int m_CaretPos = 0;
	private static string m_LastTextFieldValue = null;
	private const int es_CaretBlinkBit = 8;
	public static float m_TooltipFontSizeScale = 1;
	/// <summary>
	/// Fixed hash so the dropdown gets the same control ID on every event.
	/// </summary>
	private static readonly int m_PopupListHash = "PopupList123456789".GetHashCode();
	private static GUIStyle m_ListItemStyle = null;

	/// <summary>
	/// Applies a BigText to the shared label style. The size is BaseSize, scaled by the style's
	/// fontSize read as a per-mille factor, then by m_ScaleY unless the layout ignores scale, then
	/// by the user font scale. For example, BaseSize 20 with style fontSize 1000, scale 1.5 and
	/// font scale 1 gives 30. The content offset scales with the transformed base size and the font
	/// scale, then passes through ScalePoint.
	/// </summary>
	public static void SetFont(BigText font)
	{
		m_Font = font;
		float size=font.BaseSize;
		float fontsize = size * m_LocalScale;
		{
			m_Label.font = font.Style.font;
			m_Label.contentOffset = ScalePoint(font.Style.contentOffset * fontsize * 0.01f * m_FontScale);
			if (font.Style.fontSize != 0)
			{
				size *= font.Style.fontSize * 0.001f;
			}
			if (!m_CurrentScreen.IgnoreScale)
			{
				size *= m_ScaleY;
			}
			m_Label.fontSize = Mathf.RoundToInt(size * m_FontScale);
		}
	}
	
	public static void ClearScreen(bool clearDepth = false, float depth = 1)
	{
		// Clears color to black; depth is cleared to the given value only when clearDepth is set.
		GL.Clear(clearDepth, true, Color.black, depth);
		
	}

	private void Start()
	{
		m_Active = this;

		// Main menu only: the physics step follows the Fps setting, so the default of 120 gives
		// 1/120 s.
		if (m_MainMenu)
		{
			Time.fixedDeltaTime = 1.0f / (float)Helpers.Settings.GetInt("Display", "Fps", 120, true);
			Application.targetFrameRate = 144;
		}
		else
		{
			CGameSys.CheckTrialStatus(false);
		}


		if(m_MyGuiSkin!=null)
		{
			var defaultSkin = SkinKind.Primary;
			// The stored AltSkin setting is read only when an alternate skin is assigned;
			// otherwise the value is forced to 0.
			m_AltSkin = (SkinKind)(m_AltGuiSkin != null ? Helpers.Settings.GetInt("Gui", "AltSkin", (int)defaultSkin, true) : 0);
			m_FontScale = Helpers.Settings.GetFloat("Gui", "FontScale", 1.0f);
			m_GuiSkin = m_AltSkin == SkinKind.Alternate ? m_AltGuiSkin : m_MyGuiSkin;
			m_BoxWhite = new GUIStyle(m_GuiSkin.box);
			m_BoxWhite.normal.background = Resources.Load("Gui/BaseUI/BoxWhite") as Texture2D;
			m_BoxWhite.alignment = TextAnchor.MiddleRight;
			m_ButtonStyle = m_GuiSkin.GetStyle("Button");
			m_ToggleStyle = m_GuiSkin.GetStyle("Toggle");

			// The index order 0 small, 1 normal, 2 big matches the slots that SetFontSize reads by
			// size class.
			m_UnityFont = new Font[3];
			m_Style = new GUIStyle[3];
			m_Style[1] = m_GuiSkin.GetStyle("NormalFont");
			m_Style[2] = m_GuiSkin.GetStyle("BigFont");
			m_Style[0] = m_GuiSkin.GetStyle("SmallFont");
			m_DialogBgStyle = m_GuiSkin.GetStyle("DialogBg");
			m_TooltipBgStyle = m_GuiSkin.GetStyle("TooltipBg");
			for (int i = 0; i < 3; i++)
			{
				m_UnityFont[i] = m_Style[i].font;
			}
			Assert.Check(m_UnityFont[2] != null, "Font not found");	
		}
		else
		{
			Debug.LogWarning("Need a GUI Skin - Might Not Work Without it");
		}		

		// The system cursor is hidden; DrawCursor draws the cursor texture itself.
		Cursor.visible = false;
		UpdateFontSizes();
		// Forces a mismatch so the first OnPreRender treats the screen as resized and invalidates
		// every layout.
		m_LastScreenHeight = Screen.height + 1;

		m_VirtualMouseDownPos = m_VirtualRightMouseDownPos = Vector2.zero;
	}

	public static string WrapColorGoodBad(string text, bool good = true)
	{
		// Wraps text in the rich-text color tag for good or bad values.
		return (good ? es_GoodColorTag : es_BadColorTag) + text + es_ColorTagClose;
	}

	public static string WrapColor(string text, string color)
	{
		// color is the hex digits without the leading '#': "ff0000ff" gives
		// <color=#ff0000ff>text</color>.
		return ("<color=#" + color + ">" + text + es_ColorTagClose);
	}

	public static string WrapBold(string text)
	{
		return es_BoldTag + text + es_BoldTagClose;
	}

	public static string WrapItalic(string text)
	{
		return es_ItalicTag + text + es_ItalicTagClose;
	}

	/// <summary>
	/// The body runs once, guarded by m_Hud being null. It loads every HUD icon in four button
	/// states, then the cursor textures, the materials and the shared colors. The silhouette cache
	/// is created here, so LoadSilhouette needs InitHud to have run first.
	/// </summary>
	public static void InitHud()
	{		
		if (m_Hud == null)
		{
			m_Hud = new Texture2D[92][];
			m_SilhouetteCache = new Dictionary<string, Texture2D>();

			Assert.Check(m_HudFile.Length == 92, "Incorrect number of Filenames for HUD Icons");
			for (var icon = 0; icon < 92; icon++)
			{				
				m_Hud[icon] = new Texture2D[4];
				for (var state = 0; state < 4; state++)
				{
					// Only state 0 is required; the suffixed variants such as Attack_H are loaded
					// with the required flag off.
					m_Hud[icon][state] = LoadTexture("Gui/BaseUI/" + m_HudFile[icon] + m_ButtonStateExt[state], state==0);
				}
			}

			m_CursorList = new Texture2D[5];
			for (var i = 0; i < 5; i++)
			{
				m_CursorList[i] = LoadTexture("Cursors/" + m_CursorFile[i]
					, true
				);
			}

			m_MatAdd = Resources.Load("Materials/Add") as Material;
			m_MatMultiplyAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Multiply") as Material;
			m_MatAdditiveAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Additive") as Material;
			m_MatTransparentAlphaCutoff = Resources.Load("Materials/AlphaCutoff-Transparent") as Material;

			m_MatIcoAbility = Resources.Load("Materials/IcoAbility") as Material;
			m_MatIcoAbilityBW = Resources.Load("Materials/IcoAbility-B&W") as Material;
			m_MatIcoSlot = Resources.Load("Materials/IcoSlot") as Material;

			Assert.Check(m_MatIcoAbility != null, "Error: couldn't load 'Materials/IcoAbility'");
			Assert.Check(m_MatIcoAbilityBW != null, "Error: couldn't load 'Materials/IcoAbility-B&W'");

			m_MatToonPortrait = Resources.Load("Materials/ToonPortrait") as Material;
			m_MatToonPortraitClip = Resources.Load("Materials/ToonPortraitClip") as Material;
			m_MatMobPortrait = Resources.Load("Materials/MobPortrait") as Material;

			m_Orange = MakeColor(1, 0.65f, 0.15f, 1.0f);
			m_Pink = MakeColor(1, 0.50f, 0.75f, 1.0f);
			m_LightGrey = MakeColor(0.85f, 0.85f, 0.85f, 1.0f);

			InitListItemStyle();
		}
	}

	/// <summary>
	/// Runs once, guarded by the rectangle drawable. It takes the skin and label style from
	/// CGameSys.m_pCurrent, then makes config 1 current and lays it out as MenuLayer.hlf, so the
	/// conversion helpers have values before the first BeginScreen.
	/// </summary>
	public static void InitShaders()
	{
		if (m_pRectangleShader == null)
		{
			m_pRectangleShader = Drawable.dif("Rectangle", true, false);
			m_pRectBlendShader = Drawable.dif("RectangleBlend", true, false);
			m_pCircleShader = Drawable.dif("Circle", true, false);
			m_GuiSkin = CGameSys.m_pCurrent.m_MyGuiSkin;
			m_Label = m_GuiSkin.GetStyle("Label");
			m_CurrentScreen = m_ScreenConfig[1];
			ApplyScreenLayout(MenuLayer.hlf);
		}
	}

	/// <summary>
	/// Makes the layer's ScreenConfig current and recomputes it if it was invalidated. Without
	/// IgnoreScale, the GUI matrix is reset and the conversion statics are loaded from the config,
	/// so helpers scale coordinates by hand; with IgnoreScale, the config's matrix goes onto
	/// GUI.matrix. Either way the local mouse positions become the virtual ones, and local and user
	/// scale return to 1.
	/// </summary>
	public static ScreenConfig BeginScreen(MenuLayer layer)
	{
		m_CurrentScreen = m_ScreenConfig[(int)layer];
		if (!m_CurrentScreen.IsLayoutReady)
		{
			ApplyScreenLayout(layer);
		}
		if (!m_CurrentScreen.IgnoreScale)
		{
			GUI.matrix = Matrix4x4.identity;
			m_AddX = m_CurrentScreen.ScreenAddX;
			m_AddY = m_CurrentScreen.ScreenAddY;
			m_ScaleX = m_CurrentScreen.ScreenScaleX;
			m_ScaleY = m_CurrentScreen.ScreenScaleY;
		}
		else
		{
			GUI.matrix = m_CurrentScreen.ScreenMatrix;
		}
		{
			{
				m_LocalMousePos = m_VirtualMousePos;
			}
			{
				m_LocalMouseDownPos = m_VirtualMouseDownPos;
			}
			{
				m_LocalScale = m_InvUserScale =1;
			}
		}
		return m_CurrentScreen;
	}

	/// <summary>
	/// Fits a 1280x720 virtual area to the screen and stores the result in m_CurrentScreen, so the
	/// caller must select the config first. Layer hlg and screens wider than 16:9 scale by height /
	/// 720 and center horizontally. For 2560x1080 that gives scale 1.5 and m_AddX 320 for hlf or
	/// hlg, or (2560 - 1440) / 2 = 560 for other layers. Narrower screens scale by width / 1280 and
	/// center vertically: 1920x1080 gives 1.5 and m_AddY 0, with m_AddX 240 only for the default
	/// layer.
	/// </summary>
	public static void ApplyScreenLayout(MenuLayer layer)
	{
		m_CurrentScreen.IsLayoutReady = true;
		m_Ratio = (float)Screen.width / (float)Screen.height;
		if (layer == MenuLayer.hlg)
		{
			m_ScaleX = m_ScaleY = (Screen.height) / 720.0f;
			{
				m_AddX = (Screen.width - (Screen.height) * 16 / 9.0f) * 0.5f;
			}
			m_AddY = 0;
		}
		else if (m_Ratio <= (16 / 9.0f))
		{
			m_ScaleX = m_ScaleY = Screen.width / 1280.0f;
			{
				m_AddY = (Screen.height - Screen.width * 9 / 16.0f) * 0.5f;
			}
			if (layer == default(MenuLayer))
			{
				m_AddX = (Screen.width * 0.25f) * 0.5f;
			}
			else
			{
				m_AddX = 0;
			}
		}
		else
		{
			//we want to preserve the aspect ratio, so it gets ugly on unfit ratio (to the left or at the bottom)
			m_ScaleX = m_ScaleY = Screen.height / 720.0f;
			if (layer == MenuLayer.hlf)
			{
				m_AddX = (Screen.width - (Screen.height) * 16 / 9.0f) * 0.5f;
			}
			else
			{
				m_AddX = (Screen.width - (Screen.height * 4 / 3.0f)) * 0.5f;
			}
			m_AddY = 0;
		}
		m_CurrentScreen.ScreenMatrix=Matrix4x4.TRS(new Vector3(m_AddX, m_AddY, 0), Quaternion.identity, new Vector3(m_ScaleX, m_ScaleY, 1));
		m_CurrentScreen.InverseScreenMatrix = m_CurrentScreen.ScreenMatrix.inverse;
		// The clip rect is the whole screen expressed in virtual units, using the scale and offset
		// just computed, so it can start below 0 when the layout is centered.
		m_CurrentScreen.ClipRect.x=FromScreenX(0);
		m_CurrentScreen.ClipRect.xMax = FromScreenX(Screen.width);
		m_CurrentScreen.ClipRect.y = FromScreenY(0);
		m_CurrentScreen.ClipRect.yMax = FromScreenY(Screen.height);
		// Below 0.78 the layout switches to matrix-based drawing; for example, a 960x720 screen
		// gives 960 / 1280 = 0.75.
		m_CurrentScreen.IgnoreScale = m_ScaleY < 0.78f;
		m_LastScreenWidth = Screen.width;
		m_LastScreenHeight = Screen.height;

		// Width of the whole screen in virtual units, e.g. 2560 / 1.5 ≈ 1707.
		m_CurrentScreen.ReferenceWidth = UnscaleX(Screen.width);
		m_CurrentScreen.ScreenAddY = m_AddY;
		m_CurrentScreen.ScreenAddX = m_AddX;
		m_CurrentScreen.ScreenScaleX = m_ScaleX;
		m_CurrentScreen.ScreenScaleY = m_ScaleY;
		m_CurrentScreen.ClipMinX = Mathf.Max(0, m_CurrentScreen.ClipRect.x);
	}

	/// <summary>
	/// Scales the skin's base font size by screen height / 950, never below 0.75, and writes it to
	/// the common skin styles and the dropdown item style. With base 16, a 1080-pixel-high screen
	/// gives 16 * 1.137, which rounds to 18; at 600 pixels high the 0.75 floor gives 12.
	/// </summary>
	public static void UpdateFontSizes()
	{
		if (m_GuiSkin != null && m_GuiSkin.font != null)
		{
			m_SkinFontSize = Mathf.RoundToInt(m_GuiSkin.font.fontSize * Mathf.Max(Screen.height / 950f, 0.75f));

			m_GuiSkin.button.fontSize = m_SkinFontSize;
			m_GuiSkin.toggle.fontSize = m_SkinFontSize;
			m_GuiSkin.label.fontSize = m_SkinFontSize;
			m_GuiSkin.textField.fontSize = m_SkinFontSize;
			m_GuiSkin.textArea.fontSize = m_SkinFontSize;
			m_GuiSkin.box.fontSize = m_SkinFontSize;

			if (m_ListItemStyle != null)
			{
				m_ListItemStyle.fontSize = m_SkinFontSize;
			}
		}
	}

	public static void UseAltSkin()
	{
		// Both swap helpers change GUI.skin only in Swapped mode; in any other mode GUI.skin is
		// left as it is.
		if (m_AltSkin == SkinKind.Swapped)
		{
			GUI.skin = m_Active.m_AltGuiSkin;
		}
	}

	public static void UseMainSkin()
	{
		if (m_AltSkin == SkinKind.Swapped)
		{
			GUI.skin = m_Active.m_MyGuiSkin;
		}
	}

	public static Texture2D LoadTexture(string path, bool required = true)//Load a Texture2D
	{
		return DataFile.LoadTexture(path, required, false, true, false);
	}

	public static Texture2D GetHudTexture(HudIcon icon, IconState state = IconState.Normal)
    {
		// Both indexes must fall inside m_Hud, so InitHud must have run.
		return m_Hud[(int)icon][(int)state];
	}

	/// <summary>
	/// Looks up "race Female" or "race Male" in the cache, and otherwise loads it from
	/// Gui/CharacterSheet/Silouhettes. With fallback on, a missing texture is retried once as the
	/// Human silhouette of the same sex; if that also fails, a warning is logged and null is
	/// returned. Every result, including null and fallback textures, is cached under the original
	/// key, so each key is loaded at most once.
	/// </summary>
	public static Texture2D LoadSilhouette(string race, bool female = false, bool fallback=true)
	{
		Texture2D ret;
		var triedFallback = false;

		var key = race + " " + (female ? "Female" : "Male");

		if (m_SilhouetteCache.TryGetValue(key, out ret))
		{
			return ret;
		}

		var name = key;
		while (true)
		{
			var path = "Gui/CharacterSheet/Silouhettes/" + name;

			ret = Resources.Load(path) as Texture2D;
			m_SilhouetteCache[key] = ret;
			if (ret != null || !fallback)
			{
				return ret;
			}
			if (fallback)
			{ 
				if (triedFallback)
				{
					Debug.LogWarning("Can't Load Texture '" + path + "'");
					return null;
				}
				name = "Human " + (female ? "Female" : "Male");
				triedFallback = true;
			}
		}
	}

	public static void DrawHud(Rect rect, HudIcon icon, IconState state = IconState.Normal)
	{
		GUI.DrawTexture(ToDrawRect(rect), GetHudTexture(icon, state));
	}

	public static void DrawTexture(Rect rect, Texture2D texture)
	{
		GUI.DrawTexture(ToDrawRect(rect), texture);
	}

	/// <summary>
	/// Draws the style's background as a nine-slice grid over a rect in virtual units, after
	/// growing the rect by the style's overflow. Border widths come from style.border, scaled by
	/// the style's fontSize read as a percentage and then by the screen scale, so fontSize 100 and
	/// border 10 at scale 1.5 give 15-pixel edges. fontSize 0 gives zero-sized edges, so only the
	/// stretched center is drawn, using the center UVs.
	/// </summary>
	public static void DrawStretchedBox(Rect rect, GUIStyle style)
	{
		rect.x -= style.overflow.left;
		rect.width += style.overflow.left + style.overflow.right;
		rect.y -= style.overflow.top;
		rect.height += style.overflow.top + style.overflow.bottom;
		Texture2D background = style.normal.background;
		Rect screenRect=new Rect();
		Rect uvRects = new Rect();
		float borderScale = style.fontSize * 0.01f;
		float scaleX = ToScaledWidth(borderScale);
		float scaleY = ToScaledHeight(borderScale);
		float invWidth = 1.0f / (float)background.width;
		float invHeight = 1.0f / (float)background.height;
		rect.x = ToScreenXIfNeeded(rect.x);
		rect.width = ToScaledWidth(rect.width);
		rect.height = ToScaledHeight(rect.height);
		screenRect.y = ToScreenYIfNeeded(rect.y);
		uvRects.y = 1;
		// Rows go top to bottom on screen while V runs down from 1, because texture V starts at
		// the bottom; slices thinner than 0.1 pixel are skipped.
		for (int row = 0; row < 3; row++) 
		{
			switch (row) 
			{
				case 0:
					screenRect.height = (float)style.border.top * scaleY;
					uvRects.height = (float)style.border.top * invHeight;
					break;
				case 1:
					screenRect.height = rect.height - ((float)style.border.top + (float)style.border.bottom) * scaleY;
					uvRects.height = 1 - ((float)style.border.top + (float)style.border.bottom) * invHeight;
				break;
				case 2:
					screenRect.height = (float)style.border.bottom * scaleY;
					uvRects.height = (float)style.border.bottom * invHeight;
				break;
			}
			uvRects.y -= uvRects.height;
			if (screenRect.height > 0.1f) 
			{
				screenRect.x = rect.x;
				uvRects.x = 0;
				for (int col = 0; col < 3; col++) 
				{
					switch (col) 
					{
						case 0:
							screenRect.width = (float)style.border.left * scaleX;
							uvRects.width = (float)style.border.left * invWidth;
						break;
						case 1:
							screenRect.width = rect.width - ((float)style.border.left + (float)style.border.right) * scaleX;
							uvRects.width = 1 - ((float)style.border.left + (float)style.border.right) * invWidth;
						break;
						case 2:
							screenRect.width = (float)style.border.right * scaleX;
							uvRects.width = (float)style.border.right * invWidth;
						break;
					}
					if (screenRect.width > 0.1f) 
					{
						GUI.DrawTextureWithTexCoords(screenRect, background, uvRects);
					}
					// The position advances even when a slice was skipped, so a zero-width column
					// takes no space.
					screenRect.x += screenRect.width;
					uvRects.x += uvRects.width;
				}
			}
			screenRect.y += screenRect.height;
		}
	}

	public static void CaptureTooltip()
	{
		// Copies Unity's GUI.tooltip from the hovered control; an empty tooltip leaves the current
		// one in place.
		if (GUI.tooltip.Length > 0)
		{
			m_ToolTip = GUI.tooltip;
			m_NbClearToolTipFrame = 0;
		}
	}

	public static void SetTooltip(string key=null)
	{
		// A null key clears the text; otherwise the key is localized. The tooltip is marked as a
		// GUI tooltip in the medium font, and cursor placement is left unchanged.
		m_ToolTip = key != null ? Localization.GetText(key, true, 0) : null;
		m_NbClearToolTipFrame = 0;
		m_ToolTipForGui = true;
		m_ToolTipFont = FontSizeClass.Medium;
	}

	public static void ShowTooltip(string text, FontSizeClass font = FontSizeClass.Medium, bool forGui = true, TooltipPlacement placement = TooltipPlacement.Default)
	{
		m_ToolTip = text;
		m_NbClearToolTipFrame = 0;
		m_ToolTipForGui = forGui;
		// The tooltip is placed by the cursor when asked, or when the global flag is set and the
		// placement is not Fixed.
		m_ToolTipNextToCursor = placement == TooltipPlacement.NextToCursor || (m_ToolTipAlwaysNextToCursor && !(placement == TooltipPlacement.Fixed));
		m_ToolTipFont = font;
	}

	public static bool IsTooltipForGui()
	{
		return m_ToolTipForGui;
	}

	public static bool TooltipIfHovered(Rect rect, string key = null)
	{
		// The rect is tested against m_LocalMousePos, so it must be in the current transform's
		// local units.
		if (rect.Contains(m_LocalMousePos))
		{
			SetTooltip(key);
			return true;
		}
		return false;
	}

	public static void SetSubTooltip(SubTooltipHandler handler, object obj = null, object obj2 = null)
	{
		m_SubTooltip = handler;
		m_SubTooltipObj = obj;
		m_SubTooltipObj2 = obj2;
	}

	public static void RotateAround(float angle, Vector2 pivot)
	{
		// Converts the virtual pivot to screen coordinates, then through the current GUI matrix,
		// before rotating.
		pivot = (Vector2)(GUI.matrix.MultiplyPoint3x4(ToScreenPoint(pivot)));
		GUIUtility.RotateAroundPivot(angle, pivot);
	}

	/// <summary>
	/// Sets a local origin and scale for later drawing and mouse tests. Scaled mode treats pos and
	/// scale as relative to the current transform and saves that transform for EndTransform; Normal
	/// mode sets them directly. With a customizeKey, the stored entry adds its offset and
	/// multiplies its scale, and a disabled entry returns false before the transform or stack
	/// change, so no EndTransform is owed. An unknown key is registered with a neutral entry and is
	/// not applied this time.
	/// </summary>
	public static bool BeginTransform(Vector2 pos, float scale = 1, string customizeKey = null, TransformMode mode = TransformMode.Normal)
	{
		if (mode == TransformMode.Scaled)
		{
			pos = pos * m_LocalScale + m_BasePos;
			scale *= m_LocalScale;
		}
		if (mode != TransformMode.Restore && customizeKey != null)
		{
			CustomizeEntry entry;
			if (m_Customize.TryGetValue(customizeKey, out entry))
			{
				entry.IsTouched = true;
				pos += entry.Offset;
				entry.LastPosition = pos;
				if (!entry.IsEnabled)
				{
					return false;
				}
				scale *= entry.Scale2;
			}
			else
			{
				m_Customize.Add(customizeKey, new CustomizeEntry());
			}
		}
		if (mode == TransformMode.Scaled)
		{
			if (m_TransformStackCount < m_TransformStack.Length)
			{

				m_TransformStack[m_TransformStackCount].Pos = m_BasePos;
				m_TransformStack[m_TransformStackCount].Scale = m_LocalScale;
				m_TransformStackCount++;
			}
			else
			{
				Assert.Check(m_TransformStackCount < m_TransformStack.Length, string.Empty);
			}
		}
		// The add and scale are first reset to the screen values, so ToScreenX maps pos from the
		// screen layout rather than from the previous transform. Example: screen scale 1.5, add
		// 240, pos.x 100 and scale 2 give m_AddX 390 and m_ScaleX 3, so local x 10 draws at 420.
		if (!m_CurrentScreen.IgnoreScale)
		{
			m_AddX = m_CurrentScreen.ScreenAddX;
			m_AddY = m_CurrentScreen.ScreenAddY;
			m_ScaleX = m_CurrentScreen.ScreenScaleX;
			m_ScaleY = m_CurrentScreen.ScreenScaleY;

			m_AddX = ToScreenX(pos.x);
			m_AddY = ToScreenY(pos.y);
			m_ScaleX = m_CurrentScreen.ScreenScaleX * scale;
			m_ScaleY = m_CurrentScreen.ScreenScaleY * scale;
		}
		else
		{
			// In matrix mode the local transform is appended to the screen matrix instead.
			GUI.matrix = m_CurrentScreen.ScreenMatrix * Matrix4x4.TRS(ToScreenPoint(pos), Quaternion.identity, new Vector3(scale, scale, 1));
		}
		m_BasePos = pos;
		m_LocalScale = scale;
		// Local mouse = (virtual - pos) / scale; e.g. virtual 300, pos 100 and scale 2 give 100.
		m_LocalMouseDownPos = (m_VirtualMouseDownPos - pos) / scale;
		m_LocalMousePos = (m_VirtualMousePos - pos) / scale;
		return true;
	}

	/// <summary>
	/// Pops the transform saved by the matching Scaled BeginTransform and reapplies it in Restore
	/// mode, which skips customization and pushes nothing. With an empty stack it only raises the
	/// assertion.
	/// </summary>
	public static void EndTransform()
	{
		if (m_TransformStackCount > 0)
		{
			m_TransformStackCount--;
			BeginTransform(m_TransformStack[m_TransformStackCount].Pos, m_TransformStack[m_TransformStackCount].Scale, null, TransformMode.Restore);
		}
		else 
		{
			Assert.Check(m_TransformStackCount > 0, string.Empty);
		}
	}

	public static void SetUserScale(float scale)
	{
		// Stores 1 / scale for SetFontSize's automatic size class; BeginScreen resets it to 1.
		m_InvUserScale = 1 / scale;
	}

	public static Color MakeColor(float r, float g, float b, float a = 1.0f)
	{
		Color color;
		color.r = r;
		color.g = g;
		color.b = b;
		color.a = a;
		return color;
	}

	public static float ToScreenX(float x)
	{
		// Maps virtual to GUI pixels: with scale 1.5 and add 240, x 100 maps to 390, and
		// FromScreenX maps 390 back to 100. These always apply the current statics, unlike the
		// IfNeeded variants, which pass values through when GUI.matrix does the mapping.
		return (x * m_ScaleX) + m_AddX;
	}

	public static float ToScreenY(float y)
	{
		return (y * m_ScaleY) + m_AddY;
	}

	public static float FlipScreenY(float y)
	{
		// Gives y with a bottom-left origin, as Camera screen points use; FromScreenYFlipped is
		// its inverse.
		return Screen.height - ToScreenY(y);
	}

	public static float FromScreenX(float x)
	{
		return ((x-m_AddX) / m_ScaleX);
	}

	public static float FromScreenY(float y)
	{
		return ((y - m_AddY) / m_ScaleY);
	}

	public static float FromScreenYFlipped(float y)
	{
		return (Screen.height - y - m_AddY) / m_ScaleY;
	}

	public static float ScaleX(float x)
	{
		return x * m_ScaleX;
	}

	public static float ScaleY(float y)
	{
		return y * m_ScaleY;
	}

	public static float UnscaleX(float x)
	{
		return x / m_ScaleX;
	}

	public static float UnscaleY(float y)
	{
		return y / m_ScaleY;
	}

	public static float CalcTextHeight(GUIStyle style, string text, float width)
	{
		// Measures at the scaled width and returns the height in virtual units.
		return UnscaleHeight(style.CalcHeight(new GUIContent(text), ToScaledWidth(width)));
	}

	public static Rect ToScreenRect(Rect rect)
	{
		Rect result = new Rect
		{
			x = ToScreenX(rect.x),
			y = ToScreenY(rect.y),
			width = ScaleX(rect.width),
			height = ScaleY(rect.height)
		};
		return result;
	}

	public static Rect ScaleRect(Rect rect)
	{
		Rect result = new Rect
		{
			x = ScaleX(rect.x),
			y = ScaleY(rect.y),
			width = ScaleX(rect.width),
			height = ScaleY(rect.height)
		};
		return result;
	}

	public static Rect FromScreenRect(Rect rect)
	{
		Rect result = new Rect
		{
			x = FromScreenX(rect.x),
			y = FromScreenY(rect.y),
			width = UnscaleX(rect.width),
			height = UnscaleY(rect.height)
		};
		return result;
	}

	public static Rect ToUserRect(Rect rect)
	{
		Rect result = new Rect
		{
			x = FromScreenXIfNeeded(rect.x),
			y = FromScreenYIfNeeded(rect.y),
			width = UnscaleWidth(rect.width),
			height = UnscaleHeight(rect.height)
		};
		return result;
	}

	public static Rect ToUserRectIfNeeded(Rect rect)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return rect;
		}
		return ToUserRect(rect);
	}

	public static Vector2 FromScreenPoint(Vector2 point)
	{
		Vector2 vector2 = new Vector2
		{
			x = FromScreenX(point.x),
			y = FromScreenY(point.y)
		};
		return vector2;
	}

	public static Vector2 FromScreenPointIfNeeded(Vector2 point)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return point;
		}
		return FromScreenPoint(point);
	}

	public static Vector2 UnscalePoint(Vector2 point)
	{
		Vector2 vector2 = new Vector2
		{
			x = UnscaleX(point.x),
			y = UnscaleY(point.y)
		};
		return vector2;
	}

	public static Vector2 UnscalePointIfNeeded(Vector2 point)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return point;
		}
		return UnscalePoint(point);
	}

	public static float ToScaledWidth(float width)
	{
		// Returns the value unchanged when IgnoreScale is set, because GUI.matrix already performs
		// the scaling.
		return m_CurrentScreen.IgnoreScale ? width : (width * m_ScaleX);
	}

	public static float ToScaledHeight(float height)
	{
		return m_CurrentScreen.IgnoreScale ? height : (height * m_ScaleY);
	}

	public static float ToScreenXIfNeeded(float x)
	{
		return m_CurrentScreen.IgnoreScale ? x : ToScreenX(x);
	}

	public static float ToScreenYIfNeeded(float y)
	{
		return m_CurrentScreen.IgnoreScale ? y : ToScreenY(y);
	}

	public static Vector2 ScalePointToScreen(Vector2 point)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return point;
		}
		point.x = ToScreenX(point.x);
		point.y = ToScreenY(point.y);
		return point;
	}

	public static Vector2 ScalePoint(Vector2 point)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return point;
		}
		point.x = ScaleX(point.x);
		point.y = ScaleY(point.y);
		return point;
	}

	public static float UnscaleWidth(float width)
	{
		return m_CurrentScreen.IgnoreScale ? width : (width / m_ScaleX);
	}

	public static float UnscaleHeight(float height)
	{
		return m_CurrentScreen.IgnoreScale ? height : (height / m_ScaleY);
	}

	public static float FromScreenXIfNeeded(float x)
	{
		return m_CurrentScreen.IgnoreScale ? x : FromScreenX(x);
	}

	public static float FromScreenYIfNeeded(float y)
	{
		return m_CurrentScreen.IgnoreScale ? y : FromScreenY(y);
	}

	public static Rect ToScreenRectIfNeeded(Rect rect)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return rect;
		}
		return ToScreenRect(rect);
	}

	public static Rect ToDrawRect(Rect rect)
	{
		return ToScreenRectIfNeeded(rect);
	}

	public static Vector2 ToScreenPoint(Vector2 point)
	{
		if (m_CurrentScreen.IgnoreScale)
		{
			return point;
		}
		point.x = ToScreenX(point.x);
		point.y = ToScreenY(point.y);
		return point;
	}

	public static Vector2 ToDrawPoint(Vector2 point)
	{
		return ToScreenPoint(point);
	}

	public static bool RectsOverlap(Rect first, Rect second)
	{
		// Uses strict comparisons, so rects that only share an edge do not overlap.
		return first.x < second.xMax && first.xMax > second.x && first.y < second.yMax && first.yMax > second.y;
	}

	/// <summary>
	/// Sets the shared label's font, content offset and size. A size of 0 means 12. In Auto mode,
	/// size * m_LocalScale * m_InvUserScale picks the class: at least 12.5 gives Large, at least 11
	/// gives Medium, anything else Small. So 12 at scale 1 is Medium and 12 at scale 1.1 (13.2) is
	/// Large. A nonzero style fontSize is a percentage of the requested size, after which the
	/// screen scale and user font scale apply.
	/// </summary>
	public static void SetFontSize(float size = 0, FontSizeClass sizeClass = FontSizeClass.Auto)
	{
		float fontSize;
		if (size == 0)
		{
			size = es_DefaultFontSize;
		}
		fontSize = size * m_LocalScale;
		if (sizeClass == FontSizeClass.Auto)
		{
			float userSize = fontSize * m_InvUserScale;
			if (userSize >= 12.5f)
			{
				sizeClass = FontSizeClass.Large;
			}
			else if (userSize >= 11)
			{
				sizeClass = FontSizeClass.Medium;
			}
			else
			{
				sizeClass = FontSizeClass.Small;
			}
		}
		m_Label.font = m_UnityFont[(int)sizeClass];
		m_Label.contentOffset = m_Style[(int)sizeClass].contentOffset * fontSize * 0.01f * m_ScaleY * m_FontScale;
		if (m_Style[(int)sizeClass].fontSize != 0)
		{
			size *= m_Style[(int)sizeClass].fontSize * 0.01f;
		}
		if (!m_CurrentScreen.IgnoreScale)
		{
			size *= m_ScaleY;
		}
		m_Label.fontSize = Mathf.RoundToInt(size * m_FontScale);
	}

	public static float AlignOffset(float pos, float size, TextAlign align)
	{
		// Start keeps pos; Center subtracts half the size and End subtracts all of it, so pos 100
		// with size 40 gives 80 or 60.
		switch (align)
		{
			case TextAlign.Center:
				return pos - (size*0.5f);
			case TextAlign.End:
				return pos - size;
			default:
				return pos;
		}
	}

	/// <summary>
	/// Measures text with the shared label at its current size and places m_TextZone, in GUI
	/// pixels, aligned at the converted anchor. Boxed text is padded by border on each side
	/// horizontally and by border - 2 vertically, so border 5 adds 10 and 6.
	/// </summary>
	public static GUIStyle PrepareText(string text, float x, float y, TextAlign alignX = TextAlign.Center, TextAlign alignY = TextAlign.Center, bool boxed = false, float border = 5.0f)
	{
		m_TextContent.text = text;
		Vector2 size = MeasureText(m_Label, m_TextContent);
		if (boxed)
		{
			size.x += border * 2;
			size.y += (border - 2) * 2;
		}
		m_TextZone.x = AlignOffset(ToScreenXIfNeeded(x), size.x, alignX);
		m_TextZone.y = AlignOffset(ToScreenYIfNeeded(y), size.y, alignY);
		m_TextZone.width = size.x;
		m_TextZone.height = size.y;
		return m_Label;
	}

	/// <summary>
	/// Draws a black copy at an offset that grows with font size: fontSize 20 gives 0.9, so after
	/// the ceilings the shadow lands 2 pixels right and 1 down. m_TextZone is rounded in place
	/// first, so the shadow and the main label both sit on whole pixels.
	/// </summary>
	public static void DrawTextShadow(string text, GUIStyle style)
	{
		float offset = ((m_Label.fontSize != 0) ? (0.5f + 0.02f * (float)m_Label.fontSize) : 1.25f);
		Color contentColor = GUI.contentColor;
		GUI.contentColor = Color.black;
		m_TextZone.x = Mathf.Round(m_TextZone.x);
		m_TextZone.y = Mathf.Round(m_TextZone.y);

		//round the pos in order to get a nice black outline  (everything looks blurry otherwise)
		Rect position = new Rect
		{
			x = Mathf.Ceil(m_TextZone.x + offset * 1.25f + 0.5f),
			y = Mathf.Ceil(m_TextZone.y + offset),
			width = m_TextZone.width,
			height = m_TextZone.height
		};
		GUI.Label(position, text, style);
		GUI.contentColor = contentColor;
	}

	/// <summary>
	/// Draws text anchored at (x, y) in virtual units and returns the zone in GUI pixels. For
	/// example, 300-pixel text with a 200-pixel maxWidth is scaled by 0.667. Boxed text draws the
	/// box over the padded zone, then shrinks the zone back to the text before the shadow and label
	/// are drawn.
	/// </summary>
	public static Rect Text(string text, float x, float y, TextAlign alignX = TextAlign.Center, TextAlign alignY = TextAlign.Center, bool shadow = true, bool boxed = false, float maxWidth = 99999, GUIStyle boxStyle = null, float border = 5)
	{
		GUIStyle style = PrepareText(text, x, y, alignX, alignY, boxed, border);
		maxWidth = ToScaledWidth(maxWidth);
		// Text wider than maxWidth is squeezed horizontally around the anchor point. The matrix is
		// restored at the end.
		bool squeezed = m_TextZone.width > maxWidth;
		if (squeezed)
		{
			m_TextMatBak = GUI.matrix;
			GUIUtility.ScaleAroundPivot(new Vector2(maxWidth / m_TextZone.width, 1), new Vector2(ToScreenXIfNeeded(x), ToScreenYIfNeeded(y)));
		}
		if (boxed)
		{
			//draw box bg
			if (boxStyle != null)
			{
				GUI.Box(m_TextZone, string.Empty, boxStyle);
			}
			else
			{
				GUI.Box(m_TextZone, string.Empty);
			}
			m_TextZone.width -= border * 2;
			m_TextZone.height -= (border - 2) * 2;
			m_TextZone.x += border;
			m_TextZone.y += (border - 2);
		}
		if (shadow)
		{
			DrawTextShadow(text, style);
		}
		GUI.Label(m_TextZone, text, style);
		// The saved matrix is restored whenever the squeeze above was applied.
		if (squeezed)
		{
			GUI.matrix = m_TextMatBak;
		}
		return m_TextZone;
	}

	/// <summary>
	/// Draws four copies in the outline color, shifted left, right, down and up by fontSize * 0.075
	/// * thickness (1.5 for fontSize 20), then the text on top in the original GUI.color.
	/// offsetCross is 0, so the copies lie on the axes; the right copy also moves one unit down and
	/// right.
	/// </summary>
	public static void DrawOutlinedText(string text, float x, float y, Color outlineColor, TextAlign alignX = TextAlign.Center, TextAlign alignY = TextAlign.Center, float thickness = 1)
	{
		Color color = GUI.color;
		GUI.color = outlineColor;
		float offset = m_Label.fontSize * 0.075f * thickness;
		float offsetCross = 0;
		Text(text, x - offset, y - offsetCross, alignX, alignY, false);
		Text(text, x + offset + 1, y + offsetCross + 1, alignX, alignY, false);
		Text(text, x - offsetCross, y + offset, alignX, alignY, false);
		Text(text, x + offsetCross, y - offset, alignX, alignY, false);
		GUI.color = color;
		Text(text, x, y, alignX, alignY, false);
	}

	/// <summary>
	/// Turns the rect into the anchor point its alignment implies (left, center or right edge, and
	/// likewise vertically). The rect width is used as maxWidth, so wider text is squeezed to fit.
	/// </summary>
	public static void Text(string text, Rect rect, bool shadow = false, TextAlign alignX = TextAlign.Center, TextAlign alignY = TextAlign.Center, GUIStyle boxStyle = null, float border = 5)
	{
		float x = rect.x;
		float y = rect.y;
		switch (alignX)
		{
		case TextAlign.Center:
			x += rect.width * 0.5f;
			break;
		case TextAlign.End:
			x += rect.width;
			break;
		}
		switch (alignY)
		{
		case TextAlign.Center:
			y += rect.height * 0.5f;
			break;
		case TextAlign.End:
			y += rect.height;
			break;
		}
		Text(text, x, y, alignX, alignY, shadow, false, rect.width, boxStyle, border);
	}

	public static bool IsTextHovered()
	{
		// In matrix mode m_TextZone shares the local mouse units; otherwise it is in GUI pixels
		// and is tested against the raw top-left-origin mouse position.
		if (m_CurrentScreen.IgnoreScale)
		{
			return m_TextZone.Contains(m_LocalMousePos);
		}
		return m_TextZone.Contains(m_MousePos);
	}

	public static string FormatText(out Vector2 size, bool upper, string format, string arg0, string arg1)
	{
		// Fills two placeholders and optionally uppercases with the invariant culture before
		// measuring through LayoutText.
		format = string.Format(format, arg0, arg1);
		if (upper)
		{
			format = format.ToUpperInvariant();
		}
		return LayoutText(out size, format);
	}

	public static string PrepareUpperText(out Vector2 size, bool upper, string text)
	{
		if (upper)
		{
			text = text.ToUpperInvariant();
		}
		return LayoutText(out size, text);
	}

	/// <summary>
	/// Returns the text unchanged and its size in virtual units. When m_MaxPixelPerLine is set, the
	/// height is that of the text wrapped at that width, and the width is the unwrapped width
	/// capped at it. Otherwise the size is the single-line size.
	/// </summary>
	public static string LayoutText(out Vector2 size, string text)
	{
		if (m_MaxPixelPerLine > 0)
		{
			GUIContent content = new GUIContent(text);
			size.y = UnscaleHeight(m_Label.CalcHeight(content, ToScaledWidth(m_MaxPixelPerLine)));
			float minWidth;
			float maxWidth;
			m_Label.CalcMinMaxWidth(content, out minWidth, out maxWidth);
			size.x = Mathf.Min(m_MaxPixelPerLine, UnscaleWidth(maxWidth));
		}
		else
		{
			m_LayoutContent.text = text;
			size = UnscalePointIfNeeded(MeasureText(m_Label, m_LayoutContent));
		}
		return text;
	}

	private static Vector2 MeasureText(GUIStyle style, GUIContent content)
	{
		Vector2 result = style.CalcSize(content);
		return result;
	}

	public static void SetTextPos(Vector2 pos)
	{
		m_TextPos = pos;
	}

	// Print at the current text position
	public static void PrintFormat(string format, params object[] Param)
	{
		PrintFormatted(false, format, Param);
	}

	public static void PrintFormatted(bool upper, string format, params object[] Param)
	{
		Print(string.Format(format, Param), upper);
	}

	/// <summary>
	/// Uppercasing is done here, so the inner Print receives false for upper; the size comes from
	/// LayoutText.
	/// </summary>
	public static void Print(string text, bool upper = false, bool shadow = true, float maxWidth = 0)
	{
		if (upper)
		{
			text = text.ToUpperInvariant();
		}
		Vector2 size;
		text = LayoutText(out size, text);
		Print(text, size, false, shadow, maxWidth);
	}

	/// <summary>
	/// Draws text at m_TextPos in virtual units with the current BigText, an optional background
	/// and a drop shadow, then advances m_TextPos. Only one horizontal fit applies, in this order:
	/// wrapping when m_MaxPixelPerLine is set, a squeeze to maxWidth, or auto-shrink into the
	/// m_ShrinkLx..m_ShrinkRx band. Any GUI.matrix change is undone at the end.
	/// </summary>
	public static void Print(string text, Vector2 size, bool upper = false, bool shadow = true, float maxWidth = 0)
	{
		var matrixChanged = false;
		if (upper)
		{
			text = text.ToUpperInvariant();
		}

		// A non-default alignment in the font switches the label to upper-center or upper-right
		// for this call; it is reset to upper-left at the end.
		if (m_Font.icv != default(TextAlign))
		{
			m_Label.alignment = m_Font.icv == TextAlign.Center ? TextAnchor.UpperCenter : TextAnchor.UpperRight;
		}

		var startX = m_TextPos.x;

		if (m_MaxPixelPerLine > 0)
		{
		}
		else if (maxWidth > 0)
		{
			if (size.x > maxWidth)
			{
				m_TextMatBak = GUI.matrix;
				Vector2 pivotCoordinates = ScalePointToScreen(new Vector2(m_TextPos.x + MenuEntry.ScaleForAlign(size.x, m_Font.icv), m_TextPos.y));
				GUIUtility.ScaleAroundPivot(new Vector2(maxWidth / size.x, 1), pivotCoordinates);
				matrixChanged = true;
			}
		}
		else if (m_AutoShrinkText && m_ShrinkLx < m_ShrinkRx)
		{
			// Auto-shrink example: with band 0..200, startX 150 and width 100, the text overflows
			// by 50, so it is scaled to (100 - 50) / 100 = 0.5 around its aligned anchor.
			if (startX < m_ShrinkLx || startX + size.x > m_ShrinkRx)
			{
				float overflow = Mathf.Max(m_ShrinkLx - startX, 0) + Mathf.Max(startX + size.x - m_ShrinkRx, 0);
				float shrink = (size.x - overflow) / size.x;
				m_TextMatBak = GUI.matrix;
				Vector2 pivotCoordinates2 = ScalePointToScreen(new Vector2(m_TextPos.x + MenuEntry.ScaleForAlign(size.x, m_Font.icv), m_TextPos.y));
				GUIUtility.ScaleAroundPivot(new Vector2(shrink, 1), pivotCoordinates2);
				matrixChanged = true;
			}
		}
		m_LastPrintLx = startX;
		m_LastPrintRx = startX + size.x;

		var backRect = new Rect();
		// A background is drawn only when the font's background color is visible and its wrap mode
		// is not None. The drawable is the font's own for Custom, a circle for Circle, a blended
		// rectangle if the color is partly transparent, and an opaque rectangle otherwise; the
		// rect is padded by the font's Extra margins.
		var hasBackground = m_Font.ShadowColor.a > 0&& m_Font.icx!=TextStyle.TextWrap.None;
		if (hasBackground)
		{
			Drawable shader;
			if (m_Font.icx == TextStyle.TextWrap.Custom)
			{
				shader = m_Font.Renderer;
			}
			else if (m_Font.icx == TextStyle.TextWrap.Circle)
			{
				shader = m_pCircleShader;
			}
			else if (m_Font.ShadowColor.a < 1)
			{
				shader = m_pRectBlendShader;
			}
			else
			{
				shader = m_pRectangleShader;
			}
			backRect.x = startX - m_Font.Extra.Left;
			backRect.y = m_TextPos.y - m_Font.Extra.Top;
			backRect.width = size.x + m_Font.Extra.Left + m_Font.Extra.Right;
			backRect.height = size.y + m_Font.Extra.Top + m_Font.Extra.Bottom;
			shader.Draw(backRect, m_Font.ShadowColor, null, false);
		}
		m_TextZone = new Rect(startX, m_TextPos.y, size.x, size.y);
		// Drop shadow: black at 70% of the text alpha, shifted by BaseSize * Offset virtual units
		// and snapped to whole pixels.
		if (m_Font.Offset > 0)
		{
			Color shadowColor = Color.black;
			shadowColor.a = 0.7f * m_Font.TextColor.a;
			float shadowOffset = m_Font.BaseSize * m_Font.Offset;
			Color contentColor = GUI.contentColor;
			GUI.contentColor = shadowColor;
			Rect position = m_TextZone;
			position.x += shadowOffset;
			position.y += shadowOffset;
			position = ToScreenRectIfNeeded(position);
			position.x = Mathf.Round(position.x);
			position.y = Mathf.Round(position.y);
			GUI.Label(position, text, m_Label);
			GUI.contentColor = contentColor;
		}
		// GUI.color stays at the text color after this call.
		GUI.color = m_Font.TextColor;
		GUI.Label(ToScreenRectIfNeeded(m_TextZone), text, m_Label);
		// With a background, the text position moves to the background's bottom-right corner.
		// Otherwise it moves right by the width; a wrapped print also moves down by its height and
		// turns wrapping off, so wrapping applies to one print only.
		if (hasBackground)
		{
			m_TextPos.x = backRect.xMax;
			m_TextPos.y = backRect.yMax;
		}
		else
		{
			m_TextPos.x += size.x;
			if (m_MaxPixelPerLine > 0)
			{
				m_TextPos.y += size.y;
				m_MaxPixelPerLine = 0;
			}
		}
		m_Label.alignment = TextAnchor.UpperLeft;
		if (matrixChanged)
		{
			GUI.matrix = m_TextMatBak;
		}
	}

	/// <summary>
	/// Without m_CustomTextField this uses GUI.TextField; when a style is given, the style overload
	/// is used, which takes no maxLength. The custom path edits the text itself: navigation keys
	/// and Delete act on KeyDown, characters from InputBuffer.gpc are inserted only on Repaint, and
	/// the field is drawn as plain text with a blinking caret character.
	/// </summary>
	public static string DrawTextField(Rect rect, string text, GUIStyle style = null, int maxLength = 0)
	{
		if (!m_CustomTextField)
		{
			if (style != null)
			{
				return GUI.TextField(ToDrawRect(rect), text, style);
			}
			if (maxLength > 0)
			{
				return GUI.TextField(ToDrawRect(rect), text, maxLength);
			}
			return GUI.TextField(ToDrawRect(rect), text);
		}
		// The caret is kept only while the caller passes back the text this field returned last;
		// any other text puts the caret at the end.
		if (text != m_LastTextFieldValue || m_CaretPos > text.Length)
		{
			m_CaretPos = text.Length;
		}
		if (Event.current.type == EventType.KeyDown)
		{
			switch (Event.current.keyCode)
			{
				case KeyCode.LeftArrow:
					if (m_CaretPos > 0)
					{
						m_CaretPos--;
					}
					break;
				case KeyCode.RightArrow:
					if (m_CaretPos < text.Length)
					{
						m_CaretPos++;
					}
					break;
				case KeyCode.Delete:
					if (m_CaretPos < text.Length)
					{
						// Delete removes the character after the caret; storing the result keeps
						// the caret in place on the next call.
						m_LastTextFieldValue = text = text.Substring(0, m_CaretPos) + text.Substring(m_CaretPos + 1, text.Length - m_CaretPos - 1);
					}
					break;
				case KeyCode.Home:
					m_CaretPos = 0;
					break;
				case KeyCode.End:
					m_CaretPos = text.Length;
					break;
			}
		}
		if (Event.current.type != EventType.Repaint)
		{
			return text;
		}
		string typed = InputBuffer.gpc;
		foreach (char ch in typed)
		{
			// Code 8 is backspace and removes the character before the caret. Line breaks are
			// dropped, and other characters are inserted at the caret until maxLength is reached,
			// where 0 means no limit.
			if (ch == 8)
			{
				if (m_CaretPos > 0)
				{
					text = text.Substring(0, m_CaretPos - 1) + text.Substring(m_CaretPos, text.Length - m_CaretPos);
					m_CaretPos--;
				}
				continue;
			}
			if (ch == '\n' || ch == '\r')
			{
				continue;
			}
			if (maxLength == 0 || text.Length < maxLength)
			{
				text = text.Substring(0, m_CaretPos) + ch + text.Substring(m_CaretPos, text.Length - m_CaretPos);
				m_CaretPos++;
			}
		}
		// The buffer is emptied so the same keystrokes are not inserted twice.
		InputBuffer.gpc = string.Empty;
		if (style == null)
		{
			DrawStretchedBox(rect, m_TooltipBgStyle);
		}
		string display = text.Substring(0, m_CaretPos);
		// Blink: bit 8 of realtime * 24 flips every 8 / 24 s, showing '|' half the time and
		// otherwise '.', or ':' once the text has reached maxLength.
		display += (((int)(Time.realtimeSinceStartup * 24f) & 8) == 0) ? '|' : ((maxLength == 0 || text.Length < maxLength) ? '.' : ':');
		display += text.Substring(m_CaretPos, text.Length - m_CaretPos);
		Text(display, rect, false);
		m_LastTextFieldValue = text;
		return text;
	}

	public static Vector3 ScreenToWorld(Vector3 pos)
	{
		// x and y are virtual units converted to bottom-left-origin screen pixels, as the Camera
		// API expects; z passes through as the distance from the camera.
		pos.x = ToScreenX(pos.x);
		pos.y = FlipScreenY(pos.y);
		return m_Active.m_Camera.ScreenToWorldPoint(pos);
	}

	public static Ray ScreenRay(Vector3 pos)
	{
		pos.x = ToScreenX(pos.x);
		pos.y = FlipScreenY(pos.y);
		return m_Active.m_Camera.ScreenPointToRay(pos);
	}

	public static Vector3 WorldToScreen(Vector3 pos, Camera camera = null)
	{
		// The inverse mapping: returns virtual x and y with a top-left origin and the camera depth
		// in z. camera defaults to the active component's camera.
		pos = (camera ?? m_Active.m_Camera).WorldToScreenPoint(pos);
		pos.x = FromScreenX(pos.x);
		pos.y = FromScreenYFlipped(pos.y);
		return pos;
	}

	public static bool IsAltDown()
	{
		// Inside OnGUI the current event's modifier state is used; otherwise the keys are polled.
		return (Event.current)!=null?(Event.current.alt):(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
	}

	public static bool ShiftDown()
	{
		return (Event.current) != null ? (Event.current.shift) : (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
	}

	public static Rect InflateRect(Rect rect, float margin = 15, float extraTop = 0, float extraBottom = 0)
	{
		// Grows the rect by margin on every side, plus extra at the top and bottom: margin 15
		// turns (100, 100, 50, 20) into (85, 85, 80, 50).
		rect.x -= margin;
		rect.width += margin * 2;
		rect.y -= (margin + extraTop);
		rect.height += margin * 2 + extraBottom + extraTop;
		return rect;
	}

	public static void SetCursorLock(bool locked = true)
	{
		Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
	}

	public static bool IsCursorUnlocked()
	{
		return Cursor.lockState != CursorLockMode.Locked;
	}

	public static Rect ScaleRectFromReference(float x, float y, float width, float height, float refWidth, float refHeight, ref Rect frame)
	{
		// Maps a rect given in a refWidth x refHeight design space into frame. With frame (10, 0,
		// 480, 360) and reference 960x720, the rect (100, 100, 200, 50) becomes (60, 50, 100, 25).
		refWidth = frame.width / refWidth;
		refHeight = frame.height / refHeight;
		return new Rect(frame.x + x * refWidth, frame.y + y * refHeight, width * refWidth, height * refHeight);
	}

	/// <summary>
	/// On a resolution change, marks every layout stale, rescales the skin fonts, refreshes the
	/// menu's 3D background and notifies the game. m_LastScreenWidth and m_LastScreenHeight are
	/// updated only by ApplyScreenLayout, so this repeats until a BeginScreen lays a config out.
	/// Exceptions are logged rather than thrown.
	/// </summary>
	public static void OnPreRender()
	{
		if (Screen.width != m_LastScreenWidth || Screen.height != m_LastScreenHeight)
		{
			try
			{
				m_Ratio = (float)Screen.width / (float)Screen.height;
				for (int i = 0; i < m_ScreenConfig.Length; i++)
				{
					m_ScreenConfig[i].IsLayoutReady = false;
				}

				UpdateFontSizes();
				if (MenuSystem.CurrentMenu != null)
				{
					MenuSystem.CurrentMenu.Update3DBackground(0, true);
				}
				CGameSys.m_pCurrent.OnGameReady();
			}
			catch (System.Exception ex)
			{
				Debug.LogErrorFormat("Crashed in OnPreRender : {0}", ex);
			}
		}
	}

	/// <summary>
	/// GUI.BeginGroup moves the origin to the group's corner, so the add terms are zeroed while the
	/// scale stays, and the local mouse becomes relative to the group. The add values are saved in
	/// a single slot that each call overwrites.
	/// </summary>
	public static void BeginClipGroup(Rect rect)
	{
		m_BakAddX = m_AddX;
		m_BakAddY = m_AddY;
		GUI.BeginGroup(ToScreenRectIfNeeded(rect));
		{
			{
				m_LocalMousePos.x = m_VirtualMousePos.x - rect.x;
				m_LocalMousePos.y = m_VirtualMousePos.y - rect.y;
			}
		}
		m_AddX = 0;
		m_AddY = 0;
	}

	public static void EndClipGroup()
	{
		// Restores the add terms and resets the local mouse to the virtual position, not to any
		// position a transform set before the group.
		m_AddX = m_BakAddX;
		m_AddY = m_BakAddY;
		m_LocalMousePos = m_VirtualMousePos;
		GUI.EndGroup();
	}

	public static Vector2 BeginScrollArea(Rect rect, Vector2 scroll, Rect content)
	{
		// Returns Unity's scroll position in GUI pixels. The local mouse positions are shifted by
		// the same scroll in virtual units, so hit tests match the scrolled content.
		scroll = GUI.BeginScrollView(ToDrawRect(rect), scroll, ToDrawRect(content));
		Vector2 offset = UnscalePointIfNeeded(scroll);
		{
			m_LocalMousePos += offset;
			m_LocalMouseDownPos += offset;
		}
		return scroll;
	}

	public static void EndScrollArea()
	{
		{
			// Resets the local mouse positions to the virtual ones rather than to their values
			// before the scroll area.
			m_LocalMousePos = m_VirtualMousePos;
		}
		{
			m_LocalMouseDownPos = m_VirtualMouseDownPos;
		}
		GUI.EndScrollView();
	}

	// Prepare to draw HUD
	public static void BeginFrame(MenuLayer layer)
	{
		// The screen is selected first because SetFontSize reads its scale and IgnoreScale.
		BeginScreen(layer);
		GUI.skin = m_GuiSkin;
		SetFontSize(0, FontSizeClass.Auto);
	}

	public static void ResetTooltip()
	{
		m_ToolTip = null;
		m_ToolTipForGui = false;
		m_NbClearToolTipFrame = 0;
	}

	public static void UpdateMousePos()
	{
		// Flips Input.mousePosition to a top-left origin, then maps it through the current
		// screen's inverse matrix, so m_CurrentScreen must already be set and laid out. For scale
		// 1.5 and add 240, pixel x 390 gives virtual 100.
		m_MousePos = Input.mousePosition;
		m_MousePos.y = Screen.height - m_MousePos.y;
		m_VirtualMousePos = m_CurrentScreen.InverseScreenMatrix.MultiplyPoint3x4(m_MousePos);
	}

	/// <summary>
	/// Sizes the tooltip in GUI pixels with the tooltip font and aligns it at (x, y); by default it
	/// sits 8 pixels up and left of the anchor. Returns the padded background rect in virtual
	/// units; the tooltip is drawn only when draw is set.
	/// </summary>
	public static Rect DrawTooltip(string text, float x, float y, float minHeight = 0, TextAlign alignX = TextAlign.End, TextAlign alignY = TextAlign.End, bool draw = true)
	{
		Rect result = new Rect();

		SetFontSize(es_DefaultFontSize * m_TooltipFontSizeScale, m_ToolTipFont);
		Vector2 size = MeasureText(m_Label, new GUIContent(text));
		if (minHeight > 0)
		{
			size.y = Mathf.Max(ToScaledHeight(minHeight), size.y);
		}
		result.x = AlignOffset(ToScreenXIfNeeded(x), size.x, alignX);
		result.y = AlignOffset(ToScreenYIfNeeded(y), size.y, alignY);
		if (alignX == TextAlign.End)
		{
			result.x -= 8;
		}
		if (alignY == TextAlign.End)
		{
			result.y -= 8;
		}
		result.width = size.x;
		result.height = size.y;
		if (m_ToolTipNextToCursor)
		{
			// Next to the cursor, a tooltip above the top edge flips below the point by its height
			// plus 50. If that then passes the bottom, it is pulled up and moved 50 right. Past
			// the right edge, a tooltip moved that way goes left of the point when there is room;
			// any other tooltip slides left until its right edge is 8 pixels inside the screen.
			bool movedBelow = false;
			if (result.y < 0)
			{
				result.y += result.height + ToScaledHeight(50);
				float bottom = result.y + result.height;
				if (bottom > Screen.height + 5)     // J'ai mis 5 pour faire disparaitre le bug du premier tooltip invisible.
				{
					result.y -= bottom - (Screen.height + 5);
					result.x += ToScaledWidth(50);
					movedBelow = true;
				}
			}
			if (result.xMax + 8 > Screen.width)
			{
				if (movedBelow)
				{
					float leftX = result.x - ToScaledWidth(60) - result.width;
					if (leftX >= 0)
					{
						result.x = leftX;
					}
				}
				else
				{
					result.x -= result.xMax + 8 - Screen.width;
				}
			}
		}
		// The background is padded 8 pixels left and right and 4 above and below, then converted
		// back to virtual units because DrawStretchedBox converts it again.
		Rect position = result;
		position.x -= 8;
		position.width += 16;
		position.y -= 4;
		position.height += 8;
		position = ToUserRect(position);
		if (draw)
		{
			DrawStretchedBox(position, m_TooltipBgStyle);
			GUI.Label(result, text, m_Label);
		}
		return position;
	}

	private void DrawCursor(CursorKind kind)
	{
		// Skipped while the cursor is locked. Draws a 40x40 virtual-unit image: centered kinds
		// shift by 20 so the pointer sits in the middle, and the others shift by 1 so the tip sits
		// on the pointer.
		if (!IsCursorUnlocked())
		{
			return;
		}
		float x = m_VirtualMousePos.x;
		float y = m_VirtualMousePos.y;
		if (m_CursorCentered[(int)kind])
		{
			x -= 20;
			y -= 20;
		}
		else
		{
			x--;
			y--;
		}
		GUI.DrawTexture(ToScreenRectIfNeeded(new Rect(x, y, 40, 40)), m_CursorList[(int)kind]);
	}

	/// <summary>
	/// Builds the dropdown item style once: gray text that turns white on hover over a 2x2 fully
	/// transparent hover texture, with 4-pixel padding on each side and the current skin font size.
	/// </summary>
	public static void InitListItemStyle()
	{
		if (m_ListItemStyle != null)
		{
			return;
		}
		m_ListItemStyle = new GUIStyle();
		m_ListItemStyle.normal.textColor = Color.white;
		Texture2D texture2D = new Texture2D(2, 2);
		Color[] pixels = new Color[4];
		Color color = MakeColor(1, 1, 1, 0);
		for (int i = 0; i < pixels.Length; i++)
		{
			pixels[i] = color;
		}
		texture2D.SetPixels(pixels);
		texture2D.Apply();
		m_ListItemStyle.hover.background = texture2D;
		m_ListItemStyle.onHover.background = texture2D;
		m_ListItemStyle.hover.textColor = Color.white;
		m_ListItemStyle.onHover.textColor = Color.white;
		m_ListItemStyle.normal.textColor = Color.gray;
		m_ListItemStyle.onNormal.textColor = Color.gray;
		RectOffset padding = m_ListItemStyle.padding;
		int margin = 4;
		m_ListItemStyle.padding.bottom = margin;
		m_ListItemStyle.padding.top = margin;
		m_ListItemStyle.padding.right = margin;
		padding.left = margin;
		m_ListItemStyle.fontSize = m_SkinFontSize;
	}

	public static int DrawDropdown(Rect rect, ref bool open, int selected, string label, string[] items, out float height)
	{
		// Uses the skin's button and box styles by name together with the list item style, so
		// InitListItemStyle must have run.
		return DrawDropdownList(rect, ref open, selected, label, items, out height, "button", "box", m_ListItemStyle);
	}

	/// <summary>
	/// A mouse down inside rect opens the list and takes the hot control. The next mouse up while
	/// open counts as a release, which closes the list after this call's selection. While open, the
	/// selected item is rotated to row 0, the list is drawn as a one-column grid over rect, and the
	/// rotation is undone, so items is unchanged on return. height is the list height in virtual
	/// units, or 0 when closed.
	/// </summary>
	public static int DrawDropdownList(Rect rect, ref bool open, int selected, string label, string[] items, out float height, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle itemStyle)
	{
		bool released = false;
		int controlID = GUIUtility.GetControlID(m_PopupListHash, FocusType.Passive);
		EventType typeForControl = Event.current.GetTypeForControl(controlID);
		switch (typeForControl)
		{
			case EventType.MouseDown:
				if (!(rect.Contains(Event.current.mousePosition)))
				{
					break;
				}
				GUIUtility.hotControl = controlID;
				open = true;
				break;
			case EventType.MouseUp:
				if (open)
				{
					released = true;
				}
				break;
		}

		if (open)
		{
			//re-center the main index of the chosen display in the list
			string selectedItem = items[selected];
			for (int j = selected; j > 0; j--)
			{
				items[j] = items[j - 1];
			}
			items[0] = selectedItem;
			height = itemStyle.CalcHeight(new GUIContent(items[0]), 1) * (float)items.Length;
			Rect listRect = new Rect(rect.x, rect.y, rect.width, height);
			height = UnscaleHeight(height);

			GUI.Box(listRect, string.Empty, boxStyle);

			int clicked = GUI.SelectionGrid(listRect, 0, items, 1, itemStyle);
			for (int k = 0; k < selected; k++)
			{
				items[k] = items[k + 1];
			}
			items[selected] = selectedItem;
			// Grid rows map back past the rotation: with A, B, C, D and C selected, the grid shows
			// C, A, B, D, so row 1 selects index 0 and row 3 selects index 3, while row 0 keeps
			// the selection.
			if (released && clicked > 0)
			{
				if (clicked > selected)
				{
					selected = clicked;
				}
				else
				{
					selected = clicked - 1;
				}
			}
		}
		else
		{
			height = 0;
		}
		if (released)
		{
			open = false;
		}
		return selected;
	}

	/// <summary>
	/// Rotates the GUI matrix about from by the segment's angle in degrees (57.29578 per radian)
	/// and draws a texture strip as long as the segment, centered on the line by half the width
	/// rounded up. The matrix is restored afterwards, and GUI.color is left at color.
	/// </summary>
	public static void DrawLine(Vector2 from, Vector2 to, Color color, float width = 1)
	{
		Matrix4x4 matrix = GUI.matrix;
		if (!m_LineTex)
		{
			m_LineTex = new Texture2D(1, 1);
		}
		GUI.color = color;
		Vector2 delta = to - from;
		float angle = 57.29578f * Mathf.Atan2(delta.y, delta.x);
		float halfWidth = Mathf.Ceil(width * 0.5f);
		GUIUtility.RotateAroundPivot(angle, from);
		GUI.DrawTexture(new Rect(from.x, from.y - halfWidth, delta.magnitude, width), m_LineTex);
		GUI.matrix = matrix;
	}

	/// <summary>
	/// Created on the first DrawLine call and reused afterwards.
	/// </summary>
	public static Texture2D m_LineTex;
}
