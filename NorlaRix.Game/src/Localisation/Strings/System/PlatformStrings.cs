/*
 * Holds the file picker's texts. Fixed labels, such as the quick access buttons, are shared
 * properties, while SelectFile, TargetOnly and ElementCount are methods that build a new
 * TranslatableString with their argument in {0} on each call.
 */
using System.ComponentModel;
using osu.Framework.Localisation;

// ReSharper disable once CheckNamespace
namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Localisable strings for NorlaRix platform features.
/// </summary>
public static class PlatformStrings
{
    /// <summary>
    /// Keys made here start with this text and a colon, so it must stay in step with where the
    /// translations are stored.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.PlatformStrings";

    /// <summary>
    /// File Picker
    /// </summary>
    [Description(@"Search In Directory Placeholder for file picker")]
    public static LocalisableString SearchInDirectory { get; } = new TranslatableString(getKey(@"SearchInDirectory"), @"Search in directory");

    /// <summary>
    /// Example: SelectFile("image") falls back to "Select image"; the type text is inserted
    /// unchanged and is not itself translated.
    /// </summary>
    [Description(@"Select File, {0} being the file")]
    public static LocalisableString SelectFile(string type) => new TranslatableString(getKey(@"SelectFile"), @"Select {0}", type);

    [Description(@"Select Button for file picker")]
    public static LocalisableString Select { get; } = new TranslatableString(getKey(@"Select"), @"Select");

    [Description(@"Show Only File Type, {0} being the file type")]
    public static LocalisableString TargetOnly(string type) => new TranslatableString(getKey(@"TargetOnly"), @"{0} only", type);

    /// <summary>
    /// Example: ElementCount(12) falls back to "12 elements"; the same text serves every count,
    /// including 0.
    /// </summary>
    [Description(@"Show File Count, {0} being the file count")]
    public static LocalisableString ElementCount(int fileCount) => new TranslatableString(getKey(@"ElementCount"), @"{0} elements", fileCount);

    /// <summary>
    /// The quick access labels from ThisPc to CurrentMap are only display names; the folders they
    /// lead to are not set here.
    /// </summary>
    [Description(@"This PC Quick Access Button for file picker")]
    public static LocalisableString ThisPc { get; } = new TranslatableString(getKey(@"ThisPc"), @"This PC");

    [Description(@"Desktop Quick Access Button for file picker")]
    public static LocalisableString Desktop { get; } = new TranslatableString(getKey(@"Desktop"), @"Desktop");

    [Description(@"User Quick Access Button for file picker")]
    public static LocalisableString User { get; } = new TranslatableString(getKey(@"User"), @"User");

    [Description(@"Pictures Quick Access Button for file picker")]
    public static LocalisableString Pictures { get; } = new TranslatableString(getKey(@"Pictures"), @"Pictures");

    [Description(@"Music Quick Access Button for file picker")]
    public static LocalisableString MyMusic { get; } = new TranslatableString(getKey(@"MyMusic"), @"My Music");

    [Description(@"Current Map Quick Access Button for file picker")]
    public static LocalisableString CurrentMap { get; } = new TranslatableString(getKey(@"CurrentMap"), @"Current map");

    [Description(@"File Not Found Error Label for file picker")]
    public static LocalisableString FileNotFoundError { get; } = new TranslatableString(getKey(@"FileNotFoundError"), @"This file does not exist");

    /// <summary>
    /// Builds "NorlaRix.Game.Localisation.Strings.System.PlatformStrings:" followed by the item
    /// name.
    /// </summary>
    private static string getKey(string item)
    {
        // Every initialiser and method above calls this with its own item name.
        return $@"{PREFIX}:{item}";
    }
}
