// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D (a pixel buffer; PNG bytes in and out) and RenderTexture (nothing is rendered into it).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public int anisoLevel { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>
    /// Holds a pixel buffer (row 0 at the bottom). LoadImage keeps the image file's bytes and takes the size from a PNG
    /// header without decoding the pixels; EncodeToPNG gives those bytes back, or encodes the pixel buffer.
    /// </summary>
    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        byte[] m_ImageFile;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        internal override void UnshareCopiedState() => m_Pixels = (Color[])m_Pixels.Clone();

        void Resize(int w, int h)
        {
            width = Math.Max(1, w);
            height = Math.Max(1, h);
            m_Pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) =>
            m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>Nothing is ever rendered, so the pixels read are transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + (int)source.width); x++)
                    m_Pixels[y * width + x] = Color.clear;
            m_ImageFile = null;
        }

        public void Apply() { }

        /// <summary>Accepts PNG (size read from its header; format becomes ARGB32) and JPEG (format RGB24) bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            bool jpeg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpeg) return false;
            if (png) Resize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            m_ImageFile = (byte[])data.Clone();
            return true;
        }

        public byte[] EncodeToPNG() => m_ImageFile != null ? (byte[])m_ImageFile.Clone() : EncodePixels();

        static int ReadBigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

        // 8-bit RGBA, unfiltered rows from the top, one zlib stream.
        byte[] EncodePixels()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = m_Pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f));
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; // bits per channel
            header[9] = 6; // RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    /// <summary>A render target of a given size; Create/Release only change IsCreated.</summary>
    public class RenderTexture : Texture
    {
        bool m_Created;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => m_Created = true;
        public void Release() => m_Created = false;
        public bool IsCreated() => m_Created;
    }
}
