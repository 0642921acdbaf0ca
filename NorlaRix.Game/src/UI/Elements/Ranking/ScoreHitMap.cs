/*
 * Draws a score's timing-offset chart for the ranking screen: coloured perfect, good and meh
 * bands, a centre line, one thin marker per hit offset and an arrow at the mean offset. The
 * chart's scale comes from a miss window computed from the current difficulty's Sensivity and the
 * score's speed mods, and both hit offsets and the mean go through the same offset-to-relative-X
 * mapping. Every drawable is built once in load, in the order added, so later markers and the
 * arrow draw over the bands. The tooltip's description is filled in there only when the hit map
 * has entries.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using osu.Framework.Allocation;
using osu.Framework.Extensions.EnumExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using System;
using System.Linq;
using NorlaRix.Common.Scores;

namespace NorlaRix.Game.UI.Elements.Ranking
{
    internal class ScoreHitMap : Container, IHasTooltip
    {
        /// <summary>
        /// The title is fixed, while the description depends on the score's hits.
        /// </summary>
        public string TooltipText { get => "Performance HitMap"; }
        /// <summary>
        /// Stays unset when the hit map is empty, because load writes it only inside the non-empty
        /// branch.
        /// </summary>
        public string TooltipDesc { get; private set; }
        public Drawable CustomTooltip { get => null; }

        /// <summary>
        /// The private setter keeps the score fixed from construction onwards, so load always reads
        /// the same one.
        /// </summary>
        public Score Score { get; private set; }

        /// <summary>
        /// The constructor only stores the score, and all drawing waits until load.
        /// </summary>
        public ScoreHitMap(Score score)
        {
            Score = score;
        }
        
        /// <summary>
        /// The framework calls this during loading. The miss window comes from GameBase's current
        /// difficulty in context, not from anything stored on the Score.
        /// </summary>
        [BackgroundDependencyLoader]
        void load() {
            // Scales the window inversely. DoubleTime is tested first, so it wins if both flags
            // are set. With HalfTime, a 50 ms window becomes 50 / 1.25 = 40.
            float ModModifier = 1;

            if (Score.Mods.HasFlagF(APIMod.DoubleTime))
                ModModifier = 0.75f;
            else if (Score.Mods.HasFlagF(APIMod.HalfTime))
                ModModifier = 1.25f;

            // Timing window in ms, widened when the mod speeds play up. Example: Sensivity 5 and
            // no mod gives 80 - 30 = 50; with DoubleTime, 50 / 0.75 ≈ 66.7.
            double miss_windows = ((80 - 6 * GameBase.Instance.Context.CurrentDiff.Difficulty.Sensivity) * (1 / ModModifier));
            // The bar's full scale is three miss windows, so 50 ms gives 150.
            double hitmap_width = miss_windows * 3;

            // The bands are mirrored about the centre in relative width: perfect covers ±1/6, good
            // 1/6 to 1/3 on each side, meh 1/3 to 1/2.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 5,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Width = 0.3333333f,
                Colour = GameColors.PerfectColor
            });

            // Glow above the perfect strip: 60% of the container's height, fading from transparent
            // at the top to half opacity at the bottom.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Height = 0.6f,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Width = 0.3333333f,
                Colour = ColourInfo.GradientVertical(GameColors.PerfectColor.Opacity(0), GameColors.PerfectColor.Opacity(0.5f))
            });

            // The right good strip starts at +1/6 with its left edge there and spans to +1/3. With
            // a 150 ms width, that is 50 to 100 ms.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomLeft,
                Height = 5,
                Width = 0.1666667f,
                X = 0.1666667f,
                Colour = ColourInfo.GradientHorizontal(GameColors.GoodColor, GameColors.GoodColor.Opacity(0.5f))
            });
            // The left good strip mirrors the right one, with its right edge at -1/6. The gradient
            // is reversed so the full colour sits on the inner side.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomRight,
                Height = 5,
                Width = 0.1666667f,
                X = -0.1666667f,
                Colour = ColourInfo.GradientHorizontal(GameColors.GoodColor.Opacity(0.5f), GameColors.GoodColor)
            });

            // Good glow on the right, using the same 60% height and vertical fade as the perfect
            // glow.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Height = 0.6f,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomLeft,
                Width = 0.1666667f,
                X = 0.1666667f,
                Colour = ColourInfo.GradientVertical(GameColors.GoodColor.Opacity(0), GameColors.GoodColor.Opacity(0.5f))
            });

            // Good glow on the left, mirrored by its BottomRight origin at -1/6.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Height = 0.6f,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomRight,
                Width = 0.1666667f,
                X = -0.1666667f,
                Colour = ColourInfo.GradientVertical(GameColors.GoodColor.Opacity(0), GameColors.GoodColor.Opacity(0.5f))
            });

            // The right meh strip runs from +1/3 to the bar's edge at +1/2, fading from half
            // opacity to transparent going outward.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomLeft,
                Height = 5,
                Width = 0.1666667f,
                X = 0.3333333f,
                Colour = ColourInfo.GradientHorizontal(GameColors.MehColor.Opacity(0.5f), GameColors.MehColor.Opacity(0))
            });

            // The left meh strip mirrors the right one, spanning -1/2 to -1/3 and transparent at
            // its outer end.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.X,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomRight,
                Height = 5,
                Width = 0.1666667f,
                X = -0.3333333f,
                Colour = ColourInfo.GradientHorizontal(GameColors.MehColor.Opacity(0), GameColors.MehColor.Opacity(0.5f))
            });

            // Meh glow on the right, sitting over the outer sixth.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Height = 0.6f,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomLeft,
                Width = 0.1666667f,
                X = 0.3333333f,
                Colour = ColourInfo.GradientVertical(GameColors.MehColor.Opacity(0), GameColors.MehColor.Opacity(0.5f))
            });

            // Meh glow on the left, mirroring the right one.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Height = 0.6f,
                RelativePositionAxes = Axes.X,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomRight,
                Width = 0.1666667f,
                X = -0.3333333f,
                Colour = ColourInfo.GradientVertical(GameColors.MehColor.Opacity(0), GameColors.MehColor.Opacity(0.5f))
            });

            // This marks a zero offset.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Y,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Width = 2
            });

            

            // An empty hit map adds no markers, no average icon and no tooltip text, so Average()
            // is never called on an empty list.
            if (Score.HitMap.Count > 0)
            {
                // Each entry is a signed offset in ms. A positive value lands right of centre and
                // a negative one lands left.
                foreach (var hit in Score.HitMap)
                {
                    // Maps an offset to a relative X. Example: with a 150 ms width, a 30 ms hit
                    // gives 30 / 150 / 2 = 0.1.
                    float x = (float)((hit / hitmap_width) / 2);

                    // Offsets beyond ±0.5 would be drawn past the bar's edge, so they are dropped.
                    if (Math.Abs(x) > 0.5f)
                        continue;

                    // The BottomRight origin puts the marker's 2 px right edge at x. The marker
                    // fades upward across the full height.
                    AddInternal(new Box
                    {
                        RelativeSizeAxes = Axes.Y,
                        RelativePositionAxes = Axes.X,
                        Anchor = Anchor.BottomCentre,
                        Origin = Anchor.BottomRight,
                        Width = 2,
                        X = x,
                        Colour = ColourInfo.GradientVertical(Colour4.White.Opacity(0), Colour4.White.Opacity(0.5f))
                    });
                }

                // This uses the same mapping as the hit markers, applied to the mean offset.
                var average_x = (float)((Score.HitMap.Average() / hitmap_width) / 2);

                // The arrow sits at the top edge and takes 10% of the container's width and 20% of
                // its height. It is added last, so it draws over every marker.
                AddInternal(new SpriteIcon
                {
                    Icon = FontAwesome.Solid.SortDown,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    RelativePositionAxes = Axes.X,
                    X = average_x,
                    RelativeSizeAxes = Axes.Both,
                    Size = new Vector2(0.1f, 0.2f)
                });

                // An average of exactly zero is not greater than zero, so it shows as "0.00ms
                // Behind".
                float average = (float)(Score.HitMap.Average());

                // The sign of the average picks "Ahead" or "Behind", and the magnitude is shown to
                // two decimals.
                TooltipDesc = $"{Math.Abs(average):0.00}ms {(average > 0 ? "Ahead" : "Behind")}";
            }
            
        }

        /// <summary>
        /// Returning true keeps the hover, which the tooltip relies on.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
           // The base handler still runs, though its result is discarded.
           base.OnHover(e);
           return true;
        }
    }
}
