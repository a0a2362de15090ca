// Stand-in for the Unity engine, written for this project: rendering part (materials, textures,
// meshes, renderers, lights, cameras, particles, gizmos, quality settings, layers).
// Nothing is drawn; objects only keep the values set on them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Rendering types kept as plain values: materials hold named properties in dictionaries,
    /// renderers hand out their own material copies, cameras map screen and world points from the
    /// Screen size, and nothing is drawn or uploaded.
    /// </summary>
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, where Find gives null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, bool> keywords = new Dictionary<string, bool>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
            foreach (var kv in source.scales) scales[kv.Key] = kv.Value;
            foreach (var kv in source.keywords) keywords[kv.Key] = kv.Value;
        }

        // color is the "_Color" property; white until set.
        public Color color
        {
            get { return colors.TryGetValue("_Color", out var c) ? c : Color.white; }
            set { colors["_Color"] = value; }
        }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0f; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return name == "_Color" ? color : (colors.TryGetValue(name, out var v) ? v : default(Color)); }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out var v) ? v : default(Vector4); }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out var v) ? v : null; }
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out var v) ? v : new Vector2(0f, 0f); }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f); }
        public void EnableKeyword(string keyword) { keywords[keyword] = true; }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.ContainsKey(keyword); }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }
        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return default(Color);
            // Out-of-range coordinates are always clamped here, unlike Unity, which clamps or
            // repeats them according to the texture's wrap mode.
            return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Empty in this stub; in Unity, Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain shared arrays in this stub, unlike Unity, where reading vertices,
        /// normals, uv or triangles gives a copy, so editing an element here changes the mesh
        /// itself.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        /// <summary>
        /// Empty here; in Unity, Optimize reorders the mesh's vertex and index data.
        /// </summary>
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh gives the shared mesh itself and makes one only when none is set, unlike
        /// Unity, which gives this filter its own copy of a shared mesh on first read.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        Material[] shared = new Material[0];
        // Which renderer made each instance material; kept outside the fields, so a copied
        // renderer owns none and makes its own on first read.
        static readonly ConditionalWeakTable<Material, Renderer> owners = new ConditionalWeakTable<Material, Renderer>();

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        // Reading material gives this renderer its own copy of the shared material, once; with no
        // material at all it gets a blank one.
        public Material material
        {
            get
            {
                if (shared.Length == 0) shared = new Material[1];
                return shared[0] = Own(shared[0]);
            }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) shared[i] = Own(shared[i]);
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }
        Material Own(Material m)
        {
            if (m != null && owners.TryGetValue(m, out var r) && ReferenceEquals(r, this)) return m;
            var copy = m == null ? new Material() : new Material(m) { name = m.name + " (Instance)" };
            owners.Add(copy, this);
            return copy;
        }

        // World-space box around the mesh of this object's MeshFilter, or a point at the position.
        public Bounds bounds
        {
            get
            {
                // Only a MeshFilter mesh counts here, so a SkinnedMeshRenderer, SpriteRenderer or
                // LineRenderer gets a zero-size box at its position, unlike Unity; and the box
                // wraps the transformed vertices themselves, where Unity boxes the mesh's
                // transformed local bounds, which can be larger once rotated.
                var mf = GetComponent<MeshFilter>();
                var verts = mf != null && mf.sharedMesh != null ? mf.sharedMesh.vertices : null;
                if (verts == null || verts.Length == 0) return new Bounds(transform.position, Vector3.zero);
                return WorldBox(transform, verts);
            }
        }
        internal static Bounds WorldBox(Transform t, Vector3[] localPoints)
        {
            Vector3 min = t.TransformPoint(localPoints[0]), max = min;
            for (int i = 1; i < localPoints.Length; i++)
            {
                Vector3 p = t.TransformPoint(localPoints[i]);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f;
        public bool emitting = true;
        /// <summary>
        /// Empty in this stub; in Unity, Clear removes the points of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
        public int shadowCustomResolution = -1;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask = -1;

        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>
        /// Always the whole screen here, unlike Unity, where a viewport rect or a target texture
        /// changes the camera's pixel size.
        /// </summary>
        public int pixelWidth { get { return Math.Max(1, Screen.width); } }
        public int pixelHeight { get { return Math.Max(1, Screen.height); } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }
        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

        // Camera-space point (before rotation) under a screen point, at forward distance z.
        Vector3 ScreenToLocal(Vector3 p, float z)
        {
            float nx = p.x / pixelWidth * 2f - 1f, ny = p.y / pixelHeight * 2f - 1f;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            float t = TanHalfFov;
            return new Vector3(nx * t * aspect * z, ny * t * z, z);
        }

        // The ray starts on the near plane under the screen point.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Quaternion r = transform.rotation;
            Vector3 origin = transform.position + r * ScreenToLocal(pos, nearClipPlane);
            Vector3 dir = orthographic ? r * Vector3.forward : r * ScreenToLocal(pos, 1f);
            return new Ray(origin, dir.normalized);
        }

        // pos.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 pos)
        {
            return transform.position + transform.rotation * ScreenToLocal(pos, pos.z);
        }

        // The result's z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 pos)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (pos - transform.position);
            float sx, sy;
            if (orthographic)
            {
                sx = l.x / (orthographicSize * aspect);
                sy = l.y / orthographicSize;
            }
            else
            {
                float t = TanHalfFov, z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                sx = l.x / (z * t * aspect);
                sy = l.y / (z * t);
            }
            return new Vector3((sx + 1f) * 0.5f * pixelWidth, (sy + 1f) * 0.5f * pixelHeight, l.z);
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // The modules are views on the system: setting a value through a copy sets it on the system.
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
        }

        bool emissionEnabled = true;
        MinMaxCurve rateOverTime = 10f, startLifetime = 5f, startSpeed = 5f, startSize = 1f;

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get; private set; }
        // Emit only counts the particles asked for.
        public int particleCount { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        /// <summary>
        /// The count only grows and nothing ever lowers it, unlike Unity, where particles are
        /// removed when their lifetime ends.
        /// </summary>
        public void Emit(int count) { particleCount += Math.Max(0, count); }
    }

    // Editor drawing: nothing is drawn; colour and matrix are kept.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = Color.black;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static Material skybox;
    }

    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// Settable in this stub, unlike Unity, where names is read-only.
        /// </summary>
        public static string[] names { get; set; } = { "Low", "Medium", "High" };
        public static int vSyncCount = 1;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index)
        {
            if (index >= 0 && index < names.Length) level = index;
        }
    }

    public struct LayerMask
    {
        static readonly string[] layerNames = new string[32];
        static LayerMask()
        {
            layerNames[0] = "Default"; layerNames[1] = "TransparentFX"; layerNames[2] = "Ignore Raycast";
            layerNames[4] = "Water"; layerNames[5] = "UI";
        }
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        // Not Unity's API: names a project layer, so NameToLayer and GetMask know it.
        public static void SetLayerName(int layer, string name) { layerNames[layer] = name; }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : ""; }
        public static int NameToLayer(string name) { return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(layerNames, name); }
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var n in names)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    // Keeps its sources; nothing is turned.
    public class RotationConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        public int sourceCount { get { return sources.Count; } }
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        public ConstraintSource GetSource(int index) { return sources[index]; }
    }
}
