using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Managers.Database;
using NorlaRix.Game.Managers.Registry.Enums;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Online;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Logging;
using osu.Framework.Screens;

namespace NorlaRix.Game.Managers;

/// <summary>
/// The local scores: the Scores/*.ddr files of the game folder (read at start into Scores), their
/// record in NorlaRix.Scores.db, the ranking screen for one score and the online submission.
/// </summary>
public class ScoreManager : DatabaseManager, IDependencyInjectionCandidate
{
    /// <summary>
    /// Minutes before a submission that could not reach the server is tried again.
    /// </summary>
    private const double RETRY_MINUTES = 1;

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; } = null!;

    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    [Resolved]
    private Registry.Registry Registry { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [Resolved]
    private ScreenStack ScreenStack { get; set; } = null!;

    [Resolved]
    private AuthManager AuthManager { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;

    /// <summary>
    /// Every local score whose beatmap is installed, read fully (with the replay).
    /// </summary>
    public List<Score> Scores { get; } = [];

    /// <summary>
    /// The folder of the local scores.
    /// </summary>
    public string ScorePath => Path.Combine(PlatformProvider.GamePath, "Scores");

    public ScoreManager() : base("NorlaRix.Scores.db")
    {
        Execute(
            "CREATE TABLE IF NOT EXISTS `scores` (" +
            "`Filename` varchar(255) NOT NULL PRIMARY KEY," +
            "`BeatmapMD5` char(32) NOT NULL," +
            "`BeatmapID` int(11) NOT NULL," +
            "`UserID` varchar(64) NOT NULL," +
            "`Username` varchar(45) NOT NULL," +
            "`Score` int(11) NOT NULL," +
            "`Accuracy` double NOT NULL," +
            "`MaxCombo` int(11) NOT NULL," +
            "`FullCombo` tinyint(1) NOT NULL," +
            "`Mods` int(11) NOT NULL," +
            "`Status` int(11) NOT NULL," +
            "`PlayTime` datetime NOT NULL)");
    }

    /// <summary>
    /// Reads every score file of the score folder into Scores. Files that cannot be read, or
    /// whose beatmap is not installed, are left out.
    /// </summary>
    public void ParseScores()
    {
        Scores.Clear();

        foreach (string file in Directory.GetFiles(ScorePath, "*.ddr"))
        {
            var score = ParseScore(file);
            if (score != null)
                Scores.Add(score);
        }
    }

    /// <summary>
    /// Reads one score file.
    /// </summary>
    /// <param name="path">The .ddr file.</param>
    /// <param name="notify">Whether an unreadable file or a missing beatmap is told to the user.</param>
    /// <returns>The score, or null when the file can't be read or its beatmap is not installed.</returns>
    public Score? ParseScore(string path, bool notify = false)
    {
        string md5;
        Score score;
        try
        {
            using (var stream = File.OpenRead(path))
                score = Score.Read(stream, out md5);
        }
        catch (Exception e)
        {
            Logger.Error(e, $"Score \"{path}\" can't be read", LoggingTarget.Database);
            if (notify)
                Overlays.ShowMessage(GlobalStrings.UnsupportedFile, Colour4.Red, 5000, null, NotificationSource.System);
            return null;
        }

        score.Beatmap = MapManager.GetBeatmapByMD5(md5);
        if (score.Beatmap == null)
        {
            if (notify)
                Overlays.ShowMessage(ScoreManagerStrings.NoMapForScore, Colour4.Red, 5000, null, NotificationSource.System);
            return null;
        }

        score.Filename = path;
        return score;
    }

    /// <summary>
    /// Reads a whole score (with its replay) from a stream, e.g. one downloaded from the server.
    /// </summary>
    /// <exception cref="InvalidDataException">The stream is not a score, or its beatmap is not
    /// installed.</exception>
    public Score ReadFullScore(Stream stream)
    {
        var score = Score.Read(stream, out string md5);
        score.Beatmap = MapManager.GetBeatmapByMD5(md5) ?? throw new InvalidDataException($"No installed beatmap has the hash {md5}.");
        return score;
    }

    /// <summary>
    /// Writes a finished play into the folder as a .ddr file and sets its Filename.
    /// </summary>
    public void SaveScoreLocally(Score score, string folder)
    {
        score.Save(folder);
    }

    /// <summary>
    /// Records a saved score in the local database, replacing the record of the same file.
    /// </summary>
    public void StoreInDb(Score score)
    {
        Execute(
            "INSERT OR REPLACE INTO `scores` (`Filename`, `BeatmapMD5`, `BeatmapID`, `UserID`, `Username`, `Score`, `Accuracy`, `MaxCombo`, `FullCombo`, `Mods`, `Status`, `PlayTime`) " +
            "VALUES (@filename, @md5, @beatmapId, @userId, @username, @score, @accuracy, @maxCombo, @fullCombo, @mods, @status, @playTime);",
            new Dictionary<string, object>
            {
                { "filename", score.Filename },
                { "md5", score.Beatmap.BeatmapMD5 },
                { "beatmapId", score.Beatmap.BeatmapId },
                { "userId", score.UserID ?? string.Empty },
                { "username", score.Username ?? string.Empty },
                { "score", score.Scorepts },
                { "accuracy", (double)score.Accuracy },
                { "maxCombo", score.MaxCombo },
                { "fullCombo", score.FullCombo },
                { "mods", (int)score.Mods },
                { "status", (int)score.Completed },
                { "playTime", score.PlayTime },
            });
    }

    /// <summary>
    /// The local scores of a beatmap, best first.
    /// </summary>
    public List<Score> GetScoresForBeatmap(CommonBeatmap beatmap)
    {
        return Scores.Where(s => s.Beatmap.BeatmapMD5 == beatmap.BeatmapMD5).OrderByDescending(s => s.Scorepts).ToList();
    }

    /// <summary>
    /// A new ruleset of the kind chosen in the registry, with its timing computed.
    /// </summary>
    /// <param name="sensitivity">The beatmap's sensitivity.</param>
    /// <param name="multiplier">The speed the map is played at.</param>
    public IRuleset GetNewRuleset(float sensitivity, float multiplier)
    {
        IRuleset ruleset = Registry.RulesetRegistery.Ruleset switch
        {
            RulesetType.Custom => new CustomRuleset(Registry.RulesetRegistery.CRulesetRegistery, Overlays),
            _ => new JudgementBasedRuleset()
        };
        ruleset.ComputeSensivityTiming(sensitivity, multiplier);
        return ruleset;
    }

    /// <summary>
    /// Opens the ranking screen for a score that is not the current play. Without a ruleset, one
    /// is made for the score's beatmap and mods, and the replay, if any, is run through the
    /// ScoreEmulator to fill the judgements and the hit map.
    /// </summary>
    public void ShowScore(Score score, IRuleset? ruleset = null)
    {
        if (ruleset == null)
        {
            ruleset = GetNewRuleset(score.Beatmap.Sensitivity, ModManager.GetMapSpeed(score.Mods));
            new ScoreEmulator(score, ruleset).EmulateScore();
        }

        ruleset.Score = score;

        // The ranking and its replay show the score's own map, with its track playing.
        if (MapManager.GetBeatmapByMD5(score.Beatmap.BeatmapMD5) is { } map)
        {
            MapManager.CurrentDiff = map;
            AudioManager.StartSong(map.Set, true);
        }

        ScreenStack.Push(new Ranking
        {
            Self = false,
            ScoreAttach = score,
            Accuracy = (float)score.Accuracy,
            MaxCombo = score.MaxCombo,
            Score = (int)score.Scorepts,
            Ruleset = ruleset,
            HitMap = score.HitMap,
            FC = score.FullCombo,
            Username = score.Username,
            UserID = score.UserID,
            CanReplay = score.Replay != null,
            PlayTime = score.PlayTime,
            CanSubmit = false,
        });
    }

    /// <summary>
    /// Sends a play to the online server (POST {GatewayServer}/api/scores, authenticated, a JSON body
    /// with the fields of ScoreResponse, "status" being the ScoreStatus number, plus "beatmap_md5"
    /// and "replay", the .ddr file in base64). Nothing is sent while score submission is turned off
    /// in the registry. When the server cannot be reached or fails (5xx), the submission is tried
    /// again after a delay, as many times as given.
    /// </summary>
    public async Task Submit(Score score, int retries = 2)
    {
        if (!Registry.InternalRegistry.CanSubmitScores.Value)
            return;

        var request = new DeltaWebRequest(HttpMethod.Post, $"{OnlineHttpConstants.GatewayServer}/api/scores");
        if (!await AuthManager.AuthentifyWebRequest(request))
            return;

        int count(Judgement judgement) => score.Judgements != null && score.Judgements.TryGetValue(judgement, out var sub) ? sub.Count : 0;

        request.WriteJson(new Dictionary<string, object?>
        {
            { "beatmap_id", score.Beatmap.BeatmapId },
            { "beatmap_md5", score.Beatmap.BeatmapMD5 },
            { "user_id", score.UserID },
            { "user_name", score.Username },
            { "score", score.Scorepts },
            { "accuracy", score.Accuracy },
            { "max_combo", score.MaxCombo },
            { "full_combo", score.FullCombo },
            { "mods", (int)score.Mods },
            { "count_flawless", count(Judgement.Flawless) },
            { "count_perfect", count(Judgement.Perfect) },
            { "count_great", count(Judgement.Great) },
            { "count_fair", count(Judgement.Fair) },
            { "count_poor", count(Judgement.Poor) },
            { "count_miss", count(Judgement.Miss) },
            { "status", (int)score.Completed },
            { "created_at", score.PlayTime },
            { "replay", Convert.ToBase64String(score.GetReplayData()) },
        });

        await request.AsyncPerform();
        // Accepted, or refused by the server: only an unreachable or failing server is retried.
        if ((request.Response != null && (int)request.Response.StatusCode < 500) || retries <= 0)
            return;

        Overlays.ShowMessage(ScoreManagerStrings.CantSubmitRetry(TimeStrings.InMinutes(RETRY_MINUTES)), Colour4.Red, 5000, null, NotificationSource.Network);
        await Task.Delay(TimeSpan.FromMinutes(RETRY_MINUTES));
        await Submit(score, retries - 1);
    }
}
