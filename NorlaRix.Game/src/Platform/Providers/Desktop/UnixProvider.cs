/*
 * Supplies Unix desktop platform services: the game data folder, file and directory dialogs, and a
 * hardware fingerprint. The constructor's portable flag decides whether game data lives under the
 * user's home directory or in a NorlaRix.Data folder beside the running assembly. The path is
 * computed on first read and then cached.
 */
using System;
using System.IO;
using NorlaRix.Game.Platform.SecureStorage;
using osu.Framework.Allocation;

namespace NorlaRix.Game.Platform.Providers.Desktop;

public class UnixProvider(bool portable) : IPlatformProvider
{
    private string _gamePath;

    [Resolved]
    private DependencyContainer Dependencies { get; set; }

    public string GamePath => _gamePath ??= GetGamePath();
    public Enums.OperatingSystem OperatingSystem { get; init; }
    public Enums.Platform Platform => Enums.Platform.Desktop;
    public ISecureStorage SecureStorage { get; init; }

    public IFileDialog GetFileDialog()
    {
        var dialog = new UnixFileDialog();

        // Injection fills the new dialog's resolved dependencies, which a dialog built with new
        // would otherwise lack.
        Dependencies.Inject(dialog);

        return dialog;
    }

    public string GetHWIDFingerPrint() => FingerPrint.Value();

    private string GetGamePath()
    {
        if (!portable)
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".local/share/NorlaRix");

        return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!, "NorlaRix.Data");
    }

    public IDirectoryDialog GetDirectoryDialog() =>
        new UnixDirectoryDialog();
}
