/*
 * A pop-out taskbar panel with playback controls for the current track: play/pause, previous, next
 * and a clickable progress bar, all calling the resolved AudioManager. Load builds the controls
 * and wires their hover and click handlers. Update runs every frame and refreshes the play/pause
 * icon, the progress fill, the taskbar button tooltip from MapManager's current set, and which
 * controls appear on the current screen. Show and Hide slide the panel in from the right and back
 * out, and toggle the button's visual state. TaskbarButton must already be set, for instance by
 * GetTaskbarButton, because both go through ButtonAnchor.
 */
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Interfaces;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Input.Events;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Graphics.Colour;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using osu.Framework.Localisation;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules;

public partial class MusicSelector : Container, ITaskbarModuleCustom
{
    /// <summary>
    /// The "as" cast yields null when TaskbarButton is unset or is another ITaskbarButton
    /// implementation, and then Show and Hide throw on SetVisual.
    /// </summary>
    public TaskbarButton ButtonAnchor => TaskbarButton as TaskbarButton;

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    /// <summary>
    /// Relative-sized fill whose Width is the played fraction (0 to 1) of the progress bar's width,
    /// written by Update.
    /// </summary>
    public Box SongProgress { get; set; }

    public SpriteIcon Icon { get; private set; }
    public FlexContainer NextButton { get; private set; }
    public FlexContainer PreviousButton { get; private set; }
    public FlexContainer PlayButton { get; private set; }
    public FlexContainer ProgressBar { get; private set; }

    public SpriteText UnavailableText { get; private set; }

    public MusicSelector()
    {
        // The 400 width matches the starting X of 400 and Hide's target, so the closed panel sits
        // one full width to the right of its top-right anchor.
        Width = 400;
        Height = 100;
        Masking = true;
        CornerRadius = 10;

        Anchor = Anchor.TopRight;
        Origin = Anchor.TopRight;

        X = 400;
        Y = 70;
    }

    public ITaskbarButton TaskbarButton { get; set; }

    public override void Show()
    {
        // Sliding to -10 leaves a 10-unit gap between the panel and its anchor's right edge.
        this.MoveToX(-10, 300, Easing.Out);

        // FadeInFromZero resets alpha to 0 first, so the fade starts from invisible even if a Hide
        // fade is still running.
        this.FadeInFromZero(300);

        ButtonAnchor.SetVisual(true);
    }

    public override void Hide()
    {
        this.MoveToX(400, 300, Easing.Out);

        this.FadeOutFromOne(300);

        ButtonAnchor.SetVisual(false);
    }

    public ITaskbarButton GetTaskbarButton()
    {
        // Creates the button lazily with this panel as its target, and ??= makes every later call
        // return that same instance.
        return TaskbarButton ??= new TaskbarButton(FontAwesome.Solid.Music, this);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Fills the whole panel as its background; the controls are added on top of it with
        // AddInternal.
        Children =
        [
            new BlockingBox()
            {
                Colour = GameColors.Foreground1,
                RelativeSizeAxes = Axes.Both
            }
        ];

        // White hover highlight, transparent until hovered; Depth 1 keeps it behind the icon at
        // Depth -1.
        var playbg = new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = osu.Framework.Graphics.Colour4.White,
            Depth = 1,
            Alpha = 0
        };

        // Centred horizontally with its centre 50 units above the bottom edge; Next and Previous
        // sit at the same height, 70 units to the right and left.
        PlayButton = new FlexContainer()
        {
            Masking = true,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.Centre,
            CornerRadius = 10,
            Size = new Vector2(50),
            Y = -50,
            Depth = 0,
            Children =
            [
                playbg,
                Icon = new SpriteIcon()
                {
                    Icon = FontAwesome.Solid.Pause,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(40),
                    Depth = -1,
                }
            ]
        };

        // Hovering fades the highlight to half opacity over 100 ms, and hover lost fades it back
        // to 0.
        PlayButton.OnHoverEvent += (_) =>
        {
            playbg.FadeTo(0.5f, 100);
        };

        PlayButton.OnHoverLostEvent += (_) =>
        {
            playbg.FadeTo(0f, 100);
        };

        PlayButton.OnClickEvent += (_) =>
        {
            // The icon is not changed here; Update picks Pause or Play from AudioManager.IsRunning
            // on the next frame.
            AudioManager.Pause(false);
        };

        var nextBg = new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = osu.Framework.Graphics.Colour4.White,
            Depth = 1,
            Alpha = 0,
        };

        NextButton = new FlexContainer()
        {
            Masking = true,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.Centre,
            CornerRadius = 10,
            Size = new Vector2(50),
            Y = -50,
            X = 70,
            Children =
            [
                nextBg,
                new SpriteIcon()
                {
                    Icon = FontAwesome.Solid.StepForward,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(25),
                    Depth = -1,
                }
            ]
        };

        NextButton.OnHoverEvent += (_) =>
        {
            nextBg.FadeTo(0.5f, 100);
        };

        NextButton.OnHoverLostEvent += (_) =>
        {
            nextBg.FadeTo(0f, 100);
        };

        NextButton.OnClickEvent += (_) =>
        {
            AudioManager.Next(false);
        };

        var previousBg = new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = osu.Framework.Graphics.Colour4.White,
            Depth = 1,
            Alpha = 0,
        };

        PreviousButton = new FlexContainer()
        {
            Masking = true,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.Centre,
            CornerRadius = 10,
            Size = new Vector2(50),
            Y = -50,
            X = -70,
            Children =
            [
                previousBg,
                new SpriteIcon()
                {
                    Icon = FontAwesome.Solid.StepBackward,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Size = new Vector2(25),
                    Depth = -1,
                }
            ]
        };

        PreviousButton.OnHoverEvent += (_) =>
        {
            previousBg.FadeTo(0.5f, 100);
        };

        PreviousButton.OnHoverLostEvent += (_) =>
        {
            previousBg.FadeTo(0f, 100);
        };

        PreviousButton.OnClickEvent += (_) =>
        {
            AudioManager.Prev(false);
        };

        // 400 wide, the panel's full width, and sitting on the bottom edge; the Background box at
        // Depth 1 lies behind the SongProgress fill.
        ProgressBar = new FlexContainer()
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Size = new Vector2(400, 10),
            Children =
            [
                new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Background,
                    Depth = 1,
                },
                SongProgress = new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Secondary,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                }
            ]
        };

        // Hovering grows the bar from 10 to 15 units tall; hover lost shrinks it back to 10.
        ProgressBar.OnHoverEvent += (_) =>
        {
            ProgressBar.ResizeHeightTo(15, 100);
        };

        ProgressBar.OnHoverLostEvent += (_) =>
        {
            ProgressBar.ResizeHeightTo(10, 100);
        };

        ProgressBar.OnClickEvent += (e) =>
        {
            // Turns the click position into a fraction of the fixed 400-unit bar width, e.g. x =
            // 100 gives 0.25, so the divisor must change if the bar is resized.
            var size = e.MousePosition.X / 400;

            // Seeks to that fraction of the track, e.g. 0.25 of a Length of 120000 gives 30000.
            AudioManager.CurrentTrack.Seek(size * AudioManager.CurrentTrack.Length);
        };

        AddInternal(ProgressBar);

        AddInternal(NextButton);
        AddInternal(PreviousButton);
        AddInternal(PlayButton);

        // Drawn in front of the buttons at Depth -1; Update shows it only on the Player screen.
        AddInternal(UnavailableText = new SpriteText()
        {
            Text = "Unavailable while playing",
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Font = new FontUsage("Varela", 30, "Bold"),
            Depth = -1,
        });
    }

    protected override void Update()
    {
        // Read every frame, so the icon also follows pauses and resumes started outside this
        // panel.
        Icon.Icon = AudioManager.IsRunning ? FontAwesome.Solid.Pause : FontAwesome.Solid.Play;

        // With no current set, the fill keeps whatever width it last had.
        if (SongProgress != null && MapManager.CurrentSet != null)
        {
            if (AudioManager.CurrentTrack is not null && AudioManager.CurrentTrack.Length > 0)
            {
                // E.g. CurrentTime 30000 and Length 120000 give a width of 0.25, a quarter of the
                // bar; the Length > 0 check above avoids dividing by zero.
                SongProgress.Width = (float)(AudioManager.CurrentTrack.CurrentTime / AudioManager.CurrentTrack.Length);
            }
            else
            {
                SongProgress.Width = 0;
            }
        }

        // The direct casts need TaskbarButton to be the concrete TaskbarButton type.
        if (TaskbarButton != null && MapManager.CurrentSet != null)
        {
            ((TaskbarButton)TaskbarButton).TooltipText = MapManager.CurrentSet.Title;
            ((TaskbarButton)TaskbarButton).TooltipDesc = MapManager.CurrentSet.Artist;
        }

        // Play shows on every screen except Player. Next, Previous and the progress bar show only
        // on MainMenu, and the unavailable text only on Player, so other screens show just the
        // play button.
        PlayButton.Alpha = GameBase.ScreenManager.CurrentScreen is not Screens.Player ? 1 : 0;

        float alpha = GameBase.ScreenManager.CurrentScreen is Screens.MainMenu ? 1 : 0;

        NextButton.Alpha = alpha;
        PreviousButton.Alpha = alpha;
        ProgressBar.Alpha = alpha;
        UnavailableText.Alpha = GameBase.ScreenManager.CurrentScreen is Screens.Player ? 1 : 0;
    }
}
