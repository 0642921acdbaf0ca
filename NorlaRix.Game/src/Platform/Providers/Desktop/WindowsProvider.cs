/*
 * Describes the Windows desktop platform by handing out file and directory dialogs, a hardware
 * fingerprint and the folder where game data lives.
 */
using System;
using System.IO;
using System.Reflection;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.SecureStorage;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Development;

namespace NorlaRix.Game.Platform.Providers.Desktop
{
    public class WindowsProvider : IPlatformProvider
    {
        private string _gamePath;

        public Enums.OperatingSystem OperatingSystem { get; init; }
        public Enums.Platform Platform => Enums.Platform.Desktop;
        /// <summary>
        /// Computed on first read and then cached in _gamePath.
        /// </summary>
        public string GamePath => _gamePath ??= GetGamePath();
        public ISecureStorage SecureStorage { get; init; }

        [Resolved]
        private DependencyContainer Dependencies { get; set; }

        public IFileDialog GetFileDialog()
        {
            var dialog = new WindowsFileDialog();
            // Fills the dialog's [Resolved] members from this provider's container before it is
            // returned.
            Dependencies.Inject(dialog);

            return dialog;
        }

        public string GetHWIDFingerPrint()
            => FingerPrint.Value();

        /// <summary>
        /// Debug builds and non-writable install folders both use LocalApplicationData\NorlaRix.
        /// For example, an executable in a read-only folder stores its data in app data, while one
        /// in a writable folder uses that folder.
        /// </summary>
        private string GetGamePath()
        {
            if (DebugUtils.IsDebugBuild)
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorlaRix");

            if (!IOUtils.IsDirectoryWritable(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorlaRix");

            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public IDirectoryDialog GetDirectoryDialog()
            => new WindowsDirectoryDialog();
    }
}
