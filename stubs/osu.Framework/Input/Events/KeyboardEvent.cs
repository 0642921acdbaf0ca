// A stand-in for osu!framework: an event about one key.
using osu.Framework.Input.States;
using osuTK.Input;

namespace osu.Framework.Input.Events
{
    public abstract class KeyboardEvent : UIEvent
    {
        public Key Key { get; }

        protected KeyboardEvent(InputState state, Key key)
            : base(state)
        {
            Key = key;
        }
    }
}
