using System.Collections.Generic;

namespace NorlaRix.Game.Models.Design;

/// <summary>
/// The content of a *.design.json file: the elements drawn behind the playfield, those drawn over
/// it, and the keyframes of the playfield's own lighting (the scenery).
/// </summary>
public class BeatmapDesign
{
    public List<DesignableElement> BackgroundLayer { get; set; } = [];

    public List<DesignableElement> ForegroundLayer { get; set; } = [];

    public List<DesignKeyframe> LightingKeyframes { get; set; } = [];
}
