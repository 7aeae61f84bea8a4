// Stand-in helper for the Unity engine's image encoding and decoding (Texture2D.EncodeToPNG/EncodeToJPG/LoadImage):
// a PNG writer and reader (8-bit, non-interlaced) and a baseline JPEG writer (4:4:4, flat quantisation, its own
// Huffman tables). Pixels are RGBA, row 0 at the bottom as in Unity.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        // ---- PNG ---------------------------------------------------------------------------------

        static uint[] s_CrcTable;

        static uint Crc(byte[] data, int offset, int count, uint crc)
        {
            if (s_CrcTable == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_CrcTable = t;
            }
            for (int i = 0; i < count; i++) crc = s_CrcTable[(crc ^ data[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = System.Text.Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length);
            s.Write(head, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(head, 0, 4, 0xFFFFFFFFu);
            crc = Crc(data, 0, data.Length, crc);
            WriteBE(s, crc ^ 0xFFFFFFFFu);
        }

        public static byte[] EncodePng(Color32[] pixels, int width, int height)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)width); WriteBE(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(ms, "IHDR", ihdr.ToArray());

            byte[] raw = new byte[(width * 4 + 1) * height];
            int p = 0;
            for (int row = 0; row < height; row++)
            {
                raw[p++] = 0;
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[p++] = c.r; raw[p++] = c.g; raw[p++] = c.b; raw[p++] = c.a;
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(ms, "IDAT", z.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static uint ReadBE(byte[] d, int o) { return (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]); }

        public static bool IsPng(byte[] d)
        {
            return d != null && d.Length > 8 && d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71;
        }

        public static bool IsJpeg(byte[] d) { return d != null && d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8; }

        public static bool DecodePng(byte[] d, out Color32[] pixels, out int width, out int height)
        {
            pixels = null; width = 0; height = 0;
            if (!IsPng(d)) return false;
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            int o = 8;
            while (o + 8 <= d.Length)
            {
                int len = (int)ReadBE(d, o);
                string type = System.Text.Encoding.ASCII.GetString(d, o + 4, 4);
                int data = o + 8;
                if (len < 0 || data + len > d.Length) return false;
                if (type == "IHDR")
                {
                    width = (int)ReadBE(d, data); height = (int)ReadBE(d, data + 4);
                    bitDepth = d[data + 8]; colorType = d[data + 9]; interlace = d[data + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, data, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, data, trns, 0, len); }
                else if (type == "IDAT") idat.Write(d, data, len);
                else if (type == "IEND") break;
                o = data + len + 4;
            }
            // Interlaced images and bit depths of 1, 2 or 4 make decoding fail here, unlike
            // Unity's Texture2D.LoadImage, which reads any standard PNG.
            if (width <= 0 || height <= 0 || interlace != 0 || (bitDepth != 8 && bitDepth != 16)) return false;
            int channels;
            switch (colorType) { case 0: channels = 1; break; case 2: channels = 3; break; case 3: channels = 1; break; case 4: channels = 2; break; case 6: channels = 4; break; default: return false; }
            if (colorType == 3 && (palette == null || bitDepth != 8)) return false;
            int bpp = channels * bitDepth / 8;
            int stride = width * bpp;
            byte[] raw;
            try
            {
                idat.Position = 0;
                MemoryStream outMs = new MemoryStream();
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(outMs);
                raw = outMs.ToArray();
            }
            catch (InvalidDataException) { return false; }
            if (raw.Length < (stride + 1) * height) return false;

            byte[] prev = new byte[stride], cur = new byte[stride];
            pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int f = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add;
                    switch (f)
                    {
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) >> 1; break;
                        case 4:
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break;
                        default: add = 0; break;
                    }
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = height - 1 - row;
                int step = bitDepth / 8;
                for (int x = 0; x < width; x++)
                {
                    int s = x * bpp;
                    Color32 px;
                    switch (colorType)
                    {
                        case 0: { byte g = cur[s]; px = new Color32(g, g, g, 255); break; }
                        case 2: px = new Color32(cur[s], cur[s + step], cur[s + 2 * step], 255); break;
                        case 3:
                            {
                                int idx = cur[s];
                                byte al = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                                px = 3 * idx + 2 < palette.Length ? new Color32(palette[3 * idx], palette[3 * idx + 1], palette[3 * idx + 2], al) : new Color32(0, 0, 0, al);
                                break;
                            }
                        case 4: px = new Color32(cur[s], cur[s], cur[s], cur[s + step]); break;
                        default: px = new Color32(cur[s], cur[s + step], cur[s + 2 * step], cur[s + 3 * step]); break;
                    }
                    pixels[y * width + x] = px;
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return true;
        }

        // Reads the frame size of a JPEG stream (its SOFn marker).
        public static bool ReadJpegSize(byte[] d, out int width, out int height)
        {
            width = 0; height = 0;
            // Only the frame size is read from a JPEG, and nothing here decodes its pixels,
            // whereas Unity's Texture2D.LoadImage decodes JPEG data into pixels.
            if (!IsJpeg(d)) return false;
            int o = 2;
            while (o + 4 <= d.Length)
            {
                if (d[o] != 0xFF) { o++; continue; }
                byte m = d[o + 1];
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { o += m == 0xFF ? 1 : 2; continue; }
                int len = d[o + 2] << 8 | d[o + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    if (o + 9 > d.Length) return false;
                    height = d[o + 5] << 8 | d[o + 6];
                    width = d[o + 7] << 8 | d[o + 8];
                    return width > 0 && height > 0;
                }
                o += 2 + len;
            }
            return false;
        }

        // ---- JPEG (baseline) -----------------------------------------------------------------------

        static int[] s_ZigZag;
        static float[,] s_Cos;

        static void InitJpegTables()
        {
            if (s_ZigZag != null) return;
            int[] zz = new int[64];
            int i = 0;
            for (int sum = 0; sum < 15; sum++)
            {
                if (sum % 2 == 0)
                    for (int r = Math.Min(sum, 7); r >= 0 && sum - r < 8; r--) zz[i++] = r * 8 + (sum - r);
                else
                    for (int c = Math.Min(sum, 7); c >= 0 && sum - c < 8; c--) zz[i++] = (sum - c) * 8 + c;
            }
            float[,] cos = new float[8, 8];
            for (int x = 0; x < 8; x++)
                for (int u = 0; u < 8; u++)
                    cos[x, u] = (float)Math.Cos((2 * x + 1) * u * Math.PI / 16.0);
            s_Cos = cos;
            s_ZigZag = zz;
        }

        sealed class BitWriter
        {
            readonly MemoryStream m_Out;
            int m_Acc, m_Count;
            public BitWriter(MemoryStream output) { m_Out = output; }
            public void Write(int value, int bits)
            {
                for (int b = bits - 1; b >= 0; b--)
                {
                    m_Acc = (m_Acc << 1) | ((value >> b) & 1);
                    if (++m_Count == 8) Emit();
                }
            }
            void Emit()
            {
                m_Out.WriteByte((byte)m_Acc);
                if (m_Acc == 0xFF) m_Out.WriteByte(0);
                m_Acc = 0; m_Count = 0;
            }
            public void Flush()
            {
                while (m_Count != 0) Write(1, 1);
            }
        }

        // AC symbols: EOB, ZRL, then (run << 4 | size) for run 0..15 and size 1..10. Each gets an 8-bit code
        // (its index); DC categories 0..11 get 4-bit codes. The tables are written into the file.
        static byte[] AcSymbols()
        {
            byte[] s = new byte[162];
            int i = 0;
            s[i++] = 0x00; s[i++] = 0xF0;
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++) s[i++] = (byte)(run << 4 | size);
            return s;
        }

        static int Category(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            while (v != 0) { n++; v >>= 1; }
            return n;
        }

        static int Magnitude(int v, int cat) { return v >= 0 ? v : v + (1 << cat) - 1; }

        public static byte[] EncodeJpg(Color32[] pixels, int width, int height, int quality)
        {
            InitJpegTables();
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int q = Mathf.Clamp((16 * scale + 50) / 100, 1, 255);

            byte[] acSymbols = AcSymbols();
            int[] acCode = new int[256];
            for (int i = 0; i < acSymbols.Length; i++) acCode[acSymbols[i]] = i;

            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
            ms.Write(new byte[] { 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 18);
            // DQT: one flat table.
            ms.Write(new byte[] { 0xFF, 0xDB, 0, 67, 0 }, 0, 5);
            for (int i = 0; i < 64; i++) ms.WriteByte((byte)q);
            // SOF0: 8-bit, three components, no subsampling.
            ms.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 }, 0, 19);
            // DHT: DC table 0 (12 codes of 4 bits) and AC table 0 (162 codes of 8 bits).
            ms.Write(new byte[] { 0xFF, 0xC4, 0, (byte)(3 + 16 + 12), 0x00 }, 0, 5);
            for (int l = 1; l <= 16; l++) ms.WriteByte((byte)(l == 4 ? 12 : 0));
            for (int i = 0; i < 12; i++) ms.WriteByte((byte)i);
            ms.Write(new byte[] { 0xFF, 0xC4, 0, (byte)(3 + 16 + 162), 0x10 }, 0, 5);
            for (int l = 1; l <= 16; l++) ms.WriteByte((byte)(l == 8 ? 162 : 0));
            ms.Write(acSymbols, 0, acSymbols.Length);
            // SOS
            ms.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 }, 0, 14);

            BitWriter bw = new BitWriter(ms);
            int[] lastDc = new int[3];
            float[][] block = { new float[64], new float[64], new float[64] };
            float[] tmp = new float[64];
            int[] coef = new int[64];
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int y = 0; y < 8; y++)
                    {
                        int sy = Math.Min(by + y, height - 1);
                        int row = height - 1 - sy;
                        for (int x = 0; x < 8; x++)
                        {
                            int sx = Math.Min(bx + x, width - 1);
                            Color32 c = pixels[row * width + sx];
                            float r = c.r, g = c.g, b = c.b;
                            block[0][y * 8 + x] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                            block[1][y * 8 + x] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            block[2][y * 8 + x] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    }
                    for (int comp = 0; comp < 3; comp++)
                    {
                        float[] f = block[comp];
                        // Separable forward DCT: rows, then columns.
                        for (int y = 0; y < 8; y++)
                            for (int u = 0; u < 8; u++)
                            {
                                float s = 0f;
                                for (int x = 0; x < 8; x++) s += f[y * 8 + x] * s_Cos[x, u];
                                tmp[y * 8 + u] = s * (u == 0 ? 0.70710678f : 1f) * 0.5f;
                            }
                        for (int u = 0; u < 8; u++)
                            for (int v = 0; v < 8; v++)
                            {
                                float s = 0f;
                                for (int y = 0; y < 8; y++) s += tmp[y * 8 + u] * s_Cos[y, v];
                                s *= (v == 0 ? 0.70710678f : 1f) * 0.5f;
                                coef[v * 8 + u] = (int)Math.Round(s / q);
                            }
                        // DC
                        int dc = coef[0];
                        int diff = dc - lastDc[comp];
                        lastDc[comp] = dc;
                        int cat = Category(diff);
                        bw.Write(cat, 4);
                        if (cat > 0) bw.Write(Magnitude(diff, cat), cat);
                        // AC
                        int run = 0;
                        for (int k = 1; k < 64; k++)
                        {
                            int v = coef[s_ZigZag[k]];
                            if (v == 0) { run++; continue; }
                            while (run > 15) { bw.Write(acCode[0xF0], 8); run -= 16; }
                            int size = Math.Min(Category(v), 10);
                            v = Mathf.Clamp(v, -1023, 1023);
                            bw.Write(acCode[run << 4 | size], 8);
                            bw.Write(Magnitude(v, size), size);
                            run = 0;
                        }
                        if (run > 0) bw.Write(acCode[0x00], 8);
                    }
                }
            }
            bw.Flush();
            ms.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return ms.ToArray();
        }
    }
}
