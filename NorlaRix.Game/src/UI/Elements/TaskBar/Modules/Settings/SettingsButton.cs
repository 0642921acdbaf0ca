/*
 * Draws a 380×50 rounded menu entry with an icon, a divider, a label and a right-hand marker, and
 * reports clicks through OnClickEvent. Most visuals, including the marker, are built in Load, so
 * SetActive needs the button loaded first; hovering fades in a translucent overlay.
 */
using System;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings;

public class SettingsButton : Container
{
    /// <summary>
    /// Read by SetActive to skip unchanged states; setting it directly skips the animation.
    /// </summary>
    public bool IsChecked { get; set; }

    public event Action? OnClickEvent;

    private readonly Drawable _icon;
    private readonly LocalisableString _text;

    public SettingsButton(IconUsage icon, LocalisableString text)
    {
        Width = 380;
        Height = 50;
        Masking = true;
        CornerRadius = 10;
        _text = text;
        _icon = new SpriteIcon() { Icon = icon, Height = 30, Width = 30, Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, X = 10 };
    }

    private Container? _activeChecker;
    private Box? _hoverBox;

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box
        {
            Colour = GameColors.Foreground4,
            RelativeSizeAxes = Axes.Both,
            Depth = 1,
        });
        // Depth 0.9 keeps the overlay above the background at 1 but behind the icon and text at
        // the default 0.
        AddInternal(_hoverBox = new Box()
        {
            Colour = Colour4.White.Opacity(0.2f),
            RelativeSizeAxes = Axes.Both,
            Depth = 0.9f,
            Alpha = 0f,
        });
        AddInternal(_icon);
        AddInternal(new Box()
        {
            Height = 40,
            Width = 1,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 50,
        });
        AddInternal(new SpriteText()
        {
            Text = _text,
            Font = new FontUsage("Varela", 30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 56,
        });
        // Hidden 10×10 marker; its centre-right origin makes height changes grow evenly up and
        // down.
        AddInternal(_activeChecker = new Container()
        {
            Child = new Box()
            {
                Colour = GameColors.Primary,
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
            },
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Masking = true,
            CornerRadius = 5,
            Size = new Vector2(10),
            X = -10,
            Alpha = 0,
        });
    }

    public void SetActive(bool active)
    {
        // Returning early on an unchanged state keeps repeated calls, such as ScrollTo updating
        // every button, from restarting the animations.
        if (IsChecked == active) return;
        
        IsChecked = active;
        // Active stretches the marker from 10 to 30 tall while fading in over 100 ms; inactive
        // reverses both.
        if (active)
        {
            _activeChecker.FadeIn(100);
            _activeChecker.TransformTo(nameof(Height), 30f, 100, Easing.OutQuint);
        }
        else
        {
            _activeChecker.FadeOut(100);
            _activeChecker.TransformTo(nameof(Height), 10f, 100, Easing.OutQuint);
        }
    }

    protected override bool OnHover(HoverEvent e)
    {
        _hoverBox?.FadeIn(30);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        _hoverBox?.FadeOut(30);
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Returning true consumes the click so it doesn't reach the window behind.
        OnClickEvent?.Invoke();
        return true;
    }
}
