/*
 * Describes the beatmap text file as the object graph that BeatmapParser reads and writes: three
 * key-value sections plus four sections of raw lines. Attribute arguments are the exact section
 * and key names in the file. Serialize omits null sections and null values, while non-nullable
 * numbers such as BPM and AudioPreviewTime are always written, as 0 when unset.
 */
using System.Text.Json.Serialization;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Parsers;

namespace NorlaRix.Common;

/// <summary>
/// The required modifier only binds object initializers; Deserialize builds instances by
/// reflection, so a file lacking a Metadata section leaves Metadata null.
/// </summary>
public class Beatmap
{
    [BeatmapHeader("Metadata")]
    public required Metadata Metadata { get; set; }
    [BeatmapHeader("Properties")]
    public required Properties Properties { get; set; }
    [BeatmapHeader("Assets")]
    public required Assets Assets { get; set; }
    /// <summary>
    /// Raw-line sections stay null when absent from the file and are then left out on write.
    /// </summary>
    [BeatmapHeader("KeyMode4", AllowAnyLines = true)]
    public string[]? KeyMode4 { get; set; } = null;
    [BeatmapHeader("KeyMode5", AllowAnyLines = true)]
    public string[]? KeyMode5 { get; set; } = null;
    [BeatmapHeader("KeyMode6", AllowAnyLines = true)]
    public string[]? KeyMode6 { get; set; } = null;
    [BeatmapHeader("Events", AllowAnyLines = true)]
    public string[]? Events { get; set; } = null;
}
public class Metadata
{
    [BeatmapProperty("Format")]
    public required int Format { set; get; }
    [BeatmapProperty("Artist")]
    public required string Artist { set; get; }
    [BeatmapProperty("Title")]
    public required string Title { set; get; }
    [BeatmapProperty("Creator")]
    public required string Creator { set; get; }
    [BeatmapProperty("Difficulty")]
    public required string Difficulty { set; get; }
    [BeatmapProperty("Source")]
    public string? Source { set; get; } = null;
    [BeatmapProperty("Tags")]
    public string? Tags { set; get; } = null;
    [BeatmapProperty("BPM")]
    public int BPM { set; get; } = 0;
    [BeatmapProperty("AudioPreviewTime")]
    public int AudioPreviewTime { set; get; } = 0;
}
public class Properties
{
    [BeatmapProperty("Gravity")]
    public int? Gravity { set; get; }
    [BeatmapProperty("ObjectSpeed")]
    public float? ObjectSpeed { set; get; }
    [BeatmapProperty("AllowedMods")]
    public int? AllowedMods { set;get; } = null;
}
public class Assets
{
    [BeatmapProperty("GameplayBackgroundPath")]
    public string? GameplayBackgroundPath { set; get; } = null;
    [BeatmapProperty("SongPath")]
    public required string SongPath { set; get; }
    [BeatmapProperty("CoverPath")]
    public string? CoverPath { set; get; } = null;
    [BeatmapProperty("PreviewPath")]
    public string? PreviewPath { set; get; } = null;
}
