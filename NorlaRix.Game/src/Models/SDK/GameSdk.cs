using System;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.SDK;
using osu.Framework.Allocation;
using osu.Framework.Graphics;

namespace NorlaRix.Game.Models.SDK;

/// <summary>
/// The surface one enabled plugin is handed: the current map and mods, and the game's alerts and
/// messages, shown as coming from the SDK.
/// </summary>
public class GameSdk : GameSdkBase, IDependencyInjectionCandidate
{
    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    [Resolved]
    private OverlayManager OverlayManager { get; set; }

    public override CommonBeatmap CurrentBeatmap => MapManager.CurrentDiff;

    public override Mods CurrentMods => GameBase.Mods;

    public override void ShowAlert(string text, float duration = 5000, NotificationType type = NotificationType.Info)
        => OverlayManager.ShowAlert(text, duration, type);

    public override void ShowMessage(string text, Colour4 colour, float duration = 5000, Action? action = null, bool storeNotification = true)
        => OverlayManager.ShowMessage(text, colour, duration, action, NotificationSource.SDK, storeNotification);
}
