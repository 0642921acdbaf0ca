/*
 * Draws a ring of PartCount triangles around the icon's centre that grow in and pulse in a
 * staggered wave, while the whole icon turns in thirds. Load builds everything from DrawWidth, so
 * the icon's size must be known before it loads. The triangles start at scale zero and stay hidden
 * until their delayed scheduler callback starts their animation.
 */
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements;

using Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osuTK.Graphics;
using System;
using System.Collections.Generic;


public partial class LoadingIcon : Container
{
    public int PartCount { get; } = 9;


    public float DotSize => DrawWidth * 0.4f;

    public double AnimationDuration => 1000;

    [BackgroundDependencyLoader]
    private void Load()
    {
        for (int i = 0; i < PartCount; i++)
        {
            // Parts are spaced evenly around the circle: with nine parts, i = 3 gives 120 degrees.
            var angle = (float)i / PartCount * 360;
            // The radius is DrawWidth - DotSize / 2, which is 0.8 × DrawWidth because DotSize is
            // 0.4 × DrawWidth.
            var toWidth = MathUtils.DegreesToVector(angle) * (DrawWidth - DotSize / 2);
            var drawable = new EquilateralTriangle
            {
                Size = new Vector2(DotSize),
                Position = toWidth,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Scale = new Vector2(0),
                Rotation = angle - 50,
                Colour = (i % 3) switch
                {
                    0 => GameColors.Primary,
                    1 => GameColors.Secondary,
                    2 => GameColors.Tertiary,
                    _ => throw new ArgumentOutOfRangeException()
                }
            };

            AddInternal(drawable);

            // One pulse cycle lasts AnimationDuration. Starting part i after i / PartCount of that
            // time (part 3 waits about 333 ms) spreads the phases evenly, so the pulse travels
            // round the ring.
            Scheduler.AddDelayed(() =>
            {
                drawable.ScaleTo(1.5f, AnimationDuration / 2, Easing.InOutSine)
                    .Then()
                    .ScaleTo(1f, AnimationDuration / 2, Easing.InOutSine)
                    .Loop();

                drawable.FadeTo(1f, AnimationDuration / 2, Easing.InOutSine).Then().FadeTo(0.5f, AnimationDuration / 2, Easing.InOutSine).Loop();
            }, i / (float)PartCount * AnimationDuration);


            // Snaps the icon to zero, then turns it to 120, 240 and 360 degrees with an elastic
            // ease, holding for AnimationDuration after each turn, and repeats.
            Scheduler.AddDelayed(() =>
            {
                var seq = this.RotateTo(0f).Then();
                for (int i = 120; i <= 360; i += 120)
                {
                    seq = seq.RotateTo(i, AnimationDuration, Easing.OutElasticHalf).Then().Delay(AnimationDuration);
                }

                seq.Loop();

            }, AnimationDuration * 1.5);
        }
    }


    private void load()
    {
        var seq = this.RotateTo(0f).Then();
        for (int i = 120; i <= 360; i += 120)
        {
            seq = seq.RotateTo(i, AnimationDuration, Easing.OutElasticHalf).Then().Delay(AnimationDuration);
        }

        seq.Loop();
    }
}
