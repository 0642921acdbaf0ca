#nullable disable

using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Static catalogue of help-menu shortcut hints. Each property builds a new TranslatableString on
/// every read, so callers always get a fresh instance carrying its lookup key and English fallback.
/// Property names pair a screen (Editor, SongSelect, EditorSelect, MainScreen, Player) with the key
/// they describe, and "Empty" entries hold general advice rather than a key. Several entries share
/// identical English text but keep separate keys, so translators can word them differently per
/// screen; merging them would change the lookup keys already present in translation resources.
/// </summary>
public static class HelpMenuStrings
{
    /// <summary>
    /// Namespace-style prefix that makes these keys unique across all string classes. It must stay
    /// unchanged: every stored translation is looked up by "PREFIX:Name", so renaming the class or
    /// namespace without keeping this constant would orphan existing translations and silently fall
    /// back to English.
    /// </summary>
    private const string PREFIX = "NorlaRix.Game.Localisation.Strings.Modules.HelpMenuStrings";

    /// <summary>
    /// "This game contains Contextual menu, you can right-click on things links map to get more options"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectEmpty => new TranslatableString(getKey(@"SongSelectEmpty"), @"This game contains Contextual menu, you can right-click on things links map to get more options");

    /// <summary>
    /// "Play/Pause Track"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSpace => new TranslatableString(getKey(@"EditorSpace"), @"Play/Pause Track");

    /// <summary>
    /// "Move through the track"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorScroll => new TranslatableString(getKey(@"EditorScroll"), @"Move through the track");

    /// <summary>
    /// "Zoom tracks"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlScroll => new TranslatableString(getKey(@"EditorCtrlScroll"), @"Zoom tracks");

    /// <summary>
    /// "(Composer) Cycle through Beat Divisors"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorShiftScroll => new TranslatableString(getKey(@"EditorShiftScroll"), @"(Composer) Cycle through Beat Divisors");

    /// <summary>
    /// "(Composer) Select all Notes"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlA => new TranslatableString(getKey(@"EditorCtrlA"), @"(Composer) Select all Notes");

    /// <summary>
    /// "Save map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlS => new TranslatableString(getKey(@"EditorCtrlS"), @"Save map");

    /// <summary>
    /// "Cut Selection"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlX => new TranslatableString(getKey(@"EditorCtrlX"), @"Cut Selection");

    /// <summary>
    /// "Copy Selection"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlC => new TranslatableString(getKey(@"EditorCtrlC"), @"Copy Selection");

    /// <summary>
    /// "Paste Selection"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorCtrlV => new TranslatableString(getKey(@"EditorCtrlV"), @"Paste Selection");

    /// <summary>
    /// "(Composer) Compose mode"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorC => new TranslatableString(getKey(@"EditorC"), @"(Composer) Compose mode");

    /// <summary>
    /// "(Composer) Select mode"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorS => new TranslatableString(getKey(@"EditorS"), @"(Composer) Select mode");

    /// <summary>
    /// "(Design) Increase Text Box Value"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorUp => new TranslatableString(getKey(@"EditorUp"), @"(Design) Increase Text Box Value");

    /// <summary>
    /// "(Design) Decrease Text Box Value"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorDown => new TranslatableString(getKey(@"EditorDown"), @"(Design) Decrease Text Box Value");

    /// <summary>
    /// "(Design/Timing) Move 1 MS to the right (Shift to move 100ms)"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorRight => new TranslatableString(getKey(@"EditorRight"), @"(Design/Timing) Move 1 MS to the right (Shift to move 100ms)");

    /// <summary>
    /// "(Design/Timing) Move 1 MS to the left (Shift to move 100ms)"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorLeft => new TranslatableString(getKey(@"EditorLeft"), @"(Design/Timing) Move 1 MS to the left (Shift to move 100ms)");

    /// <summary>
    /// "(Design) Add new Keyframe"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorK => new TranslatableString(getKey(@"EditorK"), @"(Design) Add new Keyframe");

    /// <summary>
    /// "Delete noted by right-clicking them. You may also right click elements to get more options."
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorEmpty => new TranslatableString(getKey(@"EditorEmpty"), @"Delete noted by right-clicking them. You may also right click elements to get more options.");

    /// <summary>
    /// "On non-QWERTY layouts, the key positions for shortcuts remain the same."
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorWarn => new TranslatableString(getKey(@"EditorWarn"), @"On non-QWERTY layouts, the key positions for shortcuts remain the same.");

    /// <summary>
    /// "Previous Map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectLeft => new TranslatableString(getKey(@"SongSelectLeft"), @"Previous Map");

    /// <summary>
    /// "Next Map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectRight => new TranslatableString(getKey(@"SongSelectRight"), @"Next Map");

    /// <summary>
    /// "Previous Difficulty"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectUp => new TranslatableString(getKey(@"SongSelectUp"), @"Previous Difficulty");

    /// <summary>
    /// "Next Difficulty"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectDown => new TranslatableString(getKey(@"SongSelectDown"), @"Next Difficulty");

    /// <summary>
    /// "Select Random Song"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString SongSelectF2 => new TranslatableString(getKey(@"SongSelectF2"), @"Select Random Song");

    /// <summary>
    /// "Previous Map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectLeft => new TranslatableString(getKey(@"EditorSelectLeft"), @"Previous Map");

    /// <summary>
    /// "Next Map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectRight => new TranslatableString(getKey(@"EditorSelectRight"), @"Next Map");

    /// <summary>
    /// "Previous Difficulty"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectUp => new TranslatableString(getKey(@"EditorSelectUp"), @"Previous Difficulty");

    /// <summary>
    /// "Next Difficulty"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectDown => new TranslatableString(getKey(@"EditorSelectDown"), @"Next Difficulty");

    /// <summary>
    /// "Select Random Song"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectF2 => new TranslatableString(getKey(@"EditorSelectF2"), @"Select Random Song");

    /// <summary>
    /// "This game contains Contextual menu, you can right-click on things links map to get more options"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString EditorSelectEmpty => new TranslatableString(getKey(@"EditorSelectEmpty"), @"This game contains Contextual menu, you can right-click on things links map to get more options");

    /// <summary>
    /// "Play"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenP => new TranslatableString(getKey(@"MainScreenP"), @"Play");

    /// <summary>
    /// "Edit"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenE => new TranslatableString(getKey(@"MainScreenE"), @"Edit");

    /// <summary>
    /// "Previous song"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenF1 => new TranslatableString(getKey(@"MainScreenF1"), @"Previous song");

    /// <summary>
    /// "Pause/Unpause"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenF2 => new TranslatableString(getKey(@"MainScreenF2"), @"Pause/Unpause");

    /// <summary>
    /// "Play"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenF3 => new TranslatableString(getKey(@"MainScreenF3"), @"Play");

    /// <summary>
    /// "Stop"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenF4 => new TranslatableString(getKey(@"MainScreenF4"), @"Stop");

    /// <summary>
    /// "Next song"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenF5 => new TranslatableString(getKey(@"MainScreenF5"), @"Next song");

    /// <summary>
    /// "This game contains Contextual menu, you can right-click to see those options"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString MainScreenEmpty => new TranslatableString(getKey(@"MainScreenEmpty"), @"This game contains Contextual menu, you can right-click to see those options");

    /// <summary>
    /// "Restart Map"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString PlayerCtrlR => new TranslatableString(getKey(@"PlayerCtrlR"), @"Restart Map");

    /// <summary>
    /// "Skip intro"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString PlayerSpace => new TranslatableString(getKey(@"PlayerSpace"), @"Skip intro");

    /// <summary>
    /// "(While testing from Editor) Toggle Auto"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString PlayerTab => new TranslatableString(getKey(@"PlayerTab"), @"(While testing from Editor) Toggle Auto");

    /// <summary>
    /// "Toggle Taskbar"
    /// </summary>
    [Description("Short Description of a keybind, present on help menu on taskbar")]
    public static LocalisableString ToggleTaskBar => new TranslatableString(getKey(@"ToggleTaskBar"), @"Toggle Taskbar");

    /// <summary>
    /// Joins prefix and name with a colon, for example
    /// "NorlaRix.Game.Localisation.Strings.Modules.HelpMenuStrings:EditorSpace". The name passed
    /// in is the translation key, not the property name, so renaming a property is harmless but
    /// changing the literal breaks every translation of that entry. Two properties passing the same
    /// literal would share one translation.
    /// </summary>
    private static string getKey(string key) => $"{PREFIX}:{key}";
}
