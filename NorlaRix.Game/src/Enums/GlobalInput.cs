/*
 * Global volume and music controls handled outside any single screen.
 */
namespace NorlaRix.Game.Enums;

public enum GlobalInput
{
    VolumeUp,
    VolumeDown,
    MusicPrev,
    MusicPause,
    MusicPlay,
    MusicStop,
    MusicNext
}
