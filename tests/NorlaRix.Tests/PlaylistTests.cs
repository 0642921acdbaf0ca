/*
 * Tests how PlaylistManager reads and writes NorlaRix.Playlists.json in a temporary game folder.
 * Each test writes the JSON, or leaves it out, and builds a manager with loadManager. That injects
 * a platform stub pointing at the folder, plus uninitialized MapManager and GameBase instances.
 * The tests read the tree as soon as injection ends. Entries with a null Folder sit at the root;
 * an entry with a Folder sits inside a PlaylistFolder of that path.
 */
using System.IO;
using System.Runtime.CompilerServices;
using NorlaRix.Game;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.SongSelection.Playlists;
using NorlaRix.Game.Models.System;
using NorlaRix.Game.Platform;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.Platform.SecureStorage;
using osu.Framework.Allocation;
using GameOperatingSystem = NorlaRix.Game.Enums.OperatingSystem;
using GamePlatform = NorlaRix.Game.Enums.Platform;

namespace NorlaRix.Tests;

public class PlaylistTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string gamePath = Directory.CreateTempSubdirectory("norlarix-playlists").FullName;

    /// <summary>
    /// Recursive, so the JSON the manager writes is removed too.
    /// </summary>
    public void Dispose() => Directory.Delete(gamePath, true);

    [Fact]
    public void SetAddedToPlaylistInFolderIsSavedAndReadBack()
    {
        // One playlist at the top and one inside Favourites, so both levels of the tree are read.
        File.WriteAllText(Path.Combine(gamePath, "NorlaRix.Playlists.json"), """
            [
              { "Name": "Warm-up", "Folder": null, "Sets": [] },
              { "Name": "Chill", "Folder": "Favourites", "Sets": [ "12 Artist - Title" ] }
            ]
            """);

        var manager = loadManager();

        Assert.Contains(manager.RootFolder.Content, item => item is Playlist { Name: "Warm-up" });
        var folder = Assert.Single(manager.RootFolder.Content.OfType<PlaylistFolder>());
        Assert.Equal("Favourites", folder.FullPath);
        var playlist = Assert.Single(folder.Content.OfType<Playlist>());
        Assert.Equal("Chill", playlist.Name);

        // As PlaylistSprite does when the current set is added, then PlaylistExplorer saves.
        playlist.Sets.Add("34 Other Artist - Other Title");
        // The file is written here and then read by a new manager, so the check covers the whole
        // round trip.
        manager.SavePlaylists(manager.RootFolder);

        var reread = loadManager();
        var rereadPlaylist = Assert.Single(Assert.Single(reread.RootFolder.Content.OfType<PlaylistFolder>()).Content.OfType<Playlist>());
        // Order is kept: the set already in the file first, then the one added.
        Assert.Equal(new[] { "12 Artist - Title", "34 Other Artist - Other Title" }, rereadPlaylist.Sets);
        Assert.Equal("Favourites", rereadPlaylist.Folder);
        // The top-level playlist comes back with a null Folder after the save.
        Assert.Null(Assert.Single(reread.RootFolder.Content.OfType<Playlist>()).Folder);
    }

    [Fact]
    public void ANameTakenAtTheTopOrInAFolderCollides()
    {
        File.WriteAllText(Path.Combine(gamePath, "NorlaRix.Playlists.json"), """
            [
              { "Name": "Mix", "Folder": null, "Sets": [] },
              { "Name": "Chill", "Folder": "Favourites", "Sets": [] }
            ]
            """);

        var manager = loadManager();

        // As the playlist rows build the path of a new name: the bare name at the top, "Folder/Name" below.
        Assert.True(manager.DoPathsCollide("mix"));
        // The lowercase "mix" above matched "Mix", so letter case is not compared.
        Assert.True(manager.DoPathsCollide("Favourites/Chill"));
        // The bare "Chill" is free, because only "Favourites/Chill" is taken.
        Assert.False(manager.DoPathsCollide("Chill"));
    }

    [Fact]
    public void MissingFileStartsAnEmptyTree()
    {
        var manager = loadManager();

        Assert.Empty(manager.RootFolder.Content);
        // When the file is missing, loading creates it.
        Assert.True(File.Exists(Path.Combine(gamePath, "NorlaRix.Playlists.json")));
    }

    /// <summary>
    /// The manager only reads the platform's game folder; the map manager and game it also asks
    /// for are not used while loading and saving, so bare instances stand for them.
    /// </summary>
    private PlaylistManager loadManager()
    {
        var dependencies = new DependencyContainer();
        dependencies.CacheAs<IPlatformProvider>(new TestPlatform(gamePath));
        // GetUninitializedObject runs no constructor, so every field keeps its default value.
        dependencies.CacheAs((MapManager)RuntimeHelpers.GetUninitializedObject(typeof(MapManager)));
        // GetUninitializedObject throws on an abstract type, which is why the concrete TestGame
        // stands in for GameBase.
        dependencies.CacheAs<GameBase>((TestGame)RuntimeHelpers.GetUninitializedObject(typeof(TestGame)));

        var manager = new PlaylistManager();
        // The tests read RootFolder right after this call, so the file is read as part of
        // injection.
        dependencies.Inject(manager);
        return manager;
    }

    /// <summary>
    /// GamePath is the test's temporary folder; the storage and file dialog members return null.
    /// </summary>
    private class TestPlatform(string gamePath) : IPlatformProvider
    {
        public GameOperatingSystem OperatingSystem => GameOperatingSystem.Linux;

        public GamePlatform Platform => GamePlatform.Desktop;

        public string GamePath => gamePath;

        public ISecureStorage SecureStorage => null!;

        public IFileDialog GetFileDialog() => null!;

        public string GetHWIDFingerPrint() => FingerPrint.Value();
    }

    /// <summary>
    /// The base constructor never runs, because instances come only from GetUninitializedObject, so
    /// null! is never passed on.
    /// </summary>
    private class TestGame() : GameBase(null!)
    {
        public override BatteryInfo BatteryInfo => null!;
    }
}
