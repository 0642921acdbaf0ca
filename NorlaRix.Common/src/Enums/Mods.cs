namespace NorlaRix.Common.Enums;

/// <summary>
/// Specifies different mod instances
/// </summary>
[Flags]
public enum Mods
{
    /// <summary>
    /// No mod active.
    /// </summary>
    NoMod = 0,
    None = NoMod,
    /// <summary>
    /// Specifies that Character's won't die
    /// </summary>
    NoFail = 1 << 0,
    /// <summary>
    /// Specifies that the game is slowed down
    /// </summary>
    SlowMo = 1 << 1,
    /// <summary>
    /// Not implemented.
    /// </summary>
    OneSide = 1 << 2,
    /// <summary>
    /// Not implemented.
    /// </summary>
    NoMiss = 1 << 3,
    /// <summary>
    /// Specifies that the game is sped up internally and score will be saved seperatly from normal mappaks.
    /// </summary>
    Speedrun = 1 << 4,
    /// <summary>
    /// Not implemented.
    /// </summary>
    MixUp = 1 << 5,
    /// <summary>
    /// Not implemented.
    /// </summary>
    Mirror = 1 << 6,
    /// <summary>
    /// Not implemented.
    /// </summary>
    Hidden = 1 << 7,
    /// <summary>
    /// Specifies that an 'Auto' character will play the song.
    /// </summary>
    Auto = 1 << 8,
    /// <summary>
    /// Specifies that this is a cinematic run of a mappak, no input by the player is accepted. Only Internal.
    /// </summary>
    Cinematic = 1 << 9
}
