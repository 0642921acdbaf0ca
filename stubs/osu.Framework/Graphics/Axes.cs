// A stand-in for osu!framework: the axes a setting applies to.
using System;

namespace osu.Framework.Graphics
{
    [Flags]
    public enum Axes
    {
        None = 0,
        X = 1,
        Y = 1 << 1,
        Both = X | Y,
    }
}
