using System;

namespace NorlaRix.Game.Models.IO;

public class File : FolderFile
{
    /// <summary>
    /// The extension with its dot, as FileInfo gives it (".png"), or empty.
    /// </summary>
    public string Extension { get; init; }

    /// <summary>
    /// Size in bytes.
    /// </summary>
    public long Size { get; init; }

    public DateTime LastUpdated { get; init; }
}
