using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combines the meshes of the children into one mesh per material (MeshCombiner), so a stadium's
/// crowd draws in few calls. The children are destroyed afterwards when destroyAfterOptimized is
/// set, otherwise only their renderers are turned off.
/// </summary>
public class CCombineChildren : MonoBehaviour
{
	public bool destroyAfterOptimized;

	private readonly List<GameObject> m_Combined = new List<GameObject>();

	public void Combine()
	{
		foreach (GameObject old in m_Combined)
		{
			if (old != null)
			{
				Object.Destroy(old);
			}
		}
		m_Combined.Clear();
		Matrix4x4 toLocal = transform.worldToLocalMatrix;
		Dictionary<Material, List<MeshCombiner.MeshEntry>> byMaterial = new Dictionary<Material, List<MeshCombiner.MeshEntry>>();
		List<MeshFilter> used = new List<MeshFilter>();
		foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
		{
			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
			if (filter.sharedMesh == null || renderer == null || renderer.sharedMaterial == null)
			{
				continue;
			}
			List<MeshCombiner.MeshEntry> list;
			if (!byMaterial.TryGetValue(renderer.sharedMaterial, out list))
			{
				list = byMaterial[renderer.sharedMaterial] = new List<MeshCombiner.MeshEntry>();
			}
			list.Add(new MeshCombiner.MeshEntry { Mesh = filter.sharedMesh, Transform = toLocal * filter.transform.localToWorldMatrix });
			used.Add(filter);
		}
		foreach (KeyValuePair<Material, List<MeshCombiner.MeshEntry>> pair in byMaterial)
		{
			GameObject combined = new GameObject("Combined " + pair.Key.name);
			combined.transform.SetParent(transform, false);
			combined.layer = gameObject.layer;
			combined.AddComponent<MeshFilter>().sharedMesh = MeshCombiner.CombineMeshes(pair.Value.ToArray(), combined.name);
			combined.AddComponent<MeshRenderer>().sharedMaterial = pair.Key;
			m_Combined.Add(combined);
		}
		foreach (MeshFilter filter in used)
		{
			if (destroyAfterOptimized)
			{
				Object.Destroy(filter.gameObject);
			}
			else
			{
				filter.GetComponent<MeshRenderer>().enabled = false;
			}
		}
	}

	/// <summary>Applies new vertices and normals (null keeps the mesh's own) and refits the bounds.</summary>
	public static void byu(Vector3[] vertices, Vector3[] normals, Mesh mesh)
	{
		if (vertices != null)
		{
			mesh.vertices = vertices;
		}
		if (normals != null)
		{
			mesh.normals = normals;
		}
		mesh.RecalculateBounds();
	}
}
