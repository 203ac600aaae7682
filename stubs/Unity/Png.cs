// Stands in for Unity's PNG codec behind Texture2D.LoadImage and EncodeToPNG: 8-bit RGBA out; in, any
// non-interlaced PNG (grey, RGB, palette, with alpha; 1 to 16 bits, 16 read as their high byte).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        static int BE32(byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }

        // Decodes to RGBA rows from the bottom up, as Unity stores textures.
        public static bool TryDecode(byte[] d, out int width, out int height, out byte[] rgba)
        {
            width = height = 0;
            rgba = null;
            if (d == null || d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return false;

            int pos = 8, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = BE32(d, pos), start = pos + 8;
                if (len < 0 || start + len > d.Length) return false;
                string type = Encoding.ASCII.GetString(d, pos + 4, 4);
                if (type == "IHDR")
                {
                    width = BE32(d, start);
                    height = BE32(d, start + 4);
                    depth = d[start + 8];
                    colorType = d[start + 9];
                    interlace = d[start + 12];
                }
                else if (type == "PLTE") palette = d.AsSpan(start, len).ToArray();
                else if (type == "tRNS") trns = d.AsSpan(start, len).ToArray();
                else if (type == "IDAT") idat.Write(d, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }

            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            // Adam7-interlaced files are refused here, though Unity's LoadImage reads them.
            if (width <= 0 || height <= 0 || channels == 0 || interlace != 0 || (colorType == 3 && palette == null)) return false;
            if (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16) return false;

            int bits = channels * depth, bpp = Math.Max(1, bits / 8), stride = (width * bits + 7) / 8;
            byte[] raw = new byte[(stride + 1) * height];
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return false;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }

            rgba = new byte[width * height * 4];
            byte[] prev = new byte[stride], cur = new byte[stride];
            int max = (1 << Math.Min(depth, 8)) - 1;
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Buffer.BlockCopy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    switch (filter)
                    {
                        case 0: break;
                        case 1: cur[i] += (byte)a; break;
                        case 2: cur[i] += (byte)b; break;
                        case 3: cur[i] += (byte)((a + b) >> 1); break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            cur[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
                            break;
                        default: return false;
                    }
                }

                int o = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, o += 4)
                {
                    if (colorType == 3)
                    {
                        int idx = Sample(cur, x, depth);
                        if (idx * 3 + 2 >= palette.Length) return false;
                        rgba[o] = palette[idx * 3];
                        rgba[o + 1] = palette[idx * 3 + 1];
                        rgba[o + 2] = palette[idx * 3 + 2];
                        rgba[o + 3] = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                        continue;
                    }
                    int s = x * channels;
                    if (channels < 3)
                    {
                        byte g = (byte)(Sample(cur, s, depth) * 255 / max);
                        rgba[o] = rgba[o + 1] = rgba[o + 2] = g;
                        rgba[o + 3] = channels == 2 ? (byte)Sample(cur, s + 1, depth) : (byte)255;
                    }
                    else
                    {
                        rgba[o] = (byte)Sample(cur, s, depth);
                        rgba[o + 1] = (byte)Sample(cur, s + 1, depth);
                        rgba[o + 2] = (byte)Sample(cur, s + 2, depth);
                        rgba[o + 3] = channels == 4 ? (byte)Sample(cur, s + 3, depth) : (byte)255;
                    }
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return true;
        }

        // The index-th sample of a row; 16-bit samples give their high byte.
        static int Sample(byte[] row, int index, int depth)
        {
            if (depth == 8) return row[index];
            if (depth == 16) return row[index * 2];
            int bit = index * depth;
            return (row[bit >> 3] >> (8 - depth - (bit & 7))) & ((1 << depth) - 1);
        }

        // Encodes RGBA rows stored from the bottom up as an 8-bit RGBA PNG.
        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            int stride = width * 4;
            MemoryStream zs = new MemoryStream();
            using (ZLibStream z = new ZLibStream(zs, CompressionLevel.Optimal, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(rgba, y * stride, stride);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, 8);
            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, width);
            WriteBE(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", zs.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] d, int p, int v)
        {
            d[p] = (byte)(v >> 24);
            d[p + 1] = (byte)(v >> 16);
            d[p + 2] = (byte)(v >> 8);
            d[p + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBE(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = CrcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            byte[] tail = new byte[4];
            WriteBE(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }
}
