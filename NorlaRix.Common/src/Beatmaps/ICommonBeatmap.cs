/*
 * Contract shared by every beatmap format: a JSON-serialized version number and a migration type
 * kept out of JSON.
 */
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps;

public interface ICommonBeatmap
{
    [JsonProperty("version")]
    int Version { get; }

    [JsonIgnore]
    public Type? Migration { get; }
}
