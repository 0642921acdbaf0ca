/*
 * Builds a draggable debug window that lists the registry's top-level properties as a tree of
 * drawers and entries inside a scrollable area. While score submission is still enabled, a dimming
 * overlay with a warning and a button sits over the list. Pressing the button removes the overlay
 * and turns score submission off. Dragging works only from the header bar: the window follows the
 * pointer and stays dimmed until release.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers.Registry;
using NorlaRix.Game.Models.Registry;
using NorlaRix.Game.UI.Elements.Overlays.Registry.Elements;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Input.Events;
using osuTK;
using System;
using System.Linq;
using System.Reflection;

namespace NorlaRix.Game.UI.Elements.Overlays.Registry;

public partial class RegistryWindow : Container
{
    /// <summary>
    /// The pointer's offset from the window position at drag start. OnDrag subtracts it so the
    /// grabbed point stays under the pointer; it is reset to zero when the drag ends.
    /// </summary>
    private Vector2 _posOffset = Vector2.Zero;

    public Box Header { get; private set; }
    public ScrollableSection MainScrollableSection { get; private set; }

    [BackgroundDependencyLoader]
    private void Load(Managers.Registry.Registry registry)
    {
        Width = 800;
        Height = 600;

        AddInternal(Header = new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 50,
            Colour = GameColors.Secondary,
            Depth = 0
        });

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Depth = 1
        });

        AddInternal(new SpriteText
        {
            Text = "Debug Registry",
            Font = new FontUsage("Varela", 40),
            Y = 5,
            X = 10,
            Depth = -1,
        });

        // Fills the space below the 50-unit header; with the fixed 800x600 size, that makes it 550
        // units tall, starting at Y 50.
        AddInternal(MainScrollableSection = new ScrollableSection(Direction.Vertical)
        {
            Height = Height - Header.Height,
            Width = Width,
            Padding = new(5),
            Y = Header.Height,
        });

        // Top-level entries are the public instance properties declared on Registry itself, each
        // read once from the injected instance. Read-only comes only from the value implementing
        // IRegistryReadOnly.
        var entries = typeof(Managers.Registry.Registry)
                      .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                      .Select(prop => new { prop, val = prop.GetValue(registry) })
                      .Select(a => new RegistryEntryModel()
                      {
                          Name = a.prop.Name,
                          Type = a.prop.PropertyType,
                          ReadOnly = a.val is IRegistryReadOnly,
                          Value = a.val,
                      }).ToList();

        MainScrollableSection.AddRange(RegistryDrawer.ValuesToDrawables(entries));

        // Once submission is off, whether before opening or after confirming, the warning is
        // skipped and only the list is built.
        if (!registry.InternalRegistry.CanSubmitScores.Value)
        {
            return; 
        }

        // Depth -2 puts every overlay piece in front of the header, background, title and list
        // added above.
        BlockingBox box = new BlockingBox
        {
            Depth = -2,

            RelativeSizeAxes = Axes.Both,
            Colour = Colour4.Black,
            Alpha = .5f
        };

        AddInternal(box);

        var debugText = new TextFlowContainer(s =>
        {
            s.Font = new FontUsage("Varela", 30);
        })
        {
            Text = "WARNING !!! Thoses are debug features, Going further will disable score submit until restart of the game",
            AutoSizeAxes = Axes.Both,
            MaximumSize = new Vector2(700, 300),

            Depth = -2,

            Anchor = Anchor.Centre,
            Origin = Anchor.Centre
        };

        AddInternal(debugText);

        var icon = new SpriteIcon
        {
            Icon = FontAwesome.Solid.ExclamationTriangle,
            Colour = GameColors.Secondary,

            Size = new Vector2(50),

            Anchor = Anchor.Centre,
            Depth = -2,
            Origin = Anchor.Centre,

            Y = -150,
        };

        AddInternal(icon);

        // Declared before it is assigned so the click action can refer to the button and expire it
        // along with the rest of the overlay.
        UIButton validation = null;
        validation = new("Validation", new Vector2(0, 200), new Vector2(300, 50), GameColors.Secondary, () =>
        {
            icon.Expire();
            debugText.Expire();
            validation.Expire();
            box.Expire();
            // Because this flag is off afterwards, the early return above skips the warning the
            // next time the window loads.
            registry.InternalRegistry.CanSubmitScores.Value = false;
        }, Anchor.Centre, Anchor.Centre)
        {
            Depth = -2
        };

        AddInternal(validation);
    }

    /// <summary>
    /// Restacks the scroll section's children by summed DrawHeight each frame, so a drawer opening
    /// or closing pushes the rows below it.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        float y = 0f;

        foreach (var child in MainScrollableSection)
        {
            child.Y = y;
            y += child.DrawHeight;
        }
    }

    /// <summary>
    /// Only drags that begin on the header bar are accepted; returning false elsewhere leaves the
    /// drag to other handlers.
    /// </summary>
    protected override bool OnDragStart(DragStartEvent e)
    {
        base.OnDragStart(e);
        if (!Header.Contains(e.ScreenSpaceMouseDownPosition))
        {
            return false;
        }

        // For example, a press 20 units right of the window's position gives an offset of 20,
        // which keeps that point under the pointer while dragging.
        _posOffset = (e.MouseDownPosition - DrawPosition);

        this.FadeTo(.55f, 500, Easing.Out);

        return true;
    }

    /// <summary>
    /// Returns true to mark clicks as handled, so they don't fall through to drawables behind the
    /// window.
    /// </summary>
    protected override bool OnClick(ClickEvent e)
    {
        base.OnClick(e);

        return true;
    }

    protected override void OnDrag(DragEvent e)
    {
        Position = e.MousePosition - _posOffset;
        base.OnDrag(e);
    }

    /// <summary>
    /// Restores full opacity and clears the offset so the next drag starts fresh.
    /// </summary>
    protected override void OnDragEnd(DragEndEvent e)
    {
        _posOffset = Vector2.Zero;
        this.FadeTo(1f, 500, Easing.Out);
        base.OnDragEnd(e);
    }
}
