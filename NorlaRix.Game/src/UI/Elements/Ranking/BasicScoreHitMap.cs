/*
 * Draws a rounded panel that shows where a score's hits landed inside the judgement windows. If
 * the score has no hit map, only the masking and corner radius are set. Otherwise, Load rebuilds
 * the ruleset that judged the play and stacks one coloured band per judgement window, mirrored on
 * both sides of the centre. It then draws one thin white line per hit, adds a marker icon at the
 * top centre and sets the tooltip text from the average hit offset.
 */
using System;
using System.Linq;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Localisation;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Game.Utils;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using osu.Framework.Graphics.Sprites;
using osuTK;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation;
using NorlaRix.Common.Beatmaps.Migrations._1;
using osu.Framework.Input.Events;
using Strings = NorlaRix.Game.Localisation.Strings;


namespace NorlaRix.Game.UI.Elements.Ranking
{
    internal partial class BasicScoreHitMap : Container, IHasTooltip
    {
        public LocalisableString? TooltipText => Strings.Screens.RankingStrings.PerformanceHitmap;
        /// <summary>
        /// Assigned only at the end of Load, so it stays null when the score has no hit map.
        /// </summary>
        public LocalisableString? TooltipDesc { get; private set; }
        public Drawable? CustomTooltip => null;
        public Score Score { get; private set; }

        [Resolved]
        private ScoreManager ScoreManager { get; set; } = null!;
        [Resolved]
        private GameBase GameBase { get; set; } = null!;
        
        /// <summary>
        /// Only stores the score; all drawing waits for Load, when ScoreManager has been resolved.
        /// </summary>
        public BasicScoreHitMap(Score score) 
        {
            this.Score = score;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            Masking = true;
            CornerRadius = 10f;
            if (Score.HitMap == null) return;
             
            // Half-width already covered by narrower windows; each band begins where the previous
            // one ended.
            double offset = 0;
            // The ruleset is rebuilt from the beatmap's sensitivity and the mod speed so the drawn
            // windows match the ones used to judge the play.
            var ruleset = ScoreManager.GetNewRuleset(Score.Beatmap.Sensitivity, ModManager.GetMapSpeed(Score.Mods));
            

            // Sorting by width from narrowest to widest makes each band a ring outside the
            // previous one. For example, values 0.2 then 0.6 give a first band of 0.1 per side and
            // a second of 0.3 - 0.1 = 0.2, spanning 0.1 to 0.3.
            foreach (var pair in ruleset.JudgementMatrix.OrderBy(s => s.Value))
            {
                double singleDirectionWidth = pair.Value * 0.5 - offset;
                var colour = pair.Key.GetAssociatedColour();
                // The loop runs for dir = -1 and dir = 1, drawing the band once on each side of
                // the centre. The origin is chosen so each box grows away from the centre.
                for (int dir = -1; dir <= 1; dir += 2)
                {
                    // Solid 5-unit strip along the bottom edge in the judgement's colour.
                    AddInternal(new Box
                    {
                        RelativeSizeAxes = Axes.X,
                        RelativePositionAxes = Axes.X,
                        Anchor = Anchor.BottomCentre,
                        Origin = dir > 0 ? Anchor.BottomLeft : Anchor.BottomRight,
                        Height = 5f,
                        X = dir * (float)offset,
                        Width = (float)singleDirectionWidth,
                        Colour = colour
                    });
                    // Full-height box behind the hits, fading from 0.3 opacity at the top to 0.7
                    // at the bottom.
                    AddInternal(
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            RelativePositionAxes = Axes.X,
                            Height = 1f,
                            Anchor = Anchor.BottomCentre,
                            Origin = dir > 0 ? Anchor.BottomLeft : Anchor.BottomRight,
                            X = dir * (float)offset,
                            Width = (float)singleDirectionWidth,
                            Colour = ColourInfo.GradientVertical(colour.Opacity(0.3f), colour.Opacity(0.7f)),
                        }
                    );
                }

                offset += singleDirectionWidth;
            }
            
            // Each hit value is halved into a position relative to the centre, so a hit of 1 lands
            // on the right edge (0.5). Hits beyond ±1 would fall outside the panel and are
            // dropped.
            foreach (var relativeX in Score.HitMap.Select(hit => (float)hit.hit / 2).Where(relativeX => !(Math.Abs(relativeX) > 0.5f)))
            {
                // The right-bottom origin puts each 2-unit line's right edge on the hit position.
                AddInternal(new Box
                {
                    RelativeSizeAxes = Axes.Y,
                    RelativePositionAxes = Axes.X,
                    Anchor = Anchor.BottomCentre,
                    Origin = Anchor.BottomRight,
                    Width = 2,
                    X = relativeX,
                    Colour = Colour4.White.Opacity(0.5f)
                });
            }
            
            // Down-arrow marker at the centre, where an offset of zero lies, sized to 10% of the
            // width and 20% of the height.
            AddInternal(new SpriteIcon
            {
                Icon = FontAwesome.Solid.SortDown,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopCentre,
                RelativeSizeAxes = Axes.Both,
                Size = new Vector2(0.1f, 0.2f)
            });

            // The average offset is scaled by the ruleset's total hit window to give milliseconds.
            // The sign picks the ahead or behind text, and an average of exactly zero counts as
            // behind; a hit map with no hits averages to zero.
            var ith = (float)(Score.HitMap.DefaultIfEmpty().Average(s => s.hit) * ruleset.TotalHitWindow);
            // For example, an average hit of 0.01 with a total window of 200 gives 2, which is
            // shown as "2.00ms" with the ahead text.
            TooltipDesc = ith > 0
                ? Strings.Screens.RankingStrings.HitmapAhead($"{Math.Abs(ith):0.00}ms") 
                : Strings.Screens.RankingStrings.HitmapBehind($"{Math.Abs(ith):0.00}ms");

        }
    
        /// <summary>
        /// Returning true marks hover as handled here.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
            base.OnHover(e);
            return true;
        }
    }
}
