// A stand-in for osu!framework: the base of the game, the drawable at the top of the game's tree.
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Performance;
using osu.Framework.Platform;

namespace osu.Framework
{
    public abstract partial class Game : Container
    {
        public GameHost Host { get; private set; }

        public IWindow Window => Host?.Window;

        /// <summary>Which frame statistics are shown (nothing is drawn headless; the setting is kept).</summary>
        public Bindable<FrameStatisticsMode> FrameStatistics { get; } = new Bindable<FrameStatisticsMode>();

        private readonly Container content;

        protected override Container<Drawable> Content => content;

        protected Game()
        {
            RelativeSizeAxes = Axes.Both;
            AddInternal(content = new Container { RelativeSizeAxes = Axes.Both });
        }

        internal void SetHost(GameHost host) => Host = host;

        /// <summary>Caches the game, its scheduler, the dependency container and the framework's services for the game's tree.</summary>
        protected override IReadOnlyDependencyContainer CreateChildDependencies(IReadOnlyDependencyContainer parent)
        {
            var dependencies = new DependencyContainer(base.CreateChildDependencies(parent));
            dependencies.CacheAs<Game>(this);
            dependencies.CacheAs(Scheduler);
            dependencies.CacheAs(dependencies);
            InitialiseFrameworkServices(dependencies);
            return dependencies;
        }

        /// <summary>Caches storage, configuration, resources, textures, fonts, audio, localisation and the clipboard (resources side).</summary>
        partial void InitialiseFrameworkServices(DependencyContainer dependencies);

        /// <summary>Asks the game (OnExiting) and exits unless it refuses.</summary>
        public void RequestExit()
        {
            if (!OnExiting())
                Exit();
        }

        /// <summary>Exits without asking.</summary>
        public void Exit() => Host?.Exit();

        /// <summary>Called when an exit is requested; true keeps the game running.</summary>
        protected virtual bool OnExiting() => false;
    }
}
