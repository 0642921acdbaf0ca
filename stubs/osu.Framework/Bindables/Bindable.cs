// A stand-in for osu!framework: a value with change events, shared by every bindable bound to it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace osu.Framework.Bindables
{
    /// <summary>
    /// Shares a value, a default and a disabled flag between bound bindables through weak
    /// references; unlike osu!framework, a change of default raises no event here, as there is no
    /// DefaultChanged.
    /// </summary>
    public class Bindable<T> : IBindable<T>
    {
        public event Action<ValueChangedEvent<T>> ValueChanged;

        public event Action<bool> DisabledChanged;

        private T value;
        private T defaultValue;
        private bool disabled;

        private readonly List<WeakReference<Bindable<T>>> bindings = new List<WeakReference<Bindable<T>>>();

        public Bindable()
            : this(default)
        {
        }

        public Bindable(T defaultValue)
        {
            value = this.defaultValue = defaultValue;
        }

        public virtual T Value
        {
            get => value;
            set
            {
                if (Disabled)
                    throw new InvalidOperationException($"Can not set value to \"{value}\" as bindable is disabled.");

                value = AdjustValue(value);
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;

                SetValue(this.value, value);
            }
        }

        public T Default
        {
            get => defaultValue;
            set
            {
                // There is no disabled check here, so the default can be changed while disabled,
                // unlike osu!framework, which throws InvalidOperationException.
                if (EqualityComparer<T>.Default.Equals(defaultValue, value))
                    return;

                setDefault(defaultValue, value, null);
            }
        }

        public bool Disabled
        {
            get => disabled;
            set
            {
                if (disabled == value)
                    return;

                setDisabled(value, null);
            }
        }

        /// <summary>Binds to the target when set.</summary>
        public Bindable<T> BindTarget
        {
            set => BindTo(value);
        }

        /// <summary>Lets a subclass clamp or round a value before it is stored.</summary>
        protected virtual T AdjustValue(T newValue) => newValue;

        internal void SetValue(T previousValue, T newValue, Bindable<T> source = null)
        {
            value = newValue;

            foreach (var binding in liveBindings())
            {
                if (binding != source && !EqualityComparer<T>.Default.Equals(binding.value, newValue))
                    binding.SetValue(previousValue, newValue, this);
            }

            ValueChanged?.Invoke(new ValueChangedEvent<T>(previousValue, newValue));
        }

        private void setDefault(T previousValue, T newValue, Bindable<T> source)
        {
            defaultValue = newValue;

            foreach (var binding in liveBindings())
            {
                if (binding != source && !EqualityComparer<T>.Default.Equals(binding.defaultValue, newValue))
                    binding.setDefault(previousValue, newValue, this);
            }
        }

        private void setDisabled(bool newValue, Bindable<T> source)
        {
            disabled = newValue;

            foreach (var binding in liveBindings())
            {
                if (binding != source && binding.disabled != newValue)
                    binding.setDisabled(newValue, this);
            }

            DisabledChanged?.Invoke(newValue);
        }

        /// <summary>Takes the target's value, default and disabled state, then keeps them in sync both ways.</summary>
        public virtual void BindTo(Bindable<T> them)
        {
            ArgumentNullException.ThrowIfNull(them);

            if (!EqualityComparer<T>.Default.Equals(defaultValue, them.defaultValue))
                setDefault(defaultValue, them.defaultValue, null);

            if (!EqualityComparer<T>.Default.Equals(value, them.value))
                SetValue(value, them.value);

            if (disabled != them.disabled)
                setDisabled(them.disabled, null);

            // Nothing stops a second BindTo on the same pair, which adds a duplicate reference
            // each way, whereas osu!framework throws InvalidOperationException for a bindable that
            // is already bound.
            addBinding(them);
            them.addBinding(this);
        }

        public void UnbindFrom(Bindable<T> them)
        {
            removeBinding(them);
            them.removeBinding(this);
        }

        /// <summary>Removes every binding and event handler.</summary>
        public void UnbindAll()
        {
            UnbindBindings();
            ValueChanged = null;
            DisabledChanged = null;
        }

        /// <summary>Removes every binding (the value stays).</summary>
        public void UnbindBindings()
        {
            foreach (var binding in liveBindings())
                binding.removeBinding(this);

            lock (bindings)
                bindings.Clear();
        }

        public void BindValueChanged(Action<ValueChangedEvent<T>> onChange, bool runOnceImmediately = false)
        {
            ValueChanged += onChange;
            if (runOnceImmediately)
                onChange(new ValueChangedEvent<T>(value, value));
        }

        /// <summary>Raises ValueChanged and DisabledChanged with the current state.</summary>
        public void TriggerChange()
        {
            ValueChanged?.Invoke(new ValueChangedEvent<T>(value, value));
            DisabledChanged?.Invoke(disabled);
        }

        public Bindable<T> GetBoundCopy()
        {
            var copy = CreateInstance();
            copy.BindTo(this);
            return copy;
        }

        IBindable<T> IBindable<T>.GetBoundCopy() => GetBoundCopy();

        IBindable IBindable.GetBoundCopy() => GetBoundCopy();

        /// <summary>A new, unbound bindable of the same kind.</summary>
        protected virtual Bindable<T> CreateInstance() => new Bindable<T>();

        public virtual void Parse(object input)
        {
            Type underlying = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            switch (input)
            {
                case T t:
                    Value = t;
                    break;

                case null:
                    Value = default;
                    break;

                case string s when underlying.IsEnum:
                    Value = (T)Enum.Parse(underlying, s);
                    break;

                case string s:
                    Value = (T)TypeDescriptor.GetConverter(underlying).ConvertFromString(null, CultureInfo.InvariantCulture, s);
                    break;

                default:
                    Value = (T)Convert.ChangeType(input, underlying, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private void addBinding(Bindable<T> other)
        {
            lock (bindings)
                bindings.Add(new WeakReference<Bindable<T>>(other));
        }

        private void removeBinding(Bindable<T> other)
        {
            lock (bindings)
                bindings.RemoveAll(w => !w.TryGetTarget(out var b) || b == other);
        }

        private List<Bindable<T>> liveBindings()
        {
            var live = new List<Bindable<T>>();

            lock (bindings)
            {
                bindings.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var weak in bindings)
                {
                    if (weak.TryGetTarget(out var binding))
                        live.Add(binding);
                }
            }

            return live;
        }

        public static implicit operator T(Bindable<T> bindable) => bindable.Value;

        public override string ToString() => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
    }
}
