/*
 * Two end-to-end tests of what the game does on its own at start-up. The first builds a desktop
 * host and game whose secure storage hands back a stored refresh token, then runs frames until the
 * online client has asked for that token and settled offline, or 30 seconds of wall-clock time
 * pass, and checks that nobody is logged in and the host has not exited. HOME points at a fresh
 * temporary directory for the run and is put back in the finally block. The second saves a score
 * with a two-frame replay beside a one-note chart and drops its file during the intro. It then
 * checks that the ranking screen shows the score, rebuilt from the replay.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Desktop;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Online;
using NorlaRix.Game.Platform.Providers.Desktop;
using NorlaRix.Game.Platform.SecureStorage;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Platform;
using osu.Framework.Timing;
using OperatingSystem = NorlaRix.Game.Enums.OperatingSystem;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class ServiceTests
{
    /// <summary>
    /// A refresh token kept from an earlier session.
    /// </summary>
    private class StoredSession : ISecureStorage
    {
        /// <summary>
        /// Set only by RetrieveToken, so once it is true, the client has reached storage during
        /// WakeUp.
        /// </summary>
        public bool Asked { get; private set; }

        /// <summary>
        /// Storing and deleting do nothing, so every retrieval returns the same token.
        /// </summary>
        public Task StoreToken(string key, string refreshToken, DateTime expiresAt) => Task.CompletedTask;

        public Task<(string Token, DateTime ExpiresAt)?> RetrieveToken(string key)
        {
            Asked = true;
            // The expiry is taken from the clock on each call and lies a day ahead, so the token
            // is never already expired when read.
            return Task.FromResult<(string Token, DateTime ExpiresAt)?>(("stored-refresh-token", DateTime.UtcNow.AddDays(1)));
        }

        public Task DeleteToken(string key) => Task.CompletedTask;
    }

    /// <summary>
    /// Added to the game to reach what it caches for injection.
    /// </summary>
    private class Probe : Drawable
    {
        /// <summary>
        /// Filled by dependency injection when the probe loads into the game; until then it holds
        /// null, so it may be read only once IsLoaded is true.
        /// </summary>
        [Resolved]
        public OnlineClient OnlineClient { get; private set; } = null!;
    }

    [Fact]
    public void WakeUpWithNoServerReachableLeavesTheClientLoggedOut()
    {
        // Saved so that the finally block can restore it for the tests that follow.
        string home = Environment.GetEnvironmentVariable("HOME")!;
        var session = new StoredSession();
        using var host = new DesktopGameHost("NorlaRix", new HostOptions { PortableInstallation = true }, new StopwatchClock(true));
        ((HeadlessWindow)host.Window).Input = null;
        // A new empty directory each run, so whatever the game reads or writes under home starts
        // from nothing. It is not deleted afterwards.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("norlarix-").FullName);
        // The provider carries the StoredSession, so the client's token lookup reaches the stub
        // above.
        var game = new DesktopGame(new UnixProvider(false) { OperatingSystem = OperatingSystem.Linux, SecureStorage = session });
        var probe = new Probe();

        try
        {
            // One frame before the probe is added, so the game is already running under the host.
            host.RunFrames(game, 1);
            game.Add(probe);
            // WakeUp asks for the stored token, tries to refresh it with the auth server and gives up.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // IsLoaded is tested first, and && stops there, so OnlineClient is not read before
            // injection. On timeout, the loop just ends and the asserts below fail.
            while (!(probe.IsLoaded && session.Asked && probe.OnlineClient.LoginState == LoginState.Offline) && stopwatch.Elapsed.TotalSeconds < 30)
                host.RunFrames(game, 1);
            // More frames after the offline state, so a later change such as an exit request or a
            // reconnection would show in the asserts.
            host.RunFrames(game, 30);

            Assert.True(session.Asked);
            Assert.Equal(LoginState.Offline, probe.OnlineClient.LoginState);
            Assert.False(probe.OnlineClient.ClientLiveConnected);
            Assert.Null(probe.OnlineClient.Self);
            Assert.False(host.ExitRequested);
        }
        finally
        {
            // Disposed in finally, even when an assert fails; the host is disposed after it, when
            // the using scope ends.
            game.Dispose();
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [Fact]
    public void DroppedReplayOpensItsRanking()
    {
        string chartFile = null!;
        // chartFile is read right after the constructor, so the callback must have run by then.
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
            chartFile = Path.Combine(TestMaps.CreateSet(gamePath, charts: TestMaps.Chart(notes: 1)), "Hard.map.json"));

        // Key 1 is the first key of the upper lane; it is pressed 10 ms before the note.
        var score = new Score(true)
        {
            Beatmap = new CommonBeatmap { BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(chartFile), Title = "Song", Artist = "Band", DifficultyName = "Hard" },
            Username = "someone",
            UserID = "42",
            Accuracy = 100,
            MaxCombo = 1,
            Scorepts = 1000000,
            PlayTime = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc),
            Completed = ScoreStatus.Ok,
            Replay = new Replay()
        };
        var pressed = Replay.EmptyInputs();
        pressed[1] = true;
        // Down at 990 and up at 1060: a 70 ms hold over the note that Chart places at 1000 ms.
        score.Replay.AddFrame(990, pressed);
        score.Replay.AddFrame(1060, Replay.EmptyInputs());
        score.Save(run.Folder);

        // The drop is sent while the intro still plays, so the ranking has to open from the intro.
        Assert.True(run.RunUntil(() => run.CurrentScreen is IntroAnim));
        run.Send($"drop {score.Filename}");

        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking));
        var ranking = (Ranking)run.CurrentScreen!;
        Assert.Equal("someone", ranking.Username);
        Assert.Equal(1000000, ranking.Score);
        Assert.True(ranking.CanReplay);
        // A dropped score can be replayed but not submitted.
        Assert.False(ranking.CanSubmit);
        // The replay went through the emulator: one on-time hit.
        Assert.Equal(1, ranking.ScoreAttach.Judgements[Judgement.Flawless].Count);
        // One entry, for the chart's single note.
        Assert.Single(ranking.HitMap);
    }
}
