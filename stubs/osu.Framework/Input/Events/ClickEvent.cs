// A stand-in for osu!framework: a mouse button went down and up on the same drawable.
using osu.Framework.Input.States;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public class ClickEvent : MouseButtonEvent
    {
        public ClickEvent(InputState state, MouseButton button, Vector2? screenSpaceMouseDownPosition = null)
            : base(state, button, screenSpaceMouseDownPosition)
        {
        }
    }
}
