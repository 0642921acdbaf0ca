// A stand-in for osu!framework: which thread runs the game's frames.
using System;

namespace osu.Framework.Development
{
    public static class ThreadSafety
    {
        internal static int UpdateThreadId = -1;

        /// <summary>Whether the calling thread is the one running the frames (the thread that called GameHost.Run).</summary>
        public static bool IsUpdateThread => Environment.CurrentManagedThreadId == UpdateThreadId;
    }
}
