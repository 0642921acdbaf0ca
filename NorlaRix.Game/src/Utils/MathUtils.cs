using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Models.Design;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Utils;
using osuTK;

namespace NorlaRix.Game.Utils;

public static class MathUtils
{
    /// <summary>
    /// The easing curve's value at progress t (0 to 1).
    /// </summary>
    public static float GetEasedValue(Easing easing, double t) => (float)Interpolation.ApplyEasing(easing, t);

    public static float Lerp(float from, float to, float t) => from + (to - from) * t;

    /// <summary>
    /// Blends each channel, alpha included.
    /// </summary>
    public static Colour4 Lerp(Colour4 from, Colour4 to, float t) => new(
        Lerp(from.R, to.R, t),
        Lerp(from.G, to.G, t),
        Lerp(from.B, to.B, t),
        Lerp(from.A, to.A, t));

    /// <summary>
    /// The value at time between a keyframe (startTime, from) and the next (endTime, to), shaped by
    /// the easing. Times outside the span give the nearer end's value.
    /// </summary>
    public static float CalculateLerp(double startTime, double endTime, double time, float from, float to, Easing easing)
        => Lerp(from, to, GetEasedValue(easing, progress(startTime, endTime, time)));

    public static Colour4 CalculateLerp(double startTime, double endTime, double time, Colour4 from, Colour4 to, Easing easing)
        => Lerp(from, to, GetEasedValue(easing, progress(startTime, endTime, time)));

    private static double progress(double startTime, double endTime, double time)
        => endTime <= startTime ? 1 : Math.Clamp((time - startTime) / (endTime - startTime), 0, 1);

    /// <summary>
    /// Height on a keyframe graph of the value at time t between two keyframes holding floats,
    /// with minValue at the bottom and maxValue at the top; kept pathRadius away from both edges so
    /// the drawn line is not cut. With one keyframe missing the other's value holds; with none, or
    /// an empty range, the line sits in the middle.
    /// </summary>
    public static float ComputeYPixel(double t, DesignKeyframe? prev, DesignKeyframe? next, double minValue, double maxValue, float drawHeight, float pathRadius)
    {
        double? value = (prev?.Value, next?.Value) switch
        {
            (float p, float n) => CalculateLerp(prev!.AudioTime, next!.AudioTime, t, p, n, next.Easing),
            (float p, _) => p,
            (_, float n) => n,
            _ => null
        };

        float normalized = value is null || maxValue - minValue == 0 ? 0.5f : (float)((value.Value - minValue) / (maxValue - minValue));

        return Math.Clamp(drawHeight - normalized * drawHeight, pathRadius, Math.Max(pathRadius, drawHeight - pathRadius));
    }

    /// <summary>
    /// Whether the point lies inside the polygon (even-odd rule), the vertices given in order.
    /// </summary>
    public static bool IsInPolygon(Vector2 point, List<Vector2> polygon)
    {
        bool inside = false;

        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[i];
            var b = polygon[j];

            if ((a.Y > point.Y) != (b.Y > point.Y)
                && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                inside = !inside;
        }

        return inside;
    }

    /// <summary>
    /// The smallest axis-aligned rectangle holding every vertex.
    /// </summary>
    public static RectangleF GetPolygonBounds(Vector2[] vertices)
    {
        float minX = vertices.Min(v => v.X);
        float minY = vertices.Min(v => v.Y);
        float maxX = vertices.Max(v => v.X);
        float maxY = vertices.Max(v => v.Y);

        return new RectangleF(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Milliseconds a note takes to cross the track: 3000 at speed 1, 1000 at the default track
    /// speed of 3, shorter as the track speed or the map's speed multiplier grows.
    /// </summary>
    public static double GetSpeedTimeFromSpeed(float trackSpeed, float speedMultiplier) => 3000.0 / (trackSpeed * speedMultiplier);

    /// <summary>
    /// The point at angle (radians, 0 along +X, growing clockwise on screen) on the circle of the
    /// given radius around center.
    /// </summary>
    public static Vector2 GetCircularPosition(float radius, Vector2 center, float angle)
        => center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;

    /// <summary>
    /// The unit vector pointing at the angle given in degrees, 0 along +X.
    /// </summary>
    public static Vector2 DegreesToVector(float degrees)
    {
        float radians = degrees * MathF.PI / 180;
        return new Vector2(MathF.Cos(radians), MathF.Sin(radians));
    }

    /// <summary>
    /// The most frequent gap in milliseconds between successive note times (notes at the same time
    /// are not a gap); 0 with fewer than two distinct times.
    /// </summary>
    public static double CalculateDominantSpacing(IEnumerable<int> times)
    {
        var sorted = times.Order().ToArray();

        var gaps = sorted.Zip(sorted.Skip(1), (a, b) => b - a).Where(gap => gap > 0).ToArray();

        if (gaps.Length == 0)
            return 0;

        return gaps.GroupBy(gap => gap)
                   .OrderByDescending(group => group.Count())
                   .ThenBy(group => group.Key)
                   .First().Key;
    }

    /// <summary>
    /// The subdivision of the beat whose length (beatLength / subdivision) is nearest to spacing;
    /// the first one listed wins a tie.
    /// </summary>
    public static int FindClosestSubdivision(double beatLength, double spacing, int[] subdivisions)
        => subdivisions.MinBy(subdivision => Math.Abs(beatLength / subdivision - spacing));

    /// <summary>
    /// Orders points by their angle around the origin, going clockwise on screen (Y pointing down)
    /// from the +X axis.
    /// </summary>
    public class ClockwiseVector2Comparer : IComparer<Vector2>
    {
        public int Compare(Vector2 a, Vector2 b) => angle(a).CompareTo(angle(b));

        private static double angle(Vector2 v)
        {
            double a = Math.Atan2(v.Y, v.X);
            return a < 0 ? a + 2 * Math.PI : a;
        }
    }
}
