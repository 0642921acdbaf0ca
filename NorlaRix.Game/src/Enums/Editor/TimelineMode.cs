/*
 * The display modes the editor timeline can use.
 */
namespace NorlaRix.Game.Enums.Editor;

public enum TimelineMode
{
    Events,
    BeatSnap,
    WaveGraph,
}
