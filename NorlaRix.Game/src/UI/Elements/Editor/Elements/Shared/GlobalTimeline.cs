/*
 * Builds the editor's bottom bar from three parts: a centred seek timeline bound to the shared
 * audio time, a timestamp panel on the left, and a playback-rate slider with preset labels on the
 * right. Dragging or clicking the timeline changes AudioTime, and the click handler then seeks the
 * current track to that value. The timestamp panel redraws whenever AudioTime changes.
 * TimingInvalidation draws markers for bookmarks, BPM changes, speed changes and fever spans into
 * TimingBar, placing each one by dividing its time by AudioTime.MaxValue. It runs once after load
 * and is public, so it can be called again. The slider's bindable is attached to the track's
 * frequency at load and detached on dispose.
 */
using System;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Editor.Timing;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Platform;
using osuTK;
using EditorScreen = NorlaRix.Game.UI.Screens.Editor;

namespace NorlaRix.Game.UI.Elements.Editor.Elements.Shared;

public partial class GlobalTimeline : Container
{
    /// <summary>
    /// Keeps both references as given. AudioTime drives the timeline and the timestamp text, and
    /// WorkingMap supplies every marker drawn by TimingInvalidation.
    /// </summary>
    public GlobalTimeline(BindableDouble audioTime, CommonBeatmap workingMap)
    {
        AudioTime = audioTime;
        WorkingMap = workingMap;
    }

    /// <summary>
    /// Its MaxValue is read as the track length when markers are placed, so it must hold the
    /// duration before TimingInvalidation runs.
    /// </summary>
    public BindableDouble AudioTime { get; }

    public CommonBeatmap WorkingMap { get; }

    /// <summary>
    /// Injected before Load runs. Load and Dispose both use CurrentTrack from this manager.
    /// </summary>
    [Resolved]
    private Managers.AudioManager AudioManager { get; set; }

    [Resolved]
    private Clipboard Clipboard { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }

    /// <summary>
    /// TimingBar is created inside the centred panel before the timeline is added to it. The
    /// timestamp and playback setup run afterwards, as children added on top of the background box,
    /// which sits at depth 1.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        RelativeSizeAxes = Axes.X;

        Height = 100;

        Anchor = Origin = Anchor.BottomRight;

        Masking = true;

        Add(new Box
        {
            Colour = GameColors.Foreground1,
            RelativeSizeAxes = Axes.Both,
            Depth = 1
        });

        // Hollow restricts the shadow to the outside of the masked bar, so the background box
        // colour is not darkened.
        EdgeEffect = new EdgeEffectParameters
        {
            Hollow = true,
            Colour = Colour4.Black.Opacity(0.4f),
            Radius = 10,
            Type = EdgeEffectType.Shadow
        };

        Add(new Container
        {
            Children = new Drawable[]
            {
                new Box
                {
                    Colour = GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                },
                TimingBar = new Container
                {
                    RelativeSizeAxes = Axes.Both,
                    Padding = new MarginPadding
                    {
                        Left = 10,
                        Right = 10,
                    }
                }
            },

            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Height = 70,
            Width = 0.7f,
            Masking = true,
            CornerRadius = 10,
            Depth = 0f,
        });

        // The timeline sits at depth -1 inside TimingBar, so it draws above the markers added
        // there later at depths 0, 1 and 2.
        EditorGlobalTimeline<double> fullTimeline = new()
        {
            Current = AudioTime,
            RelativeSizeAxes = Axes.Both,
            Depth = -1
        };

        // Seeks to whatever AudioTime holds when the click event fires, which keeps the track in
        // step with the timeline's value.
        fullTimeline.OnClickEvent += () => AudioManager.CurrentTrack.Seek(AudioTime.Value);

        TimingBar.Add(fullTimeline);

        SetupTimeStampControls();

        SetupPlaybackControls();

        // Deferred until load completes, so TimingBar already holds the timeline and AudioTime's
        // range is expected to be set.
        OnLoadComplete += _ => TimingInvalidation();
    }

    private void SetupTimeStampControls()
    {
        FlexContainer timeStampContainer;

        // BorderThickness starts at zero, so the Primary border colour shows only while the hover
        // transform below widens it.
        timeStampContainer = new FlexContainer
        {
            RelativeSizeAxes = Axes.X,
            Height = 70,
            X = 5,
            Width = 0.14f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Masking = true,
            CornerRadius = 10,
            BorderColour = GameColors.Primary,
            Depth = 0f,

            Children = new Drawable[]
            {
                new Box
                {
                    Colour = GameColors.Background,
                    RelativeSizeAxes = Axes.Both,
                },
            },
        };

        // Animates the border to 5 px over 100 ms on hover and back to 0 when hover ends.
        timeStampContainer.OnHoverEvent += _ => { timeStampContainer.TransformTo(nameof(timeStampContainer.BorderThickness), 5f, 100, Easing.Out); };
        timeStampContainer.OnHoverLostEvent += _ => { timeStampContainer.TransformTo(nameof(timeStampContainer.BorderThickness), 0f, 100, Easing.Out); };

        // Copies whole milliseconds with the fraction truncated, so 83456.9 is copied as "83456".
        // The alert is shown for 2000.
        timeStampContainer.OnClickEvent += _ =>
        {
            Overlays.ShowAlert(EditorStrings.TimestampCopied, 2000, NotificationType.Info);
            Clipboard.SetText(((int)AudioTime.Value).ToString());
        };

        // These placeholder texts show until AudioTime first changes.
        SpriteText readableText = new SpriteText
        {
            Text = "0 : 0.0",
            Font = new FontUsage("Varela", 40),
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        };

        SpriteText rawText = new SpriteText
        {
            Text = "0",
            Font = new FontUsage("Varela", 10),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 5
        };

        // Worked example: at 83456 ms the TimeSpan holds 1 min 23 s 456 ms, giving "01 : 23.456",
        // and the raw line reads "83456". Minutes is only the minutes component, so 3,700,000 ms
        // (61 min 40 s) displays as "01 : 40.000".
        AudioTime.ValueChanged += _ =>
        {
            var time = TimeSpan.FromMilliseconds(AudioTime.Value);
            rawText.Text = ((int)(AudioTime.Value)).ToString();
            readableText.Text = $"{time.Minutes:D2} : {time.Seconds:D2}.{time.Milliseconds:D3}";
        };

        timeStampContainer.Add(readableText);
        timeStampContainer.Add(rawText);

        Add(timeStampContainer);
    }

    /// <summary>
    /// Holds the playback rate, ranging from 0.25 to 1 and starting at 1. Dispose reads it again to
    /// detach the same bindable.
    /// </summary>
    public DDSliderBar<double> PlayBackSlider { get; set; }

    private void SetupPlaybackControls()
    {
        Add(PlayBackSlider = new DDSliderBar<double>
        {
            Anchor = Anchor.BottomRight,
            Origin = Anchor.CentreRight,
            Width = 0.14f,
            RelativeSizeAxes = Axes.X,
            Height = 30,
            X = -10,
            Y = -50,
            Current = new BindableDouble(1)
            {
                MinValue = 0.25,
                MaxValue = 1
            }
        });

        // Multiplies the track's frequency by the slider value, so 0.5 plays at half speed with
        // lowered pitch. The same bindable must be passed to RemoveAdjustment later.
        AudioManager.CurrentTrack.AddAdjustment(AdjustableProperty.Frequency, PlayBackSlider.Current);

        // X of -0.075 is the midpoint between the outer presets at -0.145 and -0.005, which
        // centres the label over the row.
        Add(new SpriteText
        {
            Text = EditorStrings.PlaybackRate,
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomCentre,
            X = -0.075f,
            RelativePositionAxes = Axes.X,
            Y = -60,
            Colour = GameColors.PrimarySubtle
        });

        // The four presets span relative X from -0.145 to -0.005, roughly the slider's 0.14 width.
        // The 25% label is left-aligned, 100% is right-aligned, and 50% and 75% are centred
        // between them. Setting the slider value reaches the track through the frequency
        // adjustment.
        Add(new ClickableText
        {
            Text = "25%",
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomLeft,
            X = -0.145f,
            RelativePositionAxes = Axes.X,
            Y = -20,
            OriginColour = GameColors.PrimarySubtle,
            HoverColour = GameColors.Primary,
            OnClickEvents = () => { PlayBackSlider.Current.Value = 0.25; }
        });

        Add(new ClickableText
        {
            Text = "50%",
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomCentre,
            X = -0.1f,
            RelativePositionAxes = Axes.X,
            Y = -20,
            OriginColour = GameColors.PrimarySubtle,
            HoverColour = GameColors.Primary,
            OnClickEvents = () => { PlayBackSlider.Current.Value = 0.5; }
        });

        Add(new ClickableText
        {
            Text = "75%",
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomCentre,
            X = -0.055f,
            RelativePositionAxes = Axes.X,
            Y = -20,
            OriginColour = GameColors.PrimarySubtle,
            HoverColour = GameColors.Primary,
            OnClickEvents = () => { PlayBackSlider.Current.Value = 0.75; }
        });

        Add(new ClickableText
        {
            Text = "100%",
            Font = new FontUsage("Varela", 20),
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            X = -0.005f,
            RelativePositionAxes = Axes.X,
            Y = -20,
            OriginColour = GameColors.PrimarySubtle,
            HoverColour = GameColors.Primary,
            OnClickEvents = () => { PlayBackSlider.Current.Value = 1; }
        });
    }

    /// <summary>
    /// Rebuilds all markers. The removal compares exact types, so only plain CircularContainer
    /// markers are disposed while the timeline survives. Each marker's relative X is time divided
    /// by duration: a bookmark at 30000 in a 120000 track sits at 0.25 of the padded bar width.
    /// </summary>
    public void TimingInvalidation()
    {
        // A zero MaxValue would make every division below infinite or NaN.
        double duration = AudioTime.MaxValue;

        // Removal
        TimingBar.RemoveAll(s => s.GetType() == typeof(CircularContainer), true);

        // Bookmark
        foreach (int bookmark in WorkingMap.Bookmarks)
        {
            // The Origin is TopCentre with Y 5, so bookmark pills, 5 wide and 20 tall, hang below
            // the bar's vertical centre.
            var bg = new CircularContainer
            {
                Size = new Vector2(5, 20), Anchor = Anchor.CentreLeft, Origin = Anchor.TopCentre, X = (float)(bookmark / duration), Y = 5,
                RelativePositionAxes = Axes.X,
                Masking = true,
                Child = new Box
                {
                    Colour = EditorScreen.BookmarksColour, RelativeSizeAxes = Axes.Both
                }
            };

            TimingBar.Add(bg);
        }

        // BPM changes
        foreach (BPMChange change in WorkingMap.GetBPMChanges())
        {
            // BPM dots sit 10 above centre. Speed-change dots sit 15 above centre at depth 1,
            // behind them.
            var bg = new CircularContainer
            {
                Size = new Vector2(5), Anchor = Anchor.CentreLeft, Origin = Anchor.Centre, X = (float)(change.StartTime / duration), Y = -10,
                RelativePositionAxes = Axes.X,
                Masking = true,
                Child = new Box
                {
                    Colour = EditorScreen.BPMChangeColour, RelativeSizeAxes = Axes.Both
                }
            };

            TimingBar.Add(bg);
        }

        // Speed changes
        foreach (SpeedChange change in WorkingMap.GetSpeedChanges())
        {
            var bg = new CircularContainer
            {
                Size = new Vector2(5), Anchor = Anchor.CentreLeft, Origin = Anchor.Centre, Y = -15, X = (float)(change.StartTime / duration), RelativePositionAxes = Axes.X,
                Masking = true,
                Depth = 1,
                Child = new Box
                {
                    Colour = EditorScreen.SpeedChangeColour, RelativeSizeAxes = Axes.Both
                }
            };

            TimingBar.Add(bg);
        }

        // Walks fever events as an on/off state machine. An on event while inactive adds a fading
        // gradient preview and records the start; further on events are ignored until an off event
        // arrives. If the list ends while a span is still active, the gradient stays as an
        // open-ended marker.
        Drawable? fever = null;
        var started = false;
        double startedTime = 0;

        // Fever
        foreach (Fever change in WorkingMap.GetFevers())
        {
            if (!started && change.State)
            {
                fever = new CircularContainer
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    RelativePositionAxes = Axes.X,
                    Width = 100,
                    Height = 5,
                    X = (float)(change.StartTime / duration),
                    Masking = true,
                    CornerRadius = 2.5f,
                    Y = 10,
                    Depth = -1,

                    Children = new Drawable[]
                    {
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both, Colour = ColourInfo.GradientHorizontal(EditorScreen.FeverChangeColour, EditorScreen.FeverChangeColour.Opacity(0))
                        }
                    }
                };

                TimingBar.Add(fever);
            }

            if (!started)
            {
                // Matches only when State is true, the same condition as the preview branch above.
                if (change is { State: true, State: true })
                {
                    started = true;
                    startedTime = change.StartTime;
                }
            }
            else
            {
                if (!change.State)
                {
                    started = false;

                    // Example: on at 30000 and off at 45000 in a 120000 track gives X 0.25 and
                    // width 0.125. Its TopLeft anchor with Y 30 draws it in the lower part of the
                    // bar.
                    var feverBar = new CircularContainer
                    {
                        Height = 5,
                        Width = (float)(change.StartTime / duration - startedTime / duration),
                        Anchor = Anchor.TopLeft,
                        Origin = Anchor.CentreLeft,
                        Y = 30,
                        Depth = 2,
                        X = (float)(startedTime / duration),
                        RelativePositionAxes = Axes.X,
                        RelativeSizeAxes = Axes.X,
                        Masking = true,
                        Child = new Box { Colour = EditorScreen.FeverChangeColour, RelativeSizeAxes = Axes.Both }
                    };

                    TimingBar.Add(feverBar);
                    // The solid bar replaces the preview, so the gradient is expired and cleared
                    // before the next span.
                    fever?.Expire();
                    fever = null;
                }
            }
        }
    }

    /// <summary>
    /// Detaches the frequency adjustment so the track no longer plays at the slider's rate once
    /// this bar is gone.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        AudioManager.CurrentTrack.RemoveAdjustment(AdjustableProperty.Frequency, PlayBackSlider.Current);
        base.Dispose(isDisposing);
    }

    /// <summary>
    /// Assigned in Load. It holds the timeline and every marker, and its 10 px side padding makes
    /// marker X positions relative to the inner width.
    /// </summary>
    public Container TimingBar { get; set; }
}
