/*
 * Builds a staggered grid of triangular tiles behind the main-menu buttons, plus a sheared accent
 * line. Each tile fades and scales in with random timing, then loops a slow alpha pulse, while the
 * line grows after a short delay. Dismiss reverses this: it shrinks and fades the line, fades and
 * scales each tile to zero at random offsets, then expires the container. Load must run before
 * Dismiss, because Quads and Line are only created there.
 */
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.UI.Shapes;
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osuTK;

namespace NorlaRix.Game.UI.Elements.MainMenu;

public class ButtonPanelBackground : Container
{
    public int CountX { get; init; } = 7;

    public int CountY { get; init; } = 15;

    public int VectorSize { get; init; } = 160;

    private float Step => VectorSize / 2f;

    private List<List<QuadrilaterSprite>> Quads { get; set; }

    private Box Line { get; set; }

    #region Setup

    [BackgroundDependencyLoader]
    private void Load()
    {
        RelativeSizeAxes = Axes.Y;

        Height = CountX * VectorSize;

        var rowStartsFlipped = false;
        var tileFlipped = false;

        Quads = [];

        for (var x = 0; x < CountX; x++)
        {
            var quads = new List<QuadrilaterSprite>();
            Quads.Add(quads);

            // Row x holds (CountY - CountX) + x tiles, so the defaults of 15 and 7 give rows of 8
            // up to 14 tiles.
            var value = (CountY - CountX) + x;

            for (var y = 0; y < value; y++)
            {
                // The last two corners are the same point, so each tile is drawn as a triangle.
                var quad = new Quad
                (
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(.5f, 1f),
                    new Vector2(0.5f, 1)
                );
                var sp = new QuadrilaterSprite(quad)
                {
                    Size = new Vector2(VectorSize),
                    Position = new Vector2(y * Step, x * VectorSize) + new Vector2(0, Step),
                    Origin = Anchor.BottomCentre,
                    Rotation = tileFlipped ? 180 : 0,
                    Colour = GameColors.Background.Lighten(GameBase.RNG.NextSingle() * .3f).Opacity(GameBase.RNG.Next(0, 10) == 1 ? .9f : .99f),
                    Alpha = 0,
                    Depth = .5f,
                    Scale = new Vector2(0)
                };

                // This one value sets both the fade-in and scale-in time (0 to 500 ms) and the
                // lowest alpha of the tile's pulse (0.95 to 1).
                var affectRNG = GameBase.RNG.NextSingle();

                Schedule(() =>
                {
                    sp.FadeIn((500 * affectRNG), Easing.InQuart).Schedule(() =>
                    {
                        var delay = GameBase.RNG.Next(5000, 13000);
                        sp.FadeTo(.95f + (affectRNG * .05f), delay, Easing.InOutQuart).Then().FadeIn(delay, Easing.InOutQuart).Delay(delay * 2).Loop();
                    });

                    sp.ScaleTo(1, (500 * affectRNG), Easing.InQuart);
                });

                quads.Add(sp);
                AddInternal(sp);

                tileFlipped = !tileFlipped;
            }

            // Each row starts with the opposite orientation from the row above it.
            rowStartsFlipped = !rowStartsFlipped;
            tileFlipped = rowStartsFlipped;
        }

        Line = new Box
        {
            Height = 0,
            Width = 5,
            Rotation = -26.57f,
            X = CountX * Step,
            Alpha = 0,
            Colour = GameColors.Secondary,
            Shear = new Vector2(0, -0.5f)
        };

        AddInternal(Line);

        Schedule(() => { Line.Delay(250).ResizeHeightTo(VectorSize * CountX * 1.118f, 1000, Easing.InQuart).FadeIn(1000, Easing.InQuart); });
    }

    public void Dismiss()
    {
        if (!IsAlive)
            return;

        Line.ResizeHeightTo(0, 800, Easing.Out)
            .FadeOut(1000, Easing.Out).MoveTo(new Vector2(CountY * Step, VectorSize * CountX * 1.118f), 800, Easing.Out);

        foreach (var quads in Quads.SelectMany(q => q))
        {
            quads.Delay(GameBase.RNG.Next(0, 300)).FadeOut(GameBase.RNG.Next(200, 500), Easing.Out)
                .ScaleTo(0, GameBase.RNG.Next(200, 500), Easing.Out);
        }

        // The tile fades finish within 800 ms (at most a 300 ms delay plus 500 ms), so expiring at
        // 800 ms removes the container once they are done.
        this.Delay(800).Expire(false);
    }

    #endregion
}
