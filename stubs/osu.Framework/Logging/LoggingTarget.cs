// A stand-in for osu!framework: the log a message belongs to.
namespace osu.Framework.Logging
{
    public enum LoggingTarget
    {
        Runtime,
        Network,
        Performance,
        Database,
    }
}
