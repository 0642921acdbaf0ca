using NorlaRix.Common.Beatmaps.Enums.Notes;

namespace NorlaRix.Common.Beatmaps.Old;

/// <summary>
/// Legacy note, read from and written to one six-field comma record by HitObjectParser.
/// </summary>
public class HitObject : IEquatable<HitObject?>
{
    /// <summary>
    /// Number of milliseconds when this hitobject was spawned
    /// </summary>
    public int Offset { get; set; }

    /// <summary>
    /// Position the note is spawned in.
    /// </summary>
    public NotePosition Position { get; set; }

    public NoteType Type { get; set; }

    public NoteDirection Direction { get; set; }

    public NoteHitSound HitSound { get; set; }

    /// <summary>
    /// Length in milliseconds of the note.
    /// </summary>
    public int Length { get; set; }

    
    /// <summary>
    /// Argument order differs from the record order only in naming; values map one to one.
    /// </summary>
    public HitObject(int offset, NotePosition position, NoteType type, NoteDirection direction, NoteHitSound hitSound, int length)
    {
        Offset = offset;
        Position = position;
        Type = type;
        Direction = direction;
        HitSound = hitSound;
        Length = length;
    }

    /// <summary>
    /// Only IEquatable is implemented; GetHashCode is not overridden, so hashed collections still
    /// match by reference.
    /// </summary>
    public bool Equals(HitObject? obj)
    {
        return obj is not null
               && obj.Offset == Offset
               && obj.Position == Position
               && obj.Type == Type
               && obj.Direction == Direction
               && obj.HitSound == HitSound
               && obj.Length == Length;
    }
}
