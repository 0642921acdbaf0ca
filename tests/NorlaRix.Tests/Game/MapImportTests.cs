/*
 * These tests check how the game installs map archives and charts. Each test starts the game on a
 * prepared folder through GameRun and waits for the main menu. It then adds a Probe so it can read
 * the game's MapManager directly. TestMaps builds the sets, charts and .ddz archives, and run.Send
 * feeds in drops and clicks. Results are checked on disk, in the shown text, in
 * MapManager.BeatmapSets and in the SQLite maps database. The "Game" collection keeps these tests
 * from running in parallel with the other classes in that collection.
 */
using System.Collections.Concurrent;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using Microsoft.Data.Sqlite;
using osu.Framework.Allocation;
using osu.Framework.Graphics;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class MapImportTests
{
    /// <summary>Added to the game to reach what it caches for injection.</summary>
    private class Probe : Drawable
    {
        /// <summary>
        /// The framework's dependency injection fills this when the drawable loads, so it can only
        /// be read once IsLoaded is true.
        /// </summary>
        [Resolved]
        public MapManager MapManager { get; private set; } = null!;
    }

    private static Probe AddProbe(GameRun run)
    {
        var probe = new Probe();
        // The add is scheduled onto the game's own thread, which owns the drawable tree, and
        // RunUntil then runs the game until loading has finished.
        run.Game.Schedule(() => run.Game.Add(probe));
        Assert.True(run.RunUntil(() => probe.IsLoaded));
        return probe;
    }

    private static string MapsFolder(GameRun run) => Path.Combine(run.GamePath, "Maps");

    /// <summary>The rows a query reads from the database, each as its values joined by " | ".</summary>
    private static List<string> DatabaseRows(string database, string query)
    {
        // The database is opened read-only, and pooling is off so that disposing the connection
        // really closes the file instead of keeping it in a pool.
        using var connection = new SqliteConnection($"Data Source={database};Mode=ReadOnly;Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = query;
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        // Each row becomes one string. For example, id 1 and folder Maps/1 Band - Song read as "1
        // | Maps/1 Band - Song", and a NULL value (DBNull) joins as an empty string.
        while (reader.Read())
            rows.Add(string.Join(" | ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
        return rows;
    }

    [Fact]
    public void ADroppedDdzIsInstalledAndACorruptOneGoesToFailed()
    {
        // A set named "Band - Song" is already installed, so the dropped archive of the same name
        // has to be unpacked into a different folder ("Band - Song - 1", checked below).
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath, "Band - Song"));
        string downloads = Directory.CreateTempSubdirectory("norlarix-downloads-").FullName;
        var chart = TestMaps.Chart("Insane");
        // The new title is what tells the installed set apart from the existing one.
        chart.Title = "Other Song";
        string ddz = TestMaps.CreateDdz(Path.Combine(downloads, "Band - Song.ddz"), chart);
        string corrupt = Path.Combine(downloads, "Broken.ddz");
        File.WriteAllText(corrupt, "not a zip archive");

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        // The corrupt one only tells of the failure.
        run.Send($"drop {corrupt}");
        // A broken archive is moved into Maps/Failed rather than deleted or unpacked.
        Assert.True(run.RunUntil(() => File.Exists(Path.Combine(MapsFolder(run), "Failed", "Broken.ddz"))));
        // The notification texts are compared character for character with what the game shows.
        Assert.True(run.WaitForText("text: Map Broken.ddz couldn't be parsed, the map is likely corrupted"));
        Assert.DoesNotContain("text: New map successuflly installed", run.Screen());
        // The existing set is still the only one, so the corrupt archive added nothing.
        Assert.Single(probe.MapManager.BeatmapSets);

        // The archive is moved into Maps/ and unpacked beside the set of the same name.
        run.Send($"drop {ddz}");
        Assert.True(run.RunUntil(() => probe.MapManager.BeatmapSets.Count == 2));
        Assert.True(run.WaitForText("text: New map successuflly installed"));
        // The dropped file is gone from the downloads folder, and no archive is left in Maps, so
        // the archive was moved and then consumed.
        Assert.False(File.Exists(ddz));
        Assert.Empty(Directory.GetFiles(MapsFolder(run), "*.ddz"));
        string unpacked = Path.Combine(MapsFolder(run), "Band - Song - 1");
        Assert.True(File.Exists(Path.Combine(unpacked, "Insane.map.json")));
        var set = Assert.Single(probe.MapManager.BeatmapSets, s => s.Title == "Other Song");
        Assert.Equal(unpacked, set.SetPath);
        Assert.Equal(16, Assert.Single(set.Beatmaps).HitObjects.Count);
    }

    [Fact]
    public void DdzFilesInMapsAreUnpackedAtStartAndACorruptOneGoesToFailed()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            Directory.CreateDirectory(Path.Combine(gamePath, "Maps"));
            // An archive already in Maps at start is unpacked into a folder named after the file
            // without its extension, here "1 Band - Song".
            TestMaps.CreateDdz(Path.Combine(gamePath, "Maps", "1 Band - Song.ddz"));
            File.WriteAllBytes(Path.Combine(gamePath, "Maps", "Broken.ddz"), [1, 2, 3, 4]);
        });

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        var set = Assert.Single(probe.MapManager.BeatmapSets);
        Assert.Equal(Path.Combine(MapsFolder(run), "1 Band - Song"), set.SetPath);
        Assert.Equal("Hard", Assert.Single(set.Beatmaps).DifficultyName);
        Assert.Empty(Directory.GetFiles(MapsFolder(run), "*.ddz"));
        Assert.True(File.Exists(Path.Combine(MapsFolder(run), "Failed", "Broken.ddz")));
        // The corrupt archive leaves no partly unpacked folder behind.
        Assert.False(Directory.Exists(Path.Combine(MapsFolder(run), "Broken")));
    }

    [Fact]
    public void ALegacyDdChartIsLoadedAsAV1ChartAndAnUnreadableChartIsLeftOut()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            string set = TestMaps.CreateSet(gamePath, "7 Galrerel - Tutorial Song", 12, TestMaps.Chart("Hard"));
            // The legacy chart is read from the test data, and only its audio line is changed to
            // point at audio.wav.
            string legacy = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "legacy.dd")).Replace("Audio:audio.mp3", "Audio:audio.wav");
            File.WriteAllText(Path.Combine(set, "Easy.dd"), legacy);
            // A chart saved again in the new format supersedes its .dd.
            File.WriteAllText(Path.Combine(set, "Hard.dd"), legacy.Replace("DiffName:Easy", "DiffName:Hard"));
            // This chart can't be parsed and must be left out alone, without losing its set's
            // other charts.
            File.WriteAllText(Path.Combine(set, "Broken.map.json"), "{ not json");
        });

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        var set = Assert.Single(probe.MapManager.BeatmapSets);
        // Only Easy (from .dd) and Hard are expected, so Broken was dropped and Hard appears once,
        // not twice.
        Assert.Equal(["Easy", "Hard"], set.Beatmaps.Select(b => b.DifficultyName).Order());
        var easy = set.Beatmaps.Single(b => b.DifficultyName == "Easy");
        Assert.Equal("Easy.dd", easy.File);
        Assert.Equal("Tutorial Song", easy.Title);
        Assert.Equal("Galrerel", easy.Artist);
        Assert.Equal(7, easy.BeatmapSetId);
        Assert.Equal(2.5f, easy.Sensitivity);
        Assert.Equal([1000, 1500], easy.HitObjects.Select(h => h.StartTime));
        Assert.Equal(400, easy.HitObjects[1].Length);
        Assert.Equal(120, easy.GetBPMChanges().Single().BPM);
        Assert.Equal("Hard.map.json", set.Beatmaps.Single(b => b.DifficultyName == "Hard").File);
    }

    [Fact]
    public void ASetWhoseOnlyChartIsCorruptIsLeftOutAndSongSelectionOpens()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            TestMaps.CreateSet(gamePath, "1 Band - Song");
            // CreateSet returns the set's folder, and the set's only chart there is overwritten
            // with invalid JSON.
            File.WriteAllText(Path.Combine(TestMaps.CreateSet(gamePath, "2 Band - Broken", 12, TestMaps.Chart("Broken")), "Broken.map.json"), "{ not json");
        });

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);
        Assert.Equal("Song", Assert.Single(probe.MapManager.BeatmapSets).Title);

        Assert.True(run.WaitForText("text: Press any key to start"));
        // A click in the middle of the screen answers "Press any key to start".
        run.Send("click 960 540");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        // Song selection opens with the one valid set, and the game is still running.
        Assert.False(run.Exited);
    }

    [Fact]
    public void TheMapsDatabaseHoldsEverySetAndChartAfterTheStartAndADrop()
    {
        // This is assigned inside prepareGameFolder, which runs while GameRun is being built,
        // before the asserts below read it.
        string database = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            TestMaps.CreateSet(gamePath, "1 Band - Song", 12, TestMaps.Chart("Easy", setId: 1), TestMaps.Chart("Hard", setId: 1));
            TestMaps.CreateSet(gamePath, "2 Band - Tune", 12, TestMaps.Chart("Normal", setId: 2));
            // Rows left by an earlier run, in the tables the game creates.
            database = Path.Combine(Directory.GetCurrentDirectory(), "NorlaRix.Maps.db");
            using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            // The tables hold a stale set 2 with folder Maps/Gone. After the parse, set 2 must
            // point at "2 Band - Tune", and the Gone rows must be gone.
            command.CommandText =
                "CREATE TABLE `beatmaps` (`ID` int(11) NOT NULL, `SetID` int(10) NOT NULL, `DiffName` varchar(45) NOT NULL, `Artist` varchar(45) NOT NULL," +
                " `Title` varchar(45) NOT NULL, `Mapper` varchar(45) NOT NULL, `FileMD5` char(32) NOT NULL, `FilePath` mediumtext NOT NULL," +
                " `Thumbnail` varchar(64) DEFAULT NULL, `Background` varchar(64) DEFAULT NULL, `Folder` varchar(64) NOT NULL, `AudioFile` varchar(64) NOT NULL);" +
                "CREATE TABLE `beatmapsets` (`id` int(10) NOT NULL, `Folder` varchar(64) NOT NULL);" +
                "INSERT INTO `beatmaps` VALUES (3, 2, 'Old', 'Gone', 'Gone', 'mapper', '00000000000000000000000000000000', 'Maps/Gone/Old.map.json', NULL, NULL, 'Maps/Gone', 'audio.wav');" +
                "INSERT INTO `beatmapsets` VALUES (2, 'Maps/Gone');";
            command.ExecuteNonQuery();
        });
        string downloads = Directory.CreateTempSubdirectory("norlarix-downloads-").FullName;
        string ddz = TestMaps.CreateDdz(Path.Combine(downloads, "3 Band - Other.ddz"), TestMaps.Chart("Insane", setId: 3));

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);
        run.Send($"drop {ddz}");
        Assert.True(run.RunUntil(() => probe.MapManager.BeatmapSets.Count == 3));

        // The parse replaced the earlier run's rows: a row per set, and a row per chart with its file's MD5.
        List<string> Rows(string query) => DatabaseRows(database, query);
        string Folder(string name) => Path.Combine(MapsFolder(run), name);
        Assert.Equal([$"1 | {Folder("1 Band - Song")}", $"2 | {Folder("2 Band - Tune")}", $"3 | {Folder("3 Band - Other")}"],
            Rows("SELECT id, Folder FROM beatmapsets").Order());
        // This builds the expected row. Chart(1, "1 Band - Song", "Easy") gives "1 | Easy | <MD5
        // of Easy.map.json> | <Maps>/1 Band - Song".
        string Chart(long setId, string folder, string difficulty) =>
            $"{setId} | {difficulty} | {CryptographyUtils.GetFileMD5Hash(Path.Combine(Folder(folder), difficulty + ".map.json"))} | {Folder(folder)}";
        Assert.Equal([Chart(1, "1 Band - Song", "Easy"), Chart(1, "1 Band - Song", "Hard"), Chart(2, "2 Band - Tune", "Normal"), Chart(3, "3 Band - Other", "Insane")],
            Rows("SELECT SetID, DiffName, FileMD5, Folder FROM beatmaps").Order());
    }

    [Fact]
    public void ArchivesParsedByTwoDownloadsAtOnceAreEachInstalledOnceAndOneStillDownloadingIsLeft()
    {
        // Set 1 is installed before the archives appear, so the parse has to add sets 2 to 13 next
        // to it.
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath, "1 Band - Song", 12, TestMaps.Chart(setId: 1)));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);
        // Archives whose downloads have ended, and one that a download is still writing.
        for (int set = 2; set <= 13; set++)
            TestMaps.CreateDdz(Path.Combine(MapsFolder(run), $"{set} Band - Song.ddz"), TestMaps.Chart(setId: set));
        // Archive 14 is both listed as downloading and held open with FileShare.None, so the parse
        // has to leave it alone.
        probe.MapManager.Downloading.Add("14 Band - Song.ddz");
        using var partial = new FileStream(Path.Combine(MapsFolder(run), "14 Band - Song.ddz"), FileMode.Create, FileAccess.Write, FileShare.None);

        // Two downloads that end together each parse the folder from their own thread.
        using var barrier = new Barrier(2);
        // Exceptions are collected so the test thread can assert on them after the threads are
        // joined.
        var errors = new ConcurrentQueue<Exception>();
        var threads = Enumerable.Range(0, 2).Select(_ => new Thread(() =>
        {
            barrier.SignalAndWait();
            try
            {
                probe.MapManager.ParseNewDDZ();
            }
            catch (Exception e)
            {
                errors.Enqueue(e);
            }
        })).ToList();
        threads.ForEach(thread => thread.Start());
        // Joining both threads makes the asserts below see the finished work of both parses.
        threads.ForEach(thread => thread.Join());

        Assert.Empty(errors);
        // The expected IDs are 1 to 13 as long values. A set installed twice would add a duplicate
        // and fail the comparison.
        var sets = Enumerable.Range(1, 13).Select(id => (long)id).ToList();
        Assert.Equal(sets, probe.MapManager.BeatmapSets.Select(set => set.SetID).Order());
        // The 13 folders are set 1 plus the 12 unpacked sets, so no archive was unpacked twice and
        // no Failed folder was created.
        Assert.Equal(13, Directory.GetDirectories(MapsFolder(run)).Length);
        Assert.Equal(["14 Band - Song.ddz"], Directory.GetFiles(MapsFolder(run), "*.ddz").Select(Path.GetFileName));
        Assert.Equal(sets.Select(id => id.ToString()), DatabaseRows(Path.Combine(run.Folder, "NorlaRix.Maps.db"), "SELECT id FROM beatmapsets ORDER BY id"));
    }
}
