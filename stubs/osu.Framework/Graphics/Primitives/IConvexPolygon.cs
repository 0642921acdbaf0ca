// A stand-in for osu!framework: a convex polygon given by its vertices.
using System;
using osuTK;

namespace osu.Framework.Graphics.Primitives
{
    public interface IConvexPolygon
    {
        /// <summary>The vertices, in order around the polygon.</summary>
        ReadOnlySpan<Vector2> GetVertices();

        /// <summary>The vertices whose edges give the separating axes.</summary>
        ReadOnlySpan<Vector2> GetAxisVertices();
    }
}
