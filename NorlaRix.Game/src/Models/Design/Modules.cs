namespace NorlaRix.Game.Models.Design;

/// <summary>
/// The parts of the design editor that reach game code by name rather than through C# calls.
/// </summary>
public enum Modules
{
    /// <summary>
    /// The JavaScript engine of the scripting view.
    /// </summary>
    SCRIPT
}
