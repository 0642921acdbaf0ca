/*
 * Offers two optional downloads during setup: one tutorial beatmap set and a fixed bundle of sets
 * keyed by set ID. On load, each button is greyed out and disabled if MapManager already finds its
 * sets, so a finished download cannot be started again. A click disables the button at once and
 * hands the download to TaskUtils.LongRun. The bundle also reports progress through a NorlaRixTask
 * stored in the notification center. When the download ends, Schedule returns to the update
 * thread, where the sets are checked again before the button is marked as installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osuTK;
using NorlaRix.Game.UI.Elements.TaskBar.Modules;
// ReSharper disable AsyncVoidMethod. Unavoidable here since we have to call an async function inside void.

namespace NorlaRix.Game.UI.Elements.SetupScreen;

public partial class InstallTutorial : Container
{
    // Can't say that I'm proud of it but it works ¯\_(ツ)_/¯
    private readonly Dictionary<long, string> _bundle = new()
    {
        { 2, "Alan Walker - Alone" },
        { 20, "Sam Tinnesz - Play With Fire" },
        { 26, "Surii - Kuuchuu Bunkai" },
        { 18, "League of Legends - Rise" },
        { 41, "Sakamata Chloe - Hurt You" },
        { 16, "LeaF - Alice in Misanthrope" },
        { 66, "Andrew Prahlow - Outer Wild" },
        { 67, "MDK - Press Start" },
    };

    /// <summary>
    /// Shown as the tutorial button's tooltip description until the tutorial is found installed.
    /// </summary>
    private const string TUTORIAL_NAME = "Galrerel - NorlaRix Tutorial";
    
    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;
    
    [Resolved]
    private ModulesOverlay ModulesOverlay { get; set; } = null!;
    
    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    /// <summary>
    /// Kept as fields so the click handlers and their scheduled callbacks can grey out the same
    /// buttons built in Load.
    /// </summary>
    private UIButton _downloadBundle = null!;
    private UIButton _downloadTutorial = null!;

    /// <summary>
    /// Runs after the [Resolved] properties are injected, which is why MapManager can already be
    /// queried for the installed checks below.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        Anchor = Origin = Anchor.Centre;
        Width = 1920;
        Height = 940;
        
        AddInternal(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
        {
            Width = 1500,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre,
            Text = SetupStrings.InstallTutorialPrompt,
            TextAnchor = Anchor.TopCentre,
            Y = -300
        });
        
        // Both buttons sit at Y -200 on either side of centre: this one has a bottom-right origin
        // at X -5 and the bundle one a bottom-left origin at X 5, leaving a 10-unit gap.
        _downloadTutorial = new UIButton(
            SetupStrings.DownloadTutorial,
            new Vector2(-5, 0),
            new Vector2(400, 70),
            GameColors.Secondary,
            DownloadTutorial,
            Anchor.Centre,
            Anchor.BottomRight
        )
        {
            TooltipText = SetupStrings.InstallTutorialTooltip,
            TooltipDesc = TUTORIAL_NAME,
            Y = -200
        };

        // The tooltip description lists every bundle entry's value, one per line.
        _downloadBundle = new UIButton(
            SetupStrings.DownloadBundle,
            new Vector2(5, 0),
            new Vector2(400, 70),
            GameColors.Secondary,
            DownloadBundle,
            Anchor.Centre,
            Anchor.BottomLeft
        )
        {
            TooltipText = SetupStrings.InstallBundleTooltip,
            TooltipDesc = string.Join("\n", _bundle.Select(x => x.Value)),
            Y = -200
        };
        
        // Set ID 21 is the same ID that DownloadTutorialTask downloads, so finding it means the
        // tutorial is already present.
        if (MapManager.GetSetByID(21) != null)
        {
            _downloadTutorial.HandleInput = false;
            _downloadTutorial.Alpha = 0.5f;
            _downloadTutorial.TooltipText = SetupStrings.InstallTutorialInstalled;
            _downloadTutorial.TooltipDesc = string.Empty;
        }

        // ReSharper disable once ConvertClosureToMethodGroup
        if (_bundle.All(s => MapManager.GetSetByID(s.Key) != null))
        {
            // Only reached when every bundle set is found. If even one is missing the button stays
            // active, and a click then downloads only the missing sets.
            _downloadBundle.HandleInput = false;
            _downloadBundle.Alpha = 0.5f;
            _downloadBundle.TooltipText = SetupStrings.InstallBundleInstalled;
            _downloadBundle.TooltipDesc = string.Empty;
        }
        
        AddInternal(_downloadTutorial);
        AddInternal(_downloadBundle);

        // The image starts at the centre with a top-left origin, filling the right half. The text
        // below uses a top-right origin at the same Y, mirroring it on the left half.
        AddInternal(new Sprite
        {
            Texture = textures.Get("Setup/beatmapManager.png"),
            Anchor = Anchor.Centre,
            Origin = Anchor.TopLeft,
            Y = -100,
            Height = 540,
            Width = 960
        });
        
        AddInternal(
        new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
        {
            Width = 960,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopRight,
            Y = -100,
            Text = SetupStrings.GetNewMaps,
            TextAnchor = Anchor.CentreRight,
            Padding = new MarginPadding(20)
        });
    }

    private void DownloadBundle()
    {
        // Opens the notification center first so the progress task stored below is visible. The
        // button is disabled right away so a second click cannot start a parallel run.
        ModulesOverlay.OpenModule(ModulesOverlay.NotifCenter);
        _downloadBundle.HandleInput = false;
        _downloadBundle.Alpha = 0.5f;
        _downloadBundle.TooltipText = MapManagerStrings.Downloading;
        _downloadBundle.TooltipDesc = string.Empty;
        
        // The task's total equals the bundle count, which matches the 1-based progress values that
        // DownloadBundleTask reports.
        var task = new NorlaRixTask($"Downloading Bundle (0/{_bundle.Count})", GameColors.Secondary, NotificationSource.System, _bundle.Count, () =>
        {
            Overlays.ShowMessage("Bundle Download completed!", GameColors.Tertiary);
        });
        // Stored before the background work starts, so the first SetProgress call already updates
        // a task the center shows.
        ModulesOverlay.NotifCenter.StoreTask(task);
        
        TaskUtils.LongRun(() => DownloadBundleTask(task)); // not calling it directly to avoid locking the main thread
    }

    /// <summary>
    /// Downloads sets one at a time, awaiting each before the next, in dictionary enumeration
    /// order.
    /// </summary>
    private async void DownloadBundleTask(NorlaRixTask task)
    {
        var i = 1;
        foreach (var (beatmapSetId, artist) in _bundle)
        {
            // Progress is set before each entry is handled. With 8 entries the last call reads
            // (8/8) while the final download may still be running; Complete marks the real end.
            task.SetProgress(i, $"Downloading Bundle ({i}/{_bundle.Count})");
            // Sets that are already present still advance the counter, so progress reaches the
            // total without downloading them.
            if (MapManager.GetSetByID(beatmapSetId) != null) 
            {
                i++;
                continue;
            }

            // The file name is "<ID> - <value>.ddz"; for example, key 2 gives "2 - " followed by
            // that entry's value.
            await MapManager.DownloadMap($"{beatmapSetId} - {artist}.ddz", beatmapSetId, false);
            i++;
        }
        task.Complete();

        // UI changes go back through Schedule to the update thread. If any set is still missing,
        // the button stays disabled with the Downloading tooltip.
        Schedule(() =>
        {
            if (!_bundle.All(s => MapManager.GetSetByID(s.Key) != null)) return;
            _downloadBundle.HandleInput = false;
            _downloadBundle.Alpha = 0.5f;
            _downloadBundle.TooltipText = SetupStrings.InstallBundleInstalled;
            _downloadBundle.TooltipDesc = string.Empty;
        });
    }

    private void DownloadTutorial()
    {
        // Same disabling as the bundle button, but no notification task is created for the single
        // tutorial set.
        _downloadTutorial.HandleInput = false;
        _downloadTutorial.Alpha = 0.5f;
        _downloadTutorial.TooltipText = MapManagerStrings.Downloading;
        _downloadTutorial.TooltipDesc = string.Empty;

        TaskUtils.LongRun(DownloadTutorialTask);
    }

    private async void DownloadTutorialTask() // async void is unavoidable here since we are using this in void
    {
        await MapManager.DownloadMap("21 - Galrerel - NorlaRix Tutorial.ddz", 21, true);
        // If set 21 is still not found after the download, the button keeps its disabled
        // Downloading state.
        Schedule(() =>
        {
            if (MapManager.GetSetByID(21) != null)
            {
                _downloadTutorial.HandleInput = false;
                _downloadTutorial.Alpha = 0.5f;
                _downloadTutorial.TooltipText = SetupStrings.InstallTutorialInstalled;
                _downloadTutorial.TooltipDesc = string.Empty;
            }
        });
    }
}
