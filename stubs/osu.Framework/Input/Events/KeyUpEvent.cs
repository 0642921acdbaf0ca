// A stand-in for osu!framework: a key went up.
using osu.Framework.Input.States;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public class KeyUpEvent : KeyboardEvent
    {
        public KeyUpEvent(InputState state, Key key)
            : base(state, key)
        {
        }
    }
}
