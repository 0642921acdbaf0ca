/*
 * Slider bar over a numeric type that draws a thin, half-transparent track and a white marker
 * placed at the current normalised value. It raises OnClickEvent after each click and each drag
 * step, once the base slider handling has run, so owners can react to the new position.
 */
using System.Numerics;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Editor.Timing;

public partial class EditorGlobalTimeline<T> : SliderBar<T> where T : struct, INumber<T>, IMinMaxValue<T>
{
    protected Container Bar { get; set; }
    public FlexContainer SelectionPoint { get; set; }

    public event Action? OnClickEvent;

    [BackgroundDependencyLoader]
    private void Load()
    {
        Bar = new Container
        {
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground4.Opacity(0.5f),
                    Depth = 1f,
                }
            ],
            RelativeSizeAxes = Axes.X,
            Masking = true,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            CornerRadius = 2.5f,
            Depth = 0f,
            Height = 5
        };

        // The marker's X is relative, so the normalised value from UpdateValue puts 0 at the left
        // edge and 1 at the right, and Origin Centre centres the marker on that point.
        SelectionPoint = new FlexContainer
        {
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both
            },
            RelativeSizeAxes = Axes.Y,
            Colour = Colour4.White,
            Width = 5,
            RelativePositionAxes = Axes.X,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            Masking = true,
            CornerRadius = 2.5f,
            Depth = -1
        };

        Children = [Bar, SelectionPoint];
    }

    protected override bool OnClick(ClickEvent e)
    {
        // The base slider handling runs before listeners are notified.
        base.OnClick(e);

        OnClickEvent?.Invoke();

        return true;
    }

    protected override void OnDrag(DragEvent e)
    {
        base.OnDrag(e);
        // Drag events arrive for each movement, so listeners are notified repeatedly during a
        // single drag rather than once at its end.
        OnClickEvent?.Invoke();
    }

    protected override void UpdateValue(float value)
    {
        // A duration of 0 moves the marker at once, with no animation.
        SelectionPoint.MoveToX(value, 0);
    }
}
