/*
 * Box element drawable: adds one Box filling the drawable, whose size, colour and other properties
 * come from the base keyframe processing.
 */
using NorlaRix.Game.Models.Design.Elements;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Shapes;

namespace NorlaRix.Game.UI.Elements.DesignBoard.Elements;

public class DesignableBoxDrawable(DesignableBox element) : DesignableDrawable<DesignableBox>(element)
{
    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
        });
    }
}
