// A stand-in for osu!framework: when the mouse is kept inside the window.
namespace osu.Framework.Input
{
    public enum ConfineMouseMode
    {
        Never,
        Fullscreen,
        Always,
    }
}
