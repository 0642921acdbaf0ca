// A stand-in for osu!framework: the mouse moved.
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public class MouseMoveEvent : MouseEvent
    {
        public Vector2 ScreenSpaceLastMousePosition { get; }

        public Vector2 Delta => MousePosition - ToLocalSpace(ScreenSpaceLastMousePosition);

        public MouseMoveEvent(InputState state, Vector2? screenSpaceLastMousePosition = null)
            : base(state)
        {
            ScreenSpaceLastMousePosition = screenSpaceLastMousePosition ?? ScreenSpaceMousePosition;
        }
    }
}
