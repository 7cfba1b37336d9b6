/*
 * Tests two building blocks on their own, without the started game: ModList's chain of ChainNode
 * links and MeshCombiner's joining of meshes. The list test drives the chain both from the list
 * and from the nodes, and compares whole orders through Items.
 */
using System.Collections.Generic;

namespace Game.Tests
{
	using Xunit;

	public class FoundationTests
	{
		[Fact]
		public void ModListKeepsOrderThroughInsertAndRemove()
		{
			ModList list = new ModList();
			ChainNode a = new ChainNode(), b = new ChainNode(), c = new ChainNode();
			list.Add(a);
			list.Add(c);
			// b goes ahead of c, so the order becomes a, b, c even though b was added last.
			list.InsertBefore(b, c);
			Assert.Equal(3, list.Count);
			Assert.Equal(new[] { a, b, c }, Items(list));
			list.Remove(b);
			Assert.Equal(new[] { a, c }, Items(list));
			// Removing b links its two neighbours straight to each other.
			Assert.Same(c, a.Next);
			Assert.Same(a, c.Previous);
			list.RemoveAt(0);
			Assert.Same(c, list.First);
			Assert.Equal(1, list.Count);
			ChainNode d = new ChainNode(), e = new ChainNode();
			d.AttachToTail(c);
			// e goes directly after c, ahead of d, which was already at the tail, so the order is
			// c, e, d.
			e.InsertAfter(c);
			Assert.Equal(new ChainNode[] { c, e, d }, Items(list));
			Assert.Same(d, list.GetLast());
			e.Unlink();
			Assert.Same(d, c.Next);
			Assert.Null(e.Next);
		}

		// The stadium crowd's combiner (MeshCombiner, as CCombineChildren calls it, and with a material
		// list): each entry's indices follow its own vertices, tangents take the entry's transform,
		// and a combined mesh past 65535 vertices keeps them all (32-bit indices).
		[Fact]
		public void CombinedMeshesKeepEachEntrysVerticesIndicesAndTangents()
		{
			UnityEngine.Material material = new UnityEngine.Material((UnityEngine.Shader)null);
			UnityEngine.Mesh Triangle()
			{
				UnityEngine.Mesh mesh = new UnityEngine.Mesh { vertices = new UnityEngine.Vector3[3], tangents = new[] { new UnityEngine.Vector4(1f, 1f, 0f, -1f), default, default } };
				mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
				return mesh;
			}
			MeshCombiner.MeshEntry[] entries =
			{
				new MeshCombiner.MeshEntry { Mesh = Triangle(), Transform = UnityEngine.Matrix4x4.identity },  // no material list: skipped
				new MeshCombiner.MeshEntry { Mesh = Triangle(), Transform = UnityEngine.Matrix4x4.Scale(new UnityEngine.Vector3(2f, 1f, 1f)), Materials = new[] { material } },
			};
			UnityEngine.Mesh combined = MeshCombiner.CombineMeshes(entries, "Crowd", new[] { material });
			// The first entry's three vertices still come first, so the second triangle's 0, 1, 2
			// become 3, 4, 5.
			Assert.Equal(new[] { 3, 4, 5 }, combined.GetTriangles(0));
			UnityEngine.Vector4 tangent = combined.tangents[3];
			// The tangent (1, 1, 0) scaled by (2, 1, 1) gives (2, 1, 0), whose length is √5, so x
			// becomes 2/√5 ≈ 0.8944, checked to 4 places.
			Assert.Equal(2f / UnityEngine.Mathf.Sqrt(5f), tangent.x, 4);           // (1, 1, 0) scaled by (2, 1, 1), in the surface
			Assert.Equal(-1f, tangent.w);
			UnityEngine.Mesh big = new UnityEngine.Mesh { vertices = new UnityEngine.Vector3[40000] };
			MeshCombiner.MeshEntry[] crowd = { new MeshCombiner.MeshEntry { Mesh = big, Transform = UnityEngine.Matrix4x4.identity }, new MeshCombiner.MeshEntry { Mesh = big, Transform = UnityEngine.Matrix4x4.identity } };
			// Two copies of 40000 vertices make 80000, which is more than 16-bit indices can
			// address.
			Assert.Equal(80000, MeshCombiner.CombineMeshes(crowd).vertexCount);
		}

		/// <summary>
		/// Copies the list's enumeration into a List, so a whole order can be compared in one
		/// assertion.
		/// </summary>
		static List<ChainNode> Items(ModList list)
		{
			List<ChainNode> items = new List<ChainNode>();
			foreach (ChainNode n in list)
				items.Add(n);
			return items;
		}
	}
}
