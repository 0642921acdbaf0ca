/*
 * Turns the audio offset into something the user can see and hear, and lets them tune it. While
 * the panel has focus and the game's audio is running, Update plays a metronome click at each beat
 * boundary, with a louder sample on every fourth beat. Each frame it also moves a fading box to
 * show where the current moment sits within the beat. A triangle marker is placed at the stored
 * offset, which the arrow keys adjust. Clicking the panel gives it focus, which starts playback;
 * any other key drops a marker at the box's current position.
 */
using System;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Audio;

public partial class OffsetVisualizer : Container
{
    public Container Indicator { get; private set; }
    public Box IndicatorBox { get; private set; }

    /// <summary>
    /// Holds the audio time from the previous frame, not a beat fraction; Update compares the beat
    /// phase at that time with the phase now.
    /// </summary>
    public double LastAdv { get; private set; }

    public Sample Beat { get; private set; }
    public Sample DownBeat { get; private set; }

    [Resolved]
    private Managers.AudioManager AudioManager { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    /// <summary>
    /// Lets the panel take focus; key handling and metronome clicks only happen while it is
    /// focused.
    /// </summary>
    public override bool AcceptsFocus => true;

    [BackgroundDependencyLoader]
    private void Load(osu.Framework.Audio.AudioManager audio)
    {
        // These come from the framework's sample store, not from the game's own audio manager used
        // elsewhere in this class.
        Beat = audio.Samples.Get("Edit/Beat.wav");
        DownBeat = audio.Samples.Get("Edit/downBeat.wav");

        BorderColour = GameColors.Primary;
        BorderThickness = 5;
        Masking = true;
        CornerRadius = 10;

        AddInternal(new Box()
        {
            Colour = GameColors.Foreground3,
            RelativeSizeAxes = Axes.Both
        });

        Indicator = new Container()
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            RelativeSizeAxes = Axes.Y,
            Width = 25
        };

        Indicator.Add(new Triangle()
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Size = new Vector2(25, 20)
        });

        Indicator.Add(new Triangle()
        {
            Anchor = Anchor.TopCentre,
            Origin = Anchor.BottomCentre,
            Size = new Vector2(25, 20),
            Rotation = 180
        });


        // Fixed black line at relative X 0, marking the exact beat centre.
        AddInternal(new Box()
        {
            RelativeSizeAxes = Axes.Y,
            Width = 2,
            RelativePositionAxes = Axes.X,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Colour = Colour4.Black
        });


        IndicatorBox = new Box()
        {
            RelativeSizeAxes = Axes.Y,
            Width = 2,
            RelativePositionAxes = Axes.X,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
        };

        AddInternal(IndicatorBox);
        // Added after IndicatorBox so the offset marker is drawn on top of it.
        AddInternal(Indicator);
    }

    public bool ShowIndicator
    {
        // This only checks Colour; Update separately sets Alpha each frame.
        get => IndicatorBox.Colour.MaxAlpha == 1;
        set => IndicatorBox.Colour = value ? Colour4.White : Colour4.White.Opacity(0);
    }


    protected override void Update()
    {
        // When the phase falls from the previous frame to this one, it has wrapped past a beat.
        // For example, 0.97 followed by 0.02 means a boundary was crossed.
        if (GetAdvancement(LastAdv) > GetAdvancement(AudioManager.AudioTime) && HasFocus && AudioManager.IsRunning)
        {
            // Beat indices 0, 4, 8 and so on get the downbeat sample.
            if (BeatIndex() % 4 == 0)
            {
                DownBeat.Play();
            }
            else
            {
                Beat.Play();
            }
        }

        LastAdv = AudioManager.AudioTime;
        // Indicator has no relative position axes, so the raw offset value is used as an absolute
        // X position.
        Indicator.X = GameConfigManager.Get<float>(MainSettings.AudioOffset);

        var timeUntilNextBeat = AudioManager.TimeUntilNextBeat;

        // This shifts the time into the range from minus half a beat to plus half a beat, so the
        // box swings to either side of the centre line. With a 500 ms beat, 400 becomes -100.
        if (timeUntilNextBeat > AudioManager.BpmLength / 2)
        {
            timeUntilNextBeat -= AudioManager.BpmLength;
        }

        // The beat length cancels out, so this works out to t/1000 in relative width. For example,
        // -100 ms gives X = -0.1.
        IndicatorBox.X = ((float)timeUntilNextBeat / AudioManager.BpmLength) * (AudioManager.BpmLength / 1000.0f);
        // Opacity is 1 exactly on the beat and 0 at half a beat away. For example, -100 of 500
        // gives 0.6.
        IndicatorBox.Alpha = 1 - Math.Abs(((timeUntilNextBeat * 2.0f) / AudioManager.BpmLength));
        IndicatorBox.Width = 5;
    }

    protected override void OnFocus(FocusEvent e)
    {
        this.TransformTo(nameof(BorderThickness), 5f, 100, Easing.OutQuint);

        if (!AudioManager.IsRunning)
        {
            AudioManager.Play();
        }
        
        base.OnFocus(e);
    }

    protected override void OnFocusLost(FocusLostEvent e)
    {
        this.TransformTo(nameof(BorderThickness), 0f, 100, Easing.OutQuint);
        base.OnFocusLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        GetContainingInputManager().ChangeFocus(this);
        return true;
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        // Returns false when unfocused so the key reaches other handlers.
        if (!HasFocus) return false;

        base.OnKeyDown(e);
        switch(e.Key)
        {
            case Key.Left:
            float value = 1;
            if(e.ControlPressed)
            {
                value = 0.1f;
            }

            // Shift is checked after Ctrl, so holding both gives a step of 10.
            if(e.ShiftPressed)
            {
                value = 10f;
            }
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) - value);
            return true;

            case Key.Right:
            float value2 = 1;
            if (e.ControlPressed)
            {
                value2 = 0.1f;
            }

            if (e.ShiftPressed)
            {
                value2 = 10f;
            }
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) + value2);
            return true;

            default:
            // Any key other than the arrows marks where the moving box was at the moment of the
            // press, so the user can compare their tapping with the beat.
            Box indicator = new Box()
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                RelativeSizeAxes = Axes.Y,
                RelativePositionAxes = Axes.X,
                Width = 5,
                Colour = Colour4.White,
                X = IndicatorBox.X
            };

            AddInternal(indicator);

            // Expire removes the marker once the fade over five beats ends, so markers do not pile
            // up.
            indicator.FadeOutFromOne(AudioManager.BpmLength * 5, Easing.OutQuint)
                    .Then()
                    .Expire();

            indicator.FlashColour(GameColors.Secondary, AudioManager.BpmLength * 2, Easing.OutQuint);
            return true;
        }
    }

    public float GetAdvancement(double time)
    {
        // The cast truncates to whole milliseconds. Times before the beat offset give phase 0.
        var timeSinceOffset = (int)(time - AudioManager.CurrentBPMOffset);

        if (timeSinceOffset < 0)
        {
            return 0;
        }

        var beatLength = 60000f / AudioManager.CurrentBPM;

        // Gives the fraction of the current beat that has passed, from 0 up to 1. At 120 BPM (500
        // ms per beat), 1250 ms after the offset gives 250/500 = 0.5.
        return (timeSinceOffset % beatLength) / beatLength;
    }

    public int BeatIndex()
    {
        // Math.Abs mirrors times before the offset, so they count beats backward from it.
        var temp = Math.Abs((int)(AudioManager.AudioTime - AudioManager.CurrentBPMOffset));

        var beatLength = 60000f / AudioManager.CurrentBPM;

        // At 120 BPM, 1700 ms after the offset gives floor(3.4) = 3.
        return (int)Math.Floor(temp / beatLength);
    }
}
