/*
 * Async token storage keyed by string, where each stored token is kept together with its expiry
 * time. Retrieval returns a nullable tuple of the token and its expiry.
 */
using System.Threading.Tasks;

namespace NorlaRix.Game.Platform.SecureStorage;

public interface ISecureStorage
{
    Task StoreToken(string key, string refreshToken, System.DateTime expiresAt);
    Task<(string Token, System.DateTime ExpiresAt)?> RetrieveToken(string key);
    Task DeleteToken(string key);
}
