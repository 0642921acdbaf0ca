/*
 * Represents a beatmap design's scenery in the design editor. It builds one scenery element over
 * the design, offers three scenery transformations, and, when its content is invalidated, hands
 * that element to the viewer so the viewer loads the lighting keyframes.
 */
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using osu.Framework.Allocation;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;

public partial class SceneryDrawable : DesignableDrawable
{
    private readonly BeatmapDesign _design;
    private readonly DesignEngineEditorViewer _viewer;
    private readonly SceneryDesignElement _element;

    public SceneryDrawable(BeatmapDesign design, DesignEngineEditorViewer viewer)
    {
        _design = design;
        _viewer = viewer;

        // The element is created once per drawable, so Element always returns the same instance
        // that InvalidateContent passes to the viewer.
        _element = new SceneryDesignElement(_design);
    }

    /// <summary>
    /// Limits the actions offered for scenery to border radius, border colour and glow; the array
    /// is built once per instance.
    /// </summary>
    public override DesignableTransformationType[] AvailableActions { get; } =
    {
        DesignableTransformationType.SceneryBorderRadius,
        DesignableTransformationType.SceneryBorderColor,
        DesignableTransformationType.SceneryGlow
    };


    public override DesignableElement Element => _element;

    public override void InvalidateContent()
    {
        _viewer.SetFrames(_element);
    }
}
