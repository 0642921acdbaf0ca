/*
 * Builds a taskbar-launched help panel that lists the keyboard shortcuts for whichever screen is
 * currently shown. GetTaskbarButton creates one question-mark button tied to this panel and caches
 * it. Show and Hide switch that button's visual state, and Show also rebuilds the list. The
 * rebuild picks a table of shortcuts and descriptions by the current screen's type, appends the
 * F12 entry, and adds one row per entry to a scrollable section created at load. After a short
 * delay it stacks the rows vertically, once their heights have been copied from their loaded text.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.UI.Screens;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osu.Framework.Screens;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules;

public partial class HelpMenu : WindowContainer, ITaskbarModuleCustom
{
    /// <summary>
    /// Injected game instance; read only for its ScreenManager's current screen when the help list
    /// is rebuilt.
    /// </summary>
    [Resolved]
    private GameBase GameBase { get; set; } = null!;
    /// <summary>
    /// Casts the stored button to the concrete type, so it is null until GetTaskbarButton or an
    /// outside assignment sets TaskbarButton. Show and Hide call through it and depend on that
    /// having happened.
    /// </summary>
    public TaskbarButton ButtonAnchor => (TaskbarButton as TaskbarButton)!;
    public HelpMenu()
    {
        // A fixed 400 by 400 panel pinned by its bottom-left corner to the parent's bottom-left,
        // then shifted 10 left and 70 down.
        Width = 400;
        Height = 400;
        OriginHeight = 400;

        UIColor = GameColors.Primary;
        Anchor = Anchor.BottomLeft;
        Origin = Anchor.BottomLeft;
        X = -10;
        Y = 70;

        // Scheduled rather than called directly, so the instant hide runs on this drawable's next
        // update and the panel starts out hidden.
        Schedule(InstantHide);
    }
    public ITaskbarButton? TaskbarButton { get; set; } = null!;

    public override void Show()
    {
        base.Show();
        ButtonAnchor.SetVisual(true);
        // Rebuilt on every show so the list matches the screen that is active at that moment.
        RegenerateHelp();
    }

    public override void Hide()
    {
        base.Hide();
        ButtonAnchor.SetVisual(false);
    }

    public ITaskbarButton GetTaskbarButton()
    {
        // Returns the cached button so repeated calls share one instance and one link back to this
        // panel.
        if (TaskbarButton != null) return TaskbarButton;

        var taskbarButton = new TaskbarButton(osu.Framework.Graphics.Sprites.FontAwesome.Solid.Question, this)
        {
            TooltipText = "Help",
            TooltipDesc = "Are you lost with NorlaRix controls ?"
        };
        TaskbarButton = taskbarButton;
        return taskbarButton;
    }

    protected ScrollableSection Section { get; set; } = null!;
    protected void RegenerateHelp()
    {
        // Drops the rows from the previous show so they do not pile up.
        Section.Clear();

        var currentScreen = GameBase.ScreenManager.CurrentScreen;

        Dictionary<string, LocalisableString> dic;

        // Screen type checks run in order and the first match wins. Any other screen gets an empty
        // table, leaving only the F12 row.
        if (currentScreen is Screens.Editor)
        {
            dic = new Dictionary<string, LocalisableString>()
            {
                { "Space", HelpMenuStrings.EditorSpace },
                { "Scroll", HelpMenuStrings.EditorScroll },
                { "Ctrl+Scroll", HelpMenuStrings.EditorCtrlScroll },
                { "Shift+Scroll", HelpMenuStrings.EditorShiftScroll },
                { "Ctrl + A", HelpMenuStrings.EditorCtrlA },
                { "Ctrl + S", HelpMenuStrings.EditorCtrlS },
                { "Ctrl + X", HelpMenuStrings.EditorCtrlX },
                { "Ctrl + C", HelpMenuStrings.EditorCtrlC },
                { "Ctrl + V", HelpMenuStrings.EditorCtrlV },
                { "C", HelpMenuStrings.EditorC },
                { "S", HelpMenuStrings.EditorS },
                { "Up", HelpMenuStrings.EditorUp },
                { "Down", HelpMenuStrings.EditorDown },
                { "Right", HelpMenuStrings.EditorRight },
                { "Left", HelpMenuStrings.EditorLeft },
                { "K", HelpMenuStrings.EditorK },
                { "", HelpMenuStrings.EditorEmpty },
                { "Warn", HelpMenuStrings.EditorWarn },
            };
        }

        else if (currentScreen is Screens.SongSelection)
        {
            dic = new Dictionary<string, LocalisableString>()
            {
                { "Left", HelpMenuStrings.SongSelectLeft },
                { "Right", HelpMenuStrings.SongSelectRight },
                { "Up", HelpMenuStrings.SongSelectUp },
                { "Down", HelpMenuStrings.SongSelectDown },
                { "F2", HelpMenuStrings.SongSelectF2 },
                { "", HelpMenuStrings.SongSelectEmpty },
            };
        }

        else if (currentScreen is Screens.MainMenu)
        {
            dic = new Dictionary<string, LocalisableString>()
            {
                { "P", HelpMenuStrings.MainScreenP },
                { "E", HelpMenuStrings.MainScreenE },
                { "F1", HelpMenuStrings.MainScreenF1 },
                { "F2", HelpMenuStrings.MainScreenF2 },
                { "F3", HelpMenuStrings.MainScreenF3 },
                { "F4", HelpMenuStrings.MainScreenF4 },
                { "F5", HelpMenuStrings.MainScreenF5 },
                { "", HelpMenuStrings.MainScreenEmpty },
            };
        }

        else if (currentScreen is Screens.Player player)
        {
            // Replays list seek shortcuts instead of play controls. The two arrow descriptions are
            // plain strings converted to LocalisableString rather than localised entries.
            if (player.IsReplay)
                dic = new Dictionary<string, LocalisableString>()
                {
                    { "Space", HelpMenuStrings.EditorSpace },
                    { "RightArrow", "> 16ms" },
                    { "LeftArrow", "< 16ms" }
                };

            else
                dic = new Dictionary<string, LocalisableString>()
                {
                    { "Ctrl+R", HelpMenuStrings.PlayerCtrlR },
                    { "Space", HelpMenuStrings.PlayerSpace },
                    { "Tab", HelpMenuStrings.PlayerTab }
                };
        }

        else dic = new Dictionary<string, LocalisableString>();

        // Added after the per-screen choice so every screen's list includes the taskbar toggle.
        dic.Add("F12", HelpMenuStrings.ToggleTaskBar);

        // Each entry becomes one row. The key is shown in bold at X 95, and the description wraps
        // in a 290-wide column starting at X 105, ending 5 short of the panel's 400 width.
        foreach (var kvp in dic)
        {
            var keyBind = new Container
            {
                RelativeSizeAxes = Axes.X,
                Children = new Drawable[]
                {
                    new Box()
                    {
                        RelativeSizeAxes = Axes.X,
                        Anchor = Anchor.Centre,
                        Origin = Anchor.Centre,
                        Width = 0.9f,
                        Colour = Colour4.White.Opacity(0.2f),
                    },
                    new SpriteText()
                    {
                        Text = kvp.Key,
                        Origin = Anchor.CentreLeft,
                        X = 95,
                        Font = new FontUsage("Varela", 20, "Bold"),
                    },
                    new TextFlowContainer(t =>
                    {
                        t.Font = new FontUsage("Varela", 20);
                    })
                    {
                        X = 105,
                        Width = 290,
                        AutoSizeAxes = Axes.Y,
                        Text = kvp.Value,
                    }
                }
            };
            (keyBind.Children[^1] as TextFlowContainer)!.OnLoadComplete += s => Schedule(() => keyBind.Height = s.Height);
            Section.Add(keyBind);
        }

        // After 100 ms the rows are laid out top to bottom with a 5-unit gap. For example, heights
        // 24, 48 and 24 give Y positions 0, 29 and 82.
        Scheduler.AddDelayed(() =>
        {
            var y = 0f;
            foreach (var d in Section.Children)
            {
                d.Y = y;
                y += d.Height + 5f;
            }
        }, 100);
    }
    [BackgroundDependencyLoader]
    private void Load()
    {
        // The section is created here during dependency loading, and RegenerateHelp clears and
        // fills it, so the rebuild needs loading to have finished first.
        AddInternal(Section = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.Both,
            ScrollbarVisible = false,
            Depth = 0,
        });
    }
}
