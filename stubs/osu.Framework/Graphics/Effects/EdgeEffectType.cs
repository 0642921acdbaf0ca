// A stand-in for osu!framework: the kind of edge effect around a masked container.
namespace osu.Framework.Graphics.Effects
{
    public enum EdgeEffectType
    {
        None,
        Shadow,
        Glow,
    }
}
