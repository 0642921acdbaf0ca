/*
 * The two layers a design element can be placed on.
 */
namespace NorlaRix.Game.Enums.Design;

public enum DesignLayer
{
    Background,
    Foreground
}
