// Stand-in for UnityEngine (cameras, renderers, materials, textures, sprites, meshes, particles): plain engine replacement so the game's scripts run on .NET; image files are read through StbImageSharp and written through StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Texture : Object
    {
        internal Color[] pixels;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        internal void Resize(int w, int h) { width = Math.Max(1, w); height = Math.Max(1, h); pixels = new Color[width * height]; }
        internal Color Pixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        internal Color Bilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
            fx -= x; fy -= y;
            return Color.Lerp(Color.Lerp(Pixel(x, y), Pixel(x + 1, y), fx), Color.Lerp(Pixel(x, y + 1), Pixel(x + 1, y + 1), fx), fy);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Resize(width, height); }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever the wrap mode.
        /// Unity clamps or repeats according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixel(x, y);
        public void Apply() { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++)
                if (destX + x >= 0 && destY + y >= 0 && destX + x < width && destY + y < height)
                    pixels[(destY + y) * width + destX + x] = from != null ? from.Pixel((int)source.x + x, (int)source.y + y) : Color.black;
        }

        public byte[] EncodeToPNG()
        {
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++)
            {
                Color32 c = pixels[(height - 1 - y) * width + x]; int o = (y * width + x) * 4;
                rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
            }
            var png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data ?? new byte[0], StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (InvalidOperationException) { return false; }
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++)
            {
                int o = (y * width + x) * 4;
                pixels[(height - 1 - y) * width + x] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
            }
            return true;
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureDescriptor(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(RenderTextureDescriptor desc) { Resize(desc.width, desc.height); }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        private Vector2 pivot;
        private float pixelsPerUnit = 100f;
        public Vector2[] vertices
        {
            get { float x0 = -pivot.x / pixelsPerUnit, y0 = -pivot.y / pixelsPerUnit, x1 = x0 + rect.width / pixelsPerUnit, y1 = y0 + rect.height / pixelsPerUnit; return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) }; }
        }
        public Vector2[] uv
        {
            get { float w = texture != null ? texture.width : rect.width, h = texture != null ? texture.height : rect.height; float u0 = rect.xMin / w, v0 = rect.yMin / h, u1 = rect.xMax / w, v1 = rect.yMax / h; return new[] { new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u0, v0), new Vector2(u1, v0) }; }
        }
        public ushort[] triangles => new ushort[] { 0, 1, 3, 3, 2, 0 };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; } }
    }

    public class Material : Object
    {
        private Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { }
        public Material(Material source) { props = new Dictionary<string, object>(source.props); name = source.name; }
        private T Get<T>(string id, T def) => props.TryGetValue(id, out var v) && v is T t ? t : def;
        private void Set(string id, object v) { props = new Dictionary<string, object>(props) { [id] = v }; }
        public Color color { get => Get("_Color", Color.white); set => Set("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => Set("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => Get("_MainTex.scale", Vector2.one); set => SetTextureScale("_MainTex", value); }
        public void SetTextureOffset(string name, Vector2 value) => Set(name + ".offset", value);
        public Vector2 GetTextureOffset(string name) => Get(name + ".offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => Set(name + ".scale", value);
        public void SetTexture(string name, Texture value) => Set(name, value);
        public void SetFloat(string name, float value) => Set(name, value);
        /// <summary>
        /// Unlike Unity, where a property id and its name address the same property, an id is
        /// stored under its own key here. So SetFloat(PropertyToID("_X"), v) and SetFloat("_X", v)
        /// never share a value.
        /// </summary>
        public void SetFloat(int nameID, float value) => Set("#" + nameID, value);
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        internal Mesh Copy() => new Mesh { name = name + " Instance", m_Vertices = m_Vertices, m_Triangles = m_Triangles, uv = uv, colors = colors, bounds = bounds };
        public void Clear() { m_Vertices = new Vector3[0]; m_Triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; bounds = default; }
        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetTriangles(List<int> tris, int submesh) => m_Triangles = tris.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }
        /// <summary>
        /// This does nothing: the stub mesh has no normals. Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        /// <summary>
        /// mergeSubMeshes is ignored and colors keep their old array, unlike Unity, which carries
        /// vertex colors from the sources into the combined mesh.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var t = new List<int>(); var u = new List<Vector2>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                int b = v.Count;
                foreach (var p in c.mesh.m_Vertices) v.Add(useMatrices ? c.transform.MultiplyPoint3x4(p) : p);
                foreach (var i in c.mesh.m_Triangles) t.Add(b + i);
                var cu = c.mesh.uv; for (int i = 0; i < c.mesh.m_Vertices.Length; i++) u.Add(i < cu.Length ? cu[i] : Vector2.zero);
            }
            m_Vertices = v.ToArray(); m_Triangles = t.ToArray(); uv = u.ToArray(); RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// This draws nothing, unlike Unity, which queues the mesh for rendering.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity blits to the screen when dest is null, but this stub does nothing then.
            if (dest == null) return;
            for (int y = 0; y < dest.height; y++) for (int x = 0; x < dest.width; x++)
                dest.pixels[y * dest.width + x] = source.Bilinear((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public class MaterialPropertyBlock { }

    public class MeshFilter : Component
    {
        private class Holder { public Mesh mesh; public object owner; }
        private Holder m_Mesh = new Holder();
        public Mesh sharedMesh { get => m_Mesh.mesh; set => m_Mesh = new Holder { mesh = value }; }
        public Mesh mesh
        {
            get { if (!ReferenceEquals(m_Mesh.owner, this)) m_Mesh = new Holder { mesh = m_Mesh.mesh != null ? m_Mesh.mesh.Copy() : new Mesh(), owner = this }; return m_Mesh.mesh; }
            set => m_Mesh = new Holder { mesh = value, owner = this };
        }
    }

    public class Renderer : Component
    {
        private class Mats { public Material m; public object owner; }
        private Mats m_Mat = new Mats();
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => m_Mat.m; set => m_Mat = new Mats { m = value }; }
        public Material material
        {
            get { if (!ReferenceEquals(m_Mat.owner, this) && m_Mat.m != null) m_Mat = new Mats { m = new Material(m_Mat.m) { name = m_Mat.m.name + " (Instance)" }, owner = this }; return m_Mat.m; }
            set => m_Mat = new Mats { m = value, owner = this };
        }
    }

    public class MeshRenderer : Renderer
    {
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>(); if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(mf.sharedMesh.vertices[0]), Vector3.zero);
                foreach (var v in mf.sharedMesh.vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public int positionCount { get => m_Positions.Length; set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length)); m_Positions = p; } }
        public void SetPosition(int index, Vector3 position) { var p = (Vector3[])m_Positions.Clone(); p[index] = position; m_Positions = p; }
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { var p = (Vector3[])m_Positions.Clone(); Array.Copy(positions, p, Math.Min(positions.Length, p.Length)); m_Positions = p; }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Length); Array.Copy(m_Positions, positions, n); return n; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPostRender;
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>()) if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public RenderTexture activeTexture => targetTexture;
        private int W => targetTexture != null ? targetTexture.width : Screen.width;
        private int H => targetTexture != null ? targetTexture.height : Screen.height;
        /// <summary>
        /// Unlike Unity, no scene is drawn into targetTexture or the screen. The call only invokes
        /// onPostRender.
        /// </summary>
        public void Render() { onPostRender?.Invoke(this); }
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            // Every camera is treated as orthographic here, while Unity uses the camera's real
            // projection. Half height is orthographicSize and half width is scaled by W/H: size 5
            // at 1920x1080 gives about 8.89.
            float h = orthographicSize, w = h * W / H;
            return transform.position + transform.forward * p.z + transform.right * ((p.x - 0.5f) * 2f * w) + transform.up * ((p.y - 0.5f) * 2f * h);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = p - transform.position; float h = orthographicSize, w = h * W / H;
            return new Vector3(Vector3.Dot(l, transform.right) / (2f * w) + 0.5f, Vector3.Dot(l, transform.up) / (2f * h) + 0.5f, Vector3.Dot(l, transform.forward));
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / W, p.y / H, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * W, p.y * H, p.z);
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            internal float constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
        private class State { public bool playOnAwake = true, emission = true, loop = true; public float duration = 5f; public MinMaxCurve velX, velY; public MinMaxGradient startColor = Color.white; public object owner; public State Copy() => (State)MemberwiseClone(); }
        private State m_State = new State();
        private State S { get { if (!ReferenceEquals(m_State.owner, this)) { m_State = m_State.Copy(); m_State.owner = this; } return m_State; } }
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get => ps.S.duration; set => ps.S.duration = value; }
            public bool playOnAwake { get => ps.S.playOnAwake; set => ps.S.playOnAwake = value; }
            public bool loop { get => ps.S.loop; set => ps.S.loop = value; }
            public MinMaxGradient startColor { get => ps.S.startColor; set => ps.S.startColor = value; }
        }
        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get => ps.S.emission; set => ps.S.emission = value; }
        }
        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem ps;
            public MinMaxCurve x { get => ps.S.velX; set => ps.S.velX = value; }
            public MinMaxCurve y { get => ps.S.velY; set => ps.S.velY = value; }
        }
        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { ps = this };
        /// <summary>
        /// Unlike Unity, no playing or emitting state is kept, and nothing is emitted. With
        /// withChildren set, the call is only repeated on each child ParticleSystem, and with false
        /// it does nothing.
        /// </summary>
        public void Play(bool withChildren = true) => ForChildren(withChildren, p => p.Play(false));
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => ForChildren(withChildren, p => p.Stop(false, stopBehavior));
        public void Pause(bool withChildren = true) => ForChildren(withChildren, p => p.Pause(false));
        public void Clear(bool withChildren = true) { }
        private void ForChildren(bool withChildren, Action<ParticleSystem> a) { if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) a(p); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
