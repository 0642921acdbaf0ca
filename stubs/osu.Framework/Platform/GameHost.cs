// A stand-in for osu!framework: the headless host. Run loads the game and runs frames (input, clock, scheduler, transforms, update) until exit.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using osu.Framework.Allocation;
using osu.Framework.Development;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Input;
using osu.Framework.Threading;
using osu.Framework.Timing;
using osuTK;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace osu.Framework.Platform
{
    public abstract partial class GameHost : IDisposable
    {
        /// <summary>The size of the (headless) window the game fills.</summary>
        public static readonly Vector2 WindowSize = new Vector2(1920, 1080);

        public string Name { get; }

        public HostOptions Options { get; }

        /// <summary>Always true here: the headless host has no inter-process channel to find another instance through.</summary>
        public bool IsPrimaryInstance { get; } = true;

        /// <summary>The most frames a second while running in real time (the framework's update thread runs up to 1000).</summary>
        public int MaximumUpdateHz { get; set; } = 1000;

        /// <summary>The most frames a second while the window is inactive (the headless window is always active).</summary>
        public int MaximumInactiveHz { get; set; } = 60;

        public IWindow Window { get; protected set; }

        /// <summary>The renderer (inert: nothing is drawn).</summary>
        public IRenderer Renderer { get; } = new HeadlessRenderer();

        /// <summary>The clock of the frames: every drawable's time comes from it.</summary>
        public IFrameBasedClock Clock => sceneClock;

        /// <summary>The top of the drawable tree: the input manager holding the game.</summary>
        public InputManager Root { get; private set; }

        /// <summary>Whether Exit was called; the frame loop ends after the current frame.</summary>
        public bool ExitRequested { get; private set; }

        /// <summary>The thread running the frames; its scheduler runs at the start of each frame's update.</summary>
        public GameThread UpdateThread { get; }

        private readonly IClock timeSource;
        private readonly FramedClock sceneClock;
        private Game game;
        private SynchronizationContext synchronizationContext;

        /// <param name="timeSource">The clock frames take their time from; real time when null.</param>
        protected GameHost(string gameName, HostOptions options = null, IClock timeSource = null)
        {
            Name = gameName;
            Options = options ?? new HostOptions();
            this.timeSource = timeSource ?? new StopwatchClock(true);
            sceneClock = new FramedClock(this.timeSource);
            UpdateThread = new GameThread(new Scheduler(() => ThreadSafety.IsUpdateThread, sceneClock));
            CreateWindow();
        }

        /// <summary>Creates the window (input side).</summary>
        partial void CreateWindow();

        /// <summary>Reads pending window input and routes it into the tree (input side).</summary>
        partial void ProcessInput();

        /// <summary>Loads the game and runs frames until Exit is called.</summary>
        public void Run(Game game)
        {
            prepare(game);

            var stopwatch = Stopwatch.StartNew();

            while (!ExitRequested)
            {
                double frameStart = stopwatch.Elapsed.TotalMilliseconds;
                runFrame();

                if (timeSource is StopwatchClock && MaximumUpdateHz > 0)
                {
                    double remaining = 1000.0 / MaximumUpdateHz - (stopwatch.Elapsed.TotalMilliseconds - frameStart);
                    if (remaining > 0)
                        Thread.Sleep(TimeSpan.FromMilliseconds(remaining));
                }
            }
        }

        /// <summary>Loads the game when not loaded yet, then runs the given number of frames (stopping early on exit).</summary>
        public void RunFrames(Game game, int count)
        {
            prepare(game);

            for (int i = 0; i < count && !ExitRequested; i++)
                runFrame();
        }

        /// <summary>Loads the game when not loaded yet, then runs frames until the condition holds, the game exits or maxFrames have run. True when the condition held.</summary>
        public bool RunUntil(Game game, Func<bool> condition, int maxFrames = 10000)
        {
            prepare(game);

            for (int i = 0; i < maxFrames && !ExitRequested; i++)
            {
                if (condition())
                    return true;

                runFrame();
            }

            return condition();
        }

        /// <summary>A capture of the window: nothing is drawn headless, so the window is black.</summary>
        public Task<Image<Rgba32>> TakeScreenshotAsync() =>
            Task.FromResult(new Image<Rgba32>((int)WindowSize.X, (int)WindowSize.Y, new Rgba32(0, 0, 0, 255)));

        /// <summary>Stops the frame loop (without asking the game).</summary>
        public void Exit() => ExitRequested = true;

        private void prepare(Game game)
        {
            if (this.game == game)
                return;

            if (this.game != null)
                throw new InvalidOperationException("This host already runs a game.");

            this.game = game;
            ThreadSafety.UpdateThreadId = Environment.CurrentManagedThreadId;

            game.SetHost(this);

            Root = new InputManager { RelativeSizeAxes = Axes.Both };
            Root.RootClock = sceneClock;
            Root.RootParentSize = WindowSize;
            Root.Add(game);

            var dependencies = new DependencyContainer();
            dependencies.CacheAs<GameHost>(this);
            dependencies.Cache(this);

            synchronizationContext = new SchedulerSynchronizationContext(game.Scheduler);
            sceneClock.ProcessFrame();
            withSynchronizationContext(() => Root.Load(dependencies));
        }

        private void runFrame()
        {
            ThreadSafety.UpdateThreadId = Environment.CurrentManagedThreadId;

            withSynchronizationContext(() =>
            {
                ProcessInput();
                sceneClock.ProcessFrame();
                UpdateThread.Scheduler.Update();
                Root.UpdateSubTree();
            });
        }

        /// <summary>Awaited work started from the game continues on the game's scheduler (the update thread).</summary>
        private void withSynchronizationContext(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(synchronizationContext);

            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            ExitRequested = true;
        }
    }
}
