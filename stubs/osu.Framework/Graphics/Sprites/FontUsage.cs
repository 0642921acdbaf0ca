// A stand-in for osu!framework: which font a text uses (family, size, weight, italics, fixed width).
namespace osu.Framework.Graphics.Sprites
{
    public readonly struct FontUsage
    {
        public string Family { get; }

        public float Size { get; }

        public string Weight { get; }

        public bool Italics { get; }

        public bool FixedWidth { get; }

        public FontUsage(string family = null, float size = 20, string weight = null, bool italics = false, bool fixedWidth = false)
        {
            Family = family;
            Size = size;
            Weight = weight;
            Italics = italics;
            FixedWidth = fixedWidth;
        }

        /// <summary>The font's full name: the family, then "-" and the weight and "Italic" when set.</summary>
        public string FontName
        {
            get
            {
                string suffix = (Weight ?? string.Empty) + (Italics ? "Italic" : string.Empty);
                return string.IsNullOrEmpty(suffix) ? Family : $"{Family}-{suffix}";
            }
        }

        public override string ToString() => $"{FontName} {Size}";
    }
}
