using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api.Beatmaps;

/// <summary>
/// A published beatmap set. The two asset IDs point at images fetched through
/// ApiUris.GetBeatmapAsset; they are null when the set has none.
/// </summary>
public class BeatmapSetResponse
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("user_id")] public string UserID { get; set; }

    [JsonProperty("title")] public string Title { get; set; }

    [JsonProperty("artist")] public string Artist { get; set; }

    [JsonProperty("background_asset_id")] public long? BackgroundAssetID { get; set; }

    [JsonProperty("thumbnail_asset_id")] public long? ThumbnailAssetID { get; set; }

    [JsonProperty("beatmaps")] public List<BeatmapResponse> Beatmaps { get; set; } = [];
}
