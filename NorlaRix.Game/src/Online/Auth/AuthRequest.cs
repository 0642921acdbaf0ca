using NorlaRix.Game.Online.Auth.Pkce;
using System;
using System.Threading.Tasks;

namespace NorlaRix.Game.Online.Auth;

/// <summary>
/// A request containing Pkce challenge and things to check when callback
/// </summary>
public class AuthRequest
{
    /// <summary>
    /// Keyed by Issuer on the local server, so the callback's iss parameter has to equal it
    /// exactly.
    /// </summary>
    public required PkceChallenge PkceChallenge { get; init; }
    public required string Audience { get; init; }
    public required string Issuer { get; init; }
    /// <summary>
    /// Set from the callback's code parameter just before CallbackProcess runs.
    /// </summary>
    public string? Code { get; internal set; }

    /// <summary>
    /// Function to call when callbacking.
    /// </summary>
    public required Func<AuthRequest, Task<bool>> CallbackProcess { get; init; }

    /// <summary>
    /// Whether the authorization was completed.
    /// </summary>
    public bool Completed { get; internal set; }
}
