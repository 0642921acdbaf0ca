/*
 * Starts the desktop build. It pins the working directory to the executable's folder, forces
 * invariant culture, and picks a platform provider with its secure storage. It then runs
 * DesktopGame inside a portable desktop host. A secondary instance logs and returns before the
 * game is created.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;
using osu.Framework;
using osu.Framework.Logging;
using osu.Framework.Platform;
using NorlaRix.Desktop.Platform.SecureStorage;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.Platform.Providers.Desktop;
using OperatingSystem = NorlaRix.Game.Enums.OperatingSystem;

namespace NorlaRix.Desktop;

public static class Program
{
    public static void Main()
    {
        // Relative paths resolve against the assembly's folder, and if that folder cannot be found
        // the current directory is kept.
        Directory.SetCurrentDirectory(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
            ?? Directory.GetCurrentDirectory()
        );

        #region Globalization setup

        // Setting invariant culture on this thread and on new threads keeps number and date
        // formatting independent of the system locale.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

        #endregion

        #region Platform detection

        // Only the first matching entry's factory runs, so storage constructors such as
        // LinuxCredentialStorage's connection attempt happen on that platform alone. With no
        // match, FirstOrDefault returns a default tuple whose factory is null, so ?.Invoke yields
        // null and the Unknown provider is used.
        var provider = new (Func<bool> IsPlatform, Func<IPlatformProvider> ProviderFactory)[]
            {
                (
                    () => RuntimeInformation.IsOSPlatform(OSPlatform.Windows),
                    () => new WindowsProvider
                    {
                        OperatingSystem = OperatingSystem.Windows,
                        SecureStorage = new WindowsCredentialStorage()
                    }
                ),
                (
                    () => RuntimeInformation.IsOSPlatform(OSPlatform.Linux),
                    () => new UnixProvider(true)
                    {
                        OperatingSystem = OperatingSystem.Linux,
                        SecureStorage = new LinuxCredentialStorage()
                    }
                ),
                (
                    () => RuntimeInformation.IsOSPlatform(OSPlatform.OSX),
                    () => new UnixProvider(true)
                    {
                        OperatingSystem = OperatingSystem.MacOS,
                        SecureStorage = new RawCredentialManager()
                    }
                )
            }.FirstOrDefault(mapping => mapping.IsPlatform())
           .ProviderFactory?.Invoke()
           ?? new UnixProvider(true)
           {
               OperatingSystem = OperatingSystem.Unknown,
               SecureStorage = new RawCredentialManager()
           };

        #endregion

        var host = Host.GetSuitableDesktopHost(
            "NorlaRix",
            new HostOptions { PortableInstallation = true, BypassCompositor = true }
        );

        using (host)
        {
            if (!host.IsPrimaryInstance)
            {
                Logger.Log("NorlaRix does not support running multiple instances!", LoggingTarget.Runtime, LogLevel.Verbose);
                return;
            }

            // The game is disposed when Run returns, before the host.
            using (var game = new DesktopGame(provider))
            {
                host.Run(game);
            }
        }
    }
}
