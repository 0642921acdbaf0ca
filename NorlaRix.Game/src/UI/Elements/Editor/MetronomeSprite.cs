/*
 * Draws a metronome from layered shapes and animates it from the editor's timing at the current
 * audio time. A pendulum container pivots at its bottom edge, where a circle is drawn over it, and
 * carries a sliding weight whose height follows the BPM. While audio runs, the pendulum swings
 * once per beat, alternating sides. After the audio stops, the swing settles back toward upright.
 * During fever sections the base and pendulum colours are blended by the editor's advancement
 * value.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using System;

namespace NorlaRix.Game.UI.Elements.Editor
{
    public class MetronomeSprite : Container
    {
        Container tick;
        BlockingBox ruler;
        Screens.Editor editor;
        BlockingBox metronomeBg;

        public MetronomeSprite(Screens.Editor editor)
        {
            this.editor = editor;
            Width = 200;
            Height = 300;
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
                Width = 0.71666664f,
                Colour = GameColors.PrimarySubtle,
                Depth = 0.8f,
                Alpha = 0.3f,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,

            });
            AddInternal(new BlockingBox
            {
                Height = 180,
                Width = 5,
                Colour = GameColors.Foreground1.Opacity(0.5f),
                Masking = true,
                CornerRadius = 2.5f,
                Depth = 0.1f,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                Y = 20
            });

            // Origin BottomCentre at Y = 220 makes rotation turn the rod around its lower end,
            // which matches the centre of the pivot circle.
            AddInternal(tick = new Container
            {
                Height = 220,
                Width = 10,
                Children = new BlockingBox[]
                {
                    new BlockingBox
                    {
                        RelativeSizeAxes = Axes.Both,
                        Masking = true,
                        CornerRadius = 5,
                        Alpha = 0.9f,
                    },
                    ruler = new BlockingBox
                    {
                        Size = new Vector2(30),
                        Masking = true,
                        CornerRadius = 5,
                        RelativePositionAxes = Axes.Y,
                        Anchor = Anchor.TopCentre,
                        Origin = Anchor.Centre
                    }
                },
                Origin = Anchor.BottomCentre,
                Anchor = Anchor.TopCentre,
                Y = 220,
                Colour = GameColors.PrimarySubtle,
                Depth = 0
            });
            // Negative depth draws the circle in front of the rod it pivots.
            AddInternal(new CircularContainer
            {
                Masking = true,
                Origin = Anchor.Centre,
                Anchor = Anchor.TopCentre,
                Y = 220,
                Depth = -1f,
                Size = new Vector2(40),
                Colour = GameColors.PrimarySubtle,
                Child = new Box { RelativeSizeAxes = Axes.Both }
            }); ;
            AddInternal(metronomeBg = new BlockingBox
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
        /// Time of the last frame with running audio; the settle-back waits on this value.
        /// </summary>
        double lastplayed = 0;

        protected override void Update()
        {
            if (editor.IsFeverAt(AudioManager.AudioTime))
            {
                // Both colours use the same value. As it goes from 0 to 1, the base brightens from
                // half-opacity Primary to full Primary, while the pendulum fades from Primary to
                // PrimarySubtle.
                float feverValue = MathHelper.GetEasedValue(Easing.None, editor.GetAdvancement(AudioManager.AudioTime, 1));
                metronomeBg.Colour = MathHelper.Lerp(GameColors.Primary.Opacity(0.5f), GameColors.Primary, feverValue);
                tick.Colour = MathHelper.Lerp(GameColors.Primary, GameColors.PrimarySubtle, feverValue);
            }
            else
            {
                metronomeBg.Colour = GameColors.PrimarySubtle;
                tick.Colour = GameColors.PrimarySubtle;
            }
            if (AudioManager.IsRunning)
            {
                float bpm = editor.GetBPMAt(AudioManager.AudioTime);
                lastplayed = GameBase.UtcTime;
                // The weight's relative Y along the rod. For example, 120 BPM gives 80 / 450 ≈
                // 0.18, anything at or below 80 BPM is held at 40 / 450 ≈ 0.09, and 490 BPM or
                // more reaches 1.
                ruler.Y = Math.Clamp(bpm - 40, 40, 450) / 450;
                // Even and odd beat counts swing to opposite sides. The magnitude is 45 - (2a -
                // 1)^2 * 45 for advancement a, so a = 0 or 1 gives 0 degrees and a = 0.5 gives 45.
                tick.Rotation = ((editor.GetBeatCount(AudioManager.AudioTime) % 2 == 0 ? 1 : -1) * (45 - MathF.Pow(((editor.GetAdvancement(AudioManager.AudioTime, 1)) * 2) - 1, 2) * 45));
            }
            else
            {
                // Small angles snap to zero so the decay does not run forever.
                if (Math.Abs(tick.Rotation) < 1)
                {
                    tick.Rotation = 0;
                }
                else
                {
                    if (GameBase.UtcTime - 2000 > lastplayed)
                    {
                        // Once GameBase.UtcTime is more than 2000 past the last running frame, the
                        // angle shrinks by a fraction scaled by frame time. A FrameTime of 16
                        // removes 2% per frame.
                        tick.Rotation -= tick.Rotation * 0.01f * (float)GameBase.FrameTime / 8;
                    }
                }
            }
            base.Update();
        }
    }
}
