// A stand-in for osu!framework: a colour per corner of a drawable (a single colour or a gradient).
using System;
using osuTK.Graphics;

namespace osu.Framework.Graphics.Colour
{
    public struct ColourInfo : IEquatable<ColourInfo>
    {
        public SRGBColour TopLeft;
        public SRGBColour BottomLeft;
        public SRGBColour TopRight;
        public SRGBColour BottomRight;
        public bool HasSingleColour;

        public static ColourInfo SingleColour(Colour4 colour) => new ColourInfo
        {
            TopLeft = colour,
            BottomLeft = colour,
            TopRight = colour,
            BottomRight = colour,
            HasSingleColour = true,
        };

        public static ColourInfo GradientHorizontal(Colour4 left, Colour4 right) => new ColourInfo
        {
            TopLeft = left,
            BottomLeft = left,
            TopRight = right,
            BottomRight = right,
            HasSingleColour = left == right,
        };

        public static ColourInfo GradientVertical(Colour4 top, Colour4 bottom) => new ColourInfo
        {
            TopLeft = top,
            TopRight = top,
            BottomLeft = bottom,
            BottomRight = bottom,
            HasSingleColour = top == bottom,
        };

        public float MaxAlpha => Math.Max(Math.Max(TopLeft.Alpha, TopRight.Alpha), Math.Max(BottomLeft.Alpha, BottomRight.Alpha));

        /// <summary>Multiplies this colour by a child's colour (in place).</summary>
        public void ApplyChild(ColourInfo childColour)
        {
            if (HasSingleColour)
            {
                SRGBColour parent = TopLeft;
                TopLeft = childColour.TopLeft * parent;
                BottomLeft = childColour.BottomLeft * parent;
                TopRight = childColour.TopRight * parent;
                BottomRight = childColour.BottomRight * parent;
                HasSingleColour = childColour.HasSingleColour;
                return;
            }

            TopLeft *= childColour.TopLeft;
            BottomLeft *= childColour.BottomLeft;
            TopRight *= childColour.TopRight;
            BottomRight *= childColour.BottomRight;
        }

        public ColourInfo MultiplyAlpha(float alpha)
        {
            if (alpha == 1)
                return this;

            ColourInfo result = this;
            result.TopLeft.SRGB.A *= alpha;
            result.BottomLeft.SRGB.A *= alpha;
            result.TopRight.SRGB.A *= alpha;
            result.BottomRight.SRGB.A *= alpha;
            return result;
        }

        internal static ColourInfo Lerp(ColourInfo start, ColourInfo end, float amount)
        {
            if (start.HasSingleColour && end.HasSingleColour)
                return SingleColour(lerp(start.TopLeft.SRGB, end.TopLeft.SRGB, amount));

            return new ColourInfo
            {
                TopLeft = lerp(start.TopLeft.SRGB, end.TopLeft.SRGB, amount),
                BottomLeft = lerp(start.BottomLeft.SRGB, end.BottomLeft.SRGB, amount),
                TopRight = lerp(start.TopRight.SRGB, end.TopRight.SRGB, amount),
                BottomRight = lerp(start.BottomRight.SRGB, end.BottomRight.SRGB, amount),
            };
        }

        private static Colour4 lerp(Colour4 a, Colour4 b, float t) =>
            new Colour4(a.R + (b.R - a.R) * t, a.G + (b.G - a.G) * t, a.B + (b.B - a.B) * t, a.A + (b.A - a.A) * t);

        public static implicit operator ColourInfo(SRGBColour colour) => SingleColour(colour);

        public static implicit operator ColourInfo(Colour4 colour) => SingleColour(colour);

        public static implicit operator ColourInfo(Color4 colour) => SingleColour(colour);

        /// <summary>The colour of a single-coloured ColourInfo (the top-left corner of a gradient).</summary>
        public static implicit operator Colour4(ColourInfo colour) => colour.TopLeft.SRGB;

        public static bool operator ==(ColourInfo a, ColourInfo b) => a.Equals(b);

        public static bool operator !=(ColourInfo a, ColourInfo b) => !a.Equals(b);

        public bool Equals(ColourInfo other)
        {
            if (HasSingleColour && other.HasSingleColour)
                return TopLeft == other.TopLeft;

            return TopLeft == other.TopLeft && BottomLeft == other.BottomLeft && TopRight == other.TopRight && BottomRight == other.BottomRight;
        }

        public override bool Equals(object obj) => obj is ColourInfo other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(TopLeft, BottomLeft, TopRight, BottomRight);

        public override string ToString() => HasSingleColour ? TopLeft.ToString() : $"TL {TopLeft}, TR {TopRight}, BL {BottomLeft}, BR {BottomRight}";
    }
}
