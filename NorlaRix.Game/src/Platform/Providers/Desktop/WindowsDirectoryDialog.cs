/*
 * Holds the starting folder, the chosen path and the type for a Windows directory-picking dialog.
 */
using System;
using System.Threading.Tasks;

namespace NorlaRix.Game.Platform.Providers.Desktop
{
    public class WindowsDirectoryDialog : IDirectoryDialog
    {
        /// <summary>
        /// Defaults to the current user's desktop folder, looked up when the object is built.
        /// </summary>
        public string InitialDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        public string DirectoryPath { get; set; }
        public string Type { get; set; } = "";

        public async Task<bool> ShowDialog()
            => throw new NotImplementedException("This element has not being designed and made in NorlaRix");
    }
}
