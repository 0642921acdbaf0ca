/*
 * Build release channels, Tester being the default value 0.
 */
namespace NorlaRix.Game.Enums;

public enum ReleaseStream
{
    Tester,
    Public,
    Debug
}
