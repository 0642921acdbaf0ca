// A stand-in for osu!framework: spacing on the four sides of a drawable.
using System;
using osuTK;

namespace osu.Framework.Graphics
{
    public struct MarginPadding : IEquatable<MarginPadding>
    {
        public float Top;
        public float Left;
        public float Bottom;
        public float Right;

        public MarginPadding(float allSides)
        {
            Top = Left = Bottom = Right = allSides;
        }

        /// <summary>Sets Top and Bottom; reads their sum.</summary>
        public float Vertical
        {
            get => Top + Bottom;
            set => Top = Bottom = value;
        }

        /// <summary>Sets Left and Right; reads their sum.</summary>
        public float Horizontal
        {
            get => Left + Right;
            set => Left = Right = value;
        }

        public Vector2 Total => new Vector2(Left + Right, Top + Bottom);

        public static MarginPadding operator -(MarginPadding mp) => new MarginPadding { Top = -mp.Top, Left = -mp.Left, Bottom = -mp.Bottom, Right = -mp.Right };

        public static bool operator ==(MarginPadding a, MarginPadding b) => a.Equals(b);

        public static bool operator !=(MarginPadding a, MarginPadding b) => !a.Equals(b);

        public bool Equals(MarginPadding other) => Top == other.Top && Left == other.Left && Bottom == other.Bottom && Right == other.Right;

        public override bool Equals(object obj) => obj is MarginPadding other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Top, Left, Bottom, Right);

        public override string ToString() => $"({Top}, {Left}, {Bottom}, {Right})";
    }
}
