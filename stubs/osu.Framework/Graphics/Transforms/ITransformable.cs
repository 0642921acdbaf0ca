// A stand-in for osu!framework: an object whose properties can change over time through transforms.
using osu.Framework.Timing;

namespace osu.Framework.Graphics.Transforms
{
    public interface ITransformable
    {
        /// <summary>The time new transforms start at.</summary>
        double TransformStartTime { get; }

        FrameTimeInfo Time { get; }
    }
}
