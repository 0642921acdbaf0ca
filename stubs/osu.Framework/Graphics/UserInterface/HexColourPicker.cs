// A stand-in for osu!framework: picks a colour by its hex code (a text box, committed with Enter or on losing focus) beside a preview.
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;

namespace osu.Framework.Graphics.UserInterface
{
    public partial class HexColourPicker : CompositeDrawable
    {
        public Bindable<Colour4> Current { get; } = new Bindable<Colour4>(Colour4.White);

        private readonly BasicTextBox hexCodeTextBox;
        private readonly Box preview;

        public HexColourPicker()
        {
            RelativeSizeAxes = Axes.X;
            Height = 40;

            // The text box and preview are fixed here. osu!framework's hex picker is abstract and
            // gets them from factory methods that its subclasses supply.
            InternalChildren = new Drawable[]
            {
                hexCodeTextBox = new BasicTextBox
                {
                    RelativeSizeAxes = Axes.Both,
                    Width = 0.7f,
                    CommitOnFocusLost = true,
                },
                preview = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    RelativePositionAxes = Axes.X,
                    Width = 0.3f,
                    X = 0.7f,
                },
            };

            hexCodeTextBox.OnCommit += (_, _) =>
            {
                if (Colour4.TryParseHex(hexCodeTextBox.Text, out Colour4 colour))
                    Current.Value = colour;
                else
                    hexCodeTextBox.Text = Current.Value.ToHex();
            };

            Current.BindValueChanged(e =>
            {
                preview.Colour = e.NewValue;
                hexCodeTextBox.Text = e.NewValue.ToHex();
            }, true);
        }
    }
}
