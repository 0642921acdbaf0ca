/*
 * Sidebar shortcut button for a file picker: a click asks the picker to search the button's stored
 * path, and the button highlights while hovered or active. Load builds a hidden background, the
 * title text and the icon. SetActive and the hover handlers fade these parts between a white
 * highlighted look and the dimmer default. UpdateStatus decides whether the button is active by
 * comparing a path with the stored one after lower-casing both and turning forward slashes into
 * backslashes.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.FilePickers.Modules;

public partial class QuickAccessButton : Container
{
    /// <summary>
    /// Kept from the constructor until Load, where the icon sprite is built.
    /// </summary>
    private readonly IconUsage _iconUsage;

    /// <summary>
    /// The background, icon and text stay null until Load runs, which is why every fade call on
    /// them uses null-conditional access.
    /// </summary>
    private Box? _bg;

    public bool Active { get; set; }

    private SpriteIcon? _icon;
    private SpriteText? _text;

    public string URL { get; set; }

    public QuickAccessButton(LocalisableString title, IconUsage icon, string url)
    {
        Title = title;
        _iconUsage = icon;
        Width = 290;
        Height = 40;
        Anchor = Anchor.TopCentre;
        Origin = Anchor.TopCentre;
        Masking = true;
        CornerRadius = 10;
        URL = url;
    }

    public LocalisableString Title { get; set; }
    public IFilePicker? Picker { get; init; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_bg = new Box
        {
            Colour = GameColors.Foreground3,
            RelativeSizeAxes = Axes.Both,
            Depth = 1f,
            Alpha = 0f
        });

        // The title sits to the right of the icon. With Height 40, the text starts at X 80 with
        // font size 35, while the 30-wide icon at X 20 ends at 50.
        AddInternal(_text = new SpriteText
        {
            Text = Title,
            Font = new FontUsage("Varela", Height - 5f),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = Height + 40f,
            Colour = GameColors.Foreground5.Lighten(1f),
            Depth = -1f
        });

        AddInternal(_icon = new SpriteIcon
        {
            Icon = _iconUsage,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Foreground5.Lighten(1f),
            X = 20,
            Size = new Vector2(Height - 10),
            Alpha = 1f,
            Depth = -1f
        });
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Picker is only set through its initializer and is used here without a check, so a picker
        // must be given when the button is created.
        Picker!.Search(URL);

        return true;
    }

    public void SetActive(bool state)
    {
        Active = state;

        // Fades are scheduled so they run during the drawable's own update, whichever thread calls
        // SetActive.
        Schedule(() =>
        {
            if (state)
            {
                _bg?.FadeIn(100);
                _icon?.FadeColour(Colour4.White, 100);
                _text?.FadeColour(Colour4.White, 100);
            }
            else
            {
                _bg?.FadeColour(GameColors.Foreground4, 200);
                _bg?.FadeOut(200);
                _text?.FadeColour(Active ? Colour4.White : GameColors.Foreground5.Lighten(1f), 100);
                _icon?.FadeColour(Active ? Colour4.White : GameColors.Foreground5.Lighten(1f), 100);
            }
        });
    }

    protected override bool OnHover(HoverEvent e)
    {
        _bg?.FadeIn(100);
        _icon?.FadeColour(Colour4.White, 100);
        _text?.FadeColour(Colour4.White, 100);

        return true;
    }

    public void UpdateStatus(string url)
    {
        SetActive(url.ToLower().Replace("/", "\\").TrimEnd('\\') == URL.ToLower().Replace("/", "\\"));
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        // An active button keeps its highlight when the pointer leaves.
        if (Active)
        {
            return;
        }

        _bg?.FadeOut(100);
        _icon?.FadeColour(GameColors.Foreground5.Lighten(1f), 100);
        _text?.FadeColour(GameColors.Foreground5.Lighten(1f), 100);
        base.OnHoverLost(e);
    }
}
