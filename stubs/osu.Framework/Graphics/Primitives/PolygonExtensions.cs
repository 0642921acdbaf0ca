// A stand-in for osu!framework: helpers over polygon vertices.
using System;
using osuTK;

namespace osu.Framework.Graphics.Primitives
{
    public static class PolygonExtensions
    {
        /// <summary>Twice the signed area of the polygon (the shoelace sum): its sign gives the winding order.</summary>
        public static float GetOrientation(this ReadOnlySpan<Vector2> vertices)
        {
            float sum = 0;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 a = vertices[i];
                Vector2 b = vertices[(i + 1) % vertices.Length];
                sum += a.X * b.Y - b.X * a.Y;
            }

            return sum;
        }
    }
}
