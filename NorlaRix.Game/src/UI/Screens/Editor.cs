/*
 * Runs the map editor screen: it edits a cloned working copy of a beatmap, and on save writes it
 * to the set folder and copies it back onto the original. Four menus (Setup, Timing, Compose,
 * Design) share the working map and the AudioTime, Zoom and BeatSnap bindables. Each edit the
 * menus report takes a JSON snapshot of the map onto an undo list. Undo and redo replay those
 * snapshots into the same working map object and then tell every menu to reload. Update copies the
 * track's time into AudioTime each frame. A generated top bar and the keyboard and scroll handlers
 * drive menu actions, screen switching, seeking and saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Editor;
using NorlaRix.Game.Extensions;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.Editor;
using NorlaRix.Game.UI.Elements.Editor.Compose;
using NorlaRix.Game.UI.Elements.Editor.Design;
using NorlaRix.Game.UI.Elements.Editor.Elements.Shared;
using NorlaRix.Game.UI.Elements.Editor.Setup;
using NorlaRix.Game.UI.Elements.Editor.Timing;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Screens;
using osu.Framework.Utils;
using osuTK;
using osuTK.Input;
using Math = System.Math;

namespace NorlaRix.Game.UI.Screens;

public class Editor : Screen, IKeyBindingHandler<PlatformAction>
{
    /// <summary>
    /// Input manager that holds this screen; it is fetched once loading completes, and the test
    /// action reads the Shift state from it.
    /// </summary>
    private InputManager _input = null!;

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    [Resolved]
    private AudioManager AudioManager { get; set; } = null!;
    
    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; } = null!;
    
    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;
    
    [Resolved]
    private MapManager MapManager { get; set; } = null!;

    /// <summary>
    /// Fixed palette for the timeline markers of each event kind and beat division.
    /// </summary>
    public static Colour4 FeverChangeColour => GameColors.Secondary;
    public static Colour4 BPMChangeColour => GameColors.Primary;
    public static Colour4 BookmarksColour => GameColors.SecondarySubtle;
    public static Colour4 SpeedChangeColour => GameColors.Tertiary;

    public static Colour4 OneFullBeatColour => Colour4.White;
    public static Colour4 HalfBeatColour => GameColors.PrimaryIntense;
    public static Colour4 ThirdColour => new(74, 71, 255, 255);
    public static Colour4 QuarterBeatColour => GameColors.TertiaryIntense;
    public static Colour4 SixthBeatColour => new(0, 255, 157, 255);
    public static Colour4 EighthBeatColour => GameColors.SecondarySubtle;
    public static Colour4 TwelveColour => GameColors.TertiarySubtle;
    public static Colour4 SixteenBeatColour => new(170, 235, 110, 255);

    /// <summary>
    /// Set by TriggerChange and cleared by Save; AskExit only asks for confirmation while it is
    /// true.
    /// </summary>
    public bool PendingChanges { get; private set; }

    public EditorScreens CurrentScreen { get; private set; }

    /// <summary>
    /// Clone of OriginalMap that all menus edit; undo and redo overwrite its contents in place
    /// rather than replacing the object, so the references the menus hold stay valid.
    /// </summary>
    public Beatmap WorkingMap { get; set; }
    /// <summary>
    /// Playback position in track time, bounded to 0..track length in Load and refreshed from the
    /// track on each Update.
    /// </summary>
    public BindableDouble AudioTime { get; private set; }
    /// <summary>
    /// Timeline zoom, starting at 3 and held to 1..5 by the bindable, so Zoom In at 5 leaves it at
    /// 5.
    /// </summary>
    public BindableFloat Zoom { get; } = new(3)
    {
        MinValue = 1,
        MaxValue = 5
    };

    /// <summary>
    /// Beat divisor, starting at 4 and held to 1..10; the View menu, Shift+scroll and the timelines
    /// all share this one bindable.
    /// </summary>
    public BindableInt BeatSnap { get; } = new(4)
    {
        MinValue = 1,
        MaxValue = 10
    };

    public GlobalTimeline GlobalTimeline { get; private set; } = null!;
    public TopControls TopControls { get; private set; } = null!;
    public Dictionary<EditorScreens, EditorMenu> EditorMenus { get; private set; } = null!;

    public SetupMenu SetupMenu { get; private set; } = null!;
    public TimingMenu TimingMenu { get; private set; } = null!;
    public ComposeMenu ComposeMenu { get; private set; } = null!;
    public DesignMenu DesignMenu { get; private set; } = null!;

    /// <summary>
    /// Snapshots of the working map as JSON strings; the last undo entry always matches the current
    /// state, and TriggerChange drops the oldest entry once the list reaches its capacity of 100.
    /// </summary>
    private List<string> UndoStack { get; } = new(100);
    private List<string> RedoStack { get; } = new(100);

    /// <summary>
    /// True while the unsaved-changes dialog is open, so a second exit request closes that dialog
    /// instead of opening another one.
    /// </summary>
    private bool _askExit;

    /// <summary>
    /// Highlight box of each screen selector button, keyed by screen, which SwitchScreen fades to
    /// mark the active screen.
    /// </summary>
    private readonly Dictionary<EditorScreens, Box> _selectorBgs = new();
    private SpriteText _editorStringTitle = null!;
    /// <summary>
    /// Top-bar menu heads in display order; Ctrl+digit quick access indexes into this list.
    /// </summary>
    private List<FlexContainer> _topBarLeftButtons = null!;

    /// <summary>
    /// Expression-bodied, so each access builds a fresh dictionary of menu heads mapped to labelled
    /// actions. GenerateTopBar reads it once to create the heads, and each head's click lists that
    /// head's actions.
    /// </summary>
    public virtual Dictionary<LocalisableString, Dictionary<LocalisableString, Action>> TopBarActions => new()
    {
        {
            Localisation.Strings.Screens.EditorStrings.Files, new Dictionary<LocalisableString, Action>
            {
                { Localisation.Strings.System.GlobalStrings.Save, () => { Save(true); } },
                {
                    Localisation.Strings.Screens.EditorStrings.ExportMap, ExportMap
                },

                {
                    Localisation.Strings.Screens.EditorStrings.Publish, () =>
                    {
                        // Saves before asking so the submitted set holds the current edits even if
                        // the dialog is left open.
                        Save(false);

                        // The dialog is awaited on a thread-pool task so this handler returns at
                        // once.
                        Task.Run(async () =>
                        {
                            if (await Overlays.ShowYesNoDialog(Localisation.Strings.Screens.EditorStrings.Publish,
                                    Localisation.Strings.Screens.EditorStrings.PublishDesc))
                            {
                                // Schedule moves the save, exit and submit back onto the screen's
                                // update thread, because the dialog result arrives on a background
                                // thread.
                                Schedule(() =>
                                {
                                    Save(false);
                                    this.Exit();
                                    MapManager.Submit(MapManager.CurrentSet);
                                });
                            }
                        });
                    }
                },
                {
                    Localisation.Strings.Screens.EditorStrings.OpenMapFolder, () =>
                    {
                        IOUtils.OpenFolder(WorkingMap.Set.SetPath, PlatformProvider, Overlays);
                    }
                },
                { Localisation.Strings.System.GlobalStrings.Exit, AskExit }
            }
        },
        {
            Localisation.Strings.Screens.EditorStrings.Edit, new Dictionary<LocalisableString, Action>
            {
                { Localisation.Strings.Screens.EditorStrings.Undo, Undo },
                { Localisation.Strings.Screens.EditorStrings.Redo, Redo },
                {
                    "Cut", () =>
                    {
                        // Cut, copy and paste act only on the Compose screen; on every other
                        // screen these entries do nothing.
                        if (CurrentScreen != EditorScreens.Compose)
                        {
                            return;
                        }

                        ComposeMenu.Cut();
                    }
                },
                {
                    "Copy", () =>
                    {
                        if (CurrentScreen != EditorScreens.Compose)
                        {
                            return;
                        }

                        ComposeMenu.Copy();
                    }
                },
                {
                    "Paste", () =>
                    {
                        if (CurrentScreen != EditorScreens.Compose)
                        {
                            return;
                        }

                        ComposeMenu.Paste();
                    }
                }
            }
        },
        {
            "View", new Dictionary<LocalisableString, Action>
            {
                {
                    "Zoom In", () =>
                    {
                        Zoom.Value += 1;
                    }
                },
                {
                    "Zoom Out", () =>
                    {
                        Zoom.Value -= 1;
                    }
                },
                {
                    "Reset Zoom", () =>
                    {
                        Zoom.Value = Zoom.Default;
                    }
                },
                {
                    "Beat Divisor +", () =>
                    {
                        BeatSnap.Value += 1;
                    }
                },
                {
                    "Beat Divisor -", () =>
                    {
                        BeatSnap.Value -= 1;
                    }
                },
                {
                    "Reset Beat Divisor", () =>
                    {
                        BeatSnap.Value = BeatSnap.Default;
                    }
                }
            }
        },
        {
            "Wiki", new Dictionary<LocalisableString, Action>
            {
                {
                    "Mapping Quick Start", () =>
                    {
                        // Wiki pages are opened through GameBase as paths under General.WebURL.
                        GameBase.Open(Path.Combine(General.WebURL, "wiki", "Mapping", "Introduction"));
                    }
                },
                {
                    "Editor Quick Start", () =>
                    {
                        GameBase.Open(Path.Combine(General.WebURL, "wiki", "Mapping", "Editor", "Introduction"));
                    }
                },
                {
                    "Key-binds Quick sheet", () =>
                    {
                        GameBase.Open(Path.Combine(General.WebURL, "wiki", "Mapping", "Editor", "Keybinds"));
                    }
                }
            }
        }
    };
    
    /// <summary>
    /// Saves first and then zips the whole set folder into an Exports folder under the game path.
    /// The archive is named after the artist, title, creator and a timestamp, with the .ddz
    /// extension. FileMode.Create overwrites an archive of the same name, and the folder holding
    /// the result is then opened for the user.
    /// </summary>
    private void ExportMap()
    {
        Save(false);
        Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Exports"));

        var setPath = Path.Combine(
            PlatformProvider.GamePath, "Exports",
            $"{WorkingMap.Artist} - {WorkingMap.Title} [{WorkingMap.Creator}] " +
            $"({DateTime.Now:yy-MM-dd hh-mm}).ddz"
        );

        using (var stream = File.Open(setPath, FileMode.Create))
        {
            ZipFile.CreateFromDirectory(WorkingMap.Set.SetPath, stream);
        }
        
        IOUtils.OpenFolder(setPath, PlatformProvider, Overlays);
    }

    /// <summary>
    /// Edits go to the clone, while OriginalMap stays as the stored version until Save copies the
    /// data back. Set, File and BeatmapMD5 are assigned explicitly so the working copy points at
    /// the same set folder and file name, which Save uses to find, rename and replace the file.
    /// </summary>
    public Editor(Beatmap workingMap)
    {
        OriginalMap = workingMap;
        WorkingMap = workingMap.Clone();
        
        WorkingMap.Set = OriginalMap.Set;
        WorkingMap.File = OriginalMap.File;
        WorkingMap.BeatmapMD5 = OriginalMap.BeatmapMD5;
    }

    public Beatmap OriginalMap { get; }

    /// <summary>
    /// Writes the working map to disk and copies it back onto OriginalMap. The steps run in order:
    /// recompute preview and reset DiffRating, choose a file name that is unique in the set, move
    /// any legacy .dd file, replace the old file with .map.json, copy to the original, rehash, and
    /// write the designboard if it changed.
    /// </summary>
    public void Save(bool showNotif)
    {
        PendingChanges = false;
        _editorStringTitle.Text = Localisation.Strings.Screens.EditorStrings.Editor;

        // The target file name is built from artist, title and difficulty name, such as "A - T
        // [Hard]".
        var name = $"{WorkingMap.Artist} - {WorkingMap.Title} [{WorkingMap.DifficultyName}]";
        var cleanName = name;

        // preview
        WorkingMap.Preview = WorkingMap.GetFevers().FirstOrDefault()?.StartTime ?? 0;
        // DiffRating is zeroed on each save before the map is serialised.
        WorkingMap.DiffRating = 0;
        // With no fever, or a first fever at time 0, the preview falls back to a third of the
        // track, so a 180000 ms track gives 60000. Otherwise the preview starts 300 ms before the
        // fever, clamped to the track: a fever at 200 gives 0, and one at 5000 gives 4700.
        if (WorkingMap.Preview == 0)
        {
            WorkingMap.Preview = (long)(AudioManager.CurrentTrack.Length / 3);
        }
        else
        {
            WorkingMap.Preview = Math.Clamp(
                WorkingMap.Preview - 300, 0, (long)AudioManager.CurrentTrack.Length
            );
        }

        // file & map names
        // Tries "name", then "name (1)" and so on, keeping this map's own file name if it
        // matches, until no other .map.json with that name exists in the set folder.
        var extra = 0;
        while (File.Exists(Path.Combine(WorkingMap.Set.SetPath, (cleanName = name + (extra > 0 ? $" ({extra})" : string.Empty)) + ".map.json"))
               && WorkingMap.File != cleanName + ".map.json")
        {
            extra++;
        }

        // A legacy .dd file is moved to the new base name with a .dd extension. Any different file
        // already at that .dd name is deleted first, because File.Move fails when the destination
        // exists.
        if (WorkingMap.File.EndsWith(".dd"))
        {
            if (WorkingMap.File != cleanName + ".map.json")
            {
                if (WorkingMap.File != cleanName + ".dd" && File.Exists(Path.Combine(WorkingMap.Set.SetPath, cleanName + ".dd")))
                    File.Delete(Path.Combine(WorkingMap.Set.SetPath, cleanName + ".dd"));

                File.Move(Path.Combine(WorkingMap.Set.SetPath, WorkingMap.File), Path.Combine(WorkingMap.Set.SetPath, cleanName + ".dd"));
            }
        }

        // Removes the previous file. After a .dd move that path is already gone, and File.Delete
        // does not throw for a missing file. The new .map.json name is then assigned.
        File.Delete(Path.Combine(WorkingMap.Set.SetPath, WorkingMap.File));
        WorkingMap.File = cleanName + ".map.json";

        // save file
        File.WriteAllText(Path.Combine(WorkingMap.Set.SetPath, WorkingMap.File), JsonConvert.SerializeObject(WorkingMap, Formatting.Indented));
        // The original takes the saved data. Its File and BeatmapMD5 are set next because
        // ApplyBeatmapData does not copy them, and the hash is taken from the file just written.
        ApplyBeatmapData(WorkingMap, OriginalMap);

        OriginalMap.File = WorkingMap.File;
        OriginalMap.BeatmapMD5 = CryptographyUtils.GetFileMD5Hash(Path.Combine(WorkingMap.Set.SetPath, OriginalMap.File));

        // The designboard is written only when the Design menu reports a change, replacing any
        // existing file at the map's DesignboardFile path.
        if (DesignMenu.DesignChanged)
        {
            // designboard
            var destinationPath = Path.Combine(WorkingMap.Set.SetPath, WorkingMap.DesignboardFile);
            var designJsonContent = JsonConvert.SerializeObject(DesignMenu.CurrentDesign);

            if (File.Exists(destinationPath))
                File.Delete(destinationPath);

            File.WriteAllText(destinationPath, designJsonContent);
        }

        if (showNotif)
        {
            Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.Saved, 5000, NotificationType.Success);
        }
    }

    /// <summary>
    /// Copies metadata and replaces the contents of the bookmark, hit object and event lists of
    /// destination with those of source. Set, File, BeatmapMD5 and DiffRating are not touched, so
    /// Save sets those separately. Undo and redo use this to restore a snapshot without swapping
    /// out the working map object.
    /// </summary>
    public void ApplyBeatmapData(Beatmap source, Beatmap destination)
    {
        if (source is null || destination is null) throw new ArgumentNullException("Source or Destination cannot be null");

        destination.Title = source.Title;
        destination.Artist = source.Artist;
        destination.Creator = source.Creator;
        destination.DifficultyName = source.DifficultyName;
        destination.Preview = source.Preview;
        destination.AudioFile = source.AudioFile;
        destination.BeatmapId = source.BeatmapId;
        destination.BeatmapSetId = source.BeatmapSetId;
        destination.VideoFile = source.VideoFile;
        destination.BackgroundFile = source.BackgroundFile;
        destination.ThumbnailFile = source.ThumbnailFile;
        destination.DesignboardFile = source.DesignboardFile;
        destination.Health = source.Health;
        destination.Sensitivity = source.Sensitivity;

        destination.Bookmarks.Clear();
        destination.Bookmarks.AddRange(source.Bookmarks);
        
        destination.HitObjects.Clear();
        destination.HitObjects.AddRange(source.HitObjects);
        
        destination.Events.Clear();
        destination.Events.AddRange(source.Events);
    }

    /// <summary>
    /// Builds the screen under dependency injection. AudioTime must be created before the controls
    /// that bind to it, and the menus before EditorMenus is filled. The first undo entry holds the
    /// unedited map, which is the floor that Undo cannot go below.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load(BackgroundManager background, ModulesOverlay taskBar, GameBase gameBase)
    {
        // Once the screen is loaded, the background is dimmed and the debug bar and task bar are
        // hidden.
        OnLoadComplete += _ =>
        {
            background.FadeTo(0.7f);
            gameBase.DebugBar.Hide();
            taskBar.Hide();
        };

        AudioTime = new BindableDouble(0)
        {
            Default = 0,
            MinValue = 0,
            MaxValue = AudioManager.CurrentTrack.Length,
        };

        // One waveform, read from the map's audio file, is shared by the top controls and the
        // Timing menu.
        var waveForm = new Waveform(File.OpenRead(Path.Combine(WorkingMap.Set.SetPath, WorkingMap.AudioFile)));

        AddInternal(GenerateTopBar());

        AddInternal(TopControls = new TopControls(
            Zoom,
            BeatSnap,
            AudioTime,
            WorkingMap,
            waveForm
        ));

        // The test button follows the same path as F5, saving and then opening the player.
        TopControls.TestClicked += TopControlsOnTestClicked;

        AddInternal(GlobalTimeline = new GlobalTimeline(
            AudioTime,
            WorkingMap
        ));

        // menus
        SetupMenu = new SetupMenu(WorkingMap);
        // Each menu reports edits through ChangeTrigger, which records an undo snapshot. Timing
        // and Compose can also ask for timing-dependent views to be rebuilt.
        SetupMenu.ChangeTrigger += TriggerChange;

        TimingMenu = new TimingMenu(WorkingMap, AudioTime, BeatSnap, waveForm);
        TimingMenu.ChangeTrigger += TriggerChange;
        TimingMenu.InvalidationRequested += TimingInvalidation;

        ComposeMenu = new ComposeMenu(WorkingMap, AudioTime, BeatSnap, Zoom);
        ComposeMenu.ChangeTrigger += TriggerChange;
        ComposeMenu.InvalidationRequested += TimingInvalidation;

        DesignMenu = new DesignMenu(WorkingMap, AudioTime, BeatSnap);
        DesignMenu.ChangeTrigger += TriggerChange;

        EditorMenus = new Dictionary<EditorScreens, EditorMenu>
        {
            {
                EditorScreens.Setup, SetupMenu
            },
            {
                EditorScreens.Timing, TimingMenu
            },
            {
                EditorScreens.Compose, ComposeMenu
            },
            {
                EditorScreens.Design, DesignMenu
            }
        };

        AddRangeInternal(EditorMenus.Values);

        // Runs after loading because SwitchScreen animates the controls and menus that are added
        // above.
        OnLoadComplete += _ =>
        {
            SwitchScreen(EditorScreens.Setup);
        };

        OnLoadComplete += _ =>
        {
            // The containing input manager can only be found once the screen is in the hierarchy,
            // so it is fetched when loading completes.
            _input = GetContainingInputManager()!;
        };

        UndoStack.Add(JsonConvert.SerializeObject(WorkingMap));
        RedoStack.Add(JsonConvert.SerializeObject(WorkingMap));
    }

    /// <summary>
    /// Saves first so the player loads the current edits. Whether Shift is held is passed as the
    /// player's first argument.
    /// </summary>
    private void TopControlsOnTestClicked()
    {
        var start = _input.CurrentState.Keyboard.ShiftPressed;

        Save(false);
        this.Push(new Player(start, true));
    }

    /// <summary>
    /// Rebuilds the timing-dependent views in TopControls, GlobalTimeline and ComposeMenu after BPM
    /// or event changes, or after an undo or redo.
    /// </summary>
    private void TimingInvalidation()
    {
        TopControls.TimingInvalidation();
        GlobalTimeline.TimingInvalidation();
        ComposeMenu.TimingInvalidation();
    }

    /// <summary>
    /// Marks unsaved changes with an asterisk in the title and clears the redo history, since a new
    /// edit branches away from it. It then appends a snapshot of the map as it is after the edit,
    /// dropping the oldest snapshot if the list is full.
    /// </summary>
    public void TriggerChange()
    {
        PendingChanges = true;
        _editorStringTitle.Text = LocalisableString.Interpolate($"{Localisation.Strings.Screens.EditorStrings.Editor}*");
        RedoStack.Clear();

        if (UndoStack.Count == UndoStack.Capacity)
        {
            UndoStack.RemoveAt(0);
        }

        UndoStack.Add(JsonConvert.SerializeObject(WorkingMap));
    }

    /// <summary>
    /// The last undo entry is the current state, so undo discards it and restores the entry below
    /// it. The discarded current state goes onto the redo list. With one entry left only the
    /// initial snapshot remains, so an error alert is shown instead.
    /// </summary>
    public void Undo()
    {
        if (UndoStack.Count == 1)
        {
            Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.NoUndoLeft, 5000, NotificationType.Error);
            return;
        }

        // Offset from the end of the list, so the index used is Count - 1, the newest entry.
        const int undo_index = 1;

        UndoStack.RemoveAt(UndoStack.Count - undo_index);
        var data = JsonConvert.DeserializeObject<Beatmap>(UndoStack.Last());

        RedoStack.Add(JsonConvert.SerializeObject(WorkingMap));
        ApplyBeatmapData(data, WorkingMap);

        PropagateBeatmapUpdate();

        Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.Undo, 1000, NotificationType.Success);
    }

    /// <summary>
    /// Takes the newest redo snapshot, pushes it back onto the undo list so it becomes the current
    /// state again, and applies it to the working map. The alert is shown before the data is
    /// applied.
    /// </summary>
    public void Redo()
    {
        if (RedoStack.Count == 0)
        {
            Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.NoRedoLeft, 5000, NotificationType.Error);
            return;
        }

        Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.Redo, 1000, NotificationType.Success);

        var json = RedoStack.Last();
        var data = JsonConvert.DeserializeObject<Beatmap>(json);

        RedoStack.RemoveAt(RedoStack.Count - 1);

        UndoStack.Add(json);

        ApplyBeatmapData(data, WorkingMap);

        PropagateBeatmapUpdate();
    }

    /// <summary>
    /// Run after the working map's contents are replaced from a snapshot: timings are rebuilt
    /// first, then each menu reloads its view from the map.
    /// </summary>
    public void PropagateBeatmapUpdate()
    {
        TimingInvalidation();

        foreach (var menu in EditorMenus.Values)
        {
            menu.RefreshMapFromSource();
        }
    }

    /// <summary>
    /// The track position is copied before base.Update so children updated in this frame see the
    /// current time.
    /// </summary>
    protected override void Update()
    {
        AudioTime.Value = AudioManager.CurrentTrack.CurrentTime;
        base.Update();
    }

    /// <summary>
    /// Builds the 40-unit top bar. The left side holds the logo and one button per menu head in
    /// TopBarActions, and each button opens a context menu of that head's actions below it. The
    /// right side holds one selector per EditorScreens value, and those selectors switch screens.
    /// </summary>
    private Container GenerateTopBar()
    {
        var topbar = new Container
        {
            RelativeSizeAxes = Axes.X,
            Height = 40,
            Depth = -1
        };

        // BlockingBox forms the bar's dark background, sitting behind the other children with
        // Depth 1.
        topbar.Add(new BlockingBox()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background.Darken(0.5f),
            Depth = 1
        });

        var topBarLeft = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 40,
            Spacing = new Vector2(5, 0)
        };

        var topBarCentre = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Height = 40,
            Spacing = new Vector2(5, 0),
            Padding = new MarginPadding
            {
                Horizontal = 5,
                Vertical = 5
            }
        };

        var norlaRixLogo = new Container
        {
            AutoSizeAxes = Axes.Both,
            Children =
            [
                topBarCentre,
                new Box()
                {
                    Colour = GameColors.Foreground1,
                    RelativeSizeAxes = Axes.Both,
                    Depth = 1,
                }
            ]
        };

        topBarCentre.Add(new SpriteIcon()
        {
            Icon = FontAwesome.Solid.Palette,
            Colour = GameColors.Secondary,
            Size = new Vector2(25),
        });

        topBarCentre.Add(new SpriteText()
        {
            Text = Localisation.Strings.System.GlobalStrings.GameTitle,
            Colour = GameColors.TertiarySubtle,
            Font = new("TimeBurner", size: 30)
        });
        
        // Kept in a field because Save and TriggerChange change this text to show whether there
        // are unsaved changes.
        topBarCentre.Add(_editorStringTitle = new SpriteText()
        {
            Text = Localisation.Strings.Screens.EditorStrings.Editor,
            Font = new("TimeBurner", size: 30),
            Colour = GameColors.Primary
        });

        topBarLeft.Add(norlaRixLogo);
        _topBarLeftButtons = new();
        
        foreach (var (headName, buttonDivision) in TopBarActions)
        {
            var button = new FlexContainer
            {
                AutoSizeAxes = Axes.Both,
                Y = 30,

                Masking = true,
                CornerRadius = 5,

                Margin = new MarginPadding
                {
                    Vertical = 5
                }
            };

            _topBarLeftButtons.Add(button);


            button.Add(new SpriteText
            {
                Text = headName,
                Font = new("Varela", size: 25),
                
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                
                Margin = new MarginPadding
                {
                    Horizontal = 10,
                    Vertical = 2.5f
                }
            });


            var bg = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White,
                Alpha = 0,
                Depth = 1
            };

            button.OnHoverEvent += _ => bg.FadeTo(0.2f, duration: 100);
            button.OnHoverLostEvent += _ => bg.FadeTo(0, duration: 100);

            // The context menu is built on each click from the captured action group and placed 5
            // units, scaled to the screen, below the button's bottom-left corner.
            button.OnClickEvent += _ =>
            {
                var items = new List<IContextableItem>();

                foreach (var (name, fun) in buttonDivision)
                {
                    items.Add(new ContextableButton(name, fun));
                }

                GameBase.ShowContextMenu(items, button.ScreenSpaceDrawQuad.BottomLeft + new Vector2(0, 5 * GameBase.ScreenScaling.Y));
            };

            button.Add(bg);

            topBarLeft.Add(button);
        }

        topbar.Add(topBarLeft);

        var topBarMiddle = new FillFlowContainer
        {
            AutoSizeAxes = Axes.X,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Height = 40,
            Padding = new MarginPadding()
            {
                Horizontal = 5
            }
        };

        // Selectors are keyed by each screen's localised name. ToDictionary throws if two screens
        // share a name.
        foreach(var button in Enum.GetValues<EditorScreens>()
            .ToDictionary(s => s.GetLocalisableName(), s => s))
        {
            var button2 = new FlexContainer
            {
                AutoSizeAxes = Axes.X,
                RelativeSizeAxes = Axes.Y,
            };

            button2.Add(new SpriteText
            {
                Text = button.Key,
                Font = new("Varela", size: 30, weight: "Bold"),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Padding = new MarginPadding
                {
                    Horizontal = 10,
                }
            });

            var bg = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White,
                Alpha = 0,
                Depth = 1
            };

            _selectorBgs.Add(button.Value, bg);

            button2.OnHoverEvent += _ => bg.FadeTo(0.2f, 100);
            // When the pointer leaves, the active screen's selector keeps a faint 0.1 highlight
            // and the others clear to 0.
            button2.OnHoverLostEvent += _ => bg.FadeTo(button.Value == CurrentScreen ? 0.1f : 0, duration: 100);

            button2.OnClickEvent += _ => SwitchScreen(button.Value);

            button2.Add(bg);
            topBarMiddle.Add(button2);
        }

        topbar.Add(topBarMiddle);

        return topbar;
    }

    /// <summary>
    /// Compose needs at least one BPM change, so without one the request is redirected to Timing
    /// with an error. The method then updates the selector highlights, moves the shared controls
    /// and fades to the chosen menu. On Setup the top controls slide up to -60 and the timeline
    /// down by 100. No timeline mode is set for Setup, so the previous mode stays.
    /// </summary>
    public virtual void SwitchScreen(EditorScreens screen)
    {
        if (screen == EditorScreens.Compose)
        {
            if (!WorkingMap.GetBPMChanges().Any())
            {
                Overlays.ShowAlert(Localisation.Strings.Screens.EditorStrings.NeedOneBpmToCompose, 3000,
                    NotificationType.Error);
                screen = EditorScreens.Timing;
            }
        }

        CurrentScreen = screen;
        
        foreach (var (k, bg) in _selectorBgs)
        {
            if (k == CurrentScreen)
            {
                // The active selector shows 0.2 if hovered and 0.1 otherwise, matching the hover
                // handlers.
                bg.FadeTo(bg.Parent!.IsHovered ? 0.2f : 0.1f, 100);
            }
            else
            {
                bg.FadeTo(0f, 100);
            }
        }

        if (CurrentScreen == EditorScreens.Setup)
        {
            TopControls.MoveToY(-60, 100);
            GlobalTimeline.MoveToY(100, 100);
        }
        else
        {
            TopControls.MoveToY(40, 100);
            GlobalTimeline.MoveToY(0, 100);
        }

        foreach (var menu in EditorMenus.Values)
        {
            menu.FadeOut(100);
        }

        switch (CurrentScreen)
        {
            case EditorScreens.Timing:
                TopControls.SetTimeLineMode(TimelineMode.Events);
                break;
            case EditorScreens.Compose:
                TopControls.SetTimeLineMode(TimelineMode.BeatSnap);
                break;
            case EditorScreens.Design:
                TopControls.SetTimeLineMode(TimelineMode.WaveGraph);
                break;
        }

        // All menus, including the target, were just given a fade-out, so clearing transforms
        // stops that fade-out before the target fades back in.
        EditorMenus[CurrentScreen].ClearTransforms();
        EditorMenus[CurrentScreen].FadeIn(100);
    }

    /// <summary>
    /// Alt+scroll is left unhandled. Ctrl+scroll changes zoom by 0.2 and Shift+scroll changes the
    /// beat divisor by 1, with the direction taken from the sign of X+Y. Plain scroll passes the
    /// negated delta to the current menu, so a delta of 1 arrives as -1.
    /// </summary>
    protected override bool OnScroll(ScrollEvent e)
    {
        if (e.AltPressed) return false;
        
        var direction = e.ScrollDelta.X + e.ScrollDelta.Y > 0;
                
        if (e.ControlPressed)
        {
            Zoom.Value += direction ? 0.2f : -0.2f;
            return true;
        }

        if (e.ShiftPressed)
        {
            BeatSnap.Value += direction ? 1 : -1;
            return true;
        }

        EditorMenus[CurrentScreen].OnScrollBehaviour((e.ScrollDelta.X + e.ScrollDelta.Y) * -1);

        return true;
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        base.OnKeyDown(e);
        switch (e.Key)
        {
            // Shift with Q, W, E or R sets the global timeline's playback slider to 0.25, 0.5,
            // 0.75 or 1.
            case Key.Q when e.ShiftPressed:
                GlobalTimeline.PlayBackSlider.Current.Value = 0.25;
                return true;
            case Key.W when e.ShiftPressed:
                GlobalTimeline.PlayBackSlider.Current.Value = 0.5;
                return true;
            case Key.E when e.ShiftPressed:
                GlobalTimeline.PlayBackSlider.Current.Value = 0.75;
                return true;
            case Key.R when e.ShiftPressed:
                GlobalTimeline.PlayBackSlider.Current.Value = 1;
                return true;

            // Top-row and keypad digits share this branch: with Ctrl they open top-bar menus or
            // pick context menu items, and without it they seek.
            case >= Key.Number0 and <= Key.Number9:
            case >= Key.Keypad0 and <= Key.Keypad9:
                if (e.ControlPressed)
                {
                    return ContextMenuQuickAccess(e);
                }

                return BookmarksKeyDownEvent(e);

            case Key.Space:
                AudioManager.Pause();
                return true;
            case Key.F1:
                SwitchScreen(EditorScreens.Setup);
                return true;
            case Key.F2:
                SwitchScreen(EditorScreens.Timing);
                return true;
            case Key.F3:
                SwitchScreen(EditorScreens.Compose);
                return true;
            case Key.F4:
                SwitchScreen(EditorScreens.Design);
                return true;
            
            case Key.F5:
                TopControlsOnTestClicked();
                return true;

            // Repeats are ignored because AskExit toggles the dialog, so a held key would close
            // the dialog it had just opened.
            case Key.Escape:
                if (!e.Repeat)
                {
                    AskExit();
                }

                return true;
            case Key.Home:
                AudioManager.CurrentTrack.Seek(0);
                return true;
            case Key.End:
                // End seeks to one unit before the track length rather than exactly to it.
                AudioManager.CurrentTrack.Seek(AudioManager.CurrentTrack.Length - 1);
                return true;
        }

        return false;
    }

    /// <summary>
    /// The digit is taken from the key's enum name, such as "Number3" or "Keypad3", and reduced by
    /// one, so 3 gives index 2. For 0 the byte wraps to 255. An open context menu has that item
    /// clicked; otherwise that top-bar head is clicked, and indexes past the end are ignored.
    /// </summary>
    private bool ContextMenuQuickAccess(KeyDownEvent e)
    {
        var index = (byte)(byte.Parse(Enum.GetName(e.Key).Last().ToString()) - 1);

        if (GameBase.ActiveContextMenu is { IsPresent: true })
        {
            if (index >= GameBase.ActiveContextMenu.Items.Count)
            {
                return false;
            }

            ((Drawable)(object)GameBase.ActiveContextMenu.Items[index]).TriggerClick();
            return false;
        }
        else
        {
            if (index >= _topBarLeftButtons.Count)
            {
                return false;
            }

            _topBarLeftButtons[index].TriggerClick();
            return true;
        }
    }

    /// <summary>
    /// Top-row digits without Alt seek to a tenth of the track per digit, and 0 counts as 10: on a
    /// 200000 ms track, 3 seeks to 60000 and 0 seeks to the end. Keypad digits, or Alt with top-row
    /// digits, jump to bookmark N, so 3 gives Bookmarks[2]. The key is still consumed when that
    /// bookmark does not exist.
    /// </summary>
    private bool BookmarksKeyDownEvent(KeyDownEvent e)
    {
        var keyName = Enum.GetName(e.Key);
        var keyValue = byte.Parse(keyName.Last().ToString());

        if (keyValue == 0)
        {
            keyValue = 10;
        }

        // Only the Number keys have a name starting with 'N'; Keypad keys go on to the bookmark
        // lookup.
        if (keyName.First() == 'N' && !e.AltPressed)
        {
            AudioManager.CurrentTrack.Seek(AudioManager.CurrentTrack.Length * (keyValue / 10f));
            return true;
        }

        if (WorkingMap.Bookmarks.Count < keyValue)
            return true;

        AudioManager.CurrentTrack.Seek(WorkingMap.Bookmarks[keyValue - 1]);
        return true;
    }

    /// <summary>
    /// A second call while the dialog is open closes it and resets the flag. With no pending
    /// changes the editor exits at once. Otherwise a confirmation dialog is awaited on a background
    /// task, and a confirmed exit is scheduled onto the update thread.
    /// </summary>
    public void AskExit()
    {
        if (_askExit)
        {
            Overlays.YesNoDialog?.Close();
            _askExit = false;
            return;
        }

        if (!PendingChanges)
        {
            this.Exit();
            return;
        }

        Task.Run(async () =>
        {
            _askExit = true;
            if(await Overlays.ShowYesNoDialog(
                   Localisation.Strings.System.GlobalStrings.Exit,
                   Localisation.Strings.Screens.EditorStrings.UnsavedChanges))
            {
                Schedule(this.Exit);
            }
            _askExit = false;
        });
    }

    /// <summary>
    /// Platform shortcuts: close asks to exit, ignoring repeats for the same toggle reason as
    /// Escape. Save shows a notification, and undo and redo step through the snapshot lists.
    /// </summary>
    public bool OnPressed(KeyBindingPressEvent<PlatformAction> e)
    {
        switch (e.Action)
        {
            case PlatformAction.DocumentClose when !e.Repeat:
                AskExit();
                return true;

            case PlatformAction.Save:
                Save(true);
                return true;
            case PlatformAction.Undo:
                Undo();
                return true;
            case PlatformAction.Redo:
                Redo();
                return true;
        }

        return false;
    }

    /// <summary>
    /// Required by IKeyBindingHandler; releases need no handling.
    /// </summary>
    public void OnReleased(KeyBindingReleaseEvent<PlatformAction> e)
    {
        
    }
}
