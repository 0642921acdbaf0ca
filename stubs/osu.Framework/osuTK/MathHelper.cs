// A stand-in for osuTK (as used with osu!framework): common maths helpers.
using System;

namespace osuTK
{
    public static class MathHelper
    {
        public static float DegreesToRadians(float degrees) => degrees * MathF.PI / 180f;
    }
}
