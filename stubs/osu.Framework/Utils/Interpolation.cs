// A stand-in for osu!framework: easing curves and interpolation between values.
using System;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osuTK;

namespace osu.Framework.Utils
{
    public static class Interpolation
    {
        /// <summary>Moves from start towards final by 1 - base^exponent.</summary>
        public static double Damp(double start, double final, double @base, double exponent) =>
            Lerp(start, final, 1 - Math.Pow(@base, exponent));

        public static double Lerp(double start, double final, double amount) => start + (final - start) * amount;

        public static float ValueAt(double time, float val1, float val2, double startTime, double endTime, Easing easing = Easing.None) =>
            (float)ValueAt(time, (double)val1, val2, startTime, endTime, easing);

        public static double ValueAt(double time, double val1, double val2, double startTime, double endTime, Easing easing = Easing.None) =>
            ValueAt(val1, val2, ApplyEasing(easing, progress(time, startTime, endTime)));

        public static Vector2 ValueAt(double time, Vector2 val1, Vector2 val2, double startTime, double endTime, Easing easing = Easing.None) =>
            ValueAt(val1, val2, ApplyEasing(easing, progress(time, startTime, endTime)));

        public static Colour4 ValueAt(double time, Colour4 val1, Colour4 val2, double startTime, double endTime, Easing easing = Easing.None) =>
            ValueAt(val1, val2, ApplyEasing(easing, progress(time, startTime, endTime)));

        private static double progress(double time, double startTime, double endTime) =>
            endTime <= startTime ? 1 : Math.Clamp((time - startTime) / (endTime - startTime), 0, 1);

        /// <summary>The value between start and end for an (already eased) progress.</summary>
        internal static TValue ValueAt<TValue>(TValue start, TValue end, double t)
        {
            // Types matched by no case here snap from start to end once t reaches 1; osu!framework
            // throws for a type it has no interpolation for.
            object result = (start, end) switch
            {
                (float a, float b) => (float)(a + (b - a) * t),
                (double a, double b) => a + (b - a) * t,
                (int a, int b) => (int)Math.Round(a + (b - a) * t),
                (long a, long b) => (long)Math.Round(a + (b - a) * t),
                (Vector2 a, Vector2 b) => new Vector2((float)(a.X + (b.X - a.X) * t), (float)(a.Y + (b.Y - a.Y) * t)),
                (Colour4 a, Colour4 b) => new Colour4((float)(a.R + (b.R - a.R) * t), (float)(a.G + (b.G - a.G) * t), (float)(a.B + (b.B - a.B) * t), (float)(a.A + (b.A - a.A) * t)),
                (ColourInfo a, ColourInfo b) => ColourInfo.Lerp(a, b, (float)t),
                (MarginPadding a, MarginPadding b) => new MarginPadding
                {
                    Top = (float)(a.Top + (b.Top - a.Top) * t),
                    Left = (float)(a.Left + (b.Left - a.Left) * t),
                    Bottom = (float)(a.Bottom + (b.Bottom - a.Bottom) * t),
                    Right = (float)(a.Right + (b.Right - a.Right) * t),
                },
                _ => t < 1 ? start : end,
            };

            return (TValue)result;
        }

        /// <summary>Maps a linear progress (0..1) through an easing curve.</summary>
        public static double ApplyEasing(Easing easing, double time)
        {
            const double elastic_const = 2 * Math.PI / .3;
            const double elastic_const2 = .3 / 4;
            const double bounce_const = 1 / 2.75;

            switch (easing)
            {
                default:
                case Easing.None:
                    return time;

                case Easing.In:
                    return time * time;

                case Easing.Out:
                    return time * (2 - time);

                case Easing.InOutQuad:
                    if (time < .5) return time * time * 2;
                    return --time * time * -2 + 1;

                case Easing.InCubic:
                    return time * time * time;

                case Easing.OutCubic:
                    return --time * time * time + 1;

                case Easing.InOutCubic:
                    if (time < .5) return time * time * time * 4;
                    return --time * time * time * 4 + 1;

                case Easing.InQuart:
                    return time * time * time * time;

                case Easing.OutQuart:
                    return 1 - --time * time * time * time;

                case Easing.InOutQuart:
                    if (time < .5) return time * time * time * time * 8;
                    return --time * time * time * time * -8 + 1;

                case Easing.InQuint:
                    return time * time * time * time * time;

                case Easing.OutQuint:
                    return --time * time * time * time * time + 1;

                case Easing.InOutQuint:
                    if (time < .5) return time * time * time * time * time * 16;
                    return --time * time * time * time * time * 16 + 1;

                case Easing.InSine:
                    return 1 - Math.Cos(time * Math.PI / 2);

                case Easing.OutSine:
                    return Math.Sin(time * Math.PI / 2);

                case Easing.InOutSine:
                    return .5 - .5 * Math.Cos(Math.PI * time);

                case Easing.InOutCirc:
                    if ((time *= 2) < 1) return .5 - .5 * Math.Sqrt(1 - time * time);
                    return .5 + .5 * Math.Sqrt(1 - (time -= 2) * time);

                case Easing.InElastic:
                    return -Math.Pow(2, -10 + 10 * time) * Math.Sin((1 - elastic_const2 - time) * elastic_const);

                case Easing.OutElastic:
                    return Math.Pow(2, -10 * time) * Math.Sin((time - elastic_const2) * elastic_const) + 1;

                case Easing.OutElasticHalf:
                    return Math.Pow(2, -10 * time) * Math.Sin((.5 * time - elastic_const2) * elastic_const) + 1;

                case Easing.OutElasticQuarter:
                    return Math.Pow(2, -10 * time) * Math.Sin((.25 * time - elastic_const2) * elastic_const) + 1;

                case Easing.InOutElastic:
                    if ((time *= 2) < 1)
                        return -.5 * Math.Pow(2, -10 + 10 * time) * Math.Sin((1 - elastic_const2 * 1.5 - time) * elastic_const / 1.5);
                    return .5 * Math.Pow(2, -10 * --time) * Math.Sin((time - elastic_const2 * 1.5) * elastic_const / 1.5) + 1;

                case Easing.InBounce:
                    return 1 - ApplyEasing(Easing.OutBounce, 1 - time);

                case Easing.OutBounce:
                    if (time < bounce_const) return 7.5625 * time * time;
                    if (time < 2 * bounce_const) return 7.5625 * (time -= 1.5 * bounce_const) * time + .75;
                    if (time < 2.5 * bounce_const) return 7.5625 * (time -= 2.25 * bounce_const) * time + .9375;
                    return 7.5625 * (time -= 2.625 * bounce_const) * time + .984375;

                case Easing.InOutBounce:
                    if (time < .5) return .5 - .5 * ApplyEasing(Easing.OutBounce, 1 - time * 2);
                    return ApplyEasing(Easing.OutBounce, (time - .5) * 2) * .5 + .5;
            }
        }
    }
}
