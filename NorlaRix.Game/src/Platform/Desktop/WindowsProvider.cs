/*
 * Supplies the Windows platform services through IPlatformProvider: each getter builds a new
 * dialog object, and the hardware fingerprint comes straight from FingerPrint.Value.
 */
using NorlaRix.Game.UI.Elements.FilePickers;
using osu.Framework.Extensions;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osu.Framework.Threading;

namespace NorlaRix.Game.Platform.Desktop;

public class WindowsProvider : IPlatformProvider
{
    /// <summary>
    /// A new dialog per call, so settings made on one dialog don't carry over to the next.
    /// </summary>
    public IDirectoryDialog GetDirectoryDialog()
    {
        return new WindowsDirectoryDialog();
    }

    public IFileDialog GetFileDialog()
    {
        return new WindowsFileDialog();
    }

    public string GetHWIDFingerPrint()
    {
        return FingerPrint.Value();
    }

    public void SendPlatformNotification(string title, string message)
    {
    }

    public bool ShowYesNoDialog(string title, string message)
    {
        return false;
    }
}
