// A stand-in for osu!framework: how much of the frame statistics overlay is shown (nothing is shown here).
namespace osu.Framework.Graphics.Performance
{
    public enum FrameStatisticsMode
    {
        None,
        Minimal,
        Full,
    }
}
