/*
 * Draws a score's judgement counts as one horizontal stacked bar over a black background. Each
 * non-empty judgement or sub-judgement gets a segment whose width is its share of the total count.
 * Segments are laid left to right by a running offset and kept in Boxes. Hovering one segment
 * brightens it and dims the rest, and leaving it restores all of them. A click on the graph is
 * passed to OnClickEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.Ranking
{
    public partial class ScoreCountsGraph : Container {
        public LocalisableString? TooltipText => Localisation.Strings.Screens.RankingStrings.AveragePerformance;
        public LocalisableString? TooltipDesc { get; private set; }
        public Drawable? CustomTooltip => null;
        
        public Score Score { get; private set; }
        
        /// <summary>
        /// Every segment added in Load; the hover handlers walk this list to fade the segments
        /// against each other.
        /// </summary>
        public List<FlexContainer> Boxes { get; private set; } = [];

        /// <summary>
        /// Raised from OnClick with the click event.
        /// </summary>
        public event Action<ClickEvent>? OnClickEvent; 
        public ScoreCountsGraph(Score score) {
            this.Score = score;
        }
        
        [BackgroundDependencyLoader]
        private void Load() {
            // With no judgements nothing is drawn, not even the background.
            if (Score.Judgements == null) return;
            
            // Black background shows through any width left uncovered by segments.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.Black
            });
            var offset = 0f;
            // The denominator for every segment width and percentage is the sum of each
            // judgement's Count.
            var totalCount = Score.Judgements.Sum(s => s.Value.Count);
            foreach (var (judgement, subjudgement) in Score.Judgements)
            {
                 
                // The three sub-counts of one judgement, each paired with the label shown in its
                // tooltip.
                var items = new[]
                {
                    (subjudgement.Perfect,  Localisation.Strings.Screens.RankingStrings.SubStatPerfect),
                    (subjudgement.Good,  Localisation.Strings.Screens.RankingStrings.SubStatGood),
                    (subjudgement.Meh,  Localisation.Strings.Screens.RankingStrings.SubStatMeh)
                };

                foreach (var (count, label) in items)
                {
                    int cnt;
                    // Perfect and Flawless are drawn as a single segment that uses the
                    // judgement's whole count. Their Good and Meh sub-entries are skipped.
                    if ((judgement == Judgement.Perfect || judgement == Judgement.Flawless) && label == Localisation.Strings.Screens.RankingStrings.SubStatPerfect) cnt = subjudgement.Count;
                    else if ((judgement == Judgement.Perfect || judgement == Judgement.Flawless) && label != Localisation.Strings.Screens.RankingStrings.SubStatPerfect) continue;
                    else cnt = count;
                    // Empty entries are skipped, so no zero-width segment or tooltip is created.
                    if (cnt == 0)
                        continue;
                    
                    // Width and X are fractions of the graph's width. With a total of 200 and cnt
                    // 50, the segment is 0.25 wide and starts at the running offset. Sub-segments
                    // of one judgement share its colour.
                    var box = new FlexContainer
                    {
                        Colour = judgement.GetAssociatedColour(),
                        RelativeSizeAxes = Axes.Both,
                        RelativePositionAxes = Axes.X,
                        Depth = -1,
                        X = offset,
                        Alpha = 0.8f,
                        Width = (float)cnt / totalCount,
                        Child = new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                        }
                    };
                    AddInternal(box);
                    Boxes.Add(box);

                    // The tooltip title reads as the judgement's label followed by the sub-label
                    // in parentheses.
                    box.TooltipText = LocalisableString.Interpolate($"{judgement.GetLabel()} ({label})");
                    // The percentage is this segment's share of the total; the number after the
                    // slashes is the segment's own count.
                    box.TooltipDesc = LocalisableString.Interpolate($"{(float)cnt / totalCount * 100:0.00}% // {cnt}");
                    // Scheduled onto this drawable: the hovered segment fades to full opacity and
                    // every other one to 0.3 over 100 ms.
                    box.OnHoverEvent += _ => this.Schedule(() => {
                        foreach (FlexContainer container in Boxes) {
                            container.FadeTo(container == box ? 1f : 0.3f, 100);
                        }
                    });
                    // Every segment returns to the resting 0.8 alpha that each segment is given at
                    // creation.
                    box.OnHoverLostEvent += _ => {
                        foreach (FlexContainer container in Boxes) {
                            container.FadeTo(0.8f, 100);
                        }
                    };
                    // Moves the next segment's start to the right edge of this one.
                    offset += (float)cnt / totalCount;
                }
            }

        }
    
        /// <summary>
        /// Returning true marks hover as handled here.
        /// </summary>
        protected override bool OnHover(HoverEvent e)
        {
            base.OnHover(e);
            return true;
        }

        /// <summary>
        /// Forwards the click to subscribers and returns true to mark it handled.
        /// </summary>
        protected override bool OnClick(ClickEvent e)
        {
            base.OnClick(e);
            OnClickEvent?.Invoke(e);
            return true;
        }
    }
}
