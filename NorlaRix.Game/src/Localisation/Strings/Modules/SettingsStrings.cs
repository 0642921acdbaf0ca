using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Localisation strings for <see cref="SettingsScreen" />
/// </summary>
public static class SettingsStrings
{
    /// <summary>
    /// This follows the same key scheme as the other string classes, so every key in this file
    /// starts with "Localisation.Strings.Modules.SettingsStrings:". The last segment keeps keys
    /// unique across classes. Both Welcome here and Welcome in WikiStrings stay distinct because
    /// the class name differs. Renaming this class or any namespace segment named in the prefix
    /// breaks lookups for every existing translation.
    /// </summary>
    private const string PREFIX = $@"{nameof(Localisation)}.{nameof(Strings)}.{nameof(Modules)}.{nameof(SettingsStrings)}";

    /// <summary>
    /// Each property passes its own nameof to this helper, so the key always matches the property
    /// name exactly. For example, FrameSync produces "...SettingsStrings:FrameSync" even though its
    /// English text reads "Frame Limiter". Translators see the key, not the English wording, so a
    /// rename of the property is a rename of the key.
    /// </summary>
    private static string GetKey(string item)
        => $@"{PREFIX}:{item}";

    /// <summary>Homepage button on the settings screen</summary>
    [Description(@"Homepage button on the settings screen")]
    public static LocalisableString Homepage { get; } = new TranslatableString(GetKey(nameof(Homepage)), @"Homepage");

    /// <summary>Graphics button on the settings screen</summary>
    [Description(@"Graphics button on the settings screen")]
    public static LocalisableString Graphics { get; } = new TranslatableString(GetKey(nameof(Graphics)), @"Graphics");

    /// <summary>Input button on the settings screen</summary>
    [Description(@"Input button on the settings screen")]
    public static LocalisableString Input { get; } = new TranslatableString(GetKey(nameof(Input)), @"Input");

    /// <summary>Audio button on the settings screen</summary>
    [Description(@"Audio button on the settings screen")]
    public static LocalisableString Audio { get; } = new TranslatableString(GetKey(nameof(Audio)), @"Audio");

    /// <summary>Main Tooltip on Settings Button on TaskBar</summary>
    [Description(@"Main Tooltip on Settings Button on TaskBar")]
    public static LocalisableString Tooltip { get; } = new TranslatableString(GetKey(nameof(Tooltip)), @"Settings");

    /// <summary>Main Tooltip Description on Settings Button on TaskBar</summary>
    [Description(@"Main Tooltip Description on Settings Button on TaskBar")]
    public static LocalisableString TooltipDesc { get; } = new TranslatableString(GetKey(nameof(TooltipDesc)), @"Setup NorlaRix as you like it");

    /// <summary>Volume Label on Audio Setting Screens</summary>
    [Description(@"Volume Label on Audio Setting Screens")]
    public static LocalisableString Volume { get; } = new TranslatableString(GetKey(nameof(Volume)), @"Volume");

    /// <summary>Volume Notice Label on Audio Setting Screens</summary>
    [Description(@"Volume Notice Label on Audio Setting Screens")]
    public static LocalisableString VolumeNotice { get; } = new TranslatableString(GetKey(nameof(VolumeNotice)), @"(Can be adjusted at any time with ALT + Mouse Wheel)");

    /// <summary>Offset Notice Label on Audio Setting Screens</summary>
    [Description(@"Offset Notice Label on Audio Setting Screens")]
    public static LocalisableString OffsetNotice { get; } = new TranslatableString(GetKey(nameof(OffsetNotice)), @"(Click on it then you can tap to the rythm to test your offset, must be done on a rightly timed map)");

    /// <summary>Reset Offset Button on Audio Setting Screens</summary>
    [Description(@"Reset Offset Button on Audio Setting Screens")]
    public static LocalisableString ResetOffset { get; } = new TranslatableString(GetKey(nameof(ResetOffset)), @"Reset offset");

    /// <summary>Show Indicator Button on Audio Settings Screens</summary>
    [Description(@"Show Indicator Button on Audio Settings Screens")]
    public static LocalisableString ShowIndicator { get; } = new TranslatableString(GetKey(nameof(ShowIndicator)), @"Show indicator");

    /// <summary>Gameplay Header on Input Settings Screens</summary>
    [Description(@"Gameplay Header on Input Settings Screens")]
    public static LocalisableString Gameplay { get; } = new TranslatableString(GetKey(nameof(Gameplay)), @"Gameplay");

    /// <summary>Upper Gameplay Keybinds Header on Input Settings Screens</summary>
    [Description(@"Upper Gameplay Keybinds Header on Input Settings Screens")]
    public static LocalisableString Upper { get; } = new TranslatableString(GetKey(nameof(Upper)), @"Upper");

    /// <summary>Lower Gameplay Keybinds Header on Input Settings Screens</summary>
    [Description(@"Lower Gameplay Keybinds Header on Input Settings Screens")]
    public static LocalisableString Lower { get; } = new TranslatableString(GetKey(nameof(Lower)), @"Lower");

    /// <summary>Window Mode Dropdown on Graphics Settings Screens</summary>
    [Description(@"Window Mode Dropdown on Graphics Settings Screens")]
    public static LocalisableString WindowMode { get; } = new TranslatableString(GetKey(nameof(WindowMode)), @"Window mode");

    /// <summary>Confine Mouse Mode Dropdown on Graphics Settings Screens</summary>
    [Description(@"Confine Mouse Mode Dropdown on Graphics Settings Screens")]
    public static LocalisableString ConfineMouseMode { get; } = new TranslatableString(GetKey(nameof(ConfineMouseMode)), @"Confine mouse mode");

    /// <summary>Frame Sync Dropdown on Graphics Settings Screens</summary>
    [Description(@"Frame Sync Dropdown on Graphics Settings Screens")]
    public static LocalisableString FrameSync { get; } = new TranslatableString(GetKey(nameof(FrameSync)), @"Frame Limiter");

    /// <summary>Renderer Dropdown on Graphics Settings Screens</summary>
    [Description(@"Renderer Dropdown on Graphics Settings Screens")]
    public static LocalisableString Renderer { get; } = new TranslatableString(GetKey(nameof(Renderer)), @"Renderer");

    /// <summary>Restart Required Confirmation Header on Graphics Settings Screens</summary>
    [Description(@"Restart Required Confirmation Header on Graphics Settings Screens")]
    public static LocalisableString RestartRequired { get; } = new TranslatableString(GetKey(nameof(RestartRequired)), @"Restart required");

    /// <summary>Restart Required Confirmation Message on Graphics Settings Screens</summary>
    [Description(@"Restart Required Confirmation Message on Graphics Settings Screens")]
    public static LocalisableString RestartRequiredMessage { get; } = new TranslatableString(GetKey(nameof(RestartRequiredMessage)), @"You must restart the game for this setting to change. Restart now ?");

    /// <summary>Use Shaders Toggle Label on Graphics Settings Screens</summary>
    [Description(@"Use Shaders Toggle Label on Graphics Settings Screens")]
    public static LocalisableString UseShaders { get; } = new TranslatableString(GetKey(nameof(UseShaders)), @"Use shaders");

    /// <summary>Show FPS Toggle Label on Graphics Settings Screens</summary>
    [Description(@"Show FPS Toggle Label on Graphics Settings Screens")]
    public static LocalisableString ShowFps { get; } = new TranslatableString(GetKey(nameof(ShowFps)), @"Show FPS");

    /// <summary>Use Video or DesignBoards Toggle Label on Graphics Settings Screens</summary>
    [Description(@"Use Video or DesignBoards Toggle Label on Graphics Settings Screens")]
    public static LocalisableString UseVideoDesign { get; } = new TranslatableString(GetKey(nameof(UseVideoDesign)), @"Use Video / DesignBoards");

    /// <summary>Server Availability for Storage Label on Homepage Settings Screens</summary>
    [Description(@"Server Availability for Storage Label on Homepage Settings Screens")]
    public static LocalisableString StorageStatus { get; } = new TranslatableString(GetKey(nameof(StorageStatus)), @"Server (Storage) Status");

    /// <summary>Server Availability for Online Label on Homepage Settings Screens</summary>
    [Description(@"Server Availability for Online Label on Homepage Settings Screens")]
    public static LocalisableString OnlineStatus { get; } = new TranslatableString(GetKey(nameof(OnlineStatus)), @"Server (Online) Status");

    /// <summary>Server Availability for Auth Label on Homepage Settings Screens</summary>
    [Description(@"Server Availability for Auth Label on Homepage Settings Screens")]
    public static LocalisableString AuthStatus { get; } = new TranslatableString(GetKey(nameof(AuthStatus)), @"Server (Auth) Status");

    /// <summary>Client Version Label on Homepage Settings Screens</summary>
    [Description(@"Client Version Label on Homepage Settings Screens")]
    public static LocalisableString ClientVersion { get; } = new TranslatableString(GetKey(nameof(ClientVersion)), @"NorlaRix's version");

    /// <summary>Discord Button on Homepage Settings Screens</summary>
    [Description(@"Discord Button on Homepage Settings Screens")]
    public static LocalisableString Discord { get; } = new TranslatableString(GetKey(nameof(Discord)), @"Join our discord server !");

    /// <summary>Update Policy label on Settings Screens</summary>
    [Description(@"Update Policy label on Settings Screens")]
    public static LocalisableString UpdatePolicy { get; } = new TranslatableString(GetKey(nameof(UpdatePolicy)), @"Update Policy");

    /// <summary>Folder Size Label on Homepage Settings Screens</summary>
    [Description(@"Folder Size Label on Homepage Settings Screens")]
    public static LocalisableString FolderSize { get; } = new TranslatableString(GetKey(nameof(FolderSize)), @"NorlaRix's Folder size");

    /// <summary>Available Space Label on Homepage Settings Screens</summary>
    [Description(@"Available Space Label on Homepage Settings Screens")]
    public static LocalisableString AvailableSpace { get; } = new TranslatableString(GetKey(nameof(AvailableSpace)), @"Available space");

    /// <summary>Number of maps available throughout the game, in setting screens</summary>
    [Description(@"Number of maps available throughout the game, in setting screens")]
    public static LocalisableString TotalMaps { get; } = new TranslatableString(GetKey(nameof(TotalMaps)), @"Total Maps");

    /// <summary>Number of sets available throughout the game, in setting screens</summary>
    [Description(@"Number of sets available throughout the game, in setting screens")]
    public static LocalisableString TotalSets { get; } = new TranslatableString(GetKey(nameof(TotalSets)), @"Total Sets");

    /// <summary>Language Label On Graphical Setting Screens</summary>
    [Description(@"Language Label On Graphical Setting Screens")]
    public static LocalisableString Language { get; } = new TranslatableString(GetKey(nameof(Language)), @"Language");

    /// <summary>Language Not Available Alert On Graphical Setting Screens</summary>
    [Description(@"Language Not Available Alert On Graphical Setting Screens")]
    public static LocalisableString LanguageNotAvailable { get; } = new TranslatableString(GetKey(nameof(LanguageNotAvailable)), @"Language not available");

    /// <summary>Explanation for selected Update Feed: Latest</summary>
    [Description(@"Explanation for selected Update Feed: Latest")]
    public static LocalisableString LatestUpdateFeedExplanation { get; } = new TranslatableString(GetKey(nameof(LatestUpdateFeedExplanation)), @"The game will always attempt to stay up to date and verify its integrity.");

    /// <summary>Explanation for selected Update Feed: Major</summary>
    [Description(@"Explanation for selected Update Feed: Major")]
    public static LocalisableString MajorUpdateFeedExplanation { get; } = new TranslatableString(GetKey(nameof(MajorUpdateFeedExplanation)), @"The game will only attempt to retrieve major or recommended updates and verify its integrity.");

    /// <summary>Explanation for selected Update Feed: Mandatory</summary>
    [Description(@"Explanation for selected Update Feed: Mandatory")]
    public static LocalisableString MandatoryUpdateFeedExplanation { get; } = new TranslatableString(GetKey(nameof(MandatoryUpdateFeedExplanation)), @"The game will only update when absolutely required to maintain online functionality, while still verifying its integrity.");

    /// <summary>Explanation for selected Update Feed: Disabled</summary>
    [Description(@"Explanation for selected Update Feed: Disabled")]
    public static LocalisableString DisabledUpdateFeedExplanation { get; } = new TranslatableString(GetKey(nameof(DisabledUpdateFeedExplanation)), @"NOT RECOMMENDED: the game will never attempt to update or verify its integrity, which may result in loss of online features.");

    /// <summary>Gameplay scrolling speed adjustments indicator in gameplay setting screens</summary>
    [Description(@"Gameplay scrolling speed adjustments indicator in gameplay setting screens")]
    public static LocalisableString TrackSpeed { get; } = new TranslatableString(GetKey(nameof(TrackSpeed)), @"Track Speed");

    /// <summary>Track Speed Notice Label on Gameplay Setting Screens</summary>
    [Description(@"Track Speed Notice Label on Gameplay Setting Screens")]
    public static LocalisableString TrackSpeedNotice { get; } = new TranslatableString(GetKey(nameof(TrackSpeedNotice)), @"(Can be adjusted at any time with F6 (-) and F7 (+))");

    /// <summary>Warning indicating in graphical setting page whenever the game is not in fullscreen</summary>
    [Description(@"Warning indicating in graphical setting page whenever the game is not in fullscreen")]
    public static LocalisableString NoFullScreenNotice { get; } = new TranslatableString(GetKey(nameof(NoFullScreenNotice)), @"Using ""Borderless"" or ""Windowed"" Slowers the game. Consider switching to ""FullScreen""");
}
