/*
 * Applies a full-screen gamma pass to the attached camera's image through one material shared by
 * every instance. The material is loaded and given its shader the first time Set runs. Each
 * instance keeps its own m_Gamma and pushes it into the shared material on every frame before
 * blitting.
 */
using UnityEngine;

public class CGammaCorrection : MonoBehaviour
{
	public float m_Gamma = 1f;

	private static Material s_Material = null;

	private void Start()
	{
		if (s_Material == null)
		{
			Set(m_Gamma);
		}
	}

	public void Set(float gamma)
	{
		if (s_Material == null)
		{
			s_Material = Resources.Load("Materials/GammaCorrection") as Material;
			s_Material.shader = Shader.Find("Hidden/GammaCorrection");
		}
		m_Gamma = gamma;
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// Because the material is shared, each instance has to write its own gamma here on every
		// frame, just before its blit.
		s_Material.SetFloat("_Gamma", m_Gamma);
		Graphics.Blit(source, destination, s_Material);
	}
}
