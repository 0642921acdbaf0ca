using Newtonsoft.Json;

namespace NorlaRix.Game.Models.Online.Api.Beatmaps;

/// <summary>
/// One file of a published set: its path relative to the set folder and the lower-case hex MD5
/// of its content.
/// </summary>
public class BeatmapAsset
{
    [JsonProperty("id")] public long ID { get; set; }

    [JsonProperty("file_path")] public string FilePath { get; set; }

    [JsonProperty("file_md5")] public string FileMD5 { get; set; }
}
