/*
 * Keeps a single token in an AES-encrypted file next to the entry assembly. The key argument is
 * not used, so each store overwrites the previous token. The AES key is a SHA-256 hash of the
 * machine and user names, computed once and cached. Each file holds a fresh random IV followed by
 * the ciphertext. The encryption methods are virtual so subclasses can wrap the bytes.
 */
using NorlaRix.Game.Platform.SecureStorage;
using System;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace NorlaRix.Desktop.Platform.SecureStorage;

public class RawCredentialManager : ISecureStorage
{
    private readonly string _filePath = Path.Combine(
        Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!,
        "NorlaRix.Auth.dat"
    );

    private byte[] _encryptionKey;

    public async Task StoreToken(string key, string refreshToken, DateTime expiresAt)
    {
        // Token and expiry are joined by '|', with the DateTime stored as its ToBinary long so
        // RetrieveToken can restore both kind and ticks.
        string plainText = $"{refreshToken}|{expiresAt.ToBinary()}";
        byte[] encryptedData = EncryptData(plainText);
        await File.WriteAllBytesAsync(_filePath, encryptedData);
    }

    public async Task<(string Token, DateTime ExpiresAt)?> RetrieveToken(string key)
    {
        if (!File.Exists(_filePath))
            return null;

        byte[] encryptedData = await File.ReadAllBytesAsync(_filePath);
        string plainText = DecryptData(encryptedData);
        string[] parts = plainText.Split('|');
        return (parts[0], DateTime.FromBinary(long.Parse(parts[1])));
    }

    public Task DeleteToken(string key)
    {
        if (File.Exists(_filePath))
            File.Delete(_filePath);

        return Task.CompletedTask;
    }

    protected virtual byte[] EncryptData(string plainText)
    {
        using var aes = Aes.Create();
        // The key is cached on first use, and SHA-256 yields 32 bytes, so AES runs with a 256-bit
        // key.
        aes.Key = _encryptionKey ??= GenerateKey();
        // A new IV on each write makes the same token encrypt to different bytes every time, and
        // the IV is stored in front so decryption can recover it.
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        // Combine IV and encrypted data
        byte[] result = new byte[aes.IV.Length + cipherBytes.Length];
        Array.Copy(aes.IV, 0, result, 0, aes.IV.Length);
        Array.Copy(cipherBytes, 0, result, aes.IV.Length, cipherBytes.Length);

        return result;
    }

    protected virtual string DecryptData(byte[] encryptedData)
    {
        using var aes = Aes.Create();
        aes.Key = _encryptionKey ??= GenerateKey();

        // Extract IV from the beginning of encrypted data
        byte[] iv = new byte[aes.BlockSize / 8];
        // The AES block size is 128 bits, so the first 16 bytes are the IV and the rest is
        // ciphertext; a 64-byte file, for example, holds 48 bytes of ciphertext.
        byte[] cipherBytes = new byte[encryptedData.Length - iv.Length];
        Array.Copy(encryptedData, 0, iv, 0, iv.Length);
        Array.Copy(encryptedData, iv.Length, cipherBytes, 0, cipherBytes.Length);

        aes.IV = iv;

        using var decryptor = aes.CreateDecryptor();
        byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        return Encoding.UTF8.GetString(plainBytes);
    }

    protected virtual byte[] GenerateKey()
    {
        using var sha256 = SHA256.Create();
        string identifier = Environment.MachineName + Environment.UserName;
        return sha256.ComputeHash(Encoding.UTF8.GetBytes(identifier));
    }
}
