// A stand-in for osu!framework: a horizontal or vertical direction.
namespace osu.Framework.Graphics
{
    public enum Direction
    {
        Horizontal,
        Vertical,
    }
}
