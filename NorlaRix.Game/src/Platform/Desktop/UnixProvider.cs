/*
 * Supplies the Unix platform services: each dialog getter builds a new dialog object, and the
 * fingerprint comes straight from FingerPrint.Value. The file dialog runs inside the game window
 * rather than as a native dialog. It blocks the window, adds a UnixFilePicker to the game through
 * the scheduler, and polls until the picker closes. It then unblocks the window, expires the
 * picker and returns the chosen path.
 */
using System;
using System.Threading.Tasks;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.FilePickers;
using osu.Framework.Extensions;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osu.Framework.Threading;

namespace NorlaRix.Game.Platform.Desktop;

public class UnixProvider : IPlatformProvider
{
    public IDirectoryDialog GetDirectoryDialog()
    {
        return new UnixDirectoryDialog();
    }

    public IFileDialog GetFileDialog()
    {
        return new UnixFileDialog();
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

public class UnixDirectoryDialog : IDirectoryDialog
{
    public string DirectoryPath { get; set; }
    /// <summary>
    /// The initial directory defaults to the user's desktop folder.
    /// </summary>
    public string InitialDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    public string Type { get; set; } = "";

    public async Task<bool> ShowDialog()
    {
        throw new NotImplementedException("This element has not being designed and made in NorlaRix");
    }
}

public class UnixFileDialog : IFileDialog
{
    /// <summary>
    /// Looked up on every access through GameBase.Instance.Context, so the context must already be
    /// set when ShowDialog runs.
    /// </summary>
    private Scheduler scheduler => GameBase.Instance.Context!.Scheduler;
    public string InitialDirectory { get; set; }
    public string FilePath { get; set; }

    public async Task<bool> ShowDialog()
    {
        // Queued work runs when the scheduler next processes its queue, in the order it was added,
        // while this method goes on awaiting by itself.
        scheduler.Add(() => GameBase.Instance.BlockWindow());
        var filePicker = new UnixFilePicker
        {
            CurrentDirectory = InitialDirectory,
            Filters = Filters,
            Type = Type
        };
        scheduler.Add(() => GameBase.Instance.Add(filePicker));
        while (filePicker.IsOpen) await Task.Delay(100);
        // Reached once the picker reports it is closed; the await in the poll loop rechecks every
        // 100 ms without blocking the caller.
        scheduler.Add(() =>
            GameBase.Instance.UnblockWindow());
        scheduler.Add(() => filePicker.Expire(false));

        // Read right after the expiry is queued, while the picker object still holds its result; a
        // null path means no file was picked, so ShowDialog returns false.
        FilePath = filePicker.FilePath;

        return filePicker.FilePath != null;
    }

    /// <summary>
    /// Defaults to one wildcard pattern; ShowDialog passes the filters and Type to the picker when
    /// it creates it.
    /// </summary>
    public string[] Filters { get; set; } = { "*" };
    public string Type { get; set; } = "";
}
