/*
 * Shows one clickable path segment of the picker's top address bar: a pill-shaped label over a
 * translucent box that brightens on hover. Clicking it hands the stored URL back to the owning
 * TopUrlBar, so TopUrlBar must be set when the element is created.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.FilePickers.Modules;

public partial class ClickableUrlElement : Container
{
    public string Title { get; set; }
    public string URL { get; init; }

    public TopUrlBar TopUrlBar { get; init; }

    protected Box Background { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // An empty title or the bare root "/" would give a blank or meaningless label, so both are
        // shown as "PC" instead.
        if (string.IsNullOrEmpty(Title) || Title == "/")
        {
            Title = "PC";
        }

        Anchor = Anchor.CentreLeft;
        Origin = Anchor.CentreLeft;

        Background = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.3f,
            Depth = 1,
            Colour = GameColors.Foreground2
        };
        AddInternal(Background);

        var trackName = new SpriteText
        {
            Text = Title, Font = new FontUsage(size: 30, family: "Varela"), Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        };
        AddInternal(trackName);
        Height = 40;
        Masking = true;
        CornerRadius = 5;

        // Width depends on the rendered text, which is only measured after loading; for example,
        // text 80 units wide gives a width of 100, which is 10 units of padding on each side.
        trackName.OnLoadComplete += s => { Width = s.Width + 20; };
    }

    protected override bool OnHover(HoverEvent e)
    {
        // The box fades from its resting alpha of 0.3 to fully opaque over 100 ms, and OnHoverLost
        // reverses the fade.
        Background.FadeTo(1, 100);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        Background.FadeTo(.3f, 100);
        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        TopUrlBar.UpdateUrl(URL, true);
        return true;
    }
}
