/*
 * Session connection states, with Offline as the default value 0.
 */
namespace NorlaRix.Game.Enums.Online.Auth;

public enum LoginState
{
    Offline,
    Connecting,
    Online
}
