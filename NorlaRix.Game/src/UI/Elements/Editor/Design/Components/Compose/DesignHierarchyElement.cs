/*
 * Builds one row of a tree view over a design: a header with a type icon and a live title for one
 * DesignableDrawable, or for "Scenery" when the row has no target. A container target also gets a
 * collapsible list of child rows, built from the container's DesignableDrawable children once it
 * has loaded. Each child row is subscribed to the parent's four event delegates, so handlers on
 * the root row hear from every row below it. Clicking a header raises OnSelect, right-clicking
 * opens a delete menu, and double-clicking seeks the track to the target's start time.
 * PropagateSelectVisual pushes the selection highlight down the tree, and RemoveElement searches
 * down the tree to expire a row.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osu.Framework.Input.States;
using osuTK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Game.Models.Design;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose;

public class DesignHierarchyElement : Container
{
    /// <summary>
    /// Set only through SetVisual, and read by the header's hover handlers to pick the title's
    /// offset and colour.
    /// </summary>
    private bool _selected;

    [Resolved]
    private OverlayManager Overlays { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private AudioManager AudioManager { get; set; }

    /// <summary>
    /// Each read builds a new row with a null Target: the Adjust icon, the title "Scenery", no
    /// child list, and a context menu and double-click that do nothing.
    /// </summary>
    public static DesignHierarchyElement SceneryElement => new();

    public DesignableDrawable Target { get; }

    private SpriteText Title { get; set; }
    private Box TitleCont { get; set; }

    private FlexContainer Header { get; set; }
    private FillFlowContainer<DesignHierarchyElement> DesignChildren { get; set; }

    public event Action<DesignHierarchyElement> OnSelect;
    public event Action<DesignableContainerDrawable, DesignableElementType> OnCreating;
    public event Action<DesignableContainerDrawable, DesignableDrawable> OnDeleting;
    public event Action<DesignableContainerDrawable, DesignableDrawable> OnDuplicating;

    public DesignHierarchyElement(DesignableDrawable designableDrawable)
    {
        Target = designableDrawable ?? throw new ArgumentNullException(nameof(designableDrawable));
    }

    private DesignHierarchyElement()
    {
    }

    [BackgroundDependencyLoader]
    private void Load(GameBase gamebase)
    {
        RelativeSizeAxes = Axes.X;
        AutoSizeAxes = Axes.Y;

        GenerateHeader();

        // A null Target matches no case, so scenery rows and non-container rows leave
        // DesignChildren null.
        switch (Target)
        {
            case DesignableContainerDrawable designableContainer:
                GenerateDropDown(gamebase);

                // Children are read only once the container has loaded; until then the read is
                // deferred to its OnLoadComplete.
                if (designableContainer.IsLoaded)
                    InjectContainer(designableContainer);
                else
                    designableContainer.OnLoadComplete += _ => InjectContainer(designableContainer);

                break;
        }
    }

    private void GenerateDropDown(GameBase gamebase)
    {
        // Captured by the height, icon and click handlers below; the list starts expanded.
        var dropped = true;

        var dropDown = new Container
        {
            RelativeSizeAxes = Axes.X,
            Masking = true,
            Y = 40,
            Child = DesignChildren = new FillFlowContainer<DesignHierarchyElement>
            {
                AutoSizeAxes = Axes.Y,
                RelativeSizeAxes = Axes.X,
                RelativePositionAxes = Axes.X,

                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,

                Width = 0.93f,
                X = -0.02f,
                Y = 5,
                Spacing = new Vector2(0, 5)
            }
        };
        // Recomputed every frame, so the list follows its children as they grow or collapse. The
        // extra 10 covers the flow's Y offset of 5 plus 5 below it: two leaf rows of 40 with
        // spacing 5 give 85 + 10 = 95. Collapsing sets the height to 0, and Masking hides the
        // rows.
        dropDown.OnUpdate += _ => dropDown.Height = dropped ? DesignChildren.DrawHeight + 10 : 0;

        var dropDownIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.CaretLeft,
            Size = new Vector2(30)
        };
        // The icon follows the flag each frame, so the click handler only needs to flip the flag.
        dropDownIcon.OnUpdate += _ => dropDownIcon.Icon = dropped ? FontAwesome.Solid.CaretDown : FontAwesome.Solid.CaretLeft;

        var dropDownButton = new FlexContainer
        {
            Size = new Vector2(30),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -10,
            Child = dropDownIcon
        };
        dropDownButton.OnHoverEvent += _ => dropDownButton.FadeColour(GameColors.Secondary, 100);
        dropDownButton.OnHoverLostEvent += _ => dropDownButton.FadeColour(Colour4.White, 100);
        dropDownButton.OnClickEvent += _ => dropped = !dropped;

        var creationIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.Plus,
            Size = new Vector2(30)
        };

        var createButton = new FlexContainer
        {
            Size = new Vector2(30),
            Anchor = Anchor.CentreRight,
            Origin = Anchor.CentreRight,
            X = -50,
            Child = creationIcon,
        };
        createButton.OnHoverEvent += _ => createButton.FadeColour(GameColors.Secondary, 100);
        createButton.OnHoverLostEvent += _ => createButton.FadeColour(Colour4.White, 100);
        // This passes the OnCreating delegate as it stands at click time, together with this row
        // and the button's screen-space centre.
        createButton.OnClickEvent += _ => DesignHierarchyFolder.CreateElementTrigger(OnCreating, createButton.ScreenSpaceDrawQuad.Centre, this, gamebase);

        // Both buttons sit at the header's right edge, with the dropdown toggle 10 in from it and
        // the create button 50 in from it.
        Header.Add(dropDownButton);
        Header.Add(createButton);

        AddInternal(dropDown);
    }

    private void GenerateHeader()
    {
        Header = new FlexContainer
        {
            RelativeSizeAxes = Axes.X,
            Height = 40,
            Masking = true,
            CornerRadius = 10
        };
        AddInternal(Header);

        var bg = new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground2
        };
        Header.Add(bg);

        // An element type outside these four throws here, which stops the row from loading.
        var icon = Target == null ? FontAwesome.Solid.Adjust : Target.Element.Type switch
        {
            DesignableElementType.Box       => FontAwesome.Solid.Square,
            DesignableElementType.Sprite    => FontAwesome.Solid.Image,
            DesignableElementType.Text      => FontAwesome.Solid.Font,
            DesignableElementType.Container => FontAwesome.Solid.Box,
            _                               => throw new ArgumentOutOfRangeException()
        };

        var titleCont = new Container
        {
            AutoSizeAxes = Axes.X,
            RelativeSizeAxes = Axes.Y,

            Children = new Drawable[]
            {
                new Box
                {
                    // With its origin at its top right, this 10-wide bar sits just left of the
                    // title group. It shows, tinted by the group's fade colour, only when the
                    // group slides right on hover or selection.
                    RelativeSizeAxes = Axes.Y,
                    Width = 10,
                    Origin = Anchor.TopRight
                }
            }
        };
        Header.Add(titleCont);

        titleCont.Add(new SpriteIcon
        {
            Icon = icon,
            Size = new Vector2(25),
            X = 7.5f,

            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
        });

        titleCont.Add(Title = new SpriteText
        {
            Font = new FontUsage("Varela", 30),

            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,

            X = 40,
        });

        Header.OnHoverEvent += _ => bg.FadeColour(GameColors.Foreground4, 100);
        // The title group's offset is 10 when selected, 5 when hovered but not selected, and 0
        // otherwise.
        Header.OnHoverEvent += _ => titleCont.MoveToX(_selected ? 10 : 5, 100, Easing.Out);
        Header.OnHoverEvent += _ => titleCont.FadeColour(_selected ? GameColors.Secondary : GameColors.SecondarySubtle, 100, Easing.Out);

        Header.OnHoverLostEvent += _ => bg.FadeColour(GameColors.Foreground2, 100);
        Header.OnHoverLostEvent += _ => titleCont.MoveToX(_selected ? 10 : 0, 100, Easing.Out);
        Header.OnHoverLostEvent += _ => titleCont.FadeColour(_selected ? GameColors.Secondary : Colour4.White, 100, Easing.Out);

        Header.OnDoubleClickEvent += _ =>
        {
            if (Target != null)
                AudioManager.CurrentTrack.Seek(Target.Element.StartTime);
        };
        // Only raises the event; the subscriber decides which rows show as selected, through
        // SetVisual or PropagateSelectVisual.
        Header.OnClickEvent += _ => OnSelect?.Invoke(this);
        Header.OnRightClickEvent += ShowContextMenu;
    }

    /// <summary>
    /// Lists the target's name as a title and then a red delete button, shown at the pointer's
    /// position. Scenery rows get no menu.
    /// </summary>
    private void ShowContextMenu(MouseDownEvent mouseDownEvent)
    {
        if (Target == null)
            return;

        List<IContextableItem> elements =
        [
            new ContextableTitle(Target.Element.ToString())
            {
                Colour = GameColors.Tertiary
            },
            new ContextableButton(GlobalStrings.Delete, () =>
            {
                // Shift deletes at once; otherwise the confirmation dialog is awaited on a worker
                // task.
                if (mouseDownEvent.ShiftPressed)
                    DeleteProcess();
                else
                    Task.Run(async () =>
                    {
                        if (await Overlays.ShowYesNoDialog(GlobalStrings.Delete, $"Are you sure you want to delete \"{Target}\"\n\n(use Shift+Click to bypass prompt)"))
                            Schedule(DeleteProcess);
                    });
            }, true, FontAwesome.Solid.Trash)
            {
                Colour = Colour4.Red
            }
        ];

        GameBase.ShowContextMenu(elements, mouseDownEvent.ScreenSpaceMousePosition);
    }

    private void DeleteProcess()
    {
        // The container that holds the target, or null for an element directly in its layer;
        // handlers get the target itself as the second argument either way.
        var container = Target.Parent as DesignableContainerDrawable;
        OnDeleting?.Invoke(container, Target);
        // The row expires only after the handlers have run, so they still see it in the tree.
        this.Expire();
    }

    private void DuplicateProcess()
    {
        var container = Target as DesignableContainerDrawable;
        OnDuplicating?.Invoke(container, Target);
    }

    private void InjectContainer(DesignableContainerDrawable designableContainer)
    {
        // += copies each delegate's current invocation list, so handlers added to this row after
        // injection do not reach these child rows.
        foreach (var child in designableContainer.Children.OfType<DesignableDrawable>())
        {
            var elem = new DesignHierarchyElement(child);
            elem.OnCreating  += OnCreating;
            elem.OnDeleting  += OnDeleting;
            elem.OnDuplicating  += OnDuplicating;
            elem.OnSelect += OnSelect;
            DesignChildren.Add(elem);
        }
    }

    protected override void Update()
    {
        base.Update();
        // The title is refreshed every frame, so changes to the element's text show without any
        // event.
        Title.Text = Target?.Element.ToString() ?? "Scenery";
    }

    /// <summary>
    /// Replays a hover or hover-lost event so that the header's handlers reapply the new state at
    /// once. For example, selecting a row that is not hovered moves its title to X 10 in the
    /// Secondary colour.
    /// </summary>
    public void SetVisual(bool visual)
    {
        _selected = visual;

        Header.TriggerEvent(Header.IsHovered
            ? new HoverEvent(new InputState())
            : new HoverLostEvent(new InputState()));
    }

    /// <summary>
    /// Walks the whole subtree and marks only the row equal to element, clearing all others. It
    /// never changes this row's own visual, so the caller handles the root.
    /// </summary>
    public void PropagateSelectVisual(DesignHierarchyElement element)
    {
        if (Target is not DesignableContainerDrawable)
            return;

        foreach (var child in DesignChildren)
        {
            // Comparison is by reference, so passing null clears every row below.
            child.SetVisual(child == element);
            child.PropagateSelectVisual(element);
        }
    }

    public bool RemoveElement(DesignableElement el)
    {
        // Returns false for the scenery row, which has no target.
        if (Target is null)
            return false;

        // An element that is not this row's own target is searched for in every child row of a
        // container; this row's own target expires the row, its child rows with it.
        if (el != Target.Element)
            return Target is DesignableContainerDrawable && DesignChildren.Any(child => child.RemoveElement(el));

        // Expiring this row also removes its child rows, which live inside it.
        Expire();
        return true;
    }
}
