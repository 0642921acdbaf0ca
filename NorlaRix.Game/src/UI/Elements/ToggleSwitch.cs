/*
 * An on/off switch, 40 by 25, whose whole tint is the given colour. A white box fades in over a
 * black backing when the state is on and fades out when it is off. Clicking flips State, which
 * raises OnChange only when the value actually changes. Hovering lifts the tint to white.
 */
using System;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements;

public partial class ToggleSwitch : Container, ITabbableDrawable
{
    /// <summary>
    /// White fill shown only while the state is on; it starts hidden with Alpha 0.
    /// </summary>
    private readonly Box _bg;
    private readonly Color4 _color;
    private bool _state;


    public ToggleSwitch(Color4 color)
    {
        Size = new Vector2(40, 25);
        _color = color;
        Colour = color;
        Masking = true;
        BorderColour = Color4.White;
        BorderThickness = 5;
        // Depth 0 draws this box in front of the black backing at depth 1.
        Add(_bg = new Box
        {
            Colour = Color4.White,
            RelativeSizeAxes = Axes.Both,
            Depth = 0,
            Alpha = 0,
        });
        Add(new Box
        {
            Colour = Color4.Black,
            RelativeSizeAxes = Axes.Both,
            Depth = 1,
        });
    }

    public bool State
    {
        get => _state;
        set
        {
            // Assigning the same value returns early, so OnChange never fires for a repeat.
            if (value == _state) return;

            _state = value;

            if (value)
            {
                // Listeners run before the fade starts, and on both turning on and turning off.
                OnChange?.Invoke();
                _bg.FadeIn(100);
            }
            else
            {
                OnChange?.Invoke();
                _bg.FadeOut(100);
            }
        }
    }


    public ITabbableDrawable NextTab { get; set; }

    public event Action OnChange;

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Half of the shorter side rounds the ends fully; for 40 by 25 this gives a radius of
        // 12.5.
        CornerRadius = Math.Min(Width, Height) / 2;
    }

    protected override bool OnHover(HoverEvent e)
    {
        // The container's Colour multiplies into its children, so fading to white shows the boxes
        // and border untinted. Hover loss fades back to the construction colour.
        this.FadeColour(Color4.White, 100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        this.FadeColour(_color, 100);
    }

    protected override bool OnClick(ClickEvent e)
    {
        State = !State;
        return true;
    }
}
