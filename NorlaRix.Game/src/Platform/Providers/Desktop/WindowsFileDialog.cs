using System;
using System.Threading.Tasks;
using NorlaRix.Game.UI.Elements.FilePickers;
using osu.Framework.Allocation;
using osu.Framework.Threading;

namespace NorlaRix.Game.Platform.Providers.Desktop
{
    /// <summary>
    /// Shows the game's own Windows file picker rather than a native dialog. GameBase and
    /// Scheduler come from dependency injection, so the instance must be injected before
    /// ShowDialog is called.
    /// </summary>
    public class WindowsFileDialog : IFileDialog
    {
        public string InitialDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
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

            var filePicker = new WindowsFilePicker()
            {
                CurrentDirectory = InitialDirectory,
                Filters = Filters,
                Type = Type,
            };

            Scheduler.Add(() => GameBase.Add(filePicker));

            // The picker clears IsOpen when it closes, with or without a selection.
            while (filePicker.IsOpen)
                await Task.Delay(100);

            Scheduler.Add(GameBase.UnblockWindow);
            Scheduler.Add(() => filePicker.Expire());
            FilePath = filePicker.FilePath;

            return filePicker.FilePath != null;
        }
    }
}
