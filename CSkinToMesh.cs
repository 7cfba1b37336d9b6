/*
 * Bakes the current pose of the first SkinnedMeshRenderer in this object or its children into a
 * new Mesh, optionally moves, rotates and scales its vertices and normals, and passes the mesh to
 * CCombineChildren.byu.
 */
using UnityEngine;

public class CSkinToMesh : MonoBehaviour
{
    public bool m_AutoRotation = true;
    public bool m_AutoTranslation = true;
    public bool m_AutoScaling = true;
    public Vector3 m_Rotation = new Vector3();
    public Vector3 m_Translation = new Vector3();
    public Vector3 m_Scaling = Vector3.one;

    [ContextMenu("Save as Mesh")]
    public void SaveAsMesh()
    {
        SkinnedMeshRenderer sk = GetComponentInChildren<SkinnedMeshRenderer>();

        if (sk != null)
        {
            Mesh m = new Mesh();

            sk.BakeMesh(m);

            // Each Auto flag overwrites its field with this object's local transform, so the field
            // keeps that value after saving.
            if (m_AutoRotation) m_Rotation = transform.localEulerAngles;
            if (m_AutoTranslation) m_Translation = transform.localPosition;
            if (m_AutoScaling) m_Scaling = transform.localScale;

            // With zero rotation, zero translation and unit scale the mesh is left as baked and
            // the vertex pass is skipped.
            if(m_Rotation.x != 0 || m_Rotation.y != 0 || m_Rotation.z != 0 ||
                m_Translation.x != 0 || m_Translation.y != 0 || m_Translation.z != 0 ||
                m_Scaling.x != 1 || m_Scaling.y != 1 || m_Scaling.z != 1)
            {
                Vector3[] vertices = m.vertices;
                Vector3[] normals = m.normals;

                // TRS applies scale, then rotation, then translation: scale 2 and translation
                // (0,1,0) map vertex (1,0,0) to (2,1,0).
                Matrix4x4 mtx = Matrix4x4.TRS(m_Translation, Quaternion.Euler(m_Rotation), m_Scaling);

                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = mtx.MultiplyPoint3x4(vertices[i]);
                    normals[i] = mtx.MultiplyVector(normals[i]);
                }

                m.vertices = vertices;
                m.normals = normals;
            }

            CCombineChildren.byu(null, null, m);
        }
        else Debug.LogError("Can't find any SkinnedMeshRenderer in Children !");
    }
}
