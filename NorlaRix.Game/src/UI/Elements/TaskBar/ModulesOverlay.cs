/*
 * Builds a slide-down taskbar overlay: a dimming background, a rounded bar with a status-icon
 * strip on the left and module buttons on the right, plus the module windows themselves.
 * LoadModule adds each module window to the overlay. Only once a module finishes loading does
 * ModuleLoadComplete create or fetch its button, add it to TasksArea and re-stack every button
 * from the right edge. Update refreshes the status icons at a fixed interval and sets the task
 * progress bar every frame. Show, Hide, InstantHide and Toggle slide the overlay between Y 0 and
 * -60, while CloseAll deactivates every button and fades out the background and register form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.BeatmapManager;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.NotifcationCenter;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings;
using NorlaRix.Game.UI.Elements.TaskBar.Statuses;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Input.Handlers;
using osu.Framework.Platform;
using osu.Framework.Utils;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar
{
    /// <summary>
    /// Drawn at depth 1, module windows sit behind the taskbar container at depth 0 and in front of
    /// the dimming Background at depth 2.
    /// </summary>
    public class ModulesOverlay : Container
    {

        public Container StatusArea { get; set; } = null!;
        public Container TasksArea { get; set; } = null!;
        public Container TaskBar { get; set; } = null!;

        public BlockingBox Background { get; set; } = null!;

        public NotificationCenter NotifCenter { get; set; } = null!;
        public LoginScreen LoginScreen { get; set; } = null!;

        public Clock DateTimeContainer { get; set; } = null!;

        public RegisterForm RegisterForm { get; set; } = null!;

        public SettingsWindow Settings { get; set; } = null!;

        public ANMainWindow PelmerelNetwork { get; set; } = null!;

        public BMMainWindow BeatmapManager { get; set; } = null!;

        public MusicSelector MusicSelector { get; set; } = null!;

        public HelpMenu HelpMenu { get; set; } = null!;

        public WikiWindow Wiki { get; set; } = null!;

        public SDKMainWindow PluginWindow { get; set; } = null!;

        public TaskbarButton SettingsButton { get; set; } = null!;
        public TaskbarButton PelmerelNetworkButton { get; set; } = null!;
        public TaskbarButton BeatmapManagerButton { get; set; } = null!;
        public TaskbarButton MusicSelecorButton { get; set; } = null!;
        public TaskbarButton HelpMenuButton { get; set; } = null!;
        public TaskbarButton WikiMenuButton { get; set; } = null!;
        public TaskbarButton PluginWindowMenuButton { get; set; } = null!;

        /// <summary>
        /// Every loaded module, in load order. LoadModule and UnloadModule use it to reject
        /// duplicate or unknown modules.
        /// </summary>
        public List<ITaskbarModuleBase> Modules { get; set; } = new();

        /// <summary>
        /// Buttons produced for loaded modules; Hide, InstantHide and CloseAll deactivate each of
        /// them.
        /// </summary>
        public List<ITaskbarButton> Buttons { get; set; } = new();

        /// <summary>
        /// Status icons that should currently be visible. UpdateStatuses rebuilds it and then adds
        /// or removes icons in StatusArea to match.
        /// </summary>
        public List<Drawable> ActiveIcons { get; set; } = new();

        public SpriteIcon ReconnectingIcon { get; set; } = null!;

        public Container ProcessingTasksIcon { get; set; } = null!;

        public Box TasksProgressBar { get; private set; } = null!;

        public SpriteIcon MutedIcon { get; set; } = null!;

        public BatteryIndicator BatteryIcon { get; set; } = null!;

        public SpriteIcon UpdatePending { get; set; } = null!;

        /// <summary>
        /// Value of GameBase.UtcTime at the last status refresh. Starting at 0 makes the first
        /// Update refresh as soon as UtcTime exceeds 300.
        /// </summary>
        public long LastUpdatedStatuses { get; set; } = 0;

        public ModulesOverlay()
        {
            RelativeSizeAxes = Axes.Both;
            Origin = Anchor.TopCentre;
            Anchor = Anchor.TopCentre;
            Size = Vector2.One;
            // Keeps the overlay present, so Update keeps running even when nothing in it is
            // visible.
            AlwaysPresent = true;
        }

        [BackgroundDependencyLoader]
        private void Load()
        {
            var taskbarHeight = 50f;
            // Children is assigned before any module is loaded, because assigning it clears
            // existing children; modules added earlier would be dropped.
            Children = new Drawable[]
            {
                RegisterForm = new()
                {
                    Depth = 1
                },
                Background = new()
                {
                    Colour = new Color4(0, 0, 0, 200),
                    RelativeSizeAxes = Axes.Both,
                    Alpha = 0,
                    Depth = 2,
                    OnClickEvent = CloseAll
                },
                new Container
                {
                    RelativeSizeAxes = Axes.X,
                    Anchor = Anchor.TopCentre,
                    Origin = Anchor.TopCentre,
                    Size = new Vector2(0.94f, taskbarHeight),
                    Depth = 0,
                    Y = 10,
                    Children = new Drawable[]
                    {
                        TaskBar = new Container
                        {
                            RelativeSizeAxes = Axes.Both,
                            CornerRadius = 25,
                            Children = new Drawable[]
                            {
                                new QuadrilaterSprite(new Quad(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1), new Vector2(1)))
                                {
                                    // A 50x50 wedge filled with the bar colour, placed just
                                    // outside the bar's left edge with its bottom-right corner on
                                    // the bar's bottom-left.
                                    Origin = Anchor.BottomRight,
                                    Anchor = Anchor.BottomLeft,
                                    Colour = GameColors.Background,
                                    Size = new Vector2(taskbarHeight),
                                },
                                new QuadrilaterSprite(new Quad(new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 0)))
                                {
                                    // Mirror of the left wedge: it sits just outside the bar's
                                    // right edge with its bottom-left corner on the bar's
                                    // bottom-right.
                                    Origin = Anchor.BottomLeft,
                                    Anchor = Anchor.BottomRight,
                                    Colour = GameColors.Background,
                                    Size = new Vector2(taskbarHeight),
                                },
                                new BlockingBox
                                {
                                    RelativeSizeAxes = Axes.Both,
                                    Colour = GameColors.Background
                                },
                                StatusArea = new Container
                                {
                                    AutoSizeAxes = Axes.X,
                                    Height = taskbarHeight
                                },
                                TasksArea = new Container
                                {
                                    AutoSizeAxes = Axes.X,
                                    Height = taskbarHeight,
                                    Anchor = Anchor.TopRight,
                                    Origin = Anchor.TopRight
                                }
                            }
                        }
                    }
                }
            };
            // Escape is handled on Background, so it only takes effect while that box receives the
            // key event.
            Background.OnKeyDownEvent = (e) =>
            {
                switch (e.Key)
                {
                    case osuTK.Input.Key.Escape:
                        CloseAll();
                        break;
                }
            };

            // Default modules are loaded here, after the bar exists, so their buttons can land in
            // TasksArea once each module finishes loading.
            LoadTaskbarDefaultTasks();

            ReconnectingIcon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.Link,
                Size = new Vector2(taskbarHeight * 0.5f),
                Colour = GameColors.Secondary,
            };

            // Width is the 25-unit icon plus 10, leaving room on the left for the 5-wide vertical
            // progress pill while the icon is offset by X = 10.
            ProcessingTasksIcon = new Container
            {
                Size = new Vector2(taskbarHeight * 0.5f + 10, taskbarHeight * 0.5f),
                Children = new Drawable[]
                {
                    new SpriteIcon()
                    {
                        Icon = FontAwesome.Solid.Tasks,
                        Size = new Vector2(taskbarHeight * 0.5f),
                        Colour = GameColors.Secondary,
                        X = 10
                    },
                    new CircularContainer()
                    {
                        Height = (taskbarHeight * 0.5f),
                        Width = 5,
                        Masking = true,
                        Children = new Drawable[]
                        {
                            new Box()
                            {
                                Colour = GameColors.Secondary,
                                Alpha = 0.3f,
                                RelativeSizeAxes = Axes.Both
                            },
                            TasksProgressBar = new Box()
                            {
                                Colour = GameColors.Secondary,
                                RelativeSizeAxes = Axes.Both,
                                Anchor = Anchor.BottomLeft,
                                Origin = Anchor.BottomLeft,
                                Height = 0
                            }
                        }
                    }
                }
            };

            // Created but not added here. UpdateStatuses adds each status icon to StatusArea only
            // while its condition holds.
            MutedIcon = new SpriteIcon
            {
                Icon = FontAwesome.Solid.VolumeMute,
                Size = new Vector2(taskbarHeight * 0.5f),
            };

            BatteryIcon = new BatteryIndicator()
            {
                Size = new Vector2(taskbarHeight * 0.6f)
            };

            UpdatePending = new SpriteIcon()
            {
                Icon = FontAwesome.Solid.Download,
                Size = new Vector2(taskbarHeight * 0.5f),
                Colour = Colour4.LimeGreen,
            };
            UpdatePending.OnLoadComplete += _ =>
            {
                // Once loaded, the icon pulses forever between 50% and full opacity, one second
                // each way.
                UpdatePending.FadeTo(0.5f, 1000, Easing.InOutCubic).Then().FadeIn(1000, Easing.InOutCubic).Loop();
            };


        }

        [Resolved]
        private DependencyContainer MainDependencyContainer { get; set; } = null!;

        [Resolved]
        private Updater Updater { get; set; } = null!;

        [Resolved]
        private OnlineClient OnlineClient { get; set; } = null!;

        [Resolved]
        private GameHost GameHost { get; set; } = null!;

        [Resolved]
        private FrameworkConfigManager FrameworkConfigManager { get; set; } = null!;

        /// <summary>
        /// Runs every status rule, then lays out the visible icons left to right in the fixed order
        /// of Drawables. The first icon sits at X = 5 and each next one at the previous X plus its
        /// width plus 10. With the reconnecting icon (25 wide) and the tasks icon (35 wide) active,
        /// they land at 5 and 40.
        /// </summary>
        protected void UpdateStatuses()
        {
            var Drawables = new Drawable[] { ReconnectingIcon, ProcessingTasksIcon, MutedIcon, BatteryIcon, UpdatePending };
            // Re-stacks the taskbar buttons on every refresh, so width changes in buttons are
            // picked up without an explicit call.
            ReloadModulesOrder();
            if (OnlineClient.LoginState == LoginState.Connecting)
            {
                if (!ActiveIcons.Contains(ReconnectingIcon))
                    ActiveIcons.Add(ReconnectingIcon);
            }
            else
            {
                if (ActiveIcons.Contains(ReconnectingIcon))
                    ActiveIcons.Remove(ReconnectingIcon);
            }

            // Uses the progress bar height from the previous frame: once all tasks report
            // completion the bar reaches 1 and the icon is dropped even if tasks remain in the
            // list.
            if (NotifCenter.NotifContainer.TaskList.Count > 0 && TasksProgressBar.Height < 1)
            {
                if (!ActiveIcons.Contains(ProcessingTasksIcon))
                    ActiveIcons.Add(ProcessingTasksIcon);
            }
            else
            {
                if (ActiveIcons.Contains(ProcessingTasksIcon))
                    ActiveIcons.Remove(ProcessingTasksIcon);
            }
            
            // Shows the mute icon only when universal volume is exactly zero; any non-zero level
            // hides it.
            if (FrameworkConfigManager.Get<double>(FrameworkSetting.VolumeUniversal) == 0)
            {
                if (!ActiveIcons.Contains(MutedIcon))
                    ActiveIcons.Add(MutedIcon);
            }
            else
            {
                if (ActiveIcons.Contains(MutedIcon))
                    ActiveIcons.Remove(MutedIcon);
            }

            if (Updater.Pending)
            {
                if (!ActiveIcons.Contains(UpdatePending))
                    ActiveIcons.Add(UpdatePending);
            }
            else
            {
                if (ActiveIcons.Contains(UpdatePending))
                    ActiveIcons.Remove(UpdatePending);
            }

            // The battery icon stays in the tree until it has loaded, so it can load and report
            // BatteryPresent. After loading it is kept only if a battery is present.
            if (BatteryIcon.BatteryPresent || !BatteryIcon.IsLoaded)
            {
                if (!ActiveIcons.Contains(BatteryIcon))
                    ActiveIcons.Add(BatteryIcon);
            }
            else
            {
                if (ActiveIcons.Contains(BatteryIcon))
                    ActiveIcons.Remove(BatteryIcon);
            }

            var XOffset = 0f;
            XOffset += 5;
            foreach (var icon in Drawables)
            {
                icon.Anchor = Anchor.CentreLeft;
                icon.Origin = Anchor.CentreLeft;
                // Positions are reassigned on every pass, so removing an icon shifts the later
                // ones left to close the gap.
                if (ActiveIcons.Contains(icon))
                {
                    if (!StatusArea.Contains(icon))
                        StatusArea.Add(icon);

                    icon.X = XOffset;
                    XOffset += icon.Width + 10;
                }
                else
                {
                    // The false argument keeps the removed icon undisposed, so it can be added
                    // back on a later refresh.
                    if (StatusArea.Contains(icon))
                        StatusArea.Remove(icon, false);
                }
            }
        }

        protected override void Update()
        {
            // Limits the status refresh to once per more than 300 units of GameBase.UtcTime, while
            // the progress bar below is updated every frame.
            if (GameBase.UtcTime - LastUpdatedStatuses > 300)
            {
                LastUpdatedStatuses = GameBase.UtcTime;
                UpdateStatuses();
            }

            // Aggregates all tasks into one ratio, sum of Done over sum of Total. Tasks at 2/10
            // and 3/10 give 5/20 = 0.25. A zero total, or no tasks at all, gives 0.
            double Total = 0, Done = 0;
            if (NotifCenter.NotifContainer.TaskList.Count > 0)
            {
                foreach (var task in NotifCenter.NotifContainer.TaskList)
                {
                    Done += task.Done;
                    Total += task.Total;
                }

                Done = Total > 0 ? Done / Total : 0;
            }

            TasksProgressBar.Height = (float)Done;
        }

        public void LoadModule(ITaskbarModuleBase module)
        {
            // A null module throws, and so does one already in Modules; each module instance may
            // be loaded only once.
            if (module == null) throw new ArgumentNullException(nameof(module));
            if (Modules.Contains(module)) throw new Exception("Module already loaded");

            ((Drawable)module).Depth = 1;

            ((Drawable)module).OnLoadComplete += _ =>
            {
                // The button is built only after the module has loaded, so modules that prepare
                // their button or icon during loading are ready by then.
                ModuleLoadComplete(module);
            };


            // Added as an internal child of the overlay, not to TasksArea; only the module's
            // button goes into the bar.
            AddInternal((Drawable)module);
            Modules.Add(module);
        }

        private void ModuleLoadComplete(ITaskbarModuleBase module)
        {
            ITaskbarButton button;

            // ITaskbarModuleCustom is tested first, so a module implementing both interfaces
            // supplies its own button and the icon path is skipped. A module implementing neither
            // throws.
            switch (module)
            {
                case ITaskbarModuleCustom customModule:
                    button = customModule.GetTaskbarButton();
                    break;
                case ITaskbarModule fluentModule:
                    var icon = fluentModule.GetTaskbarIcon();
                    // The module's icon stream becomes a texture through the host renderer, and a
                    // standard TaskbarButton is built around it for this module.
                    button = new TaskbarButton(Texture.FromStream(GameHost.Renderer, icon), module);
                    break;
                default:
                    throw new Exception("Module is not a valid type, the two valid types are ITaskbarModule and ITaskbarModuleCustom");
            }

            Buttons.Add(button);
            ((Drawable)button).Anchor = Anchor.CentreRight;
            ((Drawable)button).Origin = Anchor.CentreRight;
            ((Drawable)button).Height = TasksArea.Height - 10;
            TasksArea.Add((Drawable)button);
            // Stacks buttons leftward from the right edge: the first child is at -5 and each next
            // one at the previous X minus its width minus 5. Widths 40 and 30 give X = -5 and -50.
            var XOffSet = -5f;

            foreach (var child in TasksArea.Children)
            {
                child.X = XOffSet;
                XOffSet -= child.Width + 5;
            }
        }

        public void UnloadModule(ITaskbarModuleBase module)
        {
            if (module == null) throw new ArgumentNullException(nameof(module));
            // Unloading a module that was never loaded, or was already removed, throws.
            if (!Modules.Contains(module)) throw new Exception("Module not loaded");

            // Finds the button by reference match with the module's TaskbarButton.
            var button = Buttons.Find(x => x == module.TaskbarButton);

            Modules.Remove(module);
            Buttons.Remove(button);
            ((Drawable)module).Expire(false);
            ((Drawable)button).Expire(false);

            // Re-stacks the remaining buttons with the same right-to-left spacing used when a
            // button is added.
            var XOffSet = -5f;
            foreach (var child in TasksArea.Children)
            {
                child.X = XOffSet;
                XOffSet -= child.Width + 5;
            }
        }

        /// <summary>
        /// Reapplies the right-to-left button stacking without any other changes. UpdateStatuses
        /// calls it on each status refresh.
        /// </summary>
        public void ReloadModulesOrder()
        {
            var XOffSet = -5f;
            foreach (var child in TasksArea.Children)
            {
                child.X = XOffSet;
                XOffSet -= child.Width + 5;
            }
        }

        public void LoadTaskbarDefaultTasks()
        {
            NotifCenter = new();
            LoginScreen = new()
            {
                Y = 70,
            };
            Settings = new();
            PelmerelNetwork = new();
            BeatmapManager = new();
            MusicSelector = new();
            HelpMenu = new();
            Wiki = new();
            PluginWindow = new();

            // Load order sets the order of Modules, and each button is added to TasksArea as its
            // module finishes loading.
            var modules = new ITaskbarModuleBase[] { NotifCenter, LoginScreen, MusicSelector, Settings, PelmerelNetwork, BeatmapManager, HelpMenu, Wiki, PluginWindow };

            foreach (var module in modules) LoadModule(module);
        }


        protected override void LoadComplete()
        {
            base.LoadComplete();

            // These casts use "as", so a property is null if its module returns a button of
            // another type.
            DateTimeContainer = NotifCenter.GetTaskbarButton() as Clock;
            MusicSelecorButton = MusicSelector.GetTaskbarButton() as TaskbarButton;
            SettingsButton = Settings.GetTaskbarButton() as TaskbarButton;
            PelmerelNetworkButton = PelmerelNetwork.GetTaskbarButton() as TaskbarButton;
            BeatmapManagerButton = BeatmapManager.GetTaskbarButton() as TaskbarButton;
            HelpMenuButton = HelpMenu.GetTaskbarButton() as TaskbarButton;
            WikiMenuButton = Wiki.GetTaskbarButton() as TaskbarButton;
            PluginWindowMenuButton = PluginWindow.GetTaskbarButton() as TaskbarButton;

            ((Drawable)LoginScreen.GetTaskbarButton()!).Height = StatusArea.Height;
        }

        /// <summary>
        /// Set by Show and cleared by Hide, InstantHide; Toggle checks position instead of this
        /// flag.
        /// </summary>
        public bool Shown { get; set; } = false;

        public override void Show()
        {
            Shown = true;
            // Slides the overlay down to its resting position over 300; Hide moves it back to Y =
            // -60.
            this.MoveTo(Vector2.Zero, 300, Easing.Out);
        }

        public override void Hide()
        {
            this.MoveTo(new Vector2(0, -60), 300, Easing.Out);
            // The fades are scheduled, so they start on the next update of this drawable rather
            // than during the call.
            Schedule(() => RegisterForm.FadeOut(200));
            Schedule(() => Background.FadeOut(300));
            Buttons.ForEach(s => s.SetActive(false));
            Shown = false;
        }

        public void OpenModule(ITaskbarModuleBase module)
        {
            if (module == null) throw new ArgumentNullException(nameof(module));
            if (!Modules.Contains(module)) throw new Exception("Module not loaded");

            // Does nothing if the module's button is already active. Otherwise showing the overlay
            // and activating the button are scheduled together.
            if (module.TaskbarButton.Active) return;

            Schedule(() =>
            {
                Show();
                module.TaskbarButton.SetActive(true);
            });

        }

        /// <summary>
        /// Same end state as Hide, but the overlay jumps to Y = -60 and the fades take zero time.
        /// </summary>
        public void InstantHide()
        {
            Position = new Vector2(0, -60);
            Schedule(() => RegisterForm.FadeOut(0));
            Schedule(() => Background.FadeOut(0));
            Buttons.ForEach(s => s.SetActive(false));
            Shown = false;
        }

        /// <summary>
        /// Takes an optional ClickEvent so it can be assigned directly as Background's click
        /// handler. Unlike Hide, it leaves the overlay's position and Shown unchanged.
        /// </summary>
        public void CloseAll(ClickEvent e = null)
        {
            Buttons.ForEach(s => s.SetActive(false));
            Schedule(() => RegisterForm.FadeOut(300));
            Schedule(() => Background.FadeOut(300));
        }

        public void Toggle()
        {
            // Only an exact Y of 0 counts as shown, so calling Toggle mid-slide always calls Show.
            if (Y == 0)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
