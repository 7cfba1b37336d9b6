using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The last few textures loaded by name (the country flags of WorldTourHandler). A name already held
/// is handed back; past the capacity the oldest texture is dropped and destroyed.
/// </summary>
internal class TextureCache
{
	private readonly int capacity;
	private readonly List<string> names = new List<string>();
	private readonly List<Texture2D> textures = new List<Texture2D>();

	internal TextureCache(int capacity)
	{
		this.capacity = capacity;
	}

	internal Texture2D Load(string name, bool required)
	{
		int index = names.IndexOf(name);
		if (index >= 0)
		{
			return textures[index];
		}
		Texture2D texture = DataFile.LoadTexture(name, required, false);
		bool owned = texture != null && !DataFile.LoadedFromResources && texture != Texture2D.whiteTexture;
		if (owned)
		{
			if (names.Count >= capacity)
			{
				Object.Destroy(textures[0]);
				names.RemoveAt(0);
				textures.RemoveAt(0);
			}
			names.Add(name);
			textures.Add(texture);
		}
		return texture;
	}

	internal void Clear()
	{
		foreach (Texture2D texture in textures)
		{
			Object.Destroy(texture);
		}
		names.Clear();
		textures.Clear();
	}
}
