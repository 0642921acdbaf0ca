/*
 * Provides a scroll container, horizontal unless told otherwise, with a thin rounded scrollbar
 * that recolours on hover and drag. The non-generic class only fixes the content type to Drawable.
 * Wheel scrolling is refused while Alt is held, leaving the event to other handlers.
 */
using NorlaRix.Game.Constants;
using osu.Framework.Animations;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Input.Events;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements
{
    public partial class ScrollableSection : ScrollableSection<Drawable>
    {
        public ScrollableSection(Direction scrollDirection = Direction.Horizontal) : base(scrollDirection)
        {
        }
    }

    public class ScrollableSection<T> : BasicScrollContainer<T>
        where T : Drawable
    {
        public ScrollableSection(Direction scrollDirection = Direction.Horizontal) : base(scrollDirection)
        {
        }

        protected override ScrollbarContainer CreateScrollbar(Direction direction) => new DDScrollBar(direction);

        protected override bool OnScroll(ScrollEvent e) => !e.AltPressed && base.OnScroll(e);

        protected class DDScrollBar : ScrollbarContainer
        {
            private const float DIM_SIZE = 8;

            public DDScrollBar(Direction direction)
                : base(direction)
            {
                // Only the inner box is translucent, at 0.7; the fades below change the
                // container's colour, which tints the box.
                Child = new Container
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = Colour4.White,
                    Masking = true,
                    CornerRadius = 4,
                    Child = new Box
                    {
                        RelativeSizeAxes = Axes.Both,
                        Alpha = 0.7f
                    },
                };
            }

            /// <summary>
            /// Keeps the bar 8 units thick across the scroll axis and sets only its length along
            /// it. (int)ScrollDirection picks the vector component, so a vertical bar asked for 120
            /// becomes 8 by 120.
            /// </summary>
            public override void ResizeTo(float val, int duration = 0, Easing easing = Easing.None)
            {
                var newSize = new Vector2(DIM_SIZE);
                newSize[(int)ScrollDirection] = val;
                this.ResizeTo(newSize, duration, easing);
            }

            protected override bool OnHover(HoverEvent e)
            {
                // While dragging, the drag colour is kept, so hover only tints an idle bar.
                if (IsDragged)
                    return base.OnHover(e);
                this.FadeColour(GameColors.SecondarySubtle, 100);
                return base.OnHover(e);
            }

            protected override void OnHoverLost(HoverLostEvent e)
            {
                // No colour change during a drag; OnDragEnd sets the colour once the drag
                // finishes.
                if (IsDragged)
                {
                    base.OnHoverLost(e);
                    return;
                }

                this.FadeColour(Colour4.White, 100);
                base.OnHoverLost(e);
            }

            protected override bool OnDragStart(DragStartEvent e)
            {
                this.FadeColour(GameColors.SecondaryIntense.Darken(0.5f), 100, Easing.Out);
                return base.OnDragStart(e);
            }

            protected override void OnDragEnd(DragEndEvent e)
            {
                // After a drag the bar returns to the hover tint if the pointer is still over it.
                // Otherwise it returns to white, and its scale eases back to 1.
                if (IsHovered)
                {
                    this.FadeColour(GameColors.SecondarySubtle, 100);
                }
                else
                {
                    this.FadeColour(Colour4.White, 100);
                    this.ScaleTo(1, 300, Easing.InBounce);
                }

                base.OnDragEnd(e);
            }
        }
    }
}
