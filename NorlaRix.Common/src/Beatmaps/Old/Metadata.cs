/*
 * Holds a beatmap's resource names, preview point and beatmap IDs, each tagged with the key
 * BeatmapParser uses for it inside a section. The setters are private, so outside code changes
 * values only through the Update and Set methods or through reflection.
 */
using NorlaRix.Common.Beatmaps.Old.Parsers;
using Newtonsoft.Json;

namespace NorlaRix.Common.Beatmaps.Old;

public class Metadata
{
    [BeatmapProperty("Background")]
    public string Background { get; private set; }= String.Empty;
    [BeatmapProperty("Thumbnail")]
    public string Thumbnail { get; private set; }= String.Empty;
    [BeatmapProperty("PreviewPoint")]
    public long Preview { get; private set; }
    [BeatmapProperty("Audio")]
    public string AudioFile { get; private set; }
    [BeatmapProperty("BeatmapID")]
    public long BeatmapID { get; private set; }
    [BeatmapProperty("BeatmapsetID")]
    public long BeatmapsetID { get; private set; }
    [BeatmapProperty("Video")]
    public string BeatmapVideo { get; private set; }

    public void UpdateBG(string name)
    {
        Background = name;
    }
    
    public void UpdateThumb(string name)
    {
        Thumbnail = name;
    }

    public void UpdateVideo(string video)
    {
        BeatmapVideo = video;
    }

    public void Update(long beatmapSetID, long beatmapID)
    {
        BeatmapID = beatmapID;
        BeatmapsetID = beatmapSetID;
    }
    
    /// <summary>
    /// BeatmapID and BeatmapVideo are not set here, leaving 0 and null; BeatmapParser.Serialize
    /// skips null values, so no Video key is written until UpdateVideo sets one.
    /// </summary>
    public static Metadata GetNew(string audio)
    {
        return new Metadata
        {
            Background = string.Empty,
            Thumbnail = string.Empty,
            Preview = 0,
            AudioFile = audio,
            BeatmapsetID = 0,
        };
    }

    public void SetPreview(int preview)
    {
        Preview = preview;
    }
}
