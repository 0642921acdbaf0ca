// A stand-in for osu!framework: a mouse event about one button, remembering where that button went down.
using osu.Framework.Input.States;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public abstract class MouseButtonEvent : MouseEvent
    {
        public MouseButton Button { get; }

        public Vector2 ScreenSpaceMouseDownPosition { get; }

        public Vector2 MouseDownPosition => ToLocalSpace(ScreenSpaceMouseDownPosition);

        protected MouseButtonEvent(InputState state, MouseButton button, Vector2? screenSpaceMouseDownPosition)
            : base(state)
        {
            Button = button;
            ScreenSpaceMouseDownPosition = screenSpaceMouseDownPosition ?? ScreenSpaceMousePosition;
        }
    }
}
