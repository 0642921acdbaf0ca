// A stand-in for osu!framework: a clock whose time is set by hand.
namespace osu.Framework.Timing
{
    public class ManualClock : IClock
    {
        public double CurrentTime { get; set; }

        public double Rate { get; set; } = 1;

        public bool IsRunning { get; set; }
    }
}
