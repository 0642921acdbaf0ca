/*
 * Scoring and judgement rules for gameplay. Hit offsets go into ComputeJudgement, which follows
 * the try pattern by returning a bool and the judgement through an out parameter, and into the
 * accuracy and score value getters. JudgementMatrix maps each Judgement to a double. The interface
 * also tracks the combo, the score, the hit-window totals and the list of opportunities, and
 * offers current, estimated and maximum score queries.
 */
using System.Collections.Generic;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;

namespace NorlaRix.Game.Managers.Rulesets;

public interface IRuleset
{
    Dictionary<Judgement, double> JudgementMatrix { get; }
    long MaxCombo { get; set; }
    long MaxScore { get; }
    double TotalHitWindow { get; set; }
    double NonMissTotalHitWindow { get; set; }
    Score Score { get; set; }
    int TotalOpportunities { get; set; }
    List<double> Opportunities { get; set; }
    bool ComputeJudgement(double offset, out Judgement judgement);
    double GetAccValue(double offset);
    Judgement GetJudgement(double offset);
    double GetScoreValue(double offset, out SubJudgement subJudgement);
    long GetScoreFor(Score score);
    long GetCurrentScore();
    long GetEstimatedScore();
    bool IncrementCombo(Judgement judgement);
    void ComputeSensivityTiming(double sens, double mapSpeed);
}
