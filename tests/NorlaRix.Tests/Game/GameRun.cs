using System.Diagnostics;
using NorlaRix.Desktop;
using NorlaRix.Desktop.Platform.SecureStorage;
using NorlaRix.Game.Platform.Providers.Desktop;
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
/// the current directory point at a new temporary folder, so do the framework's settings). Time
/// runs four times faster.
/// </summary>
public sealed class GameRun : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("norlarix-").FullName;
    public string GamePath => Path.Combine(Folder, ".local/share/NorlaRix");
    public DesktopGame Game { get; }
    public DesktopGameHost Host { get; }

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

        Host = new DesktopGameHost("NorlaRix", new HostOptions(), new StopwatchClock(true) { Rate = 4 });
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
            Host.RunFrames(Game, 1);
        }
        return true;
    }

    public bool Exited => Host.ExitRequested;

    /// <summary>Sends a window command line and runs frames until the window has taken it.</summary>
    public void Send(string command)
    {
        window.Enqueue(command);
        RunUntil(() => false, 0.3);
    }

    /// <summary>What the window's "screen" command prints.</summary>
    public string Screen()
    {
        output.GetStringBuilder().Clear();
        window.Enqueue("screen");
        RunUntil(() => output.ToString().Length > 0, 10);
        return output.ToString();
    }

    public bool WaitForText(string text, double seconds = 30)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!Screen().Contains(text))
        {
            if (Host.ExitRequested || stopwatch.Elapsed.TotalSeconds > seconds)
                return false;
            RunUntil(() => false, 0.2);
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
