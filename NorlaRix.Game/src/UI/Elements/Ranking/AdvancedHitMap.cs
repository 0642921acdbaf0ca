/*
 * Draws the judgement windows as mirrored coloured bands and labels around a centre line, then
 * plots each HitMap entry as a small dot across the current track's length. Window sizes and hit
 * offsets both become relative Y positions at half their value, so values of ±1 reach the bottom
 * and top edges. Positive offsets land below the line and negative ones above it. The plot area
 * sits above the bands and leaves 100 pixels on the left for the labels.
 */
using osuTK;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Elements.Ranking;

public class AdvancedHitMap : Container
{
    private readonly IRuleset _ruleset;

    public AdvancedHitMap(IRuleset ruleset)
    {
        _ruleset = ruleset;
    }

    [BackgroundDependencyLoader]
    private void Load(AudioManager audioManager)
    {
        // Holds the half-width already covered by earlier windows in enumeration order; each band
        // fills from there to this window's edge.
        var offset = 0f;

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.Black.Opacity(.7f)
        });

        foreach (var (judgement, interval) in _ruleset.JudgementMatrix)
        {
            // For example, windows 0.2 then 0.5 give bands from 0 to 0.1 and from 0.1 to 0.25 on
            // each side.
            var height = (float)(interval * .5 - offset);

            foreach (var anchor in new[] { Anchor.TopLeft, Anchor.BottomLeft })
            {
                // The TopLeft origin draws the lower half at positive Y, and BottomLeft draws the
                // mirrored upper half.
                var mod = anchor == Anchor.TopLeft ? 1 : -1;
                var position = (float)(interval / 2 * mod);

                AddInternal(new Box
                {
                    RelativeSizeAxes = Axes.X,
                    RelativePositionAxes = Axes.Y,
                    Colour = judgement.GetAssociatedColour(),
                    Anchor = Anchor.CentreLeft,
                    Origin = anchor,
                    Y = position
                });

                AddInternal(new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    RelativePositionAxes = Axes.Y,
                    Colour = judgement.GetAssociatedColour().Opacity(.1f),
                    Anchor = Anchor.CentreLeft,
                    Origin = anchor,
                    Y = offset * mod,
                    Height = height
                });

                // The first window gets a single label on the centre line instead of one label per
                // side.
                if (offset == 0 && anchor == Anchor.TopLeft)
                    continue;

                if (offset == 0 && anchor == Anchor.BottomLeft)
                {
                    AddInternal(new SpriteText
                    {
                        RelativePositionAxes = Axes.Y,
                        Font = new FontUsage(size: 20, family: "Varela"),
                        Anchor = Anchor.CentreLeft,
                        Origin = Anchor.CentreLeft,
                        Text = judgement.GetLabel(),
                        Colour = judgement.GetAssociatedColour()
                    });

                    continue;
                }

                // The flipped origin keeps each label on the inner side of its boundary line.
                AddInternal(new SpriteText
                {
                    RelativePositionAxes = Axes.Y,
                    Font = new FontUsage(size: 20, family: "Varela"),
                    Anchor = Anchor.CentreLeft,
                    Origin = anchor == Anchor.BottomLeft ? Anchor.TopLeft : Anchor.BottomLeft,
                    Text = judgement.GetLabel(),
                    Colour = judgement.GetAssociatedColour(),
                    Y = position
                });
            }

            offset += height;
        }

        // The plot area is right-aligned and 100 pixels narrower than the chart, sits above the
        // bands, and has a 2-pixel white axis at its left edge.
        var container = new Container
        {
            Child = new Box
            {
                RelativeSizeAxes = Axes.Y,
                Colour = Colour4.White,
                Width = 2
            },
            Width = DrawWidth - 100,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            RelativeSizeAxes = Axes.Y,
            Depth = -1
        };

        AddInternal(container);

        // A half-transparent centre line marks zero offset.
        container.Add(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 1,
            Colour = Colour4.White.Opacity(.5f),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
        });

        // With no hits, only the background, bands and axes are drawn.
        if (_ruleset.Score.HitMap.Count <= 0)
            return;

        // X is the hit time as a fraction of the current track's length, and Y halves the offset
        // to match the band scale.
        var hitMap = _ruleset.Score.HitMap.Select(hit => new Vector2((float)(hit.ms / audioManager.CurrentTrack.Length), (float)(hit.hit * .5)));

        foreach (var hit in hitMap)
        {
            // The colour recovers the absolute offset from Y to look up its judgement.
            container.Add(new Box
            {
                RelativePositionAxes = Axes.Both,
                Anchor = Anchor.CentreLeft,
                Origin = Anchor.Centre,
                Position = hit,
                Size = new Vector2(6, 2),
                Colour = _ruleset.GetJudgement(Math.Abs(hit.Y * 2)).GetAssociatedColour(true)
            });
        }
    }
}
