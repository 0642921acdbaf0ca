/*
 * Builds the editor's timing screen. Its parts are a waveform strip across the top, a list of the
 * beatmap's BPM, fever and speed events on the left, an editor panel for the selected event in the
 * middle, and a metronome on the right. Picking a row or adding an event goes through SelectEvent,
 * which rebuilds the middle panel. Each edit there writes straight into the event object and then
 * calls UpdateUI, which re-sorts and re-lays the list and refreshes everything that depends on
 * timing. Update moves the list pointer to the current time every frame and plays metronome
 * samples as beats and sub-beats are crossed, while scrolling and arrow keys seek the current
 * track.
 */
#nullable disable
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Audio;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Models;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Editor.Elements.Shared;
using NorlaRix.Game.UI.Elements.Editor.Timing.Components;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorlaRix.Game.UI.Elements.Editor.Timing;

/// <summary>
/// Shares the beatmap, the audio time and the beat-snap bindables with its owner. Nothing in this
/// class assigns AudioTime; it only reads it and seeks the track.
/// </summary>
public class TimingMenu : EditorMenu
{
    public Models.Beatmap WorkingBeatmap { get; }
    public BindableDouble AudioTime { get; }
    public BindableInt BeatSnap { get; }
    public Waveform Waves { get; }

    /// <summary>
    /// Raised by InvalidateTiming after timing events are added, edited or removed, or when the
    /// metronome reports a timing change, so outside listeners can redraw what depends on them.
    /// </summary>
    public event Action InvalidationRequested;

    /// <summary>
    /// Only stores the references; every drawable is built later in Load, once resolved
    /// dependencies are available.
    /// </summary>
    public TimingMenu(Models.Beatmap workingBeatmap, BindableDouble audioTime, BindableInt beatSnap, Waveform waves)
    {
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;
        BeatSnap = beatSnap;
        Waves = waves;
    }

    /// <summary>
    /// True makes scrolling seek by raw milliseconds; false snaps scrolling to sub-beats of the BPM
    /// in effect. Load sets it from the map, and the toggle in the bottom panel overwrites it
    /// later.
    /// </summary>
    public bool AbsoluteTiming { get; private set; } = true;
    /// <summary>
    /// Gates the beat and down-beat clicks in Update; the sub-beat click is gated separately by
    /// DoSubTimingSound.
    /// </summary>
    public bool DoTimingSounds { get; set; } = true;
    /// <summary>
    /// Arrow marker inside the event list that shows where the current time falls between rows;
    /// Update repositions it every frame.
    /// </summary>
    private Container _pointer;
    private EditorMetronome _metronome;
    private Container ScalePreservedContent { get; set; }
    private BeatSnapIndicator BeatSnapIndicator { get; set; }
    private ScrollableSection ScrollSection { get; set; }
    private Container _contentBox;
    private Sample DownBeat { get; set; }
    private Sample SubBeat { get; set; }
    private Sample Beat { get; set; }
    public bool DoSubTimingSound { get; set; }
    /// <summary>
    /// Advancement seen on the previous frame, which Update compares against to detect beat and
    /// sub-beat crossings. Starting at 1 means the first frame with any lower advancement counts as
    /// a crossing.
    /// </summary>
    private float _lastAdv = 1f;

    /// <summary>
    /// The game's own audio manager, separate from the framework one Load receives; it supplies the
    /// current track and whether playback is running.
    /// </summary>
    [Resolved]
    private NorlaRix.Game.Managers.AudioManager Audio { get; set; }
    [Resolved]
    private OverlayManager Overlays { get; set; }

    /// <summary>
    /// The event whose editor fills the middle panel, kept so a metronome change can rebuild that
    /// editor.
    /// </summary>
    private Event TargetEvent { get; set; }

    /// <summary>
    /// In absolute mode the scroll amount is taken directly as milliseconds added to the current
    /// time.
    /// </summary>
    public override void OnScrollBehaviour(float scroll)
    {
        if (AbsoluteTiming)
            Audio.CurrentTrack.Seek(AudioTime.Value + scroll);
        else
        {
            // The BPM section is looked up at the time before scrolling, so one scroll step uses
            // that section's tempo even if the target lies past the next BPM change.
            BPMChange last = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);

            // Snap values 9 and 10 stand for 12 and 16 divisions; any other value is used as the
            // divisor itself.
            int beatDiv = BeatSnap.Value switch
            {
                9 => 12,
                10 => 16,
                _ => BeatSnap.Value
            };

            // Length of one sub-beat in ms. At 120 BPM and snap 4 it is 60000 / 120 / 4 = 125 ms,
            // so a scroll of 1 moves about 125 ms before snapping. Snap 10 (16 divisions) gives
            // 31.25 ms.
            float beatTime = 60000f / last.BPM / beatDiv;

            // The raw target is snapped to the nearest sub-beat of that section, so repeated
            // scrolls land on the grid rather than drifting by fractions.
            Audio.CurrentTrack.Seek(last.FindNearestSubBeat(AudioTime.Value + scroll * beatTime, beatDiv));
        }
    }
    /// <summary>
    /// Empties the middle panel, including its hint text, so no editor is left bound to an event
    /// that the reloaded map may no longer contain.
    /// </summary>
    public override void RefreshMapFromSource()
    {
        _contentBox.Clear();
        ReloadScrollSection();
        InvalidateTiming();
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        // Base handling runs first; returning false afterwards leaves the key unconsumed so other
        // handlers can still see it.
        base.OnKeyDown(e);

        // Step is 10 ms, 1 ms with Shift, 100 ms with Control. With both held Control wins,
        // because it is checked last.
        float scrollAmount = 10;
        if (e.ShiftPressed) scrollAmount = 1f;
        if (e.ControlPressed) scrollAmount = 100f;

        switch (e.Key)
        {
            case Key.Left:
                Audio.CurrentTrack.Seek(AudioTime.Value - scrollAmount);
                break;
            case Key.Right:
                Audio.CurrentTrack.Seek(AudioTime.Value + scrollAmount);
                break;
        }   

        return false;
    }

    /// <summary>
    /// Build order matters. ScalePreservedContent must exist before any section is added to it, and
    /// LoadAudioSpectrum creates the BeatSnapIndicator that InvalidateTiming uses. AbsoluteTiming
    /// must be set before LoadMainContainer reads it for the toggle's starting state.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager audio)
    {
        ScalePreservedContent = new()
        {
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Height = 800,
            Width = 1830,
        };
        // A map without any BPM change starts in absolute mode; with at least one, scrolling
        // starts in sub-beat snapping mode.
        AbsoluteTiming = !WorkingBeatmap.Events.Any(s => s is BPMChange);
        AddInternal(ScalePreservedContent);
        LoadAudioSpectrum();
        LoadMetronome(audio);
        LoadEventList();
        LoadMainContainer();
    }

    /// <summary>
    /// Builds the middle panel: a 630-high content box for the selected event's editor above a
    /// 50-high strip of toggles, together filling the 680 height.
    /// </summary>
    private void LoadMainContainer()
    {
        Container containerM = new Container()
        {
            Height = 680,
            Width = 1095,
            X = 37.5f,
            Y = 120f,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Masking = true,
            CornerRadius = 5f,
            Children =
            [
                new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                    Depth = 2f,
                },
                new Box()
                {
                    RelativeSizeAxes = Axes.X,
                    Colour = GameColors.Background,
                    Anchor = Anchor.BottomCentre,
                    Origin = Anchor.BottomCentre,
                    Height = 50,
                    Depth = 1,
                },
                _contentBox = new Container()
                {
                    RelativeSizeAxes = Axes.X,
                    Height = 630f,
                    Padding = new MarginPadding(10f),
                    Children =
                    [
                        new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30))
                        {
                            // Hint shown until an event is selected; each Select method clears it
                            // along with everything else in the content box.
                            RelativeSizeAxes = Axes.X,
                            TextAnchor = Anchor.TopCentre,
                            AutoSizeAxes = Axes.Y,
                            Text = EditorStrings.SelectEvent,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                            Padding = new MarginPadding(10)
                        }
                    ]
                },
                BuildTogglePanel()
            ]
        };

        ScalePreservedContent.Add(containerM);
    }

    /// <summary>
    /// Both toggles write straight into the menu's flags on change. Update and OnScrollBehaviour
    /// read those flags on every call, so nothing else needs notifying.
    /// </summary>
    private FillFlowContainer BuildTogglePanel()
    {
        // Starts from AbsoluteTiming as Load left it, so a map with BPM changes shows this toggle
        // off.
        ToggleSwitch absoluteScroll = new(GameColors.Tertiary)
        {
            Size = new Vector2(50, 30),
            State = AbsoluteTiming,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
        };
        absoluteScroll.OnChange += () => AbsoluteTiming = absoluteScroll.State;

        ToggleSwitch hearSubtimingSounds = new(GameColors.Secondary)
        {
            Size = new Vector2(50, 30),
            State = DoSubTimingSound,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
        };
        hearSubtimingSounds.OnChange += () => DoSubTimingSound = hearSubtimingSounds.State;

        return new()
        {
            RelativeSizeAxes = Axes.X,
            Direction = FillDirection.Horizontal,
            Padding = new(5),
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Height = 50f,
            Spacing = new(10f, 0f),
            Children =
            [
                absoluteScroll,
                new SpriteText()
                {
                    Text = EditorStrings.AbsoluteTimingToggle,
                    Font = new FontUsage("Varela", 30),
                    Colour = GameColors.TertiarySubtle,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                },
                hearSubtimingSounds,
                new SpriteText()
                {
                    Text = EditorStrings.HearSubTimingSounds,
                    Font = new FontUsage("Varela", 30),
                    Colour = GameColors.SecondarySubtle,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                }
            ]
        };
    }

    /// <summary>
    /// Rebuilds the middle panel as an editor for one BPM change: an offset field with -1 ms,
    /// current-time and +1 ms buttons, a BPM field with step buttons, a remove button and the
    /// beat-divisor slider. Every control mutates the given point in place and then calls UpdateUI.
    /// </summary>
    private void SelectBPM(BPMChange point)
    {
        _contentBox.Clear();
        PairTextBox offset = CreatePairTextBox(GlobalStrings.Offset, EditorStrings.OffsetDesc, point.StartTime.ToString(), 25f, 50f);
        offset.OnCommit += () =>
        {
            // A commit is applied only if the text parses as an integer and is zero or more.
            // Otherwise an alert is shown and the point keeps its old start time.
            if (TryParseInt(offset.TextBox.Text, point.StartTime, out int val) &&
                    ValidateNonNegative(val, point.StartTime, out val))
            {
                point.StartTime = val;
                UpdateUI();
            }
        };

        _contentBox.Add(offset);

        AddUIButton($"-1{GlobalStrings.MilisecondAcronym}",
            new Vector2(285, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            // Button steps change the point directly and then rewrite the field so its text
            // matches the new value.
            point.StartTime -= 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton(EditorStrings.UseCurrentTime,
            new Vector2(395, 110f),
            new Vector2(200, 40),
            GameColors.Tertiary,
            () =>
            {
                // The cast drops the fraction, so 1234.7 ms becomes 1234; new events created by
                // the add buttons use rounding instead.
                int time = (int)AudioTime.Value;
                offset.TextBox.Text = time.ToString();
                point.StartTime = time;
                UpdateUI();
            }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton($"+1{GlobalStrings.MilisecondAcronym}",
            new Vector2(605, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            point.StartTime += 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        // Thin divider line between the offset section and the value section below it.
        _contentBox.Add(new Box()
        {
            Width = 1035,
            X = 25f,
            Alpha = 0.3f,
            Y = 170f,
            Origin = Anchor.CentreLeft
        });

        // BPM is written with invariant culture, so its decimal point is the one TryParseFloat
        // expects on commit.
        PairTextBox bpm = CreatePairTextBox(GlobalStrings.Bpm, EditorStrings.BpmDesc, point.BPM.ToString(CultureInfo.InvariantCulture), 25f, 190f);
        bpm.OnCommit += () =>
        {
            // With NumberStyles.Any, "1,200" parses as 1200 because group separators are allowed.
            // "0" parses but is refused by ValidatePositive, leaving the BPM unchanged.
            if (TryParseFloat(bpm.TextBox.Text, point.BPM, out float val) &&
                 ValidatePositive(val, point.BPM, out val))
            {
                point.BPM = val;
                UpdateUI();
            }
        };

        _contentBox.Add(bpm);

        AddUIButton($"-1 {GlobalStrings.Bpm}",
            new Vector2(285, 250f),
            new Vector2(100, 40f),
            Color4.White,
        () =>
        {
            // Holding Control makes the step 0.25 BPM instead of 1. A step to zero or below is
            // refused, as a typed BPM is.
            ValidatePositive(point.BPM - (GetContainingInputManager().CurrentState.Keyboard.ControlPressed ? .25f : 1), point.BPM, out float val);
            point.BPM = val;
            bpm.TextBox.Text = point.BPM.ToString(CultureInfo.InvariantCulture);
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton($"+1 {GlobalStrings.Bpm}",
            new Vector2(395, 250f),
            new Vector2(100, 40f),
            Color4.White,
        () =>
        {
            // Control gives a 0.25 step, matching the -1 button.
            point.BPM += GetContainingInputManager().CurrentState.Keyboard.ControlPressed ? .25f : 1;
            bpm.TextBox.Text = point.BPM.ToString(CultureInfo.InvariantCulture);
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        // Removal takes the event out of the map, and UpdateUI then drops its row from the list.
        AddUIButton(EditorStrings.RemoveEvent, new Vector2(-10, -10),
            new Vector2(180, 40f),
            GameColors.Primary,
        () =>
        {
            WorkingBeatmap.Events.Remove(point);
            UpdateUI();
        }, Anchor.BottomRight, Anchor.BottomRight);
        // Adds the beat-divisor slider and its label below the BPM controls.
        AddTimeSlider(point);
    }

    /// <summary>
    /// Rebuilds the middle panel as an editor for one fever event, with the same offset controls as
    /// the BPM editor plus an on/off toggle and a remove button.
    /// </summary>
    private void SelectFever(Fever point)
    {
        _contentBox.Clear();
        PairTextBox offset = CreatePairTextBox(GlobalStrings.Offset, EditorStrings.OffsetDesc, point.StartTime.ToString(), 25f, 50f);
        offset.OnCommit += () =>
        {
            if (TryParseInt(offset.TextBox.Text, point.StartTime, out int val) &&
                    ValidateNonNegative(val, point.StartTime, out val))
            {
                point.StartTime = val;
                UpdateUI();
            }
        };

        _contentBox.Add(offset);

        AddUIButton($"-1{GlobalStrings.MilisecondAcronym}",
            new Vector2(285, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            point.StartTime -= 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton(EditorStrings.UseCurrentTime,
            new Vector2(395, 110f),
            new Vector2(200, 40),
            GameColors.Tertiary,
            () =>
            {
                int time = (int)AudioTime.Value;
                offset.TextBox.Text = time.ToString();
                point.StartTime = time;
                UpdateUI();
            }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton($"+1{GlobalStrings.MilisecondAcronym}",
            new Vector2(605, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            point.StartTime += 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        _contentBox.Add(new Box()
        {
            Width = 1035,
            X = 25f,
            Alpha = 0.3f,
            Y = 170f,
            Origin = Anchor.CentreLeft
        });

        // The fever flag is committed on every toggle; a boolean needs no parsing or validation.
        ToggleSwitch feverState = new ToggleSwitch(GameColors.Primary)
        {
            X = 25,
            Y = 190f,
            State = point.State,
        };
        feverState.OnChange += () =>
        {
            point.State = feverState.State;
            UpdateUI();
        };

        _contentBox.Add(feverState);
        _contentBox.Add(new SpriteText()
        {
            Text = GlobalStrings.Fever,
            X = 70,
            Y = 187.5f,
            Font = new FontUsage("Varela", 30),
        });
        AddUIButton(EditorStrings.RemoveEvent, new Vector2(-10, -10),
            new Vector2(200, 40f),
            GameColors.Primary,
        () =>
        {
            WorkingBeatmap.Events.Remove(point);
            UpdateUI();
        }, Anchor.BottomRight, Anchor.BottomRight);
        // Ends with a full refresh, so the list, timing listeners and change notification are in
        // step with the new selection.
        UpdateUI();
    }

    /// <summary>
    /// Rebuilds the middle panel as an editor for one speed change, with the same offset controls
    /// plus a speed slider and text box that are kept in sync with each other.
    /// </summary>
    private void SelectSpeedChange(SpeedChange point)
    {
        _contentBox.Clear();
        PairTextBox offset = CreatePairTextBox(GlobalStrings.Offset, EditorStrings.OffsetDesc, point.StartTime.ToString(), 25f, 50f);
        offset.OnCommit += () =>
        {
            if (TryParseInt(offset.TextBox.Text, point.StartTime, out int val) &&
                    ValidateNonNegative(val, point.StartTime, out val))
            {
                point.StartTime = val;
                UpdateUI();
            }
        };

        _contentBox.Add(offset);

        AddUIButton($"-1{GlobalStrings.MilisecondAcronym}",
            new Vector2(285, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            point.StartTime -= 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton(EditorStrings.UseCurrentTime,
            new Vector2(395, 110f),
            new Vector2(200, 40),
            GameColors.Tertiary,
            () =>
            {
                int time = (int)AudioTime.Value;
                offset.TextBox.Text = time.ToString();
                point.StartTime = time;
                UpdateUI();
            }, Anchor.TopLeft, Anchor.TopLeft);

        AddUIButton($"+1{GlobalStrings.MilisecondAcronym}",
            new Vector2(605, 110f),
            new Vector2(100, 40),
            Color4.White,
        () =>
        {
            point.StartTime += 1;
            offset.TextBox.Text = point.StartTime.ToString();
            UpdateUI();
        }, Anchor.TopLeft, Anchor.TopLeft);

        _contentBox.Add(new Box()
        {
            Width = 1035,
            X = 25f,
            Alpha = 0.3f,
            Y = 170f,
            Origin = Anchor.CentreLeft
        });

        // The 0.1 to 10 range matches the labels drawn beside the slider and the clamp in the text
        // handler. The initializer sets the bounds before Value, so a stored speed outside them is
        // clamped by the bindable.
        DDSliderBar<float> slider = new()
        {
            Width = 800,
            Height = 30,
            X = 205f,
            Y = 200f,
            Current = new BindableFloat(1)
            {
                MinValue = 0.1f,
                MaxValue = 10f,
                Value = point.Speed,
            },
        };
        NorlaRixTextBox textBox = new()
        {
            Width = 90,
            Height = 50,
            X = 25,
            Y = 190,
            Text = point.Speed.ToString(CultureInfo.InvariantCulture),
            PlaceholderText = EditorStrings.SpeedMultiplier,
            BackgroundColour = GameColors.Background.Darken(.5f)
        };
        // Text is read with invariant culture first and the current culture second. Under a
        // culture that uses comma decimals, "1,5" fails the first parse and is read as 1.5 by the
        // second.
        textBox.OnCommit += (o, n) =>
        {
            // Commits whose flag n is false are ignored.
            if (!n) return;
            if (float.TryParse(o.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var val)
                || float.TryParse(o.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out val))
            {
                // TriggerChange makes ValueChanged fire even when the clamped value equals the
                // current one. Typing 20 while the slider already sits at 10 clamps to 10, and the
                // handler below then rewrites the box to "10".
                float clamp = Math.Clamp(val, .1f, 10f);
                slider.Current.Value = clamp;
                slider.Current.TriggerChange();
            };
        };
        // All speed edits reach the point through this handler, from slider drags and text commits
        // alike. Both the text and point.Speed are rounded to two places, so 1.234 becomes 1.23.
        slider.Current.ValueChanged += (e) =>
        {
            textBox.Text = Math.Round(e.NewValue, 2).ToString(CultureInfo.InvariantCulture);
            point.Speed = (float)Math.Round(e.NewValue, 2);
            UpdateUI();
        };

        _contentBox.Add(slider);
        _contentBox.Add(textBox);

        _contentBox.Add(new SpriteText()
        {
            Text = "0.1x",
            X = 190,
            Y = 205.5f,
            Font = new FontUsage("Varela", 20),
            Origin = Anchor.CentreRight,
        });

        _contentBox.Add(new SpriteText()
        {
            Text = "10x",
            X = 1020,
            Y = 205.5f,
            Font = new FontUsage("Varela", 20),
        });

        AddUIButton(EditorStrings.RemoveEvent, new Vector2(-10, -10),
            new Vector2(200, 40f),
            GameColors.Primary,
        () =>
        {
            WorkingBeatmap.Events.Remove(point);
            UpdateUI();
        }, Anchor.BottomRight, Anchor.BottomRight);
        UpdateUI();
    }

    /// <summary>
    /// Only builds the field; callers add it to the content box themselves and hook its OnCommit.
    /// </summary>
    private PairTextBox CreatePairTextBox(LocalisableString title, LocalisableString placeholder, string text, float x, float y)
    {
        return new()
        {
            Width = 1035,
            Title = title,
            Placeholder = placeholder,
            Text = text,
            X = x,
            Y = y
        };
    }

    /// <summary>
    /// Buttons go into _contentBox, so they vanish with the rest of the editor on the next Clear.
    /// </summary>
    private void AddUIButton(LocalisableString text, Vector2 position, Vector2 size, Colour4 color, Action action, Anchor anchor = Anchor.TopLeft, Anchor origin = Anchor.TopLeft)
    {
        _contentBox.Add(new UIButton(text, position, size, color, action, anchor, origin));
    }

    /// <summary>
    /// The beat divisor is bounded to 1 through 7 by the bindable. Each change updates the point
    /// and its label, then refreshes the UI. Update uses this divisor to decide which beats are
    /// down-beats.
    /// </summary>
    private void AddTimeSlider(BPMChange point)
    {
        DDSliderBar<int> slider = new DDSliderBar<int>
        {
            Width = 1035,
            Height = 50,
            X = 25f,
            Y = 310f,
            Current = new BindableInt(point.BeatDivisor)
            {
                MinValue = 1,
                MaxValue = 7
            },
            Anchor = Anchor.TopLeft
        };

        SpriteText sliderText = new SpriteText()
        {
            Width = 1035,
            Height = 50,
            X = 25,
            Y = 350,
            Colour = GameColors.PrimarySubtle,
            Text = $"{EditorStrings.CellDivision} : {point.BeatDivisor}",
            Anchor = Anchor.TopLeft,
            Font = new("Varela", 30)
        };

        slider.Current.ValueChanged += (e) =>
        {
            point.BeatDivisor = e.NewValue;
            sliderText.Text = $"{EditorStrings.CellDivision} : {point.BeatDivisor}";
            UpdateUI();
        };

        _contentBox.Add(slider);
        _contentBox.Add(sliderText);
    }

    /// <summary>
    /// Parses with the current culture. On failure it shows the offset error alert, sets result to
    /// the fallback and returns false, so callers always get a usable value in result.
    /// </summary>
    private bool TryParseInt(string text, int fallback, out int result)
    {
        if (int.TryParse(text, out result))
            return true;

        Overlays.ShowAlert(EditorStrings.OffsetDecimalError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    /// <summary>
    /// Parses with invariant culture. On failure it shows the BPM error alert and returns the
    /// fallback in result.
    /// </summary>
    private bool TryParseFloat(string text, float fallback, out float result)
    {
        if (float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            return true;

        Overlays.ShowAlert(EditorStrings.BpmDecimalError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    /// <summary>
    /// Zero passes; only negative offsets are refused with an alert, and then the fallback is
    /// returned.
    /// </summary>
    private bool ValidateNonNegative(int value, int fallback, out int result)
    {
        if (value >= 0)
        {
            result = value;
            return true;
        }

        Overlays.ShowAlert(EditorStrings.OffsetNegativeError, 3000f, NotificationType.Error);
        result = fallback;
        return false;
    }

    /// <summary>
    /// Zero is refused as well as negatives. For BPM this keeps the 60000 / BPM division in
    /// OnScrollBehaviour away from zero.
    /// </summary>
    private bool ValidatePositive(float value, float fallback, out float result)
    {
        if (value > 0)
        {
            result = value;
            return true;
        }

        Overlays.ShowAlert(EditorStrings.BpmNegativeError, 3000, NotificationType.Error);
        result = fallback;
        return false;
    }

    /// <summary>
    /// Common tail of every edit: re-sort and re-lay the list, notify timing listeners and the
    /// beat-snap indicator, then call TriggerChange from the base class.
    /// </summary>
    private void UpdateUI()
    {
        ReloadScrollSection();
        InvalidateTiming();
        TriggerChange();
    }

    /// <summary>
    /// Builds the left panel: a 630-high scrolling list of event rows above a 50-high strip holding
    /// three add buttons.
    /// </summary>
    private void LoadEventList()
    {
        Container containerM = new Container()
        {
            Height = 680,
            Width = 400,
            Anchor = Anchor.BottomLeft,
            Origin = Anchor.BottomLeft,
            Masking = true,
            CornerRadius = 5f,
            Children =
            [
                new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                },
                new Container()
                {
                    Height = 630,
                    Width = 400f,
                    Children =
                    [
                        new Box()
                        {
                            RelativeSizeAxes = Axes.Both,
                            Depth = 1,
                            Colour = GameColors.Background,
                        },
                        ScrollSection = new ScrollableSection(Direction.Vertical)
                        {
                            RelativeSizeAxes = Axes.Both,
                            Padding = new(10),
                        },
                    ]
                }
            ]
        };

        // The pointer lives inside the scroll section alongside the rows. ReloadScrollSection only
        // touches EventContainer children, so the pointer survives every reload.
        ScrollSection.Add(BuildPointer());

        // The three add buttons share the bottom strip, anchored left, centre and right.
        containerM.Add(new UIButton(EditorStrings.NewBpm, new Vector2(5, -5), new Vector2(120, 40), NorlaRix.Game.UI.Screens.Editor.BPMChangeColour,
        () =>
        {
            AddNewBPM();
        }, Anchor.BottomLeft, Anchor.BottomLeft));

        containerM.Add(new UIButton(EditorStrings.NewFever, new Vector2(0, -5), new Vector2(120, 40), NorlaRix.Game.UI.Screens.Editor.FeverChangeColour,
        () =>
        {
            AddNewFever();
        }, Anchor.BottomCentre, Anchor.BottomCentre));

        containerM.Add(new UIButton(EditorStrings.NewSpeed, new Vector2(-5, -5), new Vector2(120, 40), NorlaRix.Game.UI.Screens.Editor.SpeedChangeColour,
        () =>
        {
            AddNewSpeed();
        }, Anchor.BottomRight, Anchor.BottomRight));

        ScalePreservedContent.Add(containerM);

        ReloadScrollSection();
    }

    /// <summary>
    /// With Origin at CentreLeft, the pointer's Y is its vertical centre, which is the position
    /// Update computes for it.
    /// </summary>
    private Container BuildPointer()
    {
        return _pointer = new Container()
        {
            Height = 10,
            Width = 350,
            Anchor = Anchor.TopLeft,
            Origin = Anchor.CentreLeft,
            Children = new Drawable[]
            {
                new Box()
                {
                    RelativeSizeAxes = Axes.X,
                    Colour = ColourInfo.GradientHorizontal(Colour4.White, Colour4.White.Opacity(0)),
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                },
                new QuadrilaterSprite(new Quad(
                    new Vector2(0f, 0f),
                    new Vector2(1, 0.5f),
                    new Vector2(0, 1),
                    new Vector2(0, 1)
                ))
                {
                    // The quad repeats its last corner, so it draws a triangle whose tip points to
                    // the middle of this 10 by 10 square's right edge.
                    Size = new Vector2(10f),
                }
            }
        };
    }

    /// <summary>
    /// A new speed change starts at the rounded current time and copies the speed of the nearest
    /// earlier speed change, or 1 if there is none.
    /// </summary>
    private void AddNewSpeed()
    {
        SpeedChange point = new SpeedChange()
        {
            StartTime = (int)Math.Round(AudioTime.Value),
            Speed = WorkingBeatmap.GetSpeedChanges().FindNearestBefore(s => s.StartTime, AudioTime.Value)?.Speed ?? 1
        };

        // The list is reloaded before SelectEvent, so the new row already exists and gets marked
        // as selected.
        WorkingBeatmap.Events.Add(point);
        ReloadScrollSection();
        SelectEvent(point);
        TriggerChange();
        InvalidateTiming();
    }

    private void AddNewFever()
    {
        // A new fever event copies the state of the nearest earlier fever event, or starts off if
        // there is none.
        Fever point = new Fever()
        {
            StartTime = (int)Math.Round(AudioTime.Value),
            State = WorkingBeatmap.GetFevers().FindNearestBefore(s => s.StartTime, AudioTime.Value)?.State ?? false
        };

        WorkingBeatmap.Events.Add(point);
        ReloadScrollSection();
        SelectEvent(point);
        TriggerChange();
        InvalidateTiming();
    }

    private void AddNewBPM()
    {
        // A new BPM change copies the BPM of the nearest earlier BPM change, or 60 if there is
        // none.
        BPMChange point = new BPMChange()
        {
            StartTime = (int)Math.Round(AudioTime.Value),
            BPM = WorkingBeatmap.GetBPMChanges().FindNearestBefore(s => s.StartTime, AudioTime.Value)?.BPM ?? 60
        };

        WorkingBeatmap.Events.Add(point);
        ReloadScrollSection();
        SelectEvent(point);
        TriggerChange();
        InvalidateTiming();
    }

    /// <summary>
    /// Brings the event rows into line with the map's event list: existing rows slide to their new
    /// place, missing rows are created, and rows for deleted events are removed.
    /// </summary>
    public void ReloadScrollSection()
    {
        // Sorts the map's own list in place; Update's pointer search depends on this order.
        WorkingBeatmap.Events.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));

        float posY = 0;
        List<EventContainer> actualEvents = [];
        // Rows are matched to events by reference, so an existing row keeps its state and slides
        // into place instead of being rebuilt.
        List<EventContainer> oldEvents = ScrollSection.Where(e => e is EventContainer).Cast<EventContainer>().ToList();

        foreach (var ev in WorkingBeatmap.Events)
        {
            EventContainer oldEvent = oldEvents.FirstOrDefault(e => e.Event == ev);

            if (oldEvent is not null //If a old event matches the event
            ) //Event was already created and reordered 
            {
                oldEvent.MoveToY(posY, 100, Easing.OutQuint);
                actualEvents.Add(oldEvent);
            }
            else
            {
                EventContainer newEvent = new EventContainer(ev, AudioTime)
                {
                    Y = posY,
                    Width = 350,
                    X = 10,
                };
                // A row click goes back through SelectEvent, which marks the row and rebuilds the
                // middle panel.
                newEvent.SelectEvent += () => SelectEvent(ev);
                actualEvents.Add(newEvent);
                ScrollSection.Add(newEvent);
            }
            // Each row takes 50 px, so events at 0, 500 and 1000 ms sit at Y 0, 50 and 100.
            posY += 50;
        }

        // Any old row not reused above belongs to an event that has left the map, so it is removed
        // and disposed.
        foreach (EventContainer oldEvent in oldEvents)
        {
            if (actualEvents.FirstOrDefault(e => e == oldEvent) is null)
            {
                ScrollSection.Remove(oldEvent, true);
            }
        }
    }

    /// <summary>
    /// Marks only the row for this event as selected, remembers the event, and opens the editor
    /// that matches its type.
    /// </summary>
    private void SelectEvent(Event @event)
    {
        foreach (var e in ScrollSection.Where(e => e is EventContainer).Cast<EventContainer>())
        {
            e.Selected = e.Event == @event;
        }

        TargetEvent = @event;

        switch (@event)
        {
            case BPMChange point:
                // Only a BPM change is handed to the metronome as its target; the other event
                // kinds clear that target.
                _metronome.TargetBPMChange = point;
                SelectBPM(point);
                break;
            case Fever point:
                SelectFever(point);
                _metronome.TargetBPMChange = null;
                break;
            case SpeedChange point:
                SelectSpeedChange(point);
                _metronome.TargetBPMChange = null;
                break;
        }
    }

    /// <summary>
    /// Loads the three click samples and places the metronome on the right side of the screen.
    /// </summary>
    private void LoadMetronome(osu.Framework.Audio.AudioManager audio)
    {
        Beat = audio.Samples.Get(@"Edit/Beat.wav");
        DownBeat = audio.Samples.Get(@"Edit/downBeat.wav");
        SubBeat = audio.Samples.Get(@"hitEmpty.wav");

        ScalePreservedContent.Add(_metronome = new EditorMetronome(WorkingBeatmap, AudioTime)
        {
            Anchor = Anchor.BottomRight,
            Origin = Anchor.BottomRight,
            Width = 325,
            Height = 680,
        });

        // Rebuilding through SelectEvent clears and recreates every field, because the editor's
        // text boxes are filled only when they are built or when a button writes to them.
        _metronome.TimingInvalidation += () =>
        {
            InvalidateTiming();
            if (_metronome.BPMShowable && TargetEvent is BPMChange) SelectEvent(TargetEvent); //Update BPM if the event is BPM
        };
    }

    /// <summary>
    /// Builds the top strip: a waveform and beat-snap bars on a track that scrolls under a fixed
    /// centre line.
    /// </summary>
    private void LoadAudioSpectrum()
    {
        // The indicator gets its own snap bindable fixed at 1, not the menu's BeatSnap.
        BeatSnapIndicator = new BeatSnapIndicator(WorkingBeatmap, new BindableInt(1), AudioTime)
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1f,
            BarWidth = 2f
        };

        // Its width equals AudioTime.MaxValue, giving one pixel per millisecond of the track.
        Container trackContainer = new Container() //Audio track
        {
            RelativeSizeAxes = Axes.Y,
            Width = (float)AudioTime.MaxValue,
            Anchor = Anchor.Centre,
            Origin = Anchor.CentreLeft,
            Children = new Drawable[]
            {
                BeatSnapIndicator,
                new WaveformGraph()
                {
                    RelativeSizeAxes = Axes.Both,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Waveform = Waves,
                    Depth = 1f,
                    BaseColour = GameColors.Primary,
                    LowColour = GameColors.PrimarySubtle,
                    MidColour = GameColors.Primary,
                    HighColour = GameColors.PrimaryIntense,
                }
            }
        };

        Container containerM = new Container()
        {
            RelativeSizeAxes = Axes.X,
            Height = 115,
            Masking = true,
            CornerRadius = 5f,
            Children =
            [
                new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                    Depth = 1,
                },
                new Container()
                {
                    Height = 100,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.Centre,
                    Masking = true,
                    CornerRadius = 5,
                    Width = 1820f,
                    Children =
                    [
                        new Box()
                        {
                            RelativeSizeAxes = Axes.Both,
                            Colour = GameColors.Background,
                            Depth = 1,
                        },
                        new Box()
                        {
                            RelativeSizeAxes = Axes.Y,
                            Colour = GameColors.Secondary,
                            Depth = -1f,
                            Width = 2f,
                            Anchor = Anchor.Centre,
                            Origin = Anchor.Centre,
                        },
                        trackContainer
                    ]
                },
            ]
        };

        // With the track's left edge at the strip's centre, X = -time puts the current time under
        // the centre line; at 5000 ms the track sits 5000 px to the left. Passing true runs this
        // once immediately.
        AudioTime.BindValueChanged((time) => trackContainer.X = -(float)time.NewValue, true);

        ScalePreservedContent.Add(containerM);
    }

    protected override void Update()
    {
        base.Update();

        // The section in effect at the current time supplies both the advancement used for clicks
        // and the beat index.
        BPMChange point = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);
        float advancement = point.GetAdvancement(AudioTime.Value);
        float posY = -5;
        long audioTime = (long)Math.Round(AudioTime.Value);

        // Counts events before the rounded current time, relying on the sorted order from
        // ReloadScrollSection. Each earlier event moves the pointer down one 50 px row, and an
        // event exactly at the current time places it 25 px into that row. With events at 0, 1000
        // and 2000 ms, 1500 ms gives -5 + 100 = 95, and exactly 1000 ms gives -5 + 50 + 25 = 70.
        foreach (var pText in WorkingBeatmap.Events)
        {
            if (pText.StartTime < audioTime)
            {
                posY += 50;
            }
            else if (pText.StartTime == audioTime)
            {
                posY += 25;
                break;
            }
            else break;
        }

        // A new move starts only when the target changes, so the tween is not restarted every
        // frame.
        if (_pointer.Y != posY)
        {
            _pointer.MoveToY(posY, 100, Easing.Out);
        }

        // A drop in advancement since the last frame is taken as crossing into a new beat.
        if (_lastAdv > advancement)
        {
            if (Audio.IsRunning && DoTimingSounds && _metronome.BPMShowable)
            {
                // Beats whose index is a multiple of the divisor play DownBeat: with divisor 4,
                // beats 0, 4 and 8 play DownBeat and the others play Beat.
                if (point.GetBeatIndex(AudioTime.Value) % point.BeatDivisor == 0)
                    DownBeat.Play();
                else
                    Beat.Play();
            }
        }

        // Same mapping of snap values 9 and 10 to 12 and 16 divisions as in OnScrollBehaviour.
        int div = BeatSnap.Value switch
        {
            9 => 12,
            10 => 16,
            _ => BeatSnap.Value
        };

        // A sub-beat boundary has passed when the remainder modulo 1/div wraps around. With div 4,
        // moving from 0.24 to 0.26 takes the remainder from 0.24 down to 0.01, so SubBeat plays.
        if (DoSubTimingSound &&
                advancement % (1f / div) < _lastAdv % (1f / div) &&
                Audio.IsRunning && _metronome.BPMShowable)
        {
            SubBeat.Play();
        }

        // Stored after both checks, so the beat and sub-beat checks compare against the same
        // previous frame.
        _lastAdv = advancement;
    }

    /// <summary>
    /// Notifies outside listeners first, then has the beat-snap indicator recompute its bars.
    /// </summary>
    private void InvalidateTiming()
    {
        InvalidationRequested?.Invoke();
        BeatSnapIndicator.InvalidateTiming();
    }
}
