#nullable disable

using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Static catalogue of plugin manager texts: taskbar tooltips, screen buttons, plugin status labels
/// and load-error notices. As in the other string classes, each read creates a new
/// TranslatableString from a fixed key and English fallback, and parameterised entries substitute
/// their argument into {0}; translations must keep that placeholder for the count to appear.
/// </summary>
public static class PluginManagerStrings
{
    /// <summary>
    /// Key prefix shared by every entry here; existing translation files are keyed on it, so it
    /// must not change even if the class moves to another namespace.
    /// </summary>
    private const string PREFIX = "NorlaRix.Game.Localisation.Strings.Modules.PluginManagerStrings";

    /// <summary>
    /// "Plugins"
    /// </summary>
    [Description("Tooltip on the plugins button in the taskbar")]
    public static LocalisableString Plugins => new TranslatableString(getKey(@"Plugins"), @"Plugins");

    /// <summary>
    /// "Manage plugins"
    /// </summary>
    [Description("Tooltip on the button to go to the manage plugins screen")]
    public static LocalisableString ManagePlugins => new TranslatableString(getKey(@"ManagePlugins"), @"Manage plugins");

    /// <summary>
    /// "Install and manage plugins for NorlaRix!"
    /// </summary>
    [Description("Tooltip Description on the button to go to the manage plugins screen")]
    public static LocalisableString ManagePluginsDesc => new TranslatableString(getKey(@"ManagePluginsDesc"), @"Install and manage plugins for NorlaRix!");

    /// <summary>
    /// "Plugin store"
    /// </summary>
    [Description("Tooltip on the button to go to the plugin store screen")]
    public static LocalisableString PluginStore => new TranslatableString(getKey(@"PluginStore"), @"Plugin store");

    /// <summary>
    /// "Browse and install plugins from the NorlaRix plugin store"
    /// </summary>
    [Description("Tooltip Description on the button to go to the plugin store screen")]
    public static LocalisableString PluginStoreDesc => new TranslatableString(getKey(@"PluginStoreDesc"), @"Browse and install plugins from the NorlaRix plugin store");

    /// <summary>
    /// "Open plugin folder"
    /// </summary>
    [Description("Tooltip on the button to go to open the plugin folder button")]
    public static LocalisableString OpenPluginFolder => new TranslatableString(getKey(@"OpenPluginFolder"), @"Open plugin folder");

    /// <summary>
    /// "Open the plugin folders with your default OS's Explorer"
    /// </summary>
    [Description("Tooltip Description on the button to go to open the plugin folder button")]
    public static LocalisableString OpenPluginFolderDesc => new TranslatableString(getKey(@"OpenPluginFolderDesc"), @"Open the plugin folders with your default OS's Explorer");

    /// <summary>
    /// "Close the plugin manager"
    /// </summary>
    [Description("Tooltip on the button to go to close the plugin manager")]
    public static LocalisableString CloseDesc => new TranslatableString(getKey(@"CloseDesc"), @"Close the plugin manager");

    /// <summary>
    /// "This file does not seems to be a plugin (not a .dll)"
    /// </summary>
    [Description("Notification error when the plugin manager fails to load because the file is not a plugin")]
    public static LocalisableString FileIsNotDll => new TranslatableString(getKey(@"FileIsNotDll"), @"This file does not seems to be a plugin (not a .dll)");

    /// <summary>
    /// "A file With the same name already exists in the plugin folder."
    /// </summary>
    [Description("Notification error when the plugin manager fails to load because a plugin with the same name exist in the plugin folder")]
    public static LocalisableString AlreadyExists => new TranslatableString(getKey(@"AlreadyExists"), @"A file With the same name already exists in the plugin folder.");

    /// <summary>
    /// "You currently have {0} plugins installed"
    /// </summary>
    [Description("Main taskbar tooltip description, {0} being the number of plugins installed")]
    public static LocalisableString TooltipDesc(int pluginCount) => new TranslatableString(getKey(@"TooltipDesc"), @"You currently have {0} plugins installed", pluginCount);

    /// <summary>
    /// "Enabled"
    /// </summary>
    [Description("Text status indicated the current status of a plugin, in that case Enabled")]
    public static LocalisableString Enabled => new TranslatableString(getKey(@"Enabled"), @"Enabled");

    /// <summary>
    /// "Disabled"
    /// </summary>
    [Description("Text status indicated the current status of a plugin, in that case Disabled")]
    public static LocalisableString Disabled => new TranslatableString(getKey(@"Disabled"), @"Disabled");

    /// <summary>
    /// "Rejected"
    /// </summary>
    [Description("Text status indicated the current status of a plugin, in that case Rejected")]
    public static LocalisableString Rejected => new TranslatableString(getKey(@"Rejected"), @"Rejected");

    /// <summary>
    /// "View on store"
    /// </summary>
    [Description("Text on button to view a plugin on store")]
    public static LocalisableString ViewOnStore => new TranslatableString(getKey(@"ViewOnStore"), @"View on store");

    /// <summary>
    /// "No description provided"
    /// </summary>
    [Description("Text on a plugin page when the plugin has not provided any description")]
    public static LocalisableString DescriptionNotProvided => new TranslatableString(getKey(@"DescriptionNotProvided"), @"No description provided");

    /// <summary>
    /// "Disable plugin"
    /// </summary>
    [Description("Text on button to disable a plugin")]
    public static LocalisableString DisablePlugin => new TranslatableString(getKey(@"DisablePlugin"), @"Disable plugin");

    /// <summary>
    /// "Enable plugin"
    /// </summary>
    [Description("Text on button to enable a plugin")]
    public static LocalisableString EnablePlugin => new TranslatableString(getKey(@"EnablePlugin"), @"Enable plugin");

    /// <summary>
    /// "Delete plugin"
    /// </summary>
    [Description("Text on button to delete a plugin")]
    public static LocalisableString DeletePlugin => new TranslatableString(getKey(@"DeletePlugin"), @"Delete plugin");

    /// <summary>
    /// "Press Shift to skip the confirmation prompt."
    /// </summary>
    [Description("Tooltip Desc on button to delete a plugin")]
    public static LocalisableString DeletePluginDesc => new TranslatableString(getKey(@"DeletePluginDesc"), @"Press Shift to skip the confirmation prompt.");

    /// <summary>
    /// "Plugin rejected"
    /// </summary>
    [Description("Status indicated the plugin has been rejected")]
    public static LocalisableString RejectedPlugin => new TranslatableString(getKey(@"RejectedPlugin"), @"Plugin rejected");

    /// <summary>
    /// Builds "PREFIX:key", for example
    /// "NorlaRix.Game.Localisation.Strings.Modules.PluginManagerStrings:TooltipDesc". Reusing a
    /// literal across two members would make them share one translation.
    /// </summary>
    private static string getKey(string key) => $"{PREFIX}:{key}";
}
