/*
 * Fills its area with a box that swallows mouse moves, drag starts, clicks and hover, so input
 * does not reach what lies behind. It hands clicks, double clicks, right clicks, hover changes and
 * unmodified key presses to optional callbacks. A non-right mouse press fires the click at once
 * and marks the release click to be skipped. Every event it receives first records the current
 * time as the last activity.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.TaskBar;

public partial class BlockingBox : Container
{
    [BackgroundDependencyLoader]
    private void Load()
    {
        Child = new Box
        {
            RelativeSizeAxes = Axes.Both
        };
    }

    public override bool HandlePositionalInput { get; } = true;
    
    public Action<ClickEvent>? OnClickEvent { get; set; }
    /// <summary>
    /// Set after a press has already fired the click, so the click the framework raises on release
    /// is swallowed once and the flag is cleared.
    /// </summary>
    private bool skipReleaseClick;
    protected override bool OnClick(ClickEvent e)
    {
        if (skipReleaseClick)
        {
            skipReleaseClick = false;
            return true;
        }

        OnClickEvent?.Invoke(e);
        return true;
    }

    public Action<DoubleClickEvent>? OnDoubleClickEvent { get; set; }
    public Action<KeyDownEvent>? OnKeyDownEvent { get; set; }
    public Action<MouseDownEvent>? OnRightClickEvent { get; set; }
    
    public Action<HoverEvent>? OnHoverEvent { get; set; }
    public Action<HoverLostEvent>? OnHoverLostEvent { get; set; }

    protected override bool OnMouseDown(MouseDownEvent e)
    {
        if (e.Button == MouseButton.Right)
        {
            OnRightClickEvent?.Invoke(e);
        }
        else
        {
            // Cleared first so TriggerClick reaches OnClickEvent, then set so the release click is
            // eaten; a left press therefore acts on press, not on release.
            skipReleaseClick = false;
            this.TriggerClick();
            skipReleaseClick = true;
        }
    
        return true;
    }

    protected override bool Handle(UIEvent e)
    {
        GameBase.LastActive = GameBase.UtcTime;
        return base.Handle(e);
    }

    protected override bool OnScroll(ScrollEvent e) => !e.AltPressed;

    protected override bool OnHover(HoverEvent e)
    {
        OnHoverEvent?.Invoke(e);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        OnHoverLostEvent?.Invoke(e);
    }

    protected override bool OnDoubleClick(DoubleClickEvent e)
    {
        OnDoubleClickEvent?.Invoke(e);
        // With no callback this returns false, so the double click is left unhandled.
        return OnDoubleClickEvent != null;
    }

    protected override bool OnMouseMove(MouseMoveEvent e) => true;
    protected override bool OnDragStart(DragStartEvent e) => true;

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        if (e.ControlPressed || e.ShiftPressed || e.AltPressed)
            return base.OnKeyDown(e);

        OnKeyDownEvent?.Invoke(e);
        return OnKeyDownEvent != null;
    }
}
