/*
 * Draws a designable element as a single box that fills its whole size, built on the shared
 * designable container; the box is added once dependencies load.
 */
using NorlaRix.Common;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;

namespace NorlaRix.Game.UI.Elements.DesignBoard
{
    class DesignableBox : DesignableContainer
    {
        public DesignableBox(int id) : base(id) { }
        [BackgroundDependencyLoader]
        private void load()
        {
            AddInternal(new Box { RelativeSizeAxes = Axes.Both });
        }

    }
}
