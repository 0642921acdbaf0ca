/*
 * Entry in a file picker listing, with a settable ID, a name and its FolderFile.
 */
using NorlaRix.Game.Models.IO;

namespace NorlaRix.Game.UI.Elements.FilePickers.Modules;

public interface IDirectoryElement
{
    public int ID { get; set; }
    public string Name { get; }

    public FolderFile FileFolder { get; }
}
