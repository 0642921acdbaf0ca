/*
 * Tests for how the score manager saves and finds scores, and for how rulesets are built. Each
 * manager is filled by an osu.Framework DependencyContainer over a temporary game folder and an
 * in-memory map list. Scores are saved as files and stored, then a second manager parses the
 * Scores folder and must match each file to its installed map by MD5. The other tests build
 * rulesets from registry settings (the default judgement-based one or a custom window and step)
 * and check the scores and judgements they give. The last test checks that running the score
 * emulator twice over the same frames rebuilds its results instead of adding to them.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Managers.Registry.Enums;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Models;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.Platform.SecureStorage;
using NorlaRix.Game.UI.Elements.Gameplay;
using osu.Framework.Allocation;
using osu.Framework.Screens;
using osu.Framework.Timing;
using GamePlatform = NorlaRix.Game.Enums.Platform;
using GameSystem = NorlaRix.Game.Enums.OperatingSystem;
using Registry = NorlaRix.Game.Managers.Registry.Registry;

namespace NorlaRix.Tests;

public class ScoreManagerTests
{
    /// <summary>
    /// Platform provider whose GamePath is the test's temporary folder, so every path the manager
    /// derives from it stays inside that folder; the other members return fixed values.
    /// </summary>
    private class FolderPlatform(string gamePath) : IPlatformProvider
    {
        public GameSystem OperatingSystem => GameSystem.Linux;
        public GamePlatform Platform => GamePlatform.Desktop;
        public string GamePath => gamePath;
        public ISecureStorage SecureStorage => null!;
        public IFileDialog GetFileDialog() => null!;
        public string GetHWIDFingerPrint() => string.Empty;
    }

    /// <summary>
    /// A manager injected as GameBase injects it, over a game folder and the installed maps.
    /// </summary>
    private static ScoreManager CreateManager(string gamePath, MapManager maps, Registry? registry = null)
    {
        // Each call builds a new container, so two managers made over the same folder share only
        // the files on disk, the MapManager passed in and the registry if one is given; the
        // fresh-manager test depends on this.
        var dependencies = new DependencyContainer();
        dependencies.CacheAs<IPlatformProvider>(new FolderPlatform(gamePath));
        dependencies.Cache(maps);
        dependencies.Cache(registry ?? new Registry());
        dependencies.Cache(new OverlayManager());
        dependencies.Cache(new ScreenStack());
        dependencies.Cache(new AuthManager());
        dependencies.Cache(new NorlaRix.Game.Managers.AudioManager());

        var manager = new ScoreManager();
        // Inject fills the manager's resolved dependencies from this container; the manager is
        // never added to a drawable tree.
        dependencies.Inject(manager);
        return manager;
    }

    /// <summary>
    /// Builds a finished Ok score on the given map. The minute sets PlayTime, and the file name
    /// holds the play time down to the minute, so two plays on the same map at different minutes
    /// get different files.
    /// </summary>
    private static Score Play(Beatmap map, long points, int minute)
    {
        var score = new Score(true)
        {
            Beatmap = map,
            Username = "player",
            UserID = "5f1c",
            Accuracy = 97.25f,
            MaxCombo = 412,
            Scorepts = points,
            Mods = Mods.Hidden,
            PlayTime = new DateTime(2024, 3, 5, 14, minute, 12, DateTimeKind.Utc),
            Completed = ScoreStatus.Ok,
            Replay = new Replay()
        };
        // One Flawless hit, one hit-map entry and one replay frame give each part of the saved
        // file something to write, so the read-back checks below compare real values.
        score.Judgements[Judgement.Flawless].Increment(0.9);
        score.HitMap.Add((1200.5, -0.25));
        score.Replay.AddFrame(1199.9, Replay.EmptyInputs());
        return score;
    }

    [Fact]
    public void SavedPlayIsFoundAgainAfterParsingOnAFreshManager()
    {
        string gamePath = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(gamePath, "Scores"));
        var map = new Beatmap { BeatmapMD5 = "0cc175b9c0f1b6a831c399e269772661", Title = "Song", Artist = "Band", DifficultyName = "Hard" };
        var other = new Beatmap { BeatmapMD5 = "92eb5ffee6ae2fec3ad71c777531578f", Title = "Song", Artist = "Band", DifficultyName = "Easy" };
        var maps = new MapManager();
        maps.BeatmapSets.Add(new BeatmapSet { Beatmaps = [map, other] });

        var first = CreateManager(gamePath, maps);
        var best = Play(map, 951234, 30);
        var second = Play(map, 700000, 31);
        // The lower score is saved first, so the best-first order checked below is the reverse of
        // the save order and can't come from insertion order.
        foreach (var score in new[] { second, best })
        {
            first.SaveScoreLocally(score, first.ScorePath);
            first.StoreInDb(score);
        }

        // A new manager starts with no scores in memory, so whatever it finds must come from
        // reading the files back and matching their MD5s.
        var fresh = CreateManager(gamePath, maps);
        fresh.ParseScores();

        var found = fresh.GetScoresForBeatmap(map);
        Assert.Equal(new[] { best.Filename, second.Filename }, found.Select(s => s.Filename));
        // Same instance, not just equal: the parsed score is linked to the MapManager's own
        // Beatmap object.
        Assert.Same(map, found[0].Beatmap);
        Assert.Equal((best.Username, best.UserID, best.Scorepts, best.Accuracy, best.MaxCombo, best.Mods, best.Completed, best.PlayTime),
            (found[0].Username, found[0].UserID, found[0].Scorepts, found[0].Accuracy, found[0].MaxCombo, found[0].Mods, found[0].Completed, found[0].PlayTime));
        Assert.Equal(best.HitMap, found[0].HitMap);
        // The one frame added in Play comes back as exactly one frame.
        Assert.Single(found[0].Replay.Frames);
        // The other difficulty is in the same set but has a different MD5, so none of the scores
        // belong to it.
        Assert.Empty(fresh.GetScoresForBeatmap(other));
    }

    [Fact]
    public void ScoreOfAMissingMapIsLeftOut()
    {
        string gamePath = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(gamePath, "Scores"));
        var map = new Beatmap { BeatmapMD5 = "4a8a08f09d37b73795649038408b5f33", Title = "Gone", Artist = "Band", DifficultyName = "Hard" };
        // An empty MapManager, so the saved score's MD5 matches no installed map.
        var manager = CreateManager(gamePath, new MapManager());

        var score = Play(map, 123456, 30);
        manager.SaveScoreLocally(score, manager.ScorePath);
        manager.ParseScores();

        // The single score is rejected at each level: ParseScore returns null, ParseScores stores
        // nothing, and ReadFullScore on the same bytes throws InvalidDataException.
        Assert.Null(manager.ParseScore(score.Filename));
        Assert.Empty(manager.Scores);
        Assert.Throws<InvalidDataException>(() => manager.ReadFullScore(new MemoryStream(score.GetReplayData())));
    }

    [Fact]
    public void NewRulesetJudgesWithItsTimingComputed()
    {
        var manager = CreateManager(Directory.CreateTempSubdirectory().FullName, new MapManager());

        // With a default registry the ruleset is judgement-based: an offset of 0 is Flawless, and
        // twice the total window falls outside every judgement, so ComputeJudgement returns false.
        IRuleset ruleset = manager.GetNewRuleset(5, 1);

        Assert.IsType<JudgementBasedRuleset>(ruleset);
        Assert.True(ruleset.ComputeJudgement(0, out var onTime));
        Assert.Equal(Judgement.Flawless, onTime);
        Assert.False(ruleset.ComputeJudgement(ruleset.TotalHitWindow * 2, out _));
    }

    [Fact]
    public void CustomRulesetTakesItsWindowAndStepFromTheRegistry()
    {
        var registry = new Registry();
        registry.RulesetRegistery.Ruleset = RulesetType.Custom;
        // The first argument of GetNewRuleset is multiplied by Step and taken off BaseHitWindow:
        // 300 - 5 * 6 = 270.
        registry.RulesetRegistery.CRulesetRegistery.BaseHitWindow = 300;
        registry.RulesetRegistery.CRulesetRegistery.Step = 6;
        var manager = CreateManager(Directory.CreateTempSubdirectory().FullName, new MapManager(), registry);

        IRuleset ruleset = manager.GetNewRuleset(5, 1);

        // 300 - 5 * 6; the Great window is (300 * 0.3 - 5 * 6) / 270 of it.
        Assert.Equal(270, ruleset.TotalHitWindow);
        // The matrix holds fractions of TotalHitWindow, so the 60 ms Great bound is stored as
        // about 0.2222.
        Assert.Equal(60d / 270, ruleset.JudgementMatrix[Judgement.Great], 6);
    }

    [Fact]
    public void CustomRulesetScoresItsGreatsWithoutAPerfect()
    {
        var registry = new Registry();
        registry.RulesetRegistery.Ruleset = RulesetType.Custom;
        var manager = CreateManager(Directory.CreateTempSubdirectory().FullName, new MapManager(), registry);
        // A first argument of 0 takes nothing off the custom base window.
        var ruleset = (JudgementBasedRuleset)manager.GetNewRuleset(0, 1);

        // The custom matrix has no Perfect: 40 ms of its 200 ms window lands in Great (up to 0.3).
        Assert.True(ruleset.ComputeJudgement(40, out var judgement));
        Assert.Equal(Judgement.Great, judgement);
        // A Great hit's score value lies between the Great and Flawless entries of the
        // ScoreMatrix.
        Assert.InRange(ruleset.GetScoreValue(40, out _), ruleset.ScoreMatrix[Judgement.Great], ruleset.ScoreMatrix[Judgement.Flawless]);

        // A score with no opportunity accuracy is scored from its judgements.
        var score = new Score(true) { Beatmap = new CommonBeatmap { HitObjects = [new HitObject()] }, MaxCombo = 1 };
        score.Judgements[Judgement.Great] += new SubJudgement(1);
        // One hit object and one Great: the judgement value carries 90% and 0.1 is added before
        // scaling to a million and rounding up. If Great were worth 0.8, this gives (0.72 + 0.1) *
        // 1,000,000 = 820000.
        Assert.Equal((long)Math.Ceiling((ruleset.ScoreMatrix[Judgement.Great] * 0.9 + 0.1) * 1_000_000), ruleset.GetScoreFor(score));
    }

    /// <summary>
    /// Rollback resets Handling to None and every other note action does nothing, so the test sees
    /// only what the emulator records in its own judgements and hit map.
    /// </summary>
    private class Note : INote
    {
        public InputSettings Handling { get; set; }
        public NoteDirection Direction { get; set; }
        public NotePosition NotePosition { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public IClock MusicClock { get; set; } = null!;
        public void Hit() { }
        public void Miss() { }
        public void Rollback() => Handling = InputSettings.None;
        public void SilentSkip() { }
        public void SetDouble() { }
        public void SetJump() { }
    }

    [Fact]
    public void EmulatingAgainRebuildsTheJudgementsAndTheHitMap()
    {
        // One upper note at 1000 ms, pressed 10 ms late with the first upper key.
        var score = new Score(true) { Beatmap = new CommonBeatmap(), Replay = new Replay() };
        var pressed = Replay.EmptyInputs();
        pressed[1] = true;
        // The first upper key goes down at 1010 ms and is released at 1080 ms: a 70 ms press.
        score.Replay.AddFrame(1010, pressed);
        score.Replay.AddFrame(1080, Replay.EmptyInputs());
        var emulator = new ScoreEmulator(score, new JudgementBasedRuleset());
        // The lane lists are passed by ref, so the emulator may replace them while it runs.
        List<INote> top = [new Note { Offset = 1000, NotePosition = NotePosition.Top }], bottom = [], expired = [];

        // Both passes run up to the same time, 2000 ms. After the second pass there is still one
        // judgement and one hit-map entry, not two, so each run rebuilds its results from the
        // frames.
        for (int i = 0; i < 2; i++)
        {
            Assert.True(emulator.EmulateLive(2000, ref top, ref bottom, ref expired));
            Assert.Equal(1, emulator.Judgements.Sum(j => j.Value.Count));
            Assert.Single(emulator.HitMap);
        }
    }
}
