// A stand-in for osu!framework: the renderer that draw nodes talk to (inert: nothing is drawn).
using System;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Textures;
using osuTK;

namespace osu.Framework.Graphics.Rendering
{
    public interface IRenderer
    {
        /// <summary>A 1×1 white texture.</summary>
        Texture WhitePixel { get; }

        WrapMode CurrentWrapModeS { get; }

        WrapMode CurrentWrapModeT { get; }

        bool IsMaskingActive { get; }

        IVertexBatch<TVertex> CreateQuadBatch<TVertex>(int size, int maxBuffers)
            where TVertex : struct;

        bool BindTexture(Texture texture);

        /// <summary>
        /// In the framework DrawQuad and DrawClipped are extension methods on IRenderer, not
        /// members the interface declares.
        /// </summary>
        void DrawQuad(Texture texture, Quad vertexQuad, ColourInfo drawColour, RectangleF? textureRect = null, Action<TexturedVertex2D> vertexAction = null,
                      Vector2? inflationPercentage = null);

        void DrawClipped(ref Quad polygon, Texture texture, ColourInfo drawColour);
    }
}
