// A stand-in for osu!framework: a value others can bind to and watch.
using System;

namespace osu.Framework.Bindables
{
    public interface IBindable
    {
        bool Disabled { get; }

        event Action<bool> DisabledChanged;

        /// <summary>Sets the value from a string or an object of a convertible type.</summary>
        void Parse(object input);

        IBindable GetBoundCopy();
    }

    public interface IBindable<T> : IBindable
    {
        T Value { get; }

        T Default { get; }

        event Action<ValueChangedEvent<T>> ValueChanged;

        void BindValueChanged(Action<ValueChangedEvent<T>> onChange, bool runOnceImmediately = false);

        new IBindable<T> GetBoundCopy();
    }
}
