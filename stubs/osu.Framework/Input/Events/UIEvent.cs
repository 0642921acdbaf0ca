// A stand-in for osu!framework: an input event handed to a drawable, with the input state it happened in.
using osu.Framework.Graphics;
using osu.Framework.Input.States;
using osuTK;

namespace osu.Framework.Input.Events
{
    public abstract class UIEvent
    {
        public InputState CurrentState { get; }

        /// <summary>The drawable the event is being handed to.</summary>
        public Drawable Target { get; internal set; }

        protected UIEvent(InputState state)
        {
            CurrentState = state ?? new InputState();
        }

        public bool ControlPressed => CurrentState.Keyboard.ControlPressed;

        public bool ShiftPressed => CurrentState.Keyboard.ShiftPressed;

        public bool AltPressed => CurrentState.Keyboard.AltPressed;

        protected Vector2 ToLocalSpace(Vector2 screenSpacePosition) => Target?.ToLocalSpace(screenSpacePosition) ?? screenSpacePosition;
    }
}
