/*
 * Turns hit offsets into judgements and score. ComputeSensivityTiming must run first: it sets
 * TotalHitWindow and rewrites JudgementMatrix so each grade holds an upper bound on offset divided
 * by TotalHitWindow, and ScoreMatrix so each grade scores 1 minus that bound. ComputeJudgement,
 * GetAccValue and GetScoreValue normalize an offset the same way and bucket it through
 * GetJudgementAndSubJudgement, which also reports how deep inside its bucket the offset lies.
 * Scores weight accuracy 90% and combo 10% of 1,000,000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using osu.Framework.Logging;

namespace NorlaRix.Game.Managers.Rulesets
{
    public class JudgementBasedRuleset : IRuleset
    {

        private const double ACCURACY_PART = 0.9;
        private const double COMBO_PART = 1 - ACCURACY_PART;

        protected const double STEP = 3;

        public Score Score { get; set; }
        public long MaxCombo { get; set; }
        public long MaxScore => 1_000_000;

        public double TotalHitWindow { get; set; }
        public double BaseHitWindow { get; protected set; }
        public double Sensivity { get; protected set; }
        public double MapSpeed { get; protected set; }

        public List<double> Opportunities { get; set; } = [];
        public int TotalOpportunities { get; set; }
        public double NonMissTotalHitWindow { get; set; }

        /// <summary>
        /// Before ComputeSensivityTiming these are plain normalized thresholds; afterwards each is
        /// replaced by its computed window, and grades are searched in ascending value order, not
        /// key order.
        /// </summary>
        public virtual Dictionary<Judgement, double> JudgementMatrix { get; } = new()
        {
            { Judgement.Flawless, 0 },
            { Judgement.Perfect, 0.18 },
            { Judgement.Great, 0.35 },
            { Judgement.Fair, 0.55 },
            { Judgement.Poor, 0.80 },
            { Judgement.Miss, 1 }
        };

        public virtual Dictionary<Judgement, double> AccuracyMatrix { get; } = new()
        {
            { Judgement.Flawless, 1 },
            { Judgement.Perfect, 0.96 },
            { Judgement.Great, 0.88 },
            { Judgement.Fair, 0.625 },
            { Judgement.Poor, 0.3125 },
            { Judgement.Miss, 0 }
        };

        /// <summary>
        /// Empty until ComputeSensivityTiming adds one entry per key in JudgementMatrix.
        /// </summary>
        public Dictionary<Judgement, double> ScoreMatrix { get; } = [];

        public virtual double Lambda(double x) => x * (1000d / 300);

        public bool ComputeJudgement(double offset, out Judgement judgement)
        {

            // Zero means timing was never computed, and dividing by it would give infinite
            // offsets.
            if (TotalHitWindow == 0)
            {
                throw new InvalidOperationException("TotalHitWindow must be Initialized, Please call ComputeSensivityTiming before calling this method.");
            }

            var normalized = offset / TotalHitWindow;


            judgement = GetJudgement(normalized);
            // True when normalized is at most 1, which includes exactly 1 where GetJudgement
            // already gives Miss; a negative offset falls into the lowest-valued grade.
            return normalized <= 1;
        }

        public Judgement GetJudgement(double normalizedOffset)
        {
            return GetJudgementAndSubJudgement(normalizedOffset, out _, out _);
        }

        private Judgement GetJudgementAndSubJudgement(double normalizedOffset, out SubJudgement subJudgement, out double subOffset)
        {
            subJudgement = new SubJudgement();
            subOffset = 0;
            var judgement = Judgement.Flawless;
            // Anything at or past the full window is a Miss and leaves subOffset at 0 without
            // touching subJudgement.
            if (normalizedOffset >= 1)
            {
                return Judgement.Miss;
            }


            double cumulativeJudgementValue = 0;

            subOffset = 0;

            foreach (var j in JudgementMatrix.OrderBy(j => j.Value))
            {
                if (normalizedOffset <= j.Value)
                {
                    judgement = j.Key;
                    var subRange = j.Value - cumulativeJudgementValue;

                    var mapNormalizedOffset = (normalizedOffset - cumulativeJudgementValue);

                    // Runs from 1 at the bucket's lower edge to 0 at its upper edge; e.g. bounds
                    // 0.0769 and 0.243 (base matrix, sens 0) with normalized 0.1 give about 0.86.
                    subOffset = (1 - mapNormalizedOffset / subRange);
                    break;
                }

                judgement = j.Key;
                cumulativeJudgementValue = j.Value;
            }

            subJudgement.Increment(subOffset);



            return judgement;
        }

        public double GetAccValue(double offset)
        {
            var normalizedOffset = offset / TotalHitWindow;
            var judgement = GetJudgementAndSubJudgement(normalizedOffset, out _, out var subOffset);
            if (judgement == Judgement.Flawless || judgement == Judgement.Miss)
            {
                return AccuracyMatrix[judgement];
            }

            // AccuracyMatrix holds all six grades, so the neighbour judgement - 1 is read
            // directly, unlike in GetScoreValue.
            var scoreDifference = AccuracyMatrix[judgement - 1] - AccuracyMatrix[judgement];

            var minJudgementValue = AccuracyMatrix[judgement];

            // The bonus comes in thirds of the gap: below 0.33 none, below 0.66 a third, else two
            // thirds; e.g. Great 0.88 under Perfect 0.96 with subOffset 0.86 gives about 0.933.
            var scoreValue = subOffset < 0.33 ? 0 : subOffset < 0.66 ? (scoreDifference * 0.33) : (scoreDifference * 0.66);
            return minJudgementValue + scoreValue;
        }


        public double GetScoreValue(double offset, out SubJudgement subJudgement)
        {
            var normalizedOffset = offset / TotalHitWindow;
            var judgement = GetJudgementAndSubJudgement(normalizedOffset, out subJudgement, out var subOffset);
            if (judgement == Judgement.Flawless || judgement == Judgement.Miss)
            {
                return ScoreMatrix[judgement];
            }

            // The next better grade the matrix holds; a custom matrix has no Perfect, so its Great
            // scales towards Flawless.
            var betterJudgement = judgement - 1;
            while (!ScoreMatrix.ContainsKey(betterJudgement))
                betterJudgement--;
            var scoreDifference = ScoreMatrix[betterJudgement] - ScoreMatrix[judgement];

            var minJudgementValue = ScoreMatrix[judgement];

            // Same three steps as GetAccValue; e.g. in a custom ruleset at sens 0, Great scores
            // 0.7 and Flawless 1, so subOffset 0.5 gives 0.7 + 0.33 * 0.3 = 0.799.
            var scoreValue = subOffset < 0.33 ? 0 : subOffset < 0.66 ? (scoreDifference * 0.33) : (scoreDifference * 0.66);
            return minJudgementValue + scoreValue;
        }


        public long GetScoreFor(Score score)
        {

            double accuracy = score.OpportunityAccuracy / 100;
            if (accuracy == 0)
            {
                // With no recorded opportunity accuracy, the score values of all judgements are
                // averaged, each weighted by its hit count; judgements never hit are skipped, as a
                // custom matrix has no Perfect.
                accuracy = score.Judgements.Where(s => s.Value.Count > 0).SelectMany(s => Enumerable.Repeat(ScoreMatrix[s.Key], s.Value.Count)).Average();
            }

            // Long notes count twice toward the combo denominator.
            float combo = (float)score.MaxCombo / (float)score.Beatmap.HitObjects.Sum(s => s.Type == NorlaRix.Common.Beatmaps.Enums.Notes.NoteType.LongNote ? 2 : 1);
            Logger.Log($"{accuracy}//{combo}", LoggingTarget.Network);

            // E.g. accuracy 0.8 and combo 0.5 give 0.72 + 0.05, about 770,000 after Math.Ceiling.
            return (long)Math.Ceiling((accuracy * ACCURACY_PART + combo * COMBO_PART) * MaxScore);

        }
        public long GetCurrentScore()
        {
            // No opportunities yet returns 0, which also keeps Average from running on an empty
            // list.
            if (Opportunities.Count == 0)
            {
                return 0;
            }
            // The mean is scaled by the share of opportunities seen so far, e.g. a mean of 0.9
            // after 50 of 200 gives 0.225, so the score grows towards its final value.
            var accuracy = Opportunities.Average() * (Opportunities.Count / (float)TotalOpportunities);
            float combo = (float)Score.MaxCombo / (float)MaxCombo;

            return (long)Math.Ceiling((accuracy * ACCURACY_PART + combo * COMBO_PART) * MaxScore);

        }

        public long GetEstimatedScore()
        {
            // Unscaled mean, projecting the current average over the whole map; needs at least one
            // opportunity, as Average throws on an empty list, and a full combo counts as 1.
            var accuracy = Opportunities.Average();
            float combo = Score.FullCombo ? 1 : ((float)Score.MaxCombo / (float)MaxCombo);

            return (long)Math.Ceiling((accuracy * ACCURACY_PART + combo * COMBO_PART) * MaxScore);
        }

        public bool IncrementCombo(Judgement judgement)
        {
            return judgement != Judgement.Miss;
        }

        public virtual void ComputeSensivityTiming(double sens, double mapSpeed)
        {

            // A nonzero BaseHitWindow marks timing as computed, so a second call throws.
            if (BaseHitWindow != 0)
            {
                throw new InvalidOperationException("Sensivity Timing has already been initialized.");
            }

            mapSpeed = 1 / mapSpeed;

            sens = Math.Clamp(sens, 0, 10);

            var flawlessClamp = 1000d / 60;
            BaseHitWindow = 200;
            // Lambda(1) is about 3.333, so at sens 0 this is 200 + 16.667 = 216.667 and at sens 10
            // it is 200 - 100 + 16.667 = 116.667.
            TotalHitWindow = (BaseHitWindow - sens * STEP * Lambda(1) + flawlessClamp);
            // The unnormalized edge of Poor: at sens 10, with Lambda(0.8) about 2.667, 200 - 80 +
            // 16.667 = 136.667.
            NonMissTotalHitWindow = (BaseHitWindow - sens * STEP * Lambda(JudgementMatrix[Judgement.Poor]) + flawlessClamp);

            foreach (var (judgement, value) in JudgementMatrix)
            {
                double judgementWindow;
                double scoreValue;
                if (judgement == Judgement.Flawless)
                {
                    judgementWindow = flawlessClamp / TotalHitWindow;
                    scoreValue = 1;
                }
                else
                {
                    // Miss always normalizes to exactly 1 because its numerator equals
                    // TotalHitWindow; at sens 0 Perfect becomes (36 + 16.667) / 216.667, about
                    // 0.243.
                    judgementWindow = (BaseHitWindow * value - (sens * STEP * Lambda(value)) + flawlessClamp) / TotalHitWindow;
                    scoreValue = 1 - judgementWindow;

                }

                JudgementMatrix[judgement] = judgementWindow;
                ScoreMatrix[judgement] = scoreValue;
            }

            Sensivity = sens;
            MapSpeed = mapSpeed;
        }
    }
}
