namespace NorlaRix.Common.Beatmaps.Enums.Notes;

/// <summary>
/// Values are implicit from 0, so reordering changes stored numbers.
/// </summary>
public enum NotePosition
{
    Top,
    Bottom,
    Left = Top,
    Right = Bottom,

    // Other names callers use for the two lanes; the upper lane is drawn in the tertiary colour.
    TopTracks = Top,
    Upper = Top,
    BottomTracks = Bottom,
    Down = Bottom
}
