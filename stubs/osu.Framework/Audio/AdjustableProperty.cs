// A stand-in for osu!framework: the properties of audio that bindables can adjust.
namespace osu.Framework.Audio
{
    public enum AdjustableProperty
    {
        Volume,
        Frequency,
    }
}
