/*
 * Displays and edits the keyframe timeline of one selected designable element: a delimiter bar, a
 * scrollable column with one frame row per available action, a seek strip with a playhead, and a
 * bottom range slider. The visible window is kept as the fractions TimeStart and TimeEnd of the
 * element's span, or of the whole track for scenery elements. Slider, click and scroll handlers
 * only change those two fractions. Each frame, Update turns them into absolute milliseconds and
 * pushes the result to the labels, the playhead and every frame row. Select rebuilds the whole
 * panel by clearing it and running Load again, and frame-row events are relayed outward through
 * this class's own events.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osuTK;
using System.Linq;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Utils;
using Container = osu.Framework.Graphics.Containers.Container;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;

public partial class DesignElementTimeline : Container
{
    /// <summary>
    /// Null while nothing is selected; Update reads it only once _ready is set, and that only
    /// happens when Load got past its empty-selection branch.
    /// </summary>
    private DesignableElement DesignableElement => DesignableDrawable?.Element;

    private DesignableDrawable DesignableDrawable { get; set; }
    public float RightWidth { get; set; }
    private Box Delimiter { get; set; }
    private FlexContainer Slider { get; set; }
    /// <summary>
    /// TimeStart defaults to 0 and TimeEnd to 1, so the window starts at the full span; Select does
    /// not reset them, so the zoom carries over to the next selected element.
    /// </summary>
    private float TimeEnd { get; set; } = 1;
    
   
    private Container TimeIndicator { get; set; }
    private FlexContainer SliderTail { get; set; }
    private FlexContainer SliderHead { get; set; }
    private FlexContainer SliderContainer { get;  set; }
    
    
    private SpriteText StartTimeText { get; set; }
    private SpriteText EndTimeText { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }
    private float TimeStart { get; set; }
    /// <summary>
    /// Gates the body of Update, so no element, label or row is read before Load has built them.
    /// </summary>
    private bool _ready;
    public event Action<DesignKeyframe> OnKeyFrameDeleted;
    public event Action OnKeyframeInvalidated;
    public event Action OnChangeTrigger;

    /// <summary>
    /// Tracks the same rows that were added to the scroll column, so Update and InvalidateFrames
    /// can reach them without walking the drawable tree.
    /// </summary>
    private List<DesignElementTimelineFrameContainer> FrameTimelines { get; } = new();

    /// <summary>
    /// _ready is cleared before the old drawables are removed, so Update stops touching the old
    /// rows; the list is emptied so stale rows get no more time updates.
    /// </summary>
    public void Select(DesignableDrawable drawable)
    {
        _ready = false;
        DesignableDrawable = drawable;
        Clear();
        FrameTimelines.Clear();
        Load();
    }

    /// <summary>
    /// Runs once through dependency loading and again on every Select; with no drawable it adds
    /// only the delimiter, hidden, and a hint text, then returns.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(Delimiter = new Box
        {
            Width = 5,
            RelativeSizeAxes = Axes.Y,
            Origin = Anchor.TopCentre,
            Colour = GameColors.Secondary,
            Alpha = DesignableElement != null ? 1 : 0,
        });
        
        // Returning here leaves _ready false, so Update only keeps positioning the delimiter.
        if (DesignableDrawable == null)
        {
            AddInternal(new TextFlowContainer(s=> { s.Font = new FontUsage(size: 30, family: "Varela"); })
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                AutoSizeAxes = Axes.Y,
                Alpha = 0.4f,
                TextAnchor = Anchor.Centre,
                RelativeSizeAxes = Axes.X,
                Width = 0.8f,
                Text = EditorStrings.DesignCreateObject
            });
            return;
        }

        
        var elementColumn = new FillFlowContainer
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Direction = FillDirection.Vertical,
            Spacing = new Vector2(5),
        };

        // The initial height uses the load-time DrawHeight, leaving 20 px at the top for the seek
        // band and labels and 20 px at the bottom for the slider; the OnUpdate handler below keeps
        // it in sync on resize.
        var section = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.X,
            Height = DrawHeight - 40,
            Y = 20,
            Depth = 0.5f,
            ScrollbarVisible = true,
            Child = elementColumn
        };

        // TimeIndicator is assigned further down, but this handler runs only during later updates,
        // when it is already set.
        section.OnUpdate += _ =>
        {
            section.Height = DrawHeight - 40;
            TimeIndicator.Height = DrawHeight - 20;
        };
        AddInternal(section);
        
        LoadSlider();

        // The playhead is a 20 px knob over a 2 px line; depth -1 draws it above the rows, and
        // Update sets its X and visibility.
        AddInternal(TimeIndicator = new CircularContainer
        {
            Width = 10,
            Height = DrawHeight - 20,
            Origin = Anchor.TopCentre,
            Depth = -1,
            Children = new Container[]
            {
                new CircularContainer
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 20,
                    Masking = true,
                    Colour = Colour4.White.Darken(0.2f),
                    Child = new Box { RelativeSizeAxes = Axes.Both },
                    Depth = -1,
                },
                new CircularContainer
                {
                    RelativeSizeAxes = Axes.Y,
                    Width = 2,
                    Masking = true,
                    Child = new Box { RelativeSizeAxes = Axes.Both },
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre
                }
            }
        });

        // An invisible 20 px hit strip across the top, right of the delimiter, that turns clicks
        // and drags into track seeks.
        var seekContainer = new FlexContainer
        {
            Height = 20,
            X = RightWidth + 2.5f,
            Width = DrawWidth - RightWidth - 2.5f,
            Depth = -1.1f
        };

        seekContainer.OnUpdate += _ => {
            // Stays 10 px short of the right edge, matching the seekWidth that Update uses to
            // place the playhead, so the point clicked lines up with the playhead.
            var newWidth = DrawWidth - seekContainer.X - 10;
            seekContainer.Width = newWidth;
            seekContainer.X = RightWidth + 2.5f;
        };

        // Maps the pointer's fraction across the strip into the visible window. For example, with
        // an element from 10000 to 20000 ms and a window of 0.25 to 0.75, the window covers 12500
        // to 17500 ms, and a click at 40% of the strip seeks to 12500 + 0.4 * 5000 = 14500 ms.
        var seek = (Vector2 pos) =>
        {
            var lpos = seekContainer.ToLocalSpace(pos);
            var newTime = lpos.X / seekContainer.DrawWidth;
            var timeLine = DesignableElement.EndTime - DesignableElement.StartTime;
            var elementStart = DesignableElement.StartTime + (TimeStart * timeLine);
            var elementEnd = DesignableElement.StartTime + (TimeEnd * timeLine);

            // Scenery elements take their window from the track length rather than from the
            // element's own start and end.
            if (DesignableElement is SceneryDesignElement)
            {
                elementStart = AudioManager.CurrentTrack.Length * TimeStart;
                elementEnd = AudioManager.CurrentTrack.Length * TimeEnd;
            }

            var delta = elementEnd - elementStart;
            var elementTime = elementStart + (newTime * delta);
            AudioManager.CurrentTrack.Seek(elementTime);
        };
        seekContainer.OnClickEvent += e => seek(e.ScreenSpaceMouseDownPosition);
        // Starting a drag seeks at once to the press point, so the seek does not wait for the
        // first movement.
        seekContainer.OnDragStartEvent += e => seek(e.ScreenSpaceMouseDownPosition);
        seekContainer.OnDragEvent += (e) =>
        {
            // Drag samples whose previous pointer X lies outside the strip are skipped, so moving
            // past either end does not seek beyond the window.
            if (e.ScreenSpaceLastMousePosition.X > seekContainer.ScreenSpaceDrawQuad.TopRight.X ||
                e.ScreenSpaceLastMousePosition.X < seekContainer.ScreenSpaceDrawQuad.TopLeft.X) return;
            seek(e.ScreenSpaceMousePosition);
        };
        
        AddInternal(seekContainer);

        
        AddInternal(StartTimeText = new SpriteText() {Font = new FontUsage(size: 20, family: "Varela"), X = RightWidth + 10, Shadow = true, Depth = -1.1f});
        AddInternal(EndTimeText = new SpriteText() {Font = new FontUsage(size: 20, family: "Varela"), X = -10, Anchor = Anchor.TopRight, Origin = Anchor.TopRight, Shadow = true, Depth = -1.1f});
        // One row per action type the drawable offers, and each row's width follows the panel's
        // width on every update.
        foreach (var type in DesignableDrawable.AvailableActions)
        {
            var frame = new DesignElementTimelineFrameContainer(type, DesignableElement)
            {
                Width = DrawWidth - 20,
                Origin = Anchor.TopCentre,
                Anchor = Anchor.TopCentre,
            };
            frame.Depth = 0.5f;

            frame.OnUpdate += _ =>
            {
                frame.Width =  DrawWidth - 20;
            };
            
            // Row invalidations go through InvalidateFrames, so every row, the drawable and
            // outside listeners refresh together.
            frame.OnFrameInvalidated += InvalidateFrames;
            frame.OnKeyframeDeleted += DeleteKeyFrame;
            frame.OnChangeTrigger += () => OnChangeTrigger?.Invoke();
            elementColumn.Add(frame);
            FrameTimelines.Add(frame);
        }
        
        // Scheduled rather than set at once, so Update starts driving the new rows only on a later
        // frame.
        Schedule(() =>  _ready = true);
    }

    /// <summary>
    /// Builds the bottom range bar. The thumb spans TimeStart to TimeEnd of the track; dragging a
    /// handle changes one end, dragging the body pans, clicking the track centres the thumb there,
    /// and scrolling pans or, with Ctrl, zooms.
    /// </summary>
    private void LoadSlider()
    {
        AddInternal(SliderContainer = new FlexContainer
        {
            Width = DrawWidth - RightWidth - 2.5f - 20,
            X = -10,
            Height = 20,
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            Depth = -1.1f
        });

        SliderContainer.Add(new Box 
        { 
            RelativeSizeAxes = Axes.Both, 
            Colour = GameColors.Background.Darken(0.5f),
            Depth = 1,
        });

        var sliderBG = new Box { RelativeSizeAxes = Axes.Both, Colour = GameColors.Foreground2 };

        SliderHead = new FlexContainer
        {
            Width = 20,
            Height = 20,
            Masking = true,
            CornerRadius = 10,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            Colour = GameColors.Foreground4,
            Children = new Drawable[]
            {
                new Box { RelativeSizeAxes = Axes.Both }
            }
        };

        SliderHead.OnHoverEvent += _ => { SliderHead.FadeColour(Colour4.White, 100, Easing.Out); };

        SliderHead.OnHoverLostEvent +=
            _ => { SliderHead.FadeColour(GameColors.Foreground4, 300, Easing.InOutCubic); };

        SliderTail = new FlexContainer
        {
            Anchor = Anchor.CentreRight,
            Origin = Anchor.Centre,
            Width = 20,
            Height = 20,
            Masking = true,
            CornerRadius = 10,
            Colour = GameColors.Foreground4,
            Children = new Drawable[]
            {
                new Box { RelativeSizeAxes = Axes.Both }
            }
        };

        SliderTail.OnHoverEvent += _ => { SliderTail.FadeColour(Colour4.White, 100, Easing.Out); };

        SliderTail.OnHoverLostEvent +=
            _ => { SliderTail.FadeColour(GameColors.Foreground4, 300, Easing.InOutCubic); };

        // Relative X positioning lets the per-update handler below write the fractions directly as
        // position and width.
        Slider = new FlexContainer
        {
            RelativeSizeAxes = Axes.Both,
            RelativePositionAxes = Axes.X,
            Children = new Drawable[]
            {
                sliderBG, SliderHead, SliderTail
            }
        };

        Slider.OnUpdate += _ =>
        {
            Slider.X = TimeStart;
            Slider.Width = TimeEnd - TimeStart;
        };
        
        Slider.OnHoverEvent += _ =>
        {
            sliderBG.FadeColour(GameColors.Foreground3, 100, Easing.Out);
        };
        
        Slider.OnHoverLostEvent +=
            _ => { sliderBG.FadeColour(GameColors.Foreground2, 100, Easing.Out); };

        Slider.OnClickEvent += _ => { };

        SliderHead.OnDragStartEvent += _ => { };

        SliderTail.OnDragStartEvent += _ => { };
        
        SliderHead.OnDragEvent += e =>
        {
            
            var relPos = (SliderContainer.ToLocalSpace(e.ScreenSpaceMousePosition).X / SliderContainer.DrawWidth);
            // Keeps the window at least 0.1 wide and starting no later than 0.9. For example, with
            // TimeEnd 0.5 the head cannot go past 0.4.
            relPos = Math.Clamp(relPos, 0, Math.Min(0.9f, TimeEnd- 0.1f));
            
            TimeStart = relPos;
        };

        SliderTail.OnDragEvent += e =>
        {
            var relPos = (SliderContainer.ToLocalSpace(e.ScreenSpaceMousePosition).X / SliderContainer.DrawWidth);
            // The mirror of the head rule: the tail stays at least 0.1 after TimeStart and never
            // falls below 0.1.
            relPos = Math.Clamp(relPos, Math.Max(TimeStart+0.1f, 0.1f), 1);
            TimeEnd = relPos;
        };

        // Shared by the two body-drag handlers: the cursor and thumb pixel positions captured at
        // drag start, so each drag event applies the total movement rather than adding up steps.
        float startXCursor = 0;
        float startXSlider = 0;
        Slider.OnDragStartEvent += e =>
        {
            startXCursor = SliderContainer.ToLocalSpace(e.ScreenSpaceMousePosition).X;
            startXSlider = Slider.DrawPosition.X;
        };
        
        Slider.OnDragEvent += (e) =>
        {
            var lCurrentPosCursor = SliderContainer.ToLocalSpace(e.ScreenSpaceMousePosition).X;
            var delta = lCurrentPosCursor - startXCursor;
            // New thumb position in pixels. Its width delta2 is kept, and an edge that would cross
            // 0 or 1 pins the thumb there; for example, a 0.3-wide thumb dragged to -0.05 becomes
            // 0 to 0.3.
            var x = (startXSlider + delta);
            var delta2 = TimeEnd - TimeStart;

            var relPosStart = x / SliderContainer.DrawWidth;
            
            var relPosEnd = relPosStart + delta2;

            if (relPosStart < 0f)
            {
                relPosStart = 0f;
                relPosEnd = delta2;
            } else if (relPosEnd > 1)
            {
                relPosEnd = 1;
                relPosStart = 1 - delta2;
            }
            
            TimeStart = relPosStart;
            TimeEnd = relPosEnd;
        };

        SliderContainer.OnClickEvent += e =>
        {
            // The clicked fraction becomes the window's centre and the width is kept; spill past
            // either end is shifted back in. For example, a 0.4 window clicked at 0.9 gives 0.7 to
            // 1.1, which becomes 0.6 to 1.0.
            var relClick = (SliderContainer.ToLocalSpace(e.ScreenSpaceMouseDownPosition).X / SliderContainer.DrawWidth);


            var delta = TimeEnd - TimeStart;

            var relStartClick = relClick - (delta / 2);
            var relEndClick = relClick + (delta / 2);

            if (relEndClick > 1)
            {
                relStartClick -= (relEndClick - 1);
                relEndClick = 1;
            }

            if (relStartClick < 0)
            {
                relEndClick -= relStartClick;
                relStartClick = 0;
            }

            TimeStart = relStartClick;
            TimeEnd = relEndClick;
        };

        SliderContainer.OnScrollEvent += e =>
        {
            if (e.ScrollDelta.Y == 0) return;

            var dir = e.ScrollDelta.Y;
            
            
            // Ctrl+scroll zooms about the window's centre by 10% of the current width per scroll
            // unit, with positive scroll narrowing it, clamped to widths of 0.1 to 1. For example,
            // width 0.5 centred at 0.5 with one unit gives 0.45, so the window becomes 0.275 to
            // 0.725.
            if (e.ControlPressed)
            {
                var d = TimeEnd - TimeStart;
                var c = TimeStart + d / 2;
                var dt = (d / 10) * dir * -1;
                var d2 = Math.Clamp(d + (dt), 0.1f, 1);
                var start = c - (d2 / 2);
                
                var end = c + (d2 / 2);

                if (end > 1)
                {
                    start -= (end - 1);
                    end = 1;
                }

                if (start < 0)
                {
                    end -= start;
                    start = 0;
                }
                
                TimeStart = start;
                TimeEnd = end;
                return;
            }

            // Plain scrolling pans by a tenth of the window width, positive scroll moving earlier;
            // at either end the window is pinned with its width kept.
            if (dir > 0)
            {
                var delta = TimeEnd - TimeStart;
                var amt = delta / 10;

                if (TimeStart - amt < 0f)
                {
                    TimeStart = 0f;
                    TimeEnd = delta;
                    return;
                }
                
                TimeStart -= amt;
                TimeEnd -= amt;
            }
            else
            {
                var delta = TimeEnd - TimeStart;
                var amt = delta / 10;

                if (TimeEnd + amt > 1)
                {
                    TimeStart = 1 - delta;
                    TimeEnd = 1;                    
                    return;
                }
                
                TimeStart += amt;
                TimeEnd += amt;
            }
        };

        SliderContainer.Add(Slider);
    }

    /// <summary>
    /// The delimiter follows RightWidth even before anything is selected; everything after the
    /// _ready check needs a built panel and a selected element.
    /// </summary>
    protected override void Update()
    {
        Delimiter.X = RightWidth;
        if (!_ready) return;
        StartTimeText.X = RightWidth + 10;
        var timeLine = DesignableElement.EndTime - DesignableElement.StartTime;

        var elementStart = DesignableElement.StartTime + (TimeStart * timeLine);
        var elementEnd = DesignableElement.StartTime + (TimeEnd * timeLine);


        if (DesignableElement is SceneryDesignElement)
        {
            elementStart = AudioManager.CurrentTrack.Length * TimeStart;
            elementEnd = AudioManager.CurrentTrack.Length * TimeEnd;
        }
        
        // The playhead's fraction of the visible window; outside 0 to 1 the playhead is hidden
        // rather than drawn past the strip.
        var relTimeIndicator = ((AudioManager.AudioTime - elementStart) / (elementEnd - elementStart));
        var w = RightWidth + 2.5f;
        var seekWidth = DrawWidth - w - 10;

        if (relTimeIndicator is < 0d or > 1d)
        {
            TimeIndicator.Alpha = 0;
        }
        else
        {
            TimeIndicator.Alpha = 1;
            TimeIndicator.X = w + (Convert.ToSingle(relTimeIndicator * seekWidth));
        }

        var start = TimeSpan.FromMilliseconds(Math.Round(elementStart));
        var end = TimeSpan.FromMilliseconds(Math.Round(elementEnd));
        // At the window's start edge the label shows the plain time in white; otherwise the
        // element's own start time is prefixed in parentheses and the label turns the secondary
        // colour to show the view is zoomed.
        if (TimeStart == 0)
        {
            StartTimeText.Text = start.ToString("g");
            StartTimeText.Colour = Colour4.White;
        }
        else
        {
            var realStart = TimeSpan.FromMilliseconds(Math.Round(DesignableElement.StartTime));
            StartTimeText.Text = $"({realStart:g}) {start:g}";
            StartTimeText.Colour = GameColors.Secondary;
        }

        if (TimeEnd == 1)
        {
            EndTimeText.Text = end.ToString("g");
            EndTimeText.Colour = Colour4.White;
        }
        else
        {
            var realEnd = TimeSpan.FromMilliseconds(Math.Round(DesignableElement.EndTime));
            EndTimeText.Text = $"{end:g} ({realEnd:g})";
            EndTimeText.Colour = GameColors.Secondary;
        }
        
        // Every row receives the absolute window and the seek strip's left offset each frame, so
        // rows never keep a stale range after a slider change.
        foreach (var containers in FrameTimelines)
        {
            containers.StartTime = elementStart;
            containers.EndTime = elementEnd;
            containers.RightWidth = w - 10;
        }
        
        base.Update();
    }

    /// <summary>
    /// Refreshes every row and the element's drawn content before telling listeners, so handlers of
    /// OnKeyframeInvalidated see the updated state.
    /// </summary>
    public void InvalidateFrames()
    {
        FrameTimelines.ForEach(f => f.InvalidateFrames());
        DesignableDrawable?.InvalidateContent();
        OnKeyframeInvalidated?.Invoke();
    }

    /// <summary>
    /// Only forwards the deletion and an invalidation notice; the rows themselves are not refreshed
    /// here.
    /// </summary>
    private void DeleteKeyFrame(DesignKeyframe keyframe)
    {
        OnKeyFrameDeleted?.Invoke(keyframe);
        OnKeyframeInvalidated?.Invoke();
    }
}
