// A stand-in for osu!framework: a source of audio whose loudness can be read.
namespace osu.Framework.Audio
{
    public interface IHasAmplitudes
    {
        ChannelAmplitudes CurrentAmplitudes { get; }
    }
}
