/*
 * Holds the game's shared colour palette as static properties, each building a fresh Colour4 on
 * every read. The greys derive from Background through Lighten and Darken, and the role groups
 * (performance, network status, relationships, difficulty) mostly reuse the base Primary,
 * Secondary and Tertiary families. Because the aliased entries read the base property, recolouring
 * a base colour also recolours every entry that refers to it.
 */
using osu.Framework.Graphics;

namespace NorlaRix.Game.Constants;

public static class GameColors
{
    /// <summary>
    /// The byte constructor maps 0–255 channels to 0–1, so this is a dark grey of 25 out of 255 on
    /// each channel.
    /// </summary>
    public static Colour4 Background => new Colour4(25, 25, 25, 255); // Main bg

    /// <summary>
    /// The five foregrounds are increasing lightenings of the same grey, so they run from darkest
    /// (Foreground1) to lightest (Foreground5).
    /// </summary>
    public static Colour4 Foreground1 => Background.Lighten(0.2f);
    public static Colour4 Foreground2 => Background.Lighten(0.35f);
    public static Colour4 Foreground3 => Background.Lighten(0.55f);
    public static Colour4 Foreground4 => Background.Lighten(0.65f);
    public static Colour4 Foreground5 => Background.Lighten(1f);

    public static Colour4 Primary => new Colour4(235, 64, 118, 255);
    public static Colour4 PrimarySubtle => new Colour4(245, 121, 160, 255);
    public static Colour4 PrimaryIntense => new Colour4(255, 15, 93, 255);

    public static Colour4 Secondary => new Colour4(255, 190, 61, 255);
    public static Colour4 SecondarySubtle => new Colour4(255, 214, 133, 255);
    public static Colour4 SecondaryIntense => new Colour4(255, 173, 10, 255);

    public static Colour4 Tertiary => new Colour4(24, 177, 219, 255);
    public static Colour4 TertiarySubtle => new Colour4(94, 208, 239, 255);
    public static Colour4 TertiaryIntense => new Colour4(13, 203, 255, 255);

    public static Colour4 DeltaGameplaySecondaryLow => new Colour4(255, 182, 93, 255);
    public static Colour4 DeltaGameplaySecondaryHigh => new Colour4(233, 255, 93, 255);

    #region Performance colors

    /// <summary>
    /// PerfectColor reads Secondary itself, so changing Secondary changes this judgement colour
    /// too.
    /// </summary>
    public static Colour4 PerfectColor => Secondary;
    public static Colour4 GoodColor => new Colour4(75, 219, 116, 255);
    public static Colour4 MehColor => new Colour4(170, 170, 255, 255);
    public static Colour4 MissColor => new Colour4(219, 75, 75, 255);

    #endregion

    #region PelmerelNetwork

    public static Colour4 OnlineColor => new Colour4(97, 255, 61, 255);
    /// <summary>
    /// AfkColor repeats Secondary's channel values as its own literal, so it does not follow later
    /// changes to Secondary.
    /// </summary>
    public static Colour4 AfkColor => new Colour4(255, 190, 61, 255);
    public static Colour4 DndColor => new Colour4(255, 61, 61, 255);
    /// <summary>
    /// Darkening the background makes offline users sit slightly below the main background rather
    /// than above it.
    /// </summary>
    public static Colour4 OfflineColor => Background.Darken(0.1f);

    /// <summary>
    /// FollowingColor tracks OnlineColor, so recolouring online status also shifts this shade.
    /// </summary>
    public static Colour4 FollowingColor => OnlineColor.Darken(0.5f);
    public static Colour4 FollowedColor => Tertiary;
    public static Colour4 FriendsColor => PrimarySubtle;

    #endregion

    #region Song Selection

    /// <summary>
    /// Each difficulty reads an existing palette entry except Normal, which has its own green
    /// literal.
    /// </summary>
    public static Colour4 DifficultyEasy => Tertiary;
    public static Colour4 DifficultyNormal => new Colour4(58, 208, 63, 255);
    public static Colour4 DifficultyHard => SecondaryIntense;
    public static Colour4 DifficultyInsane => Primary;

    #endregion

}
