/*
 * Shows a modal yes/no prompt over a dimmed backdrop and reports the choice through Result and
 * IsOpen. The constructor stores the texts, and the loader builds the panel and starts its pop-in
 * animation. Yes sets Result to true and No sets it to false, each before calling Close. Clicking
 * the backdrop closes without touching Result, which stays false unless set elsewhere.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osuTK;
using osuTK.Graphics;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Localisation;
using osu.Framework.Extensions.Color4Extensions;

namespace NorlaRix.Game.UI.Elements.Overlays;

public partial class YesNoDialog : Container
{
    public bool Result { get; set; }
    /// <summary>
    /// Starts true and turns false the moment Close runs, before the fade-out ends.
    /// </summary>
    public bool IsOpen { get; set; } = true;
    public Container MainContainer { get; set; }

    public BlockingBox Background { get; set; }

    protected LocalisableString Title { get; set; }
    protected LocalisableString Description { get; set; }
    public YesNoDialog(LocalisableString title, LocalisableString description)
    {
        RelativeSizeAxes = Axes.Both;
        // A negative depth draws the dialog in front of siblings at the default depth.
        Depth = -10;
        Depth = -10;
        Title = title;
        Description = description;
    }

    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        Background = new BlockingBox
        {
            Colour = Colour4.Black,
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.7f,
            Depth = 1,
        };
        AddInternal(Background);
        // The backdrop fills the dialog, so a click anywhere outside the panel dismisses it.
        Background.OnClickEvent = _ => { Close(); };
        // Width is fixed at 700 and height follows the content. The blocking box at depth 5 fills
        // the panel behind every other child.
        AddInternal(MainContainer = new Container
        {
            AutoSizeAxes = Axes.Y,
            Width = 700,

            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,

            Masking = true,
            CornerRadius = 10,

            Child = new BlockingBox
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Depth = 5,
            },
        });

        // A header band 10 below the top holds a 6-wide divider in the centre, the icon ending 40
        // left of it and the texture starting 40 right of it, all tinted by this container's
        // colour.
        MainContainer.Add(new Container
        {
            Height = 140,
            Width = 700,
            Y = 10,
            Colour = GameColors.Secondary,
            Children = new Drawable[]
            {
                new Box
                {
                    Height = 140,
                    Width = 6,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                },
                new SpriteIcon
                {
                    Anchor = Anchor.Centre,
                    Origin = Anchor.CentreRight,
                    Icon = FontAwesome.Solid.ExclamationTriangle,
                    Size = new Vector2(100),
                    X = -40,
                },
                new Sprite
                {
                    Anchor = Anchor.Centre,
                    Origin = Anchor.CentreLeft,
                    Texture = textures.Get("menu-big-title.png"),
                    Size = new Vector2(160, 134),
                    X = 40,
                },
            },
        });

        MainContainer.Add(new SpriteText
        {
            Text = Title,
            Font = new FontUsage("Varela", 70, "Bold"),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 160,
        });

        // This divider at 239 separates the title, placed 160 down, from the description starting
        // at 250.
        MainContainer.Add(new Box
        {
            Height = 3,
            Width = 700,
            Y = 239,
            Colour = GameColors.Secondary,
        });

        // Text wraps at 600 and the height grows with it, so where the buttons go is known only
        // after layout.
        var description = new TextFlowContainer(s =>
            {
                s.Font = new FontUsage("Varela", 30);
            })
        {
            AutoSizeAxes = Axes.Y,

            Width = 600,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            TextAnchor = Anchor.TopCentre,
            Y = 250,
            Text = Description,
        };

        MainContainer.Add(description);

        var buttonsCont = new Container
        {
            Width = 700,
            Height = 120,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Children = new[]
            {
                new UISmallButton(GlobalStrings.Yes, Vector2.Zero, new Vector2(600, 50),
                    GameColors.Tertiary, () =>
                    {
                        Result = true;
                        Close();
                    }, Anchor.TopCentre, Anchor.TopCentre),
                new UISmallButton(GlobalStrings.No, Vector2.Zero, new Vector2(600, 50),
                    GameColors.Primary, () =>
                    {
                        Result = false;
                        Close();
                    }, Anchor.TopCentre, Anchor.TopCentre)
                {
                    // The No button sits 60 below Yes inside the 120-high button area.
                    Y = 60,
                },
            },
        };

        MainContainer.Add(buttonsCont);

        // Once the description has loaded, the buttons are moved below it, with the assignment
        // scheduled to run later. For example, a description 90 high puts them at 350, and the
        // panel's auto height then grows to cover their 120.
        description.OnLoadComplete += _ => { Schedule(() => { buttonsCont.Y = 260 + description.DrawHeight; }); };

        // On pop-in, the panel fades from transparent and springs from half size to full over 700
        // ms.
        MainContainer.Scale = new Vector2(0.5f);
        MainContainer.Alpha = 0;
        MainContainer.FadeInFromZero(700, Easing.Out);
        MainContainer.ScaleTo(1, 700, Easing.OutElastic);
    }

    public void Close()
    {
        IsOpen = false;
        MainContainer.ScaleTo(0.5f, 300, Easing.Out);
        // The whole dialog fades, not just the panel, and expires after 300 ms, which removes it
        // from the tree.
        this.FadeOut(300, Easing.Out)
            .Then()
            .Expire();
    }
}
