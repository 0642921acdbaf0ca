/*
 * Exposes a beatmap design's lighting keyframe list as a designable element for the scenery
 * editor.
 */
using System.Collections.Generic;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;

public class SceneryDesignElement : DesignableElement
{
    private readonly BeatmapDesign _design;

    public SceneryDesignElement(BeatmapDesign design)
    {
        _design = design;
    }

    public override DesignableElementType Type { get; }

    /// <summary>
    /// This is read on each access, so it follows whatever list the design holds at that moment.
    /// </summary>
    public override List<DesignKeyframe> Keyframes => _design.LightingKeyframes;
}
