namespace NorlaRix.Game.Enums;

public enum MobileArea
{
    /// <summary>
    /// Horizontal is 0, the value an unset field holds.
    /// </summary>
    Horizontal,
    Vertial
}
