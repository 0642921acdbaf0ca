/*
 * Holds version 1 of the beatmap format, mapping each property to a snake_case JSON key: song
 * metadata, asset file names, ids, health and sensitivity values, bookmarks, hit objects and
 * events. Required text fields start empty and optional asset files start null, so a missing key
 * leaves those defaults in place.
 */
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps.Migrations._1;

public class V1CommonBeatmap : ICommonBeatmap
{
    [JsonProperty("title")]
    public string Title { get; set; } = "";

    [JsonProperty("artist")]
    public string Artist { get; set; } = "";

    [JsonProperty("creator")]
    public string Creator { get; set; } = "";

    [JsonProperty("difficulty_name")]
    public string DifficultyName { get; set; } = "";

    [JsonProperty("audio_file")]
    public string AudioFile { get; set; } = "";

    [JsonProperty("preview")]
    public long Preview { get; set; }

    [JsonProperty("video")]
    public string? VideoFile { get; set; }

    [JsonProperty("background_file")]
    public string? BackgroundFile { get; set; }

    [JsonProperty("thumbnail_file")]
    public string? ThumbnailFile { get; set; }

    [JsonProperty("designboard_file")]
    public string? DesignboardFile { get; set; }

    /// <summary>
    /// Defaults to -1 rather than 0 when the JSON has no such key, and the set id below does the
    /// same.
    /// </summary>
    [JsonProperty("beatmap_id")]
    public long BeatmapId { get; set; } = -1;

    [JsonProperty("beatmap_set_id")]
    public long BeatmapSetId { get; set; } = -1;

    [JsonProperty("health")]
    public float Health { get; set; }

    [JsonProperty("sensitivity")]
    public float Sensitivity { get; set; }

    /// <summary>
    /// This property has no setter, so the list created here stays the object's only list for its
    /// whole lifetime.
    /// </summary>
    [JsonProperty("bookmarks")]
    public List<int> Bookmarks { get; }= new();

    [JsonProperty("hit_objects")]
    public List<HitObject> HitObjects { get; set; } = new();

    /// <summary>
    /// A custom converter reads and writes this list, not Newtonsoft's default handling.
    /// </summary>
    [JsonProperty("events")]
    [JsonConverter(typeof(EventJsonConverter))]
    public List<Event> Events { get; set; } = new();

    /// <summary>
    /// Always returns 1 and has no setter, so a version value read from JSON cannot change it.
    /// </summary>
    public int Version => 1;

    public Type? Migration => null;
}
