/*
 * The two phases of a design, define and update.
 */
namespace NorlaRix.Game.Enums;

internal enum DesignPart
{
    Define,
    Update
}
