namespace NorlaRix.Common.Scores;

/// <summary>
/// A rank letter and whether the play was a full combo (drawn as a "+" after the letter).
/// </summary>
public class ScoreRank
{
    public ScoreRankLetter RankLetterType { get; }
    public bool FullCombo { get; }

    public ScoreRank(ScoreRankLetter rankLetterType, bool fullCombo)
    {
        RankLetterType = rankLetterType;
        FullCombo = fullCombo;
    }
}
