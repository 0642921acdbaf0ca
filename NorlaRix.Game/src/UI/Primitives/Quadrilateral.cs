/*
 * Four-corner shape built from P0 to P3 in that order. It offers the same containment, bounds and
 * area queries as Polygon, run over a fresh four-point collection built on each read.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Primitives;
using osuTK;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Primitives
{
    public readonly struct Quadrilateral : IConvexPolygon, IEquatable<Polygon>
    {
        public Vector2 P0 { get; init; }
        public Vector2 P1 { get; init; }
        public Vector2 P2 { get; init; }
        public Vector2 P3 { get; init; }

        public IEnumerable<Vector2> Verticles => [P0, P1, P2, P3];

        public Quadrilateral(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }

        public ReadOnlySpan<Vector2> GetAxisVertices()
        {
            return GetVertices();
        }

        public ReadOnlySpan<Vector2> GetVertices()
        {
            return Verticles.ToArray();
        }

        public bool Contains(Vector2 pos)
        {
            return MathUtils.IsInPolygon(pos, Verticles.ToList());
        }

        /// <summary>
        /// Equal only to a Polygon holding exactly these four points in P0-to-P3 order.
        /// </summary>
        public bool Equals(Polygon other)
        {
            return Verticles.SequenceEqual(other.Verticles);
        }

        public RectangleF AABBFloat => MathUtils.GetPolygonBounds([.. Verticles]);

        // Function to calculate the area of a polygon given by its vertices
        public float Area
        {
            get
            {
                // Corners (0,0),(2,0),(2,1),(0,1) give an orientation of -4, so the area is 2; the
                // absolute value makes the winding direction irrelevant.
                return 0.5f * Math.Abs(GetVertices().GetOrientation());
            }
        }
    }
}
