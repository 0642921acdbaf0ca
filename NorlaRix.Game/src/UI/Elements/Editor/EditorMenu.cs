/*
 * Abstract full-width editor panel that starts hidden, anchored at the top centre, and recomputes
 * its height every frame from the window's aspect ratio. Subclasses supply scroll handling and
 * reloading the map from its source, and call TriggerChange to raise ChangeTrigger so listeners
 * learn of edits.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Editor;

public abstract class EditorMenu : Container
{
    [Resolved] private GameBase GameBase { get; set; }

    public EditorMenu()
    {
        RelativeSizeAxes = Axes.X;
        Height = 840;
        Y = 20;
        Alpha = 0;
        Anchor = Anchor.TopCentre;
        Origin = Anchor.TopCentre;
        Y = 140;
        Depth = 1;
    }

    public abstract void OnScrollBehaviour(float scroll);

    public abstract void RefreshMapFromSource();

    public event Action? ChangeTrigger;

    protected virtual void TriggerChange()
    {
        ChangeTrigger?.Invoke();
    }

    /// <summary>
    /// Lets an owner pass a key press it received into this menu's own OnKeyDown handling.
    /// </summary>
    public void OnKeyDownBehaviour(KeyDownEvent e)
    {
        OnKeyDown(e);
    }

    protected override void Update()
    {
        base.Update();

        var ratio = GameBase.ScaledHeight / GameBase.ScaledWidth;

        // 0.5625 is 9/16, so at 16:9 or wider the height stays 840. Taller screens grow it: a
        // ratio of 0.75 gives 1920 * 0.75 - 240 = 1200.
        if (ratio < 0.5625f)
        {
            Height = 840;
        }
        else
        {
            Height = 1920 * ratio - 240;
        }
    }
}
