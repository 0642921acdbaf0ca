/*
 * Platform services, injectable through osu-framework dependency injection: the operating system
 * and platform family, the game path, secure storage, file dialogs and a hardware fingerprint
 * string.
 */
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.SecureStorage;
using osu.Framework.Allocation;
using OperatingSystem = NorlaRix.Game.Enums.OperatingSystem;

namespace NorlaRix.Game.Platform.Providers;

public interface IPlatformProvider : IDependencyInjectionCandidate
{
    OperatingSystem OperatingSystem { get; }

    /// <summary>
    /// Written as Enums.Platform because, inside this namespace, a bare Platform would resolve to
    /// the NorlaRix.Game.Platform namespace.
    /// </summary>
    Enums.Platform Platform { get; }

    string GamePath { get; }

    ISecureStorage SecureStorage { get; }

    IFileDialog GetFileDialog();
    string GetHWIDFingerPrint();
}
