// A stand-in for osuTK (as used with osu!framework): a four-component float vector.
using System;

namespace osuTK
{
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector2 Xy => new Vector2(X, Y);

        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;

        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        public bool Equals(Vector4 other) => this == other;

        public override bool Equals(object obj) => obj is Vector4 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);

        /// <summary>
        /// Always a comma here; osuTK uses the culture's list separator.
        /// </summary>
        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }
}
