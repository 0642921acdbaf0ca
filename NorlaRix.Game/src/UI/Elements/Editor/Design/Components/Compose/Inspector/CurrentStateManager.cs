/*
 * Builds an inspector panel that shows one editable row for each transformation a
 * DesignableDrawable supports, grouped under headed sections. Load lays out a title, a separator
 * line and a content area. Each Generate method then intersects the drawable's AvailableActions
 * with its own group of types and adds a header plus one row per match to both MainContent and
 * States. Row events flow outward: keyframe invalidations surface as InvalidateKeyFrames and edits
 * as OnChangeTriggered, while RefreshKeyFrames pushes invalidation back into the rows. A
 * translucent mask covers the content while AudioManager reports it is running, and Reload
 * rebuilds the whole panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector.States;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osuTK;
using NorlaRix.Game.UI.Elements.DesignBoard;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Inspector;

public partial class CurrentStateManager : Container
{
    /// <summary>
    /// Raised whenever any generated row raises OnKeyframeInvalidate; listeners get no argument
    /// saying which row it came from.
    /// </summary>
    public event Action? InvalidateKeyFrames;
    /// <summary>
    /// Raised once for each row change, through the forwarding handlers attached at the end of
    /// Load.
    /// </summary>
    public event Action? OnChangeTriggered;
    [Resolved]
    AudioManager AudioManager {get; set;} = null!;

    /// <summary>
    /// Assigned inside Load's layout tree and null before that, so the Generate methods only work
    /// after that assignment, which is how Load orders them.
    /// </summary>
    public FillFlowContainer MainContent { get; set; } = null!;
    /// <summary>
    /// Holds the rows made by the latest Load, in the order they were added; RefreshKeyFrames walks
    /// this list.
    /// </summary>
    private List<IRowState> States{ get; } = new();

    private DesignableDrawable DesignableDrawable { get;  }
    private DesignableElement DesignableElement => DesignableDrawable.Element;

    /// <summary>
    /// Overlay over the rows: Depth -2 sorts it in front of MainContent at 0 and the background box
    /// at 1. Its alpha is reset every frame by the update handler in Load, so the 0.5 here holds
    /// only until the first update.
    /// </summary>
    private BlockingBox Mask { get; set; } = new()
    {
        RelativeSizeAxes = Axes.Both,
        Colour = GameColors.Background,
        Alpha = 0.5f,
        Depth = -2
    };

    /// <summary>
    /// Throws ArgumentNullException for a null drawable, so every later use of DesignableDrawable
    /// can assume it is set.
    /// </summary>
    public CurrentStateManager(DesignableDrawable designableDrawable)
    {
        DesignableDrawable = designableDrawable ?? throw new ArgumentNullException(nameof(designableDrawable));
    }

    public void Reload()
    {
        // Clear removes the children; States is emptied too, so after a reload RefreshKeyFrames
        // and the change forwarding in Load reach only the rows that are shown.
        Clear();
        States.Clear();
        // Load places Mask inside the newly built content container, so a new instance is made
        // rather than reusing the one from the cleared tree. Its settings match the initial value.
        Mask = new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Background,
            Alpha = 0.5f,
            Depth = -2
        };
        Load();
    }

    [BackgroundDependencyLoader]
    void Load()
    {
        // Width follows the parent while height grows with the sections, so the panel's height
        // tracks how many rows exist.
        RelativeSizeAxes = Axes.X;
        AutoSizeAxes = Axes.Y;
        
        // Masking must be on for CornerRadius to clip the children to rounded corners.
        Masking = true;
        CornerRadius = 10;

        AddRangeInternal(new Drawable[]
        {
            new SpriteText
            {
                Text = "Current State",
                Font = new FontUsage("Varela", 25),
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Colour = GameColors.Secondary,
            },
            new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 1,
                Y = 30,
                Anchor = Anchor.TopLeft,
                Origin = Anchor.TopLeft,
                Colour = GameColors.Secondary,
            },
            new Container
            {
                Y = 31,
                AutoSizeAxes = Axes.Y,
                RelativeSizeAxes = Axes.X,
                Children = new Drawable[]
                {
                    new Box
                    {
                        // Depth 1 keeps this background behind MainContent and Mask, which sit at
                        // lower depths.
                        RelativeSizeAxes = Axes.Both,
                        Colour = GameColors.Background,
                        Depth = 1,
                    },
                    MainContent = new FillFlowContainer
                    {
                        AutoSizeAxes = Axes.Y,
                        RelativeSizeAxes = Axes.X,
                        Direction = FillDirection.Vertical,
                        Spacing = new Vector2(0, 5),
                        Padding = new MarginPadding(10)
                    },
                    Mask
                }
            }
        });

        // Evaluated every frame. The mask shows at half alpha while AudioManager.IsRunning is true
        // and is hidden otherwise, so the rows are dimmed while it runs.
        OnUpdate += _ =>
        {
            Mask.Alpha = AudioManager.IsRunning ? 0.5f : 0;
        };

        // Call order fixes the section order on screen: Position, Size, Scale, Rotation, Alpha,
        // Effects, Colours, Scenery, whatever order the methods are declared in. A section whose
        // types are all unavailable adds nothing, not even its header.
        GeneratePosition();
        GenerateSize();
        GenerateScale();
        GenerateRotation();
        GenerateAlpha();
        GenerateEffects();
        GenerateColors();
        GenerateScenery();
        
        // Runs after all Generate methods so every row created by this Load is wired; States holds
        // only rows from this Load, so each row gets one forwarding handler.
        States.ForEach(state =>
        {
            state.OnChangeTriggered += () =>
            {
                // The null-conditional invoke lets rows change before anyone subscribes.
                OnChangeTriggered?.Invoke();
            };
        });
    }
    
    void GeneratePosition()
    {
        // Types handled by this section; only those also found in AvailableActions get rows.
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.X,
            DesignableTransformationType.Y
        };
        
        // Intersect keeps the order of AvailableActions and drops duplicates. If AvailableActions
        // is [Y, Rotation, X], collections is [Y, X], so the Y row appears above the X row.
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        // With no matching types the section adds no header and no rows.
        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Position"));
        
        foreach (var item in collections)
        {
            var sr = new LinearStateRow(item, DesignableDrawable);
            // Forwards this row's keyframe invalidation to the panel's single InvalidateKeyFrames
            // event.
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            // Adding the row to States as well as MainContent is what lets RefreshKeyFrames and
            // the change forwarding in Load reach it.
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateRotation()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.Rotation,
        };
        
        // Same pattern as GeneratePosition with a single type, so collections has at most one
        // entry.
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Rotation"));
        
        foreach (var item in collections)
        {
            var sr = new LinearStateRow(item, DesignableDrawable);
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();

            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }

    void GenerateSize()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.Width,
            DesignableTransformationType.Height
        };
        
        // Row order follows AvailableActions, so Height can appear above Width.
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Size"));
        
        foreach (var item in collections)
        {
            var sr = new LinearStateRow(item, DesignableDrawable);
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateScale()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.ScaleX,
            DesignableTransformationType.ScaleY
        };
        
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Scale"));
        
        foreach (var item in collections)
        {
            var sr = new LinearStateRow(item, DesignableDrawable);
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateEffects()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.BorderThickness,
            DesignableTransformationType.CornerRadius,
            DesignableTransformationType.ShadowRadius
        };
        
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Effects"));
        
        foreach (var item in collections)
        {
            // Sets a lower bound of 0 for these rows; no ClampMax is set, so they have no upper
            // bound from this code.
            var sr = new LinearStateRow(item, DesignableDrawable)
            {
                ClampMin = 0
            };
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateAlpha()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.Alpha
        };
        
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Alpha"));
        
        foreach (var item in collections)
        {
            // Alpha rows are bounded to 0..1 with DragScale 0.01, while the Effects rows keep
            // whatever default DragScale the row has.
            var sr = new LinearStateRow(item, DesignableDrawable)
            {
                ClampMin = 0,
                ClampMax = 1,
                DragScale = 0.01f,
            };
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateColors()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.Colour,
            DesignableTransformationType.BorderColour,
            DesignableTransformationType.ShadowColour
        };
        
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Colours"));
        
        foreach (var item in collections)
        {
            // Colour types get a ColourStateRow instead of a LinearStateRow and no clamp settings,
            // but they are wired to the same events and list.
            var sr = new ColourStateRow(item, DesignableDrawable);
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }
    
    void GenerateScenery()
    {
        DesignableTransformationType[] data =
        {
            DesignableTransformationType.SceneryBorderColor,
            DesignableTransformationType.SceneryBorderRadius,
            DesignableTransformationType.SceneryGlow
        };
        
        var collections = DesignableDrawable.AvailableActions.Intersect(data).ToList();

        if(collections.Count == 0)
            return;
        
        MainContent.Add(GetHeader("Scenery"));
        
        foreach (var item in collections)
        {
            // Scenery rows use the same 0..1 bounds as Alpha but a DragScale ten times smaller:
            // 0.001 against 0.01.
            var sr = new LinearStateRow(item, DesignableDrawable)
            {
                ClampMin = 0,
                ClampMax = 1,
                DragScale = 0.001f,
            };
            sr.OnKeyframeInvalidate += () => InvalidateKeyFrames?.Invoke();
            
            States.Add(sr);
            
            MainContent.Add(sr);
        }
    }

    public void RefreshKeyFrames()
    {
        // Pushes invalidation into every row now in States. Rows from before the last Reload were
        // dropped from the list and are not reached.
        States.ForEach(state => state.InvalidateKeyframes());
    }

    private Container GetHeader(string name)
    {
        // Section header strip, 30 high and full width, with rounded corners through Masking. The
        // Foreground3 box at Depth 1 sits behind the bold label, which is centred vertically and
        // set 10 units from the left.
        return new Container
        {
            Height = 30,
            RelativeSizeAxes = Axes.X,
            Masking = true,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            CornerRadius = 10,
            Children = new Drawable[]
            {
                new Box
                {
                    RelativeSizeAxes = Axes.Both,
                    Colour = GameColors.Foreground3,
                    Depth = 1,
                },
                new SpriteText
                {
                    Text = name,
                    Font = new FontUsage("Varela", 25, "Bold"),
                    Anchor = Anchor.CentreLeft,
                    Origin = Anchor.CentreLeft,
                    X = 10,
                    Colour = GameColors.Secondary,
                }
            }
        };
    }
}
