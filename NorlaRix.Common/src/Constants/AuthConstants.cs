namespace NorlaRix.Common.Constants;

public static class AuthConstants
{
    /// <summary>
    /// The game's public OpenID Connect client id (the audience of its tokens); it is no secret.
    /// </summary>
    public const string GameServiceAudience = "norlarix-game";
}
