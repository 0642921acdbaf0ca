/*
 * Supplies the English fallback text and translation keys for relative-time phrases such as "now",
 * "a minute ago" and "{0} days ago". Each member wraps a fallback in an osu.Framework
 * TranslatableString whose key comes from getKey, so the framework can swap in a translated string
 * for the same key. Fixed phrases are properties with no format arguments, while counted phrases
 * are methods that pass their long argument into the {0} placeholder. For example, MinutesAgo(5)
 * yields the key ending in ":MinutesAgo" with arguments (5), and the English fallback reads "5
 * minutes ago". Picking which phrase fits a given time span is left to callers, since no member
 * here compares times.
 */
namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Each property is created once when the type is first used and is shared by every caller, while
/// each counted method builds a new TranslatableString on every call. InMinutes is the one member
/// that returns a plain string instead of a LocalisableString, so it skips translation lookup. Its
/// double is formatted with the current culture, so InMinutes(2.5) can give "2.5 minutes" or "2,5
/// minutes" depending on the locale.
/// </summary>
public static class TimeStrings
{
    /// <summary>
    /// This literal spells out the namespace and class name but is not derived from them, so moving
    /// or renaming the class leaves it unchanged. Editing it changes every key produced here at
    /// once.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.TimeStrings";

    /// <summary>
    /// "now"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating now")]
    public static global::osu.Framework.Localisation.LocalisableString Now { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"Now"), @"now");

    /// <summary>
    /// "a few seconds ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a few seconds ago")]
    public static global::osu.Framework.Localisation.LocalisableString FewSecondsAgo { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"FewSecondsAgo"), @"a few seconds ago");

    /// <summary>
    /// "a minute ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a single minute ago")]
    public static global::osu.Framework.Localisation.LocalisableString OneMinuteAgo { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"OneMinuteAgo"), @"a minute ago");
    
    /// <summary>
    /// "{0} minutes ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating {0} minutes ago")]
    public static global::osu.Framework.Localisation.LocalisableString MinutesAgo(long time) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"MinutesAgo"), @"{0} minutes ago", time);

    /// <summary>
    /// "an hour ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a single hour ago")]
    public static global::osu.Framework.Localisation.LocalisableString OneHourAgo { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"OneHourAgo"), @"an hour ago");
    
    /// <summary>
    /// "{0} hours ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating {0} hours ago")]
    public static global::osu.Framework.Localisation.LocalisableString HoursAgo(long time) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"HoursAgo"), @"{0} hours ago", time);

    /// <summary>
    /// "yesterday"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a single day ago")]
    public static global::osu.Framework.Localisation.LocalisableString Yesterday { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"Yesterday"), @"yesterday");
    
    /// <summary>
    /// "{0} days ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating {0} days ago")]
    public static global::osu.Framework.Localisation.LocalisableString DaysAgo(long time) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"DaysAgo"), @"{0} days ago", time);

    /// <summary>
    /// "a month ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a single month ago")]
    public static global::osu.Framework.Localisation.LocalisableString OneMonthAgo { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"OneMonthAgo"), @"a month ago");
    
    /// <summary>
    /// "{0} months ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating {0} months ago")]
    public static global::osu.Framework.Localisation.LocalisableString MonthsAgo(long time) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"MonthsAgo"), @"{0} months ago", time);

    /// <summary>
    /// "a year ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating a single year ago")]
    public static global::osu.Framework.Localisation.LocalisableString OneYearAgo { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"OneYearAgo"), @"a year ago");
    
    /// <summary>
    /// "{0} years ago"
    /// </summary>
    [global::System.ComponentModel.Description(@"Relative Time String, indicating {0} years ago")]
    public static global::osu.Framework.Localisation.LocalisableString YearsAgo(long time) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"YearsAgo"), @"{0} years ago", time);

    /// <summary>
    /// "{0} minutes"
    /// </summary>
    [global::System.ComponentModel.Description(@"Time String, indicating {0} minutes")]
    public static string InMinutes(double time) => $"{time} minutes";
    
    /// <summary>
    /// Gives keys such as "NorlaRix.Game.Localisation.Strings.System.TimeStrings:MinutesAgo", so a
    /// key depends on both the prefix and the member name staying in step with translation files.
    /// </summary>
    private static string getKey(string key) => $"{PREFIX}:{key}";
}
