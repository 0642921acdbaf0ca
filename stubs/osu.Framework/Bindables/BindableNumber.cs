// A stand-in for osu!framework: a numeric bindable kept within MinValue..MaxValue.
using System;
using System.Numerics;

namespace osu.Framework.Bindables
{
    public class BindableNumber<T> : Bindable<T>
        where T : struct, INumber<T>, IMinMaxValue<T>
    {
        private T minValue = T.MinValue;
        private T maxValue = T.MaxValue;

        public BindableNumber()
            : this(T.Zero)
        {
        }

        public BindableNumber(T defaultValue)
            : base(defaultValue)
        {
        }

        public T MinValue
        {
            get => minValue;
            set
            {
                minValue = value;
                clampCurrent();
            }
        }

        public T MaxValue
        {
            get => maxValue;
            set
            {
                maxValue = value;
                clampCurrent();
            }
        }

        /// <summary>
        /// Only clamps: osu!framework's BindableNumber also rounds the value to its Precision,
        /// which this stub does not have.
        /// </summary>
        protected override T AdjustValue(T newValue) => T.Clamp(newValue, minValue, T.Max(minValue, maxValue));

        /// <summary>Sets the value from another numeric type.</summary>
        public void Set<TNewValue>(TNewValue value)
            where TNewValue : struct, INumber<TNewValue>
            => Value = T.CreateSaturating(value);

        private void clampCurrent()
        {
            T clamped = AdjustValue(Value);
            if (clamped != Value && !Disabled)
                SetValue(Value, clamped);
        }

        protected override Bindable<T> CreateInstance() => new BindableNumber<T>();

        public override void BindTo(Bindable<T> them)
        {
            if (them is BindableNumber<T> other)
            {
                minValue = other.minValue;
                maxValue = other.maxValue;
            }

            base.BindTo(them);
        }
    }

    public class BindableDouble : BindableNumber<double>
    {
        public BindableDouble(double defaultValue = 0)
            : base(defaultValue)
        {
        }

        protected override Bindable<double> CreateInstance() => new BindableDouble();
    }

    public class BindableFloat : BindableNumber<float>
    {
        public BindableFloat(float defaultValue = 0)
            : base(defaultValue)
        {
        }

        protected override Bindable<float> CreateInstance() => new BindableFloat();
    }

    public class BindableInt : BindableNumber<int>
    {
        public BindableInt(int defaultValue = 0)
            : base(defaultValue)
        {
        }

        protected override Bindable<int> CreateInstance() => new BindableInt();
    }

    public class BindableBool : Bindable<bool>
    {
        public BindableBool(bool defaultValue = false)
            : base(defaultValue)
        {
        }

        protected override Bindable<bool> CreateInstance() => new BindableBool();
    }
}
