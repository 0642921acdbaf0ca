// A stand-in for osu!framework: a line of text. Fonts have no glyphs here: each character is half the font size wide and the line is the font size tall.
using System;
using osu.Framework.Localisation;
using osuTK;

namespace osu.Framework.Graphics.Sprites
{
    public partial class SpriteText : Drawable, IHasDisplayedText
    {
        /// <summary>The width of one character as a fraction of the font size.</summary>
        internal const float CHARACTER_WIDTH = 0.5f;

        private LocalisableString text = string.Empty;

        public LocalisableString Text
        {
            get => text;
            set
            {
                if (text == value)
                    return;

                text = value;
                Invalidate();
            }
        }

        private FontUsage font = new FontUsage(size: 20);

        public FontUsage Font
        {
            get => font;
            set
            {
                font = value;
                Invalidate();
            }
        }

        private MarginPadding padding;

        /// <summary>Space around the text, inside the drawable.</summary>
        public MarginPadding Padding
        {
            get => padding;
            set
            {
                padding = value;
                Invalidate();
            }
        }

        private Vector2 spacing;

        /// <summary>Extra space between neighbouring characters (X).</summary>
        public Vector2 Spacing
        {
            get => spacing;
            set
            {
                spacing = value;
                Invalidate();
            }
        }

        private float maxWidth = float.PositiveInfinity;

        /// <summary>The widest the text may size itself.</summary>
        public float MaxWidth
        {
            get => maxWidth;
            set
            {
                maxWidth = value;
                Invalidate();
            }
        }

        public bool Shadow { get; set; }

        public Colour4 ShadowColour { get; set; } = new Colour4(0, 0, 0, 0.2f);

        public Vector2 ShadowOffset { get; set; } = new Vector2(0, 0.06f);

        /// <summary>The width the text takes at its font, before Padding and MaxWidth.</summary>
        private float textWidth
        {
            get
            {
                int count = text.Localised().Length;
                return count * CHARACTER_WIDTH * font.Size + Math.Max(0, count - 1) * spacing.X;
            }
        }

        internal override Axes LayoutAutoSizeAxes
        {
            get
            {
                Axes axes = Axes.None;
                if ((RelativeSizeAxes & Axes.X) == 0 && SizeAsSet.X == 0)
                    axes |= Axes.X;
                if ((RelativeSizeAxes & Axes.Y) == 0 && SizeAsSet.Y == 0)
                    axes |= Axes.Y;
                return axes;
            }
        }

        internal override float ComputeAutoSize(int axis)
        {
            if (axis == 0)
                return Math.Min(textWidth + padding.Left + padding.Right, maxWidth);

            return font.Size + padding.Top + padding.Bottom;
        }

        string IHasDisplayedText.DisplayedText => text.Localised();

        public override string ToString() => $"{base.ToString()}: {text}";
    }
}
