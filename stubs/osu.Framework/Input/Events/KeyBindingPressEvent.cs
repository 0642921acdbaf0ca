// A stand-in for osu!framework: a key-binding action was pressed.
using osu.Framework.Graphics;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public class KeyBindingPressEvent<T> : KeyBindingEvent<T>
        where T : struct
    {
        public bool Repeat { get; }

        public KeyBindingPressEvent(InputState state, T action, bool repeat = false)
            : base(state, action)
        {
            Repeat = repeat;
        }

        internal override bool DispatchTo(Drawable drawable) => drawable is IKeyBindingHandler<T> handler && handler.OnPressed(this);
    }
}
