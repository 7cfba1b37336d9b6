using UnityEngine;

public class MeshCombiner
{
	public class MeshEntry
	{
		public Mesh Mesh;
		public int SubMeshIndex;
		public Matrix4x4 Transform;
		public bool FlipFaces;
		public Material[] Materials;
	}
	/// <summary>
	/// Merges every entry that has a mesh into one, applying each Transform. Entries whose Mesh is
	/// null or destroyed are skipped in every loop. Each attribute array is sized to the total
	/// vertex count, and each pass restarts offset at 0 and advances it by vertexCount even when an
	/// entry's array for that attribute is empty. Vertex i of an entry therefore lands at the same
	/// index in every array, and missing attributes stay zero.
	/// </summary>
	public static Mesh CombineMeshes(MeshEntry[] combines, string name = "Mesh", Material[] unitySubmeshes = null)
	{

		//Number of final vertices in the mesh
		int verticesLength = 0;

		//Loop through the meshes of 'combines'
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh) //If there is a 'Mesh' in the entry
			{
				//The number of vertices = verticesLength + the vertex count of the entry's mesh
				verticesLength += combine.Mesh.vertexCount;
			}
		}

		//Create all the arrays for any maybe all of the property's of the final mesh,
		Vector3[] finalVertices = new Vector3[verticesLength];
		Vector3[] finalNormals = new Vector3[verticesLength];
		Vector4[] finalTangents = new Vector4[verticesLength];
		Vector2[] finalUvs = new Vector2[verticesLength];
		Vector2[] finalUv2S = new Vector2[verticesLength];
		Color[] finalColors = new Color[verticesLength];

		int offset;
		{
			offset = 0;
			foreach (MeshEntry combine in combines)
			{
				if (combine.Mesh)
				{
					//Combine.Mesh.Vertices, multiply the vertices by the entry's transform, add this to the FinalVertices[] 
					CombineVertices(combine.Mesh.vertexCount, combine.Mesh.vertices, finalVertices, ref offset, combine.Transform);
				}
			}
		}

		//REPEAT FOR EVERY PROPERTY OF THE FINAL MESH
		offset = 0;
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh)
			{
				UnityEngine.Matrix4x4 normalMat = combine.Transform;
				// The inverse-transpose keeps normals perpendicular to the surface under
				// non-uniform scale; they are renormalized afterwards.
				normalMat = normalMat.inverse.transpose;
				CombineNormals(combine.Mesh.vertexCount, combine.Mesh.normals, finalNormals, ref offset, normalMat);
			}
		}

		offset = 0;
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh)
			{
				UnityEngine.Matrix4x4 tanMat = combine.Transform;
				// Tangents lie in the surface, so they take the model matrix itself; w, the
				// handedness sign, is copied unchanged.
				CombineTangents(combine.Mesh.vertexCount, combine.Mesh.tangents, finalTangents, ref offset, tanMat);
			}
		}

		offset = 0;
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh)
			{
				CombineUVs(combine.Mesh.vertexCount, combine.Mesh.uv, finalUvs, ref offset);
			}
		}

		offset = 0;
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh)
			{
				CombineUVs(combine.Mesh.vertexCount, combine.Mesh.uv2, finalUv2S, ref offset);
			}
		}

		offset = 0;
		foreach (MeshEntry combine in combines)
		{
			if (combine.Mesh)
			{
				CombineColors(combine.Mesh.vertexCount, combine.Mesh.colors, finalColors, ref offset);
			}
		}

		//Set all the FinalMesh propertys to the properties we have created.
		Mesh finalMesh = new Mesh()
		{
			name = "Combined."+name,
			indexFormat = verticesLength > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
			vertices = finalVertices,
			normals = finalNormals,
			colors = finalColors,
			uv = finalUvs,
			uv2 = finalUv2S,
			tangents = finalTangents
		};

		//Final mesh submeshes

		//When a material list is given, the submeshes are combined by material
		if (unitySubmeshes != null)
		{
			// Each material in unitySubmeshes becomes one submesh, gathering every source submesh
			// whose material is the same object. Materials[i] is read for each source submesh, so
			// a Materials list must be at least as long as subMeshCount.
			int triCount = 0;
			finalMesh.subMeshCount = unitySubmeshes.Length;
			for (int subMesh = 0; subMesh < unitySubmeshes.Length; subMesh++)
			{
				int[] finalIndices = null;
				// Pass 0 only counts indices so the array is allocated once; pass 1 fills it.
				for (int pass = 0;pass < 2;pass++)
				{
					int finalIndexLen = 0;
					int finalVertexOffset = 0;
					foreach (MeshEntry combine in combines)
					{
						if (combine.Mesh)
						{
							if (combine.Materials == null)
							{
								if (pass == 0)
									Debug.LogWarningFormat("Mesh {0} doesn't have a material list ?!", combine.Mesh.name);
								finalVertexOffset += combine.Mesh.vertexCount;
								continue;
							}
							//First we need to find out how many indices we're going to have for this sub-mesh
							for (int i = 0; i < combine.Mesh.subMeshCount; i++)
							{
								//If this the sub mesh we need look for on the current mesh...
								if (combine.Materials[i] == unitySubmeshes[subMesh])
								{
									int nextLen = combine.Mesh.GetTriangles(i).Length;
									if (pass == 0)
									{
										//We're just counting how many triangles we have
										finalIndexLen += nextLen;
									}
									else
									{
										int[] subMeshIndices = combine.Mesh.GetTriangles(i);

										//Reverse the winding order
										if (combine.FlipFaces)
										{
											// Swapping the second and third index reverses
											// winding: (0,1,2) becomes (0,2,1), so the face points
											// the other way.
											for (int T = 0; T < subMeshIndices.Length; T += 3)
											{
												finalIndices[finalIndexLen++] = subMeshIndices[T] + finalVertexOffset;
												finalIndices[finalIndexLen++] = subMeshIndices[T + 2] + finalVertexOffset;
												finalIndices[finalIndexLen++] = subMeshIndices[T + 1] + finalVertexOffset;
											}
										}
										else
										{
											//Just copy this mesh's indices into the indice array...
											for (int t = 0; t < subMeshIndices.Length; t++)
											{
												finalIndices[finalIndexLen++] = subMeshIndices[t] + finalVertexOffset;
											}
										}
									}
								}
							}
							//If we're on pass 1, we need to add our vertex offset
							finalVertexOffset += combine.Mesh.vertexCount;
						}
						//Do the same for any other meshes...
						//Then move onto the second 'pass'
					}
					// Bounds are recalculated only with the last submesh, once all triangles are
					// in place.
					if (pass == 0)
					{
						//Okay, we've counted our indices, now we need to make room for them:
						finalIndices = new int[finalIndexLen];
					}
					else
					{
						//We've added everything, so let's just check we've been through the whole array...
						Assert.Check(finalIndexLen == finalIndices.Length, string.Empty);
						//Set the island mesh's indices...
						finalMesh.SetTriangles(finalIndices, triCount++, subMesh == unitySubmeshes.Length - 1);
					}
				}
			}
		}
		else
		{
			// Without a material list only each entry's SubMeshIndex submesh is taken, all into
			// submesh 0. Vertices of unused submeshes still count toward the offsets.
			int finalTriangleCount = 0;
			//Get the total number of triangles which we need for the final mesh
			//Loop through the meshes we're combining
			foreach (MeshEntry combine in combines)
			{
				if (combine.Mesh)
				{
					finalTriangleCount += combine.Mesh.GetTriangles(combine.SubMeshIndex).Length;
				}
			}

			//A list of every vertice index for the final mesh
			int[] finalTriangleIndices = new int[finalTriangleCount];
			//A counter to track where we are in the finaltriangleindice[]
			int finalTriangleIndiceCount = 0;


			//A counter to know what the vertice offset is.
			int verticeOffsetCounter = 0;
			//Loop through the meshes we're combining to create the final mesh
			foreach (MeshEntry combine in combines)
			{
				//If the 'Combine' contains a 'Mesh'
				if (combine.Mesh)
				{
					//Get the triangles of the mesh,
					int[] newTriangles = combine.Mesh.GetTriangles(combine.SubMeshIndex);
					if (combine.FlipFaces) //If the faces must be flipped
					{
						for (int i = 0; i < newTriangles.Length; i += 3)
						{
							finalTriangleIndices[i + finalTriangleIndiceCount] = newTriangles[i] + verticeOffsetCounter;
							finalTriangleIndices[i + 1 + finalTriangleIndiceCount] = newTriangles[i + 2] + verticeOffsetCounter;
							finalTriangleIndices[i + 2 + finalTriangleIndiceCount] = newTriangles[i + 1] + verticeOffsetCounter;
						}
					}
					else
					{
						//for every triangle, add it to the vericeIndices,
						for (int i = 0; i < newTriangles.Length; i++)
						{
							finalTriangleIndices[i + finalTriangleIndiceCount] = newTriangles[i] + verticeOffsetCounter;
						}
					}

					//we add the indice amount to the counter
					finalTriangleIndiceCount += newTriangles.Length;
					//add the vertice amount to the counter
					verticeOffsetCounter += combine.Mesh.vertexCount;
				}
			}

			//Import the vertice list into the mesh (0 = the vericeRenderer index it is rendering with)
			finalMesh.SetTriangles(finalTriangleIndices, 0);
		}
		return finalMesh;
	}

	private static void CombineVertices(int length, Vector3[] vertices, Vector3[] finalArray, ref int offset, Matrix4x4 transform)
	{
		for (int i = 0; i < vertices.Length; i++)
		{
			finalArray[i + offset] = transform.MultiplyPoint(vertices[i]);
		}
		offset = offset + length;
	}
	private static void CombineNormals(int length, Vector3[] normals, Vector3[] finalArray, ref int offset, Matrix4x4 transform)
	{
		for (int i = 0; i < normals.Length; i++)
		{
			finalArray[i + offset] = transform.MultiplyVector(normals[i]).normalized;
		}
		offset = offset + length;
	}
	private static void CombineUVs(int length, Vector2[] uvs, Vector2[] finalArray, ref int offset)
	{
		for (int i = 0; i < uvs.Length; i++)
		{
			finalArray[i + offset] = uvs[i];
		}
		// An empty source writes nothing, yet offset still moves by length, keeping later entries
		// aligned.
		offset = offset + length;
	}
	private static void CombineColors(int length, Color[] colors, Color[] finalArray, ref int offset)
	{
		for (int i = 0; i < colors.Length; i++)
		{
			finalArray[i + offset] = colors[i];
		}
		offset = offset + length;
	}
	private static void CombineTangents(int length, Vector4[] tangents, Vector4[] finalArray, ref int offset, Matrix4x4 transform)
	{
		//There's no transform.multiplypoint for tangents, so we have to create a Vector4 (0 to 3)
		for (int i = 0; i < tangents.Length; i++)
		{
			//Create a vector3 for the first 3 values of the vector 4
			Vector4 newVertice = tangents[i];
			Vector3 vcTest = new Vector3(newVertice.x, newVertice.y, newVertice.z);
			vcTest = transform.MultiplyVector(vcTest).normalized;   //instead of multiplypoint (which doesn't exist, multiply vector changes the 4th value)
			finalArray[i + offset] = new Vector4(vcTest.x, vcTest.y, vcTest.z, newVertice.w);
		}
		offset = offset + length;
	}
}
