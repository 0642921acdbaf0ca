// A stand-in for osu!framework: a filled circle (an ellipse filling its rectangle); hit-tested by its shape.
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace osu.Framework.Graphics.Shapes
{
    public partial class Circle : Sprite
    {
        public override bool Contains(Vector2 screenSpacePos)
        {
            Vector2 size = DrawSize;

            if (size.X <= 0 || size.Y <= 0)
                return false;

            Vector2 p = ToLocalSpace(screenSpacePos) / size - new Vector2(0.5f);
            return p.LengthSquared <= 0.25f;
        }
    }
}
