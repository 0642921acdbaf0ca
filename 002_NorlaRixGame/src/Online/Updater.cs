using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Logging;

namespace NorlaRix.Game.Online;

/// <summary>
/// Follows the update feed chosen in the settings (MainSettings.UpdateFeed): it asks the server
/// for the newest version on that feed and records an update as pending when it differs from
/// the running version. Nothing is downloaded or run here.
/// </summary>
public class Updater : IDependencyInjectionCandidate
{
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;

    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;

    /// <summary>
    /// Whether a newer version than the running one was found on the feed.
    /// </summary>
    public bool Pending { get; private set; }

    /// <summary>
    /// The version found on the feed, once pending.
    /// </summary>
    private string? PendingVersion { get; set; }

    /// <summary>
    /// Asks the server for the newest version of the chosen feed
    /// (GET {GatewayServer}/api/client/version?feed=latest|major|mandatory, answered with the version
    /// as plain text). Does nothing when the feed is Disabled, when an update is already pending,
    /// or when the server cannot be reached.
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
        if (string.IsNullOrEmpty(version) || version == General.Version)
            return;

        PendingVersion = version;
        Pending = true;
        Overlays.ShowMessage(ServerStrings.PendingUpdate, GameColors.Secondary, 10000, UpdateWithoutRestart, NotificationSource.Updater);
    }

    /// <summary>
    /// Applies a pending update when the game closes. Installing a new version means running its
    /// installer, which the game does not do: the pending version is only logged.
    /// </summary>
    public void UpdateWithoutRestart()
    {
        if (!Pending)
            return;

        Logger.Log($"Version {PendingVersion} is available on the update feed (running {General.Version}); it has to be installed separately.", LoggingTarget.Runtime, LogLevel.Important);
    }
}
