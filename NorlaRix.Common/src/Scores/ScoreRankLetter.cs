namespace NorlaRix.Common.Scores;

/// <summary>
/// Declared from worst to best, so F is 0 and A is 5: letters without a colour of their own are
/// coloured by their value over 5.
/// </summary>
public enum ScoreRankLetter
{
    F,
    E,
    D,
    C,
    B,
    A,
    S,
    SS,
    X,
    /// <summary>
    /// Drawn as the game icon instead of letters.
    /// </summary>
    LOVE
}
