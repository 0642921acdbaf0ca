/*
 * The editor's four screens, Setup first and Design last.
 */
namespace NorlaRix.Game.Enums.Editor;

public enum EditorScreens
{
    Setup,
    Timing,
    Compose,
    Design
}
