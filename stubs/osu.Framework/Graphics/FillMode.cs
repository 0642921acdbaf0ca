// A stand-in for osu!framework: how a relatively sized drawable fills its parent when FillAspectRatio applies.
namespace osu.Framework.Graphics
{
    public enum FillMode
    {
        /// <summary>The drawable keeps its relative size on both axes.</summary>
        Stretch,

        /// <summary>The drawable keeps its aspect ratio and covers the available space.</summary>
        Fill,

        /// <summary>The drawable keeps its aspect ratio and fits inside the available space.</summary>
        Fit,
    }
}
