/*
 * Shows an in-game file picker as an awaitable dialog. The window is blocked and the picker is
 * added through the scheduler, and the task polls until the picker closes. It then unblocks the
 * window, expires the picker and reports the chosen path.
 */
using System;
using System.Threading.Tasks;
using NorlaRix.Game.UI.Elements.FilePickers;
using osu.Framework.Allocation;
using osu.Framework.Logging;
using osu.Framework.Threading;

namespace NorlaRix.Game.Platform.Providers.Desktop
{
    public class UnixFileDialog : IFileDialog
    {
        public string InitialDirectory { get; set; }
        public string[] Filters { get; set; } = new[] { "*" };
        public string Type { get; set; } = "";
        public string FilePath { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private Scheduler Scheduler { get; set; }

        public async Task<bool> ShowDialog()
        {
            Scheduler.Add(GameBase.BlockWindow);

            var filePicker = new UnixFilePicker()
            {
                CurrentDirectory = InitialDirectory,
                Filters = Filters,
                Type = Type,
            };

            Scheduler.Add(() => GameBase.Add(filePicker));

            // Checked every 100 ms, so the returned task completes only once the picker reports it
            // is closed.
            while (filePicker.IsOpen)
                await Task.Delay(100);

            Scheduler.Add(GameBase.UnblockWindow);
            Scheduler.Add(() => filePicker.Expire());
            FilePath = filePicker.FilePath;

            // False when the picker's path is null.
            return filePicker.FilePath != null;
        }
    }
}
