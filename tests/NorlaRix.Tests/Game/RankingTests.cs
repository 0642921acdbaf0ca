using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Ranking;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class RankingTests
{
    [Fact]
    public void ADroppedPlayShowsItsResultsAndReplayOpensThePlayerOnIt()
    {
        string chartFile = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
            chartFile = Path.Combine(TestMaps.CreateSet(gamePath, charts: TestMaps.Chart(notes: 2)), "Hard.map.json"));

        // The upper note at 1000 ms and the lower one at 1500 ms, each hit 10 ms early: key 1 is the first of the
        // upper lane, key 6 the first of the lower lane.
        var score = new Score(true)
        {
            Beatmap = new CommonBeatmap { BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(chartFile), Title = "Song", Artist = "Band", DifficultyName = "Hard" },
            Username = "someone",
            UserID = "42",
            Accuracy = 97.5f,
            MaxCombo = 2,
            Scorepts = 876543,
            PlayTime = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc),
            Completed = ScoreStatus.Ok,
            Replay = new Replay()
        };
        var pressed = Replay.EmptyInputs();
        pressed[1] = true;
        score.Replay.AddFrame(990, pressed);
        score.Replay.AddFrame(1060, Replay.EmptyInputs());
        pressed = Replay.EmptyInputs();
        pressed[6] = true;
        score.Replay.AddFrame(1490, pressed);
        score.Replay.AddFrame(1560, Replay.EmptyInputs());
        score.Save(run.Folder);

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        run.Send($"drop {score.Filename}");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking));
        var ranking = (Ranking)run.CurrentScreen!;

        // The map, the score, the rank letter (no miss and 97.5%: S, with the full-combo mark) and the accuracy.
        Assert.True(run.WaitForText("text: 876 543"));
        var lines = run.Screen().Split('\n', StringSplitOptions.TrimEntries);
        Assert.Contains("text: Song", lines);
        Assert.Contains("text: Band", lines);
        Assert.Contains("text: S+", lines);
        Assert.Contains("text: 97.5%", lines);
        Assert.Contains("text: 2x", lines);
        // Someone else's score: it can be replayed, not restarted.
        Assert.DoesNotContain("text: Retry", lines);

        run.Send("click \"Replay\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player { IsReplay: true } player && player.IsLoaded));
        Assert.Same(ranking.ScoreAttach, ((Player)run.CurrentScreen!).BackedScore);
    }

    [Fact]
    public void ADroppedScoreWithNoHitsShowsItsResults()
    {
        string chartFile = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
            chartFile = Path.Combine(TestMaps.CreateSet(gamePath, charts: TestMaps.Chart(notes: 2)), "Hard.map.json"));
        // A play left before its first note: an empty hit map and no replay.
        var score = new Score(true)
        {
            Beatmap = new CommonBeatmap { BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(chartFile), Title = "Song", Artist = "Band", DifficultyName = "Hard" },
            Username = "someone",
            UserID = "42",
            PlayTime = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc),
            Completed = ScoreStatus.Failed
        };
        score.Save(run.Folder);

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        run.Send($"drop {score.Filename}");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking));
        Assert.True(run.WaitForText("text: Song"));
        Assert.False(run.Exited);
    }

    [Fact]
    public void HitGraphCountsEarlyAndLateHitsAlike()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var ruleset = new JudgementBasedRuleset();
        ruleset.ComputeSensivityTiming(0, 1);
        // One early and one late hit at a quarter of the window, just past Perfect (0.24) into Great.
        var score = new Score(true);
        score.HitMap.Add((1000, -0.25));
        score.HitMap.Add((1500, 0.25));
        var graph = new AdvancedHitGraph(score, ruleset) { Width = 400, Height = 500 };
        run.Game.Add(graph);
        Assert.True(run.RunUntil(() => graph.IsLoaded));

        // Three bars a grade from the early Miss to the late Miss: the early Great's bars are 9 to 11
        // (Meh, Good, Perfect), the late Great's 21 to 23 (Perfect, Good, Meh). Both hits are Perfect
        // Greats, next to the Perfect grade.
        var bars = graph.Children.OfType<FlexContainer>().OrderBy(b => b.X).ToList();
        Assert.Equal(new[] { 11, 21 }, Enumerable.Range(0, bars.Count).Where(i => bars[i].Alpha == 1));
    }

    [Fact]
    public void ADroppedBrokenReplayIsUnsupportedAndTheGameGoesOn()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath));
        // A score file cut short after its header.
        string broken = Path.Combine(run.Folder, "broken.ddr");
        using (var writer = new BinaryWriter(File.Create(broken)))
            writer.Write($"ddr{Score.SCORE_FILE_VERSION}");

        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        run.Send($"drop {broken}");
        Assert.True(run.WaitForText("text: Unsupported File"));
        Assert.False(run.Exited);
        Assert.IsType<MainMenu>(run.CurrentScreen);
    }
}
