// A stand-in for osu!framework: an event about one touch on the screen.
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public abstract class TouchEvent : UIEvent
    {
        public Vector2 ScreenSpaceTouchPosition { get; }

        protected TouchEvent(InputState state, Vector2 screenSpaceTouchPosition)
            : base(state)
        {
            ScreenSpaceTouchPosition = screenSpaceTouchPosition;
        }
    }
}
