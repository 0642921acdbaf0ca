// A stand-in for osu!framework: the renderer of a headless host (inert: quads go to the vertex action, batches drop their vertices).
using System;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace osu.Framework.Graphics.Rendering
{
    public class HeadlessRenderer : IRenderer
    {
        public Texture WhitePixel { get; } = new Texture(1, 1);

        public WrapMode CurrentWrapModeS => WrapMode.None;

        public WrapMode CurrentWrapModeT => WrapMode.None;

        public bool IsMaskingActive => false;

        public IVertexBatch<TVertex> CreateQuadBatch<TVertex>(int size, int maxBuffers)
            where TVertex : struct
            => new VertexBatch<TVertex>();

        public bool BindTexture(Texture texture) => texture?.Available == true;

        public void DrawQuad(Texture texture, Quad vertexQuad, ColourInfo drawColour, RectangleF? textureRect = null, Action<TexturedVertex2D> vertexAction = null,
                             Vector2? inflationPercentage = null)
        {
            // With no vertexAction this stub draws nothing, whereas the framework falls back to
            // the renderer's default quad batch; the texture rect and inflation are also ignored
            // here.
            if (vertexAction == null || !BindTexture(texture))
                return;

            vertexAction(new TexturedVertex2D(this) { Position = vertexQuad.BottomLeft, Colour = drawColour.BottomLeft.Linear });
            vertexAction(new TexturedVertex2D(this) { Position = vertexQuad.BottomRight, Colour = drawColour.BottomRight.Linear });
            vertexAction(new TexturedVertex2D(this) { Position = vertexQuad.TopRight, Colour = drawColour.TopRight.Linear });
            vertexAction(new TexturedVertex2D(this) { Position = vertexQuad.TopLeft, Colour = drawColour.TopLeft.Linear });
        }

        public void DrawClipped(ref Quad polygon, Texture texture, ColourInfo drawColour)
        {
        }

        private class VertexBatch<TVertex> : IVertexBatch<TVertex>
            where TVertex : struct
        {
            public Action<TVertex> AddAction { get; } = _ => { };

            public void Dispose()
            {
            }
        }
    }
}
