// A stand-in for osu!framework: a filled rectangle (nothing is drawn).
using osu.Framework.Graphics.Sprites;

namespace osu.Framework.Graphics.Shapes
{
    public partial class Box : Sprite
    {
    }
}
