/*
 * Holds the score-submission texts. CantSubmitRetry builds a new TranslatableString on each call
 * with the wait text in {0}, so CantSubmitRetry("5 minutes") falls back to "Score Could not be
 * submitted, retrying in 5 minutes". NoMapForScore is a shared property.
 */
using System.ComponentModel;
using osu.Framework.Localisation;

// ReSharper disable once CheckNamespace
namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Localisable strings for NorlaRix score management.
/// </summary>
public static class ScoreManagerStrings
{
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.ScoreManagerStrings";

    // Score Errors
    [Description(@"Score Error Message when submit did not work, {0} being the time in munutes before retry")]
    public static LocalisableString CantSubmitRetry(string inMinutes) => new TranslatableString(getKey(@"CantSubmitRetry"), @"Score Could not be submitted, retrying in {0}", inMinutes);

    [Description(@"Score Error Message when user don't have map for score")]
    public static LocalisableString NoMapForScore { get; } = new TranslatableString(getKey(@"NoMapForScore"), @"You don't have the beatmap for this score");

    /// <summary>
    /// Joins PREFIX and the item with a colon, so NoMapForScore's key is PREFIX followed by
    /// ":NoMapForScore".
    /// </summary>
    private static string getKey(string item)
    {
        return $@"{PREFIX}:{item}";
    }
}
