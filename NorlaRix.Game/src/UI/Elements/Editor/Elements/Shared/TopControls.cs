/*
 * Builds the editor's top bar: a scrolling timeline strip in the centre, beat-snap and zoom
 * sliders on the left, and a test button on the right. The timeline's width is the track length
 * divided by (Zoom.MaxValue + 1 - Zoom.Value). Update shifts the timeline left by the audio time
 * over that same divisor, so the current time stays under the white centre line. Clicking the
 * strip cycles through three modes, restacking and fading the beat-snap indicator, the waveform
 * and the event layer. ReloadTopEventContainer rebuilds the BPM, speed and fever markers from the
 * beatmap, once on load completion and again through TimingInvalidation.
 */
using System;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Audio;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osuTK;
using GameScreenUiConstants = NorlaRix.Game.UI.Screens.Editor;

namespace NorlaRix.Game.UI.Elements.Editor.Elements.Shared;

public partial class TopControls : Container
{
    /// <summary>
    /// Only stores the shared bindables, beatmap and waveform; no drawables exist until Load runs,
    /// so TimeLine and the other drawable properties stay null until then.
    /// </summary>
    public TopControls(BindableFloat zoom, BindableInt beatSnap,
        BindableDouble audioTime,
        CommonBeatmap workingBeatmap, Waveform waves
    )
    {
        Zoom = zoom;
        BeatSnap = beatSnap;
        AudioTime = audioTime;
        WorkingBeatmap = workingBeatmap;
        Waves = waves;
    }

    [Resolved] private AudioManager AudioManager { get; set; }
    [Resolved] private Clipboard Clipboard { get; set; }
    [Resolved] private OverlayManager Overlays { get; set; }

    private UIButton _testButton;
    private InputManager _inputManager;

    public BindableFloat Zoom { get; }

    public BindableInt BeatSnap { get; }
    public BindableDouble AudioTime { get; }

    public Waveform Waves { get; set; }
    public Container EventContainer { get; set; }
    public BeatSnapIndicator BeatSnapIndicator { get; set; }
    public WaveformGraph WaveformGraph { get; set; }
    public DDSliderBar<int> PrecisionSliderBar { get; set; }
    public DDSliderBar<float> ZoomSlider { get; set; }
    public Container TimeLine { get; set; }

    public CommonBeatmap WorkingBeatmap { get; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Height = 100f;

        RelativeSizeAxes = Axes.X;
        Y = 40f;

        Child = new Box
        {
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.Both
        };

        Masking = true;

        EdgeEffect = new EdgeEffectParameters
        {
            Hollow = true,
            Colour = Colour4.Black.Opacity(0.4f),
            Radius = 10f,
            Type = EdgeEffectType.Shadow
        };

        // The strip takes 70% of the bar's width. Lower depth draws on top, so the white 2px
        // centre line (Depth -1) covers the timeline (Depth 0), which covers the background (Depth
        // 1).
        FlexContainer timeLineContainer = new FlexContainer
        {
            Height = 90,
            RelativeSizeAxes = Axes.X,

            Width = 0.7f,
            BorderColour = GameColors.Primary,
            Masking = true,
            CornerRadius = 10f,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Children = new Drawable[]
            {
                new Box
                {
                    Colour = GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                },
                new Box
                {
                    Colour = Colour4.White,
                    RelativeSizeAxes = Axes.Y,
                    Width = 2,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Depth = -1,
                },
            }
        };
        // Hover feedback animates the border thickness to 5 and back to 0 over 100 ms.
        timeLineContainer.OnHoverEvent += _ => timeLineContainer.TransformTo(nameof(timeLineContainer.BorderThickness), 5f, 100, Easing.OutQuint);
        timeLineContainer.OnHoverLostEvent += _ => timeLineContainer.TransformTo(nameof(timeLineContainer.BorderThickness), 0f, 100, Easing.OutQuint);
        // Each click advances BeatSnap to WaveGraph, WaveGraph to Events, and Events (or any other
        // value) to BeatSnap.
        timeLineContainer.OnClickEvent += _ => SetTimeLineMode(CurrentTimelineMode == TimelineMode.BeatSnap ? TimelineMode.WaveGraph : CurrentTimelineMode == TimelineMode.WaveGraph ? TimelineMode.Events : TimelineMode.BeatSnap);

        Add(timeLineContainer);

        // Width example: a 120000 ms track with Zoom.MaxValue 10 and Zoom.Value 5 gives a divisor
        // of 6, so the width is 20000. At full zoom the divisor is 1. Origin CentreLeft at the
        // parent's centre puts time zero on the centre line before Update scrolls it.
        TimeLine = new Container
        {
            RelativeSizeAxes = Axes.Y,
            Width = (float)(AudioManager.CurrentTrack.Length / (Zoom.MaxValue + 1 - Zoom.Value)),
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreLeft,
            Depth = 0,
            AlwaysPresent = true,
            Child = WaveformGraph = new WaveformGraph
            {
                RelativeSizeAxes = Axes.Both,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Colour = GameColors.Foreground4,
                Waveform = Waves,
                Depth = 1,
            }
        };
        TimeLine.Add(BeatSnapIndicator = new BeatSnapIndicator(WorkingBeatmap, BeatSnap, AudioTime)
        {
            RelativeSizeAxes = Axes.Both,
            Alpha = 0.1f,
            Depth = 0,
        });
        TimeLine.Add(EventContainer = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
            Alpha = 1
        });

        // These two faint lines, at plus and minus 1/6 of the height, split the event layer into
        // three rows: speed changes above, BPM changes in the middle, fevers below.
        EventContainer.Add(new Box { RelativeSizeAxes = Axes.X, RelativePositionAxes = Axes.Y, Y = 1 / 6f, Height = 2, Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, Alpha = 0.3f, Depth = -1});
        EventContainer.Add(new Box { RelativeSizeAxes = Axes.X, RelativePositionAxes = Axes.Y, Y = -1 / 6f, Height = 2, Anchor = Anchor.CentreLeft, Origin = Anchor.CentreLeft, Alpha = 0.3f, Depth = -1});

        timeLineContainer.Add(TimeLine);

        Container controls;
        Add(controls = new Container
        {
            RelativeSizeAxes = Axes.X,
            Width = 0.14f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Height = 90,
            X = 20
        });

        var precisionSliderBar = new DDSliderBar<int>
        {
            Height = 30,
            Y = 7.5f,
            Width = 0.5f,
            RelativeSizeAxes = Axes.X,
            Origin = Anchor.TopRight,
            Anchor = Anchor.Centre,
            Current = BeatSnap
        };
        PrecisionSliderBar = precisionSliderBar;

        SpriteText cellSplit = new SpriteText
        {
            Text = EditorStrings.BeatSnap(4),
            Colour = GameColors.PrimarySubtle,
            Y = 12.5f,
            X = 10,
            Font = new FontUsage("Varela", 20),
            Origin = Anchor.TopLeft,
            Anchor = Anchor.Centre,
        };
        // Slider values 9 and 10 are labelled as 12 and 16, and other values are shown as they
        // are. Only the label is remapped; BeatSnap keeps the raw slider value.
        PrecisionSliderBar.Current.ValueChanged += e =>
        {
            int newValue = e.NewValue switch
            {
                9 => 12,
                10 => 16,
                _ => e.NewValue
            };

            cellSplit.Text = EditorStrings.BeatSnap(newValue);
        };

        var speedSliderBar = new DDSliderBar<float>
        {
            Height = 30,
            Y = -7.5f,
            Width = 0.5f,
            RelativeSizeAxes = Axes.X,
            Origin = Anchor.BottomRight,
            Anchor = Anchor.Centre,
            Current = Zoom
        };
        ZoomSlider = speedSliderBar;
        SpriteText speedText = new SpriteText
        {
            Text = EditorStrings.TimelineZoom,
            X = 10,
            Y = -12.5f,
            Colour = GameColors.PrimarySubtle,
            Font = new FontUsage("Varela", 20),
            Origin = Anchor.BottomLeft,
            Anchor = Anchor.Centre,
        };

        controls.Add(cellSplit);
        controls.Add(PrecisionSliderBar);
        controls.Add(speedText);
        controls.Add(ZoomSlider);

        Add(_testButton = new UIButton(EditorStrings.Test, new Vector2(-20, 0), new Vector2(0.14f, 70), GameColors.Secondary, () => TestClicked?.Invoke(), Anchor.CentreRight, Anchor.CentreRight)
        {
            RelativeSizeAxes = Axes.X,
        });

        // Uses the same formula as the initial width, so the scroll offset in Update stays
        // proportional to the width at every zoom level.
        Zoom.ValueChanged += _ =>
        {
            TimeLine.Width = (float)(AudioManager.CurrentTrack.Length / (Zoom.MaxValue + 1 - Zoom.Value));
        };

        // The containing input manager is only reachable once the drawable is in the hierarchy, so
        // it is fetched here along with the first marker build. Update reads _inputManager every
        // frame.
        OnLoadComplete += _ =>
        {
            _inputManager = GetContainingInputManager();
            ReloadTopEventContainer();
        };
    }

    public event Action TestClicked;
    public TimelineMode CurrentTimelineMode { get; set; }

    /// <summary>
    /// Each mode brings its emphasised layer to depth -1 and pushes the waveform or indicator back.
    /// In Events mode the event container, already at -1, is simply faded in. All fades last 100
    /// ms.
    /// </summary>
    public void SetTimeLineMode(TimelineMode timelineMode)
    {
        this.CurrentTimelineMode = timelineMode;

        switch (CurrentTimelineMode)
        {
            case TimelineMode.BeatSnap:
                TimeLine.ChangeChildDepth(BeatSnapIndicator, -1);
                TimeLine.ChangeChildDepth(WaveformGraph, 1);
                BeatSnapIndicator.FadeTo(1f, 100);
                EventContainer.FadeOut(100);
                WaveformGraph.FadeColour(GameColors.Foreground4, 100);
                break;

            case TimelineMode.Events:
                TimeLine.ChangeChildDepth(BeatSnapIndicator, 0);
                TimeLine.ChangeChildDepth(WaveformGraph, 1);
                BeatSnapIndicator.FadeTo(0.1f, 100);
                EventContainer.FadeIn(100);
                WaveformGraph.FadeColour(GameColors.Foreground4, 100);
                break;

            case TimelineMode.WaveGraph:
                TimeLine.ChangeChildDepth(BeatSnapIndicator, 1);
                TimeLine.ChangeChildDepth(WaveformGraph, -1);
                EventContainer.FadeOut(100);

                BeatSnapIndicator.FadeTo(0.1f, 100);
                WaveformGraph.FadeColour(GameColors.Primary, 100);
                break;
        }
    }

    public void ReloadTopEventContainer()
    {
        const string name = "TimeEvent";

        // Only children named TimeEvent are removed, so the two guide lines added in Load survive
        // each reload; the second argument disposes the removed drawables.
        EventContainer.RemoveAll(s => s.Name == name, true);

        BeatSnapIndicator.InvalidateTiming();

        foreach (BPMChange bpmChange in WorkingBeatmap.GetBPMChanges())
        {
            // BPM markers sit centred in the middle row. Example for X: a change at 30000 ms with
            // AudioTime.MaxValue 120000 gives 0.25, a quarter of the way along the relatively
            // positioned timeline.
            var timeEvent = new FlexContainer
            {
                Name = name,
                Masking = true,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.Centre,
                RelativePositionAxes = Axes.X,
                RelativeSizeAxes = Axes.Y,
                Width = 5f,
                CornerRadius = 2.5f,
                Height = 1f / 3f,
                X = (float)(bpmChange.StartTime / AudioTime.MaxValue),
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameScreenUiConstants.BPMChangeColour,
                },
                Depth = -1,
                TooltipText = LocalisableString.Interpolate($"{GlobalStrings.Bpm} : {bpmChange.BPM}"),
            };

            EventContainer.Add(timeEvent);
        }

        foreach (SpeedChange speedChange in WorkingBeatmap.GetSpeedChanges())
        {
            // Speed markers hang with their bottom edge at -1/6, which places them in the upper
            // row above the guide line.
            var timeEvent = new FlexContainer
            {
                Name = name,
                Masking = true,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.BottomCentre,
                RelativePositionAxes = Axes.Both,
                RelativeSizeAxes = Axes.Y,
                Width = 5f,
                CornerRadius = 2.5f,
                Height = 1f / 3f,
                X = (float)(speedChange.StartTime / AudioTime.MaxValue),
                Y = -1f / 6,
                Child = new Box { RelativeSizeAxes = Axes.Both, Colour = GameScreenUiConstants.SpeedChangeColour },
                Depth = -1,
                TooltipText = LocalisableString.Interpolate($"{EditorStrings.SpeedMultiplier} : {speedChange.Speed}"),
            };
            EventContainer.Add(timeEvent);
        }

        // beg and begTime track an open fever span. A fever whose State is true opens a span, and
        // the next false closes it and adds a shaded background. For true at 10000, true at 20000
        // and false at 30000, the span runs from 10000 to 30000 and the second true is ignored. A
        // false with no open span, or a trailing true with no later false, adds only its marker.
        var beg = false;
        double begTime = 0;

        foreach (Fever fever in WorkingBeatmap.GetFevers())
        {
            // Fever markers start at +1/6 with their top edge there, which places them in the
            // lower row.
            var timeEvent = new FlexContainer
            {
                Name = name,
                Masking = true,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.TopCentre,
                RelativePositionAxes = Axes.Both,
                RelativeSizeAxes = Axes.Y,
                Width = 5f,
                CornerRadius = 2.5f,
                Height = 1f / 3f,
                Y = 1f / 6,
                X = (float)(fever.StartTime / AudioTime.MaxValue),
                Child = new Box
                {
                    RelativeSizeAxes = Axes.Both, Colour = GameScreenUiConstants.FeverChangeColour
                },
                Depth = -1,
                TooltipText = LocalisableString.Interpolate($"{GlobalStrings.Fever} : {fever.State}"),
            };

            EventContainer.Add(timeEvent);

            if (!beg)
            {
                if (!fever.State)
                    continue;

                beg = true;
                begTime = fever.StartTime;
                continue;
            }

            if (fever.State)
                continue;

            // The background is a third of the height, anchored bottom-left so it fills the lower
            // row. Its relative width is the span length over AudioTime.MaxValue, and Depth 1
            // keeps it behind the markers.
            beg = false;
            // Background of fever
            EventContainer.Add(new Container
            {
                Name = name,
                Height = 1f / 3f,
                Width = (float)(fever.StartTime / AudioTime.MaxValue - begTime / AudioTime.MaxValue),
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                X = (float)(begTime / AudioTime.MaxValue),
                RelativePositionAxes = Axes.X,
                RelativeSizeAxes = Axes.Both,
                Masking = true,
                Child = new Box { RelativeSizeAxes = Axes.Both, Colour = GameScreenUiConstants.FeverChangeColour },
                Alpha = 0.2f,
                Depth = 1,
            });
        }
    }

    protected override void Update()
    {
        // Example: with AudioTime at 60000 and a divisor of 6, X is -10000, half of the 20000
        // width, so the track's midpoint sits under the centre line.
        TimeLine.X = (float)-AudioTime.Value / (Zoom.MaxValue + 1 - Zoom.Value);
        // Holding Shift relabels the button with the Auto mod's name. Only the text changes; the
        // click still just raises TestClicked.
        _testButton.SText.Text =
            _inputManager.CurrentState.Keyboard.ShiftPressed ? Mods.Auto.ToString() : EditorStrings.Test;

        base.Update();
    }

    /// <summary>
    /// Rebuilds every marker from the beatmap's current timing data, clearing the previous set
    /// first.
    /// </summary>
    public void TimingInvalidation()
    {
        ReloadTopEventContainer();
    }
}
