/*
 * Captures a mesh's vertex positions and normals once, then Update writes those captured arrays
 * back onto the mesh.
 */
using UnityEngine;

public class MeshSnapshot
{
    public Mesh SourceMesh;
    public Vector3[] OriginalVertices;
    public Vector3[] OriginalNormals;

    public MeshSnapshot(Mesh mesh)
    {
        SourceMesh = mesh;
        // Unity's vertices and normals getters return array copies, so later mesh edits leave this
        // snapshot unchanged.
        OriginalVertices = mesh.vertices;
        OriginalNormals = mesh.normals;
    }

    public void Update()
    {
        SourceMesh.vertices = OriginalVertices;
        SourceMesh.normals = OriginalNormals;
    }
}
