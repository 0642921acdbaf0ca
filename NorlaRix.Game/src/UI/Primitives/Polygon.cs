/*
 * Convex-polygon shape over any vertex sequence. It answers point containment, bounds and area
 * through MathUtils, and copies the vertices on each query.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Primitives;
using osuTK;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Primitives
{
    public readonly struct Polygon : IConvexPolygon, IEquatable<Polygon>
    {
        public IEnumerable<Vector2> Verticles { get; init; }

        /// <summary>
        /// Keeps the given sequence itself as Verticles, so a lazy sequence is enumerated again by
        /// every query.
        /// </summary>
        public Polygon(IEnumerable<Vector2> verticles)
        {
            Verticles = verticles;

            var sortedVerticles = verticles.ToArray();
            Array.Sort(sortedVerticles, new MathUtils.ClockwiseVector2Comparer());

            var _ = Verticles.Reverse();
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
        /// The comparison depends on order: the same points starting at a different vertex compare
        /// unequal.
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
                // Shoelace sum: the unit square (0,0),(1,0),(1,1),(0,1) gives an orientation of
                // -2, so the area is 1 whichever way the vertices wind.
                return 0.5f * Math.Abs(GetVertices().GetOrientation());
            }
        }
    }
}
