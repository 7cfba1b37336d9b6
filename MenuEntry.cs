/*
 * Lays out and draws one menu entry (text, image, bound 3D model, frame, selection glyphs and
 * arrow entries) through the shared CustomGui font state, and reports mouse hover to the caller.
 * DrawItem is the main path: it runs UpdateSize, draws any frame host first, picks a font,
 * re-measures through ApplyLayout, draws image and text at Bounds and Offset shifted by the given
 * position, adds selection glyphs and arrow entries, then hit-tests with CheckHover. ApplyLayout
 * turns measured sizes into alignment offsets kept in Offset, Size and Bounds, so drawing depends
 * on it having run with the current font. Much of the state is static and shared, including
 * CustomGui.m_Font, MenuSystem cursor and item settings, ActiveEntry, HoverRect and formatArgs, so
 * entries are laid out and drawn one after another.
 */
using System;
using UnityEngine;

public partial class MenuEntry
{
	public MenuEntry()
	{
	}

	/// <summary>
	/// Falls back to a fixed marker when Name is null, so debug output never shows an empty string
	/// for an unnamed entry.
	/// </summary>
	public override string ToString()
	{
		return this.Name ?? "--null--";
	}

	/// <summary>
	/// Copies sizing and styling only; text, text sources, images, flags and Bounds stay as they
	/// were. Layout is filled through its own CopyFrom, so this entry keeps its existing TextStyle
	/// object, while the other members are plain assignments.
	/// </summary>
	public void CopyFrom(MenuEntry other)
	{
		this.MaxWidth = other.MaxWidth;
		this.ContentWidth = other.ContentWidth;
		this.Offset = other.Offset;
		this.Style = other.Style;
		this.Layout.CopyFrom(other.Layout);
		this.Background = other.Background;
		this.Size = other.Size;
	}

	/// <summary>
	/// Returns how much of a measured extent lies before the anchor for a given alignment: zs gives
	/// 0, Center gives half, and End or any other value gives the whole extent. For example, a
	/// width of 80 becomes 0, 40 or 80.
	/// </summary>
	public static float ScaleForAlign(float value, CustomGui.TextAlign align)
	{
		switch (align)
		{
		case CustomGui.TextAlign.zs:
			return 0f;
		default:
			if (align != CustomGui.TextAlign.Center)
			{
				return value;
			}
			return value * 0.5f;
		case CustomGui.TextAlign.End:
			return value;
		}
	}

	/// <summary>
	/// Measures the entry with the current CustomGui font and stores the result as an alignment
	/// offset. Offset first gets the previous Size added back and then loses the new one, so
	/// repeated calls do not accumulate: with Center alignment, growing from 40 to 60 wide moves
	/// Offset.x by 20 - 30 = -10. Measurement is capped at MaxWidth through m_MaxPixelPerLine,
	/// which is reset to 0 before returning.
	/// </summary>
	public void ApplyLayout(string text = null, bool updateSize = true)
	{
		if (updateSize)
		{
			this.UpdateSize();
		}
		// Undoes the shift applied by the previous call before the new size is computed.
		this.Offset += this.Size;
		CustomGui.m_MaxPixelPerLine = this.MaxWidth;
		bool hasText = this.HasText();
		bool hasImage = this.Image != null || this.Binding != null;
		// An explicit text argument is measured in preference to the entry's own image or text.
		if (text != null)
		{
			CustomGui.LayoutText(out this.Size, text);
		}
		else if (hasImage)
		{
			this.Size = this.Bounds.size;
		}
		else if (hasText)
		{
			// With gcv the raw Text is measured as is; otherwise the formatted text goes through
			// PrepareUpperText, with gda passed as its flag.
			if ((this.gep & MenuEntry.DisplayFlags.gcv) != (MenuEntry.DisplayFlags)0)
			{
				CustomGui.LayoutText(out this.Size, this.Text);
			}
			else
			{
				CustomGui.PrepareUpperText(out this.Size, (this.gep & MenuEntry.DisplayFlags.gda) != (MenuEntry.DisplayFlags)0, this.GetFormattedText());
			}
		}
		else
		{
			this.Size = this.Bounds.size;
		}
		// The frames receive the full measured size here, before the alignment scaling below
		// reduces Size to just the part that lies before the anchor.
		if (this.PrimaryFrame != null)
		{
			this.PrimaryFrame.Extent = this.Size;
		}
		if (this.SecondaryFrame != null)
		{
			this.SecondaryFrame.Extent = this.Size;
		}
		// From here on Size holds only the aligned part of the extent; for example, a 100 by 20
		// box with Center and zs becomes (50, 0).
		this.Size.x = MenuEntry.ScaleForAlign(this.Size.x, CustomGui.m_Font.icv);
		this.Size.y = MenuEntry.ScaleForAlign(this.Size.y, CustomGui.m_Font.icw);
		// When an entry has both an image and text, Size ends up describing the text.
		// Bounds.position is moved by the difference between the aligned text size and the aligned
		// image size, so the image keeps its place relative to the text anchor.
		if (hasText && hasImage && text == null)
		{
			this.Bounds.position = -this.Size;
			CustomGui.PrepareUpperText(out this.Size, (this.gep & MenuEntry.DisplayFlags.gda) != (MenuEntry.DisplayFlags)0, this.GetFormattedText());
			this.Size.x = MenuEntry.ScaleForAlign(this.Size.x, CustomGui.m_Font.icv);
			this.Size.y = MenuEntry.ScaleForAlign(this.Size.y, CustomGui.m_Font.icw);
			this.Bounds.position += this.Size;
		}
		// The padding comes from Layout.Extra on the aligned side only: Left or Top for zs, minus
		// Right or Bottom for End, and nothing for Center. The image bounds move together with the
		// text.
		if (hasText)
		{
			Vector2 padding = Vector2.zero;
			switch (CustomGui.m_Font.icv)
			{
			case CustomGui.TextAlign.zs:
				padding.x = this.Layout.Extra.Left;
				break;
			case CustomGui.TextAlign.End:
				padding.x = -this.Layout.Extra.Right;
				break;
			}
			switch (CustomGui.m_Font.icw)
			{
			case CustomGui.TextAlign.zs:
				padding.y = this.Layout.Extra.Top;
				break;
			case CustomGui.TextAlign.End:
				padding.y = -this.Layout.Extra.Bottom;
				break;
			}
			this.Size -= padding;
			if (hasImage)
			{
				this.Bounds.position -= padding;
			}
		}
		this.Offset -= this.Size;
		CustomGui.m_MaxPixelPerLine = 0f;
	}

	/// <summary>
	/// Index 0 is the main value and any other index is the secondary node Next. Returns an empty
	/// string when there are no Values or no secondary node. Sets ActiveEntry as a side effect
	/// before evaluating.
	/// </summary>
	public string GetIndexedText(int index = 0)
	{
		if (this.Values != null)
		{
			MenuEntry.ActiveEntry = this;
			if (index != 0)
			{
				if (this.Values.Next != null)
				{
					return ((ExprNode) this.Values.Next).GetString(null);
				}
			}
			else
			{
				return this.Values.GetString(null);
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds a display label for an input-binding INI entry. A companion entry in the same section
	/// is read (and created with 0 if missing) by replacing the last four characters of the key, so
	/// "FireType" reads "FireNum". Keys shorter than four characters give an empty label.
	/// </summary>
	public static string BuildKeyLabel(IniFile.IniEntry entry)
	{
		string label = string.Empty;
		string key = entry.Key;
		int prefixLength = key.Length - 4;
		if (prefixLength >= 0)
		{
			key = key.Substring(0, prefixLength) + "Num";
			IniFile.IniEntry numEntry = CGameSys.GetOrCreateIniEntry(entry.Section.Name, MenuSystem.Identity(key), 0.0);
			// Analog values look up the localized string "Axe" + number + ">" and use "<" only for
			// AnalogAxeNeg. If no translation exists, they fall back to the plain text "Axe 3 >".
			if (Helpers.StartsWithIgnoreCase(entry.AsString(string.Empty, false), "Analog"))
			{
				key = "Axe" + numEntry.AsString(string.Empty, false);
				key += ((!entry.AsString(string.Empty, false).Equals("AnalogAxeNeg", StringComparison.OrdinalIgnoreCase)) ? ">" : "<");
				string localized = MenuSystem.GetLocalized(key, false, false);
				if (localized != null)
				{
					label = localized;
				}
				else
				{
					label = "Axe " + numEntry.AsString(string.Empty, false) + " ";
					label += ((!entry.AsString(string.Empty, false).Equals("AnalogAxeNeg", StringComparison.OrdinalIgnoreCase)) ? ">" : "<");
				}
			}
			else
			{
				// Other values are localized as a device name and followed by the stored number
				// plus one, so a stored 0 shows as "1". Values with no translation are shown raw.
				string localizedDevice = MenuSystem.GetLocalized(entry.AsString(string.Empty, false), false, false);
				if (localizedDevice != null)
				{
					label = localizedDevice + string.Format(" {0:g}", numEntry.AsDouble(false) + 1.0);
					// For Hat, a second companion key ending in "Value" is read, and the localized
					// "Hat" + value is appended after a space.
					if (entry.AsString(string.Empty, false).Equals("Hat", StringComparison.OrdinalIgnoreCase))
					{
						key = entry.Key;
						key = key.Substring(0, key.Length - 4) + "Value";
						numEntry = CGameSys.GetOrCreateIniEntry(entry.Section.Name, MenuSystem.Identity(key), 0.0);
						key = "Hat" + numEntry.AsString(string.Empty, false);
						label = label + " " + MenuSystem.GetLocalized(key, true, false);
					}
				}
				else
				{
					label = entry.AsString(string.Empty, false);
				}
			}
		}
		return label;
	}

	/// <summary>
	/// The secondary frame is used only when it is requested and exists; otherwise the primary
	/// frame is returned, which may be null.
	/// </summary>
	public MenuEntry.Frame PickFrame(bool secondary)
	{
		if (secondary && this.SecondaryFrame != null)
		{
			return this.SecondaryFrame;
		}
		return this.PrimaryFrame;
	}

	/// <summary>
	/// Draws the entry at position and returns -1 or 1 when the mouse is over its left/top or
	/// right/bottom half, -2 when it is hovered without a hover refresh, or otherwise the result
	/// from the frame host's draw. It returns 0 early once a timed fade has run out.
	/// </summary>
	public int DrawItem(Menu menu, Vector2 position, MenuEntry.DisplayFlags flags = (MenuEntry.DisplayFlags) 0)
	{
		Vector2 origin = position;
		bool usedParentFont = false;
		bool usedCursor = false;
		int hoverResult = 0;
		int frameResult = 0;
		Drawable drawable = null;
		// -1 marks that no fade was applied, so the alphas are only restored near the end if they
		// were actually scaled.
		float savedAlpha = -1f;
		float savedFontAlpha = 0f;
		float savedShadowAlpha = 0f;
		this.UpdateSize();
		// Selected draws (gdk) use the secondary frame when one exists.
		MenuEntry.Frame frame = this.PickFrame((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0);
		if (frame != null)
		{
			// The frame is drawn as its own entry, enlarged by Padding on each side. With Extent
			// (100, 20) and Padding (4, 2), the host gets bounds of 108 by 24 and an offset of
			// this.Offset minus (4, 2). It is drawn with gdg and keeps the low two state bits only
			// when a secondary frame exists.
			MenuEntry host = frame.Host;
			host.Offset = this.Offset;
			host.Offset -= frame.Padding;
			host.Bounds.size = frame.Extent + frame.Padding * 2f;
			frameResult = host.DrawItem(menu, position, (MenuEntry.DisplayFlags)(((this.SecondaryFrame != null) ? ((int) flags & 3) : 0) | 524288));
		}
		TextSettings parentFont = this.ParentHost ?? ((menu != null) ? menu.SelectedFont : null);
		// A selected entry takes the parent host's or the menu's selected font unless gcm or gco
		// is set or gdb is passed. The font's size fields come from this entry's Layout when gcn
		// is set or there is no TextSource. The saved Style is put back right after SetFont, and
		// ApplyLayout runs again because the metrics have changed.
		if ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 && parentFont != null && (this.gep & (MenuEntry.DisplayFlags.gcm | MenuEntry.DisplayFlags.gco)) == (MenuEntry.DisplayFlags)0 && (flags & MenuEntry.DisplayFlags.gdb) == (MenuEntry.DisplayFlags)0)
		{
			parentFont.Font.CopyFrom(parentFont);
			parentFont.Font.Renderer = parentFont.Renderer;
			GUIStyle savedStyle = parentFont.Font.Style;
			parentFont.Font.Style = this.Style.Style;
			if ((this.gep & MenuEntry.DisplayFlags.gcn) != (MenuEntry.DisplayFlags)0 || this.TextSource == null)
			{
				parentFont.Font.ico = this.Layout.ico;
				parentFont.Font.BaseSize = this.Layout.BaseSize;
				parentFont.Font.LineHeight = this.Layout.LineHeight;
				parentFont.Font.Spacing = this.Layout.Spacing;
				parentFont.Font.MaxSize = this.Layout.MaxSize;
				parentFont.Font.MaxWidth = this.Layout.MaxWidth;
			}
			CustomGui.SetFont(parentFont.Font);
			CustomGui.m_Font.icv = this.Layout.icv;
			CustomGui.m_Font.icw = this.Layout.icw;
			parentFont.Font.Style = savedStyle;
			// UpdateSize already ran at the top of DrawItem, so it is not repeated here.
			this.ApplyLayout(null, false);
			usedParentFont = true;
		}
		else
		{
			this.Style.CopyFrom(this.Layout);
			// The renderer is taken from the parent only for selected entries with gco; otherwise
			// the entry's own Background is used.
			if ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 && (this.gep & MenuEntry.DisplayFlags.gco) != (MenuEntry.DisplayFlags)0 && parentFont != null && parentFont.Renderer != null)
			{
				this.Style.Renderer = parentFont.Renderer;
			}
			else
			{
				this.Style.Renderer = this.Background;
			}
			CustomGui.SetFont(this.Style);
			// The entry is re-measured only when formatted values meet a non-default horizontal
			// alignment, or when gcl is passed. Otherwise the offsets from the last ApplyLayout
			// are reused.
			if ((this.Values != null && CustomGui.m_Font.icv != default(CustomGui.TextAlign)) || (flags & MenuEntry.DisplayFlags.gcl) != (MenuEntry.DisplayFlags)0)
			{
				this.ApplyLayout(null, false);
			}
		}
		position += this.Offset;
		// Timer element 0 holds a start time and element 1 a fade length. remaining = start + fade
		// - now, so alpha stays full until now passes start and falls to zero at start + fade. For
		// example, with a fade of 2 and remaining 0.5, all three alphas are multiplied by 0.25;
		// once remaining drops below 0, nothing is drawn.
		if ((this.gep & MenuEntry.DisplayFlags.gcx) != (MenuEntry.DisplayFlags)0 && this.Timer != null)
		{
			float fadeTime = this.Timer.GetFloat(1);
			float remaining = (float)(this.Timer.GetDouble(0) + (double)fadeTime - Helpers.RealTime);
			if (remaining < 0f)
			{
				return hoverResult;
			}
			if (remaining < fadeTime)
			{
				float fade = remaining / fadeTime;
				savedAlpha = this.Layout.TextColor.a;
				savedFontAlpha = CustomGui.m_Font.TextColor.a;
				savedShadowAlpha = CustomGui.m_Font.ShadowColor.a;
				CustomGui.m_Font.TextColor.a = CustomGui.m_Font.TextColor.a * fade;
				this.Layout.TextColor.a = this.Layout.TextColor.a * fade;
				CustomGui.m_Font.ShadowColor.a = CustomGui.m_Font.ShadowColor.a * fade;
			}
		}
		// area is the entry's screen rectangle, used for drawing, slider fractions, glyph
		// placement and the final hover test.
		Rect area = this.Bounds;
		area.position += position;
		if (this.Binding != null)
		{
			this.Update3dMenu(position);
		}
		if (this.Image != null)
		{
			drawable = this.Image;
			// A hover image replaces the image when the entry is selected, or when the mouse is
			// over it in the current menu without gcr and gdh. Otherwise a selected entry may draw
			// the shared cursor sprite instead.
			if ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 || (this.HoverImage != null && MenuSystem.IsCurrentMenu && (flags & MenuEntry.DisplayFlags.gcr) == (MenuEntry.DisplayFlags)0 && (this.gep & MenuEntry.DisplayFlags.gdh) == (MenuEntry.DisplayFlags)0 && area.Contains(MenuSystem.VirtualMousePos)))
			{
				if (this.HoverImage != null)
				{
					drawable = this.HoverImage;
				}
				else if ((this.gep & MenuEntry.DisplayFlags.gcq) == (MenuEntry.DisplayFlags)0 && MenuSystem.CursorSprite != null && (this.gep & MenuEntry.DisplayFlags.gcp) == (MenuEntry.DisplayFlags)0)
				{
					usedCursor = true;
					drawable = MenuSystem.CursorSprite;
					if ((this.gep & MenuEntry.DisplayFlags.gcp) != (MenuEntry.DisplayFlags)0)
					{
						drawable.hyj = this.Image.hyj;
						drawable.hyk = this.Image.hyk;
					}
					// The shared cursor sprite gets the image's dii value only for this draw, and
					// is handed null again after drawing.
					drawable.dij(this.Image.dii());
				}
			}
			if (!drawable.die(Drawable.a.hvo))
			{
				drawable.Draw(area, this);
			}
			// ItemX and ItemY settings record the far corner of the drawn area relative to the
			// original position, unless a frame exists or gdc is set.
			if (frame == null && (this.gep & MenuEntry.DisplayFlags.gdc) == (MenuEntry.DisplayFlags)0)
			{
				MenuSystem.ItemXSetting.SetDouble(area.xMax - origin.x);
				MenuSystem.ItemYSetting.SetDouble(area.yMax - origin.y);
			}
			if (usedCursor)
			{
				MenuSystem.CursorSprite.dij(null);
			}
			// Negative sizes are turned into a positive rectangle: x = 50 with width -20 becomes x
			// = 30 with width 20. A flipped height also moves position.y up so that the text below
			// lines up.
			if (area.width < 0f)
			{
				float right = area.xMax;
				area.width = -area.width;
				area.x = right;
			}
			if (area.height < 0f)
			{
				float bottom = area.yMax;
				area.height = -area.height;
				area.y = bottom;
				position.y -= area.height;
			}
		}
		// While selected, and not drawn as a frame or arrow (gdg), the mouse fraction along the
		// area is stored as AxisOverride, using the vertical axis when gcz is set. With x = 100,
		// width 200 and the mouse at 150, this gives 0.25. Any value outside 0 to 1 becomes -1.
		if ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 && (flags & MenuEntry.DisplayFlags.gdg) == (MenuEntry.DisplayFlags)0)
		{
			if ((this.gep & MenuEntry.DisplayFlags.gcz) != (MenuEntry.DisplayFlags)0)
			{
				if (MenuSystem.VirtualMousePos.y >= area.y && MenuSystem.VirtualMousePos.y <= area.yMax)
				{
					MenuSystem.AxisOverride = (MenuSystem.VirtualMousePos.y - area.y) / area.height;
				}
			}
			else if (MenuSystem.VirtualMousePos.x >= area.x && MenuSystem.VirtualMousePos.x <= area.xMax)
			{
				MenuSystem.AxisOverride = (MenuSystem.VirtualMousePos.x - area.x) / area.width;
			}
			if (MenuSystem.AxisOverride < 0f || MenuSystem.AxisOverride > 1f)
			{
				MenuSystem.AxisOverride = -1f;
			}
		}
		bool hasText = this.HasText();
		if (hasText || ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 && (this.Image != null || (!hasText && (this.gep & MenuEntry.DisplayFlags.gcq) != (MenuEntry.DisplayFlags)0))))
		{
			float savedScale = CustomGui.m_Font.ico;
			this.Style.Kerning = this.Spacing;
			if (hasText)
			{
				CustomGui.m_MaxPixelPerLine = this.MaxWidth;
				// The item being edited is printed fully transparent, while MenuSystem keeps its
				// text color and origin.
				if (this == MenuSystem.EditedItemData)
				{
					MenuSystem.TextColor = CustomGui.m_Font.TextColor;
					MenuSystem.EditOrigin = position;
					CustomGui.m_Font.TextColor.a = 0f;
				}
				CustomGui.SetTextPos(position);
				CustomGui.Print(this.GetFormattedText(), (this.gep & MenuEntry.DisplayFlags.gda) != (MenuEntry.DisplayFlags)0, true, this.ContentWidth);
				// After Print, m_TextZone and m_TextPos describe the printed text. The caret
				// settings store the end position relative to the original position.
				Vector2 textSize = CustomGui.m_TextZone.size;
				MenuSystem.CaretXSetting.SetDouble(CustomGui.m_TextPos.x - origin.x);
				MenuSystem.CaretYSetting.SetDouble(CustomGui.m_TextPos.y - origin.y);
				if (frame == null && this.Image == null && (this.gep & MenuEntry.DisplayFlags.gdc) == (MenuEntry.DisplayFlags)0)
				{
					MenuSystem.ItemXSetting.SetDouble(position.x + textSize.x + CustomGui.m_Font.Extra.Right - origin.x);
					MenuSystem.ItemYSetting.SetDouble(position.y + textSize.y + CustomGui.m_Font.Extra.Bottom - origin.y);
				}
				// Without an image, area shrinks to the printed text's extents plus the font's
				// Extra margins, so the glyphs and the hover test wrap the text.
				if (drawable == null)
				{
					area.x = CustomGui.m_LastPrintLx - CustomGui.m_Font.Extra.Left;
					area.xMax = CustomGui.m_LastPrintRx + CustomGui.m_Font.Extra.Right;
					area.y = position.y - CustomGui.m_Font.Extra.Top;
					area.yMax = position.y + textSize.y + CustomGui.m_Font.Extra.Bottom;
				}
			}
			// The selection glyphs are drawn for selected entries without a secondary frame or
			// gcy. The font is scaled by the menu's SelectSymbolScale, and BaseSize and ico are
			// restored afterwards.
			if ((flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0 && (hasText || !usedCursor || (flags & MenuEntry.DisplayFlags.gck) != (MenuEntry.DisplayFlags)0) && this.SecondaryFrame == null && (this.gep & MenuEntry.DisplayFlags.gcy) == (MenuEntry.DisplayFlags)0)
			{
				float savedBaseSize = CustomGui.m_Font.BaseSize;
				float left = area.x;
				float top = area.y;
				CustomGui.m_AutoShrinkText = false;
				Vector2 contentSize = (drawable != null || hasText) ? area.size : this.Bounds.size;
				float symbolScale = (menu == null) ? 1f : menu.SelectSymbolScale;
				CustomGui.m_Font.ico = savedScale * symbolScale;
				CustomGui.m_Font.BaseSize *= symbolScale;
				string firstGlyph;
				string secondGlyph;
				if ((this.gep & MenuEntry.DisplayFlags.gcz) != (MenuEntry.DisplayFlags)0)
				{
					if ((flags & MenuEntry.DisplayFlags.gck) != (MenuEntry.DisplayFlags)0)
					{
						secondGlyph = MenuSystem.ArrowDownGlyph;
						firstGlyph = MenuSystem.ArrowUpGlyph;
					}
					else
					{
						firstGlyph = MenuSystem.ArrowDownGlyph;
						secondGlyph = MenuSystem.ArrowUpGlyph;
					}
					Vector2 glyphSize;
					CustomGui.LayoutText(out glyphSize, firstGlyph);
					float glyphHeight = glyphSize.y;
					float startY = area.y;
					CustomGui.m_Font.ShadowColor = CustomGui.es_Color_Transparent;
					// The bounce factor sin(10t) + 1.5 ranges from 0.5 to 2.5, and maxBounce uses
					// its top value so that area always covers the glyphs. With a glyph height of
					// 20, the offset runs from 2 to 10 pixels, and area grows by 10 plus the glyph
					// height on each end.
					float bounce = glyphHeight * 0.2f * (Mathf.Sin((float)(Helpers.RealTime * 10.0)) + 1.5f);
					float maxBounce = glyphHeight * 0.2f * 2.5f;
					area.y = position.y - glyphSize.y - maxBounce;
					MenuSystem.CursorInfoA.Pos.y = position.y - bounce - glyphSize.y;
					CustomGui.LayoutText(out glyphSize, secondGlyph);
					area.yMax = startY + contentSize.y + maxBounce + glyphSize.y;
					MenuSystem.CursorInfoA.Pos.x = position.x + contentSize.x * 0.5f - glyphSize.x * 0.5f * symbolScale;
					MenuSystem.CursorInfoB.Pos.x = MenuSystem.CursorInfoA.Pos.x;
					MenuSystem.CursorInfoB.Pos.y = startY + bounce + contentSize.y;
				}
				else
				{
					if ((flags & MenuEntry.DisplayFlags.gck) != (MenuEntry.DisplayFlags)0)
					{
						secondGlyph = MenuSystem.ArrowRightGlyph;
						firstGlyph = MenuSystem.ArrowLeftGlyph;
					}
					else
					{
						firstGlyph = MenuSystem.ArrowRightGlyph;
						secondGlyph = MenuSystem.ArrowLeftGlyph;
					}
					Vector2 glyphSize;
					CustomGui.LayoutText(out glyphSize, firstGlyph);
					float glyphWidth = glyphSize.x;
					float startX = area.x;
					CustomGui.m_Font.ShadowColor = CustomGui.es_Color_Transparent;
					// The horizontal bounce uses a quarter of the glyph width: a 16-pixel glyph
					// moves 2 to 10 pixels outward from each side.
					float bounce = glyphWidth * 0.25f * (Mathf.Sin((float)Helpers.RealTime * 10f) + 1.5f);
					float maxBounce = glyphWidth * 0.25f * 2.5f;
					area.x = left - glyphSize.x - maxBounce;
					MenuSystem.CursorInfoA.Pos.x = left - glyphSize.x - bounce;
					CustomGui.LayoutText(out glyphSize, secondGlyph);
					area.xMax = startX + contentSize.x + maxBounce + glyphSize.x;
					MenuSystem.CursorInfoA.Pos.y = top + contentSize.y * 0.5f - glyphSize.y * 0.5f * symbolScale;
					MenuSystem.CursorInfoB.Pos.x = startX + contentSize.x + bounce;
					MenuSystem.CursorInfoB.Pos.y = MenuSystem.CursorInfoA.Pos.y;
				}
				// The glyphs are not printed here; their strings, positions, font and style are
				// handed to MenuSystem through CursorInfoA and CursorInfoB.
				MenuSystem.ItemHeld = true;
				MenuSystem.CursorInfoA.fyc = firstGlyph;
				MenuSystem.CursorInfoB.fyc = secondGlyph;
				MenuSystem.DefaultFont = CustomGui.m_Font;
				MenuSystem.ItemSettingsA.CopyFrom(CustomGui.m_Font);
				MenuSystem.LabelStyle = this.Style.Style;
				CustomGui.m_Font.BaseSize = savedBaseSize;
			}
			CustomGui.m_AutoShrinkText = false;
			CustomGui.m_Font.ico = savedScale;
		}
		// Arrow entries are drawn only for selectable draws (gcr) when the entry has gdd or gde.
		// Their flags drop the three low state bits and add gdg, so the nested draws skip the
		// slider and AxisOverride logic.
		if ((this.gep & MenuEntry.DisplayFlags.gdf) != (MenuEntry.DisplayFlags)0 && (flags & MenuEntry.DisplayFlags.gcr) != (MenuEntry.DisplayFlags)0)
		{
			MenuEntry.DisplayFlags arrowFlags = (flags & ~(MenuEntry.DisplayFlags)7) | MenuEntry.DisplayFlags.gdg;
			Rect arrowRect = default(Rect);
			if ((this.gep & MenuEntry.DisplayFlags.gcz) != (MenuEntry.DisplayFlags)0)
			{
				MenuEntry upEntry = MenuSystem.ArrowUpItem.Display;
				MenuEntry downEntry = MenuSystem.ArrowDownItem.Display;
				Vector2 upPos;
				upPos.x = area.x + area.width * 0.5f;
				upPos.y = area.y;
				Vector2 downPos;
				downPos.x = upPos.x;
				downPos.y = area.yMax;
				float width = area.width;
				if ((this.gep & MenuEntry.DisplayFlags.gdd) != (MenuEntry.DisplayFlags)0)
				{
					// Vertical arrows take the area's width, and their height is derived from
					// Aspect: a width of 40 and an Aspect of 2 give a height of 20. The area grows
					// to include each arrow, so the inside test covers both.
					upEntry.Bounds.height = width / upEntry.Aspect;
					upEntry.Bounds.width = width;
					area.yMin -= upEntry.Bounds.height;
				}
				if ((this.gep & MenuEntry.DisplayFlags.gde) != (MenuEntry.DisplayFlags)0)
				{
					downEntry.Bounds.height = width / downEntry.Aspect;
					downEntry.Bounds.width = width;
					area.height += downEntry.Bounds.height;
				}
				bool inside = area.Contains(MenuSystem.VirtualMousePos);
				if ((this.gep & MenuEntry.DisplayFlags.gdd) != (MenuEntry.DisplayFlags)0)
				{
					upEntry.Style.CopyFrom(upEntry.Layout);
					CustomGui.SetFont(upEntry.Style);
					upEntry.ApplyLayout(null, true);
					arrowRect = upEntry.Bounds;
					arrowRect.position += upPos + upEntry.Offset;
					// An arrow lights up when the mouse is over it, or when the mouse is inside
					// the combined area on its half (or anywhere in it if it is the only arrow).
					// It also lights up when the mouse is outside and the entry itself is
					// selected.
					if (arrowRect.Contains(MenuSystem.VirtualMousePos) || (inside && ((this.gep & MenuEntry.DisplayFlags.gde) == (MenuEntry.DisplayFlags)0 || MenuSystem.VirtualMousePos.y < area.y + area.height * 0.5f)))
					{
						MenuSystem.HoverArea = arrowRect;
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else if (!inside && (flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0)
					{
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					upEntry.DrawItem(menu, upPos, arrowFlags);
				}
				if ((this.gep & MenuEntry.DisplayFlags.gde) != (MenuEntry.DisplayFlags)0)
				{
					downEntry.Style.CopyFrom(downEntry.Layout);
					CustomGui.SetFont(downEntry.Style);
					downEntry.ApplyLayout(null, true);
					arrowRect = downEntry.Bounds;
					arrowRect.position = downPos + downEntry.Offset;
					if (arrowRect.Contains(MenuSystem.VirtualMousePos) || (inside && ((this.gep & MenuEntry.DisplayFlags.gdd) == (MenuEntry.DisplayFlags)0 || MenuSystem.VirtualMousePos.y > area.y + area.height * 0.5f)))
					{
						MenuSystem.FocusArea = arrowRect;
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else if (!inside && (flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0)
					{
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else
					{
						arrowFlags &= ~(MenuEntry.DisplayFlags)3;
					}
					downEntry.DrawItem(menu, downPos, arrowFlags);
				}
			}
			else
			{
				MenuEntry leftEntry = MenuSystem.ArrowLeftItem.Display;
				MenuEntry rightEntry = MenuSystem.ArrowRightItem.Display;
				Vector2 leftPos;
				leftPos.x = area.x;
				leftPos.y = area.y + area.height * 0.5f;
				Vector2 rightPos;
				rightPos.x = area.xMax;
				rightPos.y = leftPos.y;
				float height = area.height;
				if ((this.gep & MenuEntry.DisplayFlags.gdd) != (MenuEntry.DisplayFlags)0)
				{
					// Horizontal arrows take the area's height, and their width is height times
					// Aspect: a height of 30 with an Aspect of 0.5 gives a width of 15.
					leftEntry.Bounds.height = height;
					leftEntry.Bounds.width = height * leftEntry.Aspect;
					area.xMin -= leftEntry.Bounds.width;
				}
				if ((this.gep & MenuEntry.DisplayFlags.gde) != (MenuEntry.DisplayFlags)0)
				{
					rightEntry.Bounds.height = height;
					rightEntry.Bounds.width = height * rightEntry.Aspect;
					area.width += rightEntry.Bounds.width;
				}
				bool inside = area.Contains(MenuSystem.VirtualMousePos);
				if ((this.gep & MenuEntry.DisplayFlags.gdd) != (MenuEntry.DisplayFlags)0)
				{
					leftEntry.Style.CopyFrom(leftEntry.Layout);
					CustomGui.SetFont(leftEntry.Style);
					leftEntry.ApplyLayout(null, true);
					arrowRect = leftEntry.Bounds;
					arrowRect.position += leftPos + leftEntry.Offset;
					if (arrowRect.Contains(MenuSystem.VirtualMousePos) || (inside && ((this.gep & MenuEntry.DisplayFlags.gde) == (MenuEntry.DisplayFlags)0 || MenuSystem.VirtualMousePos.x < area.x + area.width * 0.5f)))
					{
						MenuSystem.HoverArea = arrowRect;
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else if (!inside && (flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0)
					{
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					leftEntry.DrawItem(menu, leftPos, arrowFlags);
				}
				if ((this.gep & MenuEntry.DisplayFlags.gde) != (MenuEntry.DisplayFlags)0)
				{
					rightEntry.Style.CopyFrom(rightEntry.Layout);
					CustomGui.SetFont(rightEntry.Style);
					rightEntry.ApplyLayout(null, true);
					arrowRect = rightEntry.Bounds;
					arrowRect.position += rightPos + rightEntry.Offset;
					if (arrowRect.Contains(MenuSystem.VirtualMousePos) || (inside && ((this.gep & MenuEntry.DisplayFlags.gdd) == (MenuEntry.DisplayFlags)0 || MenuSystem.VirtualMousePos.x > area.x + area.width * 0.5f)))
					{
						MenuSystem.FocusArea = arrowRect;
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else if (!inside && (flags & MenuEntry.DisplayFlags.gdk) != (MenuEntry.DisplayFlags)0)
					{
						arrowFlags |= MenuEntry.DisplayFlags.gdk;
					}
					else
					{
						arrowFlags &= ~(MenuEntry.DisplayFlags)3;
					}
					rightEntry.DrawItem(menu, rightPos, arrowFlags);
				}
			}
		}
		// Rotation is in radians. The hit area is shrunk by (1 - max(|cos|, |sin|)) / 2 on each
		// side: at 0.785 (45 degrees), that is about 0.146, so a width of 100 loses about 14.6 on
		// each side.
		if (this.Rotation != 0f)
		{
			float shrink = (1f - Mathf.Max(Mathf.Abs(Mathf.Cos(this.Rotation)), Mathf.Abs(Mathf.Sin(this.Rotation)))) * 0.5f;
			float inset = area.width * shrink;
			area.x += inset;
			area.xMax -= inset;
			inset = area.height * shrink;
			area.y += inset;
			area.yMax -= inset;
		}
		hoverResult = this.CheckHover(area, flags);
		if (savedAlpha >= 0f)
		{
			this.Layout.TextColor.a = savedAlpha;
			CustomGui.m_Font.TextColor.a = savedFontAlpha;
			CustomGui.m_Font.ShadowColor.a = savedShadowAlpha;
		}
		// The borrowed parent font is dropped by re-applying this entry's own style and layout, so
		// the next entry starts from its own settings.
		if (usedParentFont)
		{
			this.Style.CopyFrom(this.Layout);
			CustomGui.SetFont(this.Style);
			this.ApplyLayout(null, false);
		}
		if (hoverResult != 0)
		{
			return hoverResult;
		}
		return frameResult;
	}

	/// <summary>
	/// Shows the model named by Binding through the shared menu 3D camera, fitted to this entry's
	/// screen rectangle. The model is re-created only when the name changes, and the old GameObject
	/// is destroyed first. New models are moved to the Menu3D layer with light and reflection
	/// probes turned off.
	/// </summary>
	public void Update3dMenu(Vector2 position)
	{
		string modelName = this.Binding.GetText();
		if (this.Menu3d == null || this.Menu3d.name != modelName)
		{
			if (this.Menu3d != null)
			{
				UnityEngine.Object.Destroy(this.Menu3d.gameObject);
			}
			this.Menu3d = CGameSys.InstantiateModel(modelName, CGameSys.ModelLocation.fvu).AddComponent<CMenuObject3d>();
			this.Menu3d.name = modelName;
			Helpers.SetLayerRecursive(this.Menu3d.transform, LayerMask.NameToLayer("Menu3D"));
			Helpers.SetProbeUsage(this.Menu3d.transform, UnityEngine.Rendering.LightProbeUsage.Off, UnityEngine.Rendering.ReflectionProbeUsage.Off);
		}
		else
		{
			this.Menu3d.crd();
		}
		Camera cameraMenu3D = CGameSys.m_pCurrent.m_CameraMenu3D;
		if (CGameSys.m_VisibilityCameraMenu3D.crd())
		{
			GameObject gameObject = this.Menu3d.gameObject;
			Vector3 extents = Helpers.RendererExtents(gameObject);
			// The camera distance is set so that the larger half-extent, with a 1.25 margin, fills
			// the field of view: distance = r * 1.25 * 0.5 / tan(fov / 2), where 0.017453292
			// converts degrees to radians. A radius of 2 with a 60-degree FOV gives about 2.17.
			float radius = Mathf.Max(Mathf.Abs(extents.x), Mathf.Abs(extents.y));
			float margin = 1.25f;
			float distance = radius * margin * 0.5f / Mathf.Tan(cameraMenu3D.fieldOfView * 0.5f * 0.017453292f);
			gameObject.transform.localPosition = cameraMenu3D.transform.localPosition + new Vector3(0f, 0f, distance);
			Rect rect = this.Bounds;
			rect.position = position;
			rect = CustomGui.ToScreenRect(rect);
			// GUI coordinates run top-down while Camera.pixelRect runs bottom-up, so y is flipped.
			// The rectangle is then grown by the margin around its center and moved by half a
			// pixel.
			rect.y = (float)Screen.height - rect.yMax;
			rect.position = rect.center - rect.size * margin * 0.5f;
			rect.size *= margin;
			rect.position = rect.center - rect.size * 0.5f;
			rect.position -= new Vector2(0.5f, 0.5f);
			cameraMenu3D.pixelRect = rect;
			// The clip planes bracket the model by 2 units on each side, and the near plane never
			// goes below 0.1.
			cameraMenu3D.nearClipPlane = Mathf.Max(0.1f, distance - 2f);
			cameraMenu3D.farClipPlane = distance + 2f;
		}
	}

	/// <summary>
	/// Falls back to TextSource when Text is null. Callers here reach it only after HasText or
	/// Refresh has set one of the two.
	/// </summary>
	public string GetText()
	{
		return this.Text ?? this.TextSource.GetText(false);
	}

	/// <summary>
	/// With Values, Text is used as a format string and filled with GetIndexedText(0) and
	/// GetIndexedText(1). formatCache holds the last three arguments in slots 0 to 2 and the result
	/// in slot 3. At the first changed argument, that argument and the later ones are copied and
	/// string.Format runs once, so unchanged values reuse the cached string.
	/// </summary>
	public string GetFormattedText()
	{
		if (this.Values != null)
		{
			if (this.formatCache == null)
			{
				this.formatCache = new string[4];
			}
			// formatArgs is a static scratch array that every entry overwrites on each call.
			MenuEntry.formatArgs[0] = this.GetText();
			MenuEntry.formatArgs[1] = this.GetIndexedText(0);
			MenuEntry.formatArgs[2] = this.GetIndexedText(1);
			for (int i = 0; i < 3; i++)
			{
				if (MenuEntry.formatArgs[i] != this.formatCache[i])
				{
					for (int j = i; j < 3; j++)
					{
						this.formatCache[j] = MenuEntry.formatArgs[j];
					}
					this.formatCache[3] = string.Format(MenuEntry.formatArgs[0], MenuEntry.formatArgs[1], MenuEntry.formatArgs[2]);
				}
			}
			return this.formatCache[3];
		}
		return this.GetText();
	}

	public bool HasText()
	{
		return this.TextSource != null || this.Text != null;
	}

	public bool HasAltText()
	{
		return this.AltTextSource != null || this.AltText != null;
	}

	public string GetAltText()
	{
		return this.AltText ?? this.AltTextSource.GetText(false);
	}

	/// <summary>
	/// Hit-tests rect against the virtual mouse, or against the current item's connected 3D object
	/// when the mouse is outside. Zero-width rectangles and menus that are not current return 0.
	/// Without ForceHoverRefresh, a hover returns -2; with it, the result is -1 or 1 by which half
	/// the mouse is in, using y when gcz is set. For example, x = 0, width 100 and the mouse at 30
	/// give -1.
	/// </summary>
	public int CheckHover(Rect rect, MenuEntry.DisplayFlags flags)
	{
		int result = 0;
		if (MenuSystem.IsCurrentMenu && rect.width > 0f)
		{
			bool inside = rect.Contains(MenuSystem.VirtualMousePos);
			if (!inside)
			{
				C3dMenuObject menuObject = MenuItem.CurrentItem.GetConnectedObject(ActivationSlot.gwl, true);
				if (menuObject != null)
				{
					inside = menuObject.m_MouseIn;
				}
			}
			if (inside)
			{
				// HoverRect records the last rectangle found under the mouse.
				MenuEntry.HoverRect = rect;
				if (!MenuSystem.ForceHoverRefresh)
				{
					result = -2;
					// Alternate text is resolved through the active editor only for non-selectable
					// draws with gcu here, but with either condition in the refresh branch.
					// ClickConsumed then stops ClearHelpState from running for a later selectable
					// entry.
					if (this.HasAltText() && MenuSystem.ActiveEditor != null && (flags & MenuEntry.DisplayFlags.gcr) == (MenuEntry.DisplayFlags)0 && (this.gep & MenuEntry.DisplayFlags.gcu) != (MenuEntry.DisplayFlags)0)
					{
						MenuSystem.ActiveEditor.ResolveDisplay(this, null);
						MenuEntry.ClickConsumed = true;
					}
				}
				else
				{
					if (this.HasAltText() && MenuSystem.ActiveEditor != null && ((flags & MenuEntry.DisplayFlags.gcr) != (MenuEntry.DisplayFlags)0 || (this.gep & MenuEntry.DisplayFlags.gcu) != (MenuEntry.DisplayFlags)0))
					{
						MenuSystem.ActiveEditor.ResolveDisplay(this, null);
						MenuEntry.ClickConsumed = true;
					}
					else if ((flags & MenuEntry.DisplayFlags.gcr) != (MenuEntry.DisplayFlags)0 && MenuSystem.ActiveEditor != null && !MenuEntry.ClickConsumed)
					{
						MenuSystem.ActiveEditor.ClearHelpState();
					}
					if ((this.gep & MenuEntry.DisplayFlags.gcz) != (MenuEntry.DisplayFlags)0)
					{
						if (MenuSystem.VirtualMousePos.y < rect.y + rect.height * 0.5f)
						{
							result = -1;
						}
						else
						{
							result = 1;
						}
					}
					else if (MenuSystem.VirtualMousePos.x < rect.x + rect.width * 0.5f)
					{
						result = -1;
					}
					else
					{
						result = 1;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds this entry's text from another entry's alternate text. For a slider of kind hca,
	/// the current value picks a step entry in the focused menu. ActionChain values 0 and 1 bound
	/// the range and value 2 gives the step count, or the range's width when it is 0. For example,
	/// a range of 0 to 10 with a current value of 3 gives step 3.
	/// </summary>
	public string Refresh(MenuEntry entry, MenuItem item = null)
	{
		MenuSystem.PreviousItem = null;
		MenuEntry stepEntry = null;
		if (item != null && item.SlideType == MenuItem.SlideKind.hca)
		{
			float current = (float) item.ActionChain.GetDouble(-1);
			float ratio = (current - (float) item.ActionChain.GetDouble(0)) / ((float) item.ActionChain.GetDouble(1) - (float) item.ActionChain.GetDouble(0));
			float steps = (float) item.ActionChain.GetDouble(2);
			if (steps == 0f)
			{
				steps = Mathf.Abs((float) item.ActionChain.GetDouble(1) - (float) item.ActionChain.GetDouble(0));
			}
			bool absDelta = item.HasAbsDeltaFlag();
			int step;
			if (absDelta)
			{
				step = (int) ((current - (float) item.ActionChain.GetDouble(0)) / Mathf.Abs((float) item.ActionChain.GetDouble(2)));
			}
			else
			{
				step = Mathf.RoundToInt(steps * ratio);
			}
			// The increment and later decrement leave a step inside the range unchanged, and turn
			// one outside it into -1. Step 0 keeps the passed entry.
			if (step < 0 || (!absDelta && (float) step > steps))
			{
				step = 0;
			}
			else
			{
				step++;
			}
			step--;
			if (step != 0 && MenuSystem.FocusedMenu != null)
			{
				// The step is added as two decimal digits to the last two characters of the item's
				// name, with a carry. For "Slot05" and step 7, '5' + 7 passes '9', so it drops by
				// 10 to '2' and the previous '0' becomes '1', giving "Slot12".
				this.labelBuilder.Length = 0;
				this.labelBuilder += item.Display.Name;
				int length = this.labelBuilder.Length;
				this.labelBuilder.Builder[length - 1] += (char) (step % 10);
				if (this.labelBuilder.Builder[length - 1] > '9')
				{
					this.labelBuilder.Builder[length - 1] -= '\n';
					this.labelBuilder.Builder[length - 2] += '\u0001';
				}
				this.labelBuilder.Builder[length - 2] += (char) (step / 10);
				item = MenuSystem.FocusedMenu.FindItem(this.labelBuilder.ToString(), false, false);
				if (item != null)
				{
					stepEntry = item.Display;
				}
			}
		}
		MenuEntry source = stepEntry ?? entry;
		// gcw formats the alternate text with the value as a double. A Value node formats it with
		// the value's string and its Next string (or empty). Plain AltText is copied. Otherwise
		// Text is cleared and TextSource is switched, so GetText then follows the source.
		if ((source.gep & MenuEntry.DisplayFlags.gcw) != (MenuEntry.DisplayFlags)0)
		{
			this.Text = string.Format(source.GetAltText(), source.Value.GetDouble());
			return this.Text;
		}
		else if (source.Value != null)
		{
			this.Text = string.Format(source.GetAltText(), source.Value.GetString(null), (source.Value.Next == null) ? string.Empty : ((ExprNode) source.Value.Next).GetString(null));
			return this.Text;
		}
		else if (source.AltText != null)
		{
			this.Text = source.AltText;
			return this.Text;
		}
		else
		{
			this.Text = null;
			this.TextSource = source.AltTextSource;
		}
		return this.TextSource.GetText(false);
	}

	/// <summary>
	/// MinBounds shifts Offset by the change in its evaluated pair since the last call. Starting
	/// from a LastSize of (0, 0), a value of (10, 5) adds (10, 5), and a later (12, 5) adds only
	/// (2, 0). MaxBounds sets the Bounds size and, with Layout enabled, ContentWidth: a width of
	/// 200 with Left and Right margins of 8 gives 184.
	/// </summary>
	public void UpdateSize()
	{
		if (this.MinBounds != null)
		{
			Vector2 minSize = new Vector2((float) this.MinBounds[0].GetDouble(), (float) this.MinBounds[1].GetDouble());
			this.Offset += minSize - this.LastSize;
			this.LastSize = minSize;
		}
		if (this.MaxBounds != null)
		{
			this.Bounds.width = (float) this.MaxBounds[0].GetDouble();
			this.Bounds.height = (float) this.MaxBounds[1].GetDouble();
			if (this.Layout.Enabled)
			{
				this.ContentWidth = this.Bounds.width - (this.Layout.Extra.Left + this.Layout.Extra.Right);
			}
		}
	}

	public string Name = string.Empty;

	public LanguageEntry TextSource;

	public LanguageEntry AltTextSource;

	public string Text;

	public string AltText;

	public float MaxWidth;

	public float ContentWidth;

	public float Rotation;

	/// <summary>
	/// Not read or written by the code shown.
	/// </summary>
	public static float ScaleFactor;

	/// <summary>
	/// Set when a hover resolves alternate text, and checked before clearing the editor's help
	/// state.
	/// </summary>
	public static bool ClickConsumed;

	public static Rect HoverRect = default(Rect);

	/// <summary>
	/// Set by GetIndexedText just before the value expressions are evaluated.
	/// </summary>
	public static MenuEntry ActiveEntry;

	/// <summary>
	/// Drawn behind the entry on normal draws, and on selected draws when there is no
	/// SecondaryFrame.
	/// </summary>
	public MenuEntry.Frame PrimaryFrame;

	public MenuEntry.Frame SecondaryFrame;

	/// <summary>
	/// Takes a copy of Layout on each draw and is handed to CustomGui.SetFont, so Layout keeps the
	/// configured values.
	/// </summary>
	public BigText Style;

	public TextStyle Layout = new TextStyle();

	public TextSettings ParentHost;

	public Drawable Background;

	public EvalContext Timer;

	/// <summary>
	/// Head of the value expressions; its Next node supplies the second format argument.
	/// </summary>
	public ExprNode Values;

	/// <summary>
	/// Value node that Refresh formats into the alternate text.
	/// </summary>
	public ExprNode Value;

	/// <summary>
	/// Two expressions each, with width or x at index 0 and height or y at index 1, read by
	/// UpdateSize.
	/// </summary>
	public ExprNode[] MinBounds;

	public ExprNode[] MaxBounds;

	public float Spacing;

	public Drawable Image;

	public Drawable HoverImage;

	/// <summary>
	/// Drawing offset added to the position. ApplyLayout and UpdateSize adjust it by differences,
	/// so it keeps the alignment shift.
	/// </summary>
	public Vector2 Offset;

	/// <summary>
	/// The MinBounds pair from the previous UpdateSize, used to apply only the change.
	/// </summary>
	public Vector2 LastSize;

	/// <summary>
	/// After ApplyLayout, the aligned part of the measured size rather than the full extent.
	/// </summary>
	public Vector2 Size;

	/// <summary>
	/// Image or box rectangle relative to the drawing position; for entries with both text and
	/// image, its position is shifted by ApplyLayout.
	/// </summary>
	public Rect Bounds;

	public CMenuObject3d Menu3d;

	/// <summary>
	/// Width-to-height ratio used to size this entry when it is drawn as an arrow.
	/// </summary>
	public float Aspect;

	/// <summary>
	/// Reused buffer for building step item names in Refresh.
	/// </summary>
	private TextBuilder labelBuilder = new TextBuilder();

	public ExpressionEvaluator.ExpressionNode Binding;

	public MenuEntry.DisplayFlags Flags;

	/// <summary>
	/// Alias for Flags; every flag test on the entry itself goes through it.
	/// </summary>
	public MenuEntry.DisplayFlags gep { get { return Flags; } set { Flags = value; } }


	/// <summary>
	/// Persistent display flags of an entry, and the state flags passed to DrawItem. The low three
	/// bits are selection state (arrows drop them); literal text sets 4096 shifted by the
	/// MenuItem.TextKind; a frame host is drawn with gdg (524288).
	/// </summary>
	[Flags]
	public enum DisplayFlags
	{
		Selected = 1, gdb = 2, SelectedSlide = Selected | gdb, Selectable = 4, DrawFrame = 8, gck = 16,
		NoChange = 32, NoSizeChange = 64, OnlyBgChange = 128, Rounded = 256, NoImageSelected = 512,
		ShowIfUnselectable = 1024, gcv = 8192, gcw = 16384, TimeAlpha = 32768, NoSymbol = 65536,
		Vertical = 131072, Uppercase = 262144, gdg = 524288, NoRenderPosUpdate = 1 << 20,
		ArrowLeft = 1 << 21, ArrowRight = 1 << 22, gdf = ArrowLeft | ArrowRight, gdh = 1 << 23,
		AutoFormat = 1 << 24, CopyStyle = 1 << 25, PercentWidth = 1 << 26, PercentHeight = 1 << 27,
		SelectableIf = 1 << 28,
		gdk = Selected, gcr = Selectable, gcl = DrawFrame, gcm = NoChange, gcn = NoSizeChange,
		gco = OnlyBgChange, gcp = Rounded, gcq = NoImageSelected, gcu = ShowIfUnselectable,
		gcx = TimeAlpha, gcy = NoSymbol, gcz = Vertical, gda = Uppercase, gdc = NoRenderPosUpdate,
		gdd = ArrowLeft, gde = ArrowRight
	}

	/// <summary>
	/// Slots 0 to 2 hold the last format arguments and slot 3 the formatted result; the array is
	/// created on first use.
	/// </summary>
	private string[] formatCache;

	private static readonly string[] formatArgs = new string[3];

	/// <summary>
	/// Describes a background drawn by another entry, Host. ApplyLayout writes Extent, and DrawItem
	/// sizes the host to Extent plus Padding on both sides.
	/// </summary>
	public class Frame
	{
		public Frame()
		{
		}

		public MenuEntry Host;

		public Vector2 Padding;

		public Vector2 Extent;


	}
}
