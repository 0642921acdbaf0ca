// A stand-in for osu!framework: the old and new value of a bindable change.
namespace osu.Framework.Bindables
{
    public class ValueChangedEvent<T>
    {
        public readonly T OldValue;

        public readonly T NewValue;

        public ValueChangedEvent(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
