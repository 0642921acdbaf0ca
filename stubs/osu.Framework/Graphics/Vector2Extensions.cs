// A stand-in for osu!framework: vector helpers.
using osuTK;

namespace osu.Framework.Graphics
{
    public static class Vector2Extensions
    {
        /// <summary>Transforms a position by a 2D affine matrix (row vector times matrix).</summary>
        public static Vector2 Transform(Vector2 position, Matrix3 matrix) =>
            new Vector2(
                position.X * matrix.Row0.X + position.Y * matrix.Row1.X + matrix.Row2.X,
                position.X * matrix.Row0.Y + position.Y * matrix.Row1.Y + matrix.Row2.Y);
    }
}
