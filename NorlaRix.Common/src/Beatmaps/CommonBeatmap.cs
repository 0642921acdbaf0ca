using NorlaRix.Common.Beatmaps.Migrations._1;
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps;

/// <summary>
/// The current chart: the version 1 JSON format, with the file's hash and the events by kind.
/// </summary>
public class CommonBeatmap : V1CommonBeatmap
{
    /// <summary>
    /// Hash of the chart file on disk; local state, never written into the file itself.
    /// </summary>
    [JsonIgnore]
    public string BeatmapMD5 { get; set; }

    public IEnumerable<BPMChange> GetBPMChanges() => Events.OfType<BPMChange>().OrderBy(x => x.StartTime);

    public IEnumerable<Fever> GetFevers() => Events.OfType<Fever>().OrderBy(x => x.StartTime);

    public IEnumerable<SpeedChange> GetSpeedChanges() => Events.OfType<SpeedChange>().OrderBy(x => x.StartTime);
}
