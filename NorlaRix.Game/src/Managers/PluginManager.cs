using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NorlaRix.SDK;
using NorlaRix.SDK.Attributes;
using NorlaRix.Game.Enums.SDK;
using NorlaRix.Game.Models.SDK;
using osu.Framework.Allocation;
using osu.Framework.Development;

namespace NorlaRix.Game.Managers
{
    /// <summary>
    /// Manage plugins from the SDK. Handles matter of loading, enabling and disabling them.
    /// </summary>
    public class PluginManager
    {
        #region Private Properties

        /// <summary>
        /// List of instances of Main classes and GameSdk instances of plugins by plugin.
        /// </summary>
        private readonly Dictionary<Plugin, (PluginBase, GameSdk)> _instances = [];

        /// <summary>
        /// List of loaded plugins.
        /// </summary>
        private readonly List<Plugin> _plugins = [];

        #endregion

        #region Public Properties

        /// <summary>
        /// Loaded plugins as a read-only list.
        /// </summary>
        public IReadOnlyList<Plugin> Plugins => _plugins.AsReadOnly();

        #endregion

        #region Events

        /// <summary>
        /// Get called when a <see cref="Plugin"/> is enabled.
        /// </summary>
        public event Action<Plugin>? OnPluginEnabled;

        /// <summary>
        /// Get called when a <see cref="Plugin"/> is disabled.
        /// </summary>
        public event Action<Plugin>? OnPluginDisabled;

        /// <summary>
        /// Get called when a <see cref="Plugin"/> is unloaded by <see cref="Unload"/>
        /// </summary>
        public event Action<Plugin>? OnPluginUnloaded;

        /// <summary>
        /// Get called when a <see cref="Plugin"/> is loaded.
        /// See <see cref="AddPlugin"/> for more information.
        /// </summary>
        public event Action<Plugin>? OnPluginLoaded;

        #endregion

        #region Public Methods

        /// <summary>
        /// Load plugins from the requested folder. <see cref="AddPlugin"/> is getting called for each file.
        /// </summary>
        /// <param name="path">Path to load plugin from</param>
        public void LoadPlugins(string path)
        {
            var files = Directory.GetFiles(path, "*.dll", SearchOption.TopDirectoryOnly);

            foreach (var file in files)
                AddPlugin(file);
        }

        /// <summary>
        /// Load a plugin from the given path. Plugin instance will be returned.
        /// This functions assumes that the <paramref name="file"/> is a .NET assembly, and will attempt to load it as such (with .NET Core's <see cref="Assembly.Load(byte[])"/>).
        /// It then searches types named <c>Main</c>. This class should inherits <see cref="PluginBase"/>.
        /// In that type, it will search attributes <see cref="PluginNameAttribute"/>, <see cref="PluginDescriptionAttribute"/>, <see cref="PluginAuthorAttribute"/> and <see cref="PluginVersionAttribute"/>.
        /// If any attribute is missing, it will be filled using <see langword="null"/>.
        /// </summary>
        /// <param name="file">The absolute or relative path to the plugin</param>
        /// <returns>Plugin instance with the resolved informations</returns>
        /// <exception cref="EntryPointNotFoundException">A type named <c>Main</c> could not be found.</exception>
        public Plugin AddPlugin(string file)
        {
            // Loads from bytes, so the file is not held open by the load. Only the first
            // non-abstract-checked class named exactly "Main" that derives from PluginBase is
            // used; other matches are ignored. GetTypes throws if any type in the assembly fails
            // to load.
            var mainType = Assembly.Load(File.ReadAllBytes(Path.GetFullPath(file))).GetTypes().FirstOrDefault(x => typeof(PluginBase).IsAssignableFrom(x) && x.IsClass && x.Name == "Main") ?? throw new EntryPointNotFoundException("No 'Main' class inheriting from PluginBase could be found.");

            // Missing attributes leave these values null rather than failing the load.
            var attrName = mainType.GetCustomAttribute<PluginNameAttribute>()?.Name;
            var attrAuthor = mainType.GetCustomAttribute<PluginAuthorAttribute>()?.Author;

            // Version stays null when the attribute is absent; when present it maps Major, Minor
            // and Patch onto Version's first three parts, e.g. 1, 4, 2 gives 1.4.2.
            Version? version = null;
            var attrVersion = mainType.GetCustomAttribute<PluginVersionAttribute>();
            if (attrVersion is not null)
                version = new(attrVersion.Major, attrVersion.Minor, attrVersion.Patch);

            var attrDescription = mainType.GetCustomAttribute<PluginDescriptionAttribute>()?.Description;

            // Every plugin starts Disabled; nothing is instantiated until Enable.
            var plugin = new Plugin(file, attrName, attrAuthor, version, attrDescription, mainType, PluginState.Disabled);

            // No duplicate check: loading the same file twice adds two separate entries.
            _plugins.Add(plugin);
            OnPluginLoaded?.Invoke(plugin);

            return plugin;
        }

        /// <summary>
        /// Enable the given <paramref name="plugin"/>. If it was not loaded, an <see cref="ArgumentException"/> exception will be thrown. If the plugin is already enabled, <see cref="ArgumentException"/> will also be thrown.
        /// It will check if plugin's <see langword="Main"/> class returns <see langword="true"/> or <see langword="false"/> after calling <see cref="PluginBase.OnEnable(GameSdkBase)"/>. If <see langword="true"/>, plugin state will be set to be enabled, otherwise rejected. <see cref="_instances"/> will be updated to contains the disposable instances.
        /// </summary>
        /// <param name="plugin">The plugin to enable</param>
        public void Enable(Plugin plugin)
        {
            // Compares with ==, so a Plugin built elsewhere with the same values only passes if
            // equality is defined that way.
            if (!_plugins.Any(x => x == plugin))
                throw new ArgumentException("The specified plugin is not known to the plugin manager.", nameof(plugin));

            // A Rejected plugin is not Enabled, so it may be enabled again, creating fresh
            // instances.
            if (plugin.State == PluginState.Enabled)
                throw new ArgumentException("The specified plugin is already enabled.", nameof(plugin));

            // Requires a public parameterless constructor on Main; otherwise this throws and the
            // state is left unchanged.
            var mainInstance = (PluginBase)Activator.CreateInstance(plugin.MainType)!;
            var gameSdkInstance = new GameSdk();

            // The SDK instance receives its dependencies before the plugin sees it in OnEnable.
            DependencyContainer.Inject(gameSdkInstance);

            if (mainInstance.OnEnable(gameSdkInstance))
            {
                plugin.State = PluginState.Enabled;
                // Only accepted plugins are stored, so Disable and SdkInvoke never touch rejected
                // ones.
                _instances.Add(plugin, (mainInstance, gameSdkInstance));
            }
            else
            {
                // The instances are not kept, so a rejected plugin has nothing to disable.
                plugin.State = PluginState.Rejected;
            }

            // Raised for both outcomes; listeners must read State to tell Enabled from Rejected.
            OnPluginEnabled?.Invoke(plugin);
        }

        /// <summary>
        /// Disable the given <paramref name="plugin"/>. Check if an instance is known before doing anything, then call <see cref="PluginBase.OnDisable"/> and tries to collect all references to the plugin to delete it entirely.
        /// When removing references, it will set the instances in <see cref="_instances"/> to <see langword="null"/> then remove them.
        /// For now, garbage collection will be requested manually for faster disabling, but may be removed later in favor of automatic collection. 
        /// </summary>
        /// <param name="plugin">The plugin to disable</param>
        /// <exception cref="ArgumentException">Plugin or plugin's instances are unknown</exception>
        public void Disable(Plugin plugin)
        {
            if (!_plugins.Contains(plugin))
                throw new ArgumentException("The specified plugin is not known to the plugin manager.", nameof(plugin));

            // Checked before State so a plugin that was never accepted reports missing instances
            // first.
            if (!_instances.ContainsKey(plugin))
                throw new ArgumentException("No Main class or GameSdk instance of the plugin is known to the plugin manager.", nameof(plugin));

            if (plugin.State != PluginState.Enabled)
                throw new ArgumentException("The specified plugin is not enabled.", nameof(plugin));

            // OnDisable runs while the instances are still reachable through the dictionary.
            _instances[plugin].Item1.OnDisable();
            // Clears the stored references before collecting so the dictionary itself does not
            // keep the plugin objects alive during GC.Collect.
            _instances[plugin] = (default!, default!);
            GC.Collect();
            // Removal after collection; the key stays present only as a pair of nulls meanwhile.
            _instances.Remove(plugin);
            // Back to Disabled, so the plugin can be enabled again later.
            plugin.State = PluginState.Disabled;

            OnPluginDisabled?.Invoke(plugin);
        }

        /// <summary>
        /// Run user-specified method. Usually from game class, where a property is defined. Will impact every GameSdk instance (= every enabled plugins).
        /// </summary>
        /// <param name="selector">User-specified function to run with the given parameters.</param>
        /// <param name="parameters">Parameters to pass to the <paramref name="selector"/></param>
        public void SdkInvoke(Func<GameSdk, Delegate?> selector, params object?[]? parameters)
        {
            // Runs against every enabled plugin's GameSdk; with none enabled nothing is called.
            foreach (var (_, gameSdk) in _instances.Values)
            {
                var func = selector(gameSdk);
                // A null delegate is skipped. DynamicInvoke wraps exceptions from the call, and
                // the first failure stops the remaining plugins.
                func?.DynamicInvoke(parameters);
            }
        }

        /// <summary>
        /// Signals to inheritors and bindables a plugin is gonna get unloaded.
        /// </summary>
        /// <param name="plugin">Plugin to unload</param>
        public void Unload(Plugin plugin)
        {
            // Only raises the event; the plugin stays in the loaded list and its instances are not
            // released here.
            OnPluginUnloaded?.Invoke(plugin);
        }

        #endregion
        
        #region Dependency Injection

        /// <summary>
        /// Filled by the framework's dependency injection; Enable depends on it being set first.
        /// </summary>
        [Resolved]
        private DependencyContainer DependencyContainer { get; set; } = null!;

        #endregion
    }
}
