/*
 * Draws an animated backdrop made of a solid background, a slowly drifting grid of black
 * triangles, and coloured glows that fade in and out behind the grid. LoadTriangles rebuilds the
 * grid via Clean and sizes it from GameBase's scaled screen size. Update adds a glow whenever more
 * than four seconds have passed since LastFrame. Clean replaces every child, so glows still fading
 * are dropped too.
 */
using System;
using System.Collections.Generic;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;
using osuTK;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Shapes;

namespace NorlaRix.Game.UI.Elements.Overlays;

public partial class ScreenSaver : Container
{
    /// <summary>
    /// Edge length of a triangle cell; columns sit half of it apart (Step) and rows a full length
    /// apart.
    /// </summary>
    private readonly float _vectorSize = 200;
    private Container _triangleContainer;

    public List<List<QuadrilaterSprite>> Quads { get; private set; } = [];

    /// <summary>
    /// Because columns are half a cell apart, twice the whole cells plus three spares cover the
    /// width and the drift; e.g. width 1920 gives 9*2+3 = 21 columns, and height 1080 gives 5+2 = 7
    /// rows.
    /// </summary>
    public int QuadCountX => (int)(GameBase.ScaledWidth / _vectorSize) * 2 + 3;
    public int QuadCountY => (int)(GameBase.ScaledHeight / _vectorSize) + 2;

    [Resolved]
    private GameBase GameBase { get; set; }

    public float Step => _vectorSize / 2;
    public double LastFrame { get; private set; }

    public void Clean()
    {
        // Clearing transforms stops the endless drift loop before the container is expired.
        _triangleContainer?.ClearTransforms();
        _triangleContainer?.Expire();
        Quads = [];
        _triangleContainer = null;

        // Assigning InternalChildren removes everything else, leaving only the background at depth
        // 1, behind glows and triangles.
        InternalChildren = new Drawable[]
        {
            new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Depth = 1,
            },
        };
    }

    public void LoadTriangles()
    {
        // Resetting the timer holds off the next glow for four seconds after a rebuild.
        LastFrame = Clock.CurrentTime;
        var firstXPos = false;
        var firstYPos = false;
        Clean();
        _triangleContainer = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Depth = -1,
        };

        // The drift starts once the container has loaded, and each leg takes six minutes. The
        // third leg targets the point it already holds, so it acts as a pause.
        _triangleContainer.OnLoadComplete += _ =>
        {
            _triangleContainer.MoveTo(new Vector2(30, 0), 360000)
                              .Then()
                              .MoveTo(new Vector2(30, 30), 360000)
                              .Then()
                              .MoveTo(new Vector2(30, 30), 360000)
                              .Then()
                              .MoveTo(new Vector2(0, 30), 360000)
                              .Then()
                              .MoveTo(new Vector2(0, 0), 360000)
                              .Loop();
        };

        AddInternal(_triangleContainer);

        for (var i = 0; i < QuadCountX; i++)
        {
            Quads.Add([]);

            for (var j = 0; j < QuadCountY; j++)
            {
                // Two vertices share (0.5, 1), so the quad draws as a triangle pointing down.
                var quad = new Quad(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1), new Vector2(0.5f, 1));

                Quads[i].Add(new QuadrilaterSprite(quad)
                {
                    Size = new Vector2(_vectorSize - 5),
                    Position = new Vector2(i * Step, j * _vectorSize),
                    Origin = Anchor.Centre,
                    Rotation = firstYPos ? 180 : 0,
                    Colour = Colour4.Black,
                    Depth = 0.5f,
                });

                _triangleContainer.Add(Quads[i][j]);

                // Flipping every other row alternates up and down triangles, and columns
                // overlapping by half a cell make neighbours interlock.
                firstYPos = !firstYPos;
            }

            firstXPos = !firstXPos;
            // Each column starts with the opposite rotation to the one before, giving a
            // checkerboard.
            firstYPos = firstXPos;
        }
    }

    protected override void Update()
    {
        if (Clock.CurrentTime - LastFrame > 4000)
        {
            LastFrame = Clock.CurrentTime;
            // Next(3) yields 0 to 2, one value per colour.
            var col = GameBase.RNG.Next(3);

            var colour = col switch
            {
                0 => GameColors.Primary,
                1 => GameColors.Secondary,
                _ => GameColors.Tertiary,
            };

            // The 1x1 masked box shows little; its glow edge effect, radius 500 to 1399, gives the
            // visible light. At depth 0.5 it sits in front of the background, but behind the
            // triangle container at -1.
            var glow = new Container
            {
                Masking = true,
                Size = new Vector2(1),
                X = GameBase.RNG.Next(0, (int)GameBase.ScaledWidth),
                Y = GameBase.RNG.Next(0, (int)GameBase.ScaledHeight),
                Depth = 0.5f,
                Alpha = 0,
                EdgeEffect = new EdgeEffectParameters
                {
                    Type = EdgeEffectType.Glow,
                    Radius = GameBase.RNG.Next(500, 1400),
                    Colour = colour,
                },

                Child = new Box()
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = colour,
                },
            };

            AddInternal(glow);

            // One random duration, 1000 to 19999 ms, is used for fade-in, hold and fade-out, so a
            // glow lives three times that before expiring.
            var time = GameBase.RNG.Next(1000, 20000);

            glow.FadeInFromZero(time)
                .Then()
                .Delay(time)
                .FadeOut(time)
                .Expire();
        }
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Returning true marks the click handled so it does not reach drawables beneath.
        return true;
    }
}
