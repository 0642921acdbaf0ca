/*
 * Builds a rounded, bordered button: the border and label use the given colour over a dim,
 * translucent fill, and it animates on hover and click. The constructor only stores layout,
 * colour, text and the callback. The child drawables are created later in load, so box, container
 * and SText stay null until the button is loaded. The hover, hover-lost and click handlers each
 * check HandleInput before tweening the border, label and fill colours. The click handler then
 * runs OnClickEvent.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input.Events;
using osuTK;
using osu.Framework.Localisation;
using osu.Framework.Graphics.Transforms;
using NorlaRix.Game.Constants;
using osu.Framework.Audio.Sample;
using osu.Framework.Audio;
using NorlaRix.Game.Interfaces;

namespace NorlaRix.Game.UI.Elements
{
    public class ddUIButton : Container, IHasTooltip, ITabbableDrawable
    {
        Box box;
        private bool _handle = true;
        Colour4 sColour;
        Container container;
        Vector2 sSize;
        public System.Action OnClickEvent;
        public SpriteText SText;
        private string Text;

        protected internal float SFontSize;
        protected internal string FontFamily;

        private Sample hoverSample;
        /// <summary>
        /// When set to false, the whole button is tinted to half-darkened white and every input
        /// handler does nothing. Setting it to true restores the plain white tint.
        /// </summary>
        public bool HandleInput
        {
            get => _handle;
            set
            {
                _handle = value;
                Colour = value ? Colour4.White : Colour4.White.Darken(0.5f);
            }
        }
        public string TooltipText { get; set; } = null;
        public string TooltipDesc { get; set; } = null;
        public Drawable CustomTooltip { get; set; } = null;
        public ITabbableDrawable NextTab { get; set; }

        public ddUIButton(string text, Vector2 position, Vector2 size, Colour4 colour, System.Action action, Anchor anchor, Anchor origin)
        {
            Origin = origin;
            Anchor = anchor;
            Size = size;
            sSize = size;
            Position = position;
            sColour = colour;
            OnClickEvent = action;
            Text = text;
            // The label size is 70% of the height, so a height of 40 gives 28. It is set here so
            // callers can change SFontSize or FontFamily before load reads them.
            SFontSize = Height*0.7f;
            FontFamily = "Varela";
        }

        [BackgroundDependencyLoader]
        private void load(TextureStore textures, AudioManager Audio)
        {
            hoverSample = Audio.Samples.Get("button-hover.wav");
            // The fill is the border colour with each channel divided by ten at half alpha, so a
            // red of 0.8 becomes 0.08. OnHoverLost rebuilds the same value to restore it, so keep
            // both in step.
            box = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                Colour = new Colour4(sColour.R / 10, sColour.G / 10, sColour.B / 10, 0.5f)
            };
            container = new Container
            {
                RelativeSizeAxes = Axes.Both,
                Size = Vector2.One,
                Masking = true,
                BorderThickness = 5,
                CornerRadius = Height / 4,
                BorderColour = sColour,
                Children = new Drawable[] { box }
            };

            SText = new SpriteText
            {
                Text = Text,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Font = new FontUsage(FontFamily, SFontSize),
                Colour = sColour
            };

            // The container is listed first so the label draws on top of the fill.
            Children = new Drawable[] { container, SText };
        }
        protected override bool OnHover(HoverEvent e)
        {
            if (HandleInput) {
                // Hover-in tweens last 100 ms, while OnHoverLost uses slower 300 ms tweens to
                // return to the resting colours.
                container.TransformTo("BorderColour", (ColourInfo)Colour4.White, 100, Easing.Out);
                SText.TransformTo("Colour", (ColourInfo)Colour4.White, 100, Easing.Out);
                box.TransformTo("Colour", (ColourInfo)GameColors.Foreground3, 100, Easing.Out);
                hoverSample.Play();
                return base.OnHover(e);
            }
            else return false;
        }
        protected override void OnHoverLost(HoverLostEvent e)
        {
            if (HandleInput)
            {
                container.TransformTo("BorderColour", (ColourInfo)sColour, 300, Easing.InOutCubic);
                SText.TransformTo("Colour", (ColourInfo)sColour, 300, Easing.InOutCubic);
                box.TransformTo("Colour", (ColourInfo)new Colour4(sColour.R / 10, sColour.G / 10, sColour.B / 10, 0.5f), 300, Easing.InOutCubic);
                base.OnHoverLost(e);
            }
        }
        protected override bool OnClick(ClickEvent e)
        {
            if (HandleInput)
            {
                BorderColour = Colour4.White;
                // The fill jumps to a bright grey and then fades to Foreground3 over 500 ms, which
                // gives a short flash.
                box.Colour = new Colour4(0.5f, 0.5f, 0.5f, 0.8f);
                container.TransformTo("BorderColour", (ColourInfo)Colour4.White, 500, Easing.Out);

                box.TransformTo("Colour", (ColourInfo)GameColors.Foreground3, 500, Easing.Out);
                // Runs after the click transforms are queued, so the flash starts even if the
                // callback replaces the screen.
                OnClickEvent();

                return base.OnClick(e);
            }
            else return false;
        }
    }
}
