// A stand-in for osu!framework: a scroll container with a plain bar for its scrollbar.
using osu.Framework.Graphics.Shapes;
using osuTK;

namespace osu.Framework.Graphics.Containers
{
    public partial class BasicScrollContainer<T> : ScrollContainer<T>
        where T : Drawable
    {
        public BasicScrollContainer(Direction scrollDirection = Direction.Vertical)
            : base(scrollDirection)
        {
        }

        protected override ScrollbarContainer CreateScrollbar(Direction direction) => new BasicScrollbar(direction);

        protected partial class BasicScrollbar : ScrollbarContainer
        {
            private const float bar_thickness = 10;

            public BasicScrollbar(Direction direction)
                : base(direction)
            {
                Size = new Vector2(bar_thickness);
                Child = new Box { RelativeSizeAxes = Axes.Both, Colour = Colour4.Gray };
            }
        }
    }
}
