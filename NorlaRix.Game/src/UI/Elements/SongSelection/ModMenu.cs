/*
 * Builds a full-width overlay for choosing mods. It has a dimmed backdrop and a panel with three
 * sheared columns, and each column's scrollable list gets one ModButton per entry of the "Easier",
 * "Harder" or "Spectate" group from ModManager.ModsCategory. Everything is built once in Load,
 * after which the overlay is fully transparent and the panel hidden. Show and Hide fade the
 * overlay over 300 ms and toggle the panel. A clear button sets the shared GameBase.Mods value to
 * zero, and a click on the backdrop calls Hide.
 */
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions.ObjectExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace NorlaRix.Game.UI.Elements.SongSelection;

public partial class ModMenu : Container
{
    /// <summary>
    /// Assigned in Load; Show and Hide dereference it, so they rely on Load having run first.
    /// </summary>
    protected WindowContainer DataContainer { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Each group is only enumerated below, so its order sets the top-to-bottom order of its
        // buttons.
        var difficultyCategory = ModManager.ModsCategory;

        var easier = difficultyCategory["Easier"];
        var harder = difficultyCategory["Harder"];
        var spectate = difficultyCategory["Spectate"];

        Height = 980;
        RelativeSizeAxes = Axes.X;

        // Covers the whole menu behind the panel (Depth 1) with 40% black; any click that reaches
        // it closes the menu through Hide.
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            OnClickEvent = _ => Hide(),
            Colour = Colour4.Black,
            Alpha = 0.4f,
            Depth = 1
        });

        // Rotated 180 degrees about its top-centre origin, which sits on the menu's bottom edge,
        // so the 600-high window extends upward; the inner container is turned a further 180
        // degrees below so its content ends up upright.
        DataContainer = new WindowContainer
        {
            RelativeSizeAxes = Axes.X,
            Rotation = 180,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.TopCentre,
            Height = 600,
            TriangleHeight = 100,
            UIColor = GameColors.Tertiary,
            OriginHeight = 600
        };

        DataContainer.InternalContainer.Rotation = 180;
        DataContainer.InternalContainer.Anchor = Anchor.BottomCentre;
        DataContainer.InternalContainer.Origin = Anchor.TopCentre;

        Container easierContainer;
        Container harderContainer;
        Container spectateContainer;

        // The three 450-wide columns are centred at X -460, 0 and 460, leaving a 10-unit gap
        // between neighbours; their 0.4 shear is cancelled on the titles by a -0.4 shear so the
        // text stands straight.
        DataContainer.Add(easierContainer = new Container
        {
            Height = 550,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Width = 450,
            X = -460,
            Shear = new Vector2(0.4f, 0f),
            Masking = true,
            CornerRadius = 20f
        });

        DataContainer.Add(harderContainer = new Container
        {
            Height = 550,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Width = 450,
            Shear = new Vector2(0.4f, 0f),
            Masking = true,
            CornerRadius = 20f
        });

        DataContainer.Add(spectateContainer = new Container
        {
            Height = 550,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Width = 450,
            Shear = new Vector2(0.4f, 0f),
            Masking = true,
            CornerRadius = 20f,
            X = 460
        });

        easierContainer.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground3
        });

        // An 80-high header strip; the scroll section starts at Y 80 and is 470 high, so together
        // they fill the 550-high column exactly.
        easierContainer.Add(new Box
        {
            Colour = GameColors.Tertiary,
            RelativeSizeAxes = Axes.X,
            Height = 80f
        });

        easierContainer.Add(new SpriteText
        {
            Text = ModStrings.Easier,
            Shear = new Vector2(-0.4f, 0f),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 10,
            X = -15,
            Colour = Colour4.Black,
            Font = new FontUsage("Varela", 60)
        });

        // At 440 wide it leaves 5 units of column background on each side.
        var easierSection = new ScrollableSection(Direction.Vertical)
        {
            Width = 440,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 80,
            Height = 470
        };

        easierContainer.Add(easierSection);

        // Buttons are placed by hand 90 units apart from 10, so the first three sit at Y 10, 100
        // and 190; y is reset before each of the other two columns.
        var y = 10;

        foreach (var mod in easier)
        {
            easierSection.Add(new ModButton(mod)
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = y
            });

            y += 90;
        }

        harderContainer.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground3
        });

        harderContainer.Add(new Box
        {
            Colour = GameColors.Secondary,
            RelativeSizeAxes = Axes.X,
            Height = 80f
        });

        harderContainer.Add(new SpriteText
        {
            Text = ModStrings.Harder,
            Shear = new Vector2(-0.4f, 0f),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 10,
            X = -15,
            Colour = Colour4.Black,
            Font = new FontUsage("Varela", 60)
        });

        var harderSection = new ScrollableSection(Direction.Vertical)
        {
            Width = 440,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 80,
            Height =  470
        };

        harderContainer.Add(harderSection);

        y = 10;

        foreach (var mod in harder)
        {
            harderSection.Add(new ModButton(mod)
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = y
            });

            y += 90;
        }

        spectateContainer.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground3
        });

        spectateContainer.Add(new Box
        {
            Colour = GameColors.Primary,
            RelativeSizeAxes = Axes.X,
            Height = 80f
        });

        spectateContainer.Add(new SpriteText
        {
            Text = ModStrings.Spectate,
            Shear = new Vector2(-0.4f, 0f),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 10,
            X = -15,
            Colour = Colour4.Black,
            Font = new FontUsage("Varela", 60)
        });

        var spectateSection = new ScrollableSection(Direction.Vertical)
        {
            Width = 440,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 80,
            Height =  470
        };

        spectateContainer.Add(spectateSection);

        y = 10;

        foreach (var mod in spectate)
        {
            spectateSection.Add(new ModButton(mod)
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = y
            });

            y += 90;
        }

        // A 300 by 100 rounded, sheared block near the top, 750 left of centre; the clear button
        // mirrors it at the bottom, 750 right of centre.
        DataContainer.Add(new BlockingBox
        {
            Colour = GameColors.Foreground5,
            Masking = true,
            CornerRadius = 20f,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 25,
            X = -750,
            Width = 300,
            Height = 100,
            Shear = new Vector2(0.4f,0)

        });

        AddInternal(DataContainer);

        // The container's Colour tints its children: the Box has no colour of its own and so shows
        // Secondary, with the black label (Depth -1) drawn over it (Depth 1).
        var clearButton = new FlexContainer
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Width = 300,
            Height = 100,
            Y = -25,
            X = 750,
            Colour = GameColors.Secondary,
            Masking = true,
            CornerRadius = 20f,
            Shear = new Vector2(0.4f, 0f),

            Children = new Drawable[]
            {
                new Box
                {
                    Depth = 1,
                    RelativeSizeAxes = Axes.Both
                },
                new SpriteText
                {
                    Shear = new Vector2(-0.4f, 0),
                    Font = new FontUsage("Varela", 60),
                    Text = GlobalStrings.Clear,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Depth = -1,
                    Colour = Colour4.Black
                }
            }
        };

        DataContainer.Add(clearButton);

        // Hover dims the button to 70% opacity over 100 ms; losing hover restores full opacity.
        clearButton.OnHoverEvent += _ => clearButton.FadeTo(0.7f, 100);

        clearButton.OnHoverLostEvent += _ => clearButton.FadeIn(100);

        // ModsMenuButton reads GameBase.Mods every frame, so it rebuilds its badges on its next
        // update after this.
        clearButton.OnClickEvent += _ => GameBase.Mods = 0;

        // Starts invisible with the panel hidden; nothing shows until Show is called.
        Alpha = 0;

        DataContainer.Hide();
    }

    public override void Show()
    {
        // The overlay fade and the panel's own Show run together; Hide reverses both.
        this.FadeIn(300);
        DataContainer.Show();
    }

    public override void Hide()
    {
        this.FadeOut(300);
        DataContainer.Hide();
    }
}
