/*
 * Square icon button with a rounded highlight box whose opacity shows its state: 0.5 while
 * hovered, 0.25 when Active, 0 otherwise. The Active setter and the hover-lost handler both follow
 * this rule. Clicks are reported through the Clicked event.
 */
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements;

public partial class SDKButton : Container, IHasTooltip
{
    private bool _active;

    public Box BG { get; set; }
    public bool Active
    {
        get => _active;
        set
        {
            _active = value;

            // While the button is hovered, the 0.5 hover alpha wins, and the new Active value
            // takes effect on hover lost. BG is only created in Load, so Active must not be set
            // before loading.
            if (!IsHovered)
            {
                BG.FadeTo(value ? 0.25f : 0, 200f, osu.Framework.Graphics.Easing.OutQuint);
            }
        }
    }
    public IconUsage Icon { get; set; }

    public SDKButton(IconUsage icon, float size)
    {
        Size = new Vector2(size);
        Masking = true;
        CornerRadius = 10f;
        Icon = icon;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        BG = new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1f,
            Alpha = 0f
        };

        // The icon is sized from Width at load time: 60% of a size of 50 gives a 30-unit icon.
        // Resizing the button later leaves the icon as it is.
        Children = new Drawable[]
        {
            BG,
            new SpriteIcon
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Icon = Icon,
                Size = new Vector2(Width * 0.6f)
            }
        };

        Masking = true;
        CornerRadius = 10;
    }

    protected override bool OnHover(HoverEvent e)
    {
        base.OnHover(e);
        BG.FadeTo(0.5f, 200f, osu.Framework.Graphics.Easing.OutQuint);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        base.OnHoverLost(e);
        BG.FadeTo(Active ? 0.25f : 0, 200f, osu.Framework.Graphics.Easing.OutQuint);
    }

    protected override bool OnClick(osu.Framework.Input.Events.ClickEvent e)
    {
        base.OnClick(e);
        // Subscribers get no arguments. Returning true marks the click as handled.
        Clicked?.Invoke();
        return true;
    }
    public LocalisableString? TooltipText { get; set; }
    public LocalisableString? TooltipDesc { get; set; }
    public Drawable CustomTooltip => null;
    public event Action Clicked;
}
