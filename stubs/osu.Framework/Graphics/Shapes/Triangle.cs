// A stand-in for osu!framework: a filled triangle pointing up (apex at the top centre, base along the bottom); hit-tested by its shape.
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace osu.Framework.Graphics.Shapes
{
    public partial class Triangle : Sprite
    {
        public override bool Contains(Vector2 screenSpacePos)
        {
            Vector2 p = ToLocalSpace(screenSpacePos);
            Vector2 size = DrawSize;

            if (size.X <= 0 || size.Y <= 0 || p.Y < 0 || p.Y > size.Y)
                return false;

            // at height y the triangle spans half of y/height of the width either side of the centre
            float halfSpan = size.X / 2 * (p.Y / size.Y);
            return System.Math.Abs(p.X - size.X / 2) <= halfSpan;
        }
    }
}
