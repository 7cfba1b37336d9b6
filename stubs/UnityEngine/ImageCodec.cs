// Stand-in for UnityEngine (Unity engine API): the image file work behind Texture2D.EncodeToPNG/EncodeToJPG and
// LoadImage. PNG is written and read in full (zlib via System.IO.Compression). JPEG is written as a valid
// baseline file (4:4:4, fixed-length Huffman codes); a JPEG that is read gives its size, its pixels are left
// blank (no JPEG decoder in the stand-in).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        // ---------- PNG ----------
        private static uint[] s_Crc;

        private static uint Crc(byte[] data, int start, int count)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_Crc[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) crc = s_Crc[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            s.Write(buf, 0, buf.Length);
            WriteBE(s, Crc(buf, 0, buf.Length));
        }

        /// <summary>8-bit RGBA PNG; pixels are given bottom row first (Unity order) and written top row first.</summary>
        internal static byte[] EncodePng(int w, int h, Color32[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static uint ReadBE(byte[] d, int p) => (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]);

        internal static bool TryDecode(byte[] data, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0; pixels = null;
            if (data == null || data.Length < 24) return false;
            if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71) return DecodePng(data, out w, out h, out pixels);
            if (data[0] == 0xFF && data[1] == 0xD8) return JpegSize(data, out w, out h, out pixels);
            return false;
        }

        private static bool DecodePng(byte[] d, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0; pixels = null;
            int depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            int p = 8;
            while (p + 8 <= d.Length)
            {
                int len = (int)ReadBE(d, p);
                string t = System.Text.Encoding.ASCII.GetString(d, p + 4, 4);
                int body = p + 8;
                if (body + len > d.Length) return false;
                if (t == "IHDR") { w = (int)ReadBE(d, body); h = (int)ReadBE(d, body + 4); depth = d[body + 8]; type = d[body + 9]; interlace = d[body + 12]; }
                else if (t == "PLTE") { palette = new byte[len]; Array.Copy(d, body, palette, 0, len); }
                else if (t == "tRNS") { trns = new byte[len]; Array.Copy(d, body, trns, 0, len); }
                else if (t == "IDAT") idat.Write(d, body, len);
                else if (t == "IEND") break;
                p = body + len + 4;
            }
            if (w <= 0 || h <= 0) return false;
            pixels = new Color32[w * h];
            if (interlace != 0) { Fill(pixels); return true; } // Adam7 not read: size only.
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : 4;
            int bitsPerPixel = channels * depth;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            int stride = (w * bitsPerPixel + 7) / 8;
            byte[] raw;
            idat.Position = 0;
            using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream o = new MemoryStream()) { zs.CopyTo(o); raw = o.ToArray(); }
            if (raw.Length < h * (stride + 1)) return false;
            byte[] prev = new byte[stride], cur = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    Color32 col;
                    if (depth < 8)
                    {
                        int bit = x * depth, v = (cur[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                        col = type == 3 ? Pal(palette, trns, v) : Grey((byte)(v * 255 / ((1 << depth) - 1)));
                    }
                    else
                    {
                        int s = depth / 8, o = x * channels * s;
                        byte c0 = cur[o], c1 = channels > 1 ? cur[o + s] : (byte)0, c2 = channels > 2 ? cur[o + 2 * s] : (byte)0, c3 = channels > 3 ? cur[o + 3 * s] : (byte)0;
                        col = type == 0 ? Grey(c0) : type == 2 ? new Color32(c0, c1, c2, 255) : type == 3 ? Pal(palette, trns, c0)
                            : type == 4 ? new Color32(c0, c0, c0, c1) : new Color32(c0, c1, c2, c3);
                    }
                    pixels[(h - 1 - y) * w + x] = col;
                }
                byte[] tmp = prev; prev = cur; cur = tmp;
            }
            return true;
        }

        private static Color32 Grey(byte v) => new Color32(v, v, v, 255);
        private static Color32 Pal(byte[] pal, byte[] trns, int i)
        {
            if (pal == null || i * 3 + 2 >= pal.Length) return new Color32(0, 0, 0, 255);
            return new Color32(pal[i * 3], pal[i * 3 + 1], pal[i * 3 + 2], trns != null && i < trns.Length ? trns[i] : (byte)255);
        }
        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        private static void Fill(Color32[] px) { for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255); }

        private static bool JpegSize(byte[] d, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0; pixels = null;
            int p = 2;
            while (p + 9 < d.Length)
            {
                if (d[p] != 0xFF) { p++; continue; }
                int m = d[p + 1];
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { p += m == 0xFF ? 1 : 2; continue; }
                int len = d[p + 2] << 8 | d[p + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = d[p + 5] << 8 | d[p + 6]; w = d[p + 7] << 8 | d[p + 8];
                    if (w <= 0 || h <= 0) return false;
                    pixels = new Color32[w * h];
                    // A JPEG's pixels are set to opaque white here rather than taken from the
                    // image, unlike Unity's Texture2D.LoadImage, which decodes the JPEG data, so
                    // only the width and height read from the frame header match what Unity would
                    // load.
                    Fill(pixels);
                    return true;
                }
                p += 2 + len;
            }
            return false;
        }

        // ---------- JPEG (baseline) ----------
        private static readonly byte[] s_LumQ = {
            16,11,10,16,24,40,51,61, 12,12,14,19,26,58,60,55, 14,13,16,24,40,57,69,56, 14,17,22,29,51,87,80,62,
            18,22,37,56,68,109,103,77, 24,35,55,64,81,104,113,92, 49,64,78,87,103,121,120,101, 72,92,95,98,112,100,103,99 };
        private static readonly byte[] s_ChrQ = {
            17,18,24,47,99,99,99,99, 18,21,26,66,99,99,99,99, 24,26,56,99,99,99,99,99, 47,66,99,99,99,99,99,99,
            99,99,99,99,99,99,99,99, 99,99,99,99,99,99,99,99, 99,99,99,99,99,99,99,99, 99,99,99,99,99,99,99,99 };

        private static int[] ZigZag()
        {
            int[] z = new int[64];
            int k = 0;
            for (int s = 0; s < 15; s++)
            {
                for (int i = 0; i <= s; i++)
                {
                    int row = s % 2 == 0 ? s - i : i, col = s - row;
                    if (row < 8 && col < 8) z[k++] = row * 8 + col;
                }
            }
            return z;
        }

        private sealed class BitWriter
        {
            public readonly MemoryStream Out = new MemoryStream();
            private int m_Acc, m_Bits;
            public void Put(int code, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    m_Acc = (m_Acc << 1) | ((code >> i) & 1);
                    if (++m_Bits == 8) { Emit(); }
                }
            }
            private void Emit()
            {
                Out.WriteByte((byte)m_Acc);
                if (m_Acc == 0xFF) Out.WriteByte(0);
                m_Acc = 0; m_Bits = 0;
            }
            public void Flush() { while (m_Bits != 0) Put(1, 1); }
        }

        // Fixed-length canonical Huffman codes: DC categories 0..11 get 4 bits, the 162 AC symbols 8 bits.
        private static byte[] DcSymbols()
        {
            byte[] s = new byte[12];
            for (int i = 0; i < 12; i++) s[i] = (byte)i;
            return s;
        }
        private static byte[] AcSymbols()
        {
            byte[] s = new byte[162];
            int n = 0;
            s[n++] = 0x00; s[n++] = 0xF0;
            for (int run = 0; run < 16; run++) for (int size = 1; size <= 10; size++) s[n++] = (byte)(run << 4 | size);
            return s;
        }

        internal static byte[] EncodeJpg(int w, int h, Color32[] pixels, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] zz = ZigZag();
            byte[][] q = new byte[2][];
            for (int t = 0; t < 2; t++)
            {
                q[t] = new byte[64];
                byte[] b = t == 0 ? s_LumQ : s_ChrQ;
                for (int i = 0; i < 64; i++) q[t][i] = (byte)Mathf.Clamp((b[i] * scale + 50) / 100, 1, 255);
            }
            byte[] dcSym = DcSymbols(), acSym = AcSymbols();
            int[] dcCode = new int[256], acCode = new int[256];
            for (int i = 0; i < dcSym.Length; i++) dcCode[dcSym[i]] = i;
            for (int i = 0; i < acSym.Length; i++) acCode[acSym[i]] = i;

            MemoryStream o = new MemoryStream();
            void Marker(int m, byte[] body) { o.WriteByte(0xFF); o.WriteByte((byte)m); o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2)); o.Write(body, 0, body.Length); }
            o.WriteByte(0xFF); o.WriteByte(0xD8);
            Marker(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            byte[] dqt = new byte[130];
            for (int t = 0; t < 2; t++) { dqt[t * 65] = (byte)t; for (int i = 0; i < 64; i++) dqt[t * 65 + 1 + i] = q[t][zz[i]]; }
            Marker(0xDB, dqt);
            Marker(0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
            MemoryStream dht = new MemoryStream();
            dht.WriteByte(0x00); for (int i = 0; i < 16; i++) dht.WriteByte((byte)(i == 3 ? 12 : 0)); dht.Write(dcSym, 0, dcSym.Length);
            dht.WriteByte(0x10); for (int i = 0; i < 16; i++) dht.WriteByte((byte)(i == 7 ? 162 : 0)); dht.Write(acSym, 0, acSym.Length);
            Marker(0xC4, dht.ToArray());
            Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

            double[] cos = new double[64];
            for (int x = 0; x < 8; x++) for (int u = 0; u < 8; u++) cos[x * 8 + u] = Math.Cos((2 * x + 1) * u * Math.PI / 16);
            BitWriter bw = new BitWriter();
            int[] pred = new int[3];
            double[] blk = new double[64], tmp = new double[64];
            for (int by = 0; by < h; by += 8)
            {
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int comp = 0; comp < 3; comp++)
                    {
                        for (int y = 0; y < 8; y++)
                        {
                            for (int x = 0; x < 8; x++)
                            {
                                int px = Math.Min(bx + x, w - 1), py = Math.Min(by + y, h - 1);
                                Color32 c = pixels[(h - 1 - py) * w + px];
                                double v = comp == 0 ? 0.299 * c.r + 0.587 * c.g + 0.114 * c.b
                                    : comp == 1 ? -0.168736 * c.r - 0.331264 * c.g + 0.5 * c.b + 128
                                    : 0.5 * c.r - 0.418688 * c.g - 0.081312 * c.b + 128;
                                blk[y * 8 + x] = v - 128;
                            }
                        }
                        // Separable forward DCT: rows, then columns.
                        for (int y = 0; y < 8; y++)
                            for (int u = 0; u < 8; u++)
                            {
                                double s = 0;
                                for (int x = 0; x < 8; x++) s += blk[y * 8 + x] * cos[x * 8 + u];
                                tmp[y * 8 + u] = s * (u == 0 ? Math.Sqrt(0.5) : 1) / 2;
                            }
                        for (int u = 0; u < 8; u++)
                            for (int v = 0; v < 8; v++)
                            {
                                double s = 0;
                                for (int y = 0; y < 8; y++) s += tmp[y * 8 + u] * cos[y * 8 + v];
                                blk[v * 8 + u] = s * (v == 0 ? Math.Sqrt(0.5) : 1) / 2;
                            }
                        byte[] qt = q[comp == 0 ? 0 : 1];
                        int[] coef = new int[64];
                        for (int i = 0; i < 64; i++) coef[i] = (int)Math.Round(blk[zz[i]] / qt[zz[i]]);
                        int diff = coef[0] - pred[comp];
                        pred[comp] = coef[0];
                        int cat = Category(diff);
                        bw.Put(dcCode[cat], 4);
                        if (cat > 0) bw.Put(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
                        int run = 0;
                        for (int i = 1; i < 64; i++)
                        {
                            if (coef[i] == 0) { run++; continue; }
                            while (run > 15) { bw.Put(acCode[0xF0], 8); run -= 16; }
                            int a = coef[i], size = Math.Min(Category(a), 10);
                            if (Category(a) > 10) { a = a < 0 ? -1023 : 1023; size = 10; }
                            bw.Put(acCode[run << 4 | size], 8);
                            bw.Put(a < 0 ? a + (1 << size) - 1 : a, size);
                            run = 0;
                        }
                        if (run > 0) bw.Put(acCode[0x00], 8);
                    }
                }
            }
            bw.Flush();
            bw.Out.WriteTo(o);
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }

        private static int Category(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            while (v > 0) { n++; v >>= 1; }
            return n;
        }
    }
}
