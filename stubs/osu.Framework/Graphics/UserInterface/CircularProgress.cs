// A stand-in for osu!framework: a ring (or pie) filled to Progress, which follows Current (nothing is drawn).
using osu.Framework.Bindables;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Transforms;

namespace osu.Framework.Graphics.UserInterface
{
    public partial class CircularProgress : Sprite
    {
        private readonly BindableDouble current = new BindableDouble();

        /// <summary>The fill (0 to 1); setting a bindable binds to it.</summary>
        public Bindable<double> Current
        {
            get => current;
            set
            {
                current.UnbindBindings();
                current.BindTo(value);
            }
        }

        /// <summary>How far round the ring is filled (0 to 1).</summary>
        public double Progress { get; set; }

        /// <summary>The ring's thickness as a fraction of its radius (1 fills the whole circle).</summary>
        public float InnerRadius { get; set; } = 1;

        public CircularProgress()
        {
            current.BindValueChanged(e => Progress = e.NewValue, true);
        }

        /// <summary>Changes Current (and with it Progress) to the value over the duration.</summary>
        public TransformSequence<CircularProgress> FillTo(double newValue, double duration = 0, Easing easing = Easing.None)
            => this.TransformBindableTo(current, newValue, duration, easing);
    }
}
