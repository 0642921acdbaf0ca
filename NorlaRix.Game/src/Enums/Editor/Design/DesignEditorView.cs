/*
 * The three views of the design editor, with View as the default.
 */
namespace NorlaRix.Game.Enums.Editor.Design;

public enum DesignEditorView
{
    View,
    Compose,
    Scripting
}
