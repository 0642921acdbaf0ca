/*
 * Sets up and runs the root of the game. It builds a 1920x1080 draw-size-preserving container for
 * all content, and in Load it prepares the game folder, storage, resource, texture and font
 * stores, caches and injects every manager, and then builds the UI layers. The order of these
 * steps matters: the config managers need Storage, and the UI reads GameConfigManager. While
 * running, Update tracks frame timing and idle time, switching the screensaver and the AFK
 * presence on and off. It also handles dropped replay and map files, in-game and external links,
 * the exit confirmation flow and the shutdown of background services.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Online.Auth;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Online;
using NorlaRix.Game.Online.Http;
using NorlaRix.Game.Online.SignalR;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements;
using NorlaRix.Game.UI.Elements.Overlays;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Elements.TaskBar.Modules;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki;
using NorlaRix.Game.UI.Screens;
using DiscordRPC;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Development;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Performance;
using osu.Framework.Graphics.Textures;
using osu.Framework.IO.Stores;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osu.Framework.Screens;
using osuTK;
using osuTK.Input;
using Container = osu.Framework.Graphics.Containers.Container;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.Managers.Scores;
using NorlaRix.Game.Utils;
using NorlaRix.Resources;
using System.Diagnostics;
using osu.Framework.Input.Handlers;
using osu.Framework.Input.Handlers.Mouse;
using Color4 = osu.Framework.Graphics.Colour4;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models.System;
using System.Collections.Generic;
using NorlaRix.Common.Enums;
using Language = NorlaRix.Game.Enums.Language;
using NorlaRix.Game.Localisation;
using NorlaRix.Common.Beatmaps.Migrations._1;
using System.Threading.Tasks;
using NorlaRix.Game.Localisation.Strings.Modules;

namespace NorlaRix.Game
{
    public abstract class GameBase : osu.Framework.Game
    {
        /// <summary>
        /// A half-transparent black box faded in and out by BlockWindow and UnblockWindow; Update
        /// also refuses to enter AFK while its Alpha is not zero.
        /// </summary>
        private BlockingBox _blockingScreen;
        /// <summary>
        /// Faded in by Update when the user goes idle, and faded out and cleaned once input
        /// resumes.
        /// </summary>
        private ScreenSaver _screenSaver;
        /// <summary>
        /// Keeps the raw title that was set, while the window shows the decorated form built by
        /// Title's setter.
        /// </summary>
        private string _title = string.Empty;

        public abstract BatteryInfo BatteryInfo { get; }

        /// <summary>
        /// Assigned once in the constructor, so children added through Content end up inside the
        /// 1920x1080 reference container rather than at the window's raw resolution.
        /// </summary>
        protected override Container<Drawable> Content { get; }

        #region Debug

        /// <summary>
        /// Frame time in ms
        /// </summary>
        public static double FrameTime { get; set; }
        /// <summary>
        /// UTC Time of last frame
        /// </summary>
        public static long LastFrame { get; set; }
        /// <summary>
        /// UTC Time of last interaction
        /// </summary>
        public static long LastActive { get; set; }
        public Mods Mods { get; set; }

        #endregion

        #region Screen Resolution

        /// <summary>
        /// Measured inside the draw-size-preserving container, so these sizes are in reference
        /// units near 1920x1080 rather than window pixels.
        /// </summary>
        public float ScaledWidth => ScreenManager.DrawWidth;
        public float ScaledHeight => ScreenManager.DrawHeight;
        /// <summary>
        /// Scaling factors for screen coordinates
        /// </summary>
        public Vector2 ScreenScaling => new Vector2(DrawWidth / ScaledWidth, DrawHeight / ScaledHeight);
        #endregion

        #region Localisation

        /// <summary>
        /// Gets the user's current culture as specified in the game config.
        /// </summary>
        /// <returns>The user's culture.</returns>
        public System.Globalization.CultureInfo EffectiveCulture => ((IUILocalisationStore)Localisation?.CurrentParameters.Value?.Store)?.EffectiveInterfaceCulture ?? System.Globalization.CultureInfo.InvariantCulture;

        #endregion

        public string Title
        {
            get => _title;
            set
            {
                // A null or empty value gives the default title with the version, and any other
                // value is appended after "NorlaRix - ".
                if (string.IsNullOrEmpty(value))
                    Window.Title = "NorlaRix (" + General.Version + ")";
                else
                    Window.Title = "NorlaRix - " + value;
                _title = value;
            }
        }

        /// <summary>
        /// Current time in Unix milliseconds; LastFrame, LastActive and the AFK check in Update are
        /// all measured in it.
        /// </summary>
        public static long UtcTime => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        #region Components
        public bool Parralax { get; set; } = true;

        /// <summary>
        /// Depth decides draw order, and lower values are drawn in front: Background (1) sits
        /// behind the screens (0), which sit behind Modules (-0.9) and Overlays (-1).
        /// </summary>
        public ScreenStack ScreenManager { get; } = new ScreenStack
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 0
        };
        // UI Components
        private ModulesOverlay Modules { get; } = new()
        {
            Depth = -0.9f
        };
        private BackgroundManager Background { get; } = new()
        {
            Depth = 1f
        };
        private OverlayManager Overlays { get; } = new()
        {
            Depth = -1f
        };
        /// <summary>
        /// The managers below are created when the game is constructed, but they only receive their
        /// dependencies in InitializeDependencies.
        /// </summary>
        protected Updater Updater { get; } = new();
        private PlaylistManager PlaylistManager { get; } = new();
        private PluginManager PluginManager { get; } = new();
        private AudioManager AudioManager { get; } = new();
        private UserManager UserManager { get; } = new();
        private Registry Registry { get; } = new();

        private AuthManager AuthManager { get; } = new();
        private OnlineClient OnlineClient { get; } = new();
        private SignalRClient SignalRClient { get; } = new();
        private LocalHttpServer LocalHttpServer { get; } = new();
        protected MapManager MapManager { get; } = new();
        protected VolumeManager Volume { get; } = new();
        protected ScoreManager ScoreManager { get; } = new();
        // Local
        protected IPlatformProvider PlatformProvider { get; }
        /// <summary>
        /// Stays null until InitializeDependencies runs, which is why InitializeUserInterface and
        /// Update can only be reached after it.
        /// </summary>
        private GameConfigManager GameConfigManager { get; set; }
        private InputConfigManager InputConfigManager { get; set; }
        /// <summary>
        /// Created in Load whether or not the setting is on, but only initialised when
        /// MainSettings.DiscordRPC is true.
        /// </summary>
        public DiscordRpcClient DiscordRPCClient { get; private set; }
        public DebugBar DebugBar { get; } = new()
        {
            Depth = -2f
        };
        public CursorHandler Cursor { get; set; }
        /// <summary>
        /// Set while an exit is being confirmed or has been confirmed; OnExiting uses it to let a
        /// repeated close request through.
        /// </summary>
        public bool IsExiting { get; private set; }
        private bool IsAFK { get; set; }
        #endregion

        /// <summary>
        /// Created on the first call to CreateChildDependencies and reused afterwards, so every
        /// later Cache call adds to the same container that children resolve from.
        /// </summary>
        private DependencyContainer DependencyContainer { get; set; }

        #region Storage
        private NativeStorage Storage { get; set; }
        #endregion

        /// <summary>
        /// Only one context menu is open at a time; ShowContextMenu closes the previous one before
        /// storing the new one.
        /// </summary>
        public ContextMenu ActiveContextMenu { get; set; }

        protected GameBase(IPlatformProvider provider)
        {
            PlatformProvider = provider;

            // base.Content is the framework's own container; the new fill container is stored in
            // the overridden Content and added inside it.
            base.Content.Add(Content = new DrawSizePreservingFillContainer { TargetDrawSize = new Vector2(1920, 1080) });
        }

        protected override IReadOnlyDependencyContainer CreateChildDependencies(IReadOnlyDependencyContainer parent)
        {
            // Wraps the parent's dependencies once; later calls return the same container instead
            // of building a new one.
            return DependencyContainer ?? (DependencyContainer = new DependencyContainer(base.CreateChildDependencies(parent)));
        }

        protected override LocalisationManager CreateLocalisationManager(FrameworkConfigManager frameworkConfig)
        {
            var localisation = base.CreateLocalisationManager(frameworkConfig);
            // Registers every value of the Language enum; DEBUG gets a DebugLocalisationStore and
            // every other language gets a LocalisationStore for that language.
            foreach (Language language in Enum.GetValues<Language>())
            {
                localisation.AddLanguage(language.ToString(), language switch
                {
                    Language.DEBUG => new DebugLocalisationStore(),
                    _ => new LocalisationStore(language),
                });
            }
            return localisation;
        }

        [BackgroundDependencyLoader]
        private void Load(FrameworkConfigManager manager)
        {
            // Falls back to EN_GB when no locale has been saved yet, so a first run has a valid
            // language.
            if (string.IsNullOrEmpty(manager.Get<string>(FrameworkSetting.Locale))) manager.SetValue(FrameworkSetting.Locale, Language.EN_GB.ToString());
            // Applies the default window title with the version before anything else has loaded.
            Title = string.Empty;

            Logger.Level = LogLevel.Verbose;

            // Starts the idle timer at load time; otherwise the AFK check in Update would compare
            // against zero and trigger at once.
            LastActive = UtcTime;

            // Hides the system cursor, since a CursorHandler is added to Content to draw the
            // pointer.
            Host.Window.CursorState |= CursorState.Hidden;
            Host.Window.DragDrop += FileDrop;

            foreach (InputHandler handler in Host.AvailableInputHandlers)
            {
                // Turns off relative mouse mode on every mouse handler so the pointer reports
                // absolute positions.
                if (handler is MouseHandler mouseHandler) mouseHandler.UseRelativeMode.Value = false;
            }


            // Folders come first, then storage, which the config managers need, then dependencies,
            // whose GameConfigManager the UI setup reads, and last the UI.
            InitializeGameFolder();
            InitializeStorage();
            InitializeDependencies();
            InitializeUserInterface();

            // Logs and reports any unhandled exception; debug builds then rethrow it with its
            // original stack trace kept.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                Exception exception = args.ExceptionObject as Exception;
                HandleException(exception);
                if (DebugUtils.IsDebugBuild) ExceptionDispatchInfo.Capture(exception).Throw();
            };

            DiscordRPCClient = new DiscordRpcClient("DISCORD_APPLICATION_ID");
            if (GameConfigManager.Get<bool>(MainSettings.DiscordRPC))
            {
                DiscordRPCClient.Initialize();
                DiscordRPCClient.UpdateLargeAsset("main_icon", OnlineClient.Self?.Name ?? "Guest");
                DiscordRPCClient.UpdateDetails("Idling");
                // Keeps the name shown in the rich presence up to date when the user logs in or
                // out.
                OnlineClient.LoginStateChanged += _ =>
                {
                    DiscordRPCClient.UpdateLargeAsset("main_icon", OnlineClient.Self?.Name ?? "Guest");
                };
            }
            

            // Started after InitializeDependencies, so the server has already had its dependencies
            // injected.
            LocalHttpServer.Start();

            // Runs the update check on a long-running task so loading is not blocked.
            TaskUtils.LongRun(Updater.PerformUpdate);
            // The online client is woken only after loading completes, once the whole draw tree is
            // ready.
            OnLoadComplete += async _ =>
            {
                await OnlineClient.WakeUp();
            };

            // Resets the window title again once loading is complete.
            OnLoadComplete += _ =>
            {
                Title = string.Empty;
            };
        }
        private void InitializeUserInterface()
        {
            Content.Add(ScreenManager);
            // Each screen change works out the user's presence again; SetPresence runs after
            // DeterminePresence completes, whatever its outcome.
            ScreenManager.ScreenExited += (screen1, screen2) =>
            {
                OnlineClient.DeterminePresence().ContinueWith(_ => OnlineClient.SetPresence());
            };
            ScreenManager.ScreenPushed += (_, _) =>
            {
                OnlineClient.DeterminePresence().ContinueWith(_ => OnlineClient.SetPresence());
            };

            // Added in this order into the same container; the Depth values set on each, not the
            // order added, decide which is drawn in front.
            Content.Add(Background);
            Content.Add(Overlays);
            Overlays.Add(Volume);
            Content.Add(Modules);

            Add(DebugBar);

            // Bind fps counter to config
            FrameStatistics.ValueChanged += a => GameConfigManager.SetValue(MainSettings.ShowFps, (int)FrameStatistics.Value > 0);

            // Applies the saved setting at startup; the handler below then keeps later changes to
            // the config in step.
            SetFrameStatistics(GameConfigManager.Get<bool>(MainSettings.ShowFps));

            GameConfigManager.GetBindable<bool>(MainSettings.ShowFps).ValueChanged += x =>
            {
                SetFrameStatistics(x.NewValue);
            };

            // Starts invisible at depth -2 and is only shown by the AFK logic in Update.
            Add(_screenSaver = new ScreenSaver() { RelativeSizeAxes = Axes.Both, Depth = -2f, Alpha = 0f });

            // Add before cursor
            Add(_blockingScreen = new BlockingBox() { RelativeSizeAxes = Axes.Both, Depth = -0.99f, Alpha = 0f, Colour = Color4.Black.Opacity(0.5f) });

            // The cursor shouldnt be tied to the render scaling, basically everything has to behave like it would be scaled to 1080p for a good experience
            Content.Add(Cursor = new CursorHandler());

            _blockingScreen.OnKeyDownEvent = _ =>
            {

            };
        }

        private void InitializeStorage()
        {
            // Every file read from storage is rooted at the platform's game path.
            Storage = new NativeStorage(PlatformProvider.GamePath, this.Host);

            // Let dependencies resolve the storage
            DependencyContainer.Cache(Scheduler);
            // Cached here and not in InitializeDependencies, because GameConfigManager and
            // InputConfigManager are built from this Storage.
            DependencyContainer.CacheAs(Storage);

            var storage = new StorageBackedResourceStore(Storage);

            // Registers "dd" as a recognised resource file extension.
            Resources.AddExtension("dd");

            // Stores are searched in the order they are added: files in the game folder first,
            // then resources embedded in the GameResources assembly, then the online store.
            Resources.AddStore(storage);
            Resources.AddStore(new DllResourceStore(typeof(GameResources).Assembly));
            Resources.AddStore(new OnlineStore());

            var texturesStore = Host.CreateTextureLoaderStore(storage);

            // Both texture stores read from the same storage-backed loader, with large textures
            // handled by the LargeTextureStore.
            Textures.AddStore(new LargeTextureStore(Host.Renderer, texturesStore));
            Textures.AddStore(new TextureStore(Host.Renderer, texturesStore));

            DependencyContainer.CacheAs<ResourceStore<byte[]>>(Resources);

            // Each font below is loaded from Resources into this single store with a scale
            // adjustment of 200.
            var TextureFontStore = new FontStore(scaleAdjust: 200);
            // Add Fonts To Fontstore
            Fonts.AddStore(TextureFontStore);

            AddFont(Resources, "Fonts/Varela/Varela", TextureFontStore);
            AddFont(Resources, "Fonts/Varela/Varela-Bold", TextureFontStore);
            AddFont(Resources, "Fonts/TimeBurner/TimeBurner", TextureFontStore);
            AddFont(Resources, "Fonts/TimeBurner/TimeBurner-Bold", TextureFontStore);
            AddFont(Resources, "Fonts/Mercy/Mercy", TextureFontStore);
            AddFont(Resources, "Fonts/Allan/Allan", TextureFontStore);
            AddFont(Resources, "Fonts/Elder-Futhark/Elder-Futhark", TextureFontStore);
            AddFont(Resources, "Fonts/Humour/Humour", TextureFontStore);
            AddFont(Resources, "Fonts/Vag/Vag", TextureFontStore);
            AddFont(Resources, "Fonts/NaverNanum/NaverNanum", TextureFontStore);
            AddFont(Resources, "Fonts/gen-jyuu/gen-jyuu", TextureFontStore);
        }


        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so this runs safely on
        /// every start.
        /// </summary>
        private void InitializeGameFolder()
        {
            // Create folders
            Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Maps"));
            Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Scores"));
            Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Plugins"));

            // Hide everything except main dlls and libraries
            string[] outerFiles = Directory.GetFiles(PlatformProvider.GamePath);
            foreach (string file in outerFiles)
            {
                // Only files whose names do not start with "norlarix" (in any case) are touched:
                // .dll and .json files are hidden, and .pdb files are deleted in non-debug builds.
                if (!Path.GetFileName(file).ToLower().StartsWith("norlarix"))
                {
                    switch (Path.GetExtension(file).ToLower())
                    {
                        case ".dll":
                        case ".json":
                            // SetAttributes replaces all of the file's attributes with Hidden
                            // alone.
                            File.SetAttributes(file, FileAttributes.Hidden);
                            break;
                        case ".pdb":

                            if (!DebugUtils.IsDebugBuild)
                            {
                                File.Delete(file);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Hide more folders
            string[] outerFolders = Directory.GetDirectories(PlatformProvider.GamePath);
            foreach (string folder in outerFolders)
            {
                string Name = Path.GetFileName(folder);
                // Any top-level folder not on this list, compared case-insensitively, is hidden.
                if (!new string[] { "exports", "maps", "scores", "logs", "submitcache", "screenshots", "plugins" }.Contains(Name.ToLower()))
                {
                    File.SetAttributes(folder, FileAttributes.Hidden | FileAttributes.Directory);
                }
            }

        }
        /// <summary>
        /// Every instance is cached first and injected afterwards, so each object can resolve any
        /// other cached instance no matter where it appears in the inject list; plugins are loaded
        /// last, once everything is available.
        /// </summary>
        private void InitializeDependencies()
        {
            GameConfigManager = new GameConfigManager(Storage);
            InputConfigManager = new InputConfigManager(Storage);

            // Init Providers

            MessageIntegrationsEngine messageIntegrationsEngine = new();
            // Online
            DependencyContainer.Cache(SignalRClient);
            DependencyContainer.Cache(AuthManager);
            DependencyContainer.Cache(OnlineClient);
            DependencyContainer.Cache(LocalHttpServer);
            DependencyContainer.CacheAs<GameBase>(this);

            // Caches the container itself so that components can resolve it and cache or inject
            // further objects.
            DependencyContainer.Cache(DependencyContainer);

            DependencyContainer.Cache(PluginManager);
            DependencyContainer.Cache(MapManager);
            DependencyContainer.Cache(ScoreManager);

            DependencyContainer.Cache(Volume);

            DependencyContainer.Cache(GameConfigManager);

            DependencyContainer.Cache(InputConfigManager);

            DependencyContainer.Cache(Background);
            DependencyContainer.Cache(Overlays);
            DependencyContainer.Cache(Modules);
            DependencyContainer.Cache(ScreenManager);
            DependencyContainer.CacheAs(PlatformProvider);
            DependencyContainer.Cache(PlaylistManager);
            DependencyContainer.Cache(AudioManager);
            DependencyContainer.CacheAs(Updater);
            DependencyContainer.Cache(UserManager);
            DependencyContainer.Cache(Registry);
            DependencyContainer.Cache(messageIntegrationsEngine);
            DependencyContainer.CacheAs(BatteryInfo);

            // Inject fills these objects' dependencies directly from the container, now that every
            // cached instance is available.
            DependencyContainer.Inject(Registry);
            DependencyContainer.Inject(LocalHttpServer);

            DependencyContainer.Inject(SignalRClient);
            DependencyContainer.Inject(AuthManager);
            DependencyContainer.Inject(OnlineClient);
            DependencyContainer.Inject(UserManager);
            DependencyContainer.Inject(PlatformProvider);
            DependencyContainer.Inject(MapManager);
            DependencyContainer.Inject(Updater);
            DependencyContainer.Inject(ScoreManager);
            DependencyContainer.Inject(GameConfigManager);
            DependencyContainer.Inject(AudioManager);
            DependencyContainer.Inject(PluginManager);
            DependencyContainer.Inject(PlaylistManager);
            DependencyContainer.Inject(messageIntegrationsEngine);

            // Plugins are loaded from the Plugins folder that InitializeGameFolder created.
            PluginManager.LoadPlugins(Path.Combine(PlatformProvider.GamePath, "Plugins"));
        }
        /// <summary>
        /// Logs the exception to the network logging target and shows a red system message for 5000
        /// ms.
        /// </summary>
        protected void HandleException(Exception e)
        {
            Logger.Error(e, $"Unhandled Exception : {e.Message}", LoggingTarget.Network, false);
            Overlays.ShowMessage(GlobalStrings.ErrorOccured, Color4.Red, 5000f, null, NotificationSource.System, true);
        }
        internal void BlockWindow()
        {
            // A 200 ms fade; Update skips entering AFK while the box is visible.
            _blockingScreen.FadeIn(200, Easing.None);
        }
        internal void UnblockWindow()
        {
            _blockingScreen.FadeOut(200, Easing.None);
        }

        #region INPUT HANDLING
        protected override bool OnKeyDown(KeyDownEvent e)
        {
            switch (e.Key)
            {
                // F6 and F7 are ignored while the Player screen is active; each press steps track
                // speed by 0.1, or by 1 with Shift held.
                case Key.F6:
                    if (ScreenManager.CurrentScreen is Player) break;
                    float stepDown = e.ShiftPressed ? 1f : 0.1f;
                    // Rounded to one decimal and clamped to 0..15; at 0.0, F6 gives -0.1, which
                    // clamps back to 0, so the check below sees no change and shows no alert.
                    float newValueDown = Math.Clamp((float)Math.Round(GameConfigManager.Get<float>(MainSettings.TrackSpeed) - (stepDown), 1), 0, 15);
                    if (Math.Abs(GameConfigManager.Get<float>(MainSettings.TrackSpeed) - newValueDown) < 0.01f) break;
                    GameConfigManager.SetValue(MainSettings.TrackSpeed, newValueDown);
                    Overlays.ShowAlert(LocalisableString.Interpolate($"{SettingsStrings.TrackSpeed}: {newValueDown}"), 1000f, NotificationType.Info);
                    break;
                case Key.F7:
                    if (ScreenManager.CurrentScreen is Player) break;
                    float stepUp = e.ShiftPressed ? 1f : 0.1f;
                    float newValueUp = Math.Clamp((float)Math.Round(GameConfigManager.Get<float>(MainSettings.TrackSpeed) + (stepUp), 1), 0, 15);
                    if (Math.Abs(GameConfigManager.Get<float>(MainSettings.TrackSpeed) - newValueUp) < 0.01f) break;
                    GameConfigManager.SetValue(MainSettings.TrackSpeed, newValueUp);
                    Overlays.ShowAlert(LocalisableString.Interpolate($"{SettingsStrings.TrackSpeed}: {newValueUp}"), 1000f, NotificationType.Info);
                    break;
                case Key.F12:
                    // F12 toggles the module task bar unless the current Player disallows it.
                    if (ScreenManager.CurrentScreen is Player player && !player.CanToggleTaskBar) break;
                    Modules.Toggle();
                    break;
                default:
                    break;
            }
            // Returns false even for handled keys, so the key event keeps propagating.
            return false;
        }
        protected override bool Handle(UIEvent e)
        {
            // Every UI event passing through the game counts as activity and resets the idle
            // timer.
            LastActive = UtcTime;
            return base.Handle(e);
        }
        #endregion
        public void SetFrameStatistics(bool t)
        {
            // True shows the minimal statistics display and false hides it.
            FrameStatistics.Value = t ? FrameStatisticsMode.Minimal : FrameStatisticsMode.None;
        }
        protected override void Update()
        {
            FrameTime = Clock.ElapsedFrameTime;
            LastFrame = UtcTime;
            // The idle limit is 180000 ms, three minutes; on mobile it is int.MaxValue, so AFK is
            // effectively never reached.
            int AFKTIME = (PlatformProvider.Platform == Enums.Platform.Mobile) ? int.MaxValue : 180000;
            // Entering AFK requires not being AFK already, being past the limit, having no Player
            // screen active and having the blocking box hidden.
            if (!IsAFK && UtcTime - LastActive > AFKTIME && ScreenManager.CurrentScreen is not Player && _blockingScreen.Alpha == 0f)
            {
                if (ScreenManager.CurrentScreen is Player) return;

                // Turn on screensaver
                IsAFK = true;

                // Only an Online status is switched to AFK, so any other status the user chose
                // stays as it is.
                if (OnlineClient.SelfPresence.Status == UserStatus.Online)
                {
                    OnlineClient.SelfPresence.Status = UserStatus.AFK;
                    OnlineClient.SetPresence();
                }
                _screenSaver.FadeIn(300, Easing.None);
                _screenSaver.LoadTriangles();
            }
            // Any input updates LastActive through Handle, which brings the elapsed time back
            // under the limit and leaves AFK here. The away status set on entering AFK is restored
            // to Online here.
            if (IsAFK && UtcTime - LastActive < AFKTIME)
            {
                IsAFK = false;
                if (OnlineClient.SelfPresence.Status == UserStatus.AFK)
                {
                    OnlineClient.SelfPresence.Status = UserStatus.Online;
                    OnlineClient.SetPresence();
                }
                _screenSaver.FadeOut(300, Easing.None);
                _screenSaver.Clean();
            }
            base.Update();
        }
        /// <summary>
        /// Called when a valid raw ddz file is dragged and dropped
        /// </summary>
        /// <param name="path">Full path</param>
        private void HandleNewDDZ(string path)
        {
            // The set count is kept so that the success message can be shown only when parsing
            // added a set.
            int sets = MapManager.BeatmapSets.Count;
            try
            {
                // Direct installation meants
                string? p = Path.GetDirectoryName(path);
                // A file already inside the map folder is parsed in place; any other path is moved
                // into the map folder, with a parse before and after the move.
                if (p == MapManager.MapFolder)
                    MapManager.ParseNewDDZ();
                else
                {
                    MapManager.ParseNewDDZ();
                    File.Move(path, Path.Join(MapManager.MapFolder, Path.GetFileName(path)));
                    MapManager.ParseNewDDZ();
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed move, shows a parse error for this path and
                // returns before the success check.
                Overlays.ShowMessage(MapManagerStrings.MapParsingError(path), Color4.Red, 5000f, null, NotificationSource.System, true);
                Logger.Error(e, $"Error during ddz filedrop : {path}", LoggingTarget.Network, false);
                return;
            }
            // ParseNewDDZ tells of an archive it can't install itself, so the success is shown only
            // when a set was added.
            if (MapManager.BeatmapSets.Count > sets)
                Overlays.ShowMessage(MapManagerStrings.MapInstalled, Color4.LimeGreen, 5000f, null, NotificationSource.System, true);
        }
        private void FileDrop(string path)
        {
            // The extension is lowercased so that ".DDR" and ".ddz" match regardless of case.
            string extension = Path.GetExtension(path).ToLower();
            Score score;
            float scoreMultiplier;
            switch (extension)
            {
                case ".ddr":
                    // Handle emulation
                    score = ScoreManager.ParseScore(path, true);
                    // A replay that fails to parse is dropped silently, with no message.
                    if (score == null) break;
                    scoreMultiplier = 1.0f;
                    // Speedrun is checked first, so if both flags are set it takes priority over
                    // SlowMo. Speedrun gives 1.5, SlowMo gives 0.75, otherwise 1.0.
                    if (score.Mods.HasFlag(Mods.Speedrun))
                    {
                        scoreMultiplier = 1.5f;
                    }
                    else if (score.Mods.HasFlag(Mods.SlowMo))
                    {
                        scoreMultiplier = .75f;
                    }
                    // The ruleset is built from the beatmap's sensitivity and the mod multiplier,
                    // so the emulator replays the score under the same speed conditions before it
                    // is shown.
                    IRuleset emulationRuleset = ScoreManager.GetNewRuleset(score.Beatmap.Sensitivity, scoreMultiplier);
                    ScoreEmulator emulator = new(score, emulationRuleset);
                    emulator.EmulateScore();
                    ScoreManager.ShowScore(score, emulationRuleset);
                    break;
                case ".ddz":
                    HandleNewDDZ(path);
                    break;
                default:
                    // Any other extension gets an unsupported-file message.
                    Overlays.ShowMessage(GlobalStrings.UnsupportedFile, Color4.Red, 5000f, null, NotificationSource.System);
                    return;
            }
        }
        protected override bool OnExiting()
        {
            // Player
            if (ScreenManager.CurrentScreen is Player p)
            {
                // While a Player screen is active, the first close request pauses it and a request
                // while paused exits the player; the window stays open in both cases.
                if (!p.IsGamePaused)
                {
                    p.Pause();
                }
                else
                {
                    p.Exit();
                }
                return true;
            }
            // Else
            if (IsExiting) return false;
            IsExiting = true;

            TaskUtils.LongRun(async () =>
            {
                if (await Overlays.ShowYesNoDialog(GlobalStrings.Exit, GlobalStrings.ExitConfirm) == true)
                {
                    // Scheduled onto the game's update thread, because screens are exited there.
                    Schedule(() =>
                    {
                        // In non-debug builds a pending update is applied without a restart before
                        // the screens are left.
                        if (!DebugUtils.IsDebugBuild && Updater.Pending)
                        {
                            Updater.UpdateWithoutRestart();
                        }
                        // Exits screens one by one until IntroAnim is on top.
                        while (ScreenManager.CurrentScreen is not IntroAnim)
                        {
                            ScreenManager.CurrentScreen.Exit();
                        }
                    });
                }
                else
                {
                    // Declining clears the flag, so a later close request asks again.
                    IsExiting = false;
                }
            });
            return true;
        }
        public void Open(string uri, bool warn = false, bool forceExternal = false)
        {
            // Handle delta la links

            if (uri.StartsWith(General.WebURL) || uri.StartsWith("/"))
            {
                // Links on the game's website or starting with "/" are first tried internally,
                // with the site prefix replaced by "/"; forceExternal skips this step.
                if (!forceExternal && HandleInternalLink(uri.Replace(General.WebURL, "/")))
                {
                    return;
                }
            }
            // With warn set, the user must confirm in a dialog, shown on a background task, before
            // the link is opened by the shell.
            if (warn)
            {
                TaskUtils.LongRun(async () =>
                {
                    if (await Overlays.ShowYesNoDialog(GlobalStrings.ExternalLink, GlobalStrings.ExternalLinkWarning(uri)) == true)
                    {
                        Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = uri });
                    }
                });
                return;
            }
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = uri });
        }
        /// <summary>
        /// Handles all internal links. Have in mind that these are System strings, so they are localised.;
        /// </summary>
        /// <param name="internalURL">URL after the domain. Does not contain the language part either</param>
        /// <returns>True if the link is handled internally, else false. Will open in web instead.</returns>
        private bool HandleInternalLink(string internalURL)
        {
            // Splitting drops empty entries, so "/set/12" becomes ["set", "12"] and is routed by
            // its first segment, compared case-insensitively.
            string[] dir = internalURL.Split("/", StringSplitOptions.RemoveEmptyEntries);
            if (dir.Length == 0) return false;
            switch (dir[0].ToLower())
            {
                case "wiki":
                    return WikiWindow.Instance.OpenUrl(internalURL);
                case "user":
                    // Blocks until the profile view reports whether it could open the URL.
                    Task<bool> t = Modules.PelmerelNetwork.ProfileView.OpenURL(internalURL);
                    t.Wait();
                    return t.Result;
                case "beatmapset":
                case "set":
                    return Modules.BeatmapManager.BeatmapView.OpenUrl(internalURL);
                default:
                    return false;
            }
        }
        public void ShowContextMenu(List<IContextableItem> items, Vector2 mousePosition)
        {
            // Fix mouse since it gets scaled to the resolution rather than scaling to 1080p
            mousePosition = new Vector2(mousePosition.X * (ScaledWidth / DrawWidth), mousePosition.Y * (ScaledHeight / DrawHeight));
            // Closes the previous menu instantly so that only one is ever shown.
            ActiveContextMenu?.CloseInstant();
            ActiveContextMenu = new ContextMenu(items) { Position = mousePosition };
            Overlays.Add(ActiveContextMenu);
        }
        /// <summary>
        /// Everything started in Load is shut down before the base dispose runs, and an update marked
        /// at exit is put in place.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            // Null-conditional because the client only exists once Load has run.
            DiscordRPCClient?.Dispose();
            SignalRClient.StopAsync();
            LocalHttpServer.Stop();
            // Installs the updater's update before the base dispose runs.
            Updater.Install();
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// One Random instance shared by the whole game.
        /// </summary>
        public static Random RNG { get; } = new();
    }
}
