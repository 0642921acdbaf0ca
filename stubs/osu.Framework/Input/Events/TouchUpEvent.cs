// A stand-in for osu!framework: a finger left the screen.
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public class TouchUpEvent : TouchEvent
    {
        public TouchUpEvent(InputState state, Vector2 screenSpaceTouchPosition)
            : base(state, screenSpaceTouchPosition)
        {
        }
    }
}
