using System;
using System.Security.Cryptography;
using System.Text;

namespace NorlaRix.Game.Online.Auth.Pkce;

/// <summary>
/// Pkce Challenge (used to request access tokens)
/// </summary>
public class PkceChallenge
{
    /// <summary>
    /// Code Verifier (for backend).
    /// </summary>
    public string CodeVerifier { get; }

    /// <summary>
    /// Code Challenge
    /// </summary>
    public string CodeChallenge { get; }

    /// <summary>
    /// Hashing Method (S256 only supported).
    /// </summary>
    public string HashingMethod { get; } = "S256";

    /// <summary>
    /// Verifier and challenge are always made together so the challenge always matches its
    /// verifier.
    /// </summary>
    private PkceChallenge()
    {
        this.CodeVerifier = GenerateCodeVerifier();
        this.CodeChallenge = GenerateCodeChallenge(CodeVerifier);
    }

    /// <summary>
    /// Create a new PKCE Challenge.
    /// </summary>
    /// <returns></returns>
    public static PkceChallenge Create()
    {
        return new PkceChallenge();
    }

    private static string GenerateCodeVerifier()
    {
        using var rng = RandomNumberGenerator.Create();
        // 32 random bytes give a 43 character base64url verifier once padding is removed.
        byte[] randomBytes = new byte[32]; // 256-bit random value
        rng.GetBytes(randomBytes);
        // Base64url without padding: '+' becomes '-', '/' becomes '_', and the trailing '=' is
        // dropped.
        return Convert.ToBase64String(randomBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static string GenerateCodeChallenge(string codeVerifier)
    {
        using var sha256 = SHA256.Create();
        // S256 challenge: SHA-256 of the ASCII verifier, base64url-encoded to 43 characters.
        byte[] bytes = sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier));
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); // URL-safe Base64
    }
}
