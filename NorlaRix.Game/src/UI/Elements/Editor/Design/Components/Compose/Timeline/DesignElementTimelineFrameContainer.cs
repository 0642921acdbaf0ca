/*
 * Shows one timeline row for a single transformation type of a designable element. The row has a
 * header with the type name, a chevron and warning icons, a body strip where clicks seek the audio
 * track and double-clicks add keyframes, and an expandable panel with min/max labels and a value
 * graph. Load builds the drawables and ends with InvalidateFrames, which filters the element's
 * keyframes into Frames and rebuilds the keyframe drawables. Update runs every frame: it lays
 * everything out again from RightWidth, passes StartTime/EndTime down to the children, and
 * refreshes the warnings and the graph. Changes go outward through the three events at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;
using Box = osu.Framework.Graphics.Shapes.Box;
using DoubleClickEvent = osu.Framework.Input.Events.DoubleClickEvent;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;

public class DesignElementTimelineFrameContainer : Container
{
    /// <summary>
    /// Transformation types whose values are Colour4 rather than numbers. Membership picks colour
    /// interpolation, a white default value and the colour graph.
    /// </summary>
    private static readonly DesignableTransformationType[] _transformationColours =
    [
        DesignableTransformationType.Colour,
        DesignableTransformationType.BorderColour,
        DesignableTransformationType.ShadowColour
    ];

    /// <summary>
    /// Used to seek the current track on click or key navigation, and to read the current audio
    /// time for the K shortcut.
    /// </summary>
    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    private Container<DesignElementTimelineKeyframe> FramesContainer { get; set; } = null!;
    private FlexContainer CantRenderKeyframes { get; set; } = null!;
    private FlexContainer FramesOutOfClamps { get; set; } = null!;
    private FlexContainer HeaderFlex { get; set; } = null!;
    private FlexContainer KeyframesFlex { get; set; } = null!;
    private SpriteIcon DropDownIcon { get; set; } = null!;
    /// <summary>
    /// Filled lazily by Editor below. If no ComposeDesignEditor ancestor is found, the field stays
    /// null and every later access searches again.
    /// </summary>
    private ComposeDesignEditor _editor = null!;
    /// <summary>
    /// StartTime and EndTime set the visible time window. The body strip maps linearly from
    /// StartTime at its left edge to EndTime at its right edge.
    /// </summary>
    public double StartTime { get; set; } = 0;
    public double EndTime { get; set; } = 1;
    private DesignableTransformationType TransformationType { get; }
    private DesignableElement DesignableElement { get; }

    /// <summary>
    /// Holds only this row's transformation type. The same list object is handed to
    /// Graph.Keyframes, so sorting it in place also reorders the graph's data.
    /// </summary>
    private List<DesignKeyframe> Frames { get; set; } = new();

    /// <summary>
    /// Becomes false when more than 350 frames match. The keyframe drawables are then skipped and
    /// the ban icon is shown.
    /// </summary>
    private bool CanRenderKeyframes { get; set; } = true;

    private bool IsExpanded { get; set; } = false;

    private bool IsColour { get; }

    private Container DataContainer { get; set; } = null!;
    private SpriteText MaxValueText { get; set; } = null!;
    private SpriteText MinValueText { get; set; } = null!;
    private IDesignElementTimelineGraph Graph { get; set; } = null!;

    /// <summary>
    /// Width of the left header column. The body, the keyframes and the graph all start at this x
    /// and take the remaining DrawWidth.
    /// </summary>
    public float RightWidth { get; set; }
    private ComposeDesignEditor Editor => _editor ??= this.FindClosestParent<ComposeDesignEditor>()!;

    public DesignElementTimelineFrameContainer(DesignableTransformationType transformationType,
        DesignableElement designableElement)
    {
        TransformationType = transformationType;
        DesignableElement = designableElement;

        IsColour = _transformationColours.Contains(transformationType);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // The height is fixed at 30 while loading. After load the height follows the children, so
        // the DataContainer resizing in Toggle grows the whole row.
        Height = 30;

        OnLoadComplete += _ => { AutoSizeAxes = Axes.Y; };

        var mainBox = new Container
        {
            RelativeSizeAxes = Axes.X,
            Height = 30,
            Masking = true,
            CornerRadius = 5,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background.Darken(0.5f),
                Depth = 1
            }
        };

        var hoverBox = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.White.Opacity(0.1f),
            Alpha = 0
        };

        // The clickable header region that toggles the data panel. Update narrows its width so it
        // never covers the warning icons.
        AddInternal(HeaderFlex = new FlexContainer
        {
            Height = 30,
            Width = RightWidth,
            Masking = true,
            CornerRadius = 5,
            Child = hoverBox,
            Depth = -0.5f
        });

        HeaderFlex.OnHoverEvent += _ => { hoverBox.FadeIn(100); };
        HeaderFlex.OnHoverLostEvent += _ => { hoverBox.FadeOut(100); };
        
        HeaderFlex.OnClickEvent += _ =>
        {
            Toggle();
        };

        DropDownIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.ChevronRight,
            Size = new Vector2(20),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.Centre,
            X = 20
        };
        
        // DrawWidth may not be final during load, so OnUpdate resets X and Width every frame.
        var bodyContainer = new FlexContainer
        {
            Height = 30,
            Width = DrawWidth - RightWidth,
            X = RightWidth,
            Depth = -0.5f,
        };

        bodyContainer.OnUpdate += _ =>
        {
            bodyContainer.X = RightWidth;
            bodyContainer.Width = DrawWidth - RightWidth;
        };

        // Maps the click's x to a time. With a 400-wide body, a click at x=100, StartTime 1000 and
        // EndTime 5000 give a ratio of 0.25, which seeks to 1000 + 0.25 × 4000 = 2000.
        bodyContainer.OnClickEvent += e =>
        {
            var width = bodyContainer.ToLocalSpace(e.ScreenSpaceMouseDownPosition).X;
            var ratio = width / bodyContainer.DrawWidth;
            var currentLength = EndTime - StartTime;
            var newTime = StartTime + ratio * currentLength;
            
            AudioManager.CurrentTrack.Seek(newTime);
        };
        
        // Uses the same x-to-time mapping as a single click, but creates a keyframe at that time.
        bodyContainer.OnDoubleClickEvent += e =>
        {
            var width = bodyContainer.ToLocalSpace(e.ScreenSpaceMouseDownPosition).X;
            var ratio = width / bodyContainer.DrawWidth;
            var currentLength = EndTime - StartTime;
            var newTime = StartTime + ratio * currentLength;

            CreateKeyFrame(newTime);
        };

        AddInternal(bodyContainer);
        
        mainBox.Add(new SpriteText
        {
            Text = TransformationType.ToString(),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 35,
            Depth = -1,
            Font = new FontUsage("Varela", size: 20),
        });

        mainBox.Add(DropDownIcon);


        Add(FramesContainer = new Container<DesignElementTimelineKeyframe>
        {
            X = RightWidth,
            Width = DrawWidth - RightWidth,
            RelativeSizeAxes = Axes.Y,
            Masking = true,
            Depth = -2
        });
        
        // Anchored at its top-right corner 10 units left of the body. Update keeps its X current
        // and toggles its alpha.
        mainBox.Add(CantRenderKeyframes = new FlexContainer
        {
            X = RightWidth - 10,
            Origin = Anchor.TopRight,
            Size = new Vector2(30),
            Child = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Ban,
                Size = new Vector2(20),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            },
            TooltipText = EditorStrings.TimelineCantRenderKeyframes,
            TooltipDesc = EditorStrings.TimelineCantRenderKeyframesDesc,
            Colour = Colour4.Red,
            Alpha = 0,
            Depth = -1
        });
        
        // Update shows this icon and shifts it left by 30 when the ban icon is also visible.
        mainBox.Add(FramesOutOfClamps = new FlexContainer
        {
            X = RightWidth - 10,
            Origin = Anchor.TopRight,
            Size = new Vector2(30),
            Child = new SpriteIcon
            {
                Icon = FontAwesome.Solid.ExclamationTriangle,
                Size = new Vector2(20),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre
            },
            TooltipDesc = EditorStrings.DesignKeyframeOutOfBoundsDesc,
            Colour = GameColors.Secondary,
            Alpha = 0,
            Depth = -1
        });
        
        AddInternal(mainBox);
        
        // The panel starts at a height of 0 (collapsed). Its Y of 30 - 5 = 25 tucks it under the
        // rounded bottom corners of mainBox.
        var dataContainer = new Container
        {
            RelativeSizeAxes = Axes.X,
            Height = 0,
            Masking = true,
            Y = 30 - mainBox.CornerRadius,
            Depth = 0.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.Black,
                Depth = 1,
            }
        };

        DataContainer = dataContainer;
        
        dataContainer.Add(MaxValueText = new SpriteText
        {
            Origin = Anchor.TopRight,
            X = RightWidth - 15,
            Y = 5,
            Font = new FontUsage("Varela", size: 20)
        });

        dataContainer.Add(MinValueText = new SpriteText
        {
            Origin = Anchor.BottomRight,
            Anchor = Anchor.BottomLeft,
            X = RightWidth - 15,
            Font = new FontUsage("Varela", size: 20)
        });

        // Colour rows get the colour graph and other rows the numeric graph. Both are used through
        // IDesignElementTimelineGraph.
        if (!IsColour)
        {
            var graph = new DesignElementTimelineGraph
            {
                X = RightWidth,
                Y = mainBox.CornerRadius,
                Width = DrawWidth - RightWidth,
                Height = 100,
            };
            dataContainer.Add(graph);
            Graph = graph;
        }
        else
        {
            var graph = new DesignElementTimelineGraphColour
            {
                X = RightWidth,
                Y = mainBox.CornerRadius,
                Width = DrawWidth - RightWidth,
                Height = 100,
            };
            dataContainer.Add(graph);
            Graph = graph;
        }

        AddInternal(dataContainer);
        
        // This call must come last because it writes Graph.Keyframes and clears FramesContainer,
        // and both are created above.
        InvalidateFrames();
    }

    /// <summary>
    /// Inserts a keyframe at targetTime. Its value is interpolated between the neighbouring frames,
    /// so adding it does not change the current curve at that point.
    /// </summary>
    private void CreateKeyFrame(double targetTime)
    {
        DesignKeyframe frame;

        if (Frames.Count > 0)
        {
            Frames.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));

            // The clamping below lets a target before the first frame use the first frame, and a
            // target after the last frame use the last frame for both neighbours.
            var prevFrameIndex = Frames.FindNearestIndexBefore(s => s.AudioTime, targetTime);
            var nextFrameIndex = prevFrameIndex + 1;

            var prevFrame = Frames[Math.Max(prevFrameIndex, 0)];
            var nextFrame = Frames[Math.Min(nextFrameIndex, Frames.Count - 1)];

            //Calculate lerp
            object value;

            if (IsColour)
            {
                // Convert.ToSingle accepts whichever boxed numeric type a frame's Value holds.
                // Colour values are cast directly.
                value = MathUtils.CalculateLerp(prevFrame.AudioTime, nextFrame.AudioTime, targetTime,
                    (Colour4)prevFrame.Value, (Colour4)nextFrame.Value, nextFrame.Easing);
            }
            else
            {
                value = MathUtils.CalculateLerp(prevFrame.AudioTime, nextFrame.AudioTime, targetTime,
                    Convert.ToSingle(prevFrame.Value), Convert.ToSingle(nextFrame.Value),
                    nextFrame.Easing);
            }

            // The new frame copies the next frame's easing, so the segment it splits keeps its
            // easing.
            frame = new DesignKeyframe
            {
                Transformation = TransformationType,
                AudioTime = targetTime,
                Value = value,
                Easing = nextFrame.Easing
            };
        }
        else
        {
            // With no existing frames there is nothing to interpolate from, so the value defaults
            // to white or 0 with no easing.
            var value = IsColour ? (object)Colour4.White : 0f;

            frame = new DesignKeyframe
            {
                Transformation = TransformationType,
                AudioTime = targetTime,
                Value = value,
                Easing = Easing.None
            };
        }

        // The element's list holds every transformation type, so it is re-sorted by time. Frames
        // in this row changes only when InvalidateFrames runs again.
        DesignableElement.Keyframes.Add(frame);
        
        DesignableElement.Keyframes.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));

        TriggerFrameInvalidation();

        // Opens the inspector on the new frame and forwards its edits through this row's
        // OnChangeTrigger. The viewer is then redrawn to show the new value.
        if (Editor is not null)
        {
            Editor.KeyframeInspector = new DesignElementKeyframeInspector(frame);
            Editor.KeyframeInspector.OnChangeTrigger += () =>
            {
                OnChangeTrigger?.Invoke();
            };
            
            Editor.Viewer.InvalidateDesign();
        }
    }


    private void Toggle()
    {
        IsExpanded = !IsExpanded;
        
        // Expands the panel to a height of 105 (the 100-high graph plus margin) and turns the
        // chevron to point down, or reverses both.
        DataContainer.ResizeHeightTo(IsExpanded ? 105 : 0, 200, Easing.OutQuint);
        DropDownIcon.RotateTo(IsExpanded ? 90 : 0, 200, Easing.OutQuint);
    }

    protected override void Update()
    {
        FramesContainer.X = RightWidth;
        FramesContainer.Width = DrawWidth - RightWidth;

        HeaderFlex.Width = RightWidth - 10;

        // Passes the visible window to each keyframe drawable so it can place itself along the
        // body.
        foreach (var child in FramesContainer)
        {
            child.StartTime = StartTime;
            child.EndTime = EndTime;
        }

        // Counts frames outside the visible window. A non-zero count shows the warning icon with
        // that number.
        int amountOutOfClamps = Frames.Count(s => s.AudioTime < StartTime || s.AudioTime > EndTime);
        // Adds up the width of the visible icons, 30 each, placed right to left. The header's
        // click area shrinks by this total.
        int totalAdded = 0;
        
        CantRenderKeyframes.X = RightWidth - 10;

        if (!CanRenderKeyframes)
        {
            totalAdded = 30;
            CantRenderKeyframes.Alpha = 1;
        }
        else
        {
            CantRenderKeyframes.Alpha = 0;
        }
        
        MaxValueText.X = RightWidth - 15;
        MinValueText.X = RightWidth - 15;

        // Colour rows keep a fixed 0–255 scale. Numeric rows compute real extrema only while
        // expanded; for example, values 0.5, 2 and -1 label 2.00 and -1.00.
        double maxValue = 255;
        double minValue = 0;

        if (Frames.Count == 0)
        {
            maxValue = 0;
            minValue = 0;
        }
        else
        {
            if (!IsColour && IsExpanded)
            {
                maxValue = Frames.Max(k => Convert.ToDouble(k.Value));
                minValue = Frames.Min(k => Convert.ToDouble(k.Value));
            }
        }
        
        MaxValueText.Text = $"{maxValue:0.00}";
        MinValueText.Text = $"{minValue:0.00}";
        
        // The path is rebuilt only while the panel is visible and cleared while collapsed.
        if (IsExpanded)
        {
            Graph.UpdatePath(maxValue, minValue);
            Graph.StartTime = (float)StartTime;
            Graph.EndTime = (float)EndTime;
            
            ((Drawable)Graph).X = RightWidth;
            ((Drawable)Graph).Width = DrawWidth - RightWidth;
        }
        else
        {
            Graph.ClearPath();
        }
        
        if (amountOutOfClamps > 0)
        {
            FramesOutOfClamps.Alpha = 1;
            FramesOutOfClamps.X = RightWidth - 10 - totalAdded;
            FramesOutOfClamps.TooltipText = EditorStrings.DesignKeyframeOutOfBounds(amountOutOfClamps);
            
            totalAdded += 30;
        }
        else
        {
            FramesOutOfClamps.Alpha = 0;
        }
        
        // Repeats the width set above, now reduced by the icons shown this frame.
        HeaderFlex.Width = RightWidth - 10 - totalAdded;
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        switch (e.Key)
        {
            case Key.Down:
            {
                // Acts only when a live inspector is editing this row's type. If its keyframe is
                // not in Frames, IndexOf returns -1, so Down selects the first frame.
                if (Editor?.KeyframeInspector is {IsAlive: true} &&
                    Editor.KeyframeInspector.Keyframe.Transformation == TransformationType &&
                    Frames.Count > 0)
                {
                    var index = Frames.IndexOf(Editor.KeyframeInspector.Keyframe) + 1;

                    if (index >= Frames.Count)
                    {
                        index = 0;
                    }

                    Editor.KeyframeInspector = new DesignElementKeyframeInspector(Frames[index]);

                    AudioManager.CurrentTrack.Seek(Frames[index].AudioTime);
                    return true;
                }

                return false;
            }

            case Key.Up:
            {
                if (Editor?.KeyframeInspector is {IsAlive: true} &&
                    Editor.KeyframeInspector.Keyframe.Transformation == TransformationType &&
                    Frames.Count > 0)
                {
                    // Wraps around: -1 becomes the last index, and a keyframe missing from Frames
                    // gives -2, which also becomes the last index.
                    var index = Frames.IndexOf(Editor.KeyframeInspector.Keyframe) - 1;

                    if (index < 0)
                    {
                        index = Frames.Count - 1;
                    }

                    Editor.KeyframeInspector = new DesignElementKeyframeInspector(Frames[index]);

                    AudioManager.CurrentTrack.Seek(Frames[index].AudioTime);
                    return true;
                }

                return false;
            }
            
            case Key.K:
            {
                // && binds tighter than ||, so hovering alone is enough. After handling, the key
                // still falls through to base.
                if (IsHovered || Editor?.KeyframeInspector is {IsAlive: true} && Editor.KeyframeInspector.Keyframe.Transformation == TransformationType)
                {
                    CreateKeyFrame(AudioManager.AudioTime); 
                }
                break;
            }
        }
        
        return base.OnKeyDown(e);
    }

    /// <summary>
    /// Raises both events, so subscribers can reload the frames and mark the design as changed.
    /// </summary>
    public void TriggerFrameInvalidation()
    {
        OnFrameInvalidated?.Invoke();
        OnChangeTrigger?.Invoke();
    }

    /// <summary>
    /// Rebuilds Frames from the element's keyframes and replaces all keyframe drawables. Graph
    /// still receives the frames when there are too many to draw.
    /// </summary>
    public void InvalidateFrames()
    {
        CanRenderKeyframes = true;
        
        Frames.Clear();
        Frames = DesignableElement.Keyframes
            .Where(k => k.Transformation == TransformationType).ToList();
        Graph.Keyframes = Frames;

        FramesContainer.Clear();

        if (Frames.Count > 350)
        {
            CanRenderKeyframes = false;
            return;
        }

        // Each drawable forwards its edits to OnChangeTrigger and its delete requests to
        // DeleteKeyframe.
        FramesContainer.AddRange(Frames.Select(k =>
        {
            var keyframe = new DesignElementTimelineKeyframe(k);
            
            keyframe.OnChangeTrigger += () =>
            {
                OnChangeTrigger?.Invoke();
            };
            
            keyframe.TriggerDelete += DeleteKeyframe;
            
            return keyframe;
        }));
    }

    /// <summary>
    /// Removes nothing itself. Subscribers to OnKeyframeDeleted must take the keyframe out of the
    /// element and invalidate again.
    /// </summary>
    private void DeleteKeyframe(DesignKeyframe keyframe)
    {
        OnKeyframeDeleted?.Invoke(keyframe);
        OnChangeTrigger?.Invoke();
    }

    public event Action OnFrameInvalidated;
    public event Action<DesignKeyframe> OnKeyframeDeleted;
    public event Action OnChangeTrigger; 
}
