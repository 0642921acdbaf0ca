// A stand-in for osu!framework: the store fonts are added to (fonts have no glyphs here).
using System.Collections.Generic;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Textures;

namespace osu.Framework.IO.Stores
{
    public class FontStore : TextureStore
    {
        private readonly List<string> fontNames = new List<string>();

        public FontStore(IRenderer renderer = null, IResourceStore<TextureUpload> store = null, float scaleAdjust = 100)
            : base(renderer, store)
        {
            ScaleAdjust = scaleAdjust;
        }

        /// <summary>How much larger the font images are than the size they are used at, in percent.</summary>
        public float ScaleAdjust { get; }

        /// <summary>The names of the fonts added (e.g. "Varela-Bold").</summary>
        internal IReadOnlyList<string> FontNames
        {
            get
            {
                lock (fontNames)
                    return fontNames.ToArray();
            }
        }

        internal void AddFont(string name)
        {
            lock (fontNames)
            {
                if (!fontNames.Contains(name))
                    fontNames.Add(name);
            }
        }
    }
}
