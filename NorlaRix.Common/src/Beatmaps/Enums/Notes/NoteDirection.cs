namespace NorlaRix.Common.Beatmaps.Enums.Notes;

/// <summary>
/// Values are implicit from 0, so reordering changes stored numbers.
/// </summary>
public enum NoteDirection
{
    Left,
    Right,

    // The editor's names for the two directions.
    Up = Left,
    Down = Right
}
