// A stand-in for osu!framework: a track plays nothing; it is a clock over the audio's length, moving with time × rate while running.
using System;
using System.Collections.Generic;
using System.Linq;
using osu.Framework.Bindables;
using osu.Framework.Timing;

namespace osu.Framework.Audio.Track
{
    /// <summary>
    /// The position moves with the time source (the host's frame clock) × the frequency (its own
    /// and every frequency adjustment's) while running, and the track stops and raises <see cref="Completed"/> at the end.
    /// </summary>
    public class Track : ITrack, IHasAmplitudes, IDisposable
    {
        private readonly IClock timeSource;
        private readonly object sync = new object();
        private readonly List<IBindable<double>> frequencyAdjustments = new List<IBindable<double>>();
        private readonly List<IBindable<double>> volumeAdjustments = new List<IBindable<double>>();

        private double position;
        private double lastSourceTime;
        private double rate = 1;
        private bool running;
        private bool isDisposed;

        public Track(double length, IClock timeSource)
        {
            Length = length;
            this.timeSource = timeSource;

            Frequency.ValueChanged += onRateChanged;
        }

        /// <summary>The length in milliseconds.</summary>
        public double Length { get; }

        /// <summary>The track's own playback speed; the adjustments added multiply it.</summary>
        public BindableDouble Frequency { get; } = new BindableDouble(1);

        /// <summary>Raised when the position reaches the end while running.</summary>
        public event Action Completed;

        public bool IsRunning
        {
            get
            {
                update();

                lock (sync)
                    return running;
            }
        }

        /// <summary>The position in milliseconds.</summary>
        public double CurrentTime
        {
            get
            {
                update();

                lock (sync)
                    return position;
            }
        }

        public ChannelAmplitudes CurrentAmplitudes => ChannelAmplitudes.Empty;

        public void Start()
        {
            update();

            lock (sync)
            {
                if (running || isDisposed)
                    return;

                running = true;
                lastSourceTime = timeSource.CurrentTime;
            }

            update();
        }

        public void Stop()
        {
            update();

            lock (sync)
                running = false;
        }

        /// <summary>Moves to a position, kept within 0..Length; false when it had to be kept.</summary>
        public bool Seek(double seek)
        {
            update();

            double clamped = Math.Clamp(seek, 0, Length);

            lock (sync)
                position = clamped;

            update();
            return clamped == seek;
        }

        public void AddAdjustment(AdjustableProperty type, IBindable<double> adjustBindable)
        {
            update();

            lock (sync)
            {
                if (type == AdjustableProperty.Volume)
                {
                    // nothing is heard, so the volume is only kept
                    volumeAdjustments.Add(adjustBindable);
                    return;
                }

                frequencyAdjustments.Add(adjustBindable);
                adjustBindable.ValueChanged += onRateChanged;
                rate = aggregateRate();
            }
        }

        public void RemoveAdjustment(AdjustableProperty type, IBindable<double> adjustBindable)
        {
            update();

            lock (sync)
            {
                if (type == AdjustableProperty.Volume)
                {
                    volumeAdjustments.Remove(adjustBindable);
                    return;
                }

                if (frequencyAdjustments.Remove(adjustBindable))
                    adjustBindable.ValueChanged -= onRateChanged;

                rate = aggregateRate();
            }
        }

        private double aggregateRate() => frequencyAdjustments.Aggregate(Frequency.Value, (r, a) => r * a.Value);

        private void onRateChanged(ValueChangedEvent<double> e)
        {
            // the time run so far is counted at the old rate
            update();

            lock (sync)
                rate = aggregateRate();
        }

        private void update()
        {
            bool completed = false;

            lock (sync)
            {
                if (!running)
                    return;

                double now = timeSource.CurrentTime;
                position = Math.Max(0, position + (now - lastSourceTime) * rate);
                lastSourceTime = now;

                if (position >= Length)
                {
                    position = Length;
                    running = false;
                    completed = true;
                }
            }

            if (completed)
                Completed?.Invoke();
        }

        public void Dispose()
        {
            Stop();

            lock (sync)
            {
                foreach (var adjustment in frequencyAdjustments)
                    adjustment.ValueChanged -= onRateChanged;

                frequencyAdjustments.Clear();
                volumeAdjustments.Clear();
                isDisposed = true;
            }

            Frequency.ValueChanged -= onRateChanged;
            GC.SuppressFinalize(this);
        }
    }
}
