/*
 * Loads playlists from a JSON file in the game folder and turns their slash-separated Folder
 * strings into a tree of PlaylistFolder nodes under RootFolder. The same tree is flattened back
 * into the file on save. Only playlists are written, so a folder exists on disk only through the
 * Folder strings of playlists below it; a folder with no playlist anywhere beneath it is not kept.
 * DoPathsCollide walks this tree to test a new path against every existing folder and playlist.
 */
using NorlaRix.Game.Models.SongSelection.Playlists;
using NorlaRix.Game.Platform.Providers;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorlaRix.Game.Managers
{
    public class PlaylistManager : IDependencyInjectionCandidate
    {
        [Resolved]
        private MapManager Manager { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private IPlatformProvider PlatformProvider { get; set; }

        public PlaylistFolder RootFolder { get; private set; } = new();

        private string PlaylistPath => Path.Combine(PlatformProvider.GamePath, "NorlaRix.Playlists.json");

        [BackgroundDependencyLoader]
        private void Load()
        {
            // A missing file is created holding an empty JSON array, so the read below always
            // finds a file.
            if (!File.Exists(PlaylistPath))
                File.WriteAllText(PlaylistPath, JsonConvert.SerializeObject(System.Array.Empty<Playlist>()));

            var playlists = JsonConvert.DeserializeObject<Playlist[]>(File.ReadAllText(PlaylistPath));

            RootFolder = BuildPlaylistTree(playlists);
        }

        public bool DoPathsCollide(string path, PlaylistFolder? folder = null)
        {
            // With no folder given, the search starts at RootFolder and recurses through every
            // subfolder.
            if (folder == null) folder = RootFolder;

            if (folder == null) return false;

            // The comparison ignores case, so "rock" collides with an existing "Rock".
            if (string.Equals(folder.FullPath, path, System.StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (folder.Content.Any(item => item is PlaylistFolder f && DoPathsCollide(path, f))) 
                return true;

            // A playlist's path is its folder, a slash, then its name; for "Rock/Old" with name
            // "Best" that is "Rock/Old/Best". With no folder it is the bare name.
            return folder.Content.Any(item => item is Playlist p && (p.Folder == null ? p.Name : p.Folder + "/" + p.Name).ToLower() == path.ToLower());
        }

        private PlaylistFolder BuildPlaylistTree(Playlist[] playlists)
        {
            var root = PlaylistFolder.Root;

            // Sorting by Folder puts playlists with no folder first, since a null string sorts
            // before any other.
            foreach (var playlist in playlists.OrderBy(p => p.Folder))
            {
                if (playlist.Folder == null)
                {
                    root.Content.Add(playlist);
                    continue;
                }

                var current = root;
                // Each segment is found or created in turn. For "Rock/Old", a Rock folder is made
                // under the root if missing, then an Old folder under Rock, and the playlist goes
                // into Old.
                string[] parts = playlist.Folder.Split('/');

                foreach (string folderName in parts)
                {
                    if (current.Content.FirstOrDefault(c => c is PlaylistFolder && c.Name == folderName) is not PlaylistFolder folder)
                    {
                        // A new folder takes its parent's FullPath as its Path, which records
                        // where it sits in the tree.
                        folder = new PlaylistFolder { Name = folderName, Path = current.FullPath };
                        current.Content.Add(folder);
                    }
                    current = folder;
                }

                current.Content.Add(playlist);
            }

            return root;
        }


        public void SavePlaylists(PlaylistFolder rootFolder)
        {
            // The given tree replaces RootFolder before it is flattened and written as indented
            // JSON.
            RootFolder = rootFolder;

            var playlists = GetPlaylistsFromFolder(RootFolder).ToArray();

            File.WriteAllText(PlaylistPath, JsonConvert.SerializeObject(playlists, Formatting.Indented));
        }

        /// <summary>
        /// Walks depth-first in Content order, so each subfolder's playlists come out at the place
        /// the subfolder holds in its parent.
        /// </summary>
        private IEnumerable<Playlist> GetPlaylistsFromFolder(PlaylistFolder folder)
        {
            foreach (var item in folder.Content)
            {
                switch (item)
                {
                    case Playlist playlist:
                        yield return playlist;
                        break;

                    case PlaylistFolder childFolder:
                        var childPlaylists = GetPlaylistsFromFolder(childFolder);
                        foreach (var playlist in childPlaylists)
                            yield return playlist;
                        break;
                }
            }
        }
    }
}
