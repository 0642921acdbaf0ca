#nullable disable

using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Static catalogue of texts for the taskbar clock, login, user and battery modules. Methods taking
/// arguments fill the {0} placeholder in both the English default and the translated text, so every
/// translation must keep exactly one {0} where the value belongs.
/// </summary>
public static class ModulesStrings
{
    /// <summary>
    /// Fixed key prefix for this class; translations are stored under "PREFIX:Name", so changing it
    /// detaches all existing translations of these texts.
    /// </summary>
    private const string PREFIX = "NorlaRix.Game.Localisation.Strings.Modules.ModulesStrings";

    /// <summary>
    /// "no"
    /// </summary>
    [Description("None numerical discriminator, like 'no' new notifications")]
    public static LocalisableString None => new TranslatableString(getKey(@"None"), @"no");

    /// <summary>
    /// "Click to open notification center"
    /// </summary>
    [Description("Tooltip text for the clock, to invite to open the notification center")]
    public static LocalisableString OpenNotificationCenter => new TranslatableString(getKey(@"OpenNotificationCenter"), @"Click to open notification center");

    /// <summary>
    /// "Remember password"
    /// </summary>
    [Description("Text for the login streen, after the checkbox to remember password")]
    public static LocalisableString RememberPassword => new TranslatableString(getKey(@"RememberPassword"), @"Remember password");

    /// <summary>
    /// "Login"
    /// </summary>
    [Description("Text for the login streen, on the login button")]
    public static LocalisableString Login => new TranslatableString(getKey(@"Login"), @"Login");

    /// <summary>
    /// "Logout"
    /// </summary>
    [Description("Text for the login streen, on the logout button")]
    public static LocalisableString Logout => new TranslatableString(getKey(@"Logout"), @"Logout");

    /// <summary>
    /// "Register"
    /// </summary>
    [Description("Text for the login streen, on the register button")]
    public static LocalisableString Register => new TranslatableString(getKey(@"Register"), @"Register");

    /// <summary>
    /// "Register or Login and get access to all the features of NorlaRix!"
    /// </summary>
    [Description("Text around the login required feature, to notify the user it has to be logged in to use it")]
    public static LocalisableString UserModuleNotLoggedIn => new TranslatableString(getKey(@"UserModuleNotLoggedIn"), @"Register or Login and get access to all the features of NorlaRix!");

    /// <summary>
    /// "Welcome back, {0}!"
    /// </summary>
    [Description("Tooltip on the user login button, when the user is logged in")]
    public static LocalisableString UserModuleLoggedIn(string username) => new TranslatableString(getKey(@"UserModuleLoggedIn"), @"Welcome back, {0}!", username);

    /// <summary>
    /// "Your Battery is low, please plug in your device"
    /// </summary>
    [Description("Notification when the battery is low, asking the user to plug in the device.")]
    public static LocalisableString LowBatteryWarning => new TranslatableString(getKey(@"LowBatteryWarning"), @"Your Battery is low, please plug in your device");

    /// <summary>
    /// "Battery Level at {0}%"
    /// </summary>
    [Description("Battery status, {0} being the battery level")]
    public static LocalisableString BatteryStatus(double level) => new TranslatableString(getKey(@"BatteryStatus"), @"Battery Level at {0}%", level);

    /// <summary>
    /// "Your device has been unplugged, it may affect NorlaRix's performance"
    /// </summary>
    [Description("Notification when the device is unplugged, warning the user it may affect the performance of NorlaRix.")]
    public static LocalisableString BatteryUnpluggedWarning => new TranslatableString(getKey(@"BatteryUnpluggedWarning"), @"Your device has been unplugged, it may affect NorlaRix's performance");

    /// <summary>
    /// "you have {0} notifications"
    /// </summary>
    [Description("first part of the tooltip text for the clock, to indicate how many notifications the user has, {0} being the count of the notification")]
    public static LocalisableString ClockTooltipText(LocalisableString text) => new TranslatableString(getKey(@"ClockTooltipText"), @"you have {0} notifications", text);

    /// <summary>
    /// "and {0} tasks"
    /// </summary>
    [Description("second part of the tooltip text for the clock. Optionnal, only if the user has tasks, {0} being the count of the tasks")]
    public static LocalisableString TaskCount(int count) => new TranslatableString(getKey(@"TaskCount"), @"and {0} tasks", count);

    /// <summary>
    /// Produces keys such as
    /// "NorlaRix.Game.Localisation.Strings.Modules.ModulesStrings:BatteryStatus". The key literal,
    /// not the member name, is what translators' resources match against, so keep the literals
    /// stable when renaming members.
    /// </summary>
    private static string getKey(string key) => $"{PREFIX}:{key}";
}
