namespace NorlaRix.Game.Enums.Editor;

public enum ComposeSelectorMode
{
    /// <summary>
    /// Selecting is 0, the default for an unset mode.
    /// </summary>
    Selecting,
    Composing,

    /// <summary>
    /// The tracks take no clicks or drags.
    /// </summary>
    Waiting
}
