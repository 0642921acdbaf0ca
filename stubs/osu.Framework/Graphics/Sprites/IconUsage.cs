// A stand-in for osu!framework: one icon of an icon font (its character and the font it lives in).
namespace osu.Framework.Graphics.Sprites
{
    public readonly struct IconUsage
    {
        public char Icon { get; }

        public string Family { get; }

        public string Weight { get; }

        public IconUsage(char icon, string family = null, string weight = null)
        {
            Icon = icon;
            Family = family;
            Weight = weight;
        }

        public string FontName => string.IsNullOrEmpty(Weight) ? Family : $"{Family}-{Weight}";

        public override string ToString() => $"{FontName} {(int)Icon:X}";
    }
}
