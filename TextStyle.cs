using UnityEngine;

/// <summary>
/// The alignment, background and flag half of TextStyle (sizes and colours are in MenuScriptsAndTexts.cs).
/// </summary>
public partial class TextStyle
{
	public enum TextAlignment
	{
		icd,	// reset (ResetDefaults)
		ice,	// StyledText
		icg,	// BigText, copied TextSettings, the 3D item font
	}

	/// <summary>The shape drawn behind a printed text in its ShadowColor (see CustomGui.Print).</summary>
	public enum TextWrap
	{
		ich,	// plain rectangle (RectangleBlend when the colour is translucent); the default
		None,	// no background ("#NoBg")
		Custom,	// the font's own Renderer
		Circle,
	}

	[System.Flags]
	public enum TextFlags
	{
		icl = 1,	// set by StyledText, cleared by BigText
		icm = 2,	// fixed width ("FixedWidth"; "PropWidth" clears it)
		icn = 4,	// the "Font3D" font was defined
	}

	public TextAlignment gkt;

	public TextFlags gep;

	public CustomGui.TextAlign icv;	// horizontal alignment

	public CustomGui.TextAlign icw;	// vertical alignment

	public TextWrap icx;

	public FontDefaults fyf;
}
