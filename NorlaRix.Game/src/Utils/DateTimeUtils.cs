/*
 * Turns dates into Unix seconds and into phrases saying how long ago a moment was. The DateTime
 * overload converts to Unix seconds first and then uses the same buckets as the long overload, so
 * both give the same phrase for the same second.
 */
using System;
using NorlaRix.Game.Localisation.Strings.System;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Utils;

public static class DateTimeUtils
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static long ToUnixTimestamp(this DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();

    /// <summary>
    /// Converting to whole seconds drops anything below a second before the elapsed time is
    /// measured.
    /// </summary>
    public static LocalisableString GetRelativeTimeStringFromUnix(DateTime time) => time.ToUnixTimestamp().GetRelativeTimeStringFromUnix();

    /// <summary>
    /// How long ago the moment (seconds since 1970-01-01 UTC) was, in words ("3 hours ago",
    /// "yesterday"); a moment in the future reads "now".
    /// </summary>
    public static LocalisableString GetRelativeTimeStringFromUnix(this long unixTime)
    {
        // A moment in the future gives a negative elapsed time, which falls into the first bucket.
        var elapsed = TimeSpan.FromSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unixTime);

        // Buckets are checked in order, and Math.Round rounds halves to even. 90 minutes gives 1.5
        // hours, shown as 2 hours; 150 minutes gives 2 hours; 100 days gives 100 / 30.4 ≈ 3.3,
        // shown as 3 months; 800 days gives about 2.19, shown as 2 years.
        return elapsed.TotalSeconds switch
        {
            < 1 => TimeStrings.Now,
            < 45 => TimeStrings.FewSecondsAgo,
            < 90 => TimeStrings.OneMinuteAgo,
            _ when elapsed.TotalMinutes < 45 => TimeStrings.MinutesAgo((long)Math.Round(elapsed.TotalMinutes)),
            _ when elapsed.TotalMinutes < 90 => TimeStrings.OneHourAgo,
            _ when elapsed.TotalHours < 22 => TimeStrings.HoursAgo((long)Math.Round(elapsed.TotalHours)),
            _ when elapsed.TotalHours < 48 => TimeStrings.Yesterday,
            _ when elapsed.TotalDays < 26 => TimeStrings.DaysAgo((long)Math.Round(elapsed.TotalDays)),
            _ when elapsed.TotalDays < 45 => TimeStrings.OneMonthAgo,
            _ when elapsed.TotalDays < 320 => TimeStrings.MonthsAgo((long)Math.Round(elapsed.TotalDays / 30.4)),
            _ when elapsed.TotalDays < 548 => TimeStrings.OneYearAgo,
            _ => TimeStrings.YearsAgo((long)Math.Round(elapsed.TotalDays / 365.25))
        };
    }
}
