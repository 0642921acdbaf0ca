// A stand-in for osu!framework: how the frame rate is limited.
namespace osu.Framework.Configuration
{
    public enum FrameSync
    {
        VSync,
        Limit2x,
        Limit4x,
        Limit8x,
        Unlimited,
    }
}
