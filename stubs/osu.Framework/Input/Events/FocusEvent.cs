// A stand-in for osu!framework: a drawable received the keyboard focus.
using osu.Framework.Graphics;
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class FocusEvent : UIEvent
    {
        public Drawable PreviouslyFocused { get; }

        public FocusEvent(InputState state, Drawable previouslyFocused)
            : base(state)
        {
            PreviouslyFocused = previouslyFocused;
        }
    }
}
