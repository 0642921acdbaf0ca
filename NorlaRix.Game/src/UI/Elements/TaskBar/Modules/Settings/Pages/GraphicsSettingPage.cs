/*
 * Builds a settings page that shows graphics and language options and writes each change straight
 * to configuration. Everything is built once, in the dependency-injected load method, as
 * absolutely positioned children in two columns. The left column holds dropdowns for framework
 * settings; the right column holds toggle switches for game settings. Renderer and language
 * changes run extra logic: a restart prompt, or a resource check that can revert the choice. A
 * per-frame update then shows or hides the fullscreen notice from the current window mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using osuTK;
using osu.Framework.Configuration;
using osu.Framework.Extensions;
using osu.Framework.Allocation;
using osu.Framework.Development;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Utils;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Screens;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation;
using NorlaRix.Game.Utils;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Platform.Providers;
using Strings = NorlaRix.Game.Localisation.Strings;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages;

public partial class GraphicsSettingPage : Container
{
    /// <summary>
    /// Created at the end of Load and read in Update every frame, so Update relies on Load having
    /// run first.
    /// </summary>
    private TextFlowContainer _noFullScreen;
    
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }
    [Resolved]
    private FrameworkConfigManager FrameworkConfigManager { get; set; }
    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }
    [Resolved]
    private OverlayManager Overlays { get; set; }
    
    [Resolved]
    private GameBase GameBase { get; set; }
    
    [Resolved]
    private BackgroundManager Background { get; set; }
    
    /// <summary>
    /// Masking with a corner radius clips the background box and every child to rounded corners.
    /// </summary>
    public GraphicsSettingPage()
    {
        Masking = true;
        CornerRadius = 10;
    }
    
    /// <summary>
    /// Takes the framework config manager and overlay manager as parameters as well, and the
    /// language handler uses these parameters rather than the resolved properties.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load(FrameworkConfigManager manager, OverlayManager overlays)
    {
        // In osu!framework a lower Depth is drawn in front, so starting at -1 and adding 0.1 per
        // dropdown keeps each dropdown above the ones below it. An opened list, such as window
        // mode at -1, then draws over confine mode at -0.9.
        var currentDepth = -1f;
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.Graphics,
            Colour = GameColors.Primary,
            Font = new FontUsage(FontUtils.Varela, 50),
            X = 10,
            Y = 10
        });
        
        // Horizontal divider under the title, 98% of the page width and centred.
        AddInternal(new Container
        {
            Masking = true,
            Y = 60,
            Height = 5,
            Width = 0.98f,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            CornerRadius = 2.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(0.2f)
            }
        });
        
        // Vertical divider at the horizontal centre, which splits the page into the dropdown
        // column and the toggle column.
        AddInternal(new Container
        {
            Masking = true,
            Y = 70,
            Width = 5,
            Height = 770,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            CornerRadius = 2.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(0.2f)
            }
        });
        
        // Left-column labels sit 60 units apart (Y 80, 140, 200, 260, 320), each 10 below its
        // dropdown (Y 70, 130, 190, 250, 310).
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.WindowMode,
            Font = new FontUsage(FontUtils.Varela, 30),
            X = 10,
            Y = 80
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.ConfineMouseMode,
            Font = new FontUsage(FontUtils.Varela, 30),
            X = 10,
            Y = 140
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.FrameSync,
            Font = new FontUsage(FontUtils.Varela, 30),
            X = 10,
            Y = 200
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.Renderer,
            Font = new FontUsage(FontUtils.Varela, 30),
            X = 10,
            Y = 260
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.Language,
            Font = new FontUsage(FontUtils.Varela, 30),
            X = 10,
            Y = 320
        });
        
        // These three dropdowns are built from a framework setting key alone, so the dropdown
        // itself handles reading and storing that setting.
        AddInternal(new DropDown<WindowMode>(FrameworkSetting.WindowMode)
        {
            Width = 200,
            X = -10,
            Y = 70,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Depth = currentDepth
        });
        
        currentDepth += 0.1f;
        
        AddInternal(new DropDown<ConfineMouseMode>(FrameworkSetting.ConfineMouseMode)
        {
            Width = 200,
            X = -10,
            Y = 130,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Depth = currentDepth
        });
        
        currentDepth += 0.1f;
        
        AddInternal(new DropDown<FrameSync>(FrameworkSetting.FrameSync)
        {
            Width = 200,
            X = -10,
            Y = 190,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Depth = currentDepth
        });
        
        currentDepth += 0.1f;

        // Read once at load so the dropdown opens on the renderer that is saved now.
        var currentRenderer = FrameworkConfigManager.Get<RendererType>(FrameworkSetting.Renderer);
        // Maps display labels to renderer types, and the labels are the text the dropdown shows.
        var rendererConfig = new Dictionary<string, RendererType>
        {
            { "OpenGL", RendererType.OpenGL }
        };

        // DirectX is offered only on Windows. On Windows the entries are OpenGL, DirectX,
        // Automatic and Vulkan.
        if (PlatformProvider.OperatingSystem == Enums.OperatingSystem.Windows)
        {
            rendererConfig.Add("DirectX", RendererType.Direct3D11);
        }
        
        rendererConfig.Add("Automatic", RendererType.Automatic);
        
        // Metal is offered only on Mac; every other platform gets Vulkan instead.
        if (PlatformProvider.OperatingSystem == Enums.OperatingSystem.Mac)
        {
            rendererConfig.Add("Metal", RendererType.Metal);
        }
        else
        {
            rendererConfig.Add("Vulkan", RendererType.Vulkan);
        }

        var rendererTypeDropdown = new DropDown<RendererType>(rendererConfig, currentRenderer)
        {
            Width = 200,
            X = -10,
            Y = 250,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Depth = currentDepth
        };
        
        // The new renderer is saved before any prompt, so it is kept even if the user declines the
        // restart.
        rendererTypeDropdown.OnChange += () =>
        {
            FrameworkConfigManager.SetValue(FrameworkSetting.Renderer, rendererTypeDropdown.Selected);

            // No restart prompt appears while the intro animation or setup screen is current; only
            // the setting is saved.
            if (GameBase.ScreenManager.CurrentScreen is IntroAnim or Screens.SetupScreen)
                return;
            
            // The dialog is awaited inside a long-running task so the change handler itself
            // returns at once.
            TaskUtils.LongRun(async () =>
            {
                if (await Overlays.ShowYesNoDialog(Strings.Modules.SettingsStrings.RestartRequired, Strings.Modules.SettingsStrings.RestartRequiredMessage))
                {
                    // Starts a new instance of the current executable and then exits this one, so
                    // the saved renderer is read on the next launch.
                    Process.Start(Process.GetCurrentProcess().MainModule?.FileName);
                    GameBase.Exit();
                }
            });
        };
        
        AddInternal(rendererTypeDropdown);
        
        // Keys are the enum descriptions, so two members with the same description would make Add
        // throw.
        var allLanguages = new Dictionary<string, Language>();

        foreach (Language lang in Enum.GetValues(typeof(Language)))
        {
            // The DEBUG language is listed only in debug builds; every other member is always
            // listed.
            if (DebugUtils.IsDebugBuild || lang != Language.DEBUG)
            {
                allLanguages.Add(lang.GetDescription(), lang);
            }
        }
        
        // The stored locale must be the exact name of a Language member, because Enum.Parse throws
        // otherwise.
        var currentLang = manager.Get<string>(FrameworkSetting.Locale);
        var currentLangEnum = (Language)Enum.Parse(typeof(Language), currentLang);
        
        currentDepth += 0.1f;
        var languageDropDown = new DropDown<Language>(allLanguages, currentLangEnum)
        {
            Width = 200,
            X = -10,
            Y = 310,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Depth = currentDepth
        };

        languageDropDown.OnChange += () =>
        {
            var selectedLanguage = languageDropDown.Selected;
            // Builds the embedded resource name from the enum member name; a member X is looked
            // for as "NorlaRix.Game.Localisation.Resources.X.resources".
            var languageResource = $"NorlaRix.Game.Localisation.Resources.{selectedLanguage}";
            var assembly = Assembly.GetExecutingAssembly();
            
            // EN_GB and DEBUG are accepted without a resource file. Any other language needs its
            // compiled resources embedded in this assembly.
            if ((assembly != null && assembly.GetManifestResourceNames().Contains(languageResource + ".resources")) || selectedLanguage == Language.EN_GB || selectedLanguage == Language.DEBUG)
            {
                manager.SetValue(FrameworkSetting.Locale, selectedLanguage.ToString());
            }
            else
            {
                // Reads the locale that is still stored, because the rejected choice was never
                // written, so the revert target is the last accepted language.
                var currentLang = manager.Get<string>(FrameworkSetting.Locale);
                var currentLangEnum = (Language)Enum.Parse(typeof(Language), currentLang);
                overlays.ShowAlert(Strings.Modules.SettingsStrings.LanguageNotAvailable,5000, NotificationType.Warning);
                // The revert is scheduled so it runs after the current change handling has
                // finished, and uses ChangeSelectedSilently so reverting does not fire this
                // handler again.
                Schedule(() =>
                {
                    languageDropDown.ChangeSelectedSilently(currentLangEnum);
                });
            }

            // Runs on both branches. After a rejection it saves the unchanged locale.
            manager.Save();
        };
        
        AddInternal(languageDropDown);
        
        // Right-column labels are anchored at the page centre with rows 25 apart (Y 80, 105, 130),
        // matching the toggle rows at the same Y values.
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.UseShaders,
            Font = new FontUsage(FontUtils.Varela, 30),
            Anchor = Anchor.TopCentre,
            X = 10,
            Y = 80
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.ShowFps,
            Font = new FontUsage(FontUtils.Varela, 30),
            Anchor = Anchor.TopCentre,
            X = 10,
            Y = 105
        });
        
        AddInternal(new SpriteText
        {
            Text = Strings.Modules.SettingsStrings.UseVideoDesign,
            Font = new FontUsage(FontUtils.Varela, 30),
            Anchor = Anchor.TopCentre,
            X = 10,
            Y = 130
        });
        
        // Each toggle starts from its stored game setting so the switch matches the configuration
        // when the page opens.
        var shaderSwitch = new ToggleSwitch(GameColors.Primary)
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 80,
            State = GameConfigManager.Get<bool>(MainSettings.Shaders)
        };
        
        shaderSwitch.OnChange += () =>
        {
            GameConfigManager.SetValue(MainSettings.Shaders, shaderSwitch.State);
            
            // Turning shaders off removes the background blur over 100 units of time and returns
            // before the blur-on branch.
            if (!shaderSwitch.State)
            {
                Background.BlurTo(Vector2.Zero, 100, Easing.None);
                return;
            }

            // Turning shaders on blurs the background to 20 on every screen except the main menu,
            // where the blur is left as it is.
            if (GameBase.ScreenManager.CurrentScreen is not Screens.MainMenu)
            {
                Background.BlurTo(new Vector2(20), 100, Easing.None);
            }
        };

        AddInternal(shaderSwitch);

        var fpsSwitch = new ToggleSwitch(GameColors.Primary)
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 105,
            State = GameConfigManager.Get<bool>(MainSettings.ShowFps)
        };
        
        fpsSwitch.OnChange += () =>
        {
            GameConfigManager.SetValue(MainSettings.ShowFps, fpsSwitch.State);
        };
        
        // Keeps the switch in step when ShowFps is changed elsewhere. Even if setting State raises
        // OnChange, writing the same value back does not fire ValueChanged again, so the two
        // handlers cannot loop.
        GameConfigManager.GetBindable<bool>(MainSettings.ShowFps).ValueChanged += _ => 
        {
            fpsSwitch.State = GameConfigManager.Get<bool>(MainSettings.ShowFps);
        };
        
        AddInternal(fpsSwitch);
        
        var videoSwitch = new ToggleSwitch(GameColors.Primary)
        {
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -10,
            Y = 130,
            State = GameConfigManager.Get<bool>(MainSettings.BeatmapBackground)
        };
        
        videoSwitch.OnChange += () =>
        {
            // The video is unbound before the setting is stored as false. Turning the switch on
            // only stores true.
            if (!videoSwitch.State)
            {
                Background.UnBindVideo();
            }

            GameConfigManager.SetValue(MainSettings.BeatmapBackground, videoSwitch.State);
        };

        AddInternal(videoSwitch);
        
        // Half the page wide with auto height, so the notice text wraps within the left column.
        AddInternal(_noFullScreen = new TextFlowContainer(s => s.Font = new FontUsage(FontUtils.Varela, 25, FontUtils.Bold))
        {
            Y = 365,
            X = 10,
            Width = 0.5f,
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Text = Strings.Modules.SettingsStrings.NoFullScreenNotice,
            Colour = GameColors.Secondary
        });
    }

    /// <summary>
    /// Visibility is recomputed every frame, so the notice follows window-mode changes from any
    /// source, not just this page's dropdown.
    /// </summary>
    protected override void Update()
    {
        // Alpha 1 shows the notice in any mode other than Fullscreen; in Fullscreen it is hidden
        // with alpha 0.
        _noFullScreen.Alpha = FrameworkConfigManager.Get<WindowMode>(FrameworkSetting.WindowMode) != WindowMode.Fullscreen ? 1 : 0;
        
        base.Update();
    }
}
