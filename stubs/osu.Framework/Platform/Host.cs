// A stand-in for osu!framework: picks the host for the platform (always the headless desktop host here).
namespace osu.Framework.Platform
{
    public static class Host
    {
        public static DesktopGameHost GetSuitableDesktopHost(string gameName, HostOptions hostOptions = null) => new DesktopGameHost(gameName, hostOptions);
    }
}
