namespace NorlaRix.Common.Scores;

/// <summary>
/// How the hits of one judgement fell within its timing band: Perfect is the third of the band
/// nearest the better judgement, Meh the third nearest the worse one.
/// </summary>
public class SubJudgement
{
    public int Perfect { get; set; }
    public int Good { get; set; }
    public int Meh { get; set; }

    /// <summary>
    /// Every hit of the judgement.
    /// </summary>
    public int Count => Perfect + Good + Meh;

    public SubJudgement()
    {
    }

    /// <summary>
    /// A count whose split within the band is not known (an online score, a note that timed out);
    /// it is kept in Perfect.
    /// </summary>
    public SubJudgement(int count)
    {
        Perfect = count;
    }

    /// <summary>
    /// Counts one hit by its place in the band: 1 at the edge nearest the better judgement, 0 at
    /// the far edge. Below 0.33 it is Meh, below 0.66 Good, else Perfect, the thirds the ruleset
    /// scores.
    /// </summary>
    public void Increment(double subOffset)
    {
        if (subOffset < 0.33)
            Meh++;
        else if (subOffset < 0.66)
            Good++;
        else
            Perfect++;
    }

    public static SubJudgement operator +(SubJudgement a, SubJudgement b) => new()
    {
        Perfect = a.Perfect + b.Perfect,
        Good = a.Good + b.Good,
        Meh = a.Meh + b.Meh
    };
}
