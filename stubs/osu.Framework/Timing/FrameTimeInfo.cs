// A stand-in for osu!framework: the time of the current frame and how long the last frame took.
namespace osu.Framework.Timing
{
    public struct FrameTimeInfo
    {
        /// <summary>Time passed since the previous frame.</summary>
        public double Elapsed;

        /// <summary>The current time.</summary>
        public double Current;

        public override string ToString() => $"{Current:N2} ({Elapsed:N2})";
    }
}
