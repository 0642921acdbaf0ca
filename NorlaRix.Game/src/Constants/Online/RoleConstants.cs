/*
 * Role names as lower-case strings, ranging from banned to dev.
 */
namespace NorlaRix.Game.Constants.Online;

public static class RoleConstants
{
    public static string Banned { get; } = "banned";
    public static string Restricted { get; } = "restricted";
    public static string Default { get; } = "default";
    public static string Moderator { get; } = "moderator";
    public static string Administrator { get; } = "administrator";
    public static string Dev { get; } = "dev";
}
