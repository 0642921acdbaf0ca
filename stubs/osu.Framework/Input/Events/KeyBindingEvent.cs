// A stand-in for osu!framework: an event about a key-binding action (a key combination with a meaning).
using osu.Framework.Graphics;
using osu.Framework.Input.States;

namespace osu.Framework.Input.Events
{
    public abstract class KeyBindingEvent<T> : UIEvent, IKeyBindingEventDispatch
        where T : struct
    {
        public T Action { get; }

        protected KeyBindingEvent(InputState state, T action)
            : base(state)
        {
            Action = action;
        }

        bool IKeyBindingEventDispatch.DispatchTo(Drawable drawable) => DispatchTo(drawable);

        internal abstract bool DispatchTo(Drawable drawable);
    }

    /// <summary>Lets <see cref="Drawable.Handle"/> hand a key-binding event of any action type to its handler.</summary>
    internal interface IKeyBindingEventDispatch
    {
        bool DispatchTo(Drawable drawable);
    }
}
