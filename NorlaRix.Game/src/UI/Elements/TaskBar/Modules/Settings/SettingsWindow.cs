/*
 * Builds a settings window with a menu of five SettingsButtons on the left and five 850-tall pages
 * on the right, stacked 900 apart inside InternalScroll. Clicking a button calls ScrollTo with its
 * index, which slides InternalScroll up by 900 per index and marks only the matching button
 * active. The window starts hidden and offset upward; Show and Hide slide and fade it and pass the
 * open state to the taskbar button that GetTaskbarButton creates on demand with this window as its
 * target.
 */
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Audio;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Input;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings;

public class SettingsWindow : Container, ITaskbarModuleCustom
{
    /// <summary>
    /// Casts TaskbarButton to reach SetVisual, so TaskbarButton must be set, as GetTaskbarButton
    /// does, before Show or Hide runs.
    /// </summary>
    public TaskbarButton ButtonAnchor => (TaskbarButton as TaskbarButton)!;
    
    private SettingsButton? _homeButton;
    private SettingsButton? _graphicButton;
    private SettingsButton? _inputButton;
    private SettingsButton? _gameplayButton;

    /// <summary>
    /// Filled at the end of Load; ScrollTo treats each button's position here as its page index.
    /// </summary>
    public List<SettingsButton> Buttons { get; set; } = new();

    public Container InternalScroll { get; set; } = null!;

    public ITaskbarButton TaskbarButton { get; set; } = null!;

    public SettingsWindow()
    {
        // Starts 100 above centre and invisible, the same state Hide ends in, so the first Show
        // slides down like later ones.
        Height = 900;
        Width = 1500;
        Anchor = Anchor.Centre;
        Origin = Anchor.Centre;
        Y = -100;
        Alpha = 0;
        Masking = true;
        CornerRadius = 10;
    }

    public override void Show()
    {
        this.MoveToY(0, 300, Easing.OutQuint);
        this.FadeInFromZero(300);
        
        ButtonAnchor.SetVisual(true);
    }

    public override void Hide()
    {
        this.MoveToY(-100, 300, Easing.OutQuint);
        this.FadeOutFromOne(300);
        
        ButtonAnchor.SetVisual(false);
    }

    public ITaskbarButton GetTaskbarButton()
    {
        // Creates the button on first call, targeting this window, and stores it for ButtonAnchor.
        return TaskbarButton ?? (TaskbarButton = new TaskbarButton(FontAwesome.Solid.Cog, this)
        {
            TooltipText = SettingsStrings.Tooltip,
            TooltipDesc = SettingsStrings.TooltipDesc
        });
    }

    public SettingsButton? AudioButton { get; private set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new BlockingBox()
        {
            Colour = GameColors.Background,
            RelativeSizeAxes = Axes.Both,
        });
        Container menu;
        // Menu column: 400 wide from X 25, ending 25 left of the 1040-wide page column, which
        // starts at 1500 - 10 - 1040 = 450. Buttons are spaced 60 apart: 50 tall plus a 10 gap.
        AddInternal(menu = new Container()
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Height = 850,
            Width = 400,
            X = 25,
            Masking = true,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                new Box()
                {
                    Colour = GameColors.Foreground1,
                    RelativeSizeAxes = Axes.Both,
                },
                _homeButton = new SettingsButton(FontAwesome.Solid.Home, SettingsStrings.Homepage)
                {
                    X = 10,
                    Y = 10,
                    Depth = -1
                },
                _graphicButton = new SettingsButton(FontAwesome.Solid.Desktop, SettingsStrings.Graphics)
                {
                    X = 10,
                    Y = 70,
                    Depth = -1
                },
                _gameplayButton = new SettingsButton(FontAwesome.Solid.Gamepad, SettingsStrings.Gameplay)
                {
                    X = 10,
                    Y = 130,
                    Depth = -1
                },
                _inputButton = new SettingsButton(FontAwesome.Solid.Keyboard, SettingsStrings.Input)
                {
                    X = 10,
                    Y = 190,
                    Depth = -1
                },
                AudioButton = new SettingsButton(FontAwesome.Solid.VolumeUp, SettingsStrings.Audio)
                {
                    X = 10,
                    Y = 250,
                    Depth = -1
                },
            }
        });

        // Only the home button starts marked, matching InternalScroll's initial Y 0; marking waits
        // for load because the marker is created in the button's Load.
        _homeButton!.OnLoadComplete += _ => _homeButton.SetActive(true);
        // Indices 0–4 must match both the pages' offsets (index × 900) and the buttons' order in
        // Buttons.
        _homeButton.OnClickEvent += () => ScrollTo(0);
        _graphicButton!.OnClickEvent += () => ScrollTo(1);
        _gameplayButton!.OnClickEvent += () => ScrollTo(2);
        _inputButton!.OnClickEvent += () => ScrollTo(3);
        AudioButton.OnClickEvent += () => ScrollTo(4);
        AddInternal(InternalScroll = new Container
        {   
            Width = 1040,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -10,
        });
        InternalScroll.Add(new HomepageSettingPage
        {
            Size = new Vector2(1040,850),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = 0
        });
        // Pages sit 900 apart, 850 of page plus a 50 gap, the step ScrollTo moves by.
        InternalScroll.Add(new GraphicsSettingPage()
        {
            Size = new Vector2(1040,850),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = 0,
            Y = 900
        });
        InternalScroll.Add(new GameplaySettingPage()
        {
            Size = new Vector2(1040,850),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = 0,
            Y = 1800
        });
        InternalScroll.Add(new InputSettingPage()
        {
            Size = new Vector2(1040,850),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = 0,
            Y = 2700
        });
        InternalScroll.Add(new AudioSettingPage()
        {
            Size = new Vector2(1040,850),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = 0,
            Y = 3600
        });

        foreach (var d in menu.Children)
            if (d is SettingsButton button)
                Buttons.Add(button);
    }
    
    private void ScrollTo(int pos)
    {
        // Example: pos 3 moves InternalScroll to Y -2700, putting the input page at Y 2700 where
        // the homepage sat at Y 0.
        InternalScroll.MoveToY(pos * -900, 300, Easing.OutQuint);
        int index = 0;
        foreach (var button in Buttons)
        {
            // Every button is visited so the previous one switches off; SetActive ignores those
            // already in the requested state.
            var isChecked = pos == index;
            button.SetActive(isChecked);
            index++;
        }
    }
    
    /// <summary>
    /// Consumes clicks anywhere in the window so they don't pass to what lies behind it.
    /// </summary>
    protected override bool OnClick(ClickEvent e) => true;
}
