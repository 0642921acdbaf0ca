// A stand-in for osu!framework: a screen is leaving the stack; Last is the exiting screen, Next the one that becomes current.
namespace osu.Framework.Screens
{
    public class ScreenExitEvent : ScreenTransitionEvent
    {
        public ScreenExitEvent(IScreen last, IScreen next)
            : base(last, next)
        {
        }
    }
}
