/*
 * Draws the main menu as a large right-pointing triangle split into three triangular buttons: Edit
 * at top-left, Exit at bottom-left and Play at centre-right. Coloured outlines are drawn over the
 * button edges. load sizes everything from this container's Width and Height, so both must be set
 * before it runs, and it forwards each button's click to the matching event. An optional blurred,
 * additively blended copy of the three triangles is drawn behind the buttons. It is created or
 * removed by UpdateShadersStatus, which runs once at load and again whenever the Shaders setting
 * changes.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osuTK;

namespace NorlaRix.Game.UI.Elements.MainMenu;

public partial class MainMenuButtons : Container
{
    public BufferedContainer ShadersContainer;

    private TriangularButton playButton = null!;
    private TriangularButton editButton = null!;
    private TriangularButton exitButton = null!;

    /// <summary>
    /// The three events are wired to the buttons inside load, so handlers must be attached before
    /// load runs to be forwarded.
    /// </summary>
    public event Action Exit = null!;

    public event Action Play = null!;

    public event Action Edit = null!;

    [BackgroundDependencyLoader]
    private void load()
    {
        // Each button takes half of the width and height, so three fit inside the full triangle.
        AddInternal(editButton = new TriangularButton
        {
            Title = "Edit",
            Sprite = "MainMenu/edit.png",
            Size = new Vector2(Width / 2, Height / 2),
            Depth = -0.2f,
            BackgroundColour = GameColors.Tertiary
        });
        // This copies whatever handlers Edit holds at this moment. Handlers added to Edit after
        // load never reach the button; the same applies to Exit and Play below.
        editButton.OnClickEvent += Edit;

        AddInternal(exitButton = new TriangularButton
        {
            Title = "Exit",
            Size = new Vector2(Width / 2, Height / 2),
            Sprite = "MainMenu/exit.png",
            Depth = -0.2f,
            BackgroundColour = GameColors.Primary,
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.BottomLeft
        });
        exitButton.OnClickEvent += Exit;


        AddInternal(playButton = new TriangularButton
        {
            Title = "Play",
            Sprite = "MainMenu/play.png",
            Depth = -0.2f,
            Size = new Vector2(Width / 2, Height / 2),
            BackgroundColour = GameColors.Secondary,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight
        });
        playButton.OnClickEvent += Play;

        // Width and height are swapped because the 90-degree rotation swaps them back, so this
        // backdrop fills the container and points right.
        AddInternal(new Triangle
        {
            Height = Width,
            Width = Height,
            Depth = 0,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Rotation = 90,
            Colour = GameColors.Background
        });

        // Each path traces two edges in its button's colour: top-left corner to the menu's
        // vertical middle for Edit, bottom-left for Exit, and the right-side edges for Play.
        AddInternal(new SmoothPath
        {
            PathRadius = 2,
            Depth = -0.3f,
            Vertices = new[]
            {
                new Vector2(0, Height / 2),
                new Vector2(0),
                new Vector2(Width / 2, Height / 4),
            },
            Colour = GameColors.Tertiary
        });

        AddInternal(new SmoothPath
        {
            PathRadius = 2,
            Depth = -0.3f,
            Vertices = new[]
            {
                new Vector2(0, Height / 2),
                new Vector2(0, Height),
                new Vector2(Width / 2, Height - Height / 4),
            },
            Colour = GameColors.Primary
        });

        AddInternal(new SmoothPath
        {
            PathRadius = 2,
            Depth = -0.3f,
            Vertices = new[]
            {
                new Vector2(Width / 2, Height / 4),
                new Vector2(Width, Height / 2),
                new Vector2(Width / 2, Height - Height / 4),
            },
            Colour = GameColors.Secondary
        });

        // Applies the current shader state before subscribing, so the glow is right from the first
        // frame.
        UpdateShadersStatus(GameBase.Shaders);

        Shaders = GameBase.Instance.Context.GameConfigManager.GetBindable<bool>(MainSettings.Shaders);
        Shaders.ValueChanged += x => 
        {
            UpdateShadersStatus(x.NewValue);
        };
    }

    public void UpdateShadersStatus(bool shaders)
    {
        // Expires any earlier glow first, so toggling never stacks two containers. When shaders
        // are off, nothing replaces it.
        ShadersContainer?.Expire();
        if (shaders)
        {
            // At twice this container's size and anchored CentreLeft, the buffer extends past the
            // menu, leaving room for the 50-sigma blur to spread.
            ShadersContainer = new BufferedContainer
            {
                RelativeSizeAxes = Axes.Both,
                Width = 2,
                Height = 2,
                Depth = 1,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft
            };
            // Relative positions place the three triangles roughly where the Edit, Exit and Play
            // buttons sit, in the same colours.
            ShadersContainer.Add(new Triangle
            {
                Y = .25f,
                RelativePositionAxes = Axes.Both,

                Size = new Vector2(Height, Width) * 0.5f,
                Origin = Anchor.BottomLeft,
                Rotation = 90,
                Colour = GameColors.Tertiary
            });

            ShadersContainer.Add(new Triangle
            {
                Size = new Vector2(Height, Width) * 0.5f,
                Origin = Anchor.BottomLeft,
                RelativePositionAxes = Axes.Both,
                Y = .5f,
                Rotation = 90,
                Colour = GameColors.Primary
            });
            ShadersContainer.Add(new Triangle
            {
                Size = new Vector2(Height, Width) * 0.5f,
                Origin = Anchor.BottomLeft,
                RelativePositionAxes = Axes.Both,
                Y = .375f,
                X = 0.25f,
                Rotation = 90,
                Colour = GameColors.Secondary
            });

            AddInternal(ShadersContainer);
            // Blurring and additive blending turn the copies into a soft coloured glow behind the
            // buttons.
            ShadersContainer.BlurSigma = new Vector2(50f);
            ShadersContainer.EffectBlending = BlendingParameters.Additive;
        }
    }

    /// <summary>
    /// Keeps the config bindable referenced for as long as this menu, together with its
    /// ValueChanged handler.
    /// </summary>
    private Bindable<bool> Shaders;
}
