/*
 * Keeps an in-memory list of beatmap sets read from the game's Maps folder in step with a SQLite
 * database of sets and charts, and moves sets between that folder and the server. Archives (.ddz)
 * in the folder are unpacked into a free subfolder, each subfolder is read into a BeatmapSet by
 * ParseBeatmap, and its rows are written through DbRows. FullParse rebuilds everything this way,
 * while ParseNewDDZ handles archives that downloads add later. The shared lists Downloading and
 * UpdatingSets keep in-flight archives out of parsing and stop one set from being updated twice at
 * once. Submit zips a set, posts it, then calls UpdateSet to pull back the server's copies of its
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation;
using NorlaRix.Game.Models.Online.Api.Beatmaps;
using NorlaRix.Game.Online;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using NorlaRix.Resources;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Logging;
using osu.Framework.Threading;

namespace NorlaRix.Game.Managers;

using NorlaRix.Common.Beatmaps.Old;
using NorlaRix.Common.Beatmaps.Old.Parsers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Managers.Database;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online.Api;
using osuTK.Graphics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Strings = NorlaRix.Game.Localisation.Strings;

/// <summary>
/// Derives from DatabaseManager, whose ExecuteRange and Fetch run the SQL here against
/// NorlaRix.Maps.db. The services below are filled in by the framework's [Resolved] injection
/// rather than by the constructor.
/// </summary>
public class MapManager : DatabaseManager
{
    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }

    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }
    [Resolved]
    private Scheduler Scheduler { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }
    [Resolved]
    private ModulesOverlay Modules { get; set; }
    [Resolved]
    private AudioManager AudioManager { get; set; }
    [Resolved]
    private OnlineClient OnlineClient { get; set; }
    [Resolved]
    private PluginManager PluginManager { get; set; }
    [Resolved]
    private AuthManager AuthManager { get; set; }

    /// <summary>
    /// Absolute path of the Maps folder under the game path. It is recomputed on each read.
    /// </summary>
    public string MapFolder => Path.Combine(PlatformProvider.GamePath, "Maps");

    /// <summary>
    /// Set while Submit runs and cleared on each of its exits, so a second Submit made meanwhile
    /// returns false at once.
    /// </summary>
    public bool IsSubmitting { get; private set; }

    /// <summary>
    /// Creates both tables if missing. Neither table declares a key, so inserting a set twice would
    /// duplicate its rows; StoreBeatmapSetInDB therefore deletes before it inserts.
    /// </summary>
    public MapManager() : base("NorlaRix.Maps.db")
    {
        ExecuteRange(
            [
                "CREATE TABLE IF NOT EXISTS `beatmaps` (" +
                "`ID` int(11) NOT NULL," +
                "`SetID` int(10)  NOT NULL," +
                "`DiffName` varchar(45) NOT NULL," +
                "`Artist` varchar(45) NOT NULL," +
                "`Title` varchar(45) NOT NULL," +
                "`Mapper` varchar(45) NOT NULL," +
                "`FileMD5` char(32) NOT NULL," +
                "`FilePath` mediumtext NOT NULL," +
                "`Thumbnail` varchar(64) DEFAULT NULL," +
                "`Background` varchar(64) DEFAULT NULL," +
                "`Folder` varchar(64) NOT NULL," +
                "`AudioFile` varchar(64) NOT NULL)",
                "CREATE TABLE IF NOT EXISTS `beatmapsets` (" +
                "`id` int(10) NOT NULL," +
                "`Folder` varchar(64) NOT NULL" +
                ");"
            ]);
    }

    /// <summary>
    /// Rebuilds the library from disk. It empties both tables and the list, unpacks every pending
    /// .ddz archive, loads every subfolder except Failed, writes all rows in one batch, and finally
    /// sorts the list by title.
    /// </summary>
    public void FullParse()
    {
        ExecuteRange(
            [
                "DELETE FROM `beatmaps`",
                "DELETE FROM `beatmapsets`",
            ]);

        // Get rid of everything from previous instances
        BeatmapSets.Clear();

        // Archives listed in Downloading are skipped so a half-written file isn't unpacked. The
        // rest are extracted and deleted.
        foreach (string file in Directory.GetFiles(MapFolder, "*.ddz"))
            if (!Downloading.Contains(file))
                try
                {
                    string destination = "";
                    // Picks a folder name that doesn't exist yet. For song.ddz it tries song, then
                    // song - 1, song - 2 and so on, counting up until a free name is found.
                    if (!Directory.Exists(Path.Combine([Path.Combine(MapFolder, Path.GetFileNameWithoutExtension(file))])))
                    {
                        destination = Path.GetFileNameWithoutExtension(file);
                    }
                    else
                    {
                        bool b = false;
                        int i = 1;
                        while (!b)
                            if (!Directory.Exists(Path.Combine([Path.Combine(MapFolder, Path.GetFileNameWithoutExtension(file) + $" - {i}")])))
                            {
                                destination = Path.GetFileNameWithoutExtension(file) + $" - {i}";
                                b = true;
                            }
                            else
                                i++;
                    }

                    // The archive is deleted only after extraction succeeds. If extraction throws,
                    // the catch below moves it aside instead.
                    System.IO.Compression.ZipFile.ExtractToDirectory(file, Path.Combine(MapFolder, destination));
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    // Moves a failed archive into Maps/Failed. If the move throws an IOException,
                    // such as when a file of that name is already there, the archive is deleted so
                    // the next parse won't meet it again.
                    Overlays.ShowMessage(Strings.System.MapManagerStrings.MapParsingError(Path.GetFileName(file)), Colour4.Red, source: NotificationSource.System);
                    Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath!, "Maps", "Failed"));
                    try
                    {
                        File.Move(file, Path.Combine(PlatformProvider.GamePath!, "Maps", "Failed", Path.GetFileName(file)));
                    }
                    catch (IOException)
                    {
                        File.Delete(file);
                    }
                    Logger.Error(ex, $"While parsing file \"{file}\"");
                }

        foreach (string folder in Directory.GetDirectories(MapFolder))
        {
            // The Failed folder holds rejected archives rather than a set, so it is never loaded.
            if (folder.StartsWith(Path.Combine(PlatformProvider.GamePath, "Maps", "Failed")))
                continue;

            // Load returns null for a folder with no chart files or none that parse, and such
            // folders are left out of the list.
            BeatmapSet? set = Load(folder);
            if (set != null)
                BeatmapSets.Add(set);
        }

        // Inserts every set's rows in one call. The tables were emptied above, so no delete pass
        // is needed.
        RePopulateDbFromMemory();

        // Assigns a new sorted list, so anything holding the old list keeps the unsorted load
        // order.
        BeatmapSets = BeatmapSets.OrderBy(s => s.Title).ToList();
    }

    /// <summary>
    /// Deletes the set's old rows by folder and by each chart's MD5 before inserting. Storing the
    /// same set twice therefore leaves one copy of its rows.
    /// </summary>
    public void StoreBeatmapSetInDB(BeatmapSet set)
    {
        RemoveMapFromDB(set);
        ExecuteRange(DbRows(set));
    }

    /// <summary>
    /// The set's row in beatmapsets and one row per chart in beatmaps.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, Dictionary<string, object?>>> DbRows(BeatmapSet set) =>
        set.Beatmaps.Select(map => new KeyValuePair<string, Dictionary<string, object?>>(
            "INSERT INTO beatmaps VALUES (@id, @setId, @diffName, @artist, @title, @mapper, @md5, @filePath, @thumbnail, @background, @folder, @audioFile);", new()
            {
                { "id", map.BeatmapId },
                { "setId", map.BeatmapSetId },
                { "diffName", map.DifficultyName },
                { "artist", map.Artist },
                { "title", map.Title },
                { "mapper", map.Creator },
                { "md5", map.BeatmapMD5 },
                { "filePath", Path.Combine(set.SetPath, map.File) },
                { "thumbnail", (object?)map.ThumbnailFile ?? DBNull.Value },
                { "background", (object?)map.BackgroundFile ?? DBNull.Value },
                { "folder", set.SetPath },
                { "audioFile", map.AudioFile }
            })).Prepend(new("INSERT INTO beatmapsets VALUES (@id, @folder);", new()
            {
                { "id", set.SetID },
                { "folder", set.SetPath }
            }));

    /// <summary>
    /// Refuses to remove the last remaining set, because the steps below pick BeatmapSets.First()
    /// as the replacement. Otherwise the folder is soft-deleted, and the set is dropped from the
    /// list and the database.
    /// </summary>
    internal void Delete(BeatmapSet attach)
    {
        if (BeatmapSets.Count <= 1)
        {
            Overlays.ShowAlert(Strings.System.MapManagerStrings.DeleteOnlyMapError, 5000, NotificationType.Error);
            return;
        }
        // Move entire directory to deleted folder
        IOUtils.SoftDeleteFile(attach.SetPath);
        BeatmapSets.Remove(attach);
        RemoveMapFromDB(attach);

        // On song selection the list is reloaded, and the first set is selected if the deleted one
        // was current. On any other screen, if audio is running, playback restarts on the first
        // set even when another set was playing.
        if (GameBase.ScreenManager.CurrentScreen is SongSelection screen)
        {
            screen.ReloadSongs();

            if (CurrentSet == attach)
                screen.SetMapset(BeatmapSets.First());
        }
        else
        {
            if (AudioManager.IsRunning)
                AudioManager.StartSong(BeatmapSets.First(), force: true);
        }
    }

    /// <summary>
    /// Raised by the CurrentSet setter only when the selected set actually changes, after the new
    /// value has been stored.
    /// </summary>
    public event Action<BeatmapSet>? OnBeatmapSetChanged;

    private BeatmapSet? _currentSet;

    private Beatmap? _currentDiff;

    /// <summary>
    /// Several methods replace this list instead of editing it. Code holding a reference to an
    /// older list won't see later additions or sorting.
    /// </summary>
    public List<BeatmapSet> BeatmapSets { get; set; } = [];

    /// <summary>
    /// If the set reports it isn't loaded, its folder is parsed first. Assigning the set that is
    /// already current still parses when needed, but raises no event.
    /// </summary>
    public BeatmapSet? CurrentSet
    {
        get => _currentSet;

        set
        {
            if (!value.Loaded)
                ParseBeatmap(value, PlatformProvider);

            if (_currentSet != value)
            {
                _currentSet = value;
                OnBeatmapSetChanged?.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Parses the chart's set if needed. It then stores the chart found by MD5 among the loaded
    /// sets rather than the object passed in, so a freshly parsed instance is used. The result is
    /// null if no set in BeatmapSets holds that MD5. Plugins are notified on every assignment.
    /// </summary>
    public Beatmap? CurrentDiff
    {
        get => _currentDiff;
        set
        {
            if (!value.Loaded)
                ParseBeatmap(value.Set, PlatformProvider);

            _currentDiff = GetBeatmapByMD5(value.BeatmapMD5);
            PluginManager.SdkInvoke(sdk => sdk.OnBeatmapChanged);
        }
    }

    /// <summary>
    /// Holds the sanitized file names of archives being downloaded; ParseNewDDZ skips matching
    /// files. UpdatingSets holds the ids of sets with an UpdateSet in progress.
    /// </summary>
    public List<string> Downloading { get; set; } = [];
    public List<long> UpdatingSets { get; set; } = [];

    public void LoadMaps()
    {
    }

    /// <summary>
    /// Re-reads every chart file in the set's folder, replacing its Beatmaps list.
    /// </summary>
    public void ReadEntireMap(BeatmapSet set)
    {
        ParseBeatmap(set, PlatformProvider);
    }
    /// <summary>
    /// Fills in only the audio file. CreateNewBeatmap attaches the result to a set.
    /// </summary>
    public Beatmap GetNewBeatmap(string audioFile)
    {
        return new Beatmap()
        {
            AudioFile = audioFile,
        };
    }

    /// <summary>
    /// Builds one batch of deletes. The set row is matched by folder, and chart rows by the MD5 of
    /// each chart listed in set.Beatmaps at the time of the call.
    /// </summary>
    public void RemoveMapFromDB(BeatmapSet set)
    {
        var transaction = new List<KeyValuePair<string, Dictionary<string, object?>>>()
        {
            new("DELETE FROM beatmapsets where Folder = @folder;", new()
            {
                { "folder", set.SetPath }
            })
        };

        foreach (var map in set.Beatmaps)
        {
            transaction.Add(
            new KeyValuePair<string, Dictionary<string, object?>>("DELETE FROM beatmaps where FileMD5 = @md5;", new()
            {
                { "md5", map.BeatmapMD5 }
            })
            );
        }

        ExecuteRange(transaction);
    }
    /// <summary>
    /// Multiplies the number of set rows with that id by the number of chart rows with that SetID,
    /// so the result is above zero only when both exist. For example, 1 set row and 3 chart rows
    /// give 3, while a set row with no charts gives 0.
    /// </summary>
    protected bool MapExistInDb(long id)
    {
        var row = Fetch(
            "SELECT (SELECT count(*) FROM beatmapsets where id = @id) * (SELECT count(*) FROM beatmaps where SetID = @id) c;",
            new Dictionary<string, object?>()
            {
                {"id", id.ToString() }
            });

        return (long)row["c"]! > 0;
    }

    /// <summary>
    /// Inserts rows for every loaded set without deleting first, so it expects empty tables, as
    /// FullParse leaves them.
    /// </summary>
    protected void RePopulateDbFromMemory() => ExecuteRange(BeatmapSets.SelectMany(DbRows).ToList());

    /// <summary>
    /// Bands are half-open. 1.99 is easy, 2 to 4.99 is normal, 5 to 6.99 is hard, and 7 or more is
    /// insane. Negative values fall in easy.
    /// </summary>
    public Colour4 GetDiffColour(double diff)
    {
        return diff switch
        {
            < 2 => GameColors.DifficultyEasy,
            < 5 => GameColors.DifficultyNormal,
            < 7 => GameColors.DifficultyHard,
            _ => GameColors.DifficultyInsane
        };
    }

    /// <summary>
    /// Linear search over all charts of all loaded sets. If two charts share an MD5, the first in
    /// list order wins; the same holds for the id lookup below.
    /// </summary>
    public Beatmap? GetBeatmapByMD5(string md5)
    {
        return BeatmapSets.SelectMany(set => set.Beatmaps).FirstOrDefault(map => map.BeatmapMD5 == md5);
    }

    public Beatmap? GetBeatmapByID(long id)
    {
        return BeatmapSets.SelectMany(set => set.Beatmaps).FirstOrDefault(map => map.BeatmapId == id);
    }

    /// <summary>
    /// Returns the first set with that id, or null if none has it.
    /// </summary>
    public BeatmapSet? GetSetByID(long id)
    {
        return BeatmapSets.FirstOrDefault(set => set.SetID == id);
    }

    /// <summary>
    /// Compares SetPath as an exact string, so the same folder written as a relative and as an
    /// absolute path won't match.
    /// </summary>
    public BeatmapSet? GetSetByFolder(string folder)
    {
        return BeatmapSets.FirstOrDefault(set => set.SetPath == folder);
    }

    /// <summary>
    /// Fetches a JSON list of entries with name and id and shows a progress task, posted to the
    /// update thread through the Scheduler. It then downloads each map in turn on a new thread,
    /// which keeps the blocking DownloadMap calls off the update thread.
    /// </summary>
    public void GetMapBundle()
    {
        DeltaWebRequest req = new(HttpMethod.Get, "https://gateway.example/bm/bundle");

        req.PerformDelegate(() =>
        {
            var resp = req.GetString();
            var files = JsonConvert.DeserializeObject<List<Dictionary<string, object?>>>(resp)!;
            NorlaRixTask tsk = new("Downloading map bundle", Color4.Yellow, NotificationSource.Server, files.Count);

            Scheduler.Add(() =>
            {
                Modules.NotifCenter.StoreTask(tsk);
            });
            Thread th = new(() =>
            {
                foreach (var f in files)
                {
                    DownloadMap(f["name"]!.ToString()!, int.Parse(f["id"]!.ToString()!));
                    // Progress counts finished entries: with 4 entries the task reads 1, 2, 3, 4.
                    // A failed download shows its own message and returns, so the loop moves on.
                    tsk.SetProgress(files.IndexOf(f!) + 1);
                }

                tsk.Complete();
                Overlays.ShowMessage("Bundle has been Downloaded", Color4.LimeGreen, source: NotificationSource.System);
            });
            th.Start();
        }, Scheduler);
    }

    /// <summary>
    /// Runs synchronously although it returns a Task. It waits for the download, parses new
    /// archives, looks up the set by id, and returns an already completed Task; a caller on the
    /// update thread blocks for the whole download. On failure the result is null.
    /// </summary>
    public Task<BeatmapSet> DownloadMap(string name, long id, bool notifySuccess = true)
    {
        NorlaRixTask tsk = new(Strings.System.MapManagerStrings.DownloadingMap(name), Color4.Orange, NotificationSource.Server);

        // The sanitized name is used both as the file name in Maps and as the entry added to
        // Downloading.
        name = IOUtils.SanitizeFileName(name);

        Downloading.Add(name);

        Scheduler.Add(() => { Modules.NotifCenter.StoreTask(tsk); });

        if (File.Exists(Path.Combine(MapFolder, name)))
            File.Delete(Path.Combine(MapFolder, name));

        try
        {
            // Wait wraps any exception from the download in an AggregateException, which the catch
            // below handles. That includes a non-success status raised by EnsureSuccessStatusCode.
            DownloadFileWithProgressAsync(id, MapFolder, name, tsk).Wait(); //We need to wait here
        }
        catch (AggregateException)
        {
            // A network error or a refused download ends the task with a message, and no set is added.
            tsk.Complete();
            Downloading.Remove(name);
            Overlays.ShowMessage(Strings.System.MapManagerStrings.CannotBeDownloaded, Color4.Red, source: NotificationSource.System);
            return Task.FromResult<BeatmapSet>(null!);
        }
        tsk.Complete();
        Downloading.Remove(name);
        // The name is removed from Downloading before ParseNewDDZ, so the finished archive is no
        // longer skipped. The same parse also unpacks any other whole archives waiting in Maps.
        ParseNewDDZ();

        if (notifySuccess)
            Overlays.ShowMessage(Strings.System.MapManagerStrings.MapDownloaded(name), Colour4.Lime, 2000,
                source: NotificationSource.System);
        if (GameBase.ScreenManager.CurrentScreen is SongSelection screen) screen.ReloadSongs();

        // Null when no loaded set has this SetID after parsing, for example when the archive held
        // no chart that parsed.
        return Task.FromResult(GetSetByID(id)!);
    }

    /// <summary>
    /// Streams the response body to mapFolder/name in 4096-byte chunks. It reads headers first so
    /// the body isn't buffered in memory. A non-success status throws before the file is created.
    /// </summary>
    public async Task DownloadFileWithProgressAsync(long id, string mapFolder, string name, NorlaRixTask? task)
    {
        var url = ApiUris.DownloadBeatmap(id);
        var filePath = Path.Combine(mapFolder, name);

        using (var httpClient = new HttpClient())
        {
            using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                // -1 marks a response without Content-Length; progress is then not reported, and
                // neither is it when task is null.
                var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                var canReportProgress = totalBytes != -1 && task != null;

                var totalBytesRead = 0L;
                var buffer = new byte[4096];
                var isMoreToRead = true;

                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                {
                    do
                    {
                        var readBytes = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        // A zero-byte read marks the end of the stream. The continue jumps to the
                        // loop test, which now ends the loop.
                        if (readBytes == 0)
                        {
                            isMoreToRead = false;
                            continue;
                        }

                        await fileStream.WriteAsync(buffer, 0, readBytes);
                        totalBytesRead += readBytes;

                        if (canReportProgress)
                        {
                            // Progress here is a 0–1 fraction: 1,048,576 of 4,194,304 bytes gives
                            // 0.25. Other callers pass step counts to SetProgress instead.
                            float progress = (float)totalBytesRead / totalBytes;
                            task.SetProgress(progress);
                        }
                    } while (isMoreToRead);
                }
            }
        }
    }

    /// <summary>
    /// With updateLocal and no chart still marked ToCheck, the answer comes from stored statuses
    /// without a request. It is NotPublished if every BeatmapId is zero or less (also for an empty
    /// list), UpToDate if every chart is UpToDate, and NeedsUpdate otherwise. For example, ids 12
    /// and 13 with statuses UpToDate and NeedsUpdate give NeedsUpdate.
    /// </summary>
    public async Task<MapStatus> VerifySetIntegrity(BeatmapSet set, bool updateLocal = false)
    {
        if (updateLocal)
            if (set.Beatmaps.All(s => s.Status != MapStatus.ToCheck))
                return set.Beatmaps.All(s => s.BeatmapId <= 0) ? MapStatus.NotPublished : set.Beatmaps.All(s
                    => s.Status == MapStatus.UpToDate) ? MapStatus.UpToDate : MapStatus.NeedsUpdate;

        DeltaWebRequest webRequest = new(HttpMethod.Get, ApiUris.BeatmapSetAssets(set.SetID));
        await webRequest.AsyncPerform();

        // A failed request returns ToCheck so the check can be tried again. An empty asset list
        // means the server has no files for this set.
        if (!webRequest.Response!.IsSuccessStatusCode)
            return MapStatus.ToCheck;

        BeatmapAsset[] data = await webRequest.GetJson<BeatmapAsset[]>();

        if (data.Length == 0)
            return MapStatus.NotPublished;

        // Stops at the first listed file that is missing locally or whose MD5 differs. Local files
        // absent from the server's list are not considered.
        foreach (BeatmapAsset aset in data)
        {
            string path = Path.Combine(set.SetPath, aset.FilePath);
            if (!File.Exists(path))
                return MapStatus.NeedsUpdate;
            if (!string.Equals(CryptographyUtils.GetFileMD5Hash(path), aset.FileMD5,
                    StringComparison.InvariantCultureIgnoreCase)) // We ignore Case because API returns lower case
                return MapStatus.NeedsUpdate;
        }

        return MapStatus.UpToDate;
    }
    /// <summary>
    /// Replaces the set's files with the server's copies. UpdatingSets turns away a second update
    /// of the same set id while one runs; each return after the id is added removes it again.
    /// </summary>
    public async Task<bool> UpdateSet(BeatmapSet set, NorlaRixTask? task = null)
    {
        if (UpdatingSets.Contains(set.SetID))
            return false;

        UpdatingSets.Add(set.SetID);

        //Checks for map existance
        DeltaWebRequest webRequest = new(HttpMethod.Get, ApiUris.BeatmapSetAssets(set.SetID));
        await webRequest.AsyncPerform();

        if (!webRequest.Response!.IsSuccessStatusCode)
        {
            UpdatingSets.Remove(set.SetID);
            return false;
        }

        BeatmapAsset[] data = await webRequest.GetJson<BeatmapAsset[]>();

        if (data.Length == 0)
        {
            UpdatingSets.Remove(set.SetID);

            return false;
        }

        // Deletes all chart files first, so every .map.json and .dd asset in the list is
        // downloaded afresh. Other files are kept and fetched only when missing or when their MD5
        // differs.
        foreach (string file in Directory.EnumerateFiles(set.SetPath, "*.map.json").Concat(Directory.EnumerateFiles(set.SetPath, "*.dd")))
            File.Delete(file);

        //Updating Map

        if (task is not null)
            task.Total = data.Length;
        List<Beatmap> maps = [];

        HttpClient downloadClient = new();

        foreach (BeatmapAsset asset in data)
        {
            // Step number is the asset's position plus one, shown with its file path.
            task?.SetProgress(data.IndexOf(asset) + 1, asset.FilePath);

            string file = Path.Combine(set.SetPath, asset.FilePath);

            if (!File.Exists(file))
            {
                await using Stream s = await downloadClient.GetStreamAsync(ApiUris.GetBeatmapAsset(asset.ID));
                await using FileStream fs = new(file, FileMode.Create);
                await s.CopyToAsync(fs);
            }
            else if (CryptographyUtils.GetFileMD5Hash(file) != asset.FileMD5)
            {
                await using Stream s = await downloadClient.GetStreamAsync(ApiUris.GetBeatmapAsset(asset.ID));
                await using FileStream fs = new(file, FileMode.Create);
                await s.CopyToAsync(fs);
            }
            else
                continue;


            // Only .map.json charts are read into the new list. Downloaded .dd files and other
            // assets are only written to disk.
            if (!asset.FilePath.EndsWith(".map.json"))
                continue;

            Beatmap m = JsonConvert.DeserializeObject<Beatmap>(File.ReadAllText(file))!;

            m.Set = set;
            // The MD5 comes from the server's asset list rather than from hashing the saved file.
            m.BeatmapMD5 = asset.FileMD5;

            maps.Add(m);
        }

        // The old chart objects are dropped here.
        set.Beatmaps = maps;

        // A set whose new files hold no V1 chart (only legacy .dd difficulties) is read again from its folder.
        if (set.Beatmaps.Count == 0)
            ParseBeatmap(set, PlatformProvider);

        task?.Complete();
        UpdatingSets.Remove(set.SetID);
        // When this set is current, the first new chart is selected so CurrentDiff doesn't keep an
        // object from the replaced list.
        if (CurrentSet == set)
            CurrentDiff = set.Beatmaps.FirstOrDefault();

        return true;

    }

    /// <summary>
    /// Zips the set folder into SubmitCache/&lt;SetID&gt;.ddz and posts it with the set id on an
    /// authenticated request. On success it writes the returned id to the first chart and calls
    /// UpdateSet to fetch the server's copies. The task shows steps 0 (preparing), 1 (uploading)
    /// and 3 (updating signatures).
    /// </summary>
    public async Task<bool> Submit(BeatmapSet set)
    {
        if (IsSubmitting)
        {
            Overlays.ShowMessage(Strings.System.MapManagerStrings.MapUploadInProgressError, Colour4.Orange, source: NotificationSource.System);
            return false;
        }

        if (!OnlineClient.ClientLiveConnected)
        {
            Overlays.ShowMessage(Strings.System.MapManagerStrings.MapUploadLoginError, Colour4.Orange, source: NotificationSource.System);
            return false;
        }

        IsSubmitting = true;

        NorlaRixTask tsk = new(Strings.System.MapManagerStrings.MapUploadInProgress(set.Title + " - " + set.Artist), GameColors.Secondary, NotificationSource.System, 3);
        Modules.NotifCenter.StoreTask(tsk);
        Modules.OpenModule(Modules.NotifCenter);
        tsk.SetProgress(0, Strings.System.MapManagerStrings.PreparingMapUpload);

        Dictionary<string, string> values = new()
        {
            { "id", set.SetID.ToString() }
        };

        try
        {
            Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath!, "SubmitCache"));

            string path = Path.Combine(PlatformProvider.GamePath!, "SubmitCache", $"{set.SetID}.ddz");
            if (File.Exists(path))
                File.Delete(path);

            System.IO.Compression.ZipFile.CreateFromDirectory(set.SetPath, path);
            using var ddzfs = File.OpenRead(path);
            ddzfs.Seek(0, SeekOrigin.Begin);

            // Copies the archive into memory so the file can be closed before the long upload; the
            // MemoryStream becomes the request body.
            var ms = new MemoryStream();
            await ddzfs.CopyToAsync(ms);
            ms.Seek(0, SeekOrigin.Begin);

            DeltaWebRequest req = new(HttpMethod.Post, ApiUris.BeatmapSubmit, values);

            await AuthManager.AuthentifyWebRequest(req);

            req.Request!.Content = new StreamContent(ms);
            ddzfs.Close();
            tsk.SetProgress(1, Strings.System.MapManagerStrings.UploadingMapProgress);
            // 120,000 ms, that is two minutes, for the upload.
            req.Timeout = 120_000;
            await req.AsyncPerform();

            if (!req.Response!.IsSuccessStatusCode)
            {
                tsk.Complete();
                string err;
                try
                {
                    var respObj = req.GetJson<ErrorResponse>(true).Result;
                    // The first error key, lowercased, chooses the message; an empty error map or
                    // an unreadable body gives "unknown". A first key of "Locked" becomes "locked"
                    // and shows the locked message.
                    err = (respObj?.Errors?.Count is 0 ? null : respObj?.Errors?.First().Key.ToLowerInvariant()) ?? "unknown";
                }
                catch
                {
                    err = "unknown";
                }
                switch (err.ToLowerInvariant())
                {
                    case "content":
                        Overlays.ShowMessage(Strings.System.MapManagerStrings.UploadErrorContent, Color4.Red,
                            source: NotificationSource.System);
                        break;
                    case "locked":
                        Overlays.ShowMessage(Strings.System.MapManagerStrings.UploadErrorLocked, Color4.Red,
                            source: NotificationSource.System);
                        break;
                    default:
                        Overlays.ShowMessage(Strings.System.MapManagerStrings.UploadErrorUnknown, Color4.Red,
                            source: NotificationSource.System);
                        break;
                }

                IsSubmitting = false;
                if (File.Exists(path)) File.Delete(path);
                return false;
            }

            Dictionary<string, object> response = await req.GetJson<Dictionary<string, object>>();


            // Json.NET reads a JSON integer inside Dictionary<string, object> as a long, which is
            // what this cast expects.
            long setID = (long)response["id"];
            tsk.SetProgress(3, "Updating Signatures");
            // The server's set id is written to the first chart before UpdateSet runs; UpdateSet's
            // requests use set.SetID.
            set.Beatmaps[0].BeatmapSetId = setID;
            await UpdateSet(set);

            tsk.Complete();
            Overlays.ShowMessage(Strings.System.MapManagerStrings.MapUploadSuccess, Colour4.LimeGreen,
                source: NotificationSource.System);

            IsSubmitting = false;

            if (File.Exists(path)) File.Delete(path);

            return true;
        }

        catch (Exception ex)
        {
            // Any exception from zipping, copying or the request ends here. The flag is cleared so
            // a later submit is allowed.
            Overlays.ShowMessage(Strings.System.MapManagerStrings.UploadErrorUnknown, Colour4.Red, source: NotificationSource.System);
            tsk?.Complete();
            IsSubmitting = false;
            Logger.Error(ex, "during map Submitting");
        }

        return false;
    }

    // Downloads end on their own threads: one parse runs at a time, so each archive is unpacked and stored once.
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void ParseNewDDZ()
    {
        // Scans only the Maps folder under the game path. Each archive not in Downloading is
        // unpacked to a free folder, loaded, appended to the list, stored in the database, and the
        // list is sorted again.
        foreach (string file in Directory.GetFiles(Path.Combine(PlatformProvider.GamePath!, "Maps"), "*.ddz"))
        {
            // An archive that is still being downloaded is parsed by its own download once it is whole.
            if (Downloading.Contains(Path.GetFileName(file)))
                continue;
            try
            {

                string destination = "";
                // Same free-name search as in FullParse: song, then song - 1, song - 2 and so on.
                if (!Directory.Exists(Path.Combine(new[] { Path.Combine(PlatformProvider.GamePath!, "Maps", Path.GetFileNameWithoutExtension(file)) })))
                {
                    destination = Path.GetFileNameWithoutExtension(file);
                }
                else
                {
                    bool b = false;
                    int i = 1;
                    while (!b)
                        if (!Directory.Exists(Path.Combine(new[] { Path.Combine(PlatformProvider.GamePath!, "Maps", Path.GetFileNameWithoutExtension(file) + $" - {i}") })))
                        {
                            destination = Path.GetFileNameWithoutExtension(file) + $" - {i}";
                            b = true;
                        }
                        else
                            i++;
                }

                System.IO.Compression.ZipFile.ExtractToDirectory(file, Path.Combine(PlatformProvider.GamePath!, "Maps", destination));
                File.Delete(file);

                BeatmapSet? set = Load(Path.Combine(PlatformProvider.GamePath!, "Maps", destination));

                if (set is not null)
                {
                    // A new list, as the update thread may be reading the current one while a download parses.
                    BeatmapSets = [.. BeatmapSets, set];
                    // Stale rows for the same folder are deleted before the insert.
                    StoreBeatmapSetInDB(set);
                }

                // Somehow, on windows, this needs to be done every time to not get an exception.
                BeatmapSets = BeatmapSets.OrderBy(s => s.Title).ToList();
            }
            catch (InvalidDataException)
            {
                // Reached when ZipFile finds the archive isn't a valid zip. Any other exception
                // propagates to the caller, such as DownloadMap, and leaves the archive in Maps. A
                // failed move falls back to deleting the file.
                Overlays.ShowMessage(Strings.System.MapManagerStrings.CouldNotParseMap(Path.GetFileName(file)), Color4.Red,
                    source: NotificationSource.System);
                Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath!, "Maps", "Failed"));
                try
                {
                    File.Move(file, Path.Combine(PlatformProvider.GamePath!, "Maps", "Failed", Path.GetFileName(file)));
                }
                catch
                {
                    File.Delete(file);
                }
            }


        }
    }

    /// <summary>
    /// Reads every .dd and .map.json file in the set folder into new Beatmap objects, clearing the
    /// old list first. When both Hard.dd and Hard.map.json exist, only the .map.json is read:
    /// v[..^9] strips the nine characters of ".map.json", giving "Hard", which names the .dd to
    /// drop.
    /// </summary>
    public static void ParseBeatmap(BeatmapSet beatmapSet, IPlatformProvider provider)
    {
        beatmapSet.Beatmaps.Clear();

        DirectoryInfo dir = new(beatmapSet.SetPath);

        List<FileInfo> files = [];

        // Collects the .dd files first, then the .map.json files; the order doesn't matter, as the
        // list is sorted at the end.
        files = new[] { "*.dd", "*.map.json" }.Aggregate(files, (current, ext) => current.Concat(dir.GetFiles(ext)).ToList());

        List<string> beatmaps = files.Select(s => s.Name).ToList();

        foreach (string v in files.Select(s => s.Name))
        {
            if (!v.EndsWith(".map.json"))
                continue;

            if (!beatmaps.Contains(v[..^9] + ".dd"))
                continue;

            beatmaps.Remove(v[..^9] + ".dd");
        }

        foreach (string? diff in beatmaps)
        {
            try
            {
                string json = File.ReadAllText(Path.Combine(dir.FullName, diff));

                // .dd files hold the legacy format and are converted with UpFromLegacy. The MD5
                // stored below is that of the file bytes on disk.
                Beatmap beatmap = diff.EndsWith(".dd")
                    ? BeatmapParser.Deserialize<CommonBeatmap>(json)!.UpFromLegacy()

                    : JsonConvert.DeserializeObject<Beatmap>(json)!;

                beatmap.Loaded = true;
                beatmap.Set = beatmapSet;
                beatmap.BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(Path.Combine(dir.FullName, diff));
                beatmap.File = diff;

                beatmapSet.Beatmaps.Add(beatmap);
            }
            catch (Exception ex)
            {
                // A file that can't be read or parsed is logged and skipped, so a set may end up
                // with fewer charts or none.
                Logger.Log(ex.ToString(), LoggingTarget.Database, LogLevel.Error);
                Logger.Log(
                    $"Map \"{diff}\" can't be loaded, the file is corrupt or has been incorrectly modified.",
                    LoggingTarget.Database,
                    level: LogLevel.Error);
            }
        }

        // Sorted by DiffRating, lowest first.
        beatmapSet.Beatmaps = beatmapSet.Beatmaps.OrderBy(s => s.DiffRating).ToList();
    }

    /// <summary>
    /// Path.Combine discards earlier parts when a later one is rooted, so path may be a folder name
    /// under Maps or an absolute path; both callers here pass absolute paths. A folder that doesn't
    /// exist throws NullReferenceException. The result is null when the folder has no chart files
    /// or none of them parse.
    /// </summary>
    public BeatmapSet? Load(string? path = null)
    {
        if (!Directory.Exists(Path.Combine(PlatformProvider.GamePath!, "Maps", path)))
            throw new NullReferenceException($"Tried to access unexisting map");
        BeatmapSet set = new()
        {
            SetPath = Path.Combine("Maps", path)
        };

        if (Directory.GetFiles(set.SetPath, "*.dd").Length <= 0 && Directory.GetFiles(set.SetPath, "*.map.json").Length <= 0)
        {
            return null;
        }
        ParseBeatmap(set, PlatformProvider);

        return set.Beatmaps.Count > 0 ? set : null;
    }

    /// <summary>
    /// Builds an unsaved set with one empty chart for the given audio file. Nothing is written to
    /// disk, to the list or to the database.
    /// </summary>
    public BeatmapSet CreateNewBeatmap(string path, string audioFile)
    {
        if (!Directory.Exists(path))
            throw new NullReferenceException($"Tried to access unexisting map");
        BeatmapSet set = new();
        var diff = GetNewBeatmap(audioFile);
        diff.Set = set;
        set.Beatmaps.Add(diff);
        set.SetPath = path;
        return set;
    }

    /// <summary>
    /// The chart must belong to the set and can't be its last one. Its file is soft-deleted, but
    /// the set's database rows are not changed here.
    /// </summary>
    public void DeleteBeatmap(BeatmapSet beatmapSet, Beatmap attach)
    {
        if (!beatmapSet.Beatmaps.Contains(attach))
            throw new InvalidOperationException("Please delete only from parent map");
        if (beatmapSet.Beatmaps.Count <= 1)
            throw new InvalidOperationException("Can't delete the last difficulty, use MapManager.Delete(BeatmapSet)");
        if (!(beatmapSet.Beatmaps.Contains(attach)))
            throw new InvalidOperationException("Please delete only from parent map");

        beatmapSet.Beatmaps.Remove(attach);
        IOUtils.SoftDeleteFile(Path.Combine(beatmapSet.SetPath, attach.File));
    }
}
