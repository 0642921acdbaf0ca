// A stand-in for osu!framework: an axis-aligned rectangle with float coordinates.
using System;
using osuTK;

namespace osu.Framework.Graphics.Primitives
{
    public struct RectangleF : IEquatable<RectangleF>
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleF(Vector2 location, Vector2 size)
            : this(location.X, location.Y, size.X, size.Y)
        {
        }

        public float Left => X;
        public float Top => Y;
        public float Right => X + Width;
        public float Bottom => Y + Height;

        public Vector2 Size => new Vector2(Width, Height);
        public Vector2 TopLeft => new Vector2(Left, Top);
        public Vector2 TopRight => new Vector2(Right, Top);
        public Vector2 BottomLeft => new Vector2(Left, Bottom);
        public Vector2 BottomRight => new Vector2(Right, Bottom);
        public Vector2 Centre => new Vector2(X + Width / 2, Y + Height / 2);

        public bool Contains(Vector2 point) => point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;

        /// <summary>This rectangle grown by the given amount on every side.</summary>
        public RectangleF Inflate(Vector2 amount) => new RectangleF(X - amount.X, Y - amount.Y, Width + amount.X * 2, Height + amount.Y * 2);

        public static bool operator ==(RectangleF a, RectangleF b) => a.Equals(b);

        public static bool operator !=(RectangleF a, RectangleF b) => !a.Equals(b);

        public bool Equals(RectangleF other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is RectangleF other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public override string ToString() => $"X={X}, Y={Y}, Width={Width}, Height={Height}";
    }
}
