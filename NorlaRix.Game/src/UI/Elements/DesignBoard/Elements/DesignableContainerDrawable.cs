/*
 * Draws a DesignableContainer by rebuilding a drawable for each of its children whenever its
 * content is invalidated. Each child's drawable is chosen by the element's runtime type, and
 * nested containers recurse through this same class. Each child is given a loose-bound AudioTime
 * created from this drawable's own AudioTime.
 */
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Elements
{
    public partial class DesignableContainerDrawable : DesignableDrawable<DesignableContainer>
    {
        public DesignableContainerDrawable(DesignableContainer element)
            : base(element)
        {
        }

        public override void InvalidateContent()
        {
            base.InvalidateContent();

            // Clear drops the drawables from the previous rebuild, so repeated invalidations do
            // not stack duplicate children.
            Clear();

            // The box has the lowest possible depth, so it sits in front of every child, but it is
            // fully transparent and draws nothing.
            AddInternal(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Depth = float.MinValue,
                Colour = Colour4.Transparent
            });

            // Children whose type matches none of the cases get no drawable and are skipped.
            foreach (var e in Element.Children)
            {
                switch (e)
                {
                    case DesignableBox box:
                        AddInternal(new DesignableBoxDrawable(box)
                        {
                            AudioTime = AudioTime.CreateLooseBound()
                        });

                        break;

                    case DesignableSprite sprite:
                        AddInternal(new DesignableSpriteDrawable(sprite)
                        {
                            AudioTime = AudioTime.CreateLooseBound()
                        });

                        break;

                    case DesignableText text:
                        AddInternal(new DesignableTextDrawable(text)
                        {
                            AudioTime = AudioTime.CreateLooseBound()
                        });

                        break;

                    // The recursion ends at containers with no container children.
                    case DesignableContainer container:
                        AddInternal(new DesignableContainerDrawable(container)
                        {
                            AudioTime = AudioTime.CreateLooseBound()
                        });

                        break;
                }
            }
        }
    }
}
