using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Holds the texts for the first-run setup screen's buttons and sections. Some fallbacks contain
/// newlines, and these are either kept or flattened depending on the member.
/// </summary>
public static class SetupStrings
{
    /// <summary>
    /// Every key below depends on this exact namespace and class path. Any rename breaks the match
    /// with existing translations.
    /// </summary>
    private const string PREFIX = @$"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(Screens)}.{nameof(SetupStrings)}";
    /// <summary>
    /// Fallback for ChooseLanguage. The embedded "\n" puts the language prompt on its own line
    /// wherever the text is rendered with line breaks honoured.
    /// </summary>
    private const string WELCOME_MESSAGE = "Welcome to NorlaRix ! This screen is here to help you setup the game. First of all.\nSelect your language";

    /// <summary>
    /// Fallback for Volume. It is kept as a constant only because of its length.
    /// </summary>
    private const string VOLUME_MESSAGE = "Control the volume effortlessly with your mouse scroll. Simply press Alt to adjust the volume instead of scrolling through content.";

    /// <summary>
    /// "Skip Setup Button on Setup Screen UI"
    /// </summary>
    [Description(@"Skip Setup Button on Setup Screen UI")]
    public static LocalisableString Skip => new TranslatableString(getKey(@"Skip"), @"Skip Setup");

    /// <summary>
    /// "Previous Button on Setup Screen UI"
    /// </summary>
    [Description(@"Previous Button on Setup Screen UI")]
    public static LocalisableString Previous => new TranslatableString(getKey(@"Previous"), @"Previous");

    /// <summary>
    /// "Next Button on Setup Screen UI"
    /// </summary>
    [Description(@"Next Button on Setup Screen UI")]
    public static LocalisableString Next => new TranslatableString(getKey(@"Next"), @"Next");

    /// <summary>
    /// "Finish Button on Setup Screen UI"
    /// </summary>
    [Description(@"Finish Button on Setup Screen UI")]
    public static LocalisableString Finish => new TranslatableString(getKey(@"Finish"), @"Finish");

    /// <summary>
    /// "Welcome Message on Language Section of Setup Screen UI"
    /// </summary>
    [Description(@"Welcome Message on Language Section of Setup Screen UI")]
    public static LocalisableString ChooseLanguage => new TranslatableString(getKey(@"ChooseLanguage"), WELCOME_MESSAGE);

    /// <summary>
    /// "Volume Message on Volume Section of Setup Screen UI"
    /// </summary>
    [Description(@"Volume Message on Volume Section of Setup Screen UI")]
    public static LocalisableString Volume => new TranslatableString(getKey(@"Volume"), VOLUME_MESSAGE);

    /// <summary>
    /// "Volume Title on Volume Section of Setup Screen UI"
    /// </summary>
    [Description(@"Volume Title on Volume Section of Setup Screen UI")]
    public static LocalisableString VolumeTitle => new TranslatableString(getKey(@"VolumeTitle"), @"Setup your volume");

    /// <summary>
    /// "Install Tutorial Prompt on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Install Tutorial Prompt on Tutorial Section of Setup Screen UI")]
    public static LocalisableString InstallTutorialPrompt => new TranslatableString(getKey(@"InstallTutorialPrompt"), @"To get the hang of NorlaRix, feel free to check out this tutorial.");

    /// <summary>
    /// "Install Tutorial Tooltip on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Install Tutorial Tooltip on Tutorial Section of Setup Screen UI")]
    public static LocalisableString InstallTutorialTooltip => new TranslatableString(getKey(@"InstallTutorialTooltip"), @"Click here to install the tutorial.");

    /// <summary>
    /// "Install Bundle Tooltip on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Install Bundle Tooltip on Tutorial Section of Setup Screen UI")]
    public static LocalisableString InstallBundleTooltip => new TranslatableString(getKey(@"InstallBundleTooltip"), @"Here is a few songs to get you started. Click here to install them.");

    /// <summary>
    /// "Install Tutorial tooltip when already downloaded on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Install Tutorial tooltip when already downloaded on Tutorial Section of Setup Screen UI")]
    public static LocalisableString InstallTutorialInstalled => new TranslatableString(getKey(@"InstallTutorialInstalled"), @"The tutorial is already installed.");

    /// <summary>
    /// "Install Bundle tooltip when already downloaded on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Install Bundle tooltip when already downloaded on Tutorial Section of Setup Screen UI")]
    public static LocalisableString InstallBundleInstalled => new TranslatableString(getKey(@"InstallBundleInstalled"), @"You possess all the songs from the bundle.");

    /// <summary>
    /// "Get how to get new map text on Tutorial Section of Setup Screen UI"
    /// </summary>
    [Description(@"Get how to get new map text on Tutorial Section of Setup Screen UI")]
    public static LocalisableString GetNewMaps => new TranslatableString(getKey(@"GetNewMaps"), @"you can get new maps from the community on the menu present at the top of your screen.");

    /// <summary>
    /// "Title of the Help Section of Setup Screen UI"
    /// </summary>
    [Description(@"Title of the Help Section of Setup Screen UI")]
    public static LocalisableString HelpMenuTitle => new TranslatableString(getKey(@"HelpMenuTitle"), @"Can't remember KeyBinds ?");

    /// <summary>
    /// "Help Menu Text on the Help Section of Setup Screen UI"
    /// </summary>
    [Description(@"Help Menu Text on the Help Section of Setup Screen UI")]
    public static LocalisableString HelpMenuDesc => new TranslatableString(getKey(@"HelpMenuDesc"), "Your default Game KeyBinds are displayed D,F,J,K.\nYou can also change them in the settings menu.\nThey are also accessible anywhere in the game under the \"?\" Icon on your taskbar.".Replace("\n", " "));

    /// <summary>
    /// "Online tutorial title on Online section of Setup Screen"
    /// </summary>
    [Description(@"Online tutorial title on Online section of Setup Screen")]
    public static LocalisableString OnlineTutorialTitle => new TranslatableString(getKey(@"OnlineTutorialTitle"), @"Get all online features !");

    /// <summary>
    /// "Online tutorial desc on Online section of Setup Screen"
    /// </summary>
    [Description(@"Online tutorial desc on Online section of Setup Screen")]
    public static LocalisableString OnlineTutorialDesc => new TranslatableString(getKey(@"OnlineTutorialDesc"), "Login / Register to get access to all online features.\n\nYou can publish scores on the leaderboards, interract with other players and much more !");

    /// <summary>
    /// "Download Tutorial button label on Tutorial Section of Setup Screen"
    /// </summary>
    [Description(@"Download Tutorial button label on Tutorial Section of Setup Screen")]
    public static LocalisableString DownloadTutorial => new TranslatableString(getKey(@"DownloadTutorial"), @"Download Tutorial");

    /// <summary>
    /// "Download Bundle button label on Tutorial Section of Setup Screen"
    /// </summary>
    [Description(@"Download Bundle button label on Tutorial Section of Setup Screen")]
    public static LocalisableString DownloadBundle => new TranslatableString(getKey(@"DownloadBundle"), @"Download Bundle");

    /// <summary>
    /// Combines the prefix and the item with a colon. For example, "Next" becomes
    /// "...Screens.SetupStrings:Next". Changing an item string orphans its existing translations.
    /// </summary>
    private static string getKey(string item) => $@"{PREFIX}:{item}";
}
