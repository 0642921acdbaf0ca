using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Platform.Providers;
using osu.Framework.Graphics;
using OperatingSystem = NorlaRix.Game.Enums.OperatingSystem;

namespace NorlaRix.Game.Utils;

public static class IOUtils
{
    private static readonly string[] size_suffixes = ["B", "KB", "MB", "GB", "TB", "PB", "EB"];

    /// <summary>
    /// A byte count in the largest binary unit that keeps it at 1 or more: 1536 gives "1.5 KB".
    /// </summary>
    public static string GetSizeSuffix(long value, int decimalPlaces = 1)
    {
        if (value < 0)
            return "-" + GetSizeSuffix(-value, decimalPlaces);

        int magnitude = value == 0 ? 0 : (int)Math.Log(value, 1024);
        decimal adjusted = (decimal)value / (1L << (magnitude * 10));

        // Rounding can reach 1024 (1023.95 KB with one decimal), which reads better in the next unit.
        if (Math.Round(adjusted, decimalPlaces) >= 1024 && magnitude < size_suffixes.Length - 1)
        {
            magnitude++;
            adjusted /= 1024;
        }

        return adjusted.ToString("N" + decimalPlaces) + " " + size_suffixes[magnitude];
    }

    /// <summary>
    /// Shows the folder in the system's file manager; a failure is reported as a notification.
    /// </summary>
    public static void OpenFolder(string path, IPlatformProvider platformProvider, OverlayManager overlays)
    {
        var opener = platformProvider.OperatingSystem switch
        {
            OperatingSystem.Windows => new ProcessStartInfo("explorer.exe", $"\"{path}\""),
            OperatingSystem.Mac => new ProcessStartInfo("open", $"\"{path}\""),
            OperatingSystem.Linux => new ProcessStartInfo("xdg-open", $"\"{path}\""),
            _ => new ProcessStartInfo { FileName = path, UseShellExecute = true }
        };

        try
        {
            Process.Start(opener);
        }
        catch (Exception e)
        {
            overlays.ShowMessage(e.Message, Colour4.Red);
        }
    }

    /// <summary>
    /// Moves a file or a whole folder out of the game's folders into "NorlaRix/Deleted" in the
    /// system's temporary folder, under a name prefixed with the time, where it can still be
    /// recovered until the system clears it.
    /// </summary>
    public static void SoftDeleteFile(string path)
    {
        var deletedFolder = Path.Combine(Path.GetTempPath(), "NorlaRix", "Deleted");
        Directory.CreateDirectory(deletedFolder);

        var destination = Path.Combine(deletedFolder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff} {Path.GetFileName(Path.TrimEndingDirectorySeparator(path))}");

        if (Directory.Exists(path))
            MoveDirectory(path, destination);
        else
            File.Move(path, destination);
    }

    /// <summary>
    /// Directory.Move cannot cross volumes, and the temporary folder is often on another one: the
    /// folder is then copied and the original deleted.
    /// </summary>
    private static void MoveDirectory(string source, string destination)
    {
        try
        {
            Directory.Move(source, destination);
            return;
        }
        catch (IOException)
        {
        }

        foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(destination, Path.GetRelativePath(source, directory)));

        Directory.CreateDirectory(destination);

        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(destination, Path.GetRelativePath(source, file)));

        Directory.Delete(source, true);
    }

    /// <summary>
    /// The name with every character the file system refuses in a file name replaced by '_'.
    /// </summary>
    public static string SanitizeFileName(string name)
        => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

    /// <summary>
    /// Whether a file can be created in the folder.
    /// </summary>
    public static bool IsDirectoryWritable(string path)
    {
        try
        {
            using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
            {
            }

            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// The total size in bytes of the files in the folder and all its sub-folders.
    /// </summary>
    public static long GetDirectorySize(DirectoryInfo directory)
        => directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

    /// <summary>
    /// The space in bytes left for the user on the volume holding the path.
    /// </summary>
    public static long GetTotalFreeSpace(string path)
    {
        var fullPath = Path.GetFullPath(path);

        // The volume is the one with the longest mount point the path lies under.
        var drive = DriveInfo.GetDrives()
                             .Where(d => d.IsReady && fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                             .MaxBy(d => d.RootDirectory.FullName.Length);

        return drive?.AvailableFreeSpace ?? 0;
    }
}
