/*
 * Presence states for a user; Online, listed first, is the default value.
 */
namespace NorlaRix.Game.Enums;

public enum UserStatus
{
    Online,
    AFK,
    DND,
    Invisible
}
