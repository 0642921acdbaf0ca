using NorlaRix.Game;
using NorlaRix.Game.Enums;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Elements;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Platform;
using SixLabors.ImageSharp.PixelFormats;

namespace NorlaRix.Tests.Game;

[Collection("Game")]
public class ModuleTests
{
    /// <summary>
    /// Added to the game to reach what it caches for injection.
    /// </summary>
    private class Probe : Drawable
    {
        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;

        [Resolved]
        public Registry Registry { get; private set; } = null!;

        [Resolved]
        public Clipboard Clipboard { get; private set; } = null!;

        [Resolved]
        public OnlineClient OnlineClient { get; private set; } = null!;

        [Resolved]
        public OverlayManager Overlays { get; private set; } = null!;
    }

    private static Probe Start(GameRun run)
    {
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        var probe = new Probe();
        run.Game.Add(probe);
        Assert.True(run.RunUntil(() => probe.IsLoaded));
        return probe;
    }

    /// <summary>Clicks the middle of a drawable that shows no text, as a taskbar icon.</summary>
    private static void Click(GameRun run, Drawable drawable)
    {
        var centre = drawable.ScreenSpaceDrawQuad.Centre;
        run.Send(FormattableString.Invariant($"click {centre.X} {centre.Y}"));
    }

    /// <summary>Types 5.5 over the box showing the track speed and commits it with one Enter; game.ini then holds it.</summary>
    private static void SetTrackSpeed(GameRun run, string shown)
    {
        run.Send($"click \"{shown}\"");
        run.Send("key Control+A");
        run.Send("type 5.5");
        run.Send("key Enter");
        Assert.Contains("TrackSpeed = 5.5", File.ReadAllLines(Path.Combine(run.GamePath, "game.ini")));
    }

    [Fact]
    public void SettingsGameplayPageWritesTheTrackSpeedToGameIni()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        Assert.True(run.ShowTaskbar(probe.Modules));
        Click(run, probe.Modules.SettingsButton);
        Assert.True(run.WaitForText("text: Server (Online) Status"));
        run.Send("click \"Gameplay\"");
        Assert.True(run.WaitForText("text: Track Speed"));
        SetTrackSpeed(run, "3.0");

        // A comma is no thousands separator: "1,5" is not read as fifteen, the maximum.
        run.Send("click \"5.5\"");
        run.Send("key Control+A");
        run.Send("type 1,5");
        run.Send("key Enter");
        Assert.DoesNotContain("TrackSpeed = 15", File.ReadAllLines(Path.Combine(run.GamePath, "game.ini")));
    }

    [Fact]
    public void NotificationCentreListsStoredMessagesAndRunningTasks()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);
        string file = Path.Combine(run.Folder, "notes.txt");
        File.WriteAllText(file, "text");

        run.Send($"drop {file}");
        Assert.True(run.WaitForText("text: Unsupported File"));
        // Downloads and uploads put their task in the centre this way (MapManager, InstallTutorial).
        var task = new NorlaRixTask("Downloading Band - Song", Colour4.Orange, NotificationSource.Server, 4);
        probe.Modules.NotifCenter.StoreTask(task);
        task.SetProgress(1);

        // The toast shows over the clock until it goes.
        Assert.True(run.RunUntil(() => !probe.Overlays.Children.OfType<Notification>().Any()));
        Assert.True(run.ShowTaskbar(probe.Modules));
        Click(run, probe.Modules.DateTimeContainer);
        Assert.True(run.WaitForText("text: Running tasks"));
        string screen = run.Screen();
        Assert.Contains("text: Downloading Band - Song", screen);
        Assert.Contains("text: System", screen);
        Assert.Contains("text: Unsupported File", screen);

        task.Complete();
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: Running tasks")));
        Assert.Contains("text: Unsupported File", run.Screen());

        // A message that comes while the centre is open is listed there, not stacked among the toasts.
        Assert.True(run.RunUntil(() => probe.Overlays.Notifications.Count == 0));
        var toasts = probe.Overlays.Children.OfType<Notification>().ToList();
        run.Send($"drop {file}");
        Assert.True(run.RunUntil(() => probe.Overlays.Children.OfType<Notification>().Except(toasts).Any()));
        Assert.Empty(probe.Overlays.Notifications);

        // The clock closes the centre it opened (once the toast over it has gone).
        Assert.True(run.RunUntil(() => !probe.Overlays.Children.OfType<Notification>().Any()));
        Click(run, probe.Modules.DateTimeContainer);
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: Unsupported File")));

        // Of two messages in a row, the newer shows at the top and the older moves below it.
        run.Send($"drop {file}");
        var first = Assert.Single(probe.Overlays.Notifications);
        run.Send($"drop {file}");
        var second = Assert.Single(probe.Overlays.Notifications, n => n != first);
        Assert.True(run.RunUntil(() => !first.Transforms.Any() && !second.Transforms.Any()));
        Assert.True(second.Y < first.Y);
    }

    [Fact]
    public void HelpMenuShowsTheKeysOfTheCurrentScreen()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        Assert.True(run.ShowTaskbar(probe.Modules));
        Click(run, probe.Modules.HelpMenuButton);
        Assert.True(run.WaitForText("text: Toggle Taskbar"));
        string screen = run.Screen();
        Assert.Contains("text: F12", screen);
        Assert.Contains("text: Previous song", screen);
    }

    [Fact]
    public void WikiWithNoNetworkShowsItsLoadingErrorOnceOpened()
    {
        using var run = new GameRun(firstRun: false);
        // The closed wiki loads nothing, so no error shows at start.
        Assert.False(run.WaitForText("text: Error while loading the wiki", 3));
        var probe = Start(run);

        Assert.True(run.ShowTaskbar(probe.Modules));
        Click(run, probe.Modules.WikiMenuButton);
        Assert.True(run.WaitForText("text: Error while loading the wiki: The server (GitHub) didn't responded  Click to retry."));
    }

    [Fact]
    public void WikiListsTheServersPagesAndItsLinksOpenInTheGame()
    {
        using var server = new OnlineServer();
        foreach (var (path, markdown) in new[]
                 {
                     ("FAQ.md", "# Questions"),
                     ("Game/Controls.md", "# Keys"),
                     ("Gameplay/Introduction.md", "[Beatmap Manager](/wiki/Gameplay/Beatmap%20Manager) tells where maps come from.\n\n# Playing"),
                     ("Gameplay/Beatmap Manager.md", "# Downloading maps")
                 })
            server.Http.PutAsync("/_seed/wiki/" + path, new StringContent(markdown)).Result.EnsureSuccessStatusCode();
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        Assert.True(run.ShowTaskbar(probe.Modules));
        Click(run, probe.Modules.WikiMenuButton);
        Assert.True(run.WaitForText("text: FAQ", 10));
        var folders = probe.Modules.Wiki.NavigationMenu.MainSection.ScrollContent.OfType<FolderButton>().ToList();
        // A folder lists only its own pages, not those of a folder whose name starts with its own.
        Assert.Single(folders.Single(f => f.WikiNode.Name == "Game").FolderContent);
        var folder = folders.Single(f => f.WikiNode.Name == "Gameplay");
        run.Send("click \"Gameplay\"");
        // Its pages are clicked once the folder has unfolded.
        Assert.True(run.RunUntil(() => folder.HideableContainer.Height == folder.FolderContent.Height));
        run.Send("click \"Introduction\"");
        Assert.True(run.WaitForText("text: Playing", 10));

        // The link starts the page's first line.
        var page = probe.Modules.Wiki.Renderer.ScreenSpaceDrawQuad.TopLeft;
        run.Send(FormattableString.Invariant($"click {page.X + 30} {page.Y + 30}"));
        Assert.True(run.WaitForText("text: Downloading maps", 10));
    }

    [Fact]
    public void ScreensaverStartsAfterThreeIdleMinutesAndStopsOnInput()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);
        var screenSaver = run.Game.Children.OfType<ScreenSaver>().Single();
        Assert.Equal(0, screenSaver.Alpha);
        Assert.Equal(UserStatus.Online, probe.OnlineClient.SelfPresence.Status);

        // The user has not touched anything for just over three minutes: an online player is away.
        GameBase.LastActive = GameBase.UtcTime - 181_000;
        Assert.True(run.RunUntil(() => screenSaver.Alpha == 1, 10));
        Assert.NotEmpty(screenSaver.Quads);
        Assert.Equal(UserStatus.Away, probe.OnlineClient.SelfPresence.Status);

        run.Send("key Space");
        Assert.True(run.RunUntil(() => screenSaver.Alpha == 0, 10));
        Assert.Empty(screenSaver.Quads);
        Assert.Equal(UserStatus.Online, probe.OnlineClient.SelfPresence.Status);
    }

    [Fact]
    public void ControlF9CopiesAScreenshotAndSavesItInScreenshots()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        run.Send("key Control+F9");
        Assert.True(run.WaitForText("text: Screenshot Copied into clipboard !"));
        Assert.True(run.RunUntil(() => Directory.Exists(Path.Combine(run.GamePath, "Screenshots")) && Directory.GetFiles(Path.Combine(run.GamePath, "Screenshots"), "*.png").Length == 1));
        Assert.NotNull(probe.Clipboard.GetImage<Rgba32>());
    }

    [Fact]
    public void ControlF5OpensTheDebugRegistryAndValidationStopsScoreSubmission()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        run.Send("key Control+F5");
        Assert.True(run.WaitForText("text: Debug Registry"));
        Assert.True(probe.Registry.InternalRegistry.CanSubmitScores.Value);
        run.Send("click \"Validation\"");
        Assert.True(run.RunUntil(() => !probe.Registry.InternalRegistry.CanSubmitScores.Value, 5));
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: Validation"), 5));
        Assert.Contains("text: PlayerRegistry", run.Screen());

        // A number typed into a setting and committed with one Enter is saved.
        run.Send("click \"GameConfigManager\"");
        Assert.True(run.WaitForText("text: TrackSpeed<Single>"));
        SetTrackSpeed(run, "3");
    }

    [Fact]
    public void LinksAskBeforeLeavingTheGameAndWikiLinksOpenTheWiki()
    {
        using var run = new GameRun(firstRun: false);
        var probe = Start(run);

        run.Game.Open("https://example.org/page", warn: true);
        Assert.True(run.WaitForText("text: You are about to open an external link. Are you sure you want to open https://example.org/page?"));
        run.Send("click \"No\"");
        Assert.True(run.RunUntil(() => !run.Screen().Contains("text: External Link"), 10));

        // A link under the game's website is handled inside the game; with no wiki loaded the page cannot be found.
        run.Game.Open(General.WebURL + "wiki/Gameplay/Introduction");
        Assert.True(run.WaitForText("text: Could not open the page"));
        Assert.True(probe.Modules.WikiMenuButton.Active);
    }
}
