/*
 * Turns taps into tempo and offset for a selected BPM change. Clicking the panel focuses it and
 * starts the track, but focus is dropped again with an alert when Target is null. While focused,
 * each mouse press goes through HandleKeyPress. It stores the current audio time, estimates BPM
 * from the gaps between taps, writes BPM and StartTime into Target, and raises
 * TriggerTimingInvalidation. Update ends the session by dropping focus once the audio is more than
 * 2000 ms from the last tap, and losing focus clears the taps and the estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.Editor.Timing.Components;

public partial class MetronomeArea : Container
{
    /// <summary>
    /// Audio times of this session's taps, re-sorted after each tap and emptied whenever focus is
    /// lost.
    /// </summary>
    private readonly List<double> _timeInputs = [];
    private TextFlowContainer _textToShow;
    /// <summary>
    /// Holds only zero or a rounded whole-number tempo; zero means no estimate yet, which also
    /// skips the offset step in HandleKeyPress.
    /// </summary>
    private float _estimatedBpm;

    public event Action TriggerTimingInvalidation;

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }

    public override bool AcceptsFocus => true;

    public BPMChange Target { get; set; }

    public bool ShowBPM { get; private set; } = true;

    public bool Working { get; private set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Width = 300;
        Height = 200;
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });

        Masking = true;
        CornerRadius = 10;

        AddInternal(_textToShow = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 27))
        {
            Colour = GameColors.PrimarySubtle,
            RelativeSizeAxes = Axes.Both,
            Padding = new MarginPadding(20),
            Text = EditorStrings.MetronomeAreaDesc,
            TextAnchor = Anchor.Centre
        });

        BorderColour = GameColors.PrimarySubtle;
    }

    protected override bool OnHover(HoverEvent e)
    {
        _textToShow.FadeColour(osu.Framework.Graphics.Colour4.White, 200);
        return base.OnHover(e);
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        _textToShow.FadeColour(GameColors.PrimarySubtle, 200);
        base.OnHoverLost(e);
    }

    protected override void Update()
    {
        // The distance is checked in both directions, so seeking far from the last tap also ends
        // the session; focus loss empties _timeInputs, which stops this from firing again.
        if (_timeInputs.Count > 0 && Math.Abs(AudioManager.AudioTime - _timeInputs.Last()) > 2000)
        {
            Schedule(() => GetContainingInputManager().ChangeFocus(null));
            Overlays.ShowAlert(EditorStrings.MetronomeAreaDone, 5000);
        }

        base.Update();
    }

    protected override bool OnClick(ClickEvent e)
    {
        Schedule(() => GetContainingInputManager().ChangeFocus(this));
        AudioManager.CurrentTrack.Start();

        return true;
    }

    protected override bool OnMouseDown(MouseDownEvent e)
    {
        // A press before focus only acts as the click that focuses the panel, yet returning true
        // still consumes it.
        if (!HasFocus) return true;
        HandleKeyPress();
        return true;
    }

    protected override void OnFocus(FocusEvent e)
    {
        if (Target is null)
        {
            Overlays.ShowAlert(EditorStrings.MetronomeAreaNoBpmChange, 5000);
            Schedule(() => GetContainingInputManager().ChangeFocus(null));
            return;
        }

        Working = true;

        ShowBPM = false;
        _textToShow.Text = EditorStrings.MetronomeAreaTapToBpm;
        this.TransformTo(nameof(BorderThickness), 5f, 200, Easing.Out);

        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        _timeInputs.Clear();
        _estimatedBpm = 0;
        Working = false;
        this.TransformTo(nameof(BorderThickness), 0f, 200, Easing.Out);
        _textToShow.Text = EditorStrings.MetronomeAreaDesc;
        base.OnFocusLost(e);
    }

    public void HandleKeyPress()
    {
        if (Target is null)
            return;

        _timeInputs.Add(AudioManager.AudioTime);
        // Sorting keeps every interval non-negative even if audio time moved backwards between
        // taps.
        _timeInputs.Sort();

        if (!AudioManager.IsRunning)
            AudioManager.Pause(false);

        switch (_timeInputs.Count)
        {
            case <= 1:
                ShowBPM = false;
                _estimatedBpm = 0;
                break;
            // From 2 to 15 taps the estimate uses an outlier filter: taps at 1000, 1500 and 2010
            // give gaps of 500 and 510 with a mean of 505, both are kept, and BPM becomes
            // round(60000 / 505) = 119.
            case <= 15:
            {
                List<double> diffs = [];

                for (var i = 0; i < _timeInputs.Count - 1; i++)
                    diffs.Add(_timeInputs[i + 1] - _timeInputs[i]);

                // Intervals more than 100 ms from the mean are dropped as missed or doubled taps.
                // The mean is computed once before removal starts.
                var mean = diffs.Average();
                diffs.RemoveAll(s => Math.Abs(s - mean) > 100);

                // The countdown is the number of taps left before 16, so it reads 5 at the 11th
                // tap and 1 at the 15th.
                if (_timeInputs.Count < 11)
                    Overlays.ShowAlert(EditorStrings.ContinueTappingNoCountdown, 5000);
                else
                    Overlays.ShowAlert(EditorStrings.ContinueTappingCountdown(15 - _timeInputs.Count + 1),
                        5000);

                // If every gap was filtered out, both _estimatedBpm and Target keep their previous
                // BPM.
                if (diffs.Count <= 0) break;
                _estimatedBpm = (int) Math.Round(60000 / diffs.Average());
                Target.BPM = _estimatedBpm;
                break;
            }
            default:
            {
                ShowBPM = true;
                List<double> diffs = [];

                for (var i = 0; i < _timeInputs.Count - 1; i++)
                    diffs.Add(_timeInputs[i + 1] - _timeInputs[i]);

                // From 17 intervals on (18 taps), the first five intervals are dropped so the
                // earliest taps stop counting.
                if (diffs.Count > 16)
                    diffs.RemoveRange(0, 5);

                var mean = diffs.Average();
                diffs.RemoveAll(s => Math.Abs(s - mean) > 100);

                if (diffs.Count > 0)
                {
                    // Precision is the spread between the longest and shortest kept interval, in
                    // milliseconds.
                    Overlays.ShowAlert(EditorStrings.Precision(Math.Round(diffs.Max() - diffs.Min(), 2)), 5000);
                    _estimatedBpm = (int) Math.Round(60000 / diffs.Average());
                    Target.BPM = _estimatedBpm;
                }

                break;
            }
        }

        List<double> offsetDiffs = [];

        if (_estimatedBpm > 0)
        {
            // Beat length is truncated to whole milliseconds, so 120 BPM gives 500 and 119 BPM
            // gives 504.
            var bpmLength = (int) (60_000 / _estimatedBpm);

            // Each tap's distance forward from the previous beat boundary, which is zero or positive. A
            // tap at 1230 with 500 ms beats gives 230.
            offsetDiffs.AddRange(_timeInputs.Select(el => el - bpmLength * Math.Floor(el / bpmLength)));

            // Averaging these remainders gives the new StartTime; taps at 1230 and 1740 with 500
            // ms beats give 230 and 240, so StartTime becomes 235.
            var offset = offsetDiffs.Average();

            if (offset < 0)
                offset += bpmLength;

            Target.StartTime = (int) Math.Round(offset);

            TriggerTimingInvalidation?.Invoke();
        }
    }
}
