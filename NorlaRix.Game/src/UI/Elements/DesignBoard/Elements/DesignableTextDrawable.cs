/*
 * Shows a DesignableText as a single auto-sized SpriteText. Its keyframe handling is changed so
 * that Height keyframes drive the font size and Width keyframes are not applied.
 */
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design.Elements;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Sprites;
using System;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Elements
{
    public partial class DesignableTextDrawable : DesignableDrawable<DesignableText>
    {
        private SpriteText Text { get; set; }

        public DesignableTextDrawable(DesignableText text)
            : base(text)
        {
            // Width keyframes are removed because the width follows the text through auto-sizing
            // on both axes.
            KeyFrameProcessor.Remove(DesignableTransformationType.Width);
            // A Height keyframe value is converted to a float and used as the font size. Family,
            // italics and fixed width are kept, so a value of 48 yields a 48-size font.
            KeyFrameProcessor[DesignableTransformationType.Height] =
                delegate(DesignableDrawable<DesignableText> drawable, object obj)
                {
                    ((DesignableTextDrawable)drawable).Text.Font = new (Text.Font.Family, Convert.ToSingle(obj),
                        italics: text.IsItalic, fixedWidth: text.IsFixedWidth);
                };

            AutoSizeAxes = Axes.Both;
        }

        public override void InvalidateContent()
        {
            base.InvalidateContent();

            // Clear removes the old SpriteText before the rebuild. The new text starts at size 20
            // until a Height keyframe sets another size.
            Clear();

            AddInternal(Text = new SpriteText
            {
                Text = Element.Text,
                Font = new FontUsage(Element.Font, 20,
                    italics: Element.IsItalic, fixedWidth: Element.IsFixedWidth),
            });
        }
    }
}
