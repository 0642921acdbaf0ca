// A stand-in for osu!framework: how important a log message is.
namespace osu.Framework.Logging
{
    public enum LogLevel
    {
        Debug,
        Verbose,
        Important,
        Error,
    }
}
