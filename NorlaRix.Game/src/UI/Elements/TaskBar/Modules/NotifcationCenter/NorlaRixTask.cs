/*
 * Shows a task in the notification centre as a rounded card with its text, a coloured dot that
 * stretches on hover, and a bottom bar whose width tracks Done / Total. The caller calls
 * SetProgress as work advances and Complete when it ends. Both queue their drawable changes
 * through Schedule. Complete also detaches the card from the centre through the resolved
 * ModulesOverlay.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;

public partial class NorlaRixTask : Container, ITimedDrawable
{
    /// <summary>
    /// Taken from GameBase.UtcTime when the object is constructed, not when it is loaded or shown.
    /// </summary>
    public long CreationTime { get; set; } = GameBase.UtcTime;
    /// <summary>
    /// Divisor for the bar width in SetProgress. With the default of 1, the done value is used
    /// directly as a 0 to 1 fraction.
    /// </summary>
    public int Total { get; set; }
    public float Done { get; set; }
    public bool IsDone { get; set; }
    public Box Advancement { get; set; }
    public TextFlowContainer Text { get; set; }

    protected LocalisableString InternalText { get; set; }
    protected Colour4 OriginColour { get; set; }
    protected SpriteIcon Icon { get; set; }
    protected SpriteText Title { get; set; }
    protected CircularContainer Separator { get; set; }

    /// <summary>
    /// Filled in at load time. Complete reaches the notification centre's task list and task
    /// container through it.
    /// </summary>
    [Resolved]
    private ModulesOverlay ModulesOverlay { get; set; }

    public NotificationSource Source { get; set; }

    public Action OnComplete { get; set; }

    public NorlaRixTask(LocalisableString text, Colour4 colour, NotificationSource source, int total = 1, Action onComplete = null)
    {
        Total = total;
        Done = 0f;
        OnComplete = onComplete;
        InternalText = text;
        OriginColour = colour;
        Masking = true;
        Source = source;
        CornerRadius = 10f;
        Anchor = Origin = Anchor.TopCentre;
        RelativeSizeAxes = Axes.X;
        AutoSizeAxes = Axes.Y;
    }

    /// <summary>
    /// Stretches the 10x10 dot into a 30-tall pill over 100 ms. Returning true marks the hover as
    /// handled; OnHoverLost shrinks it back to 10.
    /// </summary>
    protected override bool OnHover(HoverEvent e)
    {
        Separator.ResizeHeightTo(30f, 100, osu.Framework.Graphics.Easing.Out);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        Separator.ResizeHeightTo(10f, 100, osu.Framework.Graphics.Easing.Out);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(
            new Box
            {
                Colour = GameColors.Foreground2,
                Depth = 1f,
                RelativeSizeAxes = Axes.Both
            }
        );

        // The bottom padding of 40 keeps the text clear of the 10-tall progress bar, which sits 15
        // above the card's bottom edge.
        Text = new TextFlowContainer(t => t.Font = new FontUsage("Varela", 25))
        {
            Text = InternalText,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Padding = new MarginPadding()
            {
                Top = 20f,
                Bottom = 40f,
                Left = 30f,
                Right = 10f
            },
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Depth = 0f,
        };

        AddInternal(Text);

        AddInternal(Separator = new CircularContainer
        {
            Masking = true,
            Size = new Vector2(10f),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 10f,
            Depth = 0f,
            Children = new Drawable[]
            {
                new Box
                {
                    Colour = OriginColour,
                    RelativeSizeAxes = Axes.Both,
                }
            }
        });

        // Fixed 440-wide track. The Advancement box inside it starts at relative width 0 and grows
        // to Done / Total of the track.
        AddInternal(new CircularContainer
        {
            Masking = true,
            Size = new Vector2(440f, 10f),
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Y = -15f,
            Children = new Drawable[]
            {
                // The background
                new Box
                {
                    Colour = GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                },

                // The advancement bar
                Advancement = new Box
                {
                    Colour = OriginColour,
                    RelativeSizeAxes = Axes.Both,
                    Width = 0f,
                },
            }
        });
    }

    /// <summary>
    /// Give advancement to the current norlarix task
    /// </summary>
    /// <param name="text">The text to show</param>
    /// <param name="done">The complete state</param>
    public void SetProgress(float done, LocalisableString text = default)
    {
        // The width change waits on the drawable's scheduler. Done, set below, changes at once,
        // before the animation runs.
        Schedule(() =>
        {
            // Jumps any running animation to its end, so calls in quick succession don't stack
            // transforms on Width.
            Advancement.FinishTransforms(false);
            // Example: Total 4 and done 3 give a relative width of 0.75, which is 330 of the
            // 440-unit track.
            Advancement.TransformTo(nameof(Advancement.Width), done / Total, 100, osu.Framework.Graphics.Easing.Out);
        });

        Done = done;

        // If text is left at its default, the message stays as it is and only the bar moves.
        if (text != default)
        {
            Schedule(() =>
            {
                Text.Text = text;
            });
        }
    }

    /// <summary>
    /// Complete a norlarix task
    /// </summary>
    public void Complete()
    {
        // The list removal, expiry and Reload run together on the scheduler, so the centre is
        // rebuilt only after this card has left its lists.
        Schedule(() =>
        {
            ModulesOverlay.NotifCenter.NotifContainer.TaskList.Remove(this);
            ModulesOverlay.NotifCenter.NotifContainer.TaskContainer.RemoveEvent(this);
            Expire();
            ModulesOverlay.NotifCenter.NotifContainer.Reload();
        });

        // Runs at once on the caller's thread, so the callback fires before the queued removal
        // above has run.
        OnComplete?.Invoke();
    }
}
