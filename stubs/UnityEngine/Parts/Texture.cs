// Stand-in for the Unity engine's textures (Texture, Texture2D, RenderTexture), Sprite and Font: sizes and
// pixels kept in memory; Texture2D encodes real PNG/JPEG bytes and loads PNG. Nothing is drawn on a screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, Default = 7 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        TextureFormat m_Format = TextureFormat.RGBA32;

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = format;
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }
        public TextureFormat format { get { return m_Format; } }

        public static Texture2D whiteTexture
        {
            get { Texture2D t = new Texture2D(4, 4); t.Fill(new Color32(255, 255, 255, 255)); return t; }
        }
        public static Texture2D blackTexture
        {
            get { Texture2D t = new Texture2D(4, 4); t.Fill(new Color32(0, 0, 0, 255)); return t; }
        }

        void Fill(Color32 c) { for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c; }

        public bool Resize(int width, int height)
        {
            m_Width = width; m_Height = height;
            m_Pixels = new Color32[width * height];
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return default(Color);
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)(u * m_Width), (int)(v * m_Height));
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels()
        {
            Color[] r = new Color[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }
        public void SetPixels(Color[] colors)
        {
            int n = Math.Min(colors.Length, m_Pixels.Length);
            for (int i = 0; i < n; i++) m_Pixels[i] = colors[i];
        }
        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        }

        // Copies a region of the current render target. The stand-in renders nothing, so the region
        // read is the cleared (opaque black) frame, or the active render texture's pixels.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = rt != null ? rt.GetPixel((int)source.x + x, (int)source.y + y) : new Color32(0, 0, 0, 255);
                    int tx = destX + x, ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < m_Width && ty < m_Height) m_Pixels[ty * m_Width + tx] = c;
                }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Compress(bool highQuality) { }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(m_Pixels, m_Width, m_Height); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return ImageCodec.EncodeJpg(m_Pixels, m_Width, m_Height, quality); }

        // PNG data is decoded; of JPEG data only the size is read (the pixels stay blank).
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            Color32[] px; int w, h;
            if (ImageCodec.DecodePng(data, out px, out w, out h))
            {
                m_Width = w; m_Height = h; m_Pixels = px; m_Format = TextureFormat.RGBA32;
                return true;
            }
            if (ImageCodec.ReadJpegSize(data, out w, out h))
            {
                m_Width = w; m_Height = h; m_Pixels = new Color32[w * h]; m_Format = TextureFormat.RGB24;
                return true;
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();
        Color32[] m_Pixels;
        bool m_Created;
        bool m_InPool;

        public int depth;
        public RenderTextureFormat format = RenderTextureFormat.Default;
        public int antiAliasing = 1;
        public bool useMipMap;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                if (rt != null && rt.m_InPool && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    rt.m_InPool = false;
                    s_Pool.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture n = new RenderTexture(width, height, depthBuffer, format);
            n.name = "TempBuffer " + n.GetInstanceID() + " " + width + "x" + height;
            n.Create();
            return n;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_InPool) return;
            temp.m_InPool = true;
            s_Pool.Add(temp);
        }

        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; m_Pixels = null; }
        public bool IsCreated() { return m_Created; }
        public void DiscardContents() { m_Pixels = null; }

        internal Color32 GetPixel(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color32(0, 0, 0, 255);
            return m_Pixels[y * m_Width + x];
        }

        // Graphics.Blit of a readable texture copies its pixels (scaled by nearest sample).
        internal void CopyFrom(Texture2D src)
        {
            if (src == null || m_Width <= 0 || m_Height <= 0) return;
            m_Pixels = new Color32[m_Width * m_Height];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    m_Pixels[y * m_Width + x] = src.GetPixel(x * src.width / m_Width, y * src.height / m_Height);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.texture = texture; s.rect = rect; s.pivot = pivot;
            return s;
        }
    }

    public class Font : Object
    {
        public Material material;
        public int fontSize = 16;
        public bool dynamic = true;

        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
