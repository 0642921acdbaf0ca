/*
 * The two reasons a session can end.
 */
namespace NorlaRix.Game.Enums.Online.Auth;

public enum LogoutReason
{
    UserRequest,
    InvalidSession
}
