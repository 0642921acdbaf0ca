using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR.Client;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Constants;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Enums.Server.Packets;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Packets.Users;
using NorlaRix.Common.Server.Users;
using NorlaRix.Desktop.Platform.SecureStorage;
using NorlaRix.Game;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Online;
using NorlaRix.Game.Online.Auth.Pkce;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.UI.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Platform;
using osuTK.Input;

namespace NorlaRix.Tests.Game;

/// <summary>
/// The online server stand-in (stubs/OnlineServer) as its own process, fresh for each test, at the
/// address the game is pointed at (TestSetup). Its /_seed routes fill it.
/// </summary>
public sealed class OnlineServer : IDisposable
{
    public static readonly string Address = $"http://127.0.0.1:{TestSetup.SERVER_PORT}";

    public HttpClient Http { get; } = new() { BaseAddress = new Uri(Address) };

    private Process process = null!;

    public OnlineServer()
    {
        // Other test runs on this machine may hold the port for a while; the server that cannot
        // take it stops at once, and is started again.
        while (!TryStart())
            process.WaitForExit();
    }

    private bool TryStart()
    {
        WaitUntilFree(TestSetup.SERVER_PORT);
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { "OnlineServer.dll", "--urls", Address },
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        process = Process.Start(start)!;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var stopwatch = Stopwatch.StartNew();
        while (!process.HasExited)
        {
            try
            {
                if (Http.GetAsync("/").Result.IsSuccessStatusCode)
                    return !process.HasExited;
            }
            catch (AggregateException) when (stopwatch.Elapsed.TotalSeconds < 30)
            {
                Thread.Sleep(100);
            }
        }
        return false;
    }

    /// <summary>Waits until nothing on this machine listens on the port (at most two minutes).</summary>
    public static void WaitUntilFree(int port)
    {
        var stopwatch = Stopwatch.StartNew();
        while (stopwatch.Elapsed.TotalSeconds < 120)
        {
            try
            {
                using var client = new System.Net.Sockets.TcpClient("127.0.0.1", port);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return;
            }
            Thread.Sleep(500);
        }
    }

    public JObject Seed(string route, object body) => JObject.Parse(Http.PostAsJsonAsync(route, body).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);

    public JObject SeedSet(byte[] ddz) => JObject.Parse(Http.PostAsync("/_seed/beatmapset", new ByteArrayContent(ddz)).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);

    /// <summary>An access token for the user, through the server's sign-in (code with PKCE), as any client gets one.</summary>
    public string AccessToken(string user)
    {
        var pkce = PkceChallenge.Create();
        const string redirect = "http://127.0.0.1:1/callback";
        using var noRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = Http.BaseAddress };
        var answer = noRedirect.GetAsync($"/realms/master/protocol/openid-connect/auth?response_type=code&client_id={AuthConstants.GameServiceAudience}&login_hint={user}" +
                                         $"&redirect_uri={Uri.EscapeDataString(redirect)}&code_challenge={pkce.CodeChallenge}&code_challenge_method=S256").Result;
        string code = System.Web.HttpUtility.ParseQueryString(answer.Headers.Location!.Query)["code"]!;
        var token = Http.PostAsync("/realms/master/protocol/openid-connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = AuthConstants.GameServiceAudience, ["grant_type"] = "authorization_code", ["code"] = code,
            ["code_verifier"] = pkce.CodeVerifier, ["redirect_uri"] = redirect
        })).Result.EnsureSuccessStatusCode();
        return (string)JObject.Parse(token.Content.ReadAsStringAsync().Result)["access_token"]!;
    }

    public void Dispose()
    {
        process.Kill(entireProcessTree: true);
        process.WaitForExit();
        Http.Dispose();
        // The game keeps the session's refresh token beside the program; the session ends here.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "NorlaRix.Auth.dat"));
    }
}

/// <summary>
/// The browser stand-in (stubs/Browser, copied beside the tests) first on PATH, where the game's
/// shell execute of an address looks for the opener: it follows the sign-in address to the game's
/// callback.
/// </summary>
public sealed class Browser : IDisposable
{
    private readonly string? previousPath = Environment.GetEnvironmentVariable("PATH");

    public Browser() => Environment.SetEnvironmentVariable("PATH", Path.Combine(AppContext.BaseDirectory, "Browser") + ":" + previousPath);

    public void Dispose() => Environment.SetEnvironmentVariable("PATH", previousPath);
}

[Collection("Game")]
public class OnlineTests
{
    /// <summary>Added to the game to reach what it caches for injection.</summary>
    private class Probe : Drawable
    {
        [Resolved]
        public OnlineClient OnlineClient { get; private set; } = null!;

        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;

        [Resolved]
        public MapManager Maps { get; private set; } = null!;

        [Resolved]
        public Updater Updater { get; private set; } = null!;
    }

    /// <summary>Holds each note's key for 50 ms of track time from the note's time, as a finger does.</summary>
    private static void HitNotes(GameRun run, Player player, CommonBeatmap chart)
    {
        foreach (var note in chart.HitObjects)
        {
            var key = note.Position == NotePosition.Top ? Key.D : Key.J;
            Assert.True(run.RunUntil(() => player.AudioTime?.Value >= note.StartTime));
            run.Host.Root.PressKey(key);
            Assert.True(run.RunUntil(() => player.AudioTime.Value >= note.StartTime + 50));
            run.Host.Root.ReleaseKey(key);
        }
    }

    /// <summary>Clicks the middle of a drawable that shows no text (an icon button).</summary>
    private static void ClickOn(GameRun run, Drawable drawable)
    {
        var centre = drawable.ScreenSpaceDrawQuad.Centre;
        run.Send(FormattableString.Invariant($"click {centre.X} {centre.Y}"));
    }

    /// <summary>Signs in from the taskbar's user panel, as the default user "player", through the Browser on PATH.</summary>
    private static Probe SignIn(GameRun run)
    {
        var probe = AddProbe(run);
        Assert.True(run.ShowTaskbar(probe.Modules));
        run.Send("click \"Guest\"");
        run.Send("click \"Login\"");
        Assert.True(run.RunUntil(() => probe.OnlineClient.LoginState == LoginState.Online, 20));
        return probe;
    }

    /// <summary>The game's sign-in callback listens on a fixed port, which other game runs on this machine may hold for a while.</summary>
    private static void WaitForCallbackPort() => OnlineServer.WaitUntilFree(OnlineHttpConstants.LocalPort);

    private static Probe AddProbe(GameRun run)
    {
        var probe = new Probe();
        run.Game.Schedule(() => run.Game.Add(probe));
        Assert.True(run.RunUntil(() => probe.IsLoaded));
        return probe;
    }

    /// <summary>Opens the registration form from the user panel and fills it in for "newcomer".</summary>
    private static void FillRegisterForm(GameRun run, Probe probe, string confirmPassword)
    {
        Assert.True(run.ShowTaskbar(probe.Modules));
        run.Send("click \"Guest\"");
        run.Send("click \"Register\"");
        foreach (var (field, text) in new[] { ("Username", "newcomer"), ("Email", "newcomer@example.org"), ("Password", "Tr0ub4dor&3x"), ("Confirm password", confirmPassword) })
        {
            run.Send($"click \"{field}\"");
            run.Send($"type {text}");
        }
    }

    [Fact]
    public void SignInThroughTheLocalCallbackMakesTheUserSelf()
    {
        using var server = new OnlineServer();
        using var browser = new Browser();
        WaitForCallbackPort();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));

        var probe = SignIn(run);

        Assert.Equal("player", probe.OnlineClient.Self!.Name);
        Assert.True(probe.OnlineClient.ClientLiveConnected);
        // The taskbar's user button shows the signed-in name instead of "Guest".
        Assert.True(run.WaitForText("text: player"));
    }

    [Fact]
    public void PublicMessageFromAnotherClientShowsInTheChat()
    {
        using var server = new OnlineServer();
        server.Seed("/_seed/user", new { name = "other" });
        using var browser = new Browser();
        WaitForCallbackPort();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = SignIn(run);

        // The other client: a plain hub connection with the second user's token.
        var received = new System.Collections.Concurrent.ConcurrentQueue<(int Type, string Json)>();
        var other = new HubConnectionBuilder().WithUrl(OnlineServer.Address + "/hub", o => o.AccessTokenProvider = () => Task.FromResult<string?>(server.AccessToken("other"))).Build();
        other.On<int, string>("Packet", (type, json) => received.Enqueue((type, json)));
        other.StartAsync().Wait();

        try
        {
            // The network window, its channel "general" (the chat fills its lists once it is shown).
            ClickOn(run, probe.Modules.PelmerelNetworkButton);
            Assert.True(run.RunUntil(() => probe.Modules.PelmerelNetwork.ChatView.Channels.Count > 0, 10));
            run.Send("click \"general\"");

            other.SendAsync("Packet", (int)PacketType.PublicMessage, JsonConvert.SerializeObject(new PublicMessage { ChannelID = 1, Content = "Bonjour" })).Wait();
            Assert.True(run.WaitForText("text: Bonjour", 10));
            Assert.Contains("text: other", run.Screen());

            // And the way back: typed in the game's message box, it reaches the other client.
            run.Send("click \"Send a message\"");
            run.Send("type Salut");
            run.Send("key Enter");
            Assert.True(run.RunUntil(() => received.Any(p => p.Type == (int)PacketType.PublicMessage && p.Json.Contains("\"Salut\"")), 10));
            var reply = JsonConvert.DeserializeObject<PublicMessage>(received.First(p => p.Json.Contains("\"Salut\"")).Json)!;
            Assert.Equal(("player", 1), (reply.SenderName, reply.ChannelID));
        }
        finally
        {
            other.DisposeAsync().AsTask().Wait();
        }
    }

    [Fact]
    public void ProfileAndMapLinksOfTheSiteOpenInTheGame()
    {
        using var server = new OnlineServer();
        string id = (string)server.Seed("/_seed/user", new { name = "other" })["id"]!;
        var set = server.SeedSet(File.ReadAllBytes(TestMaps.CreateDdz(Path.Combine(Directory.CreateTempSubdirectory("norlarix-").FullName, "set.ddz"), TestMaps.Chart("Easy"), TestMaps.Chart("Hard"))));
        long hard = (long)set["beatmaps"]!.Single(map => (string)map["difficulty_name"]! == "Hard")["id"]!;
        // A completed play of "player" on each difficulty, as the game submits one.
        var files = JArray.Parse(server.Http.GetStringAsync($"/api/beatmapsets/{set["id"]}/assets").Result);
        foreach (var map in set["beatmaps"]!)
        {
            using var submit = new HttpRequestMessage(HttpMethod.Post, "/api/scores") { Content = JsonContent.Create(new
            {
                beatmap_id = (long)map["id"]!, status = 1, score = 1000,
                beatmap_md5 = (string)files.Single(f => (string)f["file_path"]! == $"{map["difficulty_name"]}.map.json")["file_md5"]!
            }) };
            submit.Headers.Authorization = new("Bearer", server.AccessToken("player"));
            server.Http.Send(submit).EnsureSuccessStatusCode();
        }
        using var browser = new Browser();
        WaitForCallbackPort();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = SignIn(run);

        // As a link clicked in the game (chat, news, wiki) is opened.
        run.Game.Schedule(() => run.Game.Open($"{General.WebURL}user/{id}"));
        Assert.True(run.RunUntil(() => probe.Modules.PelmerelNetwork.ProfileView.Username.Text.ToString() == "other", 10));
        Assert.Equal(View.Profile, probe.Modules.PelmerelNetwork.CurrentView);

        // A click on a name the server does not know (a score's player, a set's mapper) shows that
        // no user is found; the profile's "..." button then does nothing.
        var profile = probe.Modules.PelmerelNetwork.ProfileView;
        run.Game.Schedule(() => profile.ViewProfileAsync("nobody"));
        Assert.True(run.WaitForText("text: User not found", 10));
        ClickOn(run, ((Container)profile.Username.Parent!).Children.OfType<FlexContainer>().Single());
        Assert.False(run.Exited);

        // A map link opens its set in the Beatmap Manager, with the linked difficulty chosen.
        var view = probe.Modules.BeatmapManager.BeatmapView;
        run.Game.Schedule(() => run.Game.Open($"{General.WebURL}beatmapset/{set["id"]}/{hard}"));
        Assert.True(run.RunUntil(() => view.DiffDropDown?.Selected?.ID == hard, 10));
        Assert.Equal((long)set["id"]!, view.LoadedSet.ID);
        Assert.True(probe.Modules.BeatmapManagerButton.Active);
        Assert.False(run.Exited);
        // Its leaderboard holds the linked difficulty's score only. Both requests go out at once
        // when the link opens, so a second row would follow the first within moments.
        var rows = view.LeaderboardAutoContainer;
        Assert.True(run.RunUntil(() => rows.Children.Count > 0, 10));
        Assert.False(run.RunUntil(() => rows.Children.Count > 1, 3));
        Assert.Equal(hard, rows.Children.OfType<OnlineScoreTab>().Single().Score.BeatmapID);
    }

    [Fact]
    public void FinishedPlayIsSubmittedAndShowsInTheOnlineLeaderboard()
    {
        using var server = new OnlineServer();
        var chart = TestMaps.Chart(notes: 4);
        var set = server.SeedSet(File.ReadAllBytes(TestMaps.CreateDdz(Path.Combine(Directory.CreateTempSubdirectory("norlarix-").FullName, "set.ddz"), chart)));
        long beatmapId = (long)set["beatmaps"]![0]!["id"]!;
        // The published set, as downloaded into the game folder.
        byte[] published = server.Http.GetByteArrayAsync($"/api/beatmapsets/{set["id"]}/download").Result;
        using var browser = new Browser();
        WaitForCallbackPort();
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(gamePath, "Maps")).FullName, "1 Band - Song.ddz"), published));
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        SignIn(run);
        // Escape closes the user panel; Enter is the main menu's Play.
        run.Send("key Escape");
        run.Send("key Enter");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        run.Send("click \"Select difficulty\"");
        run.Send("click \"Play\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is Player));
        HitNotes(run, (Player)run.CurrentScreen!, chart);
        Assert.True(run.RunUntil(() => run.CurrentScreen is Ranking, 20));

        // The server has it on the map's leaderboard...
        Assert.True(run.RunUntil(() => server.Http.GetStringAsync($"/api/beatmaps/{beatmapId}/scores").Result.Contains("\"user_name\":\"player\""), 10));
        // ...and song selection shows it there.
        run.Send("key Escape");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: #1", 10));
        Assert.Contains("text: player", run.Screen());
        // Once, as the server returns it, after the row has faded in.
        var rows = ((SongSelection)run.CurrentScreen!).ScoreSection;
        Assert.True(run.RunUntil(() => rows.Children.All(c => c.Alpha == 1), 10));
        Assert.Single(Regex.Matches(run.Screen(), "text: #1\\b"));
    }

    [Fact]
    public void MapFoundInTheBeatmapManagerIsDownloadedIntoTheMapList()
    {
        using var server = new OnlineServer();
        foreach (string title in new[] { "Faraway", "Nearby" })
        {
            var chart = TestMaps.Chart();
            chart.Title = title;
            server.SeedSet(File.ReadAllBytes(TestMaps.CreateDdz(Path.Combine(Directory.CreateTempSubdirectory("norlarix-").FullName, "set.ddz"), chart)));
        }
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        Assert.True(run.ShowTaskbar(probe.Modules));
        ClickOn(run, probe.Modules.BeatmapManagerButton);
        Assert.True(run.WaitForText("text: Nearby", 10));
        run.Send("click \"Search terms\"");
        run.Send("type Far");
        run.Send("key Enter");
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: Nearby") && run.Screen().Contains("text: Faraway"), 10));
        run.Send("click \"Faraway\"");
        run.Send("click \"Download map\"");

        Assert.True(run.WaitForText("text: in your library", 10));
        Assert.True(File.Exists(Path.Combine(run.GamePath, "Maps", "1 - Faraway [Band]", "Hard.map.json")));
        // Its library button shows it in song selection.
        run.Send("click \"in your library\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
        Assert.True(run.WaitForText("text: Faraway"));
    }

    [Fact]
    public void RegistrationWithTheCaptchaCreatesTheAccount()
    {
        using var server = new OnlineServer();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        FillRegisterForm(run, probe, "Tr0ub4dor&3x");
        ClickOn(run, probe.Modules.RegisterForm.AcceptTerms);
        run.Send("click \"Register\"");

        // The captcha's answer, as the image shows it.
        Assert.True(run.RunUntil(() => probe.Modules.RegisterForm.CaptchaToken != null, 10));
        string code = server.Http.GetStringAsync($"/_seed/captcha/{probe.Modules.RegisterForm.CaptchaToken}").Result;
        run.Send("click \"Captcha\"");
        run.Send($"type {code}");
        run.Send("click \"Continue\"");

        Assert.True(run.WaitForText("text: Your account has been successfully created. Please check your email to verify your account before logging in.", 10));
        Assert.Contains("\"newcomer\"", server.Http.GetStringAsync("/api/users/search?query=newcomer").Result);
    }

    [Fact]
    public void EnterInTheConfirmationBoxChecksTheFormFirst()
    {
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        FillRegisterForm(run, probe, "Tr0ub4dor&3y");
        ClickOn(run, probe.Modules.RegisterForm.AcceptTerms);
        ClickOn(run, probe.Modules.RegisterForm.PwConfirmTextBox);
        run.Send("key Enter");

        Assert.True(run.WaitForText("text: Passwords do not match", 10));
        Assert.Null(probe.Modules.RegisterForm.CaptchaToken);
    }

    [Fact]
    public void EnterInTheConfirmationBoxAsksForTheTermsFirst()
    {
        using var server = new OnlineServer();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        FillRegisterForm(run, probe, "Tr0ub4dor&3x");
        run.Send("key Enter");

        // No captcha is shown while the terms are not accepted.
        Assert.Equal(0, probe.Modules.RegisterForm.CaptchaContainer.Alpha);
        Assert.Null(probe.Modules.RegisterForm.CaptchaToken);
    }

    [Fact]
    public void CaptchaThatGetsNoAnswerLeadsBackToTheForm()
    {
        // No server listens here.
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = AddProbe(run);

        FillRegisterForm(run, probe, "Tr0ub4dor&3x");
        ClickOn(run, probe.Modules.RegisterForm.AcceptTerms);
        run.Send("click \"Register\"");

        Assert.True(run.WaitForText("text: The server is unreachable", 10));
        Assert.True(run.RunUntil(() => probe.Modules.RegisterForm.CaptchaContainer.Alpha == 0, 5));
    }

    [Fact]
    public void SetupDownloadsTheTutorialFromTheServer()
    {
        using var server = new OnlineServer();
        // The tutorial is the server's set 21.
        byte[] ddz = File.ReadAllBytes(TestMaps.CreateDdz(Path.Combine(Directory.CreateTempSubdirectory("norlarix-").FullName, "set.ddz")));
        for (int set = 1; set <= 21; set++)
            server.SeedSet(ddz);
        using var run = new GameRun();
        Assert.True(run.WaitForText("text: Proceed"));
        run.Send("click \"Proceed\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SetupScreen));
        var probe = AddProbe(run);

        run.Send("click \"Next\"");
        Assert.True(run.WaitForText("text: Download Tutorial"));
        run.Send("click \"Download Tutorial\"");
        Assert.True(run.RunUntil(() => probe.Maps.GetSetByID(21) != null, 20));
    }

    [Fact]
    public void TutorialDownloadWithNoServerTellsItCannotBeDownloaded()
    {
        using var run = new GameRun();
        Assert.True(run.WaitForText("text: Proceed"));
        run.Send("click \"Proceed\"");
        Assert.True(run.RunUntil(() => run.CurrentScreen is SetupScreen));
        var probe = AddProbe(run);

        run.Send("click \"Next\"");
        Assert.True(run.WaitForText("text: Download Tutorial"));
        run.Send("click \"Download Tutorial\"");
        Assert.True(run.WaitForText("text: This map cannot be downloaded", 20));
        Assert.Empty(probe.Maps.Downloading);
    }

    [Fact]
    public void SignOutEndsTheSession()
    {
        using var server = new OnlineServer();
        using var browser = new Browser();
        WaitForCallbackPort();
        using var run = new GameRun(firstRun: false);
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = SignIn(run);

        Assert.True(run.WaitForText("text: Logout"));
        // The user panel slides in; the button is clicked once it has settled.
        run.Send("wait 1000");
        run.Send("click \"Logout\"");
        Assert.True(run.RunUntil(() => probe.OnlineClient.LoginState == LoginState.Offline));
        Assert.Null(probe.OnlineClient.Self);
        Assert.True(run.WaitForText("text: Login"));
        Assert.Contains("text: Guest", run.Screen());
        // The refresh token kept for the next start is gone.
        Assert.True(run.RunUntil(() => new RawCredentialManager().RetrieveToken(nameof(AuthManager)).Result == null, 5));
    }

    [Fact]
    public void FriendsWhoFollowBackShowOnlineInTheNetworkWindow()
    {
        using var server = new OnlineServer();
        string otherId = (string)server.Seed("/_seed/user", new { name = "other" })["id"]!;
        string playerId = (string)JArray.Parse(server.Http.GetStringAsync("/api/users/search?query=player").Result)[0]["id"]!;
        foreach (var (user, followed) in new[] { ("player", otherId), ("other", playerId) })
        {
            using var follow = new HttpRequestMessage(HttpMethod.Put, $"/api/users/{followed}/relationship") { Content = JsonContent.Create(new { follow = true }) };
            follow.Headers.Authorization = new("Bearer", server.AccessToken(user));
            server.Http.Send(follow).EnsureSuccessStatusCode();
        }
        // "other" is online: connected to the hub, with the presence a game sends.
        var other = new HubConnectionBuilder().WithUrl(OnlineServer.Address + "/hub", o => o.AccessTokenProvider = () => Task.FromResult<string?>(server.AccessToken("other"))).Build();
        other.StartAsync().Wait();
        other.SendAsync("Packet", (int)PacketType.UserPresence, JsonConvert.SerializeObject(new UserPresencePacket { Presence = new UserOnlinePresence { Status = UserStatus.Online } })).Wait();

        try
        {
            using var browser = new Browser();
            WaitForCallbackPort();
            using var run = new GameRun(firstRun: false);
            Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
            var probe = SignIn(run);

            ClickOn(run, probe.Modules.PelmerelNetworkButton);
            Assert.True(run.WaitForText("text: 1 Friends online", 10));
            Assert.Contains("text: other", run.Screen());
        }
        finally
        {
            other.DisposeAsync().AsTask().Wait();
        }
    }

    [Fact]
    public void NewerVersionOnTheFeedIsDownloadedAndPutInPlaceWhenTheGameCloses()
    {
        using var server = new OnlineServer();
        // A package for an older and a newer version than the running 1.0.0, each a small zip.
        foreach (string version in new[] { "0.9.0", "99.0.0" })
        {
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("Notes/version.txt").Open()))
                writer.Write(version);
            server.Http.PutAsync($"/_seed/package/{version}", new ByteArrayContent(zip.ToArray())).Result.EnsureSuccessStatusCode();
        }
        server.Http.PutAsync("/_seed/version/latest", new StringContent("0.9.0")).Result.EnsureSuccessStatusCode();

        string folder;
        using (var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => TestMaps.CreateSet(gamePath)))
        {
            folder = run.Folder;
            Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
            // An older version on the feed is no update.
            var probe = AddProbe(run);
            var check = probe.Updater.PerformUpdate();
            Assert.True(run.RunUntil(() => check.IsCompleted));
            Assert.False(probe.Updater.Pending);
            Assert.DoesNotContain("pending update", run.Screen());

            // The main menu checks again when it comes back.
            server.Http.PutAsync("/_seed/version/latest", new StringContent("99.0.0")).Result.EnsureSuccessStatusCode();
            Assert.True(run.WaitForText("text: Press any key to start"));
            run.Send("key Space");
            run.Send("click \"Play\"");
            Assert.True(run.RunUntil(() => run.CurrentScreen is SongSelection));
            run.Send("click \"Back\"");
            Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
            Assert.True(run.WaitForText("text: NorlaRix has a pending update, Click here to restart it", 10));

            run.Send("quit");
            Assert.True(run.WaitForText("text: Are you sure you want to exit?"));
            run.Send("click \"Yes\"");
            Assert.True(run.RunUntil(() => run.Exited));
        }

        // The game was closed in the folder beside the program (the current directory).
        Assert.Equal("99.0.0", File.ReadAllText(Path.Combine(folder, "Notes", "version.txt")));
    }
}
