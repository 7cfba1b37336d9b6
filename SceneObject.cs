/*
 * Owns one instantiated model GameObject, its root transform as Anchor, and optionally a material.
 * Create keeps the existing root when its name matches the requested model case-insensitively;
 * otherwise it releases the old root and instantiates a new one. Positions are converted from game
 * coordinates by swapping y and z and scaling by 0.01.
 */
using UnityEngine;
using System;

partial class SceneObject
{
	internal GameObject Root;

	internal Transform Anchor;

	internal Material Material;

	public SceneObject()
	{
	}

	internal SceneObject(string a, SceneObject.MaterialMode b = SceneObject.MaterialMode.hs, bool c = false)
	{
		// Create always gets false here; c only decides whether the new root starts inactive.
		this.Create(a, b, false);
		if (c)
		{
			this.Root.SetActive(false);
		}
	}

	internal virtual void Release()
	{
		Helpers.DestroyObject(ref this.Root);
		this.Anchor = null;
		this.Material = null;
	}

	internal void Create(string a, SceneObject.MaterialMode b = SceneObject.MaterialMode.hs, bool c = false)
	{
		if (this.Root == null || !this.Root.name.Equals(a, StringComparison.InvariantCultureIgnoreCase))
		{
			if (this.Root != null)
			{
				this.Release();
			}
			this.Root = CGameSys.InstantiateModel(a, CGameSys.ModelLocation.Default);
			// Naming the root after the model lets the next Create call find a match and skip
			// re-creation.
			this.Root.name = a;
			this.Anchor = this.Root.transform;
			if (b != SceneObject.MaterialMode.hs)
			{
				// Only the first Renderer found in the hierarchy is used.
				Renderer componentInChildren = this.Root.GetComponentInChildren<Renderer>();
				if (componentInChildren != null)
				{
					this.Material = ((b == SceneObject.MaterialMode.cvv) ? componentInChildren.material : componentInChildren.sharedMaterial);
				}
				else
				{
					Debug.LogWarningFormat("Couldn't find a Renderer in {0}", new object[]
					{
						a
					});
				}
			}
		}
	}

	internal void SetVisible(bool a)
	{
		// SetActive is called only when the state would change.
		if (this.Root.activeSelf ^ a)
		{
			this.Root.SetActive(a);
		}
	}

	/// <summary>
	/// The name becomes a, "-", the old name, then b: 3, Tree and "_x" give "3-Tree_x". A later
	/// Create with the plain model name no longer matches and re-creates the root.
	/// </summary>
	internal void SetPrefix(int a, string b = null)
	{
		object[] array = new object[3];
		array[0] = a;
		array[1] = "-";
		array[2] = this.Root.name;
		this.Root.name = string.Concat(array);
		if (b != null)
		{
			this.Root.name += b;
		}
	}

	internal static Vector3 ToScenePosition(Vector3 a)
	{
		// For example, (100, 200, 300) becomes (1, 3, 2).
		return new Vector3(a.x, a.z, a.y) * 0.01f;
	}

	internal static Vector3 ToScenePosition(FixedVector a)
	{
		return new Vector3(a.x.ToFloat(), a.z.ToFloat(), a.y.ToFloat()) * 0.01f;
	}

	internal void SetPosition(Vector3 a)
	{
		this.Anchor.localPosition = SceneObject.ToScenePosition(a);
	}

	internal void SetPosition(FixedVector a)
	{
		this.Anchor.localPosition = SceneObject.ToScenePosition(a);
	}

	internal void SetScale(float a)
	{
		this.Anchor.localScale = new Vector3(a, a, a);
	}

	/// <summary>How Create takes the model's material: hs none, cvv an own copy, the others the shared one.</summary>
	internal enum MaterialMode
	{
		hs = 0,
		cvu,
		cvv,
		Transparent,
		StaticMeshConvertedFromDynamicMesh,
		ConvertedDynamicMeshInGame
	}
}
