// A stand-in for osu!framework: what part of a drawable needs recomputing.
using System;

namespace osu.Framework.Layout
{
    [Flags]
    public enum Invalidation
    {
        None = 0,
        DrawInfo = 1,
        DrawSize = 1 << 1,
        Colour = 1 << 2,
        DrawNode = 1 << 3,
        Presence = 1 << 4,
        RequiredParentSizeToFit = 1 << 5,
        Layout = DrawInfo | DrawSize | RequiredParentSizeToFit,
        All = DrawNode | Layout | Colour | Presence,
    }
}
