using System;
using UnityEngine;

public class C3dMenuObject : MonoBehaviour
{
    public class RendererState
    {
        public Renderer Renderer;
        public Material[] OriginalMaterials;
        public Material[] BlinkMaterials;
        public bool[] BlinkFlags;
    }

    public static string[] m_DontBlink = new string[] { "New_grass (Instance)" };

    public bool m_MouseIn;
    public RendererState[] m_Renderer;

    private void OnChangedLocalization()
    {
    }

    private void OnDestroy()
    {
        if (m_Renderer == null)
        {
            return;
        }
        for (int i = 0; i < m_Renderer.Length; i++)
        {
            RendererState cObjectRenderer = m_Renderer[i];
            for (int j = 0; j < cObjectRenderer.BlinkMaterials.Length; j++)
            {
                UnityEngine.Object.Destroy(cObjectRenderer.BlinkMaterials[j]);
            }
            cObjectRenderer.BlinkMaterials = null;
        }
        m_Renderer = null;
    }

    private void OnMouseEnter()
    {
        m_MouseIn = true;
    }

    private void OnMouseExit()
    {
        m_MouseIn = false;
    }

    /// <summary>
    /// Uses GetComponentsInChildren, so inactive children are skipped and renderers added later
    /// need another call.
    /// </summary>
    public void CacheRenderers()
    {
        Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>();
        m_Renderer = ArrayFactory.bwx<RendererState>(componentsInChildren.Length);
        for (int i = 0; i < m_Renderer.Length; i++)
        {
            RendererState cObjectRenderer = m_Renderer[i];
            cObjectRenderer.Renderer = componentsInChildren[i];
            // Renderer.materials returns per-renderer instances, so these are the restore targets,
            // not shared assets.
            cObjectRenderer.OriginalMaterials = componentsInChildren[i].materials;
            cObjectRenderer.BlinkMaterials = new Material[cObjectRenderer.OriginalMaterials.Length];
            cObjectRenderer.BlinkFlags = new bool[cObjectRenderer.BlinkMaterials.Length];
            for (int j = 0; j < cObjectRenderer.BlinkMaterials.Length; j++)
            {
                cObjectRenderer.BlinkMaterials[j] = new Material(cObjectRenderer.OriginalMaterials[j]);
                // Material.color reads _Color, so materials without it are copied but never
                // tinted.
                cObjectRenderer.BlinkFlags[j] = cObjectRenderer.BlinkMaterials[j].HasProperty("_Color");
                if (!cObjectRenderer.BlinkFlags[j])
                {
                    continue;
                }
                // Materials whose name matches an entry exactly keep their original color.
                for (int k = 0; k < C3dMenuObject.m_DontBlink.Length; k++)
                {
                    if (C3dMenuObject.m_DontBlink[k] == cObjectRenderer.BlinkMaterials[j].name)
                    {
                        cObjectRenderer.BlinkFlags[j] = false;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches lazily, once; later calls reuse the first cache.
    /// </summary>
    public void Show()
    {
        if (m_Renderer == null)
        {
            CacheRenderers();
        }
        base.enabled = true;
    }

    public void Hide()
    {
        if (m_Renderer != null)
        {
            for (int i = 0; i < m_Renderer.Length; i++)
            {
                RendererState cObjectRenderer = m_Renderer[i];
                // Restores the untinted materials; disabling afterwards stops Update from swapping
                // the tinted ones back in.
                cObjectRenderer.Renderer.materials = cObjectRenderer.OriginalMaterials;
            }
        }
        base.enabled = false;
    }

    private void Update()
    {
        // Pulse factor between 0.5 and 1 with a period of about 1.26 s; sine 0 gives 0.75.
        // Unscaled time keeps it pulsing while timeScale is 0.
        float num = Mathf.Lerp(0.5f, 1f, (Mathf.Sin(Time.unscaledTime * 5f) + 1f) * 0.5f);
        if (m_Renderer == null)
        {
            return;
        }
        for (int i = 0; i < m_Renderer.Length; i++)
        {
            RendererState cObjectRenderer = m_Renderer[i];
            for (int j = 0; j < cObjectRenderer.BlinkMaterials.Length; j++)
            {
                if (cObjectRenderer.BlinkFlags[j])
                {
                    Color color = cObjectRenderer.OriginalMaterials[j].color;
                    // Only RGB is scaled, alpha is kept. Tinting starts from the original color
                    // each frame, so the factor never compounds.
                    for (int k = 0; k < 3; k++)
                    {
                        color[k] = color[k] * num;
                    }
                    cObjectRenderer.BlinkMaterials[j].color = color;
                }
            }
            // Assigned even when no slot is flagged, so unflagged slots show their copies.
            cObjectRenderer.Renderer.materials = cObjectRenderer.BlinkMaterials;
        }
    }
}
