// A stand-in for osu!framework: a clock driven by real elapsed time.
using System.Diagnostics;

namespace osu.Framework.Timing
{
    public class StopwatchClock : IClock
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        public StopwatchClock(bool start = false)
        {
            if (start)
                stopwatch.Start();
        }

        /// <summary>
        /// Changing Rate rescales past time here; osu!framework keeps time continuous.
        /// </summary>
        public double CurrentTime => stopwatch.Elapsed.TotalMilliseconds * Rate;

        public double Rate { get; set; } = 1;

        public bool IsRunning => stopwatch.IsRunning;

        public void Start() => stopwatch.Start();

        public void Stop() => stopwatch.Stop();
    }
}
