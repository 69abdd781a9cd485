// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, TextureFormat and Sprite: keep a pixel array; PNG in and out (not Unity's code).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps one Color array with rows from the bottom up, indexed y * width + x. The
    /// pixel calls, EncodeToPNG and LoadImage all read, write or replace that array. There is no
    /// GPU copy and no mip chain, whatever mipChain says. RenderTexture and Sprite only hold the
    /// sizes, rects and pivots they are given.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private int w;
        private int h;

        public Texture2D()
            : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            format = textureFormat;
            pixels = new Color[w * h];
        }

        public TextureFormat format { get; private set; }

        public override int width
        {
            get { return w; }
            set { }
        }

        public override int height
        {
            get { return h; }
            set { }
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, so GetPixelBilinear clamps
        /// too. Unity clamps or repeats them according to the texture's wrap mode, and its default
        /// is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Math.Min(Math.Max(x, 0), w - 1);
            y = Math.Min(Math.Max(y, 0), h - 1);
            return pixels[y * w + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < w && y >= 0 && y < h)
            {
                pixels[y * w + x] = color;
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f;
            float fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        /// <summary>
        /// Every mip level gives the full-size pixels here, unlike Unity, where level n is the
        /// smaller downscaled level.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        /// <summary>
        /// The level is ignored, so this always writes the one full-size level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        /// <summary>
        /// Uploads nothing, unlike Unity, which copies changed pixels to the GPU; here the array is
        /// the only copy.
        /// </summary>
        public void Apply()
        {
        }

        // Nothing is ever drawn, so the region read from the screen or render texture is opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color black = new Color(0f, 0f, 0f, 1f);
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    SetPixel(destX + i, destY + j, black);
                }
            }
        }

        // An 8-bit RGBA PNG; rows are written top first, as PNG stores them.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw.WriteByte(ToByte(c.r));
                    raw.WriteByte(ToByte(c.g));
                    raw.WriteByte(ToByte(c.b));
                    raw.WriteByte(ToByte(c.a));
                }
            }
            byte[] data = raw.ToArray();
            MemoryStream z = new MemoryStream();
            z.WriteByte(0x78);
            z.WriteByte(0x01);
            using (DeflateStream deflate = new DeflateStream(z, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            WriteBigEndian(z, Adler32(data));

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream header = new MemoryStream();
            WriteBigEndian(header, (uint)w);
            WriteBigEndian(header, (uint)h);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads an 8-bit, non-interlaced PNG (grey, RGB, grey-alpha or RGBA); other data is refused.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is read here. JPEG data, which Unity also loads, returns false. Unlike
            // Unity, which switches format to fit the loaded image, format keeps its old value.
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80)
            {
                return false;
            }
            int width = 0, height = 0, colorType = 0;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IHDR")
                {
                    width = (int)ReadBigEndian(data, pos + 8);
                    height = (int)ReadBigEndian(data, pos + 12);
                    colorType = data[pos + 17];
                    if (data[pos + 16] != 8 || data[pos + 20] != 0)
                    {
                        return false;
                    }
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, pos + 8, length);
                }
                pos += 12 + length;
            }
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (channels == 0 || width <= 0 || height <= 0)
            {
                return false;
            }
            byte[] compressed = idat.ToArray();
            MemoryStream inflated = new MemoryStream();
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(compressed, 2, compressed.Length - 2), CompressionMode.Decompress))
            {
                inflate.CopyTo(inflated);
            }
            byte[] raw = inflated.ToArray();
            int stride = width * channels;
            byte[] prev = new byte[stride];
            byte[] row = new byte[stride];
            Color[] result = new Color[width * height];
            for (int r = 0; r < height; r++)
            {
                int filter = raw[r * (stride + 1)];
                Array.Copy(raw, r * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    row[i] = (byte)(row[i] + add);
                }
                int y = height - 1 - r;
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    float v0 = row[o] / 255f;
                    if (channels <= 2)
                    {
                        result[y * width + x] = new Color(v0, v0, v0, channels == 2 ? row[o + 1] / 255f : 1f);
                    }
                    else
                    {
                        result[y * width + x] = new Color(v0, row[o + 1] / 255f, row[o + 2] / 255f, channels == 4 ? row[o + 3] / 255f : 1f);
                    }
                }
                byte[] swap = prev;
                prev = row;
                row = swap;
            }
            w = width;
            h = height;
            pixels = result;
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f);
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        private static uint ReadBigEndian(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        private static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            WriteBigEndian(s, (uint)body.Length);
            s.Write(typeBytes, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = Crc32.Update(0xFFFFFFFFu, typeBytes, 0, 4);
            crc = Crc32.Update(crc, body, 0, body.Length) ^ 0xFFFFFFFFu;
            WriteBigEndian(s, crc);
        }
    }

    public sealed class Sprite : Object
    {
        // A blank placeholder sprite: one pixel of a blank texture.
        public Sprite()
            : this(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        private readonly Vector2 pivot;
        private readonly float pixelsPerUnit;

        public Rect textureRect
        {
            get { return rect; }
        }

        // Local bounds in world units: the rect's size over pixelsPerUnit, centred against the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite(texture, rect, pivot, 100f);
            if (texture != null)
            {
                sprite.name = texture.name;
            }
            return sprite;
        }
    }
}
