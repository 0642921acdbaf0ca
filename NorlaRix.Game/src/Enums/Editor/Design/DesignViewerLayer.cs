/*
 * Viewer layers in declaration order: background, scenery, then foreground.
 */
namespace NorlaRix.Game.Enums.Editor.Design;

public enum DesignViewerLayer
{
    Background,
    Scenery,
    Foreground
}
