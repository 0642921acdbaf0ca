// A stand-in for osu!framework: shared random numbers.
using System;

namespace osu.Framework.Utils
{
    public static class RNG
    {
        private static readonly Random random = new Random();

        public static float NextSingle(float minValue, float maxValue) => minValue + random.NextSingle() * (maxValue - minValue);
    }
}
