namespace NorlaRix.Common.Beatmaps.Enums.Notes;

/// <summary>
/// Values are implicit from 0, so reordering changes stored numbers.
/// </summary>
public enum NoteType
{
    Short,
    Long,
    LongNote = Long,

    // Other names callers use: a short note is hit once, a long note is held until released.
    Normal = Short,
    ShortNote = Short,
    Ongoing = Long
}
