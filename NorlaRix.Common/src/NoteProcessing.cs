namespace NorlaRix.Common;

#region Events
/// <summary>
/// Specifies the type of an <see cref="Event"/>.
/// </summary>
public enum EventType
{
    /// <summary>
    /// Specified that the event is a <see cref="Fever"/> event.
    /// </summary>
    Fever = 0,
    /// <summary>
    /// Specified that the event is a <see cref="BPMChange"/> event.
    /// </summary>
    TimingPoint = 1,
    /// <summary>
    /// Specified that the event is a <see cref="SpeedChange"/> event.
    /// </summary>
    SpeedChange = 2,
}
#endregion

#region Hitobjects
/// <summary>
/// Specifies the Note Position of notes.
/// </summary>
public enum NotePosition
{
    /// <summary>
    /// The note spawns at the top of the playfield
    /// </summary>
    Top = 0,
    /// <summary>
    /// The note spawns at the bottom of the playfield
    /// </summary>
    Bottom = 1
}
/// <summary>
/// Specifies what type of hit object is a given note.
/// </summary>
public enum NoteType
{
    /// <summary>
    /// Specifies that the note is a short note
    /// </summary>
    Short = 0,
    /// <summary>
    /// Specifies that the note is a long note
    /// </summary>
    Long = 1,
}
/// <summary>
/// Specifies the hit screen the player needs to be on to hit the note.
/// </summary>
public enum NoteDirection
{
    /// <summary>
    /// Number 0 is used in HitObject lines.
    /// </summary>
    Left = 0,
    /// <summary>
    /// Number 1 is used in HitObject lines.
    /// </summary>
    Right = 1,
}
/// <summary>
/// Spcifies the sound the hit object emits when passing the hit zone
/// </summary>
public enum NoteHitSound
{
    /// <summary>
    /// Normal hit sound
    /// </summary>
    Normal = 0,
    /// <summary>
    /// Snare drum hit sound
    /// </summary>
    Snare = 1,
    /// <summary>
    /// Clap hit sound
    /// </summary>
    Clap = 2,
    /// <summary>
    /// Final hit sound, plays when a song concludes
    /// </summary>
    Final = 3,
}
#endregion
