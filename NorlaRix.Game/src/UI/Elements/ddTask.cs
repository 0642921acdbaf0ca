/*
 * Shows a task as a rounded card with text, a coloured side pill and a progress bar that fills as
 * steps finish out of Total. SetProgress schedules the bar's width change to done / Total and can
 * swap the text and resize the card. GetFileProgress adds the current download's fraction to the
 * whole steps already done. Complete removes the card from the notification centre's task list,
 * expires it and reloads that list.
 */
using System.Net;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
namespace NorlaRix.Game.UI.Elements;

public class ddTask : Container, ITimedDrawable
{
    /// <summary>
    /// Stamped from GameBase.UtcTime when the task is constructed.
    /// </summary>
    public long CreationTime { get; set; } = GameBase.UtcTime;

    public int   Total;
    /// <summary>
    /// A float, so whole finished steps plus part of the current one fit, such as 2.5 of 4.
    /// </summary>
    public float Done;
    public bool  IsDone;

    protected override bool OnHover(HoverEvent e)
    {
        // Grows the side pill from 10 to 30 units tall over 100 ms; returning true marks the hover
        // as handled.
        Separator.ResizeHeightTo(30, 100, Easing.Out);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        Separator.ResizeHeightTo(10, 100, Easing.Out);
    }

    private Box advancement;

    public TextFlowContainer Text;

    protected string InternalText;

    protected Colour4 OriginColour;

    protected SpriteIcon Icon;

    protected SpriteText Title;

    protected CircularContainer Separator;

    public NotificationSource Source;

    public System.Action OnComplete;

    /// <summary>
    /// Only stores values here; the child drawables are built later in load.
    /// </summary>
    public ddTask(string _text, Colour4 _colour, NotificationSource source, int total, System.Action onComplete = null)
    {
        Total = total;
        Done  = 0;

        OnComplete   = onComplete;
        InternalText = _text;
        OriginColour = _colour;
        Masking      = true;
        Source = source;
        CornerRadius = 10;
        Anchor = Origin = Anchor.TopCentre;
        RelativeSizeAxes = Axes.X;
    }

    public void GetFileProgress(object sender, DownloadProgressChangedEventArgs e)
    {
        // The byte counts pass through strings to become doubles, giving the current file's
        // fraction.
        double bytesIn    = double.Parse(e.BytesReceived.ToString());
        double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
        float  percentage = (float) (bytesIn / totalBytes);
        // Floor drops the old fraction: with Done at 2.3 and 512 of 1024 bytes received, this
        // calls SetProgress(2.5).
        SetProgress((float) System.Math.Floor(Done) + percentage);
    }

    [BackgroundDependencyLoader]
    private void load()
    {
        AddInternal(new Box
        {
            Colour           = GameColors.Foreground2,
            Depth            = 1,
            RelativeSizeAxes = Axes.Both,
        });

        AddInternal(Text = new TextFlowContainer(t => t.Font = new FontUsage("Varela", 25))
        {
            Text = InternalText,
            Anchor = Anchor.TopLeft,
            Origin = Anchor.TopLeft
        }.With(d =>
            {
                d.Padding = new MarginPadding()
                {
                    Top    = 20,
                    Bottom = 40,
                    Left   = 30,
                    Right  = 10
                };
                d.AutoSizeAxes = Axes.Y;
                d.RelativeSizeAxes = Axes.X;
                d.Depth= 0;
            }));

        AddInternal(Separator = new CircularContainer
        {
            Masking = true,
            Size    = new Vector2(10, 10),
            Anchor  = Anchor.CentreLeft,
            Origin  = Anchor.CentreLeft,
            X = 10,
            Depth = 0,
            Children = new Drawable[]
            {
                new Box
                {
                    Colour           = OriginColour,
                    RelativeSizeAxes = Axes.Both
                },
            },
        });

        // A track 440 units wide near the bottom; advancement's relative Width from 0 to 1 fills
        // it.
        AddInternal(new CircularContainer
        {
            Masking = true,
            Size    = new Vector2(440, 10),
            Anchor  = Anchor.BottomCentre,
            Origin  = Anchor.BottomCentre,
            Y       = -15,
            Children = new Drawable[]
            {
                new Box
                {
                    Colour           = GameColors.Background,
                    RelativeSizeAxes = Axes.Both
                },
                advancement = new Box
                {
                    Colour           = OriginColour,
                    RelativeSizeAxes = Axes.Both,
                    Width            = 0
                },
            },
        });
    }

    public void SetProgress(float done, string text = null)
    {
        try
        {
            Schedule(() =>
            {
                // Ends any running width animation first, so the new one starts from its final
                // value; with Total 4 and done 3, the bar then eases to 0.75.
                advancement.FinishTransforms();
                advancement.TransformTo("Width", done / Total, 100, Easing.Out);
            });
            // Set at once rather than in the scheduled action, so the next GetFileProgress floors
            // the new value.
            Done = done;

            if (text != null)
                Schedule(() =>
                {
                    Text.Text = text;


                    // The card is 80 tall for one 25-unit line and grows with the text; a
                    // Text.Height of 75 gives 130.
                    Height = 80 + (Text.Height - 25);
                });
        }
        catch (System.Exception e)
        {
            throw e;
        }
    }

    public void Complete()
    {
        Schedule(() =>
        {
            // Removes the card from the task list before expiring it, then rebuilds the
            // notification list.
            GameBase.Instance.Context.TaskBar.NotifCenter.NotifContainer.TaskList.Remove(this);

            Expire();

            GameBase.Instance.Context.TaskBar.NotifCenter.NotifContainer.Reload();
        });

        // Runs right away, before the scheduled removal above has happened.
        OnComplete?.Invoke();
    }
}
