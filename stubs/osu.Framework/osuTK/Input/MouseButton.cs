// A stand-in for osuTK (as used with osu!framework): mouse buttons.
namespace osuTK.Input
{
    public enum MouseButton
    {
        Left,
        Middle,
        Right,
        Button1,
        Button2,
    }
}
