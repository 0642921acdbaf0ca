namespace NorlaRix.Game.Constants;

/// <summary>
/// The font families the game ships, by the name FontUsage takes.
/// </summary>
public static class GameFonts
{
    public const string Varela = "Varela";
}
