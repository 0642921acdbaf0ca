/*
 * Builds a centred 1500x900 plugin panel that opens from a taskbar button. A column of side
 * buttons shows or hides the ManagePlugins view, opens the Plugins folder under the game path, or
 * starts a file picker. The picker waits for the player's choice off the update thread, then uses
 * Schedule to pass the chosen path back to InstallPlugin. InstallPlugin checks the extension and
 * name clashes, then moves the file into Plugins. It registers the file with the plugin manager
 * and focuses the new plugin in the list. If registering fails with either of two load errors, the
 * file is moved back and a message is shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.UI.Elements.Editor.Compose.Components;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Elements;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK.Menus;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osu.Framework.Logging;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.SDK
{
    public partial class SDKMainWindow : Container, ITaskbarModuleCustom
    {
        public ManagePlugins ManagePlugins { get; private set; }

        [Resolved]
        private IPlatformProvider PlatformProvider { get; set; }

        [Resolved]
        private GameBase GameBase { get; set; }

        [Resolved]
        private OverlayManager Overlays { get; set; }

        [Resolved]
        private PluginManager Plugins { get; set; }

        public ITaskbarButton TaskbarButton { get; set; }

        public ITaskbarButton GetTaskbarButton()
        {
            // The button is created once and then reused. Its description shows a loading text
            // until the handler added in Load replaces it with the plugin count.
            return TaskbarButton ??= new TaskbarButton(FontAwesome.Solid.Microchip, this)
            {
                TooltipText = PluginManagerStrings.Plugins,
                TooltipDesc = GlobalStrings.Loading
            };
        }

        public override void Show()
        {
            // Slides from the current Y to 0 while fading in from alpha 0 over 300 ms. After a
            // Hide it therefore comes down from -100.
            this.MoveToY(0, 300, Easing.Out);
            this.FadeInFromZero(300);
        }

        public override void Hide()
        {
            // Slides 100 units up and fades out from full alpha, mirroring Show.
            this.MoveToY(-100, 300, Easing.Out);
            this.FadeOutFromOne(300);
        }

        [BackgroundDependencyLoader]
        private void Load(PluginManager pluginManager, IPlatformProvider platform)
        {
            // This is the side button width. ManagePlugins gets 1500 - 60 - 20 = 1420 and sits
            // against the right edge, which leaves an 80-unit strip on the left for the buttons.
            const float width = 60;

            Height = 900;
            Width = 1500;

            Anchor = Anchor.Centre;
            Origin = Anchor.Centre;

            // The panel starts invisible and appears only through Show.
            Alpha = 0;

            Masking = true;
            CornerRadius = 10;

            AddInternal(new BlockingBox
            {
                Colour = GameColors.Foreground1,
                RelativeSizeAxes = Axes.Both
            });

            // The cast expects TaskbarButton to hold a TaskbarButton instance by the time loading
            // completes, such as the one GetTaskbarButton creates.
            OnLoadComplete += _ => { ((TaskbarButton)TaskbarButton).TooltipDesc = PluginManagerStrings.TooltipDesc(pluginManager.Plugins.Count); };

            AddInternal(ManagePlugins = new ManagePlugins
            {
                Width = Width - width - 20,
                Height = 900,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Alpha = 0
            });

            // The top buttons stack downward. The first sits at Y = 10 and the second at 10 + its
            // height + 10.
            var pos = 10f;

            var manageButton = new SDKButton(FontAwesome.Solid.Microchip, width)
            {
                X = 10,
                Y = pos,
                TooltipText = PluginManagerStrings.ManagePlugins,
                TooltipDesc = PluginManagerStrings.ManagePluginsDesc
            };

            pos += manageButton.Height + 10;

            var storeButton = new SDKButton(FontAwesome.Solid.StoreAlt, width)
            {
                X = 10,
                Y = pos,
                TooltipText = PluginManagerStrings.PluginStore,
                TooltipDesc = PluginManagerStrings.PluginStoreDesc
            };

            // The two top buttons act as a pair: clicking either one makes it the only Active one
            // of the two.
            manageButton.Clicked += () =>
            {
                ManagePlugins.Show();

                manageButton.Active = true;
                storeButton.Active = false;
            };

            storeButton.Clicked += () =>
            {
                ManagePlugins.Hide();

                manageButton.Active = false;
                storeButton.Active = true;
            };

            AddInternal(manageButton);
            AddInternal(storeButton);

            // The running offset restarts for a stack anchored to the bottom edge, where a
            // negative Y moves a control up. Folder is lowest, the separator sits above it, and
            // the Plus button is above both.
            pos = 10;

            var folderButton = new SDKButton(FontAwesome.Solid.Folder, width)
            {
                X = 10,
                Y = -pos,
                Origin = Anchor.BottomLeft,
                Anchor = Anchor.BottomLeft,
                TooltipText = PluginManagerStrings.OpenPluginFolder,
                TooltipDesc = PluginManagerStrings.OpenPluginFolderDesc,
                Colour = GameColors.Secondary
            };

            pos += folderButton.Height + 10;

            var propertySeparator = new BlockingBox
            {
                Width = folderButton.Width,
                Height = 4,
                Origin = Anchor.BottomLeft,
                Anchor = Anchor.BottomLeft,
                X = 10,
                Y = -pos,
                Alpha = 0.4f,
                Masking = true,
                CornerRadius = 2
            };

            pos += propertySeparator.Height + 10;

            var closeButton = new SDKButton(FontAwesome.Solid.Plus, width)
            {
                X = 10,
                Y = -pos,
                Origin = Anchor.BottomLeft,
                Anchor = Anchor.BottomLeft,
                TooltipText = GlobalStrings.Close,
                TooltipDesc = PluginManagerStrings.CloseDesc
            };

            // Opens the Plugins folder under the game path, using the platform and overlay
            // services.
            folderButton.Clicked += () => { IOUtils.OpenFolder(Path.Combine(platform.GamePath, "Plugins"), PlatformProvider, Overlays); };
            // Clicking the Plus button starts the install prompt rather than closing the panel.
            closeButton.Clicked += PromptPluginInstall;

            AddInternal(folderButton);
            AddInternal(propertySeparator);
            AddInternal(closeButton);

            // The click is scheduled for a later update, after loading, so the panel opens on the
            // manage view by default.
            Schedule(() => manageButton.TriggerClick());
        }

        public void PromptPluginInstall()
        {
            // The picker only offers .dll files and starts in the Plugins folder.
            var prompt = PlatformProvider.GetFileDialog();
            prompt.Filters = [".dll"];
            prompt.InitialDirectory = Path.Combine(PlatformProvider.GamePath, "Plugins");

            // The dialog is awaited off the update thread and the task is discarded. The install
            // is scheduled back onto the update thread because it changes drawables and shows
            // overlays. A cancelled dialog does nothing.
            _ = TaskUtils.LongRun(async () =>
            {
                if (await prompt.ShowDialog()) Schedule(() => InstallPlugin(prompt.FilePath));
            });
        }

        public void InstallPlugin(string path)
        {
            // The check ignores case, so "a.DLL" passes while "a.txt" or a path with no extension
            // is refused.
            if (Path.GetExtension(path)?.ToLower() != ".dll")
            {
                Overlays.ShowMessage(PluginManagerStrings.FileIsNotDll, Colour4.Red, 5_000, source: NotificationSource.System);
                return;
            }

            // Names are lowercased on both sides, so "Foo.DLL" and "foo.dll" count as the same
            // file. The .dll files in Plugins are listed, where the file is moved to.
            var dllFiles = Directory.GetFiles(Path.Combine(PlatformProvider.GamePath, "Plugins"), "*.dll")
                                    .Select(s => Path.GetFileName(s).ToLower());

            // The file keeps its picked name inside Plugins.
            var destination = Path.Combine(PlatformProvider.GamePath, "Plugins", Path.GetFileName(path));

            // A clash found by either check stops the install, and the message names the picked
            // file.
            if (dllFiles.Contains(Path.GetFileName(path).ToLower()) || File.Exists(destination))
            {
                Overlays.ShowMessage(LocalisableString.Interpolate($"{PluginManagerStrings.AlreadyExists} ('{Path.GetFileName(path)}')"), Colour4.Red, 5_000, source: NotificationSource.System);
                return;
            }

            // The picked file is moved rather than copied, so it leaves its original folder.
            File.Move(path, destination);

            try
            {
                // The plugin manager returns the new plugin, which is then selected in the list.
                var plugin = Plugins.AddPlugin(destination);
                ManagePlugins.FocusPlugin(plugin);
            }
            catch (Exception e)
            {
                // Only these two load failures are reported to the player as a non-library file,
                // and the file goes back where it was picked. Any other exception is rethrown.
                if (e is EntryPointNotFoundException or BadImageFormatException)
                {
                    // The file is moved back first so a failed install leaves the original file
                    // where it was, then the error is logged and the player is told.
                    File.Move(destination, path);
                    Logger.Error(e, "While installing a plugin", LoggingTarget.Network);
                    Overlays.ShowMessage(PluginManagerStrings.FileIsNotDll, Colour4.Red, 5_000, source: NotificationSource.System);
                    return;
                }

                throw;
            }
        }
    }
}
