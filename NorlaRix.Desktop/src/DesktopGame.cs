/*
 * Runs the desktop game. On load it refuses to run as a secondary instance and caps the background
 * frame rate. It then parses maps and scores and pushes the first screen: a debug screen in debug
 * builds, the intro otherwise. Battery state comes from SDL, and mouse wheel input that reaches
 * the game changes the volume.
 */
using osu.Framework.Allocation;
using osu.Framework.Logging;
using osu.Framework.Screens;
using NorlaRix.Desktop.Platform;
using NorlaRix.Game;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Models.System;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Development;
using osu.Framework.Input.Events;

namespace NorlaRix.Desktop;

public class DesktopGame : GameBase
{
    public override BatteryInfo BatteryInfo { get; } = new SDL2BatteryInfo();

    public DesktopGame(IPlatformProvider provider)
        : base(provider)
    {
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        if (!Host.IsPrimaryInstance)
        {
            Logger.Log("NorlaRix does not support multiple running instances.", LoggingTarget.Runtime, LogLevel.Error);
            // Exit code 0 ends the process before LoadComplete can parse maps or push a screen.
            Environment.Exit(0);
        }
        
        // prevent the host from running at very high frame rates in the background
        Host.MaximumInactiveHz = 60;
    }

    protected override void LoadComplete()
    {
        base.LoadComplete();

        #region Maps/Plays

        MapManager.FullParse();
        ScoreManager.ParseScores();
        #endregion

        if (DebugUtils.IsDebugBuild)
        {
            ScreenManager.Push(new Debug());
        }
        else
        {
            ScreenManager.Push(new IntroAnim());
        }
    }

    protected override bool OnScroll(ScrollEvent e)
    {
        // A positive Y delta steps the volume by +1 and any other delta by -1, and returning true
        // marks the event handled.
        Volume.Adjust(GlobalInput.VolumeUp, e.ScrollDelta.Y > 0 ? 1 : -1);
        return true;
    }
}
