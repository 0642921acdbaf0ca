/*
 * Stores refresh tokens in the freedesktop Secret Service over the session connection, writing
 * each token and its expiry as UTF-8 JSON under the given key. If connecting fails during
 * construction, every call is forwarded to a file-based RawCredentialManager instead.
 */
using osu.Framework.Logging;
using NorlaRix.Game.Platform.SecureStorage;
using Newtonsoft.Json;

namespace NorlaRix.Desktop.Platform.SecureStorage;

using System;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;

[SupportedOSPlatform("linux")]
internal class LinuxCredentialStorage : ISecureStorage
{
    /// <summary>
    /// After construction, exactly one of SecretClient and _fallbackStorage is set. Every method
    /// checks the fallback first.
    /// </summary>
    private FreeDesktopSecretsClient SecretClient { get; set; }

    private readonly ISecureStorage _fallbackStorage;

    public LinuxCredentialStorage()
    {
        try
        {
            // Blocks on the async connect, and any failure, including one wrapped by Result, lands
            // in the catch, switches to the fallback and leaves SecretClient null.
            SecretClient = GetSecretClient().Result;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to initialize LinuxCredentialStorage ! Using fallback RawCredentialStorage...");

            _fallbackStorage = new RawCredentialManager();

            return;
        }
    }

    private static async Task<FreeDesktopSecretsClient> GetSecretClient()
    {
        var storage = FreeDesktopSecretsClient.FromSession();

        await storage.ConnectAsync("NorlaRix");

        return storage;
    }

    /// <summary>
    /// The expiry is kept with the token so RetrieveToken can return both from a single item.
    /// </summary>
    public async Task StoreToken(string key, string refreshToken, DateTime expiresAt)
    {
        if (_fallbackStorage is not null)
        {
            await _fallbackStorage.StoreToken(key, refreshToken, expiresAt);
            return;
        }

        var entry = new TokenEntry
        {
            Token = refreshToken,
            ExpiresAt = expiresAt,
        };

        string json = JsonConvert.SerializeObject(entry);
        await SecretClient.CreateItemAsync(key, Encoding.UTF8.GetBytes(json), true);
    }

    public async Task<(string Token, DateTime ExpiresAt)?> RetrieveToken(string key)
    {
        if (_fallbackStorage is not null)
        {
            return await _fallbackStorage.RetrieveToken(key);
        }

        byte[] result = await SecretClient.GetItemAsync(key);

        if (result is null || // item doesn't exist
            result.Length == 0) // intentionally stored as zero-length field
            return null;

        string json = Encoding.UTF8.GetString(result);

        // Blank text, and JSON that deserialises to null, are treated like a missing item and
        // return null instead of throwing.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        var entry = JsonConvert.DeserializeObject<TokenEntry>(json);

        if (entry is null)
            return null;

        return (entry.Token, entry.ExpiresAt);
    }

    public async Task DeleteToken(string key)
    {
        if (_fallbackStorage is not null)
        {
            await _fallbackStorage.DeleteToken(key);
            return;
        }

        await SecretClient.DeleteItemAsync(key);
    }

    /// <summary>
    /// Shape of the JSON payload written by StoreToken and read back by RetrieveToken.
    /// </summary>
    protected record TokenEntry
    {
        public required string Token { get; init; }
        public required DateTime ExpiresAt { get; init; }
    }
}
