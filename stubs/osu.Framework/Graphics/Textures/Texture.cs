// A stand-in for osu!framework: a texture that knows its size (nothing is uploaded or drawn).
using System;
using System.IO;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osuTK;

namespace osu.Framework.Graphics.Textures
{
    public class Texture : IDisposable
    {
        public Texture(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal Texture(TextureUpload upload, string assetName)
            : this(upload.Width, upload.Height)
        {
            AssetName = assetName;
        }

        public float Width { get; }

        public float Height { get; }

        public Vector2 Size => new Vector2(Width, Height);

        /// <summary>The name the texture was looked up by, or null when it was not loaded from a store.</summary>
        public string AssetName { get; }

        /// <summary>False once disposed.</summary>
        public bool Available { get; private set; } = true;

        /// <summary>An area of the texture in pixels (the whole texture when null), as a fraction of its size.</summary>
        public RectangleF GetTextureRect(RectangleF? area = null)
        {
            RectangleF rect = area ?? new RectangleF(0, 0, Width, Height);

            if (Width == 0 || Height == 0)
                return new RectangleF(0, 0, 0, 0);

            return new RectangleF(rect.X / Width, rect.Y / Height, rect.Width / Width, rect.Height / Height);
        }

        /// <summary>The image in the stream (PNG, JPEG, GIF or BMP), or null when it is none of these.</summary>
        public static Texture FromStream(IRenderer renderer, Stream stream)
        {
            if (stream == null)
                return null;

            var memory = new MemoryStream();
            stream.CopyTo(memory);

            TextureUpload upload = TextureUpload.FromBytes(memory.ToArray());
            return upload == null ? null : new Texture(upload, null);
        }

        public void Dispose()
        {
            Available = false;
        }
    }
}
