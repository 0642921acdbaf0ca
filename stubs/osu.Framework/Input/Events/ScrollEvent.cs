// A stand-in for osu!framework: the mouse wheel turned (positive Y is away from the user).
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public class ScrollEvent : MouseEvent
    {
        public Vector2 ScrollDelta { get; }

        public ScrollEvent(InputState state, Vector2 scrollDelta)
            : base(state)
        {
            ScrollDelta = scrollDelta;
        }
    }
}
