// A stand-in for osu!framework: how the window is shown.
namespace osu.Framework.Configuration
{
    public enum WindowMode
    {
        Windowed,
        Borderless,
        Fullscreen,
    }
}
