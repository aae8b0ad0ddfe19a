// Stand-in for the Unity engine: textures with real pixels (PNG/JPEG through StbImageSharp / StbImageWriteSharp), sprites, render textures.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps its pixels in memory as bottom-up rows of Color32 and decodes and encodes
    /// image files through the Stb libraries; GPU-side steps do nothing.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, ETC_RGB4 = 34 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }

    public class Texture : Object
    {
        protected int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color32[] m_pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width; m_height = height; format = textureFormat;
            m_pixels = new Color32[width * height];
            if (opaque) Array.Fill(m_pixels, new Color32(0, 0, 0, 255));
        }
        // A format without alpha (RGB24 and the like) stores none: its pixels read opaque.
        bool opaque => format == TextureFormat.RGB24 || format == TextureFormat.RGB565 || format == TextureFormat.DXT1 || format == TextureFormat.ETC_RGB4;

        /// <summary>Decodes PNG or JPEG data; the texture takes the image's size. False (and an 8x8 red-less blank) on bad data.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored, so pixels stay readable, unlike Unity, where true makes the
        /// pixel data unreadable afterwards.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            ImageResult img;
            try { img = data == null || data.Length == 0 ? null : ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { img = null; }
            if (img == null) { m_width = m_height = 8; m_pixels = new Color32[64]; return false; }
            // The format keeps its earlier value, unlike Unity, which switches it to match the
            // loaded image.
            m_width = img.Width; m_height = img.Height;
            m_pixels = new Color32[m_width * m_height];
            // Unity's rows run bottom to top; image files run top to bottom.
            for (int y = 0; y < m_height; y++)
                for (int x = 0; x < m_width; x++)
                {
                    int s = ((m_height - 1 - y) * m_width + x) * 4;
                    m_pixels[y * m_width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }

        byte[] TopDownRgba()
        {
            var bytes = new byte[m_width * m_height * 4];
            for (int y = 0; y < m_height; y++)
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    int d = ((m_height - 1 - y) * m_width + x) * 4;
                    bytes[d] = c.r; bytes[d + 1] = c.g; bytes[d + 2] = c.b; bytes[d + 3] = c.a;
                }
            return bytes;
        }
        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(TopDownRgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownRgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }

        public Color GetPixel(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(x, 0, m_width - 1) : ((x % m_width) + m_width) % m_width;
            y = wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(y, 0, m_height - 1) : ((y % m_height) + m_height) % m_height;
            return m_pixels[y * m_width + x];
        }
        /// <summary>
        /// Takes the single nearest pixel with no blending, unlike Unity, which interpolates
        /// between neighbours; u=0.5 on a 4-wide texture reads column 2.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * m_width), Mathf.FloorToInt(v * m_height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = opaque ? new Color(c.r, c.g, c.b) : c; }
        public Color[] GetPixels() => Array.ConvertAll(m_pixels, c => (Color)c);
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            var r = new Color[w * h];
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = m_pixels[(y + j) * m_width + x + i];
            return r;
        }
        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length < m_pixels.Length) throw new ArgumentException("Array size must be at least width*height"); for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]);
        }
        public void SetPixels32(Color32[] colors) { if (colors.Length < m_pixels.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, m_pixels, m_pixels.Length); }
        public bool Resize(int width, int height) { m_width = width; m_height = height; m_pixels = new Color32[width * height]; return true; }
        public bool Resize(int width, int height, TextureFormat f, bool mip) { format = f; return Resize(width, height); }
        /// <summary>
        /// Apply and Compress do nothing here, unlike Unity, which uploads pixels to the GPU or
        /// converts to a compressed format; pixels set here read back at once.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public void Compress(bool highQuality) { }

        /// <summary>Reads from the active render texture; the renderer draws no pixels, so this copies the target's cleared colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Color c = RenderTexture.active != null ? RenderTexture.active.clearColor : Color.black;
            for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, c);
        }

        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.m_pixels = (Color32[])m_pixels.Clone(); return t; }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color clearColor = Color.black;
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_width = width; m_height = height; this.depth = depth; this.format = format; }
        public RenderBuffer colorBuffer => new RenderBuffer { m_texture = this };
        public RenderBuffer depthBuffer => new RenderBuffer { m_texture = this };
        public void Release() { }
        /// <summary>
        /// Each call makes a new texture, unlike Unity, which may hand back a pooled one freed by
        /// ReleaseTemporary.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }
}
