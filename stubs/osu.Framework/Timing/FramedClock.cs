// A stand-in for osu!framework: a frame-based view over another clock (real time when none is given).
namespace osu.Framework.Timing
{
    public class FramedClock : IFrameBasedClock
    {
        public IClock Source { get; }

        private double lastFrameTime;
        private bool processedAnyFrame;

        public FramedClock(IClock source = null)
        {
            Source = source ?? new StopwatchClock(true);
        }

        public double CurrentTime { get; private set; }

        public double ElapsedFrameTime { get; private set; }

        public double Rate => Source.Rate;

        public bool IsRunning => Source.IsRunning;

        public FrameTimeInfo TimeInfo => new FrameTimeInfo { Elapsed = ElapsedFrameTime, Current = CurrentTime };

        public void ProcessFrame()
        {
            double now = Source.CurrentTime;
            lastFrameTime = processedAnyFrame ? CurrentTime : now;
            processedAnyFrame = true;
            CurrentTime = now;
            ElapsedFrameTime = CurrentTime - lastFrameTime;
        }
    }
}
