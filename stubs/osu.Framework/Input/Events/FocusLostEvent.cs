// A stand-in for osu!framework: a drawable lost the keyboard focus.
using osu.Framework.Graphics;
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class FocusLostEvent : UIEvent
    {
        public Drawable NextFocused { get; }

        public FocusLostEvent(InputState state, Drawable nextFocused)
            : base(state)
        {
            NextFocused = nextFocused;
        }
    }
}
