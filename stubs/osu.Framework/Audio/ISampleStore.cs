// A stand-in for osu!framework: samples by name.
namespace osu.Framework.Audio
{
    public interface ISampleStore
    {
        /// <summary>The sample of that name, or null when the store has no such file.</summary>
        Sample.Sample Get(string name);
    }
}
