/*
 * Builds a fixed 1920x1080 design surface for one layer of a beatmap design and scales it every
 * frame to the size the engine is drawn at. Load picks the inner container, puts DesignContent
 * inside it and then calls InvalidateDesign, which clears DesignContent and rebuilds it with one
 * drawable per model element of the layer. Each built drawable gets its own bindable from
 * AudioTime.CreateLooseBound, so they all follow the engine's audio clock. DirectAdd places
 * drawables in the inner container beside DesignContent, so InvalidateDesign does not clear them
 * and DesignChildren does not list them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Models.Design.Elements;
using NorlaRix.Game.UI.Elements.DesignBoard.Elements;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Pooling;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Textures;
using osu.Framework.Layout;
using osuTK;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

public class DesignEngine : DrawSizePreservingFillContainer
{
    public BeatmapDesign BeatmapDesign { get; }
    
    public DesignLayer Layer { get; }
    
    /// <summary>
    /// Must be set at construction, because InvalidateDesign (run from Load) derives each element's
    /// audio time from it.
    /// </summary>
    public required BindableDouble AudioTime { get; [MemberNotNull(nameof(AudioTime))] init; }

    public Container<DesignableDrawable> DesignContent { get; } = new()
    {
        RelativeSizeAxes = Axes.Both,
    };

    /// <summary>
    /// Stays null until Load runs, so DirectAdd and Update rely on Load having assigned it.
    /// </summary>
    private Container<Drawable> ContainerContent { get; set; } = null!;

    public IEnumerable<DesignableDrawable> DesignChildren => DesignContent.Children;
    
    public DesignEngine(BeatmapDesign design, DesignLayer layer)
    {
        BeatmapDesign = design;
        Layer = layer;
        Masking = true;
        // Matches the inner container's size, so the design is laid out in 1920x1080 units
        // whatever the real screen size.
        TargetDrawSize = new Vector2(1920, 1080);
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        if (Layer == DesignLayer.Background)
        {
            // The background layer draws through a buffered container; the foreground uses a plain
            // one with the same size, centring and masking.
            ContainerContent = new BufferedContainer
            {
                Width = 1920,
                Height = 1080,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Masking = true,
            };
        }
        else
        {
            ContainerContent = new Container
            {
                Width = 1920,
                Height = 1080,
                Anchor = Anchor.Centre,
                Origin = Anchor.Centre,
                Masking = true,
            };
        }
        // DesignContent has to be in the tree before InvalidateDesign fills it.
        ContainerContent.Add(DesignContent);
        AddInternal(ContainerContent);
        InvalidateDesign();
    }

    public void DirectAdd(Drawable drawable)
    {
        ContainerContent.Add(drawable);
    }

    public void DesignAdd(DesignableDrawable drawable)
    {
        DesignContent.Add(drawable);
    }

    public void DesignRemove(DesignableDrawable drawable)
    {
        // The drawable is not disposed here, so the caller can still add it again.
        DesignContent.Remove(drawable, false);
    }

    public void ChangeDesignDepth(DesignableDrawable drawable, float newDepth)
    {
        DesignContent.ChangeChildDepth(drawable, newDepth);
    }

    protected override void Update()
    {
        base.Update();
        // Scales each axis on its own. At 960x540 the scale is (0.5, 0.5); at 1920x540 it is (1,
        // 0.5), so the content is squashed rather than letterboxed.
        ContainerContent.Scale = new(DrawWidth / 1920, DrawHeight / 1080);
    }

    public void InvalidateDesign()
    {
        // Drops every element drawable so the layer is rebuilt from the current model list;
        // drawables added through DirectAdd are kept.
        DesignContent.Clear();
        List<DesignableElement> design = Layer switch
        {
            DesignLayer.Background => BeatmapDesign.BackgroundLayer,
            DesignLayer.Foreground => BeatmapDesign.ForegroundLayer,
            _ => throw new ArgumentOutOfRangeException()
        };
        foreach (var element in design)
        {
            // Elements that match none of these four cases get no drawable.
            switch (element)
            {
                case DesignableBox box:
                    DesignContent.Add(new DesignableBoxDrawable(box)
                    {
                        AudioTime = AudioTime.CreateLooseBound(),
                    });
                    break;
                case DesignableSprite sprite:
                    DesignContent.Add(new DesignableSpriteDrawable(sprite)
                    {
                        AudioTime = AudioTime.CreateLooseBound(),
                    });
                    break;
                case DesignableText text:
                    DesignContent.Add(new DesignableTextDrawable(text)
                    {
                        AudioTime = AudioTime.CreateLooseBound(),
                    });
                    break;
                case DesignableContainer container:
                    DesignContent.Add(new DesignableContainerDrawable(container)
                    {
                        AudioTime = AudioTime.CreateLooseBound(),
                    });
                    break;
            }
        }
    }
}
