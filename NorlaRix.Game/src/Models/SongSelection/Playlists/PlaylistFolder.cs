using System.Collections.Generic;

namespace NorlaRix.Game.Models.SongSelection.Playlists;

/// <summary>
/// A folder of the playlist tree. Folders are not stored: they are rebuilt from the playlists'
/// Folder paths. Path is the full path of the parent folder, null for a top-level folder.
/// </summary>
public class PlaylistFolder : IPlaylistFolderItem
{
    /// <summary>
    /// A new, empty top of the tree. It has neither name nor path, so its FullPath is null like
    /// the Folder of a top-level playlist.
    /// </summary>
    public static PlaylistFolder Root => new();

    public string Name { get; set; }

    public string? Path { get; set; }

    /// <summary>
    /// "Path/Name", or Name alone at the top level.
    /// </summary>
    public string? FullPath => Path is null ? Name : Path + "/" + Name;

    /// <summary>
    /// Playlists and sub-folders, in display order.
    /// </summary>
    public List<IPlaylistFolderItem> Content { get; set; } = [];
}
