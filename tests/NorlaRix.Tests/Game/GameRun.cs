using System.Diagnostics;
using NorlaRix.Desktop;
using NorlaRix.Desktop.Platform.SecureStorage;
using NorlaRix.Game.Platform.Providers.Desktop;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Platform;
using osu.Framework.Screens;
using osu.Framework.Timing;
using OperatingSystem = NorlaRix.Game.Enums.OperatingSystem;

namespace NorlaRix.Tests.Game;

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection
{
}

/// <summary>
/// The desktop game as Program starts it, on the headless host, in a fresh game folder (HOME and
/// the current directory point at a new temporary folder, so do the framework's settings). Every
/// frame moves the game's time on by the same step, so a test's frames and what they see are the same on
/// a fast machine and on a busy one.
/// </summary>
public sealed class GameRun : IDisposable
{
    /// <summary>
    /// The game time of one frame: about 60 frames a second, in whole milliseconds, so that every frame
    /// is at least the player's replay recording interval (1000/60 ms) from the last and records its keys.
    /// </summary>
    public const double FRAME_TIME = 17;

    public string Folder { get; } = Directory.CreateTempSubdirectory("norlarix-").FullName;
    public string GamePath => Path.Combine(Folder, ".local/share/NorlaRix");
    public DesktopGame Game { get; }
    public DesktopGameHost Host { get; }

    private readonly ManualClock clock = new() { IsRunning = true };
    private readonly HeadlessWindow window;
    private readonly StringWriter output = new();
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private readonly string? previousHome = Environment.GetEnvironmentVariable("HOME");

    public GameRun(bool firstRun = true, Action<string>? prepareGameFolder = null)
    {
        Environment.SetEnvironmentVariable("HOME", Folder);
        Directory.SetCurrentDirectory(Folder);
        Directory.CreateDirectory(GamePath);
        if (!firstRun)
            File.WriteAllText(Path.Combine(GamePath, "game.ini"), "WarnEpilepsy = False\n");
        prepareGameFolder?.Invoke(GamePath);
        MainMenu.Locked = true;

        Host = new DesktopGameHost("NorlaRix", new HostOptions(), clock);
        window = (HeadlessWindow)Host.Window;
        window.Input = null;
        window.Output = output;
        Game = new DesktopGame(new UnixProvider(false) { OperatingSystem = OperatingSystem.Linux, SecureStorage = new RawCredentialManager() });
    }

    public IScreen? CurrentScreen => Game.ScreenManager.CurrentScreen;

    /// <summary>Runs frames until the condition holds or the game exits; false after the timeout (real seconds).</summary>
    public bool RunUntil(Func<bool> condition, double seconds = 30)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!condition())
        {
            if (Host.ExitRequested || stopwatch.Elapsed.TotalSeconds > seconds)
                return condition();
            runFrame();
        }
        return true;
    }

    /// <summary>Runs frames over the given span of game time (milliseconds).</summary>
    public void RunFor(double milliseconds)
    {
        double end = clock.CurrentTime + milliseconds;
        while (clock.CurrentTime < end && !Host.ExitRequested)
            runFrame();
    }

    private void runFrame()
    {
        clock.CurrentTime += FRAME_TIME;
        Host.RunFrames(Game, 1);
    }

    public bool Exited => Host.ExitRequested;

    /// <summary>Sends a window command line and runs frames over a second of game time, so the window takes it and the game answers.</summary>
    public void Send(string command)
    {
        window.Enqueue(command);
        RunFor(1000);
    }

    /// <summary>What the window's "screen" command prints.</summary>
    public string Screen()
    {
        output.GetStringBuilder().Clear();
        window.Enqueue("screen");
        RunUntil(() => output.ToString().Length > 0, 10);
        return output.ToString();
    }

    /// <summary>
    /// Runs frames until the taskbar's buttons stand side by side. The taskbar lays them out again at most every 300 ms of
    /// real time, so a button that widened as the taskbar first showed covers its neighbour until then.
    /// </summary>
    public bool WaitForTaskbarLayout(ModulesOverlay modules)
        => RunUntil(() => modules.TasksArea.Children.Zip(modules.TasksArea.Children.Skip(1)).All(pair => pair.Second.X <= pair.First.X - pair.First.Width));

    /// <summary>Shows the taskbar (F12), once its buttons stand side by side.</summary>
    public bool ShowTaskbar(ModulesOverlay modules)
    {
        Send("key F12");
        return WaitForTaskbarLayout(modules);
    }

    public bool WaitForText(string text, double seconds = 30)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!Screen().Contains(text))
        {
            if (Host.ExitRequested || stopwatch.Elapsed.TotalSeconds > seconds)
                return false;
            RunFor(200);
        }
        return true;
    }

    public void Dispose()
    {
        Game.Dispose();
        Host.Dispose();
        Directory.SetCurrentDirectory(previousDirectory);
        Environment.SetEnvironmentVariable("HOME", previousHome);
    }
}
