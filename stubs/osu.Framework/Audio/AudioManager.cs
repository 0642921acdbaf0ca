// A stand-in for osu!framework: tracks and samples from resource stores, and the volume settings (nothing is heard).
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.IO.Stores;
using osu.Framework.Timing;

namespace osu.Framework.Audio
{
    public class AudioManager
    {
        private readonly IResourceStore<byte[]> trackResources;
        private readonly IResourceStore<byte[]> sampleResources;
        private readonly IClock timeSource;

        /// <param name="trackStore">Where <see cref="Tracks"/> reads from.</param>
        /// <param name="sampleStore">Where <see cref="Samples"/> reads from.</param>
        /// <param name="timeSource">The time tracks advance by (a running stopwatch when null).</param>
        public AudioManager(IResourceStore<byte[]> trackStore, IResourceStore<byte[]> sampleStore, IClock timeSource = null)
        {
            trackResources = trackStore;
            sampleResources = sampleStore;
            this.timeSource = timeSource ?? new StopwatchClock(true);

            Tracks = GetTrackStore();
            Samples = GetSampleStore();
        }

        /// <summary>The overall volume.</summary>
        public BindableDouble Volume { get; } = new BindableDouble(1) { MinValue = 0, MaxValue = 1 };

        /// <summary>The volume of samples.</summary>
        public BindableDouble VolumeSample { get; } = new BindableDouble(1) { MinValue = 0, MaxValue = 1 };

        public ITrackStore Tracks { get; }

        public ISampleStore Samples { get; }

        /// <summary>Tracks read from the given store (the default track store when null).</summary>
        public ITrackStore GetTrackStore(IResourceStore<byte[]> store = null) => new TrackStore(store ?? trackResources, timeSource);

        /// <summary>Samples read from the given store (the default sample store when null).</summary>
        public ISampleStore GetSampleStore(IResourceStore<byte[]> store = null) => new SampleStore(store ?? sampleResources);
    }
}
