using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Common.Server.Packets.Chat;
using NorlaRix.Common.Server.Users;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Online;
using NorlaRix.Game.Online.SignalR;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.enums;
using NorlaRix.Game.UI.Screens;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using AudioManager = NorlaRix.Game.Managers.AudioManager;

namespace NorlaRix.Tests.Game;

/// <summary>
/// The setup tab, the design scripting view and the chat, each in the running game.
/// </summary>
[Collection("Game")]
public class DrawableTests
{
    /// <summary>
    /// Added to the game to reach what it caches for injection.
    /// </summary>
    private class Probe : Drawable
    {
        [Resolved]
        public MapManager MapManager { get; private set; } = null!;

        [Resolved]
        public AudioManager AudioManager { get; private set; } = null!;
    }

    /// <summary>
    /// Waits for the main menu with the set playing, then opens the editor on its difficulty.
    /// </summary>
    private static Editor OpenEditor(GameRun run)
    {
        var probe = new Probe();
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        run.Game.Add(probe);
        Assert.True(run.RunUntil(() => probe.IsLoaded && probe.MapManager.CurrentDiff != null && probe.AudioManager.CurrentTrack != null));

        var editor = new Editor(probe.MapManager.CurrentDiff!);
        run.Game.ScreenManager.Push(editor);
        Assert.True(run.RunUntil(() => editor.IsLoaded && run.CurrentScreen == editor));
        return editor;
    }

    [Fact]
    public void SetupTabChangesTheTitleAndTheSavedMapHoldsIt()
    {
        string setFolder = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath => setFolder = TestMaps.CreateSet(gamePath));
        var editor = OpenEditor(run);

        // The editor opens on the setup tab; the title field shows the map's title.
        Assert.True(run.WaitForText("text: Song"));
        run.Send("click \"Song\"");
        run.Send("key Control+A");
        run.Send("type New Title");
        run.Send("key Enter");

        Assert.Equal("New Title", editor.WorkingMap.Title);
        Assert.True(editor.PendingChanges);

        run.Send("key Control+S");
        Assert.True(run.RunUntil(() => !editor.PendingChanges));

        var saved = Directory.GetFiles(setFolder, "*.map.json")
                             .Select(f => JsonConvert.DeserializeObject<CommonBeatmap>(File.ReadAllText(f))!)
                             .Single();
        Assert.Equal("New Title", saved.Title);
        Assert.Equal("Band", saved.Artist);
    }

    [Fact]
    public void DesignScriptThatMovesAnElementChangesTheDesignTheScriptingViewHandsBack()
    {
        string setFolder = null!;
        using var run = new GameRun(firstRun: false, prepareGameFolder: gamePath =>
        {
            var chart = TestMaps.Chart();
            chart.DesignboardFile = "Main.design.json";
            setFolder = TestMaps.CreateSet(gamePath, charts: chart);
            File.WriteAllText(Path.Combine(setFolder, "Main.design.json"), JsonConvert.SerializeObject(new BeatmapDesign()));
            Directory.CreateDirectory(Path.Combine(setFolder, "design"));
            File.WriteAllText(Path.Combine(setFolder, "design", "main.js"), MoveScript(300));
        });
        var editor = OpenEditor(run);

        run.Send("key F4");
        Assert.True(run.RunUntil(() => editor.DesignMenu.CurrentDesign != null));
        run.Send("click \"Scripting\"");
        run.Send("click \"Start/Stop Scripting\"");

        Assert.True(run.RunUntil(() => MovedTo(editor.DesignMenu.CurrentDesign) == 300));
        Assert.True(editor.DesignMenu.DesignChanged);

        // While scripting runs, a changed script runs again and its design replaces the last one.
        File.WriteAllText(Path.Combine(setFolder, "design", "main.js"), MoveScript(700));
        Assert.True(run.RunUntil(() => MovedTo(editor.DesignMenu.CurrentDesign) == 700));

        run.Send("key Control+S");
        Assert.True(run.RunUntil(() => !editor.PendingChanges));
        var saved = JsonConvert.DeserializeObject<BeatmapDesign>(File.ReadAllText(Path.Combine(setFolder, "Main.design.json")))!;
        Assert.Equal(700, MovedTo(saved));
    }

    /// <summary>
    /// A box that moves from X 100 at the start to the given X at one second.
    /// </summary>
    private static string MoveScript(int x) => $$"""
        var box = new DesignableBox();
        box.EndTime = 4000;
        box.X(100, 0);
        box.X({{x}}, 1000, Easing.OutQuint);
        Game.Design.ForegroundLayer.Add(box);
        """;

    /// <summary>
    /// The X the design's one box moves to last, or null.
    /// </summary>
    private static float? MovedTo(BeatmapDesign? design)
    {
        var box = design?.ForegroundLayer.OfType<DesignableBox>().SingleOrDefault();
        var last = box?.Keyframes.Where(k => k.Transformation == DesignableTransformationType.X).MaxBy(k => k.AudioTime);
        return last == null ? null : Convert.ToSingle(last.Value);
    }

    /// <summary>
    /// Reaches the modules, the online client and the injection container of the game.
    /// </summary>
    private class NetworkProbe : Drawable
    {
        [Resolved]
        public ModulesOverlay Modules { get; private set; } = null!;

        [Resolved]
        public OnlineClient OnlineClient { get; private set; } = null!;

        [Resolved]
        public DependencyContainer Dependencies { get; private set; } = null!;
    }

    [Fact]
    public void ChatViewShowsTheMessageAPublicMessagePacketBrings()
    {
        using var run = new GameRun(firstRun: false);
        var probe = new NetworkProbe();
        Assert.True(run.RunUntil(() => run.CurrentScreen is MainMenu));
        run.Game.Add(probe);
        Assert.True(run.RunUntil(() => probe.IsLoaded && probe.Modules.PelmerelNetwork.IsLoaded));

        // Stands for a signed-in session (OnlineClient sets Self when it connects).
        typeof(OnlineClient).GetProperty(nameof(OnlineClient.Self))!
                            .SetValue(probe.OnlineClient, new User { ID = "1", Name = "player", Presence = new UserOnlinePresence { Status = UserStatus.Online } });

        var window = probe.Modules.PelmerelNetwork;
        var chat = window.ChatView;

        // The channel list as the server gives it, with one message of its history already read.
        var general = new Channel("general", 1);
        general.Messages.Add(new PublicMessage { ID = 10, ChannelID = 1, SenderID = "1", SenderName = "player", DateTime = DateTime.UtcNow.AddHours(-1), Content = "earlier message" });
        chat.Channels.Add(general);
        chat.ReloadChannels();

        // The taskbar slides down as the window opens; clicks wait until it is in place.
        probe.Modules.OpenModule(window);
        Assert.True(run.RunUntil(() => window.IsActive && probe.Modules.Y == 0));
        Assert.Equal(View.Chat, window.CurrentView);

        Assert.True(run.WaitForText("text: general"));
        run.Send("click \"general\"");
        Assert.Same(general, chat.CurrentChannel);
        Assert.True(chat.IsWritable);
        Assert.True(run.WaitForText("earlier message"));

        // The packet as the hub delivers it to the handler of its type.
        var packet = new PublicMessage { ID = 11, ChannelID = 1, SenderID = "2", SenderName = "friend", DateTime = DateTime.UtcNow, Content = "hello from the hub" };
        var handlers = new SignalRHandlers();
        probe.Dependencies.Inject(handlers);
        handlers.PublicMessage(JsonConvert.DeserializeObject<PublicMessage>(JsonConvert.SerializeObject(packet))!);

        Assert.True(run.WaitForText("hello from the hub"));
        Assert.Contains(chat.MainContainer.OfType<MessageSprite>(), m => m.Message.ID == 11 && m.Message.SenderName == "friend");
        Assert.Equal(2, general.Messages.Count);

        // A reader scrolled up to the history stays there when a new message comes in.
        for (int i = 0; i < 30; i++)
            handlers.PublicMessage(new PublicMessage { ID = 12 + i, ChannelID = 1, SenderID = $"{2 + i % 2}", SenderName = "friend", DateTime = DateTime.UtcNow, Content = $"line {i}" });
        Assert.True(run.RunUntil(() => general.Messages.Count == 32 && chat.MainContainer.ScrollableExtent > 100));
        // The view follows each message 20 ms of game time after it is drawn; then the reader scrolls up.
        run.RunFor(200);
        run.Game.Schedule(() => chat.MainContainer.ScrollToStart(false));
        Assert.True(run.RunUntil(() => chat.MainContainer.Current == 0));
        handlers.PublicMessage(new PublicMessage { ID = 50, ChannelID = 1, SenderID = "2", SenderName = "friend", DateTime = DateTime.UtcNow, Content = "while reading" });
        Assert.True(run.RunUntil(() => chat.MainContainer.OfType<MessageSprite>().Any(m => m.Message.ID == 50)));
        run.RunFor(200);
        Assert.Equal(0, chat.MainContainer.Current);
    }
}
