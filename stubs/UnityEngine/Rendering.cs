// Stand-in for Unity's textures and its GPU: a CPU renderer. Pixels are RGBA, row 0 at the bottom,
// 8 bits a channel; a shader is a C# class deriving from Shader (see ../../README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public class Texture : Object
    {
        internal Color[] mPixels;
        internal bool mHasAlpha = true;
        private int mWidth, mHeight;

        public virtual int width { get { return mWidth; } set { mWidth = value; } }
        public virtual int height { get { return mHeight; } set { mHeight = value; } }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Allocate(int w, int h)
        {
            mWidth = w; mHeight = h;
            mPixels = new Color[w * h];
        }

        /// <summary>Stores a colour as the 8-bit format keeps it.</summary>
        internal void Store(int index, Color c)
        {
            mPixels[index] = new Color(Q(c.r), Q(c.g), Q(c.b), mHasAlpha ? Q(c.a) : 1);
        }

        private static float Q(float v)
        {
            if (!(v > 0)) return 0;
            if (v >= 1) return 1;
            return (float)Math.Round(v * 255) / 255;
        }

        private int Wrap(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return i < 0 ? 0 : i >= size ? size - 1 : i;
            i %= size;
            return i < 0 ? i + size : i;
        }

        /// <summary>A texel by coordinates, out-of-range ones following wrapMode.</summary>
        public Color Texel(int x, int y) { return mPixels[Wrap(x, mWidth) + Wrap(y, mHeight) * mWidth]; }

        /// <summary>What a shader's tex2D gives at uv, following filterMode and wrapMode.</summary>
        public Color Sample(Vector2 uv)
        {
            if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(uv.x * mWidth), (int)Math.Floor(uv.y * mHeight));
            float fx = uv.x * mWidth - 0.5f, fy = uv.y * mHeight - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color c00 = Texel(x0, y0), c10 = Texel(x0 + 1, y0), c01 = Texel(x0, y0 + 1), c11 = Texel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(c00, c10, tx), Color.Lerp(c01, c11, tx), ty);
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored, and no mip levels are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
            mHasAlpha = textureFormat != TextureFormat.RGB24;
            Color empty = new Color(0, 0, 0, mHasAlpha ? 0 : 1);
            for (int i = 0; i < mPixels.Length; i++) mPixels[i] = empty;
        }

        public Color GetPixel(int x, int y) { return Texel(x, y); }
        public Color[] GetPixels() { return (Color[])mPixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(mPixels, x + (y + j) * width, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) Store(x + i + (y + j) * width, colors[i + j * blockWidth]);
        }

        /// <summary>CPU and GPU share one store here, so there is nothing to upload.</summary>
        public void Apply() { }

        /// <summary>Copies from RenderTexture.active, bottom-left origin.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    if (destX + i < width && destY + j < height) Store(destX + i + (destY + j) * width, src.Texel(sx + i, sy + j));
                }
        }

        /// <summary>Rows top first, as image files keep them.</summary>
        internal byte[] ToRgbaTopDown()
        {
            byte[] bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = mPixels[x + (height - 1 - y) * width];
                    int o = (x + y * width) * 4;
                    bytes[o] = (byte)Math.Round(c.r * 255); bytes[o + 1] = (byte)Math.Round(c.g * 255);
                    bytes[o + 2] = (byte)Math.Round(c.b * 255); bytes[o + 3] = (byte)Math.Round(c.a * 255);
                }
            return bytes;
        }

        /// <summary>Decodes a JPG or PNG file's bytes, upright; null when they are not an image.</summary>
        public static Texture2D Decode(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return null; }
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            Texture2D tex = new Texture2D(image.Width, image.Height, alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int o = (x + (image.Height - 1 - y) * image.Width) * 4;
                    byte[] d = image.Data;
                    tex.Store(x + y * image.Width, new Color(d[o] / 255f, d[o + 1] / 255f, d[o + 2] / 255f, d[o + 3] / 255f));
                }
            return tex;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(ToRgbaTopDown(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(tex.ToRgbaTopDown(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>Contents start zeroed.</summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Allocate(width, height); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Each call makes a new texture, where Unity reuses released temporaries from a pool.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        /// <summary>
        /// Nothing is pooled or freed here, where Unity returns the texture to its pool for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }

        public void DiscardContents() { }
    }

    /// <summary>
    /// A GPU program in C#: a pass count, a fragment function per pass (material, pass, uv -> colour)
    /// and a vertex function. Fragments run in parallel, so a shader keeps no state of its own.
    /// </summary>
    public abstract class Shader
    {
        public virtual int passCount { get { return 1; } }

        public abstract Color Fragment(Material m, int pass, Vector2 uv);

        /// <summary>Object space to GL clip space: the material's uMatrix times the position.</summary>
        public virtual Vector4 Vertex(Material m, Vector3 position)
        {
            return m.GetMatrix("uMatrix").Multiply(new Vector4(position.x, position.y, position.z, 1));
        }
    }

    /// <summary>The plain UI material: the main texture as it is.</summary>
    internal sealed class PlainShader : Shader
    {
        public override Color Fragment(Material m, int pass, Vector2 uv)
        {
            Texture t = m.GetTexture("_MainTex");
            return t == null ? Color.white : t.Sample(uv);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Matrix4x4> mMatrices = new Dictionary<string, Matrix4x4>();
        private readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
        internal static Material sCurrent;
        internal static int sCurrentPass;

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; private set; }
        public int passCount { get { return shader.passCount; } }

        public void SetFloat(string name, float value) { mFloats[name] = value; }
        public float GetFloat(string name) { return mFloats.TryGetValue(name, out float v) ? v : 0; }
        public void SetInt(string name, int value) { mFloats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetVector(string name, Vector4 value) { mVectors[name] = value; }
        public Vector4 GetVector(string name) { return mVectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(); }
        public void SetColor(string name, Color value) { mVectors[name] = value; }
        public Color GetColor(string name) { return GetVector(name); }
        public void SetMatrix(string name, Matrix4x4 value) { mMatrices[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return mMatrices.TryGetValue(name, out Matrix4x4 v) ? v : Matrix4x4.identity; }

        /// <summary>Also sets name_TexelSize to (1/w, 1/h, w, h).</summary>
        public void SetTexture(string name, Texture value)
        {
            mTextures[name] = value;
            if (value != null) mVectors[name + "_TexelSize"] = new Vector4(1.0f / value.width, 1.0f / value.height, value.width, value.height);
        }

        public Texture GetTexture(string name) { return mTextures.TryGetValue(name, out Texture t) ? t : null; }

        /// <summary>What tex2D(name, uv) gives; transparent black for a texture not set.</summary>
        public Color Sample(string name, Vector2 uv)
        {
            Texture t = GetTexture(name);
            return t == null ? Color.clear : t.Sample(uv);
        }

        public bool SetPass(int pass)
        {
            // Always succeeds and only records this material and pass for DrawMeshNow, where Unity
            // returns false for a pass that should not be rendered.
            sCurrent = this;
            sCurrentPass = pass;
            return true;
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector2[] mUv = new Vector2[0];
        private int[] mTriangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])mUv.Clone(); } set { mUv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])mTriangles.Clone(); } set { mTriangles = (int[])value.Clone(); } }
        public void MarkDynamic() { }

        internal Vector3[] Vertices { get { return mVertices; } }
        internal Vector2[] Uvs { get { return mUv; } }
        internal int[] Triangles { get { return mTriangles; } }
    }

    public static class Graphics
    {
        /// <summary>A resampled copy, with the source's filterMode; dest is left active.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            EachPixel(dest, (x, y, uv) => source.Sample(uv));
            RenderTexture.active = dest;
        }

        /// <summary>A source sets _MainTex; pass -1 runs every pass in order; dest is left active.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (source != null) mat.SetTexture("_MainTex", source);
            for (int p = pass < 0 ? 0 : pass; p < (pass < 0 ? mat.passCount : pass + 1); p++)
            {
                int current = p;
                EachPixel(dest, (x, y, uv) => mat.shader.Fragment(mat, current, uv));
            }
            RenderTexture.active = dest;
        }

        private static void EachPixel(RenderTexture dest, Func<int, int, Vector2, Color> fragment)
        {
            int w = dest.width, h = dest.height;
            Color[] result = new Color[w * h];
            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < w; x++) result[x + y * w] = fragment(x, y, new Vector2((x + 0.5f) / w, (y + 0.5f) / h));
            });
            for (int i = 0; i < result.Length; i++) dest.Store(i, result[i]);
        }

        /// <summary>
        /// Rasterises each triangle into RenderTexture.active with the pass set by SetPass: the vertex
        /// function gives GL clip space (y -1 is row 0), uv is interpolated; no culling, depth or clear.
        /// </summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            Material mat = Material.sCurrent;
            int pass = Material.sCurrentPass;
            RenderTexture target = RenderTexture.active;
            int w = target.width, h = target.height;
            Vector3[] vertices = mesh.Vertices;
            Vector2[] uvs = mesh.Uvs;
            int[] tris = mesh.Triangles;
            Vector2[] screen = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector4 clip = mat.shader.Vertex(mat, matrix.MultiplyPoint(vertices[i]));
                screen[i] = new Vector2(Snap((clip.x / clip.w + 1) * 0.5f * w), Snap((clip.y / clip.w + 1) * 0.5f * h));
            }
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                int i0 = tris[t], i1 = tris[t + 1], i2 = tris[t + 2];
                Vector2 a = screen[i0], b = screen[i1], c = screen[i2];
                double area = Edge(a, b, c);
                if (area == 0) continue;
                int minX = Math.Max(0, (int)Math.Floor(Math.Min(a.x, Math.Min(b.x, c.x)))), maxX = Math.Min(w - 1, (int)Math.Ceiling(Math.Max(a.x, Math.Max(b.x, c.x))));
                int minY = Math.Max(0, (int)Math.Floor(Math.Min(a.y, Math.Min(b.y, c.y)))), maxY = Math.Min(h - 1, (int)Math.Ceiling(Math.Max(a.y, Math.Max(b.y, c.y))));
                for (int y = minY; y <= maxY; y++)
                    for (int x = minX; x <= maxX; x++)
                    {
                        Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                        double w0 = Edge(b, c, p) / area, w1 = Edge(c, a, p) / area, w2 = Edge(a, b, p) / area;
                        if (!Inside(w0, b, c, area) || !Inside(w1, c, a, area) || !Inside(w2, a, b, area)) continue;
                        Vector2 uv = uvs[i0] * (float)w0 + uvs[i1] * (float)w1 + uvs[i2] * (float)w2;
                        target.Store(x + y * w, mat.shader.Fragment(mat, pass, uv));
                    }
            }
        }

        /// <summary>To 1/256 of a pixel, as a GPU's fixed-point rasteriser, so that Edge below is exact.</summary>
        private static float Snap(float v) { return (float)Math.Round(v * 256.0) / 256; }

        /// <summary>Exact for snapped points, so two triangles sharing an edge leave no pixel out.</summary>
        private static double Edge(Vector2 a, Vector2 b, Vector2 p) { return (double)(b.x - a.x) * (p.y - a.y) - (double)(b.y - a.y) * (p.x - a.x); }

        /// <summary>A pixel centre on an edge belongs to one of the two triangles that share it (a top-left rule).</summary>
        private static bool Inside(double weight, Vector2 from, Vector2 to, double area)
        {
            if (weight > 0) return true;
            if (weight < 0) return false;
            Vector2 d = area > 0 ? to - from : from - to;
            return d.y > 0 || (d.y == 0 && d.x < 0);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();
        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void Clear() { mLoaded.Clear(); }

        /// <summary>
        /// A Material over the shader class named like the material plus "Shader", a Texture2D from a
        /// PNG, or a placeholder GameObject from a .prefab file; the same object each time, null when missing.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (!mLoaded.TryGetValue(key, out Object found))
            {
                string name = Path.GetFileName(path);
                if (typeof(T) == typeof(Material))
                {
                    Type shader = FindShader(name + "Shader");
                    if (shader != null) found = new Material((Shader)Activator.CreateInstance(shader)) { name = name };
                }
                else if (typeof(T) == typeof(Texture2D) && File.Exists(Path.Combine(Root, path + ".png")))
                {
                    found = Texture2D.Decode(File.ReadAllBytes(Path.Combine(Root, path + ".png")));
                }
                else if (typeof(T) == typeof(GameObject) && File.Exists(Path.Combine(Root, path + ".prefab")))
                {
                    found = new GameObject(name);
                }
                mLoaded[key] = found;
            }
            return found as T;
        }

        private static Type FindShader(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(typeName);
                if (t != null && typeof(Shader).IsAssignableFrom(t)) return t;
            }
            return null;
        }

        internal static bool IsPrefabName(string name)
        {
            return Directory.Exists(Root) && Directory.GetFiles(Root, name + ".prefab", SearchOption.AllDirectories).Length > 0;
        }
    }

    /// <summary>Reads file:// URLs at once.</summary>
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
            try
            {
                texture = Texture2D.Decode(File.ReadAllBytes(new Uri(url).LocalPath));
                if (texture == null) error = "not an image: " + url;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public Texture2D texture { get; private set; }
    }
}
