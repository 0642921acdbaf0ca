// A stand-in for osu!framework: a horizontal slider over a bindable number, set by click, drag and the Left/Right keys.
using System;
using System.Numerics;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;
using osu.Framework.Input.Events;
using osuTK.Input;
using Vector2 = osuTK.Vector2;

namespace osu.Framework.Graphics.UserInterface
{
    public abstract partial class SliderBar<T> : Container
        where T : struct, INumber<T>, IMinMaxValue<T>
    {
        private const int keyboard_steps = 20;

        private readonly BindableNumber<T> current = new BindableNumber<T>();

        /// <summary>The value; setting a bindable binds the slider to it.</summary>
        public BindableNumber<T> Current
        {
            get => current;
            set
            {
                ArgumentNullException.ThrowIfNull(value);
                // UnbindBindings drops every binding of the slider's own bindable, including ones
                // made to it from elsewhere. osu!framework's slider unbinds only the bindable last
                // set as Current.
                current.UnbindBindings();
                current.BindTo(value);
            }
        }

        /// <summary>Where the value lies between MinValue (0) and MaxValue (1).</summary>
        private float normalizedValue
        {
            get
            {
                double min = double.CreateSaturating(current.MinValue);
                double max = double.CreateSaturating(current.MaxValue);
                if (!(max > min) || double.IsInfinity(max - min))
                    return 0;

                return (float)Math.Clamp((double.CreateSaturating(current.Value) - min) / (max - min), 0, 1);
            }
        }

        /// <summary>Shows the value; value is its normalized position (0 to 1).</summary>
        protected abstract void UpdateValue(float value);

        private float? shownValue;

        /// <summary>Once loaded, shows the value whenever it (or the range) changed.</summary>
        protected override void Update()
        {
            base.Update();

            float normalized = normalizedValue;
            if (shownValue == normalized)
                return;

            shownValue = normalized;
            UpdateValue(normalized);
        }

        private void setNormalized(double normalized)
        {
            double min = double.CreateSaturating(current.MinValue);
            double max = double.CreateSaturating(current.MaxValue);
            double value = min + (max - min) * Math.Clamp(normalized, 0, 1);

            // an integer type takes the nearest whole value
            if (T.CreateTruncating(0.5) == T.Zero)
                value = Math.Round(value);

            current.Value = T.CreateSaturating(value);
        }

        private void setFromMouse(Vector2 screenSpacePosition)
        {
            if (current.Disabled || DrawWidth <= 0)
                return;

            setNormalized(ToLocalSpace(screenSpacePosition).X / DrawWidth);
        }

        protected override bool OnClick(ClickEvent e)
        {
            setFromMouse(e.ScreenSpaceMousePosition);
            return true;
        }

        protected override bool OnDragStart(DragStartEvent e)
        {
            if (e.Button != MouseButton.Left)
                return false;

            setFromMouse(e.ScreenSpaceMousePosition);
            return true;
        }

        protected override void OnDrag(DragEvent e) => setFromMouse(e.ScreenSpaceMousePosition);

        protected override bool OnKeyDown(KeyDownEvent e)
        {
            if (!IsHovered || current.Disabled)
                return false;

            int direction = e.Key == Key.Left ? -1 : e.Key == Key.Right ? 1 : 0;
            if (direction == 0)
                return false;

            double min = double.CreateSaturating(current.MinValue);
            double max = double.CreateSaturating(current.MaxValue);
            if (!(max > min) || double.IsInfinity(max - min))
                return false;

            setNormalized(normalizedValue + (double)direction / keyboard_steps);
            return true;
        }
    }
}
