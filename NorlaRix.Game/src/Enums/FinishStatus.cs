/*
 * Hit outcomes from Miss at 0 up to Perfect at 3.
 */
namespace NorlaRix.Game.Enums;

public enum FinishStatus
{
    Miss,
    Meh,
    Good,
    Perfect
}
