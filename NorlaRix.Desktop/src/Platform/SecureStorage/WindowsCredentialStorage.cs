/*
 * Adds a Windows DPAPI layer, scoped to the current user, around the AES bytes produced by
 * RawCredentialManager.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using NorlaRix.Game.Platform.SecureStorage;

namespace NorlaRix.Desktop.Platform.SecureStorage;

[SupportedOSPlatform("windows")]
public class WindowsCredentialStorage : RawCredentialManager
{
    protected override byte[] EncryptData(string plainText)
    {
        return ProtectData(base.EncryptData(plainText));
    }

    protected override string DecryptData(byte[] encryptedData)
    {
        // The layers come off in reverse order: DPAPI first, then the base class's AES decryption.
        return base.DecryptData(UnprotectData(encryptedData));
    }

    private byte[] ProtectData(byte[] data)
    {
        // No extra entropy is supplied, so only the current-user scope binds the data.
        return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
    }

    private byte[] UnprotectData(byte[] encryptedData)
    {
        return ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
    }
}
