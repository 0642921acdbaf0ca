/*
 * A collapsible editor panel that lists one design layer's drawables as vertical hierarchy rows.
 * Load builds a background, a header that clears the selection when clicked, the layer name, a
 * collapse toggle, a create button, and one row for each child of the design container, sorted by
 * draw depth. Row selection goes through SelectElement, which updates every row's visuals before
 * raising OnSelect. Create, delete and duplicate requests from rows are passed on through this
 * folder's own events. InvalidateContent clears the panel and runs Load again, rebuilding it from
 * the container's current children.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Interfaces.Contextable;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Contextable;
using NorlaRix.Game.UI.Elements.DesignBoard;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose;

public partial class DesignHierarchyFolder : Container
{
    public event Action<DesignableDrawable> OnSelect;
    public event Action<DesignableContainerDrawable, DesignableElementType> OnCreating;
    public event Action<DesignableContainerDrawable, DesignableDrawable> OnDeleting;
    public event Action<DesignableContainerDrawable, DesignableDrawable> OnDuplicating;

    public DesignEngine DesignContainer { get; }
    public List<DesignableElement> Elements { get; }
    public DesignLayer Layer { get; }
    /// <summary>
    /// Starts true, so the list opens expanded. The toggle button flips it, and the dropdown height
    /// and the caret icon read it every frame.
    /// </summary>
    public bool Dropped { get; private set; } = true;
    /// <summary>
    /// Assigned by GenerateDropDown, so each rebuild replaces it with a new list.
    /// </summary>
    private FillFlowContainer<DesignHierarchyElement> FlowContent { get; set; }

    public DesignHierarchyFolder(DesignEngine designContainer, List<DesignableElement> elements, DesignLayer layer)
    {
        DesignContainer = designContainer;
        Elements = elements;
        Layer = layer;
    }

    [Resolved]
    private GameBase GameBase { get; set; }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Masking = true;
        CornerRadius = 10;

        RelativeSizeAxes = Axes.X;
        AutoSizeAxes = Axes.Y;

        // Depth 1 draws the background behind the header at 0.5 and the other internal children at
        // the default depth of 0.
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });

        // The 60 px height matches the dropdown's Y offset of 60, so the list starts right under
        // the header.
        var header = new BlockingBox
        {
            RelativeSizeAxes = Axes.X,
            Colour = GameColors.Background.Darken(0.5f),
            Masking = true,
            CornerRadius = 10,
            Height = 60,
            Depth = 0.5f
        };

        AddInternal(header);

        // A null element clears the highlight on every row and raises OnSelect with null.
        header.OnClickEvent += _ => { SelectElement(null); };

        AddInternal(new SpriteText
        {
            Text = Layer.ToString(),
            X = 10,
            Y = 10,
            Font = new FontUsage("Varela", 40)
        });

        GenerateDropDown();
    }

    private void GenerateDropDown()
    {
        // Masking clips the rows while the height shrinks to 0 when collapsed.
        var dropDown = new Container
        {
            RelativeSizeAxes = Axes.X,
            Masking = true,
            Y = 60,
            Child = FlowContent = new FillFlowContainer<DesignHierarchyElement>
            {
                Direction = FillDirection.Vertical,
                AutoSizeAxes = Axes.Y,
                RelativeSizeAxes = Axes.X,
                Spacing = new Vector2(0, 5),
                Y = 10,
                Margin = new MarginPadding
                {
                    Bottom = 10
                },
                Padding = new MarginPadding
                {
                    Horizontal = 15
                }
            }
        };

        dropDown.OnUpdate += _ =>
        {
            // Recomputed every frame from the flow's size. For example, a flow 200 px high gives
            // 220: 10 for its Y offset plus 10 for its bottom margin.
            dropDown.Height = Dropped ? FlowContent.DrawHeight + 20 : 0;
        };

        var dropDownIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.CaretLeft,
            Size = new Vector2(30),
        };
        
        dropDownIcon.OnUpdate += _ =>
        {
            // The icon is reassigned only when it disagrees with Dropped. It starts as CaretLeft
            // while Dropped is true, so the first update switches it to CaretDown.
            if (dropDownIcon.Icon.Icon == FontAwesome.Solid.CaretDown.Icon && !Dropped)
            {
                dropDownIcon.Icon = FontAwesome.Solid.CaretLeft;
            }
            else if (dropDownIcon.Icon.Icon == FontAwesome.Solid.CaretLeft.Icon && Dropped)
            {
                dropDownIcon.Icon = FontAwesome.Solid.CaretDown;
            }
        };
        
        // The two 30 px buttons sit at X -15 and -60 from the top-right corner, leaving 15 px
        // between them.
        var dropDownButton = new FlexContainer
        {
            Size = new Vector2(30),
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -15,
            Y = 15,
            Child = dropDownIcon
        };

        AddInternal(dropDownButton);
        AddInternal(dropDown);
        
        dropDownButton.OnHoverEvent += _ => { dropDownButton.FadeColour(GameColors.Secondary, 100); };
        dropDownButton.OnHoverLostEvent += _ => { dropDownButton.FadeColour(Colour4.White, 100); };
        dropDownButton.OnClickEvent += _ =>
        {
            Dropped = !Dropped;
        };
        
        var createIcon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.Plus,
            Size = new Vector2(30),
        };

        var createButton = new FlexContainer
        {
            Size = new Vector2(30),
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            X = -60,
            Y = 15,
            Child = createIcon
        };

        createButton.OnHoverEvent += _ => { createButton.FadeColour(GameColors.Secondary, 100); };
        createButton.OnHoverLostEvent += _ => { createButton.FadeColour(Colour4.White, 100); };
        createButton.OnClickEvent += _ =>
        {
            // Passing no row makes the menu invoke OnCreating with a null parent container.
            CreateElementTrigger(OnCreating, createButton.ScreenSpaceDrawQuad.Centre, null, GameBase);
        };

        AddInternal(createButton);
        
        // Drawable sorting

        var sortedElements =
            DesignContainer.DesignChildren.OrderBy(s => s.Element.DrawDepth);

        // Ascending DrawDepth decides the top-to-bottom order of the rows.
        foreach (var element in sortedElements)
        {
            var drawElement = new DesignHierarchyElement(element);

            // Selection goes through this folder so that every row's highlight updates before
            // OnSelect is raised.
            drawElement.OnSelect += SelectElement;
            // This adds the folder's subscribers as they stand when the rows are built. Handlers
            // added to the folder later reach the rows only after InvalidateContent rebuilds them.
            drawElement.OnCreating += OnCreating;
            drawElement.OnDeleting += OnDeleting;
            drawElement.OnDuplicating += OnDuplicating;
                
            FlowContent.Add(drawElement);
        }
    }

    public void SelectElement(DesignHierarchyElement element)
    {
        SelectElement(element, true);
    }
    
    public void SelectElement(DesignHierarchyElement element, bool doCallBack)
    {
        foreach (var everyOtherChild in FlowContent)
        {
            // Only the row equal to the element is highlighted, and a null element clears them
            // all.
            everyOtherChild.SetVisual(everyOtherChild == element);
            // Every row receives the selected element, including rows that do not match it.
            everyOtherChild.PropagateSelectVisual(element);
        }
        
        // Passing false updates the visuals to match a selection made elsewhere without raising
        // OnSelect again.
        if (doCallBack)
        {
            OnSelect?.Invoke(element?.Target);
        }
    }

    /// <summary>
    /// Builds a context menu with a title and one button per DesignableElementType value, shown at
    /// the given screen position.
    /// </summary>
    public static void CreateElementTrigger(Action<DesignableContainerDrawable, DesignableElementType> action, Vector2 screenPos, DesignHierarchyElement drawable, GameBase gameBase)
    {
        var items = new List<IContextableItem>();

        items.Add(new ContextableTitle("Create a Designable Drawable")
        {
            Colour = GameColors.Tertiary
        });
            
        // Each enum value needs an icon case below. A value without one throws while the menu is
        // being built.
        foreach (var type in Enum.GetValues<DesignableElementType>())
        {
            items.Add(new ContextableButton(type.ToString(),
                () =>
                {
                    // The `as` cast yields null when the row's target is not a container, so the
                    // action then gets a null parent.
                    action?.Invoke(drawable?.Target as DesignableContainerDrawable, type);
                }, true, type switch
                {
                    DesignableElementType.Box => FontAwesome.Solid.Square,
                    DesignableElementType.Sprite => FontAwesome.Solid.Image,
                    DesignableElementType.Text => FontAwesome.Solid.Font,
                    DesignableElementType.Container => FontAwesome.Solid.Box,
                    _ => throw new ArgumentOutOfRangeException()
                }));
        }
            
        gameBase.ShowContextMenu(items, screenPos);
    }

    public void DeleteElement(DesignableElement el)
    {
        foreach (var child in FlowContent)
        {
            // Stops at the first row whose RemoveElement reports success.
            if (child.RemoveElement(el))
                break;
        }
    }
    
    public void InvalidateContent()
    {
        // Removes the current children, and the handlers wired onto them, before Load adds a fresh
        // set.
        Clear();
        Load();
    }
}
