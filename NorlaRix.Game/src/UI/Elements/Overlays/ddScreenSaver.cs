/*
 * Fills the screen with a black backdrop and a centred title image, over which translucent
 * triangles randomly appear, fade in, fade out and vanish. The loader adds the two fixed children,
 * Update spawns triangles, and clicks are swallowed.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using System;
using System.Linq;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Textures;
using osu.Framework.Extensions.ImageExtensions;

namespace NorlaRix.Game.UI.Elements.Overlays;

public class ddScreenSaver : Container
{
    public ddScreenSaver()
    {

    }

    [BackgroundDependencyLoader]
    void load(TextureStore Textures)
    {

        InternalChildren = new Drawable[]
        {
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.Black,
                Depth = 1
            },
            new Sprite
            {
                Texture = Textures.Get("menu-big-title.png"),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Depth = -1
            }
        };
    }

    protected override void Update()
    {
        base.Update();

        // The count includes the backdrop and the title, so at most 18 triangles exist at once.
        if (InternalChildren.Count < 20)
        {
            // Next(1,200) yields 1 to 199 and only 1 to 4 pass, which is about a 2% chance per
            // frame, so the spawn rate depends on frame rate.
            if (GameBase.RNG.Next(1,200) < 5)
            {
                var box = new EquilateralTriangle
                {
                    Size = new Vector2(GameBase.RNG.Next(50, 500)),
                    Depth = 0,
                    Alpha = 0,
                    X = GameBase.RNG.Next(100, 1820),
                    Y = GameBase.RNG.Next(50, 1030),
                    Colour = GameColors.Primary,
                    Origin = Anchor.Centre,
                };

                AddInternal(box);

                int dur = GameBase.RNG.Next(1000, 8000);

                // The triangle fades in to 0.20–0.69 opacity over dur ms (1000–7999), fades out
                // over the same time, then expires, which frees a slot under the cap.
                box.FadeTo(GameBase.RNG.Next(20, 70) / 100f, dur, Easing.In)
                .Then()
                .FadeOut(dur, Easing.None)
                .Then()
                .Expire();
            }
        }
    }

    /// <summary>
    /// Returning true marks every click as handled, so clicks do not reach drawables behind the
    /// overlay.
    /// </summary>
    protected override bool OnClick(ClickEvent e) => true;
}
