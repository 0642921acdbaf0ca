// A stand-in for osu!framework: a pressed key-binding action was released.
using osu.Framework.Graphics;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class KeyBindingReleaseEvent<T> : KeyBindingEvent<T>
        where T : struct
    {
        public KeyBindingReleaseEvent(InputState state, T action)
            : base(state, action)
        {
        }

        internal override bool DispatchTo(Drawable drawable)
        {
            if (drawable is IKeyBindingHandler<T> handler)
                handler.OnReleased(this);
            return false;
        }
    }
}
