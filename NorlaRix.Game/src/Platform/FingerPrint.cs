using System;
using System.Security.Cryptography;
using System.Text;

namespace NorlaRix.Game.Platform;

/// <summary>
/// An identifier of this machine and account, stable from one run to the next: a SHA-256 of the
/// machine name, the user name and the operating system, so none of them is sent as such.
/// </summary>
public static class FingerPrint
{
    public static string Value()
    {
        var facts = string.Join("|", Environment.MachineName, Environment.UserName, Environment.OSVersion.Platform, Environment.Is64BitOperatingSystem);

        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(facts)));
    }
}
