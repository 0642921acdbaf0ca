using System.IO;
using System.Linq;

namespace NorlaRix.Game.Models.IO;

/// <summary>
/// An entry of a folder shown in the in-game file pickers: a Folder or a File.
/// </summary>
public abstract class FolderFile
{
    public string Name { get; init; }

    public string FullPath { get; init; }

    /// <summary>
    /// The sub-folders of the folder at path, then its files, each group in the order the file
    /// system gives them.
    /// </summary>
    public static FolderFile[] GetFolderContent(string path)
    {
        var directory = new DirectoryInfo(path);

        return directory.EnumerateDirectories()
                        .Select(d => (FolderFile)new Folder { Name = d.Name, FullPath = d.FullName })
                        .Concat(directory.EnumerateFiles().Select(f => new File
                        {
                            Name = f.Name,
                            FullPath = f.FullName,
                            Extension = f.Extension,
                            Size = f.Length,
                            LastUpdated = f.LastWriteTime
                        }))
                        .ToArray();
    }
}
