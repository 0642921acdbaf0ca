// A stand-in for osuTK (as used with osu!framework): an RGBA colour with float channels (0..1).
using System;

namespace osuTK.Graphics
{
    public struct Color4 : IEquatable<Color4>
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color4(byte r, byte g, byte b, byte a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        public static Color4 Transparent => new Color4(255, 255, 255, 0);
        public static Color4 White => new Color4(255, 255, 255, 255);
        public static Color4 Black => new Color4(0, 0, 0, 255);
        public static Color4 Red => new Color4(255, 0, 0, 255);
        public static Color4 Yellow => new Color4(255, 255, 0, 255);
        public static Color4 LimeGreen => new Color4(50, 205, 50, 255);
        public static Color4 Orange => new Color4(255, 165, 0, 255);
        public static Color4 Gray => new Color4(128, 128, 128, 255);
        public static Color4 Aqua => new Color4(0, 255, 255, 255);

        public static bool operator ==(Color4 a, Color4 b) => a.Equals(b);

        public static bool operator !=(Color4 a, Color4 b) => !a.Equals(b);

        public bool Equals(Color4 other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color4 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public override string ToString() => $"{{(R, G, B, A) = ({R}, {G}, {B}, {A})}}";
    }
}
