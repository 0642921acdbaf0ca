// A stand-in for osu!framework: samples read from a resource store.
using System.Collections.Concurrent;
using osu.Framework.Audio.Sample;
using osu.Framework.IO.Stores;

namespace osu.Framework.Audio
{
    internal class SampleStore : ISampleStore
    {
        private readonly IResourceStore<byte[]> store;
        private readonly ConcurrentDictionary<string, Sample.Sample> samples = new ConcurrentDictionary<string, Sample.Sample>();

        public SampleStore(IResourceStore<byte[]> store)
        {
            this.store = store;
        }

        public Sample.Sample Get(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (samples.TryGetValue(name, out var sample))
                return sample;

            if (store.Get(name) == null)
                return null;

            return samples.GetOrAdd(name, _ => new Sample.Sample());
        }

        /// <summary>Drops the samples read so far (there is no device to release).</summary>
        public void Dispose() => samples.Clear();
    }
}
