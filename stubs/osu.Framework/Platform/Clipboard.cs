// A stand-in for osu!framework: the clipboard, held in the host's memory (there is no system clipboard).
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace osu.Framework.Platform
{
    public class Clipboard
    {
        private readonly object sync = new object();
        private string text;
        private Image image;

        public string GetText()
        {
            lock (sync)
                return text;
        }

        public void SetText(string text)
        {
            lock (sync)
                this.text = text;
        }

        /// <summary>A copy of the held image, or null when none is held.</summary>
        public Image<TPixel> GetImage<TPixel>()
            where TPixel : unmanaged, IPixel<TPixel>
        {
            lock (sync)
                return image?.CloneAs<TPixel>();
        }

        /// <summary>Holds a copy of the image (the caller may dispose its own).</summary>
        public void SetImage<TPixel>(Image<TPixel> image)
            where TPixel : unmanaged, IPixel<TPixel>
        {
            lock (sync)
            {
                this.image?.Dispose();
                this.image = image.Clone();
            }
        }
    }
}
