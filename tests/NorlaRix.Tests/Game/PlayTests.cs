using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.SongSelection.Playlists.Elements;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Platform;
using osuTK;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class PlayTests
{
    /// <summary>
    /// The test set: 16 notes from 4000 ms, 500 ms apart, alternating the upper lane (key D) and the lower lane (key J).
    /// The first note is 4 s in because a shorter lead-in is timed on the wall clock (GameBase.UtcTime), which runs
    /// slower than the game's fast clock here.
    /// </summary>
    private static void CreateSet(string gamePath)
    {
        var chart = TestMaps.Chart();
        foreach (var note in chart.HitObjects)
            note.StartTime += 3000;
        TestMaps.CreateSet(gamePath, seconds: 15, charts: chart);
    }

    private static int NoteTime(int i) => 4000 + i * 500;

    private static string NoteKey(int i) => i % 2 == 0 ? "D" : "J";

    /// <summary>
    /// Song selection drops a change of set that comes within five frame times of real time (GameBase.UtcTime) after the
    /// last one; test frames run faster than real time, so that much real time is let pass before the next change.
    /// </summary>
    private static void LetSetChangeThrough() => Thread.Sleep(TimeSpan.FromMilliseconds(6 * GameRun.FRAME_TIME));

    /// <summary>From the main menu, unlocked first if it is not, to the song selection.</summary>
    private static void OpenSongSelection(GameRun run)
    {
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        if (!run.WaitForText("text: Play", 1))
        {
            Assert.True(run.WaitForText("text: Press any key to start"));
            run.Send("click 960 540");
            Assert.True(run.WaitForText("text: Play"));
        }
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
    }

    /// <summary>From the main menu to the chosen set's difficulty view, with the given mods turned on.</summary>
    private static void OpenDifficultyView(GameRun run, params string[] mods)
    {
        OpenSongSelection(run);
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        foreach (string mod in mods)
        {
            run.Send("click \"Mods\"");
            run.Send($"click \"{mod}\"");
            run.Send("click \"Mods\"");
        }
    }

    private static Player StartPlay(GameRun run, params string[] mods)
    {
        OpenDifficultyView(run, mods);
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
        return (Player)run.CurrentScreen!;
    }

    /// <summary>Presses a key through the window's key command at about the time; the window takes it on the next frame, so it is sent a little ahead.</summary>
    internal static void PressAt(GameRun run, Player player, double time, string key)
    {
        Assert.True(run.RunUntil(() => player.AudioTime?.Value >= time - 50));
        ((HeadlessWindow)run.Host.Window).Enqueue($"key {key}");
        run.RunFor(GameRun.FRAME_TIME);
    }

    /// <summary>Added to the game to reach what it caches for injection.</summary>
    private class Probe : Drawable
    {
        [Resolved]
        public MapManager MapManager { get; private set; } = null!;

        [Resolved]
        public OnlineClient OnlineClient { get; private set; } = null!;

        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;
    }

    private static Probe AddProbe(GameRun run)
    {
        var probe = new Probe();
        run.Game.Schedule(() => run.Game.Add(probe));
        Assert.True(run.RunUntil(() => probe.IsLoaded));
        return probe;
    }

    [Fact]
    public void SongSelectionSearchesPicksADifficultyAndListsItsLocalScores()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            string song = TestMaps.CreateSet(gamePath, "1 Band - Song", 12, TestMaps.Chart("Easy", notes: 4), TestMaps.Chart("Hard"));
            var tune = TestMaps.Chart("Normal");
            tune.Title = "Tune";
            tune.Artist = "Other";
            TestMaps.CreateSet(gamePath, "2 Other - Tune", 12, tune);

            var score = new Score(true)
            {
                Beatmap = new CommonBeatmap { BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(Path.Combine(song, "Hard.map.json")), Title = "Song", Artist = "Band", DifficultyName = "Hard" },
                Username = "someone",
                UserID = "42",
                Accuracy = 97.5f,
                MaxCombo = 16,
                Scorepts = 876543,
                PlayTime = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc),
                Completed = ScoreStatus.Ok,
                Replay = new Replay()
            };
            score.Save(Directory.CreateDirectory(Path.Combine(gamePath, "Scores")).FullName);
        });
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);
        OpenSongSelection(run);

        // The search narrows the list to the matching set, which becomes the chosen one.
        Assert.True(run.WaitForText("text: Type in keywords"));
        run.Send("click \"Type in keywords\"");
        LetSetChangeThrough();
        run.Send("type Tune");
        Assert.True(run.RunUntil(() => probe.MapManager.CurrentSet?.Title == "Tune"));
        for (int i = 0; i < 4; i++)
            run.Send("key BackSpace");
        LetSetChangeThrough();
        run.Send("type band");
        Assert.True(run.RunUntil(() => probe.MapManager.CurrentSet?.Title == "Song"));

        // Its difficulties; the chosen one shows its local scores.
        run.Send("click \"Select difficulty\"");
        Assert.True(run.WaitForText("text: Hard"));
        // Each difficulty button shows its star rating after its name.
        var lines = run.Screen().Split('\n');
        foreach (string name in new[] { "Easy", "Hard" })
            Assert.Matches(@"^text: \d+\.\d\d$", lines[Array.IndexOf(lines, $"text: {name}") + 1]);
        run.Send("click \"Easy\"");
        Assert.True(run.RunUntil(() => probe.MapManager.CurrentDiff.DifficultyName == "Easy"));
        Assert.True(run.WaitForText("text: There is no score registered for this map"));
        run.Send("click \"Hard\"");
        Assert.True(run.RunUntil(() => probe.MapManager.CurrentDiff.DifficultyName == "Hard"));
        Assert.True(run.WaitForText("text: someone"));
        Assert.Contains("text: 97.5%", run.Screen());
    }

    [Fact]
    public void APlaylistIsCreatedGivenTheSetAndPicked()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: CreateSet);
        OpenSongSelection(run);
        var explorer = ((SongSelection)run.CurrentScreen!).PlaylistExplorer;
        Assert.True(run.WaitForText("text: Select a playlist"));
        run.Send("click \"Select a playlist\"");

        // The root folder's create buttons sit at its top right: new folder, then new playlist 60 to its left.
        var root = explorer.RootFolderSprite;
        var create = root.ScreenSpaceDrawQuad.TopRight + new Vector2(-85, 25);
        run.Send(FormattableString.Invariant($"move {create.X} {create.Y}"));
        run.Send(FormattableString.Invariant($"click {create.X} {create.Y}"));
        var row = Assert.Single(root.Content.OfType<PlaylistSprite>());
        run.Send("key Enter");
        Assert.True(run.WaitForText("text: New Playlist"));

        // The row's button at its right end adds the chosen set; a click on the row picks the playlist.
        var add = row.ScreenSpaceDrawQuad.TopRight + new Vector2(-25, 25);
        run.Send(FormattableString.Invariant($"move {add.X} {add.Y}"));
        run.Send(FormattableString.Invariant($"click {add.X} {add.Y}"));
        Assert.Single(row.Playlist.Sets);
        run.Send("click \"New Playlist\"");
        Assert.Same(row.Playlist, explorer.Selected);
    }

    [Fact]
    public void AMapWithItsNotesInOneLaneIsRefusedAndSongSelectionWorksAfter()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            var oneLane = TestMaps.Chart("One lane", notes: 6);
            oneLane.HitObjects.ForEach(h => h.Position = NotePosition.Top);
            TestMaps.CreateSet(gamePath, charts: [oneLane, TestMaps.Chart("Hard")]);
        });
        OpenDifficultyView(run);
        run.Send("click \"One lane\"");
        run.Send("click \"Play\"");
        Assert.True(run.WaitForText("text: This map is not complete, it cannot be played"));

        // Song selection answers again: the other difficulty plays.
        run.Send("click \"Hard\"");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
    }

    [Fact]
    public void AutoPlayFromSongSelectionReachesTheRanking()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: CreateSet);

        var player = StartPlay(run, "Auto");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking));
        var ranking = (Ranking)run.CurrentScreen!;
        Assert.Same(player.Score, ranking.ScoreAttach);
        Assert.Equal("NorlaRix", ranking.Username);
        // Auto hits all 16 notes.
        Assert.Equal(16, ranking.ScoreAttach.Judgements.Where(j => j.Key != Judgement.Miss).Sum(j => j.Value.Count));
        Assert.Equal(0, ranking.ScoreAttach.Judgements[Judgement.Miss].Count);
        Assert.True(ranking.FC);
        Assert.True(ranking.Score > 0);
        Assert.False(ranking.CanSubmit);
    }

    [Fact]
    public void KeysOnTheNotesAreJudgedAndEscapePausesAndResumes()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: CreateSet);

        var player = StartPlay(run);
        for (int i = 0; i < 4; i++)
            PressAt(run, player, NoteTime(i), NoteKey(i));
        Assert.True(run.RunUntil(() => player.AudioTime.Value > NoteTime(4) + 300));

        // The four pressed notes are hits, the one let pass is a miss.
        Assert.Equal(1, player.Score.Judgements[Judgement.Miss].Count);
        Assert.Equal(4, player.Score.Judgements.Where(j => j.Key != Judgement.Miss).Sum(j => j.Value.Count));
        Assert.True(player.Score.Scorepts > 0);

        run.Send("key Escape");
        Assert.True(player.IsGamePaused);
        Assert.True(run.WaitForText("text: Your game is currently paused"));
        double pausedAt = player.AudioTime.Value;
        run.RunFor(1000);
        Assert.Equal(pausedAt, player.AudioTime.Value);

        run.Send("key Escape");
        // A 3-2-1 countdown, then the track runs again.
        Assert.True(run.RunUntil(() => !player.IsGamePaused && player.AudioTime.Value > pausedAt + 500));
    }

    [Fact]
    public void ALongNoteNeverHeldScoresNothing()
    {
        // A 1000 ms long note at 4000 ms in the upper lane, then notes 125 ms apart, which makes its ticks 125 ms apart.
        var chart = TestMaps.Chart(notes: 6, spacing: 125);
        chart.HitObjects.ForEach(h => h.StartTime += 5000);
        chart.HitObjects.Insert(0, new HitObject { StartTime = 4000, Length = 1000, Type = NoteType.Long, Position = NotePosition.Top, Speed = 1 });
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath, seconds: 15, charts: chart));

        var player = StartPlay(run);
        Assert.True(run.RunUntil(() => player.AudioTime.Value > 5200));
        Assert.Equal(1, player.Score.Judgements[Judgement.Miss].Count);
        Assert.Equal(0, player.Score.Scorepts);
    }

    [Fact]
    public void AMissWithNoMissFailsThePlayAndRetryStartsItAgain()
    {
        using var run = new GameRun(firstRun: false, prepareGameFolder: CreateSet);

        var player = StartPlay(run, "No Miss");

        Assert.True(run.RunUntil(() => player.IsFailed));
        Assert.True(run.WaitForText("text: Retry"));
        run.Send("click \"Retry\"");

        Assert.True(run.RunUntil(() => run.CurrentScreen is Player again && again != player));
    }

    [Fact]
    public void AFinishedOwnPlayIsSavedAndListedAgain()
    {
        using var server = new OnlineServer();
        using var browser = new Browser();
        OnlineServer.WaitUntilFree(OnlineHttpConstants.LocalPort);
        using var run = new GameRun(firstRun: false, prepareGameFolder: CreateSet);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        // Signs in from the taskbar's user panel; the browser's page answers at once and sends the game to its callback.
        Assert.True(run.ShowTaskbar(probe.Modules));
        run.Send("click \"Guest\"");
        run.Send("click \"Login\"");
        Assert.True(run.RunUntil(() => probe.OnlineClient.LoginState == LoginState.Online, 20));
        // A click beside the user panel closes it.
        run.Send("click 1400 800");
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: Logout"), 10));

        var player = StartPlay(run);
        for (int i = 0; i < 16; i++)
            PressAt(run, player, NoteTime(i), NoteKey(i));
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking { IsLoaded: true }));

        // The results show the judgement counts, each segment telling its own count.
        var ranking = (Ranking)run.CurrentScreen!;
        Assert.True(ranking.CanSubmit);
        Assert.True(run.RunUntil(() => ranking.ScoreCountGraph.Alpha == 1));
        Assert.Equal(16, ranking.ScoreCountGraph.Boxes.Sum(b => int.Parse(b.TooltipDesc.ToString()!.Split("// ")[1])));

        string saved = Assert.Single(Directory.GetFiles(Path.Combine(run.GamePath, "Scores"), "*.ddr"));
        Assert.StartsWith("player - Band - Song [Hard]", Path.GetFileName(saved));

        // Back in the song selection, the local scores list the play.
        run.Send("key Escape");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Local Scores"));
        run.Send("click \"Local Scores\"");
        Assert.True(run.WaitForText("text: #1"));
    }
}
