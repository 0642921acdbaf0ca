// A stand-in for osu!framework: a key went down (or repeats while held).
using osu.Framework.Input.States;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public class KeyDownEvent : KeyboardEvent
    {
        public bool Repeat { get; }

        public KeyDownEvent(InputState state, Key key, bool repeat = false)
            : base(state, key)
        {
            Repeat = repeat;
        }
    }
}
