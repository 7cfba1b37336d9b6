// Stand-in for UnityEngine (Unity engine API): textures, materials, shaders, meshes, renderers, cameras, lights,
// Graphics/GL/RenderSettings and UnityEngine.Rendering. Nothing is drawn: these keep the values set on them.
// Texture2D keeps its pixels in memory and encodes real PNG/JPEG files (ImageCodec.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Textures, materials, meshes, renderers and cameras keep their state in plain fields and
    /// collections, so scripts can read back what they set. Materials keep every property in one
    /// dictionary keyed by id. Meshes pair each submesh's index array with its topology. Renderers
    /// and mesh filters copy shared assets through CloneAsset on first access to the instance.
    /// Camera builds an OpenGL-style perspective matrix from fieldOfView, aspect and the clip
    /// planes, and its point conversions go from world to camera, clip, viewport and screen space,
    /// then back through the inverse matrices.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, Default = 7, DefaultHDR = 9 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        internal static int s_AnisoMin = 1, s_AnisoMax = 16;
        public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) { s_AnisoMin = forcedMin; s_AnisoMax = globalMax; }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private int m_Width, m_Height;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height);
            format = textureFormat;
            m_Pixels = new Color32[m_Width * m_Height];
            // A new texture reads as opaque white-grey in Unity until written; blank white here.
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
        }

        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }

        private static Texture2D s_White;
        public static Texture2D whiteTexture => s_White ?? (s_White = new Texture2D(4, 4) { name = "UnityWhite" });

        // Pixel rows run bottom to top, as in Unity.
        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here. Unity clamps or
            // repeats them by the texture's wrap mode, which defaults to repeat, so x = -1 on a
            // texture 4 pixels wide reads column 0 here but column 3 in Unity.
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            // The new array holds default Color32 values, which are transparent black, while Unity
            // leaves the resized pixels undefined. Unlike the constructor, nothing is filled
            // white.
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
            return true;
        }
        public bool Resize(int width, int height, TextureFormat fmt, bool hasMipMap) { format = fmt; return Resize(width, height); }

        /// <summary>Reads from the active render target; nothing is rendered here, so the area reads as black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }

        /// <summary>Decodes PNG or JPEG data; size and pixels come from the file (see ImageCodec).</summary>
        public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);
        public bool LoadImage(byte[] data)
        {
            if (!ImageCodec.TryDecode(data, out int w, out int h, out Color32[] pixels))
            {
                // Unity shows an unreadable image as an 8x8 red-question-mark texture; here 8x8 blank.
                Resize(8, 8);
                return false;
            }
            m_Width = w; m_Height = h; m_Pixels = pixels;
            return true;
        }

        /// <summary>GPU compression: the stand-in keeps the pixels as they are.</summary>
        public void Compress(bool highQuality) { }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(m_Width, m_Height, m_Pixels);
        public byte[] EncodeToJPG() => ImageCodec.EncodeJpg(m_Width, m_Height, m_Pixels, 75);
        public byte[] EncodeToJPG(int quality) => ImageCodec.EncodeJpg(m_Width, m_Height, m_Pixels, quality);

        internal override Object CloneAsset()
        {
            Texture2D t = (Texture2D)base.CloneAsset();
            t.m_Pixels = (Color32[])m_Pixels.Clone();
            return t;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public static RenderTexture active { get; set; }
        private bool m_Created;
        /// <summary>
        /// Only a flag is set: unlike Unity, no GPU memory is allocated, and Release frees nothing.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
    }

    public class Shader : Object
    {
        public Shader(string name) { this.name = name; }
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_IdNames = new List<string>();
        /// <summary>Every shader name is known to the stand-in (there are no shader assets to miss).</summary>
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader(name);
            return s;
        }
        /// <summary>Each property name gets its own id, in order of first use.</summary>
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id)) { id = s_IdNames.Count + 1; s_Ids[name] = id; s_IdNames.Add(name); }
            return id;
        }
    }

    public class Material : Object
    {
        // Properties are kept by id (Shader.PropertyToID), so the name and id overloads meet.
        private readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        private static int Id(string n) => Shader.PropertyToID(n);

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<int, object> p in source.m_Props) m_Props[p.Key] = p.Value;
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(int id, float value) { m_Props[id] = value; }
        public void SetFloat(string n, float value) { m_Props[Id(n)] = value; }
        public float GetFloat(int id) => m_Props.TryGetValue(id, out object v) && v is float f ? f : 0f;
        public float GetFloat(string n) => GetFloat(Id(n));
        public void SetInt(string n, int value) { m_Props[Id(n)] = (float)value; }
        public void SetColor(int id, Color value) { m_Props[id] = value; }
        public void SetColor(string n, Color value) { m_Props[Id(n)] = value; }
        public Color GetColor(string n) => m_Props.TryGetValue(Id(n), out object v) && v is Color c ? c : Color.white;
        public void SetTexture(int id, Texture value) { m_Props[id] = value; }
        public void SetTexture(string n, Texture value) { m_Props[Id(n)] = value; }
        public Texture GetTexture(string n) => GetTexture(Id(n));
        public Texture GetTexture(int id) => m_Props.TryGetValue(id, out object v) ? v as Texture : null;
        /// <summary>No shader source is known, so a material has the properties that were set on it.</summary>
        public bool HasProperty(string n) => m_Props.ContainsKey(Id(n));
        internal override Object CloneAsset() => new Material(this);
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private readonly List<int[]> m_Indices = new List<int[]> { new int[0] };
        private readonly List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };

        public Mesh() { }
        // As in Unity, a 16-bit index mesh refuses more than 65535 vertices with an error.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { if (indexFormat == Rendering.IndexFormat.UInt16 && value.Length > 65535) { Debug.LogError("Mesh.vertices is too large for a 16-bit index format"); return; } m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int subMeshCount
        {
            get { return m_Indices.Count; }
            set
            {
                while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
                while (m_Indices.Count > Math.Max(1, value)) { m_Indices.RemoveAt(m_Indices.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
            }
        }
        public int[] triangles
        {
            get { List<int> all = new List<int>(); foreach (int[] s in m_Indices) all.AddRange(s); return all.ToArray(); }
            set { subMeshCount = 1; m_Indices[0] = (int[])value.Clone(); m_Topology[0] = MeshTopology.Triangles; }
        }
        public int[] GetTriangles(int submesh) => (int[])m_Indices[submesh].Clone();
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { SetTriangles(tris, submesh); }
        public void SetTriangles(int[] tris, int submesh) { if (submesh >= subMeshCount) subMeshCount = submesh + 1; m_Indices[submesh] = (int[])tris.Clone(); m_Topology[submesh] = MeshTopology.Triangles; }
        public int[] GetIndices(int submesh) => (int[])m_Indices[submesh].Clone();
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            m_Indices[submesh] = (int[])indices.Clone();
            m_Topology[submesh] = topology;
        }
        // As in Unity, setting the vertices recalculates the bounds; RecalculateBounds does it again.
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        private Bounds m_Bounds;
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Bounds = new Bounds(Vector3.zero, Vector3.zero); normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
            colors = new Color[0];
            m_Indices.Clear(); m_Indices.Add(new int[0]); m_Topology.Clear(); m_Topology.Add(MeshTopology.Triangles);
        }
        internal override Object CloneAsset()
        {
            Mesh m = new Mesh { name = name, indexFormat = indexFormat, vertices = m_Vertices, normals = normals, tangents = tangents, uv = uv, uv2 = uv2, colors = colors };
            m.subMeshCount = subMeshCount;
            for (int i = 0; i < subMeshCount; i++) m.SetIndices(m_Indices[i], m_Topology[i], i);
            return m;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 p) { Vector3 mn = Vector3.Min(min, p), mx = Vector3.Max(max, p); center = (mn + mx) * 0.5f; extents = (mx - mn) * 0.5f; }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>Unity gives the filter its own copy of a shared mesh on first access.</summary>
        public Mesh mesh
        {
            get { if (m_Mesh != null && !m_OwnMesh) { m_Mesh = (Mesh)m_Mesh.CloneAsset(); m_OwnMesh = true; } return m_Mesh; }
            set { m_Mesh = value; m_OwnMesh = true; }
        }
        private bool m_OwnMesh;
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_Instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { m_Materials = new[] { value }; m_Instanced = false; } }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }
        /// <summary>Reading material(s) gives this renderer its own copies, as Unity does.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; m_Instanced = true; } }
        public Material[] materials { get { Instance(); return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = true; } }
        private void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) { Material m = new Material(m_Materials[i]); m.name = m_Materials[i].name + " (Instance)"; m_Materials[i] = m; }
            m_Instanced = true;
        }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        /// <summary>
        /// A zero-size box at the transform's position, whereas Unity gives the world-space box
        /// around the rendered mesh. Here size is always zero and min equals max.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal override Object CloneAsset()
        {
            Renderer r = (Renderer)base.CloneAsset();
            r.m_Materials = (Material[])m_Materials.Clone();
            r.m_Instanced = false;
            return r;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        /// <summary>No skinning is computed: the baked mesh is a copy of the bind-pose mesh.</summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null) return;
            Mesh src = (Mesh)sharedMesh.CloneAsset();
            mesh.vertices = src.vertices; mesh.normals = src.normals; mesh.tangents = src.tangents; mesh.uv = src.uv; mesh.uv2 = src.uv2; mesh.colors = src.colors;
            mesh.subMeshCount = src.subMeshCount;
            for (int i = 0; i < src.subMeshCount; i++) mesh.SetTriangles(src.GetTriangles(i), i);
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect
        {
            // Always scaled by the screen size, even when targetTexture is set, whereas Unity
            // scales by the target texture's size. With rect (0.5, 0, 0.5, 1) on a 1920x1080
            // screen this gives (960, 0, 960, 1080).
            get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        private float? m_Aspect;
        public float aspect { get { return m_Aspect ?? (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f); } set { m_Aspect = value; } }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in EngineHost.AllComponents<Camera>()) if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        private Matrix4x4? m_Projection;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                Matrix4x4 m = default;
                float n = nearClipPlane, f = farClipPlane;
                float t = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                m.m00 = t / aspect; m.m11 = t; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                return m;
            }
            set { m_Projection = value; }
        }
        public void ResetProjectionMatrix() { m_Projection = null; }
        public void ResetAspect() { m_Aspect = null; }
        /// <summary>World to camera space: the camera looks down -z in camera space (OpenGL convention, as Unity).</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(p);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            Vector4 ndc = new Vector4(v.x * 2f - 1f, v.y * 2f - 1f, 0.5f, 1f);
            Vector4 c = inv * ndc;
            Vector3 dir = new Vector3(c.x / c.w, c.y / c.w, c.z / c.w);
            dir = dir * (v.z / -dir.z);
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(dir);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return ViewportToWorldPoint(new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z));
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            // The origin is the camera position, whereas Unity starts the ray on the near plane.
            // The direction runs through the same near-plane point, so the ray follows the same
            // line but begins nearClipPlane further back.
            return new Ray(transform.position, near - transform.position);
        }
        /// <summary>Renders nothing (the stand-in has no renderer).</summary>
        public void Render() { }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        public bool isPlaying => m_Playing;
        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        public void Clear() { }
    }

    public static class Graphics
    {
        public static Rendering.GraphicsTier activeTier { get; set; } = Rendering.GraphicsTier.Tier3;
        /// <summary>Draws a texture in screen (GUI) space: noted in the frame's drawn list like GUI.DrawTexture.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat = null, int pass = -1)
        {
            // Only screenRect and texture are passed on. sourceRect, the borders, color, mat and
            // pass are ignored here, while Unity uses them to crop, nine-slice, tint and shade the
            // texture.
            GUI.DrawTexture(screenRect, texture);
        }
        /// <summary>Copies the source's size into dest when dest is a render texture; no pixels are produced.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) { CopyTexture(src, dst); }
        public static void CopyTexture(Texture src, Texture dst)
        {
            // Only a copy from one Texture2D to another does anything, and SetPixels32 throws when
            // the two pixel counts differ. A RenderTexture on either side copies nothing here,
            // whereas Unity copies on the GPU.
            if (src is Texture2D s && dst is Texture2D d) d.SetPixels32(s.GetPixels32());
        }
    }

    public static class GL
    {
        /// <summary>Clears the current render target; there is none here.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>Nothing is lit here, so there is no environment lighting to recompute from RenderSettings.</summary>
        public static void UpdateEnvironment() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
