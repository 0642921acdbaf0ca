/*
 * Draws a band of slanted stripes on a solid background, made of two half-width halves that meet
 * at the centre. Each half is a masked container holding a background box and a row of sheared
 * stripe boxes. When FadeOutOnEdge is set, each half carries a white-to-transparent gradient, so
 * the stripes fade toward the outer edges.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osuTK;

namespace NorlaRix.Game.UI.Elements;

/// <summary>
///     just an element i made and i forgot its function
///     really dont know what it does but it makes the background
///     lines stuff
/// </summary>
public partial class Stripe : Container
{
    public required Colour4 StripesColour { get; init; }
    public required Colour4 Background { get; init; }

    /// <summary>
    /// Total stripe count; it is halved with integer division, so an odd value such as 7 gives 3
    /// slots per side.
    /// </summary>
    public required int Stripes { get; init; }

    public required bool FadeOutOnEdge { get; init; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // For example, Stripes = 8 gives 4 here, so each half has stripes at X = 0, 0.25, 0.5,
        // 0.75 and 1.0.
        int halfStripes = Stripes / 2;
        // Despite its name, this container is anchored CentreRight, so it covers the parent's
        // right half. Its gradient runs from white at the centre to its right edge, which is
        // transparent when FadeOutOnEdge is set.
        Container left = new()
        {
            RelativeSizeAxes = Axes.Both,
            Width = 0.5f,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            Colour = ColourInfo.GradientHorizontal(Colour4.White, Colour4.White.Opacity(FadeOutOnEdge ? 0 : 1)),
            Masking = true
        };

        // The background box is added first so that the stripes added after it are drawn over it.
        left.Add(new Box { Colour = Background, RelativeSizeAxes = Axes.Both });
        // The loop runs from 0 through halfStripes inclusive, so each half gets halfStripes + 1
        // stripes. The last one starts at the right edge, and masking clips whatever of it falls
        // outside.
        for (int i = 0; i <= halfStripes; i++)
        {
            float x = (float)i / halfStripes;
            // Each stripe takes half its slot, so with 4 slots the width is 0.125 and stripes
            // alternate with equal gaps. The 0.6 shear slants them, and masking trims the
            // overhang.
            float width = 0.5f / halfStripes;
            left.Add(new Box
            {
                Colour = StripesColour,
                RelativeSizeAxes = Axes.Both,
                RelativePositionAxes = Axes.Both,
                Width = width,
                X = x,
                Shear = new Vector2(0.6f, 0)
            });
        }

        // This container sits on the parent's left half and mirrors the other one. Its gradient is
        // transparent at the far left when FadeOutOnEdge is set and white at the centre.
        Container right = new()
        {
            RelativeSizeAxes = Axes.Both,
            Width = 0.5f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = ColourInfo.GradientHorizontal(Colour4.White.Opacity(FadeOutOnEdge ? 0 : 1), Colour4.White),
            Masking = true
        };

        right.Add(new Box { Colour = Background, RelativeSizeAxes = Axes.Both });
        for (int i = 0; i <= halfStripes; i++)
        {
            float x = (float)i / halfStripes;
            float width = 0.5f / halfStripes;
            right.Add(new Box
            {
                Colour = StripesColour,
                RelativeSizeAxes = Axes.Both,
                RelativePositionAxes = Axes.Both,
                Width = width,
                X = x,
                Shear = new Vector2(0.6f, 0)
            });
        }

        AddInternal(left);
        AddInternal(right);
    }
}
