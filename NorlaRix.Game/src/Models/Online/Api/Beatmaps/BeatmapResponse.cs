using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api.Beatmaps;

/// <summary>
/// One published difficulty. Length is in milliseconds; Sensitivity and Health are on the 0 to
/// 10 scale of the beatmap file.
/// </summary>
public class BeatmapResponse
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("beatmapset_id")] public long BeatmapSetID { get; set; }

    [JsonProperty("difficulty_name")] public string DifficultyName { get; set; }

    [JsonProperty("difficulty_rating")] public double DifficultyRating { get; set; }

    [JsonProperty("sensitivity")] public float Sensitivity { get; set; }

    [JsonProperty("health")] public float Health { get; set; }

    [JsonProperty("length")] public double Length { get; set; }

    [JsonProperty("count_short")] public int CountShort { get; set; }

    [JsonProperty("count_long")] public int CountLong { get; set; }
}
