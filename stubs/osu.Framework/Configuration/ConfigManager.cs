// A stand-in for osu!framework: settings held as bindables, one per lookup.
using System;
using System.Collections.Generic;
using osu.Framework.Bindables;

namespace osu.Framework.Configuration
{
    public abstract class ConfigManager
    {
        /// <summary>Writes the settings out.</summary>
        public abstract void Save();
    }

    public abstract class ConfigManager<TLookup> : ConfigManager
        where TLookup : struct, Enum
    {
        /// <summary>The bindable of every setting, by lookup.</summary>
        protected readonly Dictionary<TLookup, IBindable> ConfigStore = new Dictionary<TLookup, IBindable>();

        /// <summary>Declares every setting with its default through SetDefault.</summary>
        protected virtual void InitialiseDefaults()
        {
        }

        /// <summary>Called after a setting's value changed.</summary>
        protected virtual void OnValueChanged(TLookup lookup)
        {
        }

        protected BindableDouble SetDefault(TLookup lookup, double value, double? min = null, double? max = null)
        {
            var bindable = new BindableDouble(value);
            if (min.HasValue)
                bindable.MinValue = min.Value;
            if (max.HasValue)
                bindable.MaxValue = max.Value;
            add(lookup, bindable);
            return bindable;
        }

        protected BindableFloat SetDefault(TLookup lookup, float value, float? min = null, float? max = null)
        {
            var bindable = new BindableFloat(value);
            if (min.HasValue)
                bindable.MinValue = min.Value;
            if (max.HasValue)
                bindable.MaxValue = max.Value;
            add(lookup, bindable);
            return bindable;
        }

        protected BindableInt SetDefault(TLookup lookup, int value, int? min = null, int? max = null)
        {
            var bindable = new BindableInt(value);
            if (min.HasValue)
                bindable.MinValue = min.Value;
            if (max.HasValue)
                bindable.MaxValue = max.Value;
            add(lookup, bindable);
            return bindable;
        }

        protected BindableBool SetDefault(TLookup lookup, bool value)
        {
            var bindable = new BindableBool(value);
            add(lookup, bindable);
            return bindable;
        }

        protected Bindable<TValue> SetDefault<TValue>(TLookup lookup, TValue value)
        {
            var bindable = new Bindable<TValue>(value);
            add(lookup, bindable);
            return bindable;
        }

        /// <summary>The setting's bindable, or null when there is no such setting of that type.</summary>
        public Bindable<TValue> GetBindable<TValue>(TLookup lookup)
        {
            // Hands out the stored bindable itself, whereas osu!framework returns a bound copy of
            // it.
            lock (ConfigStore)
                return ConfigStore.TryGetValue(lookup, out IBindable bindable) ? bindable as Bindable<TValue> : null;
        }

        public TValue Get<TValue>(TLookup lookup) => GetBindable<TValue>(lookup).Value;

        public void SetValue<TValue>(TLookup lookup, TValue value) => GetBindable<TValue>(lookup).Value = value;

        /// <summary>Binds the given bindable to the setting, so that each follows the other.</summary>
        public void BindWith<TValue>(TLookup lookup, Bindable<TValue> bindable) => bindable.BindTo(GetBindable<TValue>(lookup));

        private void add<TValue>(TLookup lookup, Bindable<TValue> bindable)
        {
            lock (ConfigStore)
                ConfigStore[lookup] = bindable;

            // Reports each change at once through OnValueChanged, whereas osu!framework queues a
            // delayed background save instead.
            bindable.ValueChanged += _ => OnValueChanged(lookup);
        }
    }
}
