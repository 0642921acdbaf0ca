using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Localisation strings for <see cref="WikiScreen" />
/// </summary>
public static class WikiStrings
{
    /// <summary>
    /// The prefix ends in WikiStrings, which keeps these keys separate from RegisterFormStrings
    /// even where property names collide, such as Welcome. Renaming this class or any namespace
    /// segment changes every key in the file and orphans existing translations.
    /// </summary>
    private const string PREFIX = $@"{nameof(Localisation)}.{nameof(Strings)}.{nameof(Modules)}.{nameof(WikiStrings)}";

    /// <summary>
    /// The helper forms the key as "PREFIX:item". Because LoadingError is a method rather than a
    /// property, nameof(LoadingError) still yields the bare name "LoadingError", so its key stays
    /// stable regardless of the argument passed in.
    /// </summary>
    private static string GetKey(string item)
        => $@"{PREFIX}:{item}";

    /// <summary>
    /// The fallback text is a regular string rather than a verbatim one, so each \n is a real line
    /// break inside the text. Lines end with a trailing space before the break, so the break, not
    /// the space, separates them on screen. If this is edited in place, any carriage returns that
    /// creep in are stripped where the property is built below.
    /// </summary>
    private const string HOME_DESC = "This Wiki is your ultimate resource for everything related to NorlaRix, \nWhether you're a seasoned expert or a newcomer to the game, \nthis Wiki has everything you need to know in NorlaRix.\n\nInside, you'll find detailed information on all aspects of the game, \nfrom the basic way to play the game, to the different ways to challenge yourself. \nYou can browse the menu on the left to explore the entire Wiki \nand find the information you need.\nHere what you could find here";

    /// <summary>Homepage Label on the Wiki screen</summary>
    [Description(@"Homepage Label on the Wiki screen")]
    public static LocalisableString HomeDesc { get; } = new TranslatableString(GetKey(nameof(HomeDesc)), HOME_DESC.Replace("\r", ""));

    /// <summary>Wiki Tooltip for Button on TaskBar</summary>
    [Description(@"Wiki Tooltip for Button on TaskBar")]
    public static LocalisableString Wiki { get; } = new TranslatableString(GetKey(nameof(Wiki)), @"Wiki");

    /// <summary>Wiki Tooltip Description for Button on TaskBar</summary>
    [Description(@"Wiki Tooltip Description for Button on TaskBar")]
    public static LocalisableString WikiDesc { get; } = new TranslatableString(GetKey(nameof(WikiDesc)), @"Want to know more about a feature? Check out the wiki!");

    /// <summary>Main Header on the Wiki screen</summary>
    [Description(@"Main Header on the Wiki screen")]
    public static LocalisableString Welcome { get; } = new TranslatableString(GetKey(nameof(Welcome)), @"Welcome to the NorlaRix Wiki!");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString UseGame { get; } = new TranslatableString(GetKey(nameof(UseGame)), @"Want to know how to use the game ?");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString HowToPlay { get; } = new TranslatableString(GetKey(nameof(HowToPlay)), @"How to play");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString DownloadMaps { get; } = new TranslatableString(GetKey(nameof(DownloadMaps)), @"Download maps");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString MakeAMap { get; } = new TranslatableString(GetKey(nameof(MakeAMap)), @"Make a map");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString ChatWithPeople { get; } = new TranslatableString(GetKey(nameof(ChatWithPeople)), @"Chat with people");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString Develop { get; } = new TranslatableString(GetKey(nameof(Develop)), @"Want to develop for the game ?");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString UseTheSDK { get; } = new TranslatableString(GetKey(nameof(UseTheSDK)), @"Use the SDK");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString ApiReferences { get; } = new TranslatableString(GetKey(nameof(ApiReferences)), @"API references");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString CreateBotUser { get; } = new TranslatableString(GetKey(nameof(CreateBotUser)), @"Create a bot user");

    /// <summary>Quick access label on the Wiki screen</summary>
    [Description(@"Quick access label on the Wiki screen")]
    public static LocalisableString ThirdPartyTerms { get; } = new TranslatableString(GetKey(nameof(ThirdPartyTerms)), @"Third-party terms");

    /// <summary>Error Label on the Wiki screen, {0} being the faulting page url</summary>
    [Description(@"Error Label on the Wiki screen, {0} being the faulting page url")]
    public static LocalisableString LoadingError(string reason)
        => new TranslatableString(GetKey(nameof(LoadingError)), "Error while loading the wiki: {0}\n Click to retry.", reason);

    /// <summary>Error Label on the Wiki screen</summary>
    [Description(@"Error Label on the Wiki screen")]
    public static LocalisableString PageError { get; } = new TranslatableString(GetKey(nameof(PageError)), @"Could not open the page");
}
