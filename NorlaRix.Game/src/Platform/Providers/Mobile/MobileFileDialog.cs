/*
 * Shows the in-game file picker and waits for it to close. ShowDialog blocks the game window and
 * adds a picker built from the start folder, filters and type. It polls every 100 ms until the
 * picker closes, then unblocks the window, expires the picker and copies its path.
 */
using System.Threading.Tasks;
using NorlaRix.Game.UI.Elements.FilePickers;
using osu.Framework.Allocation;
using osu.Framework.Threading;

namespace NorlaRix.Game.Platform.Providers.Mobile;

public class MobileFileDialog : IFileDialog
{
    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private Scheduler Scheduler { get; set; }

    public string InitialDirectory { get; set; }

    public string[] Filters { get; set; } =
    {
        "*"
    };

    public string Type { get; set; } = "";

    public string FilePath { get; set; }

    public async Task<bool> ShowDialog()
    {
        Scheduler.Add(GameBase.BlockWindow);

        var filePicker = new MobileFilePicker
        {
            CurrentDirectory = InitialDirectory,
            Filters = Filters,
            Type = Type
        };

        Scheduler.Add(() => GameBase.Add(filePicker));


        while (filePicker.IsOpen)
            await Task.Delay(100);

        Scheduler.Add(GameBase.UnblockWindow);
        Scheduler.Add(() => filePicker.Expire());

        FilePath = filePicker.FilePath;

        // True only when the picker left a non-null path, so closing it without a choice gives
        // false.
        return filePicker.FilePath != null;
    }
}
