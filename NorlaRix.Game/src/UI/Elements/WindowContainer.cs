/*
 * Wraps content in a masked inner container over an opaque background, with a coloured bar along
 * the bottom edge and two darker triangles hanging below it. Child management is redirected:
 * Children, Add, Remove, RemoveAll and AddInternal all target InternalContainer, so Load uses
 * base.AddInternal to put the frame pieces on the outer container itself. Show and Hide animate
 * opacity, height between zero and OriginHeight, and the triangles' vertical offsets. The instant
 * variants apply the same end states with zero duration.
 */
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Elements.TaskBar;
using NorlaRix.Game.UI.Shapes;
using osu.Framework.Allocation;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Extensions.ObjectExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Shapes;
using osuTK;

namespace NorlaRix.Game.UI.Elements;

public partial class WindowContainer : Container
{
    /// <summary>
    /// Holds user content; it is created in the constructor so children can be added before Load
    /// nests it inside the masked main container.
    /// </summary>
    public Container InternalContainer { get; set; }
    public float OriginHeight { get; set; }
    /// <summary>
    /// Zero on this or OriginHeight means unset, and Load fills it in from the loaded height.
    /// </summary>
    public float TriangleHeight { get; set; }

    public IReadOnlyList<Drawable> Children
    {
        get => InternalContainer.Children;
        set => InternalContainer.Children = value;
    }

    public Colour4 UIColor { get; set; } = GameColors.Secondary;

    public WindowContainer()
    {
        InternalContainer = new Container { RelativeSizeAxes = Axes.Both, Depth = 0, };
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        _mainContainer = new Container { RelativeSizeAxes = Axes.Both }.With(t => t.Masking = true);
        // base.AddInternal is needed here because the override below would otherwise route frame
        // pieces into InternalContainer.
        base.AddInternal(_mainContainer);

        _mainContainer.Add(InternalContainer);

        base.AddInternal(
            new BlockingBox
            {
                Colour = GameColors.Background,
                RelativeSizeAxes = Axes.Both,
                Depth = 1,
            }
        );

        // Zero means unset, so the defaults come from the loaded height: a DrawHeight of 500 gives
        // an OriginHeight of 500 and a TriangleHeight of 30.
        if (TriangleHeight == 0)
            TriangleHeight = (OriginHeight == 0 ? DrawHeight * 0.3f : OriginHeight) * 0.2f;
        // Order matters: if OriginHeight were defaulted first, a 500 height would give a
        // TriangleHeight of 100 instead of 30.
        if (OriginHeight == 0)
            OriginHeight = DrawHeight;

        // A bottom-centre anchor with a top-centre origin makes the triangle strip hang just below
        // the window, and depth 1.1 puts it behind the background box.
        _triangleContainer = new Container
        {
            Name = "TriangleContainer",
            Height = TriangleHeight,
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            Depth = 1.1f,
        }.With(t => t.Masking = true);
        base.AddInternal(_triangleContainer);

        base.AddInternal(
            new Box
            {
                RelativeSizeAxes = Axes.X,
                Height = 3,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre,
                Colour = UIColor,
            }
        );

        // This quad repeats a corner, so it draws as a right triangle along the top and left
        // edges. It covers 0.7 of the width at depth 0, so it overlaps the right one and draws in
        // front of it.
        _triangleContainer.Add(
            _leftTriangle = new QuadrilaterSprite(
                new Quad(Vector2.Zero, new Vector2(1, 0), new Vector2(0, 1), new Vector2(0, 1))
            )
            {
                Anchor = Anchor.BottomLeft,
                Origin = Anchor.BottomLeft,
                Width = 0.7f,
                RelativeSizeAxes = Axes.Both,
                Height = 1,
                Colour = UIColor.Darken(0.2f),
                Depth = 0,
            }
        );

        // This quad also collapses to a triangle, along the top and right edges; it spans half the
        // width and is darker than the left one.
        _triangleContainer.Add(
            _rightTriangle = new QuadrilaterSprite(
                new Quad(Vector2.Zero, Vector2.One, new Vector2(1, 0), new Vector2(1, 0))
            )
            {
                Anchor = Anchor.BottomRight,
                Origin = Anchor.BottomRight,
                Width = 0.5f,
                RelativeSizeAxes = Axes.Both,
                Height = 1,
                Colour = UIColor.Darken(0.4f),
                Depth = 1,
            }
        );
    }

    /// <summary>
    /// Needs Load to have run, since the triangle fields are assigned there; the triangles return
    /// to a Y of 0 while the height grows back to OriginHeight.
    /// </summary>
    public override void Show()
    {
        this.FadeIn(300);
        this.ResizeHeightTo(OriginHeight, 400, Easing.Out);
        _leftTriangle.ScaleTo(Vector2.One, 100).Then().MoveToY(0, 700, Easing.Out);
        _rightTriangle.MoveToY(0, 600, Easing.Out).Then();
    }

    /// <summary>
    /// The triangles slide up by different amounts (200 and 250) while the window collapses to zero
    /// height.
    /// </summary>
    public override void Hide()
    {
        this.FadeOut(300);
        this.ResizeHeightTo(0, 300, Easing.Out);
        _leftTriangle.MoveToY(-200, 400, Easing.Out);
        _rightTriangle.MoveToY(-250, 400, Easing.Out);
    }

    public void InstantShow()
    {
        this.FadeIn(0);
        this.ResizeHeightTo(OriginHeight, 0);
        _leftTriangle.MoveToY(0, 0);
        _rightTriangle.MoveToY(0, 0);
    }

    public void InstantHide()
    {
        this.FadeOut(0);
        this.ResizeHeightTo(0, 0);
        _leftTriangle.MoveToY(-200, 0);
        _rightTriangle.MoveToY(-250, 0);
    }

    public override void Add(Drawable drawable)
    {
        InternalContainer.Add(drawable);
    }

    public override bool Remove(Drawable drawable, bool dispose = true)
    {
        return InternalContainer.Remove(drawable, dispose);
    }

    public void RemoveAll(System.Predicate<Drawable> predicate, bool dispose = true)
    {
        InternalContainer.RemoveAll(predicate, dispose);
    }

    protected override void AddInternal(Drawable drawable)
    {
        InternalContainer.Add(drawable);
    }

    protected Container _mainContainer;

    protected Container _triangleContainer;
    protected QuadrilaterSprite _leftTriangle;
    protected QuadrilaterSprite _rightTriangle;
}
