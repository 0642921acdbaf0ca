/*
 * Draws a metronome whose pendulum follows the beatmap's timing at the current audio time. Each
 * Update looks up the BPM change at AudioTime and the latest fever before it, and an active fever
 * pulses the base and pendulum colours over each beat. While audio runs, the pendulum swings with
 * the beat and its weight slides to a height set by BPM. Once playback stops, the swing decays
 * back to vertical. AudioTime picks the timing objects while AudioManager.AudioTime drives the
 * progress within the beat, so both are read every frame.
 */
using System;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Timing.Components;

public partial class MetronomeSprite : Container
{
    /// <summary>
    /// This is the pendulum: its origin is its bottom centre, placed 220 down from the top, so it
    /// rotates around the hub circle drawn at that point.
    /// </summary>
    private Container _tick;
    /// <summary>
    /// This is the weight on the pendulum, and its Y is a fraction of the pendulum's height.
    /// </summary>
    private BlockingBox _ruler;
    private BlockingBox _metronomeBg;

    public CommonBeatmap WorkingBeatmap { get; }

    public BindableDouble AudioTime { get; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    public MetronomeSprite(CommonBeatmap workingBeatmap, BindableDouble audioTime)
    {
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;
        Width = 200;
        Height = 300;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Triangle
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.PrimarySubtle,
            Depth = 1
        });

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 220,
            Colour = GameColors.Foreground1,
            Depth = 0.9f
        });

        AddInternal(new Triangle
        {
            RelativeSizeAxes = Axes.X,
            Height = 215,
            Width = 0.7166666666666666f,
            Colour = GameColors.PrimarySubtle,
            Depth = 0.8f,
            Alpha = 0.3f,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre
        });

        AddInternal(new BlockingBox
        {
            Height = 180,
            Width = 5,
            Colour = GameColors.Foreground1.Opacity(0.5f),
            Depth = 0.1f,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Y = 20,
            Masking = true,
            CornerRadius = 2.5f
        });

        AddInternal(_tick = new Container
        {
            Height = 220,
            Width = 10,
            Origin = Anchor.BottomCentre,
            Anchor = Anchor.TopCentre,
            Y = 220,
            Colour = GameColors.PrimarySubtle,
            Depth = 0,
            Children =
            [
                new BlockingBox
                {
                    RelativeSizeAxes = Axes.Both,
                    Masking = true,
                    CornerRadius = 5,
                    Alpha = 0.9f
                },
                _ruler = new BlockingBox
                {
                    Size = new Vector2(30),
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.Centre,
                    Masking = true,
                    CornerRadius = 5f,
                    RelativePositionAxes = Axes.Y
                }
            ]
        });

        AddInternal(new CircularContainer
        {
            Masking = true,
            Origin = Anchor.Centre,
            Anchor = Anchor.TopCentre,
            Y = 220,
            Depth = -1,
            Size = new Vector2(40),
            Colour = GameColors.PrimarySubtle,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both
            }
        });

        AddInternal(_metronomeBg = new BlockingBox
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Y = -5,
            Size = new Vector2(100, 50),
            Masking = true,
            CornerRadius = 10,
            Depth = 0
        });

        AddInternal(new SpriteText
        {
            Text = "Fever",
            Colour = GameColors.PrimarySubtle,
            Font = new FontUsage("Varela", 40),
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Y = -10,
            Depth = -0.5f
        });
    }

    /// <summary>
    /// Holds the time of the last frame in which audio was running; it starts at zero.
    /// </summary>
    private double _lastplayed;

    protected override void Update()
    {
        Fever fever = WorkingBeatmap.GetFevers().FindNearestBefore(s => s.StartTime, AudioTime.Value);

        // When no fever comes before the current time, fever counts as off.
        bool feverState = fever?.State ?? false;

        BPMChange bpmAtSpr = WorkingBeatmap.GetBPMChanges().GetBPMChangeAt(AudioTime.Value);

        if (feverState)
        {
            // Easing.None passes the beat advancement through unchanged, so across a beat the base
            // fades from half-opacity Primary to full Primary while the pendulum goes from Primary
            // to PrimarySubtle.
            float easedValue = MathUtils.GetEasedValue(Easing.None,
                bpmAtSpr.GetAdvancement(AudioManager.AudioTime, 1));

            _metronomeBg.Colour = MathUtils.Lerp(GameColors.Primary.Opacity(0.5f), GameColors.Primary,
                easedValue);
            _tick.Colour = MathUtils.Lerp(GameColors.Primary, GameColors.PrimarySubtle,
                easedValue);
        }
        else
        {
            _metronomeBg.Colour = GameColors.PrimarySubtle;
            _tick.Colour = GameColors.PrimarySubtle;
        }

        if (AudioManager.IsRunning)
        {
            _lastplayed = GameBase.UtcTime;
            // The weight's height comes from BPM: 120 gives 80 / 450 ≈ 0.18, anything at or below
            // 80 BPM gets the floor of 40 / 450, and 490 or more gets the cap of 1.
            _ruler.Y = Math.Clamp(bpmAtSpr.BPM - 40, 40, 450) / 450;
            // For beat advancement a the angle is 45 - (2a - 1)^2 * 45, which is 0 at a = 0 or 1
            // and 45 at a = 0.5. The sign flips on odd beat indices, so the pendulum passes
            // vertical on each beat and swings to the other side during the next one.
            _tick.Rotation = (bpmAtSpr.GetBeatIndex(AudioManager.AudioTime) % 2 == 0
                ? 1
                : -1) * (45 - (float) Math.Pow(
                bpmAtSpr.GetAdvancement(AudioManager.AudioTime, 1) * 2 - 1, 2) * 45);
        }
        else
        {
            // Within one degree of vertical it snaps upright. Otherwise, once 2000 has passed
            // since the last running frame, it loses 0.01 * FrameTime / 8 of its angle each frame,
            // about 2% at 16 ms frames.
            if (Math.Abs(_tick.Rotation) < 1)
                _tick.Rotation = 0;
            else if (GameBase.UtcTime - 2000 > _lastplayed)
                _tick.Rotation -= _tick.Rotation * 0.01f * (float) GameBase.FrameTime / 8;
        }

        base.Update();
    }
}
