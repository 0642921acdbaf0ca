/*
 * Negative values mark quit or failed plays and zero marks none; Ok is another name for Completed.
 */
namespace NorlaRix.Common.Scores;

public enum ScoreStatus
{
    Quitted = -2,
    Failed = -1,
    None = 0,
    Completed = 1,
    Ok = Completed
}
