// A stand-in for osu!framework: options for creating a host.
namespace osu.Framework.Platform
{
    public class HostOptions
    {
        /// <summary>Whether the game keeps its files beside the executable.</summary>
        public bool PortableInstallation { get; set; }

        /// <summary>Whether the desktop compositor should be bypassed (nothing to bypass headless).</summary>
        public bool BypassCompositor { get; set; }
    }
}
