// A stand-in for osu!framework: a colour held in sRGB space, with its linear-space equivalent.
using System;
using osuTK.Graphics;

namespace osu.Framework.Graphics.Colour
{
    public struct SRGBColour : IEquatable<SRGBColour>
    {
        public Colour4 SRGB;

        public Colour4 Linear => new Colour4(toLinear(SRGB.R), toLinear(SRGB.G), toLinear(SRGB.B), SRGB.A);

        public float Alpha => SRGB.A;

        private static float toLinear(float c) => c <= 0.04045f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);

        public static SRGBColour operator *(SRGBColour a, SRGBColour b) => new SRGBColour { SRGB = a.SRGB * b.SRGB };

        public static SRGBColour operator *(SRGBColour a, float scalar) => new SRGBColour { SRGB = a.SRGB * scalar };

        public static implicit operator SRGBColour(Colour4 colour) => new SRGBColour { SRGB = colour };

        public static implicit operator SRGBColour(Color4 colour) => new SRGBColour { SRGB = colour };

        public static implicit operator Colour4(SRGBColour colour) => colour.SRGB;

        public static bool operator ==(SRGBColour a, SRGBColour b) => a.SRGB == b.SRGB;

        public static bool operator !=(SRGBColour a, SRGBColour b) => a.SRGB != b.SRGB;

        public bool Equals(SRGBColour other) => SRGB.Equals(other.SRGB);

        public override bool Equals(object obj) => obj is SRGBColour other && Equals(other);

        public override int GetHashCode() => SRGB.GetHashCode();

        public override string ToString() => SRGB.ToString();
    }
}
