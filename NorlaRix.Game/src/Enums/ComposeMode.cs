/*
 * The two editing modes, with Select as the default value 0.
 */
namespace NorlaRix.Game.Enums;

public enum ComposeMode
{
    Select,
    Compose
}
