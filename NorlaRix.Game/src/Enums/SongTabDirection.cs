/*
 * Directions a song tab can point or sit in.
 */
namespace NorlaRix.Game.Enums;

public enum SongTabDirection
{
    Top,
    Bottom,
    Center,
    Left,
    Right
}
