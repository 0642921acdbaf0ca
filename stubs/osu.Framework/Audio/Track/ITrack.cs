// A stand-in for osu!framework: a piece of music with a position that moves while it runs.
using osu.Framework.Bindables;

namespace osu.Framework.Audio.Track
{
    public interface ITrack
    {
        double CurrentTime { get; }

        double Length { get; }

        bool IsRunning { get; }

        void Start();

        void Stop();

        bool Seek(double seek);

        void AddAdjustment(AdjustableProperty type, IBindable<double> adjustBindable);

        void RemoveAdjustment(AdjustableProperty type, IBindable<double> adjustBindable);
    }
}
