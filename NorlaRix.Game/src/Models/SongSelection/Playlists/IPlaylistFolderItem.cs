/*
 * A playlist folder entry with a settable name.
 */
namespace NorlaRix.Game.Models.SongSelection.Playlists;

public interface IPlaylistFolderItem
{
    public string Name { get; set; }
}
