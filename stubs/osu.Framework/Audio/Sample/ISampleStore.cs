// A stand-in for osu!framework: samples by name.
using System;

namespace osu.Framework.Audio.Sample
{
    public interface ISampleStore : IDisposable
    {
        /// <summary>The sample of that name, or null when the store has no such file.</summary>
        Sample Get(string name);
    }
}
