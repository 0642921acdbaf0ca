// A stand-in for osu!framework: a drawable that reacts to key-binding actions of type T.
using osu.Framework.Input.Events;

namespace osu.Framework.Input.Bindings
{
    public interface IKeyBindingHandler<T>
        where T : struct
    {
        bool OnPressed(KeyBindingPressEvent<T> e);

        void OnReleased(KeyBindingReleaseEvent<T> e);
    }
}
