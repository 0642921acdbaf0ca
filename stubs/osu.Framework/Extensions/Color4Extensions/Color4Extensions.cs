// A stand-in for osu!framework: colour helpers on osuTK's Color4.
using System;
using osuTK.Graphics;

namespace osu.Framework.Extensions.Color4Extensions
{
    public static class Color4Extensions
    {
        /// <summary>The same colour with its alpha replaced.</summary>
        public static Color4 Opacity(this Color4 colour, float alpha) => new Color4(colour.R, colour.G, colour.B, alpha);

        /// <summary>Multiplies the colour channels by (1 + amount), clamped to 1.</summary>
        public static Color4 Lighten(this Color4 colour, float amount)
        {
            float scalar = Math.Max(1f, 1f + amount);
            return new Color4(Math.Min(1, colour.R * scalar), Math.Min(1, colour.G * scalar), Math.Min(1, colour.B * scalar), colour.A);
        }

        /// <summary>Divides the colour channels by (1 + amount).</summary>
        public static Color4 Darken(this Color4 colour, float amount)
        {
            float scalar = Math.Max(1f, 1f + amount);
            return new Color4(colour.R / scalar, colour.G / scalar, colour.B / scalar, colour.A);
        }
    }
}
