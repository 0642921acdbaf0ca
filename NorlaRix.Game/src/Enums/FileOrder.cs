/*
 * The keys a file list can be sorted by.
 */
namespace NorlaRix.Game.Enums;

public enum FileOrder
{
    Name,
    UpdateTime,
    Type,
    Size
}
