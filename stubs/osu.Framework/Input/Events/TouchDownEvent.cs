// A stand-in for osu!framework: a finger touched the screen.
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public class TouchDownEvent : TouchEvent
    {
        public TouchDownEvent(InputState state, Vector2 screenSpaceTouchPosition)
            : base(state, screenSpaceTouchPosition)
        {
        }
    }
}
