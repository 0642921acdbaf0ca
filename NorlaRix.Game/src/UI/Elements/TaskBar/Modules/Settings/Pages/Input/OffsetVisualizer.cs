/*
 * Runs a panel for calibrating audio offset. While it has focus and the game context is running,
 * it plays a metronome click on each beat of the current audio, with a separate down-beat sample
 * on every fourth beat. Each frame it moves a fading bar by the time to the nearest beat and
 * places a triangle marker at the stored offset setting. Comma and period change that setting. Any
 * other key leaves a fading mark where the bar is, so taps can be compared against the beat. A
 * click gives the panel focus, and gaining focus starts playback if it has stopped.
 */
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Sample;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using System;
using osu.Framework;
using NorlaRix.Game.Constants;
using osuTK;
using osuTK.Input;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Enums.Settings;
using AudioManager = NorlaRix.Game.Managers.AudioManager;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Input
{
    public class OffsetVisualizer : Container
    {
        public override bool AcceptsFocus => true;
        public Container Indicator { get; private set; }
        public Box IndicatorBox { get; private set; }

        public Sample Beat { get; private set; }
        public Sample DownBeat { get; private set; }

        /// <summary>
        /// Audio time from the previous Update. Update compares its beat phase with the current
        /// phase to detect when a beat has been crossed.
        /// </summary>
        public double LastAdv { get; private set; }

        public bool ShowIndicator
        {
            // True only when the colour's greatest alpha is exactly 1, which the setter produces
            // with opaque white. This is separate from the Alpha value that Update writes.
            get => IndicatorBox.Colour.MaxAlpha == 1f;
            set => IndicatorBox.Colour = value ? Colour4.White : Colour4.White.Opacity(0);
        }

        [BackgroundDependencyLoader]
        private void load(osu.Framework.Audio.AudioManager audio)
        {
            Beat = audio.Samples.Get("Edit/Beat.wav");
            DownBeat = audio.Samples.Get("Edit/downBeat.wav");

            BorderColour = GameColors.Primary;
            Masking = true;
            CornerRadius = 10;

            AddInternal(new Box
            {
                Colour = GameColors.Foreground3,
                RelativeSizeAxes = Axes.Both,
            });

            // Two triangles at the top and bottom edges, facing inward, mark the configured
            // offset. It is added last so it draws over the bars.
            Indicator = new Container
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                RelativeSizeAxes = Axes.Y,
                Width = 25,

                Children = new Drawable[]
                {
                    new Triangle
                    {
                        Anchor = Anchor.BottomCentre,
                        Origin = Anchor.BottomCentre,
                        Size = new Vector2(25, 20),
                    },
                    new Triangle
                    {
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.BottomCentre,
                        Size = new Vector2(25, 20),
                        Rotation = 180,
                    },
                }
            };

            // A fixed 2px black line at relative X 0, serving as the on-beat reference.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Y,
                Width = 2,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                Colour = Colour4.Black,
            });

            IndicatorBox = new Box
            {
                RelativeSizeAxes = Axes.Y,
                Width = 2,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
            };
            AddInternal(IndicatorBox);


            AddInternal(Indicator);
        }

        protected override void Update()
        {
            // The phase drops when a beat boundary is crossed, for example from 0.95 last frame to
            // 0.02 now. This means a sample plays once per beat.
            if (GetAdvancement(LastAdv) > GetAdvancement(AudioManager.AudioTime) && HasFocus && GameBase.Instance.Context.IsRunning)
            {
                // BeatIndex counts from the current audio time, so beats 0, 4, 8 and so on get the
                // down-beat sample.
                if (BeatIndex(AudioManager.AudioTime) % 4 == 0)
                    DownBeat.Play();
                else
                    Beat.Play();
            }

            LastAdv = AudioManager.AudioTime;

            // Indicator has no relative position axes, so the offset value moves it in absolute
            // units away from the top centre.
            Indicator.X = GameBase.Instance.Context.GameConfigManager.Get<float>(MainSettings.AudioOffset);

            int beatBuffer = AudioManager.TimeUntilNextBeat;

            // Beyond half a beat, the remaining time becomes negative time since the previous
            // beat. For example, with a 500 ms beat and 400 ms left, the value becomes -100.
            if (beatBuffer > AudioManager.BpmLength / 2)
                beatBuffer -= AudioManager.BpmLength;

            // This works out to beatBuffer / 1000 in relative width, so -100 gives -0.1. Alpha
            // then becomes 1 - 200/500 = 0.6: it is full on the beat and zero half a beat away.
            IndicatorBox.X = beatBuffer / (float)AudioManager.BpmLength * (AudioManager.BpmLength / 1000f);
            IndicatorBox.Alpha = 1 - Math.Abs(beatBuffer * 2f / AudioManager.BpmLength);
            // Replaces the 2px width set at load.
            IndicatorBox.Width = 5;
        }

        protected override void OnFocus(FocusEvent e)
        {
            this.TransformTo(nameof(BorderThickness), 5f, 100, Easing.OutQuint);
            // Starting playback here keeps the metronome running while the user calibrates.
            if (!AudioManager.IsRunning)
                AudioManager.Play(false);
            base.OnFocus(e);
        }

        protected override void OnFocusLost(FocusLostEvent e)
        {
            this.TransformTo(nameof(BorderThickness), 0f, 100, Easing.OutQuint);
            base.OnFocusLost(e);
        }

        protected override bool OnClick(ClickEvent e)
        {
            // Takes focus, because key handling and the metronome only act while focused.
            GetContainingInputManager().ChangeFocus(this);
            return true;
        }

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            if (!HasFocus)
                return false;

            switch (e.Key)
            {
                case Key.Comma:
                    {
                        float amount = 1f;

                        if (e.ControlPressed)
                            amount = .1f;

                        // Shift is checked after Control, so holding both gives a step of 10.
                        if (e.ShiftPressed)
                            amount = 10f;

                        GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.AudioOffset, GameBase.Instance.Context.GameConfigManager.Get<float>(MainSettings.AudioOffset) - amount);
                        return true;
                    }

                case Key.Period:
                    {
                        float amount = 1f;

                        if (e.ControlPressed)
                            amount = .1f;

                        if (e.ShiftPressed)
                            amount = 10f;

                        GameBase.Instance.Context.GameConfigManager.SetValue(MainSettings.AudioOffset, GameBase.Instance.Context.GameConfigManager.Get<float>(MainSettings.AudioOffset) + amount);
                        return true;
                    }
            }

            // Any other key drops a mark at the bar's current X, showing how far from the beat the
            // tap landed.
            Box indicator = new Box
            {
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.CentreLeft,
                RelativeSizeAxes = Axes.Y,
                RelativePositionAxes = Axes.X,
                Width = 5,
                Colour = Colour4.White,
                X = IndicatorBox.X,
            };

            AddInternal(indicator);
            // The mark fades over five beat lengths and is then removed, while flashing the
            // secondary colour over two beat lengths.
            indicator.FadeOutFromOne(AudioManager.BpmLength * 5, Easing.OutSine).Expire();
            indicator.FlashColour(GameColors.Secondary, AudioManager.BpmLength * 2, Easing.OutSine);

            return true;
        }

        public float GetAdvancement(double time)
        {
            float beat_advancement;
            // Milliseconds past the BPM offset, truncated to an int. Times before the offset
            // return a phase of 0.
            int time_since_bpm_edge = (int)(time - AudioManager.CurrentBPMOffset);
            if (time_since_bpm_edge < 0)
                return 0;

            float beat_length = 60000f / AudioManager.CurrentBPM;

            // Result is in [0, 1). For example, 120 BPM gives a 500 ms beat, and 1250 ms past the
            // offset gives 250 / 500 = 0.5.
            beat_advancement = (time_since_bpm_edge % beat_length) / beat_length;
            return beat_advancement;
        }

        public int BeatIndex(double time)
        {
            // Counts whole beats between the BPM offset and the current audio time. Abs makes
            // times before the offset count upward as well. For example, 1250 ms at 120 BPM gives
            // floor(2.5) = 2.
            int time_since_bpm_edge = Math.Abs((int)(AudioManager.AudioTime - AudioManager.CurrentBPMOffset));

            float beat_length = 60000f / AudioManager.CurrentBPM;

            return (int)Math.Floor(time_since_bpm_edge / beat_length);
        }
    }
}
