// A stand-in for osu!framework: the desktop host, headless (its window reads commands from standard input).
using osu.Framework.Timing;

namespace osu.Framework.Platform
{
    public class DesktopGameHost : GameHost
    {
        /// <param name="timeSource">The clock frames take their time from; real time when null (a ManualClock lets tests move time by hand).</param>
        public DesktopGameHost(string gameName, HostOptions options = null, IClock timeSource = null)
            : base(gameName, options, timeSource)
        {
        }
    }
}
