/*
 * Orders hit judgements from Flawless at 0 down through Miss at 5.
 */
namespace NorlaRix.Common.Scores;

public enum Judgement
{
    Flawless,
    Perfect,
    Great,
    Fair,
    Poor,
    Miss
}
