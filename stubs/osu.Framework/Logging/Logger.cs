// A stand-in for osu!framework: writes log messages (at or above Level) to the standard error stream.
using System;

namespace osu.Framework.Logging
{
    public static class Logger
    {
        private static readonly object write_lock = new object();

        /// <summary>Messages below this level are dropped.</summary>
        public static LogLevel Level { get; set; } = LogLevel.Verbose;

        /// <param name="outputToListeners">Whether the message is written out (false keeps it out of the log).</param>
        public static void Log(string message, LoggingTarget target = LoggingTarget.Runtime, LogLevel level = LogLevel.Verbose, bool outputToListeners = true)
        {
            if (level < Level || !outputToListeners)
                return;

            lock (write_lock)
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} [{target.ToString().ToLowerInvariant()}] {level.ToString().ToLowerInvariant()}: {message}");
        }

        public static void Error(Exception e, string description, LoggingTarget target = LoggingTarget.Runtime, bool recursive = false)
        {
            Log($"{description}\n{e}", target, LogLevel.Error);

            if (recursive)
            {
                for (Exception inner = e?.InnerException; inner != null; inner = inner.InnerException)
                    Log(inner.ToString(), target, LogLevel.Error);
            }
        }
    }
}
