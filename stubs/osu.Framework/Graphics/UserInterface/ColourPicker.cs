// A stand-in for osu!framework: picks a colour with an HSV picker above a hex code picker, all three sharing Current.
using osu.Framework.Bindables;
using osu.Framework.Graphics.Containers;

namespace osu.Framework.Graphics.UserInterface
{
    public abstract partial class ColourPicker : CompositeDrawable
    {
        /// <summary>
        /// Current has no setter here; osu!framework's picker also lets a bindable be assigned as
        /// Current.
        /// </summary>
        public Bindable<Colour4> Current { get; } = new Bindable<Colour4>(Colour4.White);

        protected ColourPicker()
        {
            Width = 300;
            AutoSizeAxes = Axes.Y;

            var hsv = CreateHSVColourPicker();
            var hex = CreateHexColourPicker();

            hsv.Current.BindTo(Current);
            hex.Current.BindTo(Current);

            InternalChild = new FillFlowContainer
            {
                Direction = FillDirection.Vertical,
                RelativeSizeAxes = Axes.X,
                AutoSizeAxes = Axes.Y,
                Children = new Drawable[] { hsv, hex },
            };
        }

        protected abstract HSVColourPicker CreateHSVColourPicker();

        protected abstract HexColourPicker CreateHexColourPicker();
    }
}
