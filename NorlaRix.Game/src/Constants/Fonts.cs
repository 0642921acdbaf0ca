/*
 * Names the font that designable text elements use by default.
 */
namespace NorlaRix.Game.Constants;

public static class Fonts
{
    public const string DEFAULT_DESIGNABLE_TEXT_FONT = "Varela";
}
