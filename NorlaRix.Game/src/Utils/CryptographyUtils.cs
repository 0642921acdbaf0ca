using System;
using System.IO;
using System.Security.Cryptography;

namespace NorlaRix.Game.Utils;

public static class CryptographyUtils
{
    /// <summary>
    /// The MD5 of the file's content as lower-case hex, the form the online service uses.
    /// </summary>
    public static string GetFileMD5Hash(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(MD5.HashData(stream));
    }
}
