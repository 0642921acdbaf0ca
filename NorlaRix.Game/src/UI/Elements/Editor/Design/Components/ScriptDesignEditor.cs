using System;
using System.IO;
using System.Threading;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Script;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Shared;
using NorlaRix.Game.Utils.DesignScripting;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components;

/// <summary>
/// The design menu's scripting view. The map's design folder holds main.js; running it builds a
/// design through the "Game" object of the script engine, and that design replaces the current
/// one. While scripting is started, every change to a script file runs it again.
/// </summary>
public partial class ScriptDesignEditor : Container
{
    public const string MAIN_SCRIPT = "main.js";
    public const string DEFINITIONS_FILE = "definitions.d.ts";

    public DesignEngineEditorViewer Viewer { get; }

    public Beatmap WorkingBeatmap { get; }

    public BindableDouble AudioTime { get; }

    public event Action? OnChangeTrigger;

    public event Action<BeatmapDesign?>? SetDesign;

    /// <summary>
    /// The folder of the map's scripts.
    /// </summary>
    public string ScriptFolder => Path.Combine(WorkingBeatmap.Set.SetPath, DesignMenu.DESIGN_FOLDER);

    public bool Started { get; private set; }

    private Container _leftSection = null!;
    private FillFlowContainer _log = null!;
    private ScrollableSection _logScroll = null!;
    private FileSystemWatcher? _watcher;
    private bool _runPending;

    public ScriptDesignEditor(DesignEngineEditorViewer viewer, Beatmap workingBeatmap, BindableDouble audioTime)
    {
        Viewer = viewer;
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(_leftSection = new Container
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 25,
            Masking = true,
            CornerRadius = 10,
            Children =
            [
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground1,
                    Depth = 1
                },
                new SpriteText
                {
                    Text = EditorStrings.DesignScriptingTool,
                    Font = new FontUsage("Varela", 30),
                    X = 15,
                    Y = 10
                },
                new UIButton(EditorStrings.InitializeScripting, new Vector2(15, 60), new Vector2(450, 50), GameColors.Tertiary, InitializeScripting,
                    Anchor.TopLeft, Anchor.TopLeft)
                {
                    TooltipText = EditorStrings.InitializeScripting,
                    TooltipDesc = EditorStrings.InitializeScriptingDesc
                },
                new UIButton(EditorStrings.StartStopScripting, new Vector2(15, 120), new Vector2(450, 50), GameColors.Secondary, StartStopScripting,
                    Anchor.TopLeft, Anchor.TopLeft)
                {
                    TooltipText = EditorStrings.StartStopScripting,
                    TooltipDesc = EditorStrings.StartStopScriptingDesc
                },
                _logScroll = new ScrollableSection(Direction.Vertical)
                {
                    RelativeSizeAxes = Axes.Both,
                    Padding = new MarginPadding { Top = 190, Horizontal = 15, Bottom = 15 },
                    Child = _log = new FillFlowContainer
                    {
                        RelativeSizeAxes = Axes.X,
                        AutoSizeAxes = Axes.Y,
                        Direction = FillDirection.Vertical
                    }
                }
            ]
        });
    }

    protected override void Update()
    {
        base.Update();

        // The viewer keeps the right side, as in the view editor; the tools take what is left.
        _leftSection.Height = Viewer.Height;
        _leftSection.Width = DrawWidth - 75 - Viewer.Width;
    }

    /// <summary>
    /// Creates the design folder with an empty main.js and the type definitions of the script
    /// API. An existing main.js is kept.
    /// </summary>
    public void InitializeScripting()
    {
        Directory.CreateDirectory(ScriptFolder);

        var main = Path.Combine(ScriptFolder, MAIN_SCRIPT);
        if (!File.Exists(main))
            File.WriteAllText(main, string.Empty);

        File.WriteAllText(Path.Combine(ScriptFolder, DEFINITIONS_FILE), DesignScriptEngineFactory.PrepareTypeDefinitions());

        Log($"Scripting initialized in {ScriptFolder}", Colour4.White);
    }

    /// <summary>
    /// Starting runs the script and then watches the folder, running it again on each change;
    /// stopping ends the watching.
    /// </summary>
    public void StartStopScripting()
    {
        if (Started)
        {
            _watcher?.Dispose();
            _watcher = null;
            Started = false;
            Log("Scripting stopped", Colour4.White);
            return;
        }

        if (!File.Exists(Path.Combine(ScriptFolder, MAIN_SCRIPT)))
        {
            Log($"{MAIN_SCRIPT} does not exist", Colour4.Red);
            return;
        }

        Started = true;
        Log("Scripting started", Colour4.White);

        _watcher = new FileSystemWatcher(ScriptFolder, "*.js")
        {
            IncludeSubdirectories = true,
            EnableRaisingEvents = true
        };
        _watcher.Changed += (_, _) => QueueRun();
        _watcher.Created += (_, _) => QueueRun();
        _watcher.Renamed += (_, _) => QueueRun();

        RunScript();
    }

    /// <summary>
    /// One save raises several file events; they end in a single run.
    /// </summary>
    private void QueueRun()
    {
        Schedule(() =>
        {
            if (_runPending)
                return;

            _runPending = true;
            Scheduler.AddDelayed(() =>
            {
                _runPending = false;
                RunScript();
            }, 100);
        });
    }

    /// <summary>
    /// Runs main.js and hands the design it built to the design menu.
    /// </summary>
    /// <returns>The design, or null when the script failed.</returns>
    public BeatmapDesign? RunScript()
    {
        var receiver = new JintReceiver(ScriptFolder, AudioTime);
        receiver.OnLog += Log;

        // A script that never ends is stopped after ten seconds.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var engine = DesignScriptEngineFactory.PrepareEngine(receiver, cancel.Token);
        receiver.OnJSExecution += source => engine.Execute(source);

        try
        {
            engine.Execute(File.ReadAllText(Path.Combine(ScriptFolder, MAIN_SCRIPT)));
        }
        catch (Exception e)
        {
            Log(e.Message, Colour4.Red);
            return null;
        }

        // Taken as a design file holds it: script numbers become the floats keyframes keep.
        var design = JsonConvert.DeserializeObject<BeatmapDesign>(JsonConvert.SerializeObject(receiver.Design));

        SetDesign?.Invoke(design);
        OnChangeTrigger?.Invoke();

        return design;
    }

    private void Log(string message, Colour4 colour)
    {
        Schedule(() =>
        {
            _log.Add(new TextFlowContainer(s => s.Font = new FontUsage("Varela", 20))
            {
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
                Text = message,
                Colour = colour
            });
            _logScroll.ScrollToEnd();
        });
    }

    protected override void Dispose(bool isDisposing)
    {
        _watcher?.Dispose();
        base.Dispose(isDisposing);
    }
}
