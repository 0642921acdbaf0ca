namespace NorlaRix.Game.Constants;

/// <summary>
/// Constants representing assets filenames
/// </summary>
public static class AssetsConstants
{
    /// <summary>
    /// Filename of the default user avatar
    /// </summary>
    public static string DefaultAvatar { get; } = "defaultAvatar.png";

    /// <summary>
    /// Filename of the default background
    /// </summary>
    public static string DefaultStaticBackground { get; } = "background.png";
}
