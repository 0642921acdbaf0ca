// A stand-in for osu!framework: a filled rectangle shape (nothing is drawn).
namespace osu.Framework.Graphics.Shapes
{
    public partial class Rectangle : Box
    {
    }
}
