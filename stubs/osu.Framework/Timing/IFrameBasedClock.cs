// A stand-in for osu!framework: a clock whose time only moves when a frame is processed.
namespace osu.Framework.Timing
{
    public interface IFrameBasedClock : IClock
    {
        /// <summary>Time passed between the last two processed frames.</summary>
        double ElapsedFrameTime { get; }

        FrameTimeInfo TimeInfo { get; }

        /// <summary>Takes the current time from the source for the next frame.</summary>
        void ProcessFrame();
    }
}
