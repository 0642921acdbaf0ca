using Newtonsoft.Json;

namespace NorlaRix.Common.Server;

/// <summary>
/// The token response of the auth server's token endpoint. Lifetimes are in seconds.
/// </summary>
public class AuthToken
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }

    [JsonProperty("refresh_expires_in")]
    public int RefreshExpiresIn { get; set; }
}
