// A stand-in for osu!framework: tracks by name.
namespace osu.Framework.Audio
{
    public interface ITrackStore
    {
        /// <summary>The track of that name, or null when the store has no such file.</summary>
        Track.Track Get(string name);
    }
}
