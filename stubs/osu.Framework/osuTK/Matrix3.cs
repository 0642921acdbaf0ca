// A stand-in for osuTK (as used with osu!framework): a 3x3 matrix for 2D affine transforms (row vectors, translation in Row2).
using System;

namespace osuTK
{
    public struct Matrix3 : IEquatable<Matrix3>
    {
        public Vector3 Row0;
        public Vector3 Row1;
        public Vector3 Row2;

        public Matrix3(Vector3 row0, Vector3 row1, Vector3 row2)
        {
            Row0 = row0;
            Row1 = row1;
            Row2 = row2;
        }

        public Matrix3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
            : this(new Vector3(m00, m01, m02), new Vector3(m10, m11, m12), new Vector3(m20, m21, m22))
        {
        }

        private float determinant =>
            Row0.X * (Row1.Y * Row2.Z - Row1.Z * Row2.Y)
            - Row0.Y * (Row1.X * Row2.Z - Row1.Z * Row2.X)
            + Row0.Z * (Row1.X * Row2.Y - Row1.Y * Row2.X);

        public Vector3 ExtractScale() => new Vector3(Row0.Length, Row1.Length, Row2.Length);

        public static Matrix3 CreateTranslation(float x, float y) => new Matrix3(1, 0, 0, 0, 1, 0, x, y, 1);

        public static Matrix3 CreateScale(float x, float y) => new Matrix3(x, 0, 0, 0, y, 0, 0, 0, 1);

        public static Matrix3 CreateRotationZ(float radians)
        {
            float cos = MathF.Cos(radians), sin = MathF.Sin(radians);
            return new Matrix3(cos, sin, 0, -sin, cos, 0, 0, 0, 1);
        }

        public static Matrix3 CreateShear(float x, float y) => new Matrix3(1, y, 0, x, 1, 0, 0, 0, 1);

        public Matrix3 Inverted()
        {
            float det = determinant;
            // A singular matrix yields the identity here; osuTK's inversion throws
            // InvalidOperationException instead.
            if (det == 0)
                return new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1);

            float inv = 1 / det;
            return new Matrix3(
                (Row1.Y * Row2.Z - Row1.Z * Row2.Y) * inv,
                (Row0.Z * Row2.Y - Row0.Y * Row2.Z) * inv,
                (Row0.Y * Row1.Z - Row0.Z * Row1.Y) * inv,
                (Row1.Z * Row2.X - Row1.X * Row2.Z) * inv,
                (Row0.X * Row2.Z - Row0.Z * Row2.X) * inv,
                (Row0.Z * Row1.X - Row0.X * Row1.Z) * inv,
                (Row1.X * Row2.Y - Row1.Y * Row2.X) * inv,
                (Row0.Y * Row2.X - Row0.X * Row2.Y) * inv,
                (Row0.X * Row1.Y - Row0.Y * Row1.X) * inv);
        }

        public static Matrix3 operator *(Matrix3 a, Matrix3 b)
        {
            Vector3 row(Vector3 r) => new Vector3(
                r.X * b.Row0.X + r.Y * b.Row1.X + r.Z * b.Row2.X,
                r.X * b.Row0.Y + r.Y * b.Row1.Y + r.Z * b.Row2.Y,
                r.X * b.Row0.Z + r.Y * b.Row1.Z + r.Z * b.Row2.Z);

            return new Matrix3(row(a.Row0), row(a.Row1), row(a.Row2));
        }

        public static bool operator ==(Matrix3 a, Matrix3 b) => a.Row0 == b.Row0 && a.Row1 == b.Row1 && a.Row2 == b.Row2;

        public static bool operator !=(Matrix3 a, Matrix3 b) => !(a == b);

        public bool Equals(Matrix3 other) => this == other;

        public override bool Equals(object obj) => obj is Matrix3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Row0, Row1, Row2);
    }
}
