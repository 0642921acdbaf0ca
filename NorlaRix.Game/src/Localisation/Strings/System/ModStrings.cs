/*
 * Holds the mod descriptions, mod category labels and score multiplier label as shared
 * LocalisableString properties, each a TranslatableString built once from a getKey key and an
 * English fallback; the class has no parameterised members.
 */
using System.ComponentModel;
using osu.Framework.Localisation;

// ReSharper disable once CheckNamespace
namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Localisable strings for NorlaRix mods.
/// </summary>
public static class ModStrings
{
    /// <summary>
    /// Keys here are this prefix, a colon and the item name, so this text must match the class's
    /// place in the translation resources.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.ModStrings";

    /// <summary>
    /// Mod Descriptions
    /// </summary>
    [Description(@"No Mod Mod Description")]
    public static LocalisableString NoModDesc { get; } = new TranslatableString(getKey(@"NoModDesc"), @"Enjoy vanilla experience of NorlaRix");

    /// <summary>
    /// Each description's item name ends in Desc, so its key differs from the category keys further
    /// down.
    /// </summary>
    [Description(@"Slow Motion Mod Description")]
    public static LocalisableString SlowMoDesc { get; } = new TranslatableString(getKey(@"SlowMoDesc"), @"Slow down the game to a crawl");

    [Description(@"No Miss Mod Description")]
    public static LocalisableString NoMissDesc { get; } = new TranslatableString(getKey(@"NoMissDesc"), @"If you miss, Game Over");

    [Description(@"Speedrun Mod Description")]
    public static LocalisableString SpeedrunDesc { get; } = new TranslatableString(getKey(@"SpeedrunDesc"), @"Speed up the game to a frenzy");

    [Description(@"Mirror Mod Description")]
    public static LocalisableString MirrorDesc { get; } = new TranslatableString(getKey(@"MirrorDesc"), @"Mirror the notes direction, what's was from the left now comes from the right");

    [Description(@"Hidden Mod Description")]
    public static LocalisableString HiddenDesc { get; } = new TranslatableString(getKey(@"HiddenDesc"), @"Notes will fade out, making it harder to see");

    [Description(@"Auto Mod Description")]
    public static LocalisableString AutoDesc { get; } = new TranslatableString(getKey(@"AutoDesc"), @"Watch the game play itself");

    [Description(@"Cinematic Mod Description")]
    public static LocalisableString CinematicDesc { get; } = new TranslatableString(getKey(@"CinematicDesc"), @"Watch the beautiful works of DesignBoarders or video editor, without playing");

    /// <summary>
    /// Mod Categories
    /// </summary>
    [Description(@"Easier Mod Category Label")]
    public static LocalisableString Easier { get; } = new TranslatableString(getKey(@"Easier"), @"Easier");

    [Description(@"Harder Mod Category Label")]
    public static LocalisableString Harder { get; } = new TranslatableString(getKey(@"Harder"), @"Harder");

    /// <summary>
    /// The key is Spectate, taken from the item name passed to getKey; the attribute text has no
    /// effect on it.
    /// </summary>
    [Description(@"Visual Mod Category Label")]
    public static LocalisableString Spectate { get; } = new TranslatableString(getKey(@"Spectate"), @"Spectate");

    /// <summary>
    /// This is a single fallback text for a mod that has no description of its own; the class does
    /// not decide when it is used, which is left to whoever reads it.
    /// </summary>
    [Description(@"No Desc Error")]
    public static LocalisableString NoDescError { get; } = new TranslatableString(getKey(@"NoDescError"), @"This mod does not have a description, please contact a dev");

    /// <summary>
    /// Score Mod Bonus
    /// </summary>
    [Description(@"Score Multiplier Label")]
    public static LocalisableString ScoreMultiplier { get; } = new TranslatableString(getKey(@"ScoreMultiplier"), @"Score Multiplier");

    /// <summary>
    /// Produces keys of the form "NorlaRix.Game.Localisation.Strings.System.ModStrings:Easier".
    /// </summary>
    private static string getKey(string item)
    {
        // Static property initialisers call this while the class is being set up; PREFIX is a
        // constant, so it already holds its value at that point.
        return $@"{PREFIX}:{item}";
    }
}
