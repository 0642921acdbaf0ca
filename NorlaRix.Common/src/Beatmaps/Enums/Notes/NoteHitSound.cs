/*
 * Lists the four hit sounds a note can carry; Normal is zero, so it is the default.
 */
namespace NorlaRix.Common.Beatmaps.Enums.Notes;

public enum NoteHitSound
{
    Normal,
    Snare,
    Clap,
    Final
}
