/*
 * Extends the shared beatmap model with client-side state: its owning set, check status, load
 * flag, rating and file name, none of which is serialized. Media paths are built from the set's
 * folder, and cloning goes through a JSON round trip.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Game.Enums;
using Newtonsoft.Json;
using System.IO;

namespace NorlaRix.Game.Models;

public class Beatmap : CommonBeatmap
{
    [JsonIgnore]
    public BeatmapSet Set { get; set; }

    [JsonIgnore]
    public MapStatus Status { get; set; } = MapStatus.ToCheck;

    [JsonIgnore]
    public bool Loaded { get; set; } = false;

    /// <summary>
    /// The three path properties return null when the file name is empty and read Set.SetPath
    /// otherwise, so Set must be assigned first.
    /// </summary>
    [JsonIgnore]
    public string BackgroundPath => string.IsNullOrEmpty(this.BackgroundFile) ? null : Path.Combine(this.Set.SetPath, this.BackgroundFile);

    [JsonIgnore]
    public string ThumbPath => string.IsNullOrEmpty(this.ThumbnailFile) ? null : Path.Combine(this.Set.SetPath, this.ThumbnailFile);

    [JsonIgnore]
    public string VideoPath => string.IsNullOrEmpty(this.VideoFile) ? null : Path.Combine(this.Set.SetPath, this.VideoFile);

    [JsonIgnore]
    public bool DesignPresent => !string.IsNullOrEmpty(this.DesignboardFile);

    [JsonIgnore]
    public double DiffRating { get; set; } = 0;

    [JsonIgnore]
    public string File {get; set;}

    /// <summary>
    /// The JSON round trip copies only serialized members, so in the clone Set, Status, Loaded,
    /// DiffRating and File are back at their defaults: null, ToCheck, false, 0 and null.
    /// </summary>
    public Beatmap Clone() => JsonConvert.DeserializeObject<Beatmap>(JsonConvert.SerializeObject(this));
}
