using System.Collections.Generic;

namespace NorlaRix.Game.Models.SongSelection.Playlists;

/// <summary>
/// A named list of beatmap sets, stored in NorlaRix.Playlists.json. Folder is the full path of
/// the folder it sits in ("Rock/Old"), or null at the top level; Sets holds the names of the set
/// folders inside the map folder.
/// </summary>
public class Playlist : IPlaylistFolderItem
{
    public string Name { get; set; }

    public string? Folder { get; set; }

    public List<string> Sets { get; set; } = [];
}
