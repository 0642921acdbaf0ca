/*
 * Relationship between users: negative values for Unknown and Blocked, None at 0, and Friend at 3.
 */
namespace NorlaRix.Game.Enums;

public enum UserRelationship
{
    Unknown = -2,
    Blocked = -1,
    None,
    Following,
    Followed,
    Friend
}
