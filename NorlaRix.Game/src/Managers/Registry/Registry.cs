/*
 * Central dependency-injected registry: the framework calls the BackgroundDependencyLoader method
 * Load, which stores the three config managers, so those properties stay null until injection has
 * run. The player, ruleset and internal folders are created with the object and exist before Load.
 */
using NorlaRix.Game.Managers.Registry.Ruleset;
using NorlaRix.Game.Managers.Registry.UI;
using osu.Framework.Allocation;
using osu.Framework.Configuration;
using osu.Framework.IO.Ipc;

namespace NorlaRix.Game.Managers.Registry
{
    public partial class Registry : IDependencyInjectionCandidate, IRegistryFolder
    {
        [BackgroundDependencyLoader]
        private void Load(GameConfigManager gameConfigManager, FrameworkConfigManager frameworkConfigManager, InputConfigManager inputConfigManager)
        {
            GameConfigManager = gameConfigManager;
            FrameworkConfigManager = frameworkConfigManager;
            InputConfigManager = inputConfigManager;
        }
        public GameConfigManager GameConfigManager { get; private set; }
        public FrameworkConfigManager FrameworkConfigManager { get; private set; }
        public InputConfigManager InputConfigManager { get; private set; }

        public PlayerRegistry PlayerRegistry { get; private set; } = new();

        /// <summary>
        /// Holds the selected ruleset type and the custom ruleset settings.
        /// </summary>
        public RulesetRegistery RulesetRegistery { get; private set; } = new();
        public InternalRegistry InternalRegistry { get; private set; } = new();

    }

}
