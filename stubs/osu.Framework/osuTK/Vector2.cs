// A stand-in for osuTK (as used with osu!framework): a two-component float vector.
using System;

namespace osuTK
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float value)
        {
            X = value;
            Y = value;
        }

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static readonly Vector2 Zero = new Vector2(0);
        public static readonly Vector2 One = new Vector2(1);
        public static readonly Vector2 UnitX = new Vector2(1, 0);
        public static readonly Vector2 UnitY = new Vector2(0, 1);

        public float this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : throw new IndexOutOfRangeException();
            set
            {
                if (index == 0) X = value;
                else if (index == 1) Y = value;
                else throw new IndexOutOfRangeException();
            }
        }

        public float Length => MathF.Sqrt(X * X + Y * Y);

        public float LengthSquared => X * X + Y * Y;

        public Vector2 Yx
        {
            get => new Vector2(Y, X);
            set
            {
                Y = value.X;
                X = value.Y;
            }
        }

        public Vector2 Normalized()
        {
            float length = Length;
            // A zero-length vector comes back unchanged here; osuTK divides regardless, so its
            // result holds NaN.
            return length == 0 ? this : this / length;
        }

        public static Vector2 Normalize(Vector2 vec) => vec.Normalized();

        public static float Distance(Vector2 a, Vector2 b) => (a - b).Length;

        public static float DistanceSquared(Vector2 a, Vector2 b) => (a - b).LengthSquared;

        public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;

        public static Vector2 Lerp(Vector2 a, Vector2 b, float blend) => new Vector2(a.X + (b.X - a.X) * blend, a.Y + (b.Y - a.Y) * blend);

        public static Vector2 Divide(Vector2 a, Vector2 b) => a / b;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);

        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);

        public static Vector2 operator *(Vector2 a, float scale) => new Vector2(a.X * scale, a.Y * scale);

        public static Vector2 operator *(float scale, Vector2 a) => new Vector2(a.X * scale, a.Y * scale);

        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);

        public static Vector2 operator /(Vector2 a, float scale) => new Vector2(a.X / scale, a.Y / scale);

        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;

        public override bool Equals(object obj) => obj is Vector2 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        /// <summary>
        /// Always a comma here; osuTK puts the current culture's list separator between components.
        /// </summary>
        public override string ToString() => $"({X}, {Y})";
    }
}
