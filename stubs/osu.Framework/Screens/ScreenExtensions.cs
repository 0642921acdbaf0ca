// A stand-in for osu!framework: what a screen does with its own stack (push a child, exit, become current again).
namespace osu.Framework.Screens
{
    public static class ScreenExtensions
    {
        /// <summary>Pushes a new screen on top of this one, which must be current.</summary>
        public static void Push(this IScreen screen, IScreen newScreen) => stackOf(screen).Push(screen, newScreen);

        /// <summary>Leaves the stack (with any screens above this one), unless a leaving screen blocks it.</summary>
        public static void Exit(this IScreen screen) => ((Screen)screen).Stack?.Exit(screen);

        /// <summary>Exits every screen above this one, so that this one is current.</summary>
        public static void MakeCurrent(this IScreen screen) => stackOf(screen).MakeCurrent(screen);

        public static bool IsCurrentScreen(this IScreen screen) => ((Screen)screen).Stack?.CurrentScreen == screen;

        private static ScreenStack stackOf(IScreen screen) =>
            ((Screen)screen).Stack ?? throw new System.InvalidOperationException($"{screen.GetType().Name} is not on a screen stack.");
    }
}
