/*
 * A 60×60 clickable tile with rounded, clipped corners. It shows an icon centred at half opacity
 * over a background box that starts invisible. The action given to the constructor runs on each
 * click. Hover and SetActive fade the box and the icon to show hover and selection states, each
 * over 200 ms.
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
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;

public class IconButton : Container, IHasTooltip
{
    public IconButton(IconUsage icon, Action action)
    {
        Width = 60;
        Height = 60;
        Icon = icon;
        OnClickEvent += action;
    }

    public LocalisableString? TooltipText { get; init; }
    public LocalisableString? TooltipDesc { get; init; }
    public Drawable? CustomTooltip => null;

    public IconUsage Icon { get; }

    public View? View { get; init; }

    public Box? Background { get; private set; }

    public SpriteIcon? SpriteIcon { get; private set; }

    public bool IsSelected { get; private set; }

    public event Action? OnClickEvent;

    /// <summary>
    /// Creates the icon and the background. Both stay null until this runs, so SetActive and the
    /// hover handlers need the button to be loaded first.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        Masking = true;
        CornerRadius = 10;
        AddInternal(SpriteIcon = new SpriteIcon
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Icon = Icon,
            Size = new Vector2(30),
            Depth = -1,
            Alpha = 0.5f
        });
        AddInternal(Background = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0
        });
    }


    /// <summary>
    /// While hovered, the background fade is skipped so the 0.4 hover highlight stays. OnHoverLost
    /// later picks 0.2 or 0 from the stored IsSelected.
    /// </summary>
    public void SetActive(bool active)
    {
        if (IsHovered == false)
            Background!.FadeTo(active ? 0.2f : 0, 200, Easing.InOutQuad);
        IsSelected = active;
        SpriteIcon!.FadeTo(active ? 1f : 0.5f, 200, Easing.InOutQuad);
    }

    protected override bool OnHover(HoverEvent e)
    {
        Background!.FadeTo(0.4f, 200, Easing.InOutQuad);

        base.OnHover(e);
        // Returning true marks the hover as handled.
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        base.OnHoverLost(e);
        if (IsSelected == true)
            Background!.FadeTo(0.2f, 200, Easing.InOutQuad);
        else Background!.FadeTo(0f, 200, Easing.InOutQuad);
    }

    protected override bool OnClick(ClickEvent e)
    {
        OnClickEvent!.Invoke();
        return base.OnClick(e);
    }
}
