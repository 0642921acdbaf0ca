/*
 * A collapsible folder row: a 50 px header with a folder icon and name, and beneath it a masked,
 * zero-height container of child rows one depth deeper, sub-folders first and then pages. Clicking
 * the header calls Toggle, which fades that container and animates its height between 0 and the
 * content's height while swapping the icon between closed and open. Open and Close call Toggle
 * only when the current alpha shows the other state. While the folder is visible, Update restacks
 * the children every frame from their live heights. As a result, a nested folder that expands
 * pushes later siblings down, and this row's auto-sized height grows with it.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Models;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Elements;
public partial class FolderButton : Container
{
    public WikiNode WikiNode { get; }

    public int FolderDepth { get; }

    /// <summary>
    /// Hover and click handlers are attached to the header alone, so clicks on child rows do not
    /// toggle this folder.
    /// </summary>
    public FlexContainer HeaderContainer { get; private set; } = null!;

    /// <summary>
    /// Its alpha doubles as the open/closed state read by Toggle, Open, Close and Update;
    /// AlwaysPresent keeps it updating and in layout while faded out.
    /// </summary>
    public Container HideableContainer { get; private set; } = null!;

    public Container FolderContent { get; private set; } = null!;

    public SpriteIcon Icon { get; private set; } = null!;
    public Box Background { get; private set; } = null!;

    public FolderButton(WikiNode node, int depth = 1)
    {
        WikiNode = node;
        FolderDepth = depth;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Width = 400 - (FolderDepth * 20);
        Anchor = Origin = Anchor.Centre;
        // Height follows the header plus the hideable container's current height, so it changes as
        // the folder animates.
        AutoSizeAxes = Axes.Y;
        HeaderContainer = new FlexContainer
        {
            RelativeSizeAxes = Axes.X,
            Height = 50,
            Masking = true,
            CornerRadius = 10f,
            Children = new Drawable[]
            {
                Background = new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Alpha = 0
                },
                Icon = new SpriteIcon
                {
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 10,
                    Icon = FontAwesome.Solid.Folder,
                    Size = new Vector2(30),
                    Colour = GameColors.Secondary
                },
                new SpriteText
                {
                    Text = WikiNode.Name,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 50,
                    Font = new FontUsage("Varela", 30),
                }
            }
        };
        HeaderContainer.OnHoverEvent += e => Background.FadeTo(0.4f, 200);
        // Folders have no active state, so losing hover always fades the tint fully out.
        HeaderContainer.OnHoverLostEvent += e => Background.FadeOut(200);
        HeaderContainer.OnClickEvent += e => Toggle();
        AddInternal(HeaderContainer);
        // Offset by the header's 50 px height; its height is never set here, so it starts at 0
        // and, being masked, hides everything until Toggle resizes it.
        HideableContainer = new Container
        {
            RelativeSizeAxes = Axes.X,
            Y = 50,
            Masking = true,
            Alpha = 0,
            AlwaysPresent = true
        };
        AddInternal(HideableContainer);
        // Auto-sizes vertically, so its Height is the full height of the stacked children, which
        // Toggle and Update use as the open height.
        FolderContent = new Container
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            AlwaysPresent = true
        };
        HideableContainer.Add(FolderContent);
        // Initial stacking uses a 10 px top gap and 60 px steps (50 px row plus 10 px gap): two
        // sub-folders and one page land at Y 10, 70 and 130.
        float curY = 10;
        foreach (var node in WikiNode.UnderlyingNodes) {
            FolderContent.Add(new FolderButton(node, FolderDepth + 1) { Y = curY});
            curY += 60;
        }
        foreach (var page in WikiNode.UnderlyingPages)
        {
            FolderContent.Add(new DocumentButton(page, FolderDepth + 1) { Y = curY});
            curY += 60;
        }
    }

    public void Toggle()
    {
        // Only an alpha of exactly 0 counts as closed; any higher alpha, even partway through the
        // opening fade, counts as open, so a second quick click starts closing.
        if (HideableContainer.Alpha == 0)
        {
            HideableContainer.FadeIn(200, Easing.OutQuint);
            // The target height is read once here; later growth of the content is picked up by
            // Update after the fade completes.
            HideableContainer.ResizeHeightTo(FolderContent.Height, 200, Easing.OutQuint);
            Icon.Icon = FontAwesome.Solid.FolderOpen;
            Icon.Size = new Vector2(35);
            return;
        }
        // Closing reverses the animation and restores the closed icon at its smaller 30 px size.
        HideableContainer.FadeOut(200, Easing.OutQuint);
        HideableContainer.ResizeHeightTo(0, 200, Easing.OutQuint);
        Icon.Icon = FontAwesome.Solid.Folder;
        Icon.Size = new Vector2(30);
    }

    public void Open()
    {
        if (HideableContainer.Alpha == 0)
        {
            Toggle();
        }
    }

    public void Close()
    {
        if (HideableContainer.Alpha > 0)
        {
            Toggle();
        }
    }

    protected override void Update()
    {
        base.Update();
        // Restacking is skipped while fully hidden, since nothing inside is visible.
        if (HideableContainer.Alpha <= 0) { return; }
        float curY = 10;
        foreach (var child in FolderContent.Children)
        {
            child.Y = curY;
            // A collapsed sub-folder 50 px tall advances the next child by 60, matching the
            // initial layout; the same sub-folder expanded with 130 px of content advances it by
            // 190.
            curY += child.Height + 10;
        }
        // Height is copied only once fully faded in; during the open or close fade the resize
        // tween controls the height instead.
        if (HideableContainer.Alpha == 1)
        {
            HideableContainer.Height = FolderContent.Height;
        }
    }
}
