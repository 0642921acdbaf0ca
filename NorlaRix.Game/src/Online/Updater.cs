using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;

namespace NorlaRix.Game.Online;

/// <summary>
/// Follows the update feed chosen in the settings (MainSettings.UpdateFeed): it asks the server
/// for the newest version on that feed and, when it is newer than the running version, downloads
/// that version's package (a zip of the program's files). The package is put in place of the
/// program's files when the game closes, so the next start runs the new version.
/// </summary>
public class Updater : IDependencyInjectionCandidate
{
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    /// <summary>
    /// Whether a newer version than the running one was found on the feed and downloaded.
    /// </summary>
    public bool Pending { get; private set; }

    /// <summary>
    /// The downloaded package, once pending.
    /// </summary>
    private byte[]? Package { get; set; }

    private bool _install, _restart;

    /// <summary>
    /// Asks the server for the newest version of the chosen feed
    /// (GET {GatewayServer}/api/client/version?feed=latest|major|mandatory, answered with the version
    /// as plain text) and, when it is newer than the running one, downloads its package
    /// (GET {GatewayServer}/api/client/download?version=X). Does nothing when the feed is Disabled,
    /// when an update is already pending, or when the server cannot be reached.
    /// </summary>
    public async Task PerformUpdate()
    {
        var feed = GameConfigManager.Get<UpdateFeed>(MainSettings.UpdateFeed);
        if (feed == UpdateFeed.Disabled || Pending)
            return;

        var request = new DeltaWebRequest(HttpMethod.Get, $"{OnlineHttpConstants.GatewayServer}/api/client/version", new Dictionary<string, string>
        {
            { "feed", feed.ToString().ToLowerInvariant() }
        });
        await request.AsyncPerform();
        if (request.Response is not { IsSuccessStatusCode: true })
            return;

        string? version = request.GetString()?.Trim();
        if (!Version.TryParse(version, out var found) || found <= Version.Parse(General.Version))
            return;

        var download = new DeltaWebRequest(HttpMethod.Get, $"{OnlineHttpConstants.GatewayServer}/api/client/download", new Dictionary<string, string>
        {
            { "version", version }
        });
        await download.AsyncPerform();
        if (download.Response is not { IsSuccessStatusCode: true })
            return;

        Package = await download.Response.Content.ReadAsByteArrayAsync();
        Pending = true;
        Overlays.ShowMessage(ServerStrings.PendingUpdate, GameColors.Secondary, 10000, UpdateAndRestart, NotificationSource.Updater);
    }

    /// <summary>
    /// Has a pending update put in place of the program's files when the game closes (Install).
    /// </summary>
    public void UpdateWithoutRestart() => _install = Pending;

    /// <summary>
    /// The notice's click: the update is put in place when the game closes, the program is then
    /// started again, and the game is asked to close.
    /// </summary>
    private void UpdateAndRestart()
    {
        UpdateWithoutRestart();
        _restart = true;
        GameBase.RequestExit();
    }

    /// <summary>
    /// Run as the game is disposed, once its frames have stopped: the package's files are written
    /// over the program's (the folder relative paths resolve in, set beside the program at start).
    /// Each file is written under a new name and renamed over the old one, so the files the running
    /// program still has open stay whole, and the next start opens the new ones.
    /// </summary>
    public void Install()
    {
        if (!_install)
            return;

        using (var archive = new ZipArchive(new MemoryStream(Package!)))
        {
            foreach (var entry in archive.Entries)
            {
                string path = Path.GetFullPath(entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                if (entry.Name.Length == 0)
                    continue;

                entry.ExtractToFile(path + ".update", true);
                File.Move(path + ".update", path, true);
            }
        }

        if (!_restart)
            return;

        // The program as it was started: its own executable, or dotnet given the program's dll
        // (the first of the command-line arguments).
        string[] arguments = Environment.GetCommandLineArgs();
        Process.Start(Environment.ProcessPath!, Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? arguments : arguments[1..]);
    }
}
