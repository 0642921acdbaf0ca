using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Holds the main menu's translatable texts. Every member builds a new TranslatableString on each
/// access, so a changed translation shows up the next time the property is read.
/// </summary>
public static class MainMenuStrings
{
    /// <summary>
    /// Built from nameof so that renaming a namespace segment or the class changes every key with
    /// it. Existing translation files would then stop matching until their keys are renamed too.
    /// </summary>
    private const string PREFIX = @$"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(Screens)}.{nameof(MainMenuStrings)}";
    /// <summary>
    /// English fallback for IntroText. It is kept as a constant only because it is long, and the
    /// wording shown when no translation exists comes from here.
    /// </summary>
    private const string INTRO_STRING = @"This game is currently in an Alpha stage, if you encounter any bugs, please join the discord, (Available in the main page of the settings)";

    /// <summary>
    /// "The intro text of the game On Main Menu Screen"
    /// </summary>
    [Description(@"The intro text of the game On Main Menu Screen")]
    public static LocalisableString IntroText => new TranslatableString(getKey(@"IntroText"), INTRO_STRING);

    /// <summary>
    /// "Press Any Key Label Text On Main Menu Screen"
    /// </summary>
    [Description(@"Press Any Key Label Text On Main Menu Screen")]
    public static LocalisableString PressAnyKey => new TranslatableString(getKey(@"PressAnyKey"), @"Press any key to start");

    /// <summary>
    /// "Welcome Text Label On Main Menu Screen"
    /// </summary>
    [Description(@"Welcome Text Label On Main Menu Screen")]
    public static LocalisableString Welcome => new TranslatableString(getKey(@"Welcome"), @"Welcome !");

    /// <summary>
    /// "Tutorial Text Label On Main Menu Screen"
    /// </summary>
    [Description(@"Tutorial Text Label On Main Menu Screen")]
    public static LocalisableString TutorialText => new TranslatableString(getKey(@"TutorialText"), @"You seem new here, do you want to check out our tutorial level ?");

    /// <summary>
    /// "Tutorial Text Approve Button On Main Menu Screen"
    /// </summary>
    [Description(@"Tutorial Text Approve Button On Main Menu Screen")]
    public static LocalisableString TutorialApprove => new TranslatableString(getKey(@"TutorialApprove"), @"Yeah, i'm new, let's play the tutorial");

    /// <summary>
    /// "Tutorial Text Deny Button On Main Menu Screen"
    /// </summary>
    [Description(@"Tutorial Text Deny Button On Main Menu Screen")]
    public static LocalisableString TutorialDeny => new TranslatableString(getKey(@"TutorialDeny"), @"Nope, i'm good, let me into the game");

    /// <summary>
    /// "Tutorial Downloading Label On Main Menu Screen"
    /// </summary>
    [Description(@"Tutorial Downloading Label On Main Menu Screen")]
    public static LocalisableString TutorialDownloading => new TranslatableString(getKey(@"TutorialDownloading"), @"Be patient, we are downloading the tutorial level...");

    /// <summary>
    /// "Tutorial Download Failed Label On Main Menu Screen"
    /// </summary>
    [Description(@"Tutorial Download Failed Label On Main Menu Screen")]
    public static LocalisableString TutorialDownloadFailed => new TranslatableString(getKey(@"TutorialDownloadFailed"), @"Sorry we couldn't download the tutorial, you can download it later on the beatmap download screen, on top of the screen");

    /// <summary>
    /// "Download Beatmaps Alert On Main Menu Screen"
    /// </summary>
    [Description(@"Download Beatmaps Alert On Main Menu Screen")]
    public static LocalisableString NoBeatmapInstalled => new TranslatableString(getKey(@"NoBeatmapInstalled"), @"You don't have any beatmaps, please download some");

    /// <summary>
    /// "Now Playing Text On Main Menu Screen"
    /// </summary>
    [Description(@"Now Playing Text On Main Menu Screen")]
    public static LocalisableString NowPlaying => new TranslatableString(getKey(@"NowPlaying"), @"Now playing");

    /// <summary>
    /// Joins the class prefix and the item with a colon. For example, "NowPlaying" becomes
    /// "NorlaRix.Game.Localisation.Strings.Screens.MainMenuStrings:NowPlaying". Translation
    /// lookups match on this exact text, so item names must stay stable and be unique within the
    /// class.
    /// </summary>
    private static string getKey(string item) => $@"{PREFIX}:{item}";
}
