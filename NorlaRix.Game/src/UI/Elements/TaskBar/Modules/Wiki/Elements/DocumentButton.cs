/*
 * A clickable row that shows one wiki page's file icon and name, with a background tint that
 * follows both hover and whether its page is the one WikiWindow currently shows. Hovering raises
 * the tint to 0.4. Leaving drops it to 0.2 if the page is active, or to 0 if not. Update re-checks
 * every frame, so the tint also follows page changes made elsewhere. A click asks WikiWindow to
 * show this page unless it is already the current one.
 */
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using NorlaRix.Game.Models;
using osuTK;
using NorlaRix.Game.Constants;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Wiki.Elements;

public partial class DocumentButton : Container
{
    public WikiPage WikiPage { get; }

    /// <summary>
    /// Nesting level, used only to narrow the row by 20 px per level.
    /// </summary>
    public int FolderDepth { get; }

    public SpriteIcon Icon { get; private set; } = null!;
    public Box Background { get; private set; } = null!;

    /// <summary>
    /// Evaluated on every read with ==, so it always reflects the page WikiWindow holds at that
    /// moment.
    /// </summary>
    public bool Active => WikiWindow.Instance.Current == WikiPage;

    public DocumentButton(WikiPage page, int depth = 1)
    {
        WikiPage = page;
        FolderDepth = depth;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        // Depth 1 gives 380 px and depth 3 gives 340 px; with centre anchoring the narrower rows
        // sit inset equally on both sides.
        Width = 400 - (FolderDepth * 20);
        Anchor = Origin = Anchor.Centre;
        Height = 50;
        Masking = true;
        CornerRadius = 10f;
        // Background is added first so it draws beneath the icon and text; it starts at alpha 0,
        // invisible until hovered or active.
        AddRange(new Drawable[]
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
                    Icon = FontAwesome.Solid.File,
                    Size = new Vector2(30),
                    Colour = GameColors.Tertiary
                },
                new SpriteText
                {
                    Text = WikiPage.Name,
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 50,
                    Font = new FontUsage("Varela", 30),
                }
            }
        );
    }

    protected override bool OnHover(HoverEvent e) 
    {
        Background.FadeTo(0.4f, 200);
        return true;
    }

    protected override void OnHoverLost(HoverLostEvent e)
    {
        if (Active) 
        { 
            Background.FadeTo(0.2f, 200);
        }
        else
        {
            Background.FadeTo(0, 200);
        }

        base.OnHoverLost(e);
    }

    protected override bool OnClick(ClickEvent e)
    {
        // Returning true whether or not the page changed keeps the click from reaching drawables
        // behind this row.
        base.OnClick(e);
        if (!Active)
        {
            WikiWindow.Instance.SetWindow(WikiPage);
        }
        return true;
    }

    protected override void Update() 
    {
        // These are exact alpha comparisons, so a tint still mid-fade (say 0.3) or held at 0.4 by
        // hover matches neither branch and is corrected only once it settles on 0.2 or 0.
        if (Background.Alpha == 0.2f && !Active) 
        {
            Background.FadeOut(300);
        }
        if (Active && Background.Alpha == 0)
        {
            Background.FadeTo(0.2f, 200);
        }
        base.Update();
    }
}
