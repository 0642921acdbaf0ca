/*
 * User ranks from Banned at 0 up to Admin at 4.
 */
namespace NorlaRix.Game.Enums;

public enum UserRank
{
    Banned,
    Restricted,
    Normal,
    Moderator,
    Admin
}
