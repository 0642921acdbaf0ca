/*
 * Builds the compose view of the design editor: a hierarchy panel on the left, an inspector on the
 * right, a collapsible keyframe timeline and a lifetime bar along the bottom, and a selection
 * outline over a 960 by 540 preview area. Selecting an element in the hierarchy passes it to the
 * lifetime bar, timeline and inspector. Each frame, the side panels and timeline are re-sized from
 * the current draw size. Edits reported by the hierarchy, inspector and timeline are forwarded
 * through one change event, and the inspector and timeline refresh each other's keyframes through
 * their events. SetDesign clears the children and builds the layout again for a new design.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Scenery;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components;

public partial class ComposeDesignEditor : Container
{
    #region Variables

    /// <summary>
    /// Backing field, so SetDesign can replace the design after construction, which the init-only
    /// property does not allow.
    /// </summary>
    private BeatmapDesign _beatmapDesign;

    private DesignElementKeyframeInspector _keyframeInspector;

    #endregion

    #region Events

    /// <summary>
    /// Raised whenever the hierarchy, inspector or timeline reports an edit, so owners subscribe
    /// here instead of to each child.
    /// </summary>
    public event Action OnChangeTrigger;

    #endregion

    public ComposeDesignEditor(DesignEngineEditorViewer viewer, Beatmap workingBeatmap, BindableDouble audioTime)
    {
        Viewer = viewer;
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;
    }

    public DesignEngineEditorViewer Viewer { get; }

    public BindableDouble AudioTime { get; }

    public Beatmap WorkingBeatmap { get; }

    private SceneryDrawable SceneryDrawable { get; set; }

    public BeatmapDesign BeatmapDesign
    {
        get => _beatmapDesign;
        init => _beatmapDesign = value;
    }

    [Resolved]
    private GameBase GameBase { get; set; }

    private DesignableDrawable SelectedElement { get; set; }

    private Container SelectIndicator { get; set; }

    private DesignElementLifetime Lifetime { get; set; }

    private DesignElementTimeline Timeline { get; set; }

    private DesignElementInspector Inspector { get; set; }

    /// <summary>
    /// This is the space reserved above the timeline, not the timeline's own height. Update sets
    /// the timeline to the draw height minus this value, so the minimum of 330 gives the tallest
    /// timeline.
    /// </summary>
    public BindableFloat TimelineHeight { get; } = new BindableFloat(630)
    {
        MinValue = 330,
        MaxValue = 630
    };

    public DesignElementKeyframeInspector KeyframeInspector
    {
        get => _keyframeInspector;
        set
        {
            // When one inspector replaces another, the old one is closed and the new one takes
            // over its position, so it appears where the old one was.
            if (_keyframeInspector is not null && value is not null)
            {
                _keyframeInspector.Close();
                value.Position = _keyframeInspector.Position;
            }

            _keyframeInspector = value;
            // Assigning null stores null without closing the current inspector. An inspector that
            // already has a parent is stored but not wired or added again.
            if (value is null || value.Parent is not null)
                return;

            _keyframeInspector.AttachOnDelete(DeleteKeyframe);

            _keyframeInspector.Anchor = Anchor.Centre;
            _keyframeInspector.Origin = Anchor.Centre;

            // Depth -1.1 draws it in front of the preview and timeline containers, which both use
            // -1.
            _keyframeInspector.Depth = -1.1f;
            AddInternal(_keyframeInspector);
        }
    }

    /// <summary>
    /// Builds and wires all child panels. SetDesign calls it again after clearing, so every
    /// subscription here is made anew on each rebuild.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        LeftMenu = new EditorDesignComposeHierarchy(Viewer, BeatmapDesign)
        {
            Height = 540,
            X = 10,
            Y = 10
        };

        LeftMenu.OnSelect += SelectElement;
        LeftMenu.OnScenerySelect += ScenerySelect;

        LeftMenu.OnChangeTrigger += () => OnChangeTrigger?.Invoke();

        LeftMenu.Add(new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });

        RightMenu = new Container
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Height = 540,
            X = -10,
            Y = 10
        };

        RightMenu.Add(new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 1
        });

        RightMenu.Add(Inspector = new DesignElementInspector
        {
            RelativeSizeAxes = Axes.Both
        });

        Inspector.OnChangeTrigger += () => OnChangeTrigger?.Invoke();

        TimeLineGraph = new Container
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Depth = -1,
            Y = -70
        };

        TimeLineGraph.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 0.5f
        });

        // Gradient strip that sits just above the timeline (top anchor, bottom origin) and stays
        // hidden until the timeline is extended. Clicking it collapses the timeline again.
        TimeLineGraph.Add(shadowBox = new BlockingBox
        {
            RelativeSizeAxes = Axes.X,
            Height = 330,
            Colour = ColourInfo.GradientVertical(
                Colour4.Black.Opacity(0),
                Colour4.Black.Opacity(0.5f)
            ),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.BottomCentre,
            Alpha = 0,
            Depth = 1,
        });

        TimeLineGraph.Add(Timeline = new DesignElementTimeline
        {
            RelativeSizeAxes = Axes.Both,
        });

        // Inspector edits reorder the hierarchy and redraw the timeline keyframes, and timeline
        // keyframe changes refresh the inspector's keyframe list.
        Inspector.InvalidateDrawOrder += LeftMenu.InvalidateDrawOrder;
        Inspector.InvalidateKeyframes += Timeline.InvalidateFrames;
        Timeline.OnKeyframeInvalidated += Inspector.RefreshKeyframes;

        Timeline.OnChangeTrigger += () => OnChangeTrigger?.Invoke();

        extendButtonBG = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.White.Opacity(0.3f),
            Alpha = 0,
        };
        extendButtonIcon = new SpriteIcon
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Icon = FontAwesome.Solid.ArrowUp,
            Size = new Vector2(15),
            Colour = Colour4.White
        };

        extendButton = new FlexContainer()
        {
            Width = 0,
            X = 5,
            Height = 20,
            Children = [
                extendButtonBG,
                extendButtonIcon
            ]
        };

        // Follows the timeline's right column each frame. At draw width 1920, Update gives
        // RightWidth 465, so the button is 452.5 wide, and it never goes below zero.
        extendButton.OnUpdate += _ => extendButton.Width = Math.Max(Timeline.RightWidth - 12.5f, 0);

        extendButton.OnHoverEvent += _ => extendButtonBG.FadeTo(1, 100, Easing.None);
        extendButton.OnHoverLostEvent += _ => extendButtonBG.FadeTo(0, 100, Easing.None);
        extendButton.OnClickEvent += _ => ExtendTimeline();

        shadowBox.OnClickEvent += _ => ExtendTimeline();
        // Runs after ExtendTimeline has started the fade and jumps the shadow straight to its end
        // state, so it vanishes at once on click.
        shadowBox.OnClickEvent += _ => shadowBox.FinishTransforms();

        TimeLineGraph.Add(extendButton);

        void ExtendTimeline()
        {
            // Extending moves TimelineHeight to its minimum, which enlarges the timeline. For
            // example, at draw height 1080 the timeline grows from 450 to 750 over 300 ms while
            // the arrow flips and the shadow fades in.
            _timelineExtended = !_timelineExtended;
            this.TransformBindableTo(TimelineHeight, _timelineExtended ? TimelineHeight.MinValue : TimelineHeight.MaxValue, 300, Easing.Out);
            extendButtonIcon.RotateTo(_timelineExtended ? 180 : 0, 300, Easing.Out);
            shadowBox.FadeTo(_timelineExtended ? 1 : 0, 300, Easing.Out);
        }

        TimeLineLifetime = new Container
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            RelativeSizeAxes = Axes.X,
            Width = 0.7f,
            Y = -10,
            Height = 50
        };

        TimeLineLifetime.Add(new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });

        TimeLineLifetime.Add(Lifetime = new DesignElementLifetime());

        AddInternal(LeftMenu);

        // Preview-sized box that matches the Viewer layout set in Update. It holds only the
        // selection outline, drawn against a 1920 by 1080 target size.
        AddInternal(new DrawSizePreservingFillContainer()
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            RelativeSizeAxes = Axes.None,
            X = 0,
            Width = 960,
            Height = 540,
            Y = 10,
            Depth = -1,
            Masking = true,
            TargetDrawSize = new Vector2(1920, 1080),
            Child = SelectIndicator = new Container
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Alpha = 0,
                BorderThickness = 5,
                BorderColour = Colour4.White,
                Colour = GameColors.Secondary,
                Masking = true,
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.White.Opacity(0.1f),
                },
            },
        });
        AddRangeInternal([RightMenu, TimeLineGraph, TimeLineLifetime]);
    }

    /// <summary>
    /// Scenery has no element of its own in the hierarchy, so this selects the drawable built by
    /// SetDesign, which stays null until SetDesign receives a non-null design.
    /// </summary>
    private void ScenerySelect()
    {
        SelectElement(SceneryDrawable);
    }

    /// <summary>
    /// Every selection path, scenery included, ends here, so all three panels see the same element.
    /// The timeline refresh is scheduled for a later update pass instead of running immediately.
    /// </summary>
    private void SelectElement(DesignableDrawable obj)
    {
        SelectedElement = obj;
        Lifetime.Select(obj);
        Timeline.Select(obj);
        Inspector.Select(obj);
        Schedule(InvalidateElementFrames);
    }

    public Container TimeLineLifetime { get; set; }
    public Container TimeLineGraph { get; set; }
    public Container RightMenu { get; set; }
    public EditorDesignComposeHierarchy LeftMenu { get; set; }
    private FlexContainer extendButton { get; set; }
    private Box extendButtonBG { get; set; }
    private SpriteIcon extendButtonIcon { get; set; }
    private BlockingBox shadowBox { get; set; }

    private bool _timelineExtended;

    #region Frame rendering

    protected override void Update()
    {
        base.Update();

        // The side panels share the width left beside the 960-wide preview, less 20 of margin
        // each. At draw width 1920, each panel is (1920 - 960) / 2 - 20 = 460.
        var otherSize = (DrawWidth - 960) / 2f - 20;

        LeftMenu.Width = otherSize;
        RightMenu.Width = otherSize;

        // The viewer is laid out every frame to the same 960 by 540 box at top centre as the
        // preview container, which keeps the outline aligned with it.
        Viewer.Anchor = Anchor.TopCentre;
        Viewer.Origin = Anchor.TopCentre;
        Viewer.X = 0;
        Viewer.Width = 960;
        Viewer.Height = 540;
        Viewer.Y = 10;

        TimeLineGraph.Height = DrawHeight - TimelineHeight.Value;
        TimeLineGraph.Width = DrawWidth - 20;

        // Aligns the timeline's right column with the inspector above it, plus 5.
        Timeline.RightWidth = otherSize + 5;

        UpdateHighlighter();
    }

    private void UpdateHighlighter()
    {
        // The outline is hidden first, so it stays hidden when nothing is selected or the audio
        // time is outside the element's span. Both bounds are exclusive, so at exactly StartTime
        // or EndTime it does not show.
        SelectIndicator.Alpha = 0;

        if (SelectedElement is null || SelectedElement.Element.StartTime >= AudioTime.Value ||
            SelectedElement.Element.EndTime <= AudioTime.Value)
            return;

        SelectIndicator.Alpha = 1;
        // Element values are scaled by 0.675. For example, an element at (100, 200) sized 200 by
        // 100 with scale 2 gets an outline at (67.5, 135) sized 270 by 135.
        SelectIndicator.Position = SelectedElement.Position * 0.675f;
        SelectIndicator.Size = SelectedElement.Size * SelectedElement.Scale * 0.675f;
        SelectIndicator.Rotation = SelectedElement.Rotation;
    }

    #endregion

    /// <summary>
    /// Replaces the design and rebuilds the whole view. With a null design the panels are still
    /// rebuilt, but no scenery drawable is created.
    /// </summary>
    public void SetDesign(BeatmapDesign design)
    {
        this._beatmapDesign = design;
        SceneryDrawable = null;
        // Removes the previous children before Load builds a fresh set.
        Clear();

        Load();

        if (design is null)
            return;

        SceneryDrawable = new SceneryDrawable(design, Viewer);
    }

    public void DeleteKeyframe(DesignKeyframe frame)
    {
        // The inspector closes only when it shows this exact frame instance. Removal then needs a
        // selected element, so with no selection only the inspector is affected.
        if (KeyframeInspector is not null && ReferenceEquals(KeyframeInspector.Keyframe, frame))
            KeyframeInspector.Close();

        if (SelectedElement is null)
            return;

        SelectedElement.Element.Keyframes.Remove(frame);

        // Both views refresh, because the timeline and the inspector each show the selected
        // element's keyframes.
        Timeline.InvalidateFrames();
        Inspector.RefreshKeyframes();
    }

    /// <summary>
    /// Redraws the timeline's keyframes. SelectElement schedules this call after every new
    /// selection.
    /// </summary>
    public void InvalidateElementFrames()
    {
        Timeline.InvalidateFrames();
    }
}
