/*
 * Lays out the scroll content's children in one row or column every frame, ordered by ascending
 * Depth and separated by Spacing. It then sets the content's length on that axis to the running
 * total. The load step makes the content fill the cross axis and turns off auto-sizing, so the
 * length written in Update is the one that holds.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics.Sprites;
using osuTK;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements;

using osu.Framework;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using System.Linq;

public partial class FlowChildrenScrollableSection : ScrollableSection
{
    public Direction Direction { get; init; }
    public float Spacing { get; init; }

    protected override void Update()
    {
        // Because the sort runs every frame, a Depth change reorders the stack on the next update.
        var items = ScrollContent.OrderBy(s => s.Depth).ToArray();
        float offset = 0;
        switch (Direction)
        {
            case Direction.Vertical:
                {
                    foreach (var drawable in items)
                    {
                        drawable.Y = offset;
                        offset += drawable.Height + Spacing;
                    }

                    // The total keeps a trailing Spacing. For example, heights 40 and 60 with
                    // Spacing 10 place items at Y 0 and 50 and give a height of 120.
                    ScrollContent.Height = offset;
                    break;
                }
            case Direction.Horizontal:
                {
                    foreach (var drawable in items)
                    {
                        drawable.X = offset;
                        offset += drawable.Width + Spacing;
                    }

                    ScrollContent.Width = offset;
                    break;
                }
        }

        base.Update();
    }

    [BackgroundDependencyLoader(permitNulls: true)]
    private void load(Drawable s)
    {
        ScrollContent.RelativeSizeAxes = Direction == Direction.Vertical ? Axes.X : Axes.Y;
        ScrollContent.AutoSizeAxes = Axes.None;
        ScrollContent.Size = Vector2.One;
    }
}
