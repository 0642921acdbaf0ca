/*
 * Keeps a steady swarm of 30 triangles drifting upward and fading in and out. The constructor
 * seeds the first batch with small start offsets, and Update tops the container back up whenever
 * expired triangles have been removed. Both paths use the same random spread, so replacements look
 * like the originals.
 */
using System;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Utils;

namespace NorlaRix.Game.UI.Elements.Player;

public partial class LifeBarTriangleContainer : Container
{
    /// <summary>
    /// Target population that Update restores each frame.
    /// </summary>
    private const int TRIANGLE_COUNT = 30;

    public LifeBarTriangleContainer()
    {
        // Keeps the container counted as present even when nothing in it is visible, so Update,
        // and with it the refill, keeps running.
        AlwaysPresent = true;

        for (int i = 0; i < TRIANGLE_COUNT; i++)
        {
            float randomX = RNG.NextSingle(-0.5f, 0.5f);
            // Triangles further from the centre start lower: X = 0.4 gives Y = 60 + 20 = 80, while
            // X = 0 gives 60.
            float posY = 60 + (50 * Math.Abs(randomX));
            float scale = RNG.NextSingle(0.1f, 1);
            // Larger triangles live longer. Scale 0.5 gives a 1500 ms fade-in, a 1500 ms fade-out
            // and a 3000 ms rise of 50 units. The same scale also makes them darker, more
            // transparent and bigger, at 10 × 2 = 20 units.
            float timeValue = 1000 * (1 + scale);

            EquilateralTriangle triangle = new EquilateralTriangle
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.Centre,
                X = randomX,
                Y = posY,
                Rotation = RNG.NextSingle(0, 360),
                RelativePositionAxes = Axes.X,
                Colour = Colour4.White.Darken(scale).Opacity(1 - scale),
                Size = new osuTK.Vector2(10, 10) * (1f + (scale * 2)),
                Alpha = 0,
            };

            // Each initial triangle waits i ms before starting, which staggers the first batch.
            // Expire ends its life once the fade-out finishes, so it can then be removed and the
            // count falls below the target.
            triangle.Delay(i)
                .FadeInFromZero(
                    timeValue, 
                    Easing.OutQuint
                )
                .Then()
                .FadeOut(
                    timeValue, 
                    Easing.OutQuint
                )
                .Then()
                .Expire(false);

            triangle.Delay(i)
                .MoveToY(posY - 50, timeValue * 2, Easing.OutQuint);

            AddInternal(triangle);
        }
    }

    protected override void Update()
    {
        while (InternalChildren.Count < TRIANGLE_COUNT)
        {
            float randomX = RNG.NextSingle(-0.5f, 0.5f);
            float posY = 60 + (50 * Math.Abs(randomX));
            float scale = RNG.NextSingle(0.1f, 1);
            float timeValue = 1000 * (1 + scale);

            EquilateralTriangle triangle = new EquilateralTriangle
            {
                Anchor = Anchor.TopCentre,
                Origin = Anchor.Centre,
                X = randomX,
                Y = posY,
                Rotation = RNG.NextSingle(0, 360),
                RelativePositionAxes = Axes.X,
                Colour = Colour4.White.Darken(scale).Opacity(1 - scale),
                Size = new osuTK.Vector2(10, 10) * (1f + (scale * 2)),
                Alpha = 0,
            };

            // Transforms are queued once loading completes, so the replacement's animation starts
            // only after it has joined the loaded tree.
            triangle.OnLoadComplete += _ =>
            {
                triangle.FadeInFromZero(timeValue, Easing.OutQuint)
                        .Then()
                        .FadeOut(timeValue, Easing.OutQuint)
                        .Then()
                        .Expire(false);
                triangle.MoveToY(posY - 50, timeValue * 2, Easing.OutQuint);
            };

            AddInternal(triangle);
        }

        base.Update();
    }
}
