// Stand-in for the Unity engine: assets (ScriptableObject, TextAsset, Sprite, textures, clips, materials).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    /// <summary>A text file of Resources.</summary>
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }
        }
    }

    /// <summary>A blank picture.</summary>
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>A clip's name and length; the host gives the states and events to the Animator.</summary>
    public class AnimationClip : Object
    {
        public float length;
    }

    public class Material : Object
    {
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum FilterMode
    {
        Trilinear
    }

    // The sampling settings are kept; nothing samples.
    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;
    }

    /// <summary>
    /// A texture holds the image bytes it was given. Nothing renders, so a texture read from a
    /// render target is blank and encodes as a blank PNG of its size.
    /// </summary>
    public class Texture2D : Texture
    {
        byte[] image;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Keeps the bytes; a PNG header gives the texture its size.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
                return false;
            image = data;
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            return true;
        }

        /// <summary>Copies the active render target, which nothing draws into: the texture is blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            image = null;
        }

        // Apply uploads to the graphics card; there is none, so the bytes stay as they are.
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public byte[] EncodeToJPG(int quality)
        {
            return image ?? BlankPng(width, height);
        }

        static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
                (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            s.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create()
        {
            return true;
        }
    }
}
