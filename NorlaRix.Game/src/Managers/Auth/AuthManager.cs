/*
 * Signs the player in against an OpenID Connect server through the authorization-code flow with
 * PKCE, and keeps the resulting tokens. AuthentifyUser registers a request with the local HTTP
 * server, opens the browser at the authorisation URL, and polls until the request completes or
 * Cancel is called. AuthRequestTask exchanges the returned code, and StoreToken keeps both tokens
 * in memory and the refresh token in the platform's SecureStorage. HasValidAuth restores a stored
 * refresh token and trades it for an access token. AcquireAccessToken refreshes on expiry and
 * raises SessionClosing when that fails, and InvalidateSession and UserLogout revoke and clear the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorlaRix.Common.Constants;
using NorlaRix.Common.Server;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Localisation;
using NorlaRix.Game.Online;
using NorlaRix.Game.Online.Auth;
using NorlaRix.Game.Online.Auth.Pkce;
using NorlaRix.Game.Online.Http;
using NorlaRix.Game.Platform.Providers;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Logging;

namespace NorlaRix.Game.Managers.Auth
{
    public class AuthManager : IDependencyInjectionCandidate
    {
        /// <summary>
        /// Indicates whether the current authentication request has been cancelled.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// Indicates whether the manager is currently awaiting a callback request.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Determines whether the current authentication request can be cancelled.
        /// </summary>
        private bool _canBeCancelled;
        /// <summary>
        /// True only while a refresh token is held and has not expired. It ignores the access
        /// token, which AcquireAccessToken renews on demand.
        /// </summary>
        public bool HasValidSession
        {
            get
            {
                return !string.IsNullOrEmpty(RefreshToken) && DateTime.UtcNow < RefreshTokenExpires;
            }
        }

        [Resolved]
        private GameBase GameBase { get; set; }
        [Resolved]
        private LocalHttpServer LocalHttpServer { get; set; }
        [Resolved]
        private IPlatformProvider PlatformProvider { get; set; }
        [Resolved]
        private OverlayManager Overlays { get; set; }

        /// <summary>
        /// StoreToken sets both tokens and their UTC expiries together, and ExpireToken clears
        /// them. AcquireLocalToken restores only the refresh pair, so AccessTokenExpires stays at
        /// DateTime.MinValue until a refresh.
        /// </summary>
        private string RefreshToken { get; set; }
        private string AccessToken { get; set; }
        private DateTime AccessTokenExpires { get; set; }
        private DateTime RefreshTokenExpires { get; set; }

        public event Action<LogoutReason> SessionClosing;

        private void OnLogout(LogoutReason logout) => SessionClosing?.Invoke(logout);

        /// <summary>
        /// Cancels the current authentication request.
        /// </summary>
        public void Cancel()
        {
            if (_isRunning && _canBeCancelled)
            {
                _isCancelled = true;
            }
        }
        /// <summary>
        /// Determines whether the current authentication request can be cancelled.
        /// </summary>
        public bool IsCancellable()
        {
            return _isRunning && _canBeCancelled && !_isCancelled;
        }
        /// <summary>
        /// Check if the current session is valid.
        /// </summary>
        public async Task<bool> HasValidAuth()
        {
            // Loads the stored refresh token first so the refresh below can use it. With nothing
            // stored and nothing in memory, the method returns false without a network call.
            await AcquireLocalToken();

            if (!string.IsNullOrEmpty(RefreshToken) && await RefreshAccessToken())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prompts the user to authenticate via the browser.
        /// </summary>
        public async Task<bool> AuthentifyUser()
        {
            // Only one browser flow runs at a time; a second caller gets false at once.
            if (_isRunning)
            {
                return false;
            }
            _isRunning = true;
            _canBeCancelled = true;

            // A fresh PKCE pair is made for each attempt. The challenge goes into the browser URL,
            // and the verifier is sent only in the later code exchange.
            PkceChallenge pkce = PkceChallenge.Create();
            AuthRequest request = new AuthRequest
            {
                PkceChallenge = pkce,
                Audience = AuthConstants.GameServiceAudience,
                Issuer = $"{OnlineHttpConstants.AuthServer}/realms/{OnlineHttpConstants.Realm}",
                CallbackProcess = AuthRequestTask
            };

            LocalHttpServer.AddRequest(request);
            GameBase.Open(BuildAuthUrl(request));

            // Wait until the request is completed or cancelled.
            while (!request.Completed && !_isCancelled)
            {
                // Polls every 50 ms with no timeout, so the loop ends only when request.Completed
                // turns true or Cancel sets _isCancelled.
                await Task.Delay(50);
            }

            if (_isCancelled)
            {
                LocalHttpServer.RemoveRequest(request);
            }

            // All three flags are reset on exit so the next call can start. The result reports
            // only whether the request completed.
            _isRunning = false;
            _isCancelled = false;
            _canBeCancelled = false;

            return request.Completed;
        }

        private async Task<bool> RefreshAccessToken()
        {
            // Skips the round trip when the refresh token has expired. With RefreshTokenExpires
            // still at its default, this also covers having no token at all.
            if (DateTime.UtcNow >= RefreshTokenExpires)
            {
                Logger.Log("[Auth] Refresh token expired, re-authentication required.", LoggingTarget.Network, LogLevel.Important);
                return false;
            }

            using var client = new HttpClient();
            string refreshUrl = $"{OnlineHttpConstants.AuthServer}/realms/{OnlineHttpConstants.Realm}/protocol/openid-connect/token";

            // The parsed response goes through StoreToken, so its refresh token replaces the
            // stored one.
            var tokenRequest = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", AuthConstants.GameServiceAudience },
                { "grant_type", "refresh_token" },
                { "refresh_token", RefreshToken }
            });

            try
            {
                var response = await client.PostAsync(refreshUrl, tokenRequest);
                var responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    Logger.Log($"[ERROR] Token refresh failed: {response.StatusCode}, {responseString}", LoggingTarget.Network, LogLevel.Error);
                    return false;
                }

                var token = JsonConvert.DeserializeObject<AuthToken>(responseString);
                if (token == null)
                {
                    Logger.Log("[ERROR] Failed to deserialize refresh token response.", LoggingTarget.Network, LogLevel.Error);
                    return false;
                }

                StoreToken(token);
                Logger.Log("[Auth] Successfully refreshed access token.", LoggingTarget.Network, LogLevel.Verbose);
                return true;
            }
            catch (Exception ex)
            {
                // Network and parse exceptions are logged and turned into false, so callers see a
                // single failure path.
                Logger.Log($"[ERROR] Exception during token refresh: {ex.Message}", LoggingTarget.Network, LogLevel.Error);
                return false;
            }
        }

        private void StoreToken(AuthToken token)
        {
            // Expiries are counted in seconds from now: with RefreshExpiresIn 1800, the refresh
            // token lapses 30 minutes after this call. Secure storage receives the refresh token
            // under the key "AuthManager", while the access token is kept only in memory.
            PlatformProvider.SecureStorage.StoreToken(nameof(AuthManager), token.RefreshToken, DateTime.UtcNow + TimeSpan.FromSeconds(token.RefreshExpiresIn));
            RefreshToken = token.RefreshToken;
            AccessToken = token.AccessToken;
            RefreshTokenExpires = DateTime.UtcNow + TimeSpan.FromSeconds(token.RefreshExpiresIn);
            AccessTokenExpires = DateTime.UtcNow + TimeSpan.FromSeconds(token.ExpiresIn);
        }

        private async Task AcquireLocalToken()
        {
            var storedToken = await PlatformProvider.SecureStorage.RetrieveToken(nameof(AuthManager));
            if (storedToken == null)
            {
                return;
            }
            RefreshToken = storedToken.Value.Token;
            RefreshTokenExpires = storedToken.Value.ExpiresAt;
        }

        /// <summary>
        /// Authentifies a web request with the current access token.
        /// </summary>
        public async Task<bool> AuthentifyWebRequest(DeltaWebRequest request)
        {
            // When AcquireAccessToken returns null it has already raised SessionClosing, and the
            // request is left without an Authorization header.
            string accessToken = await AcquireAccessToken();
            if (accessToken == null)
            {
                return false;
            }
            request.Request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return true;
        }

        private string BuildAuthUrl(AuthRequest request)
        {
            var uriBuilder = new UriBuilder($"{request.Issuer}/protocol/openid-connect/auth");
            // A collection parsed from an empty string URL-encodes each value in ToString, so the
            // query comes out escaped.
            var query = System.Web.HttpUtility.ParseQueryString(string.Empty);
            query["client_id"] = AuthConstants.GameServiceAudience;
            // Endpoint is joined directly to "callback", so it must end with '/' for the path to
            // be "/callback".
            query["redirect_uri"] = $"{LocalHttpServer.Endpoint}callback";
            query["response_type"] = "code";
            query["scope"] = "openid";
            query["code_challenge"] = request.PkceChallenge.CodeChallenge;
            query["code_challenge_method"] = request.PkceChallenge.HashingMethod;
            uriBuilder.Query = query.ToString();
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Serves as the request's CallbackProcess. Once it starts, Cancel is ignored and
        /// IsCancellable reports false.
        /// </summary>
        private async Task<bool> AuthRequestTask(AuthRequest request)
        {
            // We can't cancel the process while we are fetching the access token.
            _canBeCancelled = false;
            AuthToken token = await FetchAccessTokenAsync(request);
            if (token is not null)
            {
                // Store in keychain/secretstorage
                StoreToken(token);
            }
            return token is not null;
        }

        private async Task<AuthToken> FetchAccessTokenAsync(AuthRequest request)
        {
            using var client = new HttpClient();
            string tokenUrl = $"{OnlineHttpConstants.AuthServer}/realms/{OnlineHttpConstants.Realm}/protocol/openid-connect/token";

            // The code is paired with the PKCE verifier from the same request. OAuth requires this
            // redirect_uri to equal the one in the authorisation URL, so LocalServerHost plus
            // "/callback" must match the Endpoint-based value built in BuildAuthUrl.
            var tokenRequest = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", request.Audience },
                { "grant_type", "authorization_code" },
                { "code", request.Code },
                { "code_verifier", request.PkceChallenge.CodeVerifier },
                { "redirect_uri", $"{OnlineHttpConstants.LocalServerHost}/callback"}
            });

            // There is no try/catch here, so a network exception propagates to whoever awaits
            // AuthRequestTask.
            var response = await client.PostAsync(tokenUrl, tokenRequest);
            if (!response.IsSuccessStatusCode)
            {
                Logger.Log($"[ERROR] Token exchange failed: {response.StatusCode}", LoggingTarget.Network, LogLevel.Error);
                return null;
            }

            // A JSON null body also yields null, which AuthRequestTask treats as failure.
            return JsonConvert.DeserializeObject<AuthToken>(await response.Content.ReadAsStringAsync());
        }

        public async Task<string> AcquireAccessToken()
        {
            // A cached token is returned while it is unexpired. After only AcquireLocalToken,
            // AccessTokenExpires is DateTime.MinValue, so the first call refreshes.
            if (DateTime.UtcNow < AccessTokenExpires)
            {
                return AccessToken;
            }

            Logger.Log("[Auth] Access token expired, attempting to refresh...", LoggingTarget.Network, LogLevel.Verbose);

            bool refreshed = await RefreshAccessToken();
            if (!refreshed)
            {
                Logger.Log("[Auth] Failed to refresh access token. User might need to log in again.", LoggingTarget.Network, LogLevel.Important);
                // A failed refresh counts as a dead session: SessionClosing fires with
                // InvalidSession and null is returned.
                OnLogout(LogoutReason.InvalidSession);
                return null;
            }
            return AccessToken;
        }

        private async Task ExpireToken()
        {
            // With no refresh token, the early return also skips clearing local state and secure
            // storage.
            if (string.IsNullOrEmpty(RefreshToken))
            {
                return;
            }

            using var client = new HttpClient();
            string logoutUrl = $"{OnlineHttpConstants.AuthServer}/realms/{OnlineHttpConstants.Realm}/protocol/openid-connect/logout";

            var logoutRequest = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "client_id", AuthConstants.GameServiceAudience },
                { "refresh_token", RefreshToken }
            });

            try
            {
                var response = await client.PostAsync(logoutUrl, logoutRequest);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Log($"[ERROR] Failed to logout user: {response.StatusCode}", LoggingTarget.Network, LogLevel.Important);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[ERROR] Exception during logout: {ex.Message}", LoggingTarget.Network, LogLevel.Error);
            }

            // Clear tokens
            RefreshToken = null;
            // Local state is cleared even when the server logout failed or threw.
            AccessToken = null;
            RefreshTokenExpires = DateTime.MinValue;
            AccessTokenExpires = DateTime.MinValue;
            PlatformProvider.SecureStorage.DeleteToken(nameof(AuthManager)).Wait();
            Logger.Log("[Auth] User successfully logged out.", LoggingTarget.Network, LogLevel.Important);
        }

        /// <summary>
        /// Expire the session if it is invalid (banned, deleted, etc.).
        /// </summary>
        public void InvalidateSession()
        {
            // ExpireToken is started but not awaited, so SessionClosing can fire before the server
            // logout and token clearing finish.
            ExpireToken();
            OnLogout(LogoutReason.InvalidSession);
        }
        /// <summary>
        /// Logout the user.
        /// </summary>
        public void UserLogout()
        {
            // Same order as InvalidateSession, with UserRequest as the reason.
            ExpireToken();
            OnLogout(LogoutReason.UserRequest);
        }
    }
}
