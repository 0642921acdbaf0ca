/*
 * Supplies mobile platform services: a fixed NorlaRix folder under local application data, file
 * dialogs with injected dependencies, a directory dialog and a hardware fingerprint.
 */
using System;
using System.IO;
using NorlaRix.Game.Platform.SecureStorage;
using osu.Framework.Allocation;

namespace NorlaRix.Game.Platform.Providers.Mobile;

public class MobileProvider : IPlatformProvider
{
    [Resolved]
    private DependencyContainer Dependencies { get; set; }

    public Enums.OperatingSystem OperatingSystem { get; init; }
    public Enums.Platform Platform => Enums.Platform.Mobile;
    public ISecureStorage SecureStorage { get; init; }

    public string GamePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "NorlaRix");

    public IFileDialog GetFileDialog()
    {
        var dialog = new MobileFileDialog();

        // Injection fills the dialog's resolved GameBase and Scheduler, which ShowDialog needs.
        Dependencies.Inject(dialog);

        return dialog;
    }

    public string GetHWIDFingerPrint() => FingerPrint.Value();

    public IDirectoryDialog GetDirectoryDialog() =>
        new MobileDirectoryDialog();
}
