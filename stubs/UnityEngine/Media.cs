// Stand-in for the engine's media, with no device behind it: renderers, materials, textures,
// cameras, lights, sound, particles, meshes, GUI textures, the immediate-mode GUI and Gizmos (which
// draw nothing), and WWW with the stand-in's asset bundle format (a text file naming one asset a line).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the scripts' media calls answerable without a device. A renderer hands out a material
    /// copy made on first access, and textures only record their size. Sound state follows
    /// Time.time and a play count, and WWW turns a local text file into an AssetBundle whose listed
    /// names give blank clips or textures.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public bool castShadows = true;
        public Material sharedMaterial;
        [NonSerialized] bool ownMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { ARGB32, RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Copies nothing, so the texture keeps its blank content, whereas Unity copies pixels from
        /// the active render target into it.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>A valid blank (black) PNG of the texture's size.</summary>
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) z.Write(row);
            }
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[4];
            BigEndian(head, 0, (uint)data.Length);
            s.Write(head);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(head, 0, ~crc);
            s.Write(head);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public static Camera main => (Camera)Host.Scene.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .SelectMany(g => g.components).FirstOrDefault(c => c is Camera cam && cam.enabled);
        public void Render() { }
    }

    public class Light : Behaviour { }

    public class AudioClip : Object
    {
        public float length;
        /// <summary>Host side: a blank clip.</summary>
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public AudioClip clip;
        [NonSerialized] float playedAt = -1f;
        /// <summary>
        /// Turns false once clip.length seconds of Time.time have passed since Play, and pitch has
        /// no effect, whereas in Unity pitch changes how long the clip plays.
        /// </summary>
        public bool isPlaying => playedAt >= 0 && clip != null && Time.time < playedAt + clip.length;
        public void Play() { playedAt = Time.time; PlayCount++; }
        public void Stop() { playedAt = -1f; }
        /// <summary>Host side: how often Play was called.</summary>
        [NonSerialized] public int PlayCount;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public class ParticleEmitter : Component
    {
        public float minEnergy, maxEnergy, minEmission, maxEmission;
    }

    public class GUIText : Behaviour { public string text = string.Empty; }

    public class GUITexture : Behaviour { public Color color = Color.white; }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = normals = new Vector3[0]; colors = new Color[0]; uv = new Vector2[0]; triangles = new int[0]; }
    }

    public class MeshFilter : Component { public Mesh mesh; }

    public sealed class AssetBundleRequest : YieldInstruction
    {
        public Object asset;
        public bool isDone => true;
    }

    public class AssetBundle : Object
    {
        readonly string[] assets;
        internal AssetBundle(string[] assets) { this.assets = assets; }

        /// <summary>
        /// Every asset comes out blank whatever the bundle holds: an AudioClip type gives a
        /// 60-second clip and any other type a 4×4 Texture2D, whereas Unity loads the stored asset
        /// of the asked type.
        /// </summary>
        static Object Blank(string name, Type type) =>
            typeof(AudioClip).IsAssignableFrom(type) ? new AudioClip(name, 60f) : (Object)new Texture2D(4, 4) { name = name };

        public Object[] LoadAll(Type type) => assets.Select(a => Blank(a, type)).ToArray();
        public AssetBundleRequest LoadAsync(string name, Type type) =>
            new AssetBundleRequest { asset = assets.Contains(name) ? Blank(name, type) : null };
    }

    /// <summary>Reads a file URL or path at once.</summary>
    public class WWW : YieldInstruction
    {
        public readonly string url;
        public readonly AssetBundle assetBundle;
        public bool isDone => true;
        public WWW(string url)
        {
            this.url = url;
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (!url.Contains("://") || url.StartsWith("file://"))
                if (File.Exists(path))
                    assetBundle = new AssetBundle(File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray());
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; }
    }

    public class GUISkin : Object
    {
        public GUIStyle GetStyle(string styleName) => new GUIStyle();
    }

    public class GUIContent
    {
        public string text, tooltip;
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    /// <summary>Draws nothing; a button is true when the host clicked inside it in this frame.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();
        static bool Clicked(Rect r) => Host.click.HasValue && r.Contains(Host.click.Value);
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(position);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Clicked(position);
        public static bool Button(Rect position, GUIContent content) => Clicked(position);
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
