namespace NorlaRix.Common;

/// <param name="Offset"> The time in the song in ms this hitobject spawns</param>
/// <param name="Position">The side of the screen the hit object spawns.</param>
/// <param name="Type">If the hit object is a short or long note.</param>
/// <param name="Direction">The hit screen with which this hit object can be triggered.</param>
/// <param name="HitSound">The sound the hit object emits when crossing the hit bar.</param>
/// <param name="Length">The length of the hit object in ms. Always 0 if the NoteType is set to Short later</param>
public record class HitObject(
    int Offset,
    NotePosition Position,
    NoteType Type,
    NoteDirection Direction,
    NoteHitSound HitSound,
    int Length
);
