namespace NorlaRix.Game.Enums;

public enum MobileArea
{
    /// <summary>
    /// Horizontal is 0, the value an unset field holds.
    /// </summary>
    Horizontal,
    Vertial,

    /// <summary>
    /// The player's name for Horizontal: a left and a right touch zone side by side.
    /// </summary>
    Left = Horizontal
}
