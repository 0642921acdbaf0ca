// A stand-in for osu!framework: an event that happens at a mouse position.
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public abstract class MouseEvent : UIEvent
    {
        public Vector2 ScreenSpaceMousePosition { get; }

        /// <summary>The mouse position in the target's own space.</summary>
        public Vector2 MousePosition => ToLocalSpace(ScreenSpaceMousePosition);

        protected MouseEvent(InputState state)
            : base(state)
        {
            ScreenSpaceMousePosition = CurrentState.Mouse.Position;
        }
    }
}
