// Stand-in for the Unity engine's rendering data, camera and assets. No renderer: nothing is drawn,
// but every value that the project sets is kept so it can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public Bounds bounds;

        /// <summary>A copy on each read; setting the vertices recomputes the bounds.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = (Vector3[])value.Clone();
                if (value.Length == 0) { bounds = default; return; }
                Vector3 min = value.Aggregate(Vector3.Min), max = value.Aggregate(Vector3.Max);
                bounds = new Bounds((min + max) / 2, max - min);
            }
        }

        public int vertexCount => _vertices.Length;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unlike Unity, where reading mesh gives the filter its own copy of a shared mesh, this
        /// stub's mesh and sharedMesh are the same field both ways.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] bool ownsMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial || sharedMaterial == null)
                {
                    sharedMaterial = sharedMaterial == null ? new Material((Shader)null) : Object.Instantiate(sharedMaterial);
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownsMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Unity returns null for a shader name it cannot find; this stub always returns a new
        /// Shader with that name and never checks it.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public bool enableInstancing;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? "Default-Material"; }
        public Material(Material source) : this(source.shader) { Copy(source, this); }

        static void Copy(Material from, Material to)
        {
            foreach (var kv in from.values) to.values[kv.Key] = kv.Value;
            to.keywords = new HashSet<string>(from.keywords);
            to.enableInstancing = from.enableInstancing;
            to.name = from.name;
        }

        internal override Object CloneObject()
        {
            var m = new Material(shader);
            Copy(this, m);
            return m;
        }

        T Get<T>(int id) => values.TryGetValue(id, out var v) ? (T)v : default;
        public void SetTexture(int id, Texture t) => values[id] = t;
        public void SetTexture(string n, Texture t) => SetTexture(Shader.PropertyToID(n), t);
        public Texture GetTexture(int id) => Get<Texture>(id);
        public Texture GetTexture(string n) => GetTexture(Shader.PropertyToID(n));
        public void SetColor(int id, Color c) => values[id] = c;
        public void SetColor(string n, Color c) => SetColor(Shader.PropertyToID(n), c);
        public Color GetColor(int id) => Get<Color>(id);
        public Color GetColor(string n) => GetColor(Shader.PropertyToID(n));
        public void SetFloat(int id, float f) => values[id] = f;
        public void SetFloat(string n, float f) => SetFloat(Shader.PropertyToID(n), f);
        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string n) => GetFloat(Shader.PropertyToID(n));
        public void SetInt(int id, int i) => values[id] = i;
        public void SetInt(string n, int i) => SetInt(Shader.PropertyToID(n), i);
        public int GetInt(int id) => Get<int>(id);
        public void SetTextureScale(string n, Vector2 s) => values[Shader.PropertyToID(n + "_ST")] = s;
        public Vector2 GetTextureScale(string n) => values.TryGetValue(Shader.PropertyToID(n + "_ST"), out var v) ? (Vector2)v : Vector2.one;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, Array> arrays = new Dictionary<int, Array>();
        public void SetVectorArray(int id, Vector4[] values) => arrays[id] = (Vector4[])values.Clone();
        public void SetFloatArray(int id, float[] values) => arrays[id] = (float[])values.Clone();
        public Vector4[] GetVectorArray(int id) => arrays.TryGetValue(id, out var a) ? (Vector4[])a : null;
        public float[] GetFloatArray(int id) => arrays.TryGetValue(id, out var a) ? (float[])a : null;
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        /// <summary>
        /// The format and mip-chain arguments are ignored here; the texture only ever holds Color
        /// pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Copies pixels from RenderTexture.active, rows from the bottom.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (rt != null && sx < rt.width && sy < rt.height && dx < width && dy < height)
                        pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// Unity's Apply uploads the pixels to the GPU; here it does nothing, since EncodeToJPG
        /// reads the pixel array directly.
        /// </summary>
        public void Apply() { }

        /// <summary>A JPEG of the pixels, through StbImageWriteSharp.</summary>
        public byte[] EncodeToJPG(int quality = 75)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 3;
                    rgb[i] = (byte)(Mathf.Clamp01(c.r) * 255);
                    rgb[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255);
                    rgb[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255);
                }
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgb, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
            return ms.ToArray();
        }

        /// <summary>A texture for an image file, sized from its PNG header.</summary>
        internal static Texture2D FromFile(string path)
        {
            var head = new byte[24];
            using (var f = File.OpenRead(path)) f.ReadExactly(head);
            bool png = head[1] == 'P' && head[2] == 'N' && head[3] == 'G';
            int w = png ? head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19] : 1;
            int h = png ? head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23] : 1;
            return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(path) };
        }
    }

    public class RenderTexture : Texture
    {
        internal Color[] pixels;
        public static RenderTexture active;

        /// <summary>
        /// Unlike Unity, which may hand back a pooled texture, this always creates a new one and
        /// ignores the depth and format arguments.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture { width = width, height = height, pixels = new Color[width * height] };

        public static void ReleaseTemporary(RenderTexture rt)
        {
            if (active == rt) active = null;
            rt.destroyed = true;
        }
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main => EngineHost.objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>Draws nothing: the target is cleared to the background colour.</summary>
        public void Render()
        {
            if (targetTexture) Array.Fill(targetTexture.pixels, backgroundColor);
        }

        float Focal => 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float nx = l.x * Focal / aspect / l.z, ny = l.y * Focal / l.z;
            return new Vector3((nx + 1) / 2 * pixelWidth, (ny + 1) / 2 * pixelHeight, l.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            float nx = s.x / pixelWidth * 2 - 1, ny = s.y / pixelHeight * 2 - 1;
            Vector3 d = transform.rotation * new Vector3(nx * aspect / Focal, ny / Focal, 1);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
    }

    public static class Graphics
    {
        public static int instancedDrawCount;
        public static (Mesh mesh, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock block) lastInstancedDraw;

        /// <summary>Draws nothing; the call is counted and kept.</summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer)
        {
            instancedDrawCount++;
            lastInstancedDraw = (mesh, material, matrices, count, properties);
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        /// <summary>
        /// Unity hashes the name; this stub takes an id from the same counter as
        /// Shader.PropertyToID, prefixed so that an animator name gets a different id from the same
        /// shader property name.
        /// </summary>
        public static int StringToHash(string name) => Shader.PropertyToID("animator:" + name);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0;
    }

    public class LightProbes : Object
    {
        SphericalHarmonicsL2[] probes = new SphericalHarmonicsL2[0];

        /// <summary>A copy on each read and on each write.</summary>
        public SphericalHarmonicsL2[] bakedProbes
        {
            get => (SphericalHarmonicsL2[])probes.Clone();
            set => probes = (SphericalHarmonicsL2[])value.Clone();
        }

        public int count => probes.Length;
        internal override Object CloneObject() => new LightProbes { name = name, bakedProbes = probes };
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes;
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity = 1;
    }

    /// <summary>
    /// The project's assets by path: the host registers the GameObjects and Materials that the scene's
    /// project holds; images under Application.dataPath/Resources load as Texture2D.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out var a) && a is T t) return t;
            string folder = Path.GetDirectoryName(Path.Combine(Application.dataPath, "Resources", path));
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)) || !Directory.Exists(folder)) return null;
            var file = Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
            if (file == null) return null;
            var tex = Texture2D.FromFile(file);
            assets[path] = tex;
            return tex as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    /// <summary>Nine coefficients for each of red, green and blue.</summary>
    public struct SphericalHarmonicsL2
    {
        float[] c;

        public float this[int rgb, int coefficient]
        {
            get => c == null ? 0 : c[rgb * 9 + coefficient];
            set { c = c == null ? new float[27] : (float[])c.Clone(); c[rgb * 9 + coefficient] = value; }
        }

        public static SphericalHarmonicsL2 operator *(SphericalHarmonicsL2 a, float s)
        {
            var r = new SphericalHarmonicsL2 { c = new float[27] };
            for (int i = 0; i < 27; i++) r.c[i] = a.c == null ? 0 : a.c[i] * s;
            return r;
        }

        /// <summary>Adds the colour to the constant term of each channel.</summary>
        public void AddAmbientLight(Color color)
        {
            c = c == null ? new float[27] : (float[])c.Clone();
            c[0] += color.r;
            c[9] += color.g;
            c[18] += color.b;
        }
    }
}
