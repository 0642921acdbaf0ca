// A stand-in for osu!framework: how the window treats the system cursor.
using System;

namespace osu.Framework.Platform
{
    [Flags]
    public enum CursorState
    {
        Default = 0,
        Hidden = 1,
        Confined = 1 << 1,
    }
}
