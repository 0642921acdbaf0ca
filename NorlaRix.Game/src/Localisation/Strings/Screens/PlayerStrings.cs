using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Holds the texts for the gameplay screen, the pause overlay and the map-test alerts. Members that
/// take values format them into numbered placeholders in their fallback wording.
/// </summary>
public static class PlayerStrings
{
    /// <summary>
    /// Same key scheme as the other screen string classes. Renaming the class or a namespace
    /// segment changes every key below and separates them from existing translations.
    /// </summary>
    private const string PREFIX = @$"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(Screens)}.{nameof(PlayerStrings)}";
    /// <summary>
    /// "Initializing Loading label on Player screen"
    /// </summary>
    [Description(@"Initializing Loading label on Player screen")]
    public static LocalisableString InitLoading => new TranslatableString(getKey(@"InitLoading"), @"Initializing Loading...");

    /// <summary>
    /// "Loading Designboard label on Player screen"
    /// </summary>
    [Description(@"Loading Designboard label on Player screen")]
    public static LocalisableString LoadingDesignBoard => new TranslatableString(getKey(@"LoadingDesignBoard"), @"Loading Designboard...");

    /// <summary>
    /// "Loading Level label on Player screen"
    /// </summary>
    [Description(@"Loading Level label on Player screen")]
    public static LocalisableString LoadingLevel => new TranslatableString(getKey(@"LoadingLevel"), @"Loading Level...");

    /// <summary>
    /// "Skip Text label on Player screen"
    /// </summary>
    [Description(@"Skip Text label on Player screen")]
    public static LocalisableString SkipText => new TranslatableString(getKey(@"SkipText"), @"Skip intro by pressing Space");

    /// <summary>
    /// "Pause Header on Player screen"
    /// </summary>
    [Description(@"Pause Header on Player screen")]
    public static LocalisableString Paused => new TranslatableString(getKey(@"Paused"), @"Paused");

    /// <summary>
    /// "Pause Text on Player screen"
    /// </summary>
    [Description(@"Pause Text on Player screen")]
    public static LocalisableString PausedText => new TranslatableString(getKey(@"PausedText"), @"Your game is currently paused");

    /// <summary>
    /// "Pause Resume on Player screen"
    /// </summary>
    [Description(@"Pause Resume on Player screen")]
    public static LocalisableString EmptyMap => new TranslatableString(getKey(@"EmptyMap"), @"This map is empty, it cannot be played");

    /// <summary>
    /// "No Element on Every Line Alert on Player screen"
    /// </summary>
    [Description(@"No Element on Every Line Alert on Player screen")]
    public static LocalisableString TestNoElements => new TranslatableString(getKey(@"TestNoElements"), @"You need at least one element on both lines to test your map");

    /// <summary>
    /// "No Element on entering Error Alert on Player screen"
    /// </summary>
    [Description(@"No Element on entering Error Alert on Player screen")]
    public static LocalisableString NoElements => new TranslatableString(getKey(@"NoElements"), @"This map is not complete, it cannot be played");

    /// <summary>
    /// "Testing Auto Mode Enabled Alert on Player screen"
    /// </summary>
    [Description(@"Testing Auto Mode Enabled Alert on Player screen")]
    public static LocalisableString TestAutoPlaying => new TranslatableString(getKey(@"TestAutoPlaying"), @"Auto is now playing");

    /// <summary>
    /// "Testing Auto Mode Disabled Alert on Player screen"
    /// </summary>
    [Description(@"Testing Auto Mode Disabled Alert on Player screen")]
    public static LocalisableString TestUserPlaying => new TranslatableString(getKey(@"TestUserPlaying"), @"You are now playing");
    /// <summary>
    /// "Failed Label on Player screen, {0} being the time, {1} being the combo and {2} being the accuracy"
    /// </summary>
    [Description(@"Failed Label on Player screen, {0} being the time, {1} being the combo and {2} being the accuracy")]
    public static LocalisableString FailScreenText(string time, long combo, LocalisableString accuracy) => new TranslatableString(getKey(@"FailScreenText"), @"You lasted {0} with a maximum Combo of {1} and an accuracy of {2}", time, combo, accuracy);

    /// <summary>
    /// Produces keys of the form "&lt;prefix&gt;:&lt;item&gt;". For example, "Paused" becomes
    /// "...Screens.PlayerStrings:Paused". Two members given the same item would share one
    /// translation.
    /// </summary>
    private static string getKey(string item) => $@"{PREFIX}:{item}";
}
