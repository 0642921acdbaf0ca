// A stand-in for osu!framework: a change of the current screen, from Last to Next.
namespace osu.Framework.Screens
{
    public class ScreenTransitionEvent
    {
        /// <summary>The screen that was current before the change.</summary>
        public IScreen Last { get; }

        /// <summary>The screen that is current after the change.</summary>
        public IScreen Next { get; }

        public ScreenTransitionEvent(IScreen last, IScreen next)
        {
            Last = last;
            Next = next;
        }
    }
}
