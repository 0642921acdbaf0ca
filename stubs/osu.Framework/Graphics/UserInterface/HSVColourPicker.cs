// A stand-in for osu!framework: picks a colour by hue (a bar) and by saturation and value (a square), in step with Current.
using System;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Input;

namespace osu.Framework.Graphics.UserInterface
{
    public abstract partial class HSVColourPicker : CompositeDrawable
    {
        public Bindable<Colour4> Current { get; } = new Bindable<Colour4>(Colour4.White);

        protected Box Background { get; }

        protected FillFlowContainer Content { get; }

        private readonly BindableFloat hue = new BindableFloat { MinValue = 0, MaxValue = 1 };
        private readonly BindableFloat saturation = new BindableFloat { MinValue = 0, MaxValue = 1 };
        private readonly BindableFloat value = new BindableFloat { MinValue = 0, MaxValue = 1 };

        private bool updatingCurrent;

        protected HSVColourPicker()
        {
            RelativeSizeAxes = Axes.X;
            AutoSizeAxes = Axes.Y;

            var saturationValueSelector = CreateSaturationValueSelector();
            var hueSelector = CreateHueSelector();

            saturationValueSelector.Hue.BindTo(hue);
            saturationValueSelector.Saturation.BindTo(saturation);
            saturationValueSelector.Value.BindTo(value);
            hueSelector.Hue.BindTo(hue);

            InternalChildren = new Drawable[]
            {
                Background = new Box { RelativeSizeAxes = Axes.Both, Colour = Colour4.Black },
                Content = new FillFlowContainer
                {
                    Direction = FillDirection.Vertical,
                    RelativeSizeAxes = Axes.X,
                    AutoSizeAxes = Axes.Y,
                    Children = new Drawable[] { saturationValueSelector, hueSelector },
                },
            };

            hue.ValueChanged += _ => updateCurrent();
            saturation.ValueChanged += _ => updateCurrent();
            value.ValueChanged += _ => updateCurrent();
            Current.BindValueChanged(e => updateHSV(e.NewValue), true);
        }

        protected abstract HueSelector CreateHueSelector();

        protected abstract SaturationValueSelector CreateSaturationValueSelector();

        private void updateCurrent()
        {
            if (updatingCurrent)
                return;

            updatingCurrent = true;
            Current.Value = FromHSV(hue.Value, saturation.Value, value.Value, Current.Value.A);
            updatingCurrent = false;
        }

        private void updateHSV(Colour4 colour)
        {
            if (updatingCurrent)
                return;

            updatingCurrent = true;

            float max = Math.Max(colour.R, Math.Max(colour.G, colour.B));
            float min = Math.Min(colour.R, Math.Min(colour.G, colour.B));
            float delta = max - min;

            // a grey has no hue: the hue stays where it was
            if (delta > 0)
            {
                float h;
                if (max == colour.R)
                    h = (colour.G - colour.B) / delta % 6;
                else if (max == colour.G)
                    h = (colour.B - colour.R) / delta + 2;
                else
                    h = (colour.R - colour.G) / delta + 4;

                hue.Value = (h / 6 + 1) % 1;
            }

            saturation.Value = max == 0 ? 0 : delta / max;
            value.Value = max;

            updatingCurrent = false;
        }

        /// <summary>The colour of hue, saturation and value (each 0 to 1).</summary>
        internal static Colour4 FromHSV(float h, float s, float v, float alpha = 1)
        {
            float sector = h % 1 * 6;
            float chroma = v * s;
            float x = chroma * (1 - Math.Abs(sector % 2 - 1));
            float m = v - chroma;

            (float r, float g, float b) = (int)sector switch
            {
                0 => (chroma, x, 0f),
                1 => (x, chroma, 0f),
                2 => (0f, chroma, x),
                3 => (0f, x, chroma),
                4 => (x, 0f, chroma),
                _ => (chroma, 0f, x),
            };

            return new Colour4(r + m, g + m, b + m, alpha);
        }

        /// <summary>The bar picking the hue: a click or drag at x sets it to x / width.</summary>
        public abstract partial class HueSelector : CompositeDrawable
        {
            public BindableFloat Hue { get; } = new BindableFloat { MinValue = 0, MaxValue = 1 };

            private readonly Drawable nub;

            protected HueSelector()
            {
                RelativeSizeAxes = Axes.X;
                Height = 30;

                nub = CreateSliderNub();
                nub.RelativePositionAxes = Axes.X;
                nub.Anchor = Anchor.CentreLeft;
                nub.Origin = Anchor.Centre;

                // The hue bar here is a plain box, while osu!framework's bar shows the run of hues
                // along its width.
                InternalChildren = new[]
                {
                    new Box { RelativeSizeAxes = Axes.Both },
                    nub,
                };

                Hue.BindValueChanged(e => nub.X = e.NewValue, true);
            }

            protected abstract Drawable CreateSliderNub();

            private void pick(Vector2 screenSpacePosition)
            {
                if (DrawWidth > 0)
                    Hue.Value = Math.Clamp(ToLocalSpace(screenSpacePosition).X / DrawWidth, 0, 1);
            }

            protected override bool OnMouseDown(MouseDownEvent e)
            {
                if (e.Button != MouseButton.Left)
                    return false;

                pick(e.ScreenSpaceMousePosition);
                return true;
            }

            protected override bool OnDragStart(DragStartEvent e) => e.Button == MouseButton.Left;

            protected override void OnDrag(DragEvent e) => pick(e.ScreenSpaceMousePosition);
        }

        /// <summary>The square picking saturation (left to right) and value (bottom to top) for the current hue.</summary>
        public abstract partial class SaturationValueSelector : CompositeDrawable
        {
            public BindableFloat Hue { get; } = new BindableFloat { MinValue = 0, MaxValue = 1 };

            public BindableFloat Saturation { get; } = new BindableFloat { MinValue = 0, MaxValue = 1 };

            public BindableFloat Value { get; } = new BindableFloat { MinValue = 0, MaxValue = 1 };

            private readonly Box hueBox;
            private readonly Marker marker;

            protected SaturationValueSelector()
            {
                RelativeSizeAxes = Axes.X;

                marker = CreateMarker();
                marker.RelativePositionAxes = Axes.Both;
                marker.Anchor = Anchor.TopLeft;
                marker.Origin = Anchor.Centre;

                // This square is filled with the pure hue only. osu!framework's square adds a
                // white gradient across it and a black one down it, so each point shows its own
                // saturation and value.
                InternalChildren = new Drawable[]
                {
                    hueBox = new Box { RelativeSizeAxes = Axes.Both },
                    marker,
                };

                Hue.BindValueChanged(_ => updateMarker());
                Saturation.BindValueChanged(_ => updateMarker());
                Value.BindValueChanged(_ => updateMarker(), true);
            }

            protected abstract Marker CreateMarker();

            private void updateMarker()
            {
                hueBox.Colour = FromHSV(Hue.Value, 1, 1);
                marker.Position = new Vector2(Saturation.Value, 1 - Value.Value);
                marker.CurrentColour.Value = FromHSV(Hue.Value, Saturation.Value, Value.Value);
            }

            protected override void Update()
            {
                base.Update();

                // a square as wide as the picker
                Height = DrawWidth;
            }

            private void pick(Vector2 screenSpacePosition)
            {
                Vector2 local = ToLocalSpace(screenSpacePosition);
                if (DrawWidth <= 0 || DrawHeight <= 0)
                    return;

                Saturation.Value = Math.Clamp(local.X / DrawWidth, 0, 1);
                Value.Value = Math.Clamp(1 - local.Y / DrawHeight, 0, 1);
            }

            protected override bool OnMouseDown(MouseDownEvent e)
            {
                if (e.Button != MouseButton.Left)
                    return false;

                pick(e.ScreenSpaceMousePosition);
                return true;
            }

            protected override bool OnDragStart(DragStartEvent e) => e.Button == MouseButton.Left;

            protected override void OnDrag(DragEvent e) => pick(e.ScreenSpaceMousePosition);

            /// <summary>The mark at the picked saturation and value, knowing the colour picked.</summary>
            public abstract partial class Marker : CompositeDrawable
            {
                internal Bindable<Colour4> CurrentColour { get; } = new Bindable<Colour4>(Colour4.White);

                public IBindable<Colour4> Current => CurrentColour;
            }
        }
    }
}
