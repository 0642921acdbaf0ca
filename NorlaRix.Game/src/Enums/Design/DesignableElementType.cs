/*
 * The four kinds of element the design editor can create.
 */
namespace NorlaRix.Game.Enums.Design;

public enum DesignableElementType
{
    Box,
    Sprite,
    Text,
    Container
}
