/*
 * Holds one played score as plain settable properties with no logic of their own: the beatmap, the
 * player and mapper, points, accuracy, combo, mods, hit counts and play time.
 */
using System;

namespace NorlaRix.Game.Models.Online;

/// <summary>
/// A score as the profile view maps it from the server's loosely typed score record.
/// </summary>
public class OnlineScore
{
    public int BeatmapID { get; set; }
    public int BeatmapSetID { get; set; }
    public string BeatmapArtist { get; set; }
    public string BeatmapTitle { get; set; }
    public string BeatmapDiff { get; set; }
    /// <summary>
    /// A number here, while User.ID is a string, so matching a score to a User needs a conversion.
    /// </summary>
    public long UserID { get; set; }
    public string Username { get; set; }
    public long MapperID { get; set; }
    public string MapperUsername { get; set; }
    public long Scorepts { get; set; }
    public float Accuracy { get; set; }
    public int MaxCombo { get; set; }
    public bool FullCombo { get; set; }
    public int Mods { get; set; }
    public int TotalPerfect { get; set; }
    public int TotalGood { get; set; }
    public int TotalMeh { get; set; }
    public int TotalMiss { get; set; }
    public DateTimeOffset PlayTime { get; set; }
    public int Completed { get; set; }
}
