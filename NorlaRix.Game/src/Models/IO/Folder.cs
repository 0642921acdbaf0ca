using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NorlaRix.Game.Models.IO;

public class Folder : FolderFile
{
    /// <summary>
    /// How many entries (folders and files) the folder holds, counted off the calling thread.
    /// </summary>
    public Task<int> FileCountAsync() => Task.Run(() => Directory.EnumerateFileSystemEntries(FullPath).Count());
}
