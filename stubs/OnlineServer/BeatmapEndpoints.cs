// A stand-in for the game's online server: beatmap sets, their files, scores, news and the update
// feed. A set is stored from a .ddz archive (a zip of a set folder's files, as MapManager.Submit
// sends it); each *.map.json in it is a difficulty, and the server writes the set's id and the
// difficulty's id into that file (beatmap_set_id, beatmap_id), so the game gets them when it
// updates the set from the server.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Performance.Difficulty;

namespace NorlaRix.OnlineServer;

public static class BeatmapEndpoints
{
    private static readonly FileExtensionContentTypeProvider content_types = new();

    public static void Map(WebApplication app)
    {
        // query matches title, artist or creator; sort is updated_at, artist, title, play_count
        // or favourites (the stand-in keeps no favourites: those sets stay in id order).
        app.MapGet("/api/beatmapsets/search", (Store store, string? query, string? sort, string? desc, int? page, int? limit) =>
        {
            lock (store)
            {
                var q = query ?? string.Empty;
                var sets = store.Sets.Where(s => s.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                                                 || s.Artist.Contains(q, StringComparison.OrdinalIgnoreCase)
                                                 || s.Creator.Contains(q, StringComparison.OrdinalIgnoreCase));
                Func<BeatmapSetRecord, IComparable> key = sort switch
                {
                    "updated_at" => s => s.UpdatedAt,
                    "artist" => s => s.Artist,
                    "title" => s => s.Title,
                    "play_count" => s => store.Scores.Count(score => s.Beatmaps.Any(b => b.ID == score.BeatmapID)),
                    _ => s => s.ID
                };
                var ordered = desc == "true" ? sets.OrderByDescending(key).ThenByDescending(s => s.ID) : sets.OrderBy(key).ThenBy(s => s.ID);
                int size = Math.Clamp(limit ?? 25, 1, 100);
                return Json.Ok(ordered.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList());
            }
        });

        app.MapGet("/api/beatmapsets/{id:long}", (long id, Store store) =>
        {
            lock (store)
            {
                var set = store.Sets.Find(s => s.ID == id);
                return set == null ? Results.NotFound() : Json.Ok(set);
            }
        });

        // A set the server does not have has no files: the game takes that as not published.
        app.MapGet("/api/beatmapsets/{id:long}/assets", (long id, Store store) =>
        {
            lock (store)
                return Json.Ok(store.Sets.Find(s => s.ID == id)?.Assets ?? []);
        });

        app.MapGet("/api/beatmapsets/{id:long}/download", (long id, Store store) =>
        {
            lock (store)
            {
                var set = store.Sets.Find(s => s.ID == id);
                if (set == null)
                    return Results.NotFound();

                using var memory = new MemoryStream();
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (var asset in set.Assets)
                    {
                        using var entry = zip.CreateEntry(asset.FilePath).Open();
                        entry.Write(asset.Content);
                    }
                }

                return Results.File(memory.ToArray(), "application/octet-stream", $"{set.ID}.ddz");
            }
        });

        // ?id= the set to update (0 or less for a new set); the body is the .ddz archive.
        app.MapPost("/api/beatmapsets", async (HttpContext context, Store store, long? id) =>
        {
            var caller = Json.Caller(context)!;
            var archive = await Json.ReadBytes(context.Request);
            lock (store)
            {
                BeatmapSetRecord? existing = null;
                if (id > 0)
                {
                    existing = store.Sets.Find(s => s.ID == id);
                    if (existing == null)
                        return Json.Error(404, "not_found", "There is no set with this id.");
                    if (existing.UserID != caller && !store.User(caller)!.Permissions.Contains("MANAGE_BEATMAPS"))
                        return Json.Error(403, "locked", "This set belongs to another user.");
                }

                var set = Import(store, archive, caller, existing);
                return set == null ? Json.Error(400, "content", "The archive holds no readable *.map.json.") : Json.Ok(set);
            }
        }).RequireAuthorization();

        app.MapGet("/api/assets/{id:long}", (long id, Store store) =>
        {
            lock (store)
            {
                var asset = store.Sets.SelectMany(s => s.Assets).FirstOrDefault(a => a.ID == id);
                if (asset == null)
                    return Results.NotFound();
                return Results.File(asset.Content, content_types.TryGetContentType(asset.FilePath, out var type) ? type : "application/octet-stream");
            }
        });

        app.MapGet("/api/beatmaps/{id:long}", (long id, Store store) =>
        {
            lock (store)
            {
                var beatmap = Beatmap(store, id);
                return beatmap == null ? Results.NotFound() : Json.Ok(beatmap);
            }
        });

        // The leaderboard: each user's best completed play, best first.
        app.MapGet("/api/beatmaps/{id:long}/scores", (long id, Store store) =>
        {
            lock (store)
            {
                if (Beatmap(store, id) == null)
                    return Results.NotFound();
                return Json.Ok(store.Scores.Where(s => s.BeatmapID == id && s.Status == 2)
                                    .GroupBy(s => s.UserID)
                                    .Select(g => g.OrderByDescending(s => s.ScoreValue).ThenBy(s => s.CreatedAt).First())
                                    .OrderByDescending(s => s.ScoreValue).ThenBy(s => s.CreatedAt)
                                    .Take(50).ToList());
            }
        });

        // The body of ScoreManager.Submit. Its status is the game's ScoreStatus (1 completed,
        // -1 failed, -2 quitted), stored as 2, 1 and 0.
        app.MapPost("/api/scores", async (HttpContext context, Store store) =>
        {
            var caller = Json.Caller(context)!;
            var body = await Json.Read(context.Request);
            if (body == null)
                return Json.Error(400, "arguments", "A JSON body is required.");

            ScoreRecord score;
            string? md5;
            try
            {
                var status = (int?)body["status"] switch { 1 => 2, -1 => 1, -2 => 0, _ => (int?)null };
                if (status == null)
                    return Json.Error(400, "status", "status is 1 (completed), -1 (failed) or -2 (quitted).");

                md5 = (string?)body["beatmap_md5"];
                var replay = (string?)body["replay"];
                score = new ScoreRecord
                {
                    BeatmapID = (long?)body["beatmap_id"] ?? 0,
                    ScoreValue = (long?)body["score"] ?? 0,
                    Accuracy = (float?)body["accuracy"] ?? 0,
                    MaxCombo = (int?)body["max_combo"] ?? 0,
                    FullCombo = (bool?)body["full_combo"] ?? false,
                    Mods = (int?)body["mods"] ?? 0,
                    CountFlawless = (int?)body["count_flawless"] ?? 0,
                    CountPerfect = (int?)body["count_perfect"] ?? 0,
                    CountGreat = (int?)body["count_great"] ?? 0,
                    CountFair = (int?)body["count_fair"] ?? 0,
                    CountPoor = (int?)body["count_poor"] ?? 0,
                    CountMiss = (int?)body["count_miss"] ?? 0,
                    Status = status.Value,
                    CreatedAt = DateTime.UtcNow,
                    Replay = string.IsNullOrEmpty(replay) ? null : Convert.FromBase64String(replay)
                };
            }
            catch (Exception e) when (e is FormatException or ArgumentException or InvalidCastException or OverflowException)
            {
                return Json.Error(400, "arguments", "A field has the wrong type.");
            }

            lock (store)
            {
                var beatmap = Beatmap(store, score.BeatmapID);
                if (beatmap == null)
                    return Json.Error(404, "beatmap", "There is no beatmap with this id.");
                if (!string.Equals(beatmap.MD5, md5, StringComparison.OrdinalIgnoreCase))
                    return Json.Error(400, "beatmap_md5", "The beatmap file differs from the published one.");

                var user = store.User(caller)!;
                score.ID = store.NextScoreId();
                score.UserID = user.ID;
                score.UserName = user.Name;
                store.Scores.Add(score);
                return Json.Ok(score);
            }
        }).RequireAuthorization();

        app.MapGet("/api/scores/{id:long}/download", (long id, Store store) =>
        {
            lock (store)
            {
                var replay = store.Scores.Find(s => s.ID == id)?.Replay;
                return replay == null ? Results.NotFound() : Results.File(replay, "application/octet-stream", $"{id}.ddr");
            }
        });

        app.MapGet("/api/news", (Store store) =>
        {
            lock (store)
                return Json.Ok(store.News);
        });

        // The newest version on the feed, as plain text; none until one is seeded.
        app.MapGet("/api/client/version", (Store store, string? feed) =>
        {
            lock (store)
                return store.Versions.TryGetValue(feed ?? string.Empty, out var version) ? Results.Text(version) : Results.NotFound();
        });
    }

    private static BeatmapRecord? Beatmap(Store store, long id) => store.Sets.SelectMany(s => s.Beatmaps).FirstOrDefault(b => b.ID == id);

    private static string MD5Of(byte[] content) => Convert.ToHexStringLower(MD5.HashData(content));

    /// <summary>
    /// Stores a .ddz archive as a new set of the owner, or as the new content of an existing set.
    /// A difficulty keeps its id when its file carries one of the set's ids, else it gets a new
    /// one. The set's title, artist, creator, background and thumbnail are those of its easiest
    /// difficulty.
    /// </summary>
    /// <returns>The set, or null when the archive is not a zip or has no readable *.map.json.</returns>
    public static BeatmapSetRecord? Import(Store store, byte[] archive, string ownerId, BeatmapSetRecord? existing)
    {
        var files = new Dictionary<string, byte[]>();
        try
        {
            using var zip = new ZipArchive(new MemoryStream(archive));
            foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
            {
                using var stream = entry.Open();
                using var memory = new MemoryStream();
                stream.CopyTo(memory);
                files[entry.FullName.Replace('\\', '/')] = memory.ToArray();
            }
        }
        catch (InvalidDataException)
        {
            return null;
        }

        long setId = existing?.ID ?? store.NextSetId();
        var calculator = new DifficultyCalculator();
        var difficulties = new List<(BeatmapRecord Record, CommonBeatmap Map)>();

        foreach (var path in files.Keys.Where(p => p.EndsWith(".map.json", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            long id;
            CommonBeatmap map;
            try
            {
                var json = JsonConvert.DeserializeObject<JObject>(new StreamReader(new MemoryStream(files[path])).ReadToEnd(), Json.ReadSettings)!;
                var fileId = (long?)json["beatmap_id"];
                id = existing != null && existing.Beatmaps.Any(b => b.ID == fileId) && difficulties.All(d => d.Record.ID != fileId)
                    ? fileId!.Value
                    : store.NextBeatmapId();
                json["beatmap_id"] = id;
                json["beatmap_set_id"] = setId;
                map = json.ToObject<CommonBeatmap>()!;
                files[path] = Encoding.UTF8.GetBytes(json.ToString(Formatting.Indented));
            }
            catch (Exception e) when (e is JsonException or ArgumentException or InvalidCastException or NullReferenceException)
            {
                return null;
            }

            difficulties.Add((new BeatmapRecord
            {
                ID = id,
                BeatmapSetID = setId,
                DifficultyName = map.DifficultyName,
                DifficultyRating = calculator.CalculateDifficulty(map).Difficulty,
                Sensitivity = map.Sensitivity,
                Health = map.Health,
                Length = map.HitObjects.Select(h => h.StartTime + h.Length).DefaultIfEmpty(0).Max(),
                CountShort = map.HitObjects.Count(h => h.Type == NoteType.Short),
                CountLong = map.HitObjects.Count(h => h.Type == NoteType.Long),
                FilePath = path,
                MD5 = MD5Of(files[path])
            }, map));
        }

        if (difficulties.Count == 0)
            return null;

        var easiest = difficulties.MinBy(d => d.Record.DifficultyRating).Map;
        var assets = files.Select(f => new AssetRecord { ID = store.NextAssetId(), FilePath = f.Key, FileMD5 = MD5Of(f.Value), Content = f.Value }).ToList();

        var set = existing ?? new BeatmapSetRecord { ID = setId, UserID = ownerId };
        set.Title = easiest.Title;
        set.Artist = easiest.Artist;
        set.Creator = easiest.Creator;
        set.BackgroundAssetID = assets.Find(a => a.FilePath == easiest.BackgroundFile)?.ID;
        set.ThumbnailAssetID = assets.Find(a => a.FilePath == easiest.ThumbnailFile)?.ID;
        set.Beatmaps = difficulties.Select(d => d.Record).OrderBy(b => b.DifficultyRating).ToList();
        set.Assets = assets;
        set.UpdatedAt = DateTime.UtcNow;

        if (existing == null)
            store.Sets.Add(set);
        return set;
    }
}
