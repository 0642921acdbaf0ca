// A stand-in for osu!framework: a shadow or glow around a masked container (recorded only; nothing is drawn).
using System;
using osu.Framework.Graphics.Colour;
using osuTK;

namespace osu.Framework.Graphics.Effects
{
    public struct EdgeEffectParameters : IEquatable<EdgeEffectParameters>
    {
        public SRGBColour Colour;
        public Vector2 Offset;
        public EdgeEffectType Type;
        public float Roundness;
        public float Radius;
        public bool Hollow;

        public bool Equals(EdgeEffectParameters other) =>
            Colour.Equals(other.Colour) && Offset == other.Offset && Type == other.Type && Roundness == other.Roundness && Radius == other.Radius && Hollow == other.Hollow;

        public override bool Equals(object obj) => obj is EdgeEffectParameters other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Colour, Offset, Type, Roundness, Radius, Hollow);

        public static bool operator ==(EdgeEffectParameters a, EdgeEffectParameters b) => a.Equals(b);

        public static bool operator !=(EdgeEffectParameters a, EdgeEffectParameters b) => !a.Equals(b);
    }
}
