using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Holds the results screen's labels, the hitmap tooltips and the sub-judgement names. HitmapAhead
/// and HitmapBehind take the millisecond figure as a string that is already formatted, so its unit
/// and rounding are decided by the caller.
/// </summary>
public static class RankingStrings
{
    /// <summary>
    /// The prefix is derived with nameof, so moving or renaming this class silently changes every
    /// key and needs the translation resources renamed to match.
    /// </summary>
    private const string PREFIX = @$"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(Screens)}.{nameof(RankingStrings)}";

    /// <summary>
    /// "Mapper Label on Ranking Screen"
    /// </summary>
    [Description(@"Mapper Label on Ranking Screen")]
    public static LocalisableString MappedBy => new TranslatableString(getKey(@"MappedBy"), @"Mapped By");

    /// <summary>
    /// "Difficulty Label on Ranking Screen"
    /// </summary>
    [Description(@"Difficulty Label on Ranking Screen")]
    public static LocalisableString Difficulty => new TranslatableString(getKey(@"Difficulty"), @"Difficulty");

    /// <summary>
    /// "Played Label on Ranking Screen"
    /// </summary>
    [Description(@"Played Label on Ranking Screen")]
    public static LocalisableString PlayedBy => new TranslatableString(getKey(@"PlayedBy"), @"Played By");

    /// <summary>
    /// "Played Time Label on Ranking Screen"
    /// </summary>
    [Description(@"Played Time Label on Ranking Screen")]
    public static LocalisableString PlayedAt => new TranslatableString(getKey(@"PlayedAt"), @"Played At");

    /// <summary>
    /// "Average Performance Label on Ranking Screen"
    /// </summary>
    [Description(@"Average Performance Label on Ranking Screen")]
    public static LocalisableString AveragePerformance => new TranslatableString(getKey(@"AveragePerformance"), @"Average performances on map");

    /// <summary>
    /// "Performance Hitmap Label on Ranking Screen"
    /// </summary>
    [Description(@"Performance Hitmap Label on Ranking Screen")]
    public static LocalisableString PerformanceHitmap => new TranslatableString(getKey(@"PerformanceHitmap"), @"Performance hitmap");

    /// <summary>
    /// "Performance Hitmap Tooltip on Ranking Screen, indicating player has been ahead timing, {0} being MS ahead"
    /// </summary>
    [Description(@"Performance Hitmap Tooltip on Ranking Screen, indicating player has been ahead timing, {0} being MS ahead")]
    public static LocalisableString HitmapAhead(string ms) => new TranslatableString(getKey(@"HitmapAhead"), @"{0} Ahead", ms);

    /// <summary>
    /// "Performance Hitmap Tooltip on Ranking Screen, indicating player has been behind timing, {0} being MS behind"
    /// </summary>
    [Description(@"Performance Hitmap Tooltip on Ranking Screen, indicating player has been behind timing, {0} being MS behind")]
    public static LocalisableString HitmapBehind(string ms) => new TranslatableString(getKey(@"HitmapBehind"), @"{0} Behind", ms);

    /// <summary>
    /// "Advanced Tab Button on Ranking Screen"
    /// </summary>
    [Description(@"Advanced Tab Button on Ranking Screen")]
    public static LocalisableString AdvancedTab => new TranslatableString(getKey(@"AdvancedTab"), @"Advanced");

    /// <summary>
    /// "SubJudgement Perfect"
    /// </summary>
    [Description(@"SubJudgement Perfect")]
    public static LocalisableString SubStatPerfect => new TranslatableString(getKey(@"SubStatPerfect"), @"Perfect");

    /// <summary>
    /// "SubJudgement Good"
    /// </summary>
    [Description(@"SubJudgement Good")]
    public static LocalisableString SubStatGood => new TranslatableString(getKey(@"SubStatGood"), @"Good");

    /// <summary>
    /// "SubJudgement Meh"
    /// </summary>
    [Description(@"SubJudgement Meh")]
    public static LocalisableString SubStatMeh => new TranslatableString(getKey(@"SubStatMeh"), @"Meh");

    /// <summary>
    /// Each key is the class prefix, then a colon, then the item name. For example, "SubStatMeh"
    /// becomes "...Screens.RankingStrings:SubStatMeh". The item names below must stay unique.
    /// </summary>
    private static string getKey(string item) => $@"{PREFIX}:{item}";
}
