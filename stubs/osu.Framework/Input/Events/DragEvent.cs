// A stand-in for osu!framework: the mouse moved while dragging.
using osu.Framework.Input.States;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public class DragEvent : MouseButtonEvent
    {
        public Vector2 ScreenSpaceLastMousePosition { get; }

        public Vector2 LastMousePosition => ToLocalSpace(ScreenSpaceLastMousePosition);

        /// <summary>How far the mouse moved since the last event, in the target's space.</summary>
        public Vector2 Delta => MousePosition - LastMousePosition;

        public DragEvent(InputState state, MouseButton button, Vector2? screenSpaceMouseDownPosition = null, Vector2? screenSpaceLastMousePosition = null)
            : base(state, button, screenSpaceMouseDownPosition)
        {
            ScreenSpaceLastMousePosition = screenSpaceLastMousePosition ?? ScreenSpaceMousePosition;
        }
    }
}
