// Stands in for Unity: renderers, materials, shaders, meshes, textures, cameras, lights, canvas and
// render settings. Nothing is drawn: they keep their values; textures keep their pixels.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // No shader assets exist here: each name stands for one shared Shader object.
        public static Shader Find(string name)
        {
            // Any name, even one no shader has, gives a Shader here, whereas Unity's Shader.Find
            // returns null for a name it cannot find.
            if (!found.TryGetValue(name, out Shader s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Renderer m_Owner;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return props.TryGetValue(name, out object v) && v is Color c ? c : Color.clear; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return props.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return props.TryGetValue(name, out object v) ? v as Texture : null; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        /// <summary>
        /// normals and uv hand out the stored array itself, so changing its elements changes the
        /// mesh; in Unity every read of these properties gives a new copy.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }

        // Assigning triangles recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                // Indices past the vertex count are kept here, while Unity logs an error and
                // leaves the triangles unchanged.
                m_Triangles = (int[])(value ?? new int[0]).Clone();
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                lo = Vector3.Min(lo, v);
                hi = Vector3.Max(hi, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(lo, hi);
            bounds = b;
        }

        // Each vertex normal is the normalised sum of its triangles' area-weighted face normals.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        // Tangents serve only shading, and nothing is shaded here.
        public void RecalculateTangents() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] list = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                list[0] = value;
                m_Materials = list;
            }
        }

        // Reading materials gives this renderer its own copy of each shared material, once.
        public Material[] materials
        {
            get
            {
                Material[] list = (Material[])m_Materials.Clone();
                for (int i = 0; i < list.Length; i++)
                    if (list[i] && list[i].m_Owner != this) list[i] = new Material(list[i]) { name = list[i].name + " (Instance)", m_Owner = this };
                m_Materials = list;
                return (Material[])list.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// Renderers that do not override this, SpriteRenderer among them, get a point-sized box at
        /// the transform, whereas Unity sizes a sprite renderer's bounds from its sprite.
        /// </summary>
        internal virtual Mesh BoundsMesh { get { return null; } }

        // The world box around the mesh's own bounds, or a point at the transform without a mesh.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                return mesh ? WorldBox(transform, mesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        // The world-axis box holding the eight corners of a local box.
        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Vector3 e = local.extents;
            Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f ? f.sharedMesh : null; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        // No bone moves here, so the baked mesh is the mesh in its bind pose.
        public void BakeMesh(Mesh mesh)
        {
            Mesh m = sharedMesh;
            if (!m) return;
            mesh.vertices = m.vertices;
            mesh.uv = m.uv;
            mesh.normals = m.normals;
            mesh.triangles = m.triangles;
        }

        internal override Mesh BoundsMesh { get { return sharedMesh; } }
    }

    public sealed class Sprite : Object { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        byte[] m_Data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // mipChain and linear are ignored and the texture holds one level only, whereas Unity
            // builds a mip chain when mipChain is true.
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        int Bpp { get { return format == TextureFormat.RGB24 ? 3 : 4; } }

        void Resize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Data = new byte[w * h * Bpp];
        }

        int Offset(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return (y * m_Width + x) * Bpp;
        }

        // Byte positions of r, g, b, a in a pixel of this format (a = -1: none).
        void Layout(out int r, out int g, out int b, out int a)
        {
            switch (format)
            {
                case TextureFormat.ARGB32: a = 0; r = 1; g = 2; b = 3; break;
                case TextureFormat.BGRA32: b = 0; g = 1; r = 2; a = 3; break;
                case TextureFormat.RGB24: r = 0; g = 1; b = 2; a = -1; break;
                default: r = 0; g = 1; b = 2; a = 3; break;
            }
        }

        Color32 Get32(int o)
        {
            Layout(out int r, out int g, out int b, out int a);
            return new Color32(m_Data[o + r], m_Data[o + g], m_Data[o + b], a < 0 ? (byte)255 : m_Data[o + a]);
        }

        void Set32(int o, Color32 c)
        {
            Layout(out int r, out int g, out int b, out int a);
            m_Data[o + r] = c.r;
            m_Data[o + g] = c.g;
            m_Data[o + b] = c.b;
            if (a >= 0) m_Data[o + a] = c.a;
        }

        public Color GetPixel(int x, int y) { return m_Width == 0 || m_Height == 0 ? Color.clear : (Color)Get32(Offset(x, y)); }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Width > 0 && m_Height > 0) Set32(Offset(x, y), color);
        }

        // Uploads to the GPU in Unity; the pixels here are already where they are read from.
        public void Apply() { }

        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            // Unity's GetRawTextureData also takes other element types, such as Color32, over the
            // same bytes; here any type but byte throws.
            if (typeof(T) != typeof(byte)) throw new NotSupportedException("GetRawTextureData is kept for byte only");
            return new NativeArray<T>((T[])(object)m_Data, true);
        }

        // Reads a PNG, resizing the texture to it (RGBA32). Anything else leaves the texture as it is.
        public bool LoadImage(byte[] data)
        {
            // Unity reads JPG data as well, and on data it cannot read it replaces the texture
            // with a small red question-mark image before returning false; here only PNG is read
            // and a failure changes nothing.
            if (!Png.TryDecode(data, out int w, out int h, out byte[] rgba)) return false;
            format = TextureFormat.RGBA32;
            m_Width = w;
            m_Height = h;
            m_Data = rgba;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[m_Width * m_Height * 4];
            for (int i = 0, o = 0; i < rgba.Length; i += 4, o += Bpp)
            {
                Color32 c = Get32(o);
                rgba[i] = c.r;
                rgba[i + 1] = c.g;
                rgba[i + 2] = c.b;
                rgba[i + 3] = c.a;
            }
            return Png.Encode(m_Width, m_Height, rgba);
        }

        // Copies a block from the active render texture; with none active there is no screen to read.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (!rt) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y, rx = sx + x, ry = sy + y;
                    if (tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height || rx < 0 || ry < 0 || rx >= rt.width || ry >= rt.height) continue;
                    Set32((ty * m_Width + tx) * Bpp, rt.m_Pixels[ry * rt.width + rx]);
                }
        }
    }

    public class RenderTexture : Texture
    {
        internal Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            m_Pixels = new Color32[width * height];
        }

        public int depth { get; set; }
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Every call makes a new texture and ReleaseTemporary only clears active, while Unity
        /// keeps released temporaries in a pool and hands them out again.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { if (active == temp) active = null; }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public Camera() { cameras.Add(this); }

        // The first enabled camera tagged MainCamera in the scene (not in a loaded template).
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => !c);
                foreach (Camera c in cameras)
                    if (c.gameObject && !c.gameObject.m_Asset && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }

        // The ray from the near plane through a screen pixel of this perspective camera.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = targetTexture ? targetTexture.width : Screen.width, h = targetTexture ? targetTexture.height : Screen.height;
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((pos.x / w * 2f - 1f) * tan * (w / h), (pos.y / h * 2f - 1f) * tan, 1f);
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * (local * nearClipPlane), r * local);
        }

        // Nothing is drawn, so a render leaves the target cleared to the background colour.
        public void Render()
        {
            if (!targetTexture) return;
            Color32 bg = backgroundColor;
            for (int i = 0; i < targetTexture.m_Pixels.Length; i++) targetTexture.m_Pixels[i] = bg;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class LensFlare : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}
