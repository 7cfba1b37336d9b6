using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A menu picture: a texture, optionally drawn through a material of its own, shared by name and
/// reference-counted. dif hands out a reference (a second load of the same name shares the
/// object), Retain adds one, and the last Release unloads the texture.
/// </summary>
public class Drawable : ReferenceCounted
{
	[System.Flags]
	public enum a
	{
		hvn = 1,	// loaded for a 3D background: shown on the background quad, not by the GUI
		hvo = 2,	// nothing to draw: neither a texture nor a material was found
	}

	/// <summary>Shader property ids: 0 the main texture, 1 the tint colour.</summary>
	public static int[] hyb;

	private static Dictionary<string, Drawable> m_Loaded = new Dictionary<string, Drawable>();

	public string Name;
	public Material cvq;		// own material, or null for a plain texture
	public float hyj;			// 9-slice border in texture pixels (0 = not sliced)
	public float hyk = 1f;		// scale from texture pixels to menu units for that border
	private Texture2D m_Texture;
	private Texture2D m_Override;
	private bool m_OwnsTexture;
	private a m_Flags;
	private string m_Key;

	public static void dia()
	{
		hyb = new int[] { Shader.PropertyToID("_MainTex"), Shader.PropertyToID("_Color") };
	}

	/// <summary>
	/// Loads (or shares) the picture name. An optional material "Menu/Materials/name" gives it
	/// its own shader (and, through its _Border/_BorderScale floats, a 9-slice border); the
	/// texture comes through DataFile.LoadTexture, so mods can replace it, and a missing required
	/// one is white. "#white" is the built-in white texture. for3d loads with mipmaps for the 3D
	/// background quad.
	/// </summary>
	public static Drawable dif(string name, bool required = true, bool for3d = false)
	{
		string key = for3d ? name + "|3d" : name;
		Drawable drawable;
		if (!m_Loaded.TryGetValue(key, out drawable))
		{
			drawable = new Drawable();
			drawable.Name = name;
			drawable.m_Key = key;
			drawable.cvq = Resources.Load("Menu/Materials/" + name) as Material;
			if (name == "#white")
			{
				drawable.m_Texture = Texture2D.whiteTexture;
			}
			else
			{
				// With a material, the texture is optional (the shader draws over white).
				drawable.m_Texture = DataFile.LoadTexture(name, required && drawable.cvq == null, for3d);
				drawable.m_OwnsTexture = drawable.m_Texture != null && !DataFile.LoadedFromResources && drawable.m_Texture != Texture2D.whiteTexture;
			}
			if (drawable.cvq != null && drawable.cvq.HasProperty("_Border"))
			{
				drawable.hyj = drawable.cvq.GetFloat("_Border");
				if (drawable.cvq.HasProperty("_BorderScale"))
				{
					drawable.hyk = drawable.cvq.GetFloat("_BorderScale");
				}
			}
			if (for3d)
			{
				drawable.m_Flags |= a.hvn;
			}
			if (drawable.m_Texture == null && drawable.cvq == null)
			{
				drawable.m_Flags |= a.hvo;
			}
			m_Loaded[key] = drawable;
		}
		drawable.Retain();
		return drawable;
	}

	public override void OnLastRelease()
	{
		m_Loaded.Remove(m_Key);
		if (m_OwnsTexture)
		{
			Object.Destroy(m_Texture);
		}
		m_Texture = null;
		m_Override = null;
	}

	/// <summary>Drawn as 9 slices (rounded corners kept unscaled).</summary>
	public bool dic()
	{
		return hyj > 0f;
	}

	public bool die(a flag)
	{
		return (m_Flags & flag) != 0;
	}

	/// <summary>The texture drawn: the one set by dij if any, else its own.</summary>
	public Texture2D dii()
	{
		return m_Override != null ? m_Override : m_Texture;
	}

	/// <summary>Draws another texture through this picture; null gives back its own.</summary>
	public void dij(Texture2D texture)
	{
		m_Override = texture;
	}

	/// <summary>Sets the tint of a material drawing this picture (the 3D background quad).</summary>
	public void dik(Material material, Color color)
	{
		material.SetColor(hyb[1], color);
	}

	public void Draw(Rect rect, bool screenSpace)
	{
		Draw(rect, Color.white, null, screenSpace);
	}

	/// <summary>
	/// Draws a menu entry's picture: tinted with its image colour (OutlineColor, "ImgColor") and
	/// turned by its Rotation (radians) around the centre.
	/// </summary>
	public void Draw(Rect rect, MenuEntry entry)
	{
		Matrix4x4 matrix = GUI.matrix;
		if (entry.Rotation != 0f)
		{
			CustomGui.RotateAround(entry.Rotation * Mathf.Rad2Deg, rect.center);
		}
		Draw(rect, entry.Layout.OutlineColor, null, false);
		GUI.matrix = matrix;
	}

	/// <summary>
	/// Draws the picture (or texture, when given) over rect in menu units, or in screen pixels
	/// with screenSpace. A negative width or height mirrors it.
	/// </summary>
	public void Draw(Rect rect, Color color, Texture2D texture, bool screenSpace)
	{
		if (texture == null)
		{
			texture = dii();
		}
		if (texture == null)
		{
			texture = Texture2D.whiteTexture;
		}
		Matrix4x4 matrix = GUI.matrix;
		Color guiColor = GUI.color;
		Vector2 mirror = new Vector2(Mathf.Sign(rect.width), Mathf.Sign(rect.height));
		float scale = hyk * (screenSpace ? 1f : CustomGui.ToScaledHeight(1f));
		if (!screenSpace)
		{
			rect = CustomGui.ToDrawRect(rect);
		}
		if (mirror.x < 0f || mirror.y < 0f)
		{
			GUIUtility.ScaleAroundPivot(mirror, rect.center);
			rect.x = rect.center.x - Mathf.Abs(rect.width) * 0.5f;
			rect.width = Mathf.Abs(rect.width);
			rect.y = rect.center.y - Mathf.Abs(rect.height) * 0.5f;
			rect.height = Mathf.Abs(rect.height);
		}
		GUI.color = color;
		if (!dic())
		{
			Blit(rect, texture, new Rect(0f, 0f, 1f, 1f), color);
		}
		else
		{
			// Corners keep the border size (hyj texture pixels times hyk), the middle stretches;
			// UV y runs bottom-up while screen rows run top-down.
			float border = Mathf.Min(hyj * scale, Mathf.Min(rect.width, rect.height) * 0.5f);
			float uvX = hyj / texture.width;
			float uvY = hyj / texture.height;
			float[] xs = { rect.x, rect.x + border, rect.xMax - border, rect.xMax };
			float[] ys = { rect.y, rect.y + border, rect.yMax - border, rect.yMax };
			float[] us = { 0f, uvX, 1f - uvX, 1f };
			float[] vs = { 1f, 1f - uvY, uvY, 0f };
			for (int row = 0; row < 3; row++)
			{
				for (int col = 0; col < 3; col++)
				{
					Rect cell = Rect.MinMaxRect(xs[col], ys[row], xs[col + 1], ys[row + 1]);
					if (cell.width > 0.1f && cell.height > 0.1f)
					{
						Blit(cell, texture, Rect.MinMaxRect(us[col], vs[row + 1], us[col + 1], vs[row]), color);
					}
				}
			}
		}
		GUI.color = guiColor;
		GUI.matrix = matrix;
	}

	private void Blit(Rect rect, Texture2D texture, Rect uv, Color color)
	{
		if (cvq != null)
		{
			// Graphics.DrawTexture's neutral tint is 0.5 grey.
			Graphics.DrawTexture(rect, texture, uv, 0, 0, 0, 0, color * 0.5f, cvq);
		}
		else
		{
			GUI.DrawTextureWithTexCoords(rect, texture, uv);
		}
	}
}
