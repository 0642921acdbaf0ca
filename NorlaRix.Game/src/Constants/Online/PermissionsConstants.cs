/*
 * Permission names as upper-case string constants, one for connecting, one for viewing and five
 * for the manage and moderate rights.
 */
namespace NorlaRix.Game.Constants.Online;

public static class PermissionsConstants
{
    public static string Connect { get; } = "CONNECT";
    public static string View { get; } = "VIEW";

    public static string ManageBeatmaps { get; } = "MANAGE_BEATMAPS";
    public static string ModerateUsers { get; } = "MODERATE_USERS";
    public static string ManageMessages { get; } = "MANAGE_MESSAGES";
    public static string ManageUsers { get; } = "MANAGE_USERS";
    public static string ManageServers { get; } = "MANAGE_SERVERS";
}
