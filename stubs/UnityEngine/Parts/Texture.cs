// Stand-in for the Unity engine's textures (Texture, Texture2D, RenderTexture) and Font: sizes and pixels
// kept in memory; Texture2D encodes real PNG/JPEG bytes and loads PNG. Nothing is drawn on a screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }

        // The texel at (x, y), row 0 at the bottom; opaque black where there is nothing.
        internal virtual Color32 PixelAt(int x, int y) { return new Color32(0, 0, 0, 255); }
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        TextureFormat m_Format;

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = format;
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }
        public TextureFormat format { get { return m_Format; } }

        internal override Color32 PixelAt(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color32(0, 0, 0, 0);
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here, and a zero-size texture gives
        /// transparent black. Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return PixelAt(x, y); }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        // Copies a region of the current render target: RenderTexture.active, else the screen. The
        // stand-in draws nothing on the screen, so that reads as cleared (opaque black).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height) continue;
                    m_Pixels[ty * m_Width + tx] = rt != null ? rt.PixelAt((int)source.x + x, (int)source.y + y) : new Color32(0, 0, 0, 255);
                }
        }

        // Pixels live in memory only, so there is nothing to upload.
        public void Apply() { }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(m_Pixels, m_Width, m_Height); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return ImageCodec.EncodeJpg(m_Pixels, m_Width, m_Height, quality); }

        // PNG data is decoded; of JPEG data only the size is read (the pixels stay blank).
        public bool LoadImage(byte[] data)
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
        bool m_InPool;

        public int depth;
        public RenderTextureFormat format = RenderTextureFormat.Default;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }

        // A pooled texture of that size and format, or a new one.
        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                if (rt && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    rt.m_InPool = false;
                    s_Pool.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture n = new RenderTexture(width, height, depthBuffer, format);
            n.name = "TempBuffer " + n.GetInstanceID() + " " + width + "x" + height;
            return n;
        }

        /// <summary>
        /// Released textures stay in the pool until ResetAll, while Unity destroys temporaries that
        /// go unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_InPool) return;
            temp.m_InPool = true;
            s_Pool.Add(temp);
        }

        /// <summary>
        /// This allocates nothing, where Unity creates the texture on the graphics device. Here
        /// pixels exist only after CopyFrom, and until then every read gives opaque black.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { m_Pixels = null; }

        internal override Color32 PixelAt(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color32(0, 0, 0, 255);
            return m_Pixels[y * m_Width + x];
        }

        // What Graphics.Blit does: this texture takes the source's pixels, scaled by nearest sample.
        internal void CopyFrom(Texture src)
        {
            if (m_Width <= 0 || m_Height <= 0 || src.width <= 0 || src.height <= 0) return;
            Color32[] px = new Color32[m_Width * m_Height];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    px[y * m_Width + x] = src.PixelAt(x * src.width / m_Width, y * src.height / m_Height);
            m_Pixels = px;
        }

        internal static void ResetAll() { s_Pool.Clear(); active = null; }
    }

    public class Font : Object
    {
        public int fontSize = 16;

        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
