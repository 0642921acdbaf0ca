// A stand-in for osu!framework: a colour with four float channels (0..1).
using System;
using System.Globalization;
using osuTK.Graphics;

namespace osu.Framework.Graphics
{
    public partial struct Colour4 : IEquatable<Colour4>
    {
        /// <summary>
        /// In this stub the four channels are writable fields. In osu!framework, Colour4 is a
        /// readonly struct with readonly R, G, B and A fields, so changing a colour there means
        /// building a new one.
        /// </summary>
        public float R, G, B, A;

        public Colour4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Colour4(byte r, byte g, byte b, byte a)
            : this(r / 255f, g / 255f, b / 255f, a / 255f)
        {
        }

        public static Colour4 Transparent => new Colour4(0, 0, 0, 0);
        public static Colour4 White => new Colour4(255, 255, 255, 255);
        public static Colour4 Black => new Colour4(0, 0, 0, 255);
        public static Colour4 Red => new Colour4(255, 0, 0, 255);
        public static Colour4 LimeGreen => new Colour4(50, 205, 50, 255);
        public static Colour4 Orange => new Colour4(255, 165, 0, 255);
        public static Colour4 Gray => new Colour4(128, 128, 128, 255);
        public static Colour4 Lime => new Colour4(0, 255, 0, 255);
        public static Colour4 SpringGreen => new Colour4(0, 255, 127, 255);
        public static Colour4 DarkRed => new Colour4(139, 0, 0, 255);
        public static Colour4 Pink => new Colour4(255, 192, 203, 255);
        public static Colour4 DarkCyan => new Colour4(0, 139, 139, 255);
        public static Colour4 Blue => new Colour4(0, 0, 255, 255);
        public static Colour4 LightGray => new Colour4(211, 211, 211, 255);
        public static Colour4 Green => new Colour4(0, 128, 0, 255);
        public static Colour4 Yellow => new Colour4(255, 255, 0, 255);
        public static Colour4 Aqua => new Colour4(0, 255, 255, 255);
        public static Colour4 Cyan => new Colour4(0, 255, 255, 255);
        public static Colour4 MediumPurple => new Colour4(147, 112, 219, 255);
        public static Colour4 IndianRed => new Colour4(205, 92, 92, 255);
        public static Colour4 DarkSlateGray => new Colour4(47, 79, 79, 255);
        public static Colour4 Purple => new Colour4(128, 0, 128, 255);
        public static Colour4 DodgerBlue => new Colour4(30, 144, 255, 255);
        public static Colour4 DarkGray => new Colour4(169, 169, 169, 255);

        /// <summary>The same colour with its alpha replaced.</summary>
        public Colour4 Opacity(float alpha) => new Colour4(R, G, B, alpha);

        /// <summary>Multiplies the colour channels by (1 + amount), clamped to 1.</summary>
        public Colour4 Lighten(float amount)
        {
            float scalar = Math.Max(1f, 1f + amount);
            return new Colour4(Math.Min(1, R * scalar), Math.Min(1, G * scalar), Math.Min(1, B * scalar), A);
        }

        /// <summary>Divides the colour channels by (1 + amount).</summary>
        public Colour4 Darken(float amount)
        {
            float scalar = Math.Max(1f, 1f + amount);
            return new Colour4(R / scalar, G / scalar, B / scalar, A);
        }

        public Colour4 MultiplyAlpha(float alpha) => new Colour4(R, G, B, A * alpha);

        /// <summary>Parses "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" (the '#' is optional).</summary>
        public static Colour4 FromHex(string hex)
        {
            if (!TryParseHex(hex, out var colour))
                throw new ArgumentException($"{hex} is not a valid colour hex string.", nameof(hex));

            return colour;
        }

        public static bool TryParseHex(string hex, out Colour4 colour)
        {
            colour = White;
            if (hex == null)
                return false;

            string h = hex.StartsWith('#') ? hex.Substring(1) : hex;
            if (h.Length == 3 || h.Length == 4)
            {
                var expanded = new char[h.Length * 2];
                for (int i = 0; i < h.Length; i++)
                    expanded[i * 2] = expanded[i * 2 + 1] = h[i];
                h = new string(expanded);
            }

            if (h.Length != 6 && h.Length != 8)
                return false;

            if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return false;

            if (h.Length == 6)
                value = (value << 8) | 0xFF;

            colour = new Colour4((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        public string ToHex()
        {
            static byte b(float f) => (byte)Math.Clamp(MathF.Round(f * 255), 0, 255);
            return A >= 1 ? $"#{b(R):X2}{b(G):X2}{b(B):X2}" : $"#{b(R):X2}{b(G):X2}{b(B):X2}{b(A):X2}";
        }

        public static Colour4 operator *(Colour4 a, Colour4 b) => new Colour4(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);

        public static Colour4 operator *(Colour4 a, float scalar) => new Colour4(a.R * scalar, a.G * scalar, a.B * scalar, a.A * scalar);

        public static Colour4 operator +(Colour4 a, Colour4 b) => new Colour4(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);

        public static bool operator ==(Colour4 a, Colour4 b) => a.Equals(b);

        public static bool operator !=(Colour4 a, Colour4 b) => !a.Equals(b);

        public static implicit operator Color4(Colour4 colour) => new Color4(colour.R, colour.G, colour.B, colour.A);

        public static implicit operator Colour4(Color4 colour) => new Colour4(colour.R, colour.G, colour.B, colour.A);

        public bool Equals(Colour4 other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Colour4 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public override string ToString() => $"(R, G, B, A) = ({R:F}, {G:F}, {B:F}, {A:F})";
    }
}
