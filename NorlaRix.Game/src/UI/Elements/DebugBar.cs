/*
 * Draws a thin centred banner: a faded striped strip with a bold title line above a version line,
 * each text layer overlapping the strip.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osuTK;
using Color4 = osu.Framework.Graphics.Colour4;

namespace NorlaRix.Game.UI.Elements;

public class DebugBar : Container
{
    public DebugBar()
    {
        RelativeSizeAxes = Axes.X;
        // The height is 5, but the stripe (10) and the 30-size text extend past it, so the
        // surroundings must leave room for them.
        Height = 5;
        Anchor = Origin = Anchor.Centre;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        var backGroundColor = Color4.Black;
        var stripesColor = Color4.Aqua;
        string title = "Public Alpha 3";

        // The version text comes from General.Version, while the title is the fixed literal above.
        var version = General.Version;

        var titleDrawable = new SpriteText()
        {
            Text = title,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Font = new FontUsage("Varela", 30, "Bold"),
            Colour = stripesColor,
            Y = -15,
            Shadow = true,
            ShadowColour = Color4.Black,
        };
        var versionDrawable = new SpriteText()
        {
            Text = version,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Font = new FontUsage("Varela", 30),
            Shadow = true,
            ShadowColour = Color4.Black,
            Y = 5
        };

        AddInternal(new Stripe()
        {
            StripesColour = stripesColor,
            Background = backGroundColor,
            Stripes = 30,
            FadeOutOnEdge = true,
            RelativeSizeAxes = Axes.X,
            Height = 10
        });

        // Children are added in this order, strip then version then title, so with equal depth the
        // title is drawn on top.
        AddInternal(versionDrawable);

        AddInternal(titleDrawable);
    }
}
