using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.UI.Screens;

namespace NorlaRix.Tests.Game;

/// <summary>
/// Replays as the player shows them: the recorded inputs played again, with pause and 16 ms steps.
/// </summary>
[Collection("Game")]
public class ReplayTests
{
    /// <summary>
    /// Note by note, whether it was let pass: a note no press judged is marked -1 in the hit map. (Which
    /// judgement a press gets also depends on where the frames fall.)
    /// </summary>
    private static bool[] LetPass(Score score) => score.HitMap.OrderBy(h => h.ms).Select(h => h.hit == -1).ToArray();

    [Fact]
    public void ReplayOfAPlayPlaysItsInputsAndSpacePausesAndTheArrowsStepThroughIt()
    {
        // Six notes from 4000 ms, 500 ms apart, alternating the upper lane (D) and the lower lane (J).
        // Notes from 4000 ms on start with no lead-in (which counts on the wall clock, not the game's).
        var chart = TestMaps.Chart(notes: 6);
        chart.HitObjects.ForEach(h => h.StartTime += 3000);
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath, charts: chart));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        Assert.True(run.WaitForText("text: Press any key to start"));
        run.Send("click 960 540");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Select difficulty"));
        run.Send("click \"Select difficulty\"");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
        var play = (Player)run.CurrentScreen!;

        // The first four notes are hit with the window's key command (a press as short as a real one), the last two let pass.
        PlayTests.PressAt(run, play, 4000, "D");
        PlayTests.PressAt(run, play, 4500, "J");
        PlayTests.PressAt(run, play, 5000, "D");
        PlayTests.PressAt(run, play, 5500, "J");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking, 60));
        var ranking = (Ranking)run.CurrentScreen!;
        var recorded = ranking.ScoreAttach;
        Assert.Equal(new[] { false, false, false, false, true, true }, LetPass(recorded));
        Assert.True(ranking.CanReplay);

        Assert.True(run.WaitForText("text: Replay"));
        run.Send("click \"Replay\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player { IsReplay: true, IsLoaded: true } player && player.BackedScore == recorded));
        var replay = (Player)run.CurrentScreen!;

        // The replay controls come up from the bottom edge; a quarter of the speed makes the replay's
        // frames (which read the recorded keys) close together.
        run.Send("move 960 1075");
        run.Send("click \"0.25%\"");
        double before = replay.AudioTime.Value;
        run.RunFor(500);
        Assert.InRange(replay.AudioTime.Value - before, 1, 0.5 * 500);
        Assert.True(run.RunUntil(() => replay.AudioTime.Value > 6800, 60));

        // The recorded presses hit the notes again, and the notes let pass are missed again.
        Assert.Equal(LetPass(recorded), LetPass(replay.Score));
        Assert.Equal(recorded.Judgements.Sum(j => j.Value.Count), replay.Score.Judgements.Sum(j => j.Value.Count));
        Assert.Equal(recorded.Judgements[Judgement.Miss].Count, replay.Score.Judgements[Judgement.Miss].Count);

        // Space pauses the track.
        run.Send("key Space");
        double pausedAt = replay.AudioTime.Value;
        run.RunFor(1000);
        Assert.Equal(pausedAt, replay.AudioTime.Value);

        // Right steps 16 ms on, Left 16 ms back; a step rebuilds the play from the recorded inputs,
        // which gives the recorded score.
        run.Send("key Right");
        Assert.Equal(pausedAt + 16, replay.AudioTime.Value, 3);
        Assert.Equal(recorded.Scorepts, (long)replay.ScoreUI.Value);
        run.Send("key Left");
        Assert.Equal(pausedAt, replay.AudioTime.Value, 3);

        // Space plays on.
        run.Send("key Space");
        Assert.True(run.RunUntil(() => replay.AudioTime.Value > pausedAt + 100));

        // Paused, a click on the left end of the timeline seeks to the start; a step back from there
        // goes nowhere and leaves the replay as it was, not in cinematic playback.
        run.Send("key Space");
        run.Send("click 91 1030");
        Assert.InRange(replay.AudioTime.Value, 0, 15);
        run.Send("key Left");
        Assert.False(replay.IsCinematic);

        // A click on the middle of the 1500-wide timeline seeks to half the chart's length (6500 ms).
        run.Send("click 840 1030");
        Assert.InRange(replay.AudioTime.Value, 3250 - 50, 3250 + 50);
    }
}
