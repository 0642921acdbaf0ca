/*
 * Maps one score entry of the online service's JSON onto a plain object through Newtonsoft's
 * JsonProperty names, so each snake_case key must match the service's field exactly. A key missing
 * from the body leaves its property at the type default (0, false or null).
 */
using System;
using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api;

/// <summary>
/// One score as the online service returns it. Status 2 is a completed, ranked play (see
/// Extensions.GetOnlineScoreRank); Mods holds the Mods flags as a number.
/// </summary>
public class ScoreResponse
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("beatmap_id")] public long BeatmapID { get; set; }

    /// <summary>
    /// A string, like User.ID, so it can be compared with an account's ID directly.
    /// </summary>
    [JsonProperty("user_id")] public string UserID { get; set; }

    [JsonProperty("user_name")] public string UserName { get; set; }

    [JsonProperty("score")] public long ScoreValue { get; set; }

    [JsonProperty("accuracy")] public float Accuracy { get; set; }

    [JsonProperty("max_combo")] public int MaxCombo { get; set; }

    [JsonProperty("full_combo")] public bool FullCombo { get; set; }

    /// <summary>
    /// Casting to Mods gives the flags back; bits that no Mods member names stay set in the cast
    /// value.
    /// </summary>
    [JsonProperty("mods")] public int Mods { get; set; }

    [JsonProperty("count_flawless")] public int CountFlawless { get; set; }

    [JsonProperty("count_perfect")] public int CountPerfect { get; set; }

    [JsonProperty("count_great")] public int CountGreat { get; set; }

    [JsonProperty("count_fair")] public int CountFair { get; set; }

    [JsonProperty("count_poor")] public int CountPoor { get; set; }

    [JsonProperty("count_miss")] public int CountMiss { get; set; }

    [JsonProperty("status")] public int Status { get; set; }

    [JsonProperty("created_at")] public DateTime CreatedAt { get; set; }
}
