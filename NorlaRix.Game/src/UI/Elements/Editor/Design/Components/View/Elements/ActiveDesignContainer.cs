/*
 * Extends the element row for containers by stacking a row for each child under the container's
 * own bar, recursing into nested containers. Each frame it hides children outside their start and
 * end times and packs the rest from top to bottom.
 */
using System.Linq;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.View.ActiveDesignables;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.View.Elements;

public partial class ActiveDesignContainer(DesignableContainer source, BindableDouble audioTime)
    : ActiveDesignDrawable<DesignableElement>(source, audioTime)
{
    [BackgroundDependencyLoader]
    private void Load()
    {
        // Anchored right at 90% width, so child rows appear indented, and Y 45 places them just
        // below the 40-unit bar.
        AddInternal(DesignChildren = new Container<ActiveDesignDrawable<DesignableElement>>
        {
            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Width = 0.9f,
            AutoSizeAxes = Axes.Y,
            Y = 45
        });

        // Children are added in ascending DrawDepth order, which sets their top-to-bottom order in
        // the list.
        foreach (var child in (DesignSource as DesignableContainer).Children.OrderBy(s => s.DrawDepth))
        {
            if (child is DesignableContainer containerChild)
            {
                DesignChildren.Add(new ActiveDesignContainer(containerChild, AudioTime.CreateLooseBound()));
            }
            else
            {
                DesignChildren.Add(new ActiveDesignDrawable<DesignableElement>(child, AudioTime.CreateLooseBound()));
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        var currHeight = 0f;

        // Visible rows get consecutive Y offsets with a 5-unit gap. For example, two visible
        // 40-unit rows with a hidden one between them sit at 0 and 45, and the hidden row keeps
        // its old Y.
        foreach (var child in DesignChildren)
        {
            if (AudioTime.Value < child.DesignSource.StartTime || AudioTime.Value > child.DesignSource.EndTime)
            {
                child.Alpha = 0f;
                continue;
            }

            child.Alpha = 1;
            child.Y = currHeight;
            currHeight += child.DrawHeight + 5f;
        }
    }
    
    private Container<ActiveDesignDrawable<DesignableElement>> DesignChildren { get; set; }
}
