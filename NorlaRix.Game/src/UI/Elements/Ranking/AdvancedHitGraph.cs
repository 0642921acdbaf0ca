/*
 * Builds a bar chart of a score's hit timing. Hits are split into early (at or below zero, taken
 * as absolute) and late, then binned by the ruleset's judgement windows from narrowest to widest.
 * Each window is cut into thirds counted as Perfect, Good or Meh, with Flawless split differently.
 * The counts fill eleven slots keyed -5 to 5, negative for early, and each slot is drawn left to
 * right as three rounded bars with faint dividers between slots. All sizes are taken once at load
 * from DrawWidth and DrawHeight.
 */
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Elements.Ranking;

public class AdvancedHitGraph : Container
{
    public Score Score { get; }
    public IRuleset Ruleset { get; set; }
    public int Spacing { get; set; } = 4;

    public AdvancedHitGraph(Score score, IRuleset ruleset)
    {
        Score = score;
        Ruleset = ruleset;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Leaves room for (2n - 1) slots of three bars each, n being the number of Judgement
        // values; e.g. n = 6 gives 33 bars, so DrawWidth 660 and Spacing 4 yield 660 / 33 - 4 =
        // 16.
        var barWidth = DrawWidth / ((Enum.GetValues(typeof(Judgement)).Length * 2 - 1) * 3) - Spacing;

        var subJudgements = new Dictionary<int, SubJudgement>
        {
            [-5] = new SubJudgement(),
            [-4] = new SubJudgement(),
            [-3] = new SubJudgement(),
            [-2] = new SubJudgement(),
            [-1] = new SubJudgement(),
            [0] = new SubJudgement(),
            [1] = new SubJudgement(),
            [2] = new SubJudgement(),
            [3] = new SubJudgement(),
            [4] = new SubJudgement(),
            [5] = new SubJudgement()
        };

        var earlyHits = Score.HitMap.Where(s => s.hit <= 0).Select(s => (s.ms, hit: Math.Abs(s.hit))).ToList();

        var min = 0d;

        foreach (var (judgement, max) in Ruleset.JudgementMatrix.OrderBy(s => s.Value))
        {
            var range = max - min;
            // Maps a hit to 0 at the window's inner edge and 1 at its outer edge; a hit exactly on
            // a shared bound matches both neighbouring windows.
            var items = earlyHits.Where(s => s.hit <= max && s.hit >= min).Select(s => (s.hit - min) / range).ToList();

            switch (judgement)
            {
                case Judgement.Flawless:
                    // Flawless early hits are split in two for slot 0: the inner third goes to
                    // Good and the rest to Meh.
                    subJudgements[0].Good = items.Count(s => s <= 0.33d);
                    subJudgements[0].Meh = items.Count(s => s > 0.33d);
                    break;

                default:
                    // Early hits take the negative key for their judgement. Values nearest the
                    // inner edge (s <= 0.33) are stored as Perfect, as in the late pass.
                    subJudgements[0 - (int)judgement].Perfect = items.Count(s => s <= 0.33d);
                    subJudgements[0 - (int)judgement].Good = items.Count(s => s > 0.33d && s <= 0.66d);
                    subJudgements[0 - (int)judgement].Meh = items.Count(s => s > 0.66d);
                    break;
            }

            // Each window starts where the previous one ended, so JudgementMatrix values act as
            // cumulative upper bounds.
            min = max;
        }

        var lateHits = Score.HitMap.Where(s => s.hit > 0).ToList();

        min = 0d;

        foreach (var (judgement, max) in Ruleset.JudgementMatrix.OrderBy(s => s.Value))
        {
            var range = max - min;
            // Inverted so 1 is the inner edge; e.g. window 20 to 50 and hit 25 give 1 - 5/30 =
            // 0.83, which a non-Flawless window counts as Perfect.
            var items = lateHits.Where(s => s.hit <= max && s.hit >= min).Select(s => 1d - (s.hit - min) / range).ToList();

            switch (judgement)
            {
                case Judgement.Flawless:
                    // Added to the counts the early pass stored under key 0.
                    subJudgements[0].Good += items.Count(s => s <= 0.33d);
                    subJudgements[0].Perfect = items.Count(s => s > 0.33d);
                    break;

                default:
                    subJudgements[(int)judgement].Meh = items.Count(s => s <= 0.33d);
                    subJudgements[(int)judgement].Good = items.Count(s => s > 0.33d && s <= 0.66d);
                    subJudgements[(int)judgement].Perfect = items.Count(s => s > 0.66d);
                    break;
            }

            min = max;
        }

        var offsetX = Spacing / 2f;
        // The tallest count over all slots scales every bar, and it is zero when no hits were
        // recorded.
        float max_ = subJudgements.Max(s => Math.Max(s.Value.Meh, Math.Max(s.Value.Good, s.Value.Perfect)));

        foreach (var (judgement, sub) in subJudgements.OrderBy(s => s.Key).Select(s => (s.Key, s.Value)))
        {
            var color = ((Judgement)Math.Abs(judgement)).GetAssociatedColour();

            // True from the second slot onward, so a divider goes between slots but never before
            // the first.
            if(offsetX > Spacing / 2f)
            {
                AddInternal(new CircularContainer
                {
                    Depth = 1,
                    Alpha = .3f,
                    RelativeSizeAxes = Axes.Y,
                    Width = Spacing / 4f,
                    Masking = true,
                    Child = new Box
                    {
                        RelativeSizeAxes = Axes.Both
                    },
                    X = offsetX - (Spacing / 2f)
                });
            }

            var values = new[]
            {
                sub.Meh,
                sub.Good,
                sub.Perfect
            };

            // Late slots become Perfect, Good, Meh, so negative keys run outer to inner and
            // positive keys inner to outer, and the chart reads from earliest to latest.
            if (judgement > 0)
                values = values.Reverse().ToArray();

            foreach (var v in values)
            {
                // Bars are at least barWidth tall, so an empty one shows as a dot; e.g. DrawHeight
                // 200, barWidth 16, v 5 and max_ 10 give 16 + 184 * 0.5 = 108.
                var height = barWidth + (DrawHeight - barWidth) * (v / max_);
                // This happens when max_ is zero, giving 0 / 0.
                if (float.IsNaN(height))
                    height = 1;

                AddInternal(new FlexContainer
                {
                    X = offsetX,
                    Masking = true,
                    Width = barWidth,
                    Height = height,
                    Colour = color,
                    CornerRadius = barWidth / 2f,
                    Child = new Box
                    {
                        RelativeSizeAxes = Axes.Both
                    },
                    Alpha = v == 0 ? .3f : 1f
                });

                offsetX += barWidth + Spacing;
            }
        }
    }
}
