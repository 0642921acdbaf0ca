// A stand-in for osu!framework: a source of time in milliseconds.
namespace osu.Framework.Timing
{
    public interface IClock
    {
        double CurrentTime { get; }

        double Rate { get; }

        bool IsRunning { get; }
    }
}
