/*
 * Builds the "Active Elements" panel, which lists the design elements active at the current audio
 * time in a Background section and a Foreground section, with placeholder rows for the beatmap
 * video and the scenery. ActiveElementsHierarchy builds its children in Load, and SetDesign and
 * Reload rebuild them by clearing and calling Load again. Each ActiveHierarchyPlayer takes its
 * layer's element list from the design and gets its own value from AudioTime.CreateLooseBound().
 * Every frame it hides elements outside their time window and stacks the visible ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.View.ActiveDesignables;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.View.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.View;

public partial class ActiveElementsHierarchy : Container
{
    public Beatmap WorkingBeatmap { get; }
    public BeatmapDesign Design { get; private set; }
    public BindableDouble AudioTime { get; }

    private ScrollableSection ScrollableSection { get; set; }

    public ActiveElementsHierarchy(Beatmap workingBeatmap, BindableDouble audioTime)
    {
        WorkingBeatmap = workingBeatmap;
        AudioTime = audioTime;

        Anchor = Origin = Anchor.BottomCentre;
    }

    /// <summary>
    /// Design is still null on the first load because only SetDesign assigns it, so both layer
    /// sections show just their headers until a design is set.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 1
        });

        AddInternal(new SpriteText
        {
            Text = "Active Elements",
            Font = new FontUsage("Varela", 30),
            X = 10
        });

        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.X,
            Height = 1,
            Width = 0.99f,
            Y = 35,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre
        });

        // Height is not set here; Update sets it every frame so the list fills the space under the
        // title and divider.
        AddInternal(ScrollableSection = new ScrollableSection(Direction.Vertical)
        {
            RelativeSizeAxes = Axes.X,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
        });

        var section = new FillFlowContainer
        {
            Direction = FillDirection.Vertical,
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Spacing = new Vector2(0, 5),
            Padding = new MarginPadding
            {
                Horizontal = 20,
                Vertical = 5
            }
        };

        ScrollableSection.Add(section);

        // The video row appears only when the beatmap names a non-empty video file.
        if (!string.IsNullOrEmpty(WorkingBeatmap.VideoFile))
            section.Add(GetDummyElement("Beatmap Video"));

        section.Add(new ActiveHierarchyPlayer(Design, DesignLayer.Background, AudioTime.CreateLooseBound()));
        section.Add(GetDummyElement("Scenery"));
        section.Add(new ActiveHierarchyPlayer(Design, DesignLayer.Foreground, AudioTime.CreateLooseBound()));
    }

    /// <summary>
    /// Design must be assigned before Load runs, because each ActiveHierarchyPlayer reads it in its
    /// constructor.
    /// </summary>
    public void SetDesign(BeatmapDesign design)
    {
        Design = design;
        Clear();
        Load();
    }

    protected override void Update()
    {
        base.Update();

        // The top 40 units hold the title and the divider at Y 35; for example, a panel 400 tall
        // gets a 360 tall list anchored to its bottom.
        ScrollableSection.Height = DrawHeight - 40;
    }

    /// <summary>
    /// Builds a placeholder row 50 tall with a background box, a circle icon at X 10 and the label
    /// at X 50.
    /// </summary>
    public Container GetDummyElement(LocalisableString label)
    {
        var container = new Container()
        {
            RelativeSizeAxes = Axes.X,
            Height = 50,
            Masking = true,
            CornerRadius = 20
        };

        var icon = new Circle()
        {
            Size = new Vector2(30),
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            X = 10
        };

        container.Add(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Depth = 1,
            Colour = GameColors.Background,
        });

        container.Add(icon);
        container.Add(new SpriteText()
        {
            Text = label,
            X = 50,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Font = new FontUsage("Varela", 30)
        });

        return container;
    }

    /// <summary>
    /// Rebuilds the panel with the current Design, so element lists are read again from the design.
    /// </summary>
    public void Reload()
    {
        Clear();
        Load();
    }
}

public partial class ActiveHierarchyPlayer : Container
{
    private BeatmapDesign Design { get; }
    private DesignLayer Layer { get; }
    private BindableDouble AudioTime { get; }
    private List<DesignableElement> Elements { get; }

    private Box Empty { get; set; }
    private Container<ActiveDesignDrawable<DesignableElement>> ElementContainer { get; set; }

    public ActiveHierarchyPlayer(BeatmapDesign design, DesignLayer layer, BindableDouble audioTime)
    {
        Design = design;
        Layer = layer;
        AudioTime = audioTime;

        // A null design gives an empty list, and any layer other than Background or Foreground
        // throws ArgumentOutOfRangeException.
        if (design is null)
            Elements = [];
        else Elements = layer switch
        {
            DesignLayer.Background => design.BackgroundLayer,
            DesignLayer.Foreground => design.ForegroundLayer,
            _ => throw new ArgumentOutOfRangeException(nameof(layer), layer, null)
        };
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        Masking = true;
        CornerRadius = 20;
        AutoSizeAxes = Axes.Y;
        RelativeSizeAxes = Axes.X;

        var name = new SpriteText
        {
            Text = $"{Layer}",
            Font = new FontUsage("Varela", 40),
            Position = new Vector2(5),
            Margin = new MarginPadding
            {
                Horizontal = 20,
                Vertical = 10
            }
        };
        
        Empty = new Box()
        {
            Colour = Colour4.Transparent
        };

        AddInternal(Empty);
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background.Darken(.5f),
            Depth = 1
        });

        AddInternal(name);

        // With no design, only the header is built and ElementContainer stays null; the matching
        // check in Update stops it from being used.
        if (Design is null)
            return;
        
        AddInternal(ElementContainer = new Container<ActiveDesignDrawable<DesignableElement>>()
        {
            RelativeSizeAxes = Axes.X,
            AutoSizeAxes = Axes.Y,
            Y = 60
        });
        
        // Elements are added in ascending DrawDepth order, which Update keeps as the stacking
        // order; DesignableContainer instances get an ActiveDesignContainer and all other elements
        // a plain ActiveDesignDrawable.
        foreach (var s in Elements.OrderBy(s => s.DrawDepth))
        {
            if (s is DesignableContainer container)
                ElementContainer.Add(new ActiveDesignContainer(container
                        , AudioTime.CreateLooseBound()
                    )
                );
            else
                ElementContainer.Add(new ActiveDesignDrawable<DesignableElement>(s, AudioTime.CreateLooseBound()));
        }
    }

    protected override void Update()
    {
        base.Update();
        
        if (Design is null)
            return;

        var offset = 0f;

        foreach (var element in ElementContainer)
        {
            // An element is visible only while the audio time is between its StartTime and
            // EndTime, both included; for example, with a window from 1000 to 3000 it is hidden at
            // 500 and shown at 2000.
            if (AudioTime.Value < element.DesignSource.StartTime
                || AudioTime.Value > element.DesignSource.EndTime
               )
                element.Alpha = 0;
            else
            {
                element.Alpha = 1;
                // Visible elements are stacked with a gap of 5, and hidden ones take no space; for
                // example, visible heights of 50 and 70 give Y values of 0 and 55, and offset ends
                // at 130.
                element.Y = offset;
                offset += element.DrawHeight + 5;
            }
        }

        // Puts the transparent Empty box just below the visible stack in this container's
        // coordinates by adding ElementContainer's Y of 60, so 130 gives 190.
        Empty.Y = offset + ElementContainer.Y;
    }
}
