/*
 * The two platform families, desktop and mobile.
 */
namespace NorlaRix.Game.Enums;

public enum Platform
{
    Desktop,
    Mobile
}
