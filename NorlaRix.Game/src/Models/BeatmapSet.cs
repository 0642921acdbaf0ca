/*
 * Groups the beatmaps of one set stored under a single folder; every set-wide value is read from
 * the first beatmap in the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorlaRix.Game.Models;

public class BeatmapSet
{
    public List<Beatmap> Beatmaps { get; set; } = [];

    /// <summary>
    /// Title and Artist yield an empty string for an empty list, while the members using First() or
    /// index 0 throw on one.
    /// </summary>
    public string Title => this.Beatmaps.FirstOrDefault()?.Title ?? string.Empty;

    public string Artist => this.Beatmaps.FirstOrDefault()?.Artist ?? string.Empty;

    public long SetID => this.Beatmaps.First().BeatmapSetId;

    public string AudioFile => this.Beatmaps.First()?.AudioFile;

    public string Background => this.Beatmaps.First()?.BackgroundPath;

    public string Thumbnail => this.Beatmaps.First()?.ThumbPath;

    public string Creator => this.Beatmaps.First()?.Creator;

    public string SetPath { get; set; }

    public bool Loaded => this.Beatmaps[0].Loaded;

    public long PreviewPoint => this.Beatmaps[0].Preview;
}
