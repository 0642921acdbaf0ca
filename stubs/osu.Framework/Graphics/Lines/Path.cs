// A stand-in for osu!framework: a line through a list of points, PathRadius thick, sized to its points' bounds (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using osuTK;

namespace osu.Framework.Graphics.Lines
{
    /// <summary>Unless sized, a path takes its points' bounding box grown by the radius; the smallest point sits at (PathRadius, PathRadius).</summary>
    public partial class Path : Drawable
    {
        private readonly List<Vector2> vertices = new List<Vector2>();

        public IReadOnlyList<Vector2> Vertices
        {
            get => vertices;
            set
            {
                var points = value?.ToList() ?? new List<Vector2>();
                vertices.Clear();
                vertices.AddRange(points);
                Invalidate();
            }
        }

        private float pathRadius = 10;

        public float PathRadius
        {
            get => pathRadius;
            set
            {
                pathRadius = value;
                Invalidate();
            }
        }

        public void AddVertex(Vector2 vertex)
        {
            vertices.Add(vertex);
            Invalidate();
        }

        public void ClearVertices()
        {
            vertices.Clear();
            Invalidate();
        }

        private Vector2 minVertex => vertices.Count == 0 ? Vector2.Zero : new Vector2(vertices.Min(v => v.X), vertices.Min(v => v.Y));

        private Vector2 maxVertex => vertices.Count == 0 ? Vector2.Zero : new Vector2(vertices.Max(v => v.X), vertices.Max(v => v.Y));

        internal override Axes LayoutAutoSizeAxes
        {
            get
            {
                Axes axes = Axes.None;
                if ((RelativeSizeAxes & Axes.X) == 0 && SizeAsSet.X == 0)
                    axes |= Axes.X;
                if ((RelativeSizeAxes & Axes.Y) == 0 && SizeAsSet.Y == 0)
                    axes |= Axes.Y;
                return axes;
            }
        }

        internal override float ComputeAutoSize(int axis)
        {
            Vector2 extent = maxVertex - minVertex;
            return (axis == 0 ? extent.X : extent.Y) + pathRadius * 2;
        }

        /// <summary>Whether the point lies within PathRadius of the line.</summary>
        public override bool Contains(Vector2 screenSpacePos)
        {
            if (vertices.Count == 0)
                return false;

            Vector2 offset = new Vector2(pathRadius) - minVertex;
            Vector2 p = ToLocalSpace(screenSpacePos) - offset;

            if (vertices.Count == 1)
                return Vector2.Distance(p, vertices[0]) <= pathRadius;

            for (int i = 0; i < vertices.Count - 1; i++)
            {
                if (distanceToSegment(p, vertices[i], vertices[i + 1]) <= pathRadius)
                    return true;
            }

            return false;
        }

        private static float distanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.LengthSquared;
            float t = lengthSquared == 0 ? 0 : Math.Clamp(Vector2.Dot(p - a, ab) / lengthSquared, 0, 1);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}
