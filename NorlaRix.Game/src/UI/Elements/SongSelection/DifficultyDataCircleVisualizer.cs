/*
 * Draws one difficulty value as a rounded dark panel with a circular progress ring, the number
 * inside it and a name label along the bottom. The constructor sets Min and Max before Current,
 * because the Current setter scales the raw value into the ring's fraction from those bounds. The
 * load method then builds the drawables and seeds the ring with that fraction. Any later Current
 * assignment animates the ring and rewrites the number.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osuTK;
using System;

namespace NorlaRix.Game.UI.Elements.SongSelection
{
    internal class DifficultyDataCircleVisualizer : Container
    {
        private CircularProgress progress;

        private SpriteText diff;

        internal double Min;
        internal double Max;

        private double rawCurrent;
        private double adaptedCurrent;

        internal double Current
        {
            get => rawCurrent;
            set
            {
                rawCurrent = value;
                double b = Min;
                double a = value - b;
                b = Max - b;
                // Fraction is (value - Min) / (Max - Min); for example Min 0, Max 10 and value 7.5
                // give 0.75. Equal bounds make this a division by zero in doubles.
                adaptedCurrent = a / b;

                // Both drawables are null while the constructor runs, so only later assignments
                // animate the ring over 300 ms and round the text to one decimal.
                progress?.FillTo(adaptedCurrent, 300, Easing.Out);
                if (diff != null) diff.Text = Math.Round(value, 1).ToString();
            }
        }

        internal Colour4 BarColour;

        internal DifficultyDataCircleVisualizer(Colour4 colour, string name, double min, double current, double max)
        {
            Min = min;
            Max = max;
            // Min and Max must already be set here, since the setter reads them.
            this.Current = current;
            BarColour = colour;
            Name = name;
        }
        [BackgroundDependencyLoader]
        private void Load()
        {
            //BG
            Add(new Box()
            {
                Colour = Colour4.Black.Opacity(0.6f),
                RelativeSizeAxes = Axes.Both,
                Depth = 1
            });
            Masking = true;
            CornerRadius = 30;
            this.Size = new Vector2(175);

            //Progress
            progress = new CircularProgress()
            {
                Colour = BarColour,
                Depth = 0,
                Y = -20,
                Size = new Vector2(100),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                InnerRadius = 0.20f,
            };
            // Seeds the ring directly, without animation, from the fraction computed in the
            // constructor.
            progress.Current.Value = adaptedCurrent;
            Add(progress);

            //progress bg
            var backgroundRing = new CircularProgress()
            {
                Colour = new Colour4(0.1f, 0.1f, 0.1f, 1f),
                Depth = 0.1f,
                Y = -20,
                Size = new Vector2(100),
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                InnerRadius = 0.20f,
            };
            // A full ring at a slightly higher depth sits behind the progress ring as its track.
            backgroundRing.Current.Value = 1.0;
            Add(backgroundRing);

            //Value text
            diff = new SpriteText()
            {
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Y = -26,
                Text = Math.Round(Current, 2).ToString(),
                Font = new FontUsage("Varela", 50f, "Light")
            };
            Add(diff);

            //name text
            var Diffname = new SpriteText()
            {
                Text = Name,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Y = -10,
                Font = new FontUsage("Varela", 40f)
            };
            // Once loaded, the label's width is known, so the font shrinks to fit the 175 panel
            // width: a width of 250 gives 40 * 0.7 - 2 = 26, capped at 40.
            Diffname.OnLoadComplete += (a => Diffname.Font = new FontUsage("Varela", Math.Min(40f, (40f * (175f / Diffname.Width) - 2f))));
            Add(Diffname);
        }
    }
}
