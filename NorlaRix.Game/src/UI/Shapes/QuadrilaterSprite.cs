/*
 * Sprite that draws a four-cornered shape whose corners, held in Source, are fractions of the
 * sprite's screen-space box. Update maps those fractions into screen space and stores the result
 * in DrawQuad. The nested draw node reads DrawQuad when it blits the texture into a vertex batch
 * created during load. Hit testing builds a polygon from the same corners and passes it to
 * MathUtils.IsInPolygon, and the IHasTooltip members let a tooltip show over that shape.
 */
using System;
using System.Collections.Generic;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Cursor;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osu.Framework.Utils;
using osuTK;
using NorlaRix.Game.Interfaces;
using NorlaRix.Game.Utils;

namespace NorlaRix.Game.UI.Shapes;

public partial class QuadrilaterSprite : Sprite, IHasTooltip
{
    /// <summary>
    /// Source for the sprite
    /// </summary>
    public Quad Source { get; set; }

    [Resolved]
    private GameBase GameBase { get; set; } = null!;

    /// <summary>
    /// The box to draw.
    /// </summary>
    private Quad DrawQuad { get; set; } = new(Vector2.Zero, new(1, 0), new(0, 1), Vector2.One);

    private IVertexBatch<TexturedVertex2D>? QuadBatch { get; set; }

    public override RectangleF BoundingBox => Source.AABBFloat;

    /// <summary>
    /// Corners go around the perimeter (TL, TR, BR, BL) rather than in Quad's TL, TR, BL, BR order,
    /// so the polygon test gets an outline that does not cross itself.
    /// </summary>
    public Vector2[] Points => [Source.TopLeft, Source.TopRight, Source.BottomRight, Source.BottomLeft];
    public override bool HandlePositionalInput { get => true; }

    public LocalisableString? TooltipText { get; init; }
    public LocalisableString? TooltipDesc { get; init; }

    public Drawable? CustomTooltip { get; set; }

    public QuadrilaterSprite(Quad source)
    {
        Source = source;
        Size = Vector2.One;
    }

    [BackgroundDependencyLoader]
    private void Load(IRenderer renderer)
    {
        Texture ??= renderer.WhitePixel;
        QuadBatch = renderer.CreateQuadBatch<TexturedVertex2D>(100, 10);
    }

    protected override void Dispose(bool isDisposing)
    {
        base.Dispose(isDisposing);

        QuadBatch!.Dispose();
    }

    public override bool Contains(Vector2 screenSpacePos)
    {
        var vertices = new List<Vector2>(Points.Length);

        foreach (var point in Points)
        {
            // Each normalized corner is scaled by size, scale and the game's screen scaling, then
            // offset from the drawn box's top-left. This uses its own scaling instead of the
            // DrawQuad computed in Update.
            var transformedPoint = ScreenSpaceDrawQuad.TopLeft + (point * Size * Scale * GameBase.ScreenScaling);
            vertices.Add(transformedPoint);
        }

        return MathUtils.IsInPolygon(screenSpacePos, vertices);
    }

    protected override void Update()
    {
        base.Update();

        // The box diagonal is the per-axis scale: for a box from (100,50) to (300,150) the scale
        // is (200,100), so a Source top-right of (1,0) lands at (300,50).
        var scale = ScreenSpaceDrawQuad.BottomRight - ScreenSpaceDrawQuad.TopLeft;

        var topRight = ScreenSpaceDrawQuad.TopLeft + Source.TopRight * scale;
        var topLeft = ScreenSpaceDrawQuad.TopLeft + Source.TopLeft * scale;
        var bottomLeft = ScreenSpaceDrawQuad.TopLeft + Source.BottomLeft * scale;
        var bottomRight = ScreenSpaceDrawQuad.TopLeft + Source.BottomRight * scale;

        DrawQuad = new Quad(topLeft, topRight, bottomLeft, bottomRight);
    }

    protected override DrawNode CreateDrawNode() => new QuadrilateralDrawNode(this, QuadBatch!.AddAction);

    private class QuadrilateralDrawNode : SpriteDrawNode
    {
        protected new QuadrilaterSprite Source => (QuadrilaterSprite)base.Source;

        private Quad DrawQuad => Source.DrawQuad;

        private readonly Action<TexturedVertex2D> addAction;

        public QuadrilateralDrawNode(QuadrilaterSprite source, Action<TexturedVertex2D> action)
            : base(source)
        {
            this.addAction = action;
        }

        protected override void Blit(IRenderer renderer)
        {
            // Besides skipping empty or textureless sprites, this guard keeps the inflation
            // division below from dividing by zero.
            if (DrawRectangle.Width == 0 || DrawRectangle.Height == 0 || !Texture.Available)
                return;

            // Vertices go through the sprite's own quad batch via addAction, and inflation is
            // passed as a fraction of the draw rectangle's width and height.
            Utils.Extensions.DrawQuad(renderer, Texture, DrawQuad, DrawColourInfo.Colour, Source.Source, textureCoords: TextureCoords, vertexAction: addAction, inflationPercentage: new Vector2(InflationAmount.X / DrawRectangle.Width, InflationAmount.Y / DrawRectangle.Height));
        }

        protected override void BlitOpaqueInterior(IRenderer renderer)
        {
            if (DrawRectangle.Width == 0 || DrawRectangle.Height == 0 || !Texture.Available)
                return;

            // An InvalidOperationException thrown while computing or drawing the interior is
            // caught, so this opaque pass draws nothing for that frame.
            try
            {
                // Recomputes the corners from the sprite's current state, the same way Update
                // does, rather than reading DrawQuad.
                var scale = Source.ScreenSpaceDrawQuad.BottomRight - Source.ScreenSpaceDrawQuad.TopLeft;

                var topRight = Source.ScreenSpaceDrawQuad.TopLeft + Source.Source.TopRight * scale;
                var topLeft = Source.ScreenSpaceDrawQuad.TopLeft + Source.Source.TopLeft * scale;
                var bottomLeft = Source.ScreenSpaceDrawQuad.TopLeft + Source.Source.BottomLeft * scale;
                var bottomRight = Source.ScreenSpaceDrawQuad.TopLeft + Source.Source.BottomRight * scale;

                var drawQuad = new Quad(topLeft, topRight, bottomLeft, bottomRight);

                // With masking active the renderer clips the quad; otherwise it is drawn directly,
                // without a vertex action or inflation.
                if (renderer.IsMaskingActive)
                    renderer.DrawClipped(ref drawQuad, Texture, DrawColourInfo.Colour);
                else
                    Utils.Extensions.DrawQuad(renderer, Texture, drawQuad, DrawColourInfo.Colour, Source.Source);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
